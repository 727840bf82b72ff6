// Stands in for the Windows Script Host object model (wshom.ocx): a shortcut read from a .lnk file,
// parsed from the Shell Link binary format (MS-SHLLINK) as far as the target path, arguments and
// icon location go.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
        string Arguments { get; }
        /// <summary>Full path of the .lnk file itself.</summary>
        string FullName { get; }
        /// <summary>"icon file,icon index".</summary>
        string IconLocation { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private const int HasTargetIdList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, IsUnicode = 0x80;

        public string TargetPath { get; } = "";
        public string Arguments { get; }
        public string FullName { get; }
        public string IconLocation { get; }

        public WshShortcut(string path)
        {
            FullName = Path.GetFullPath(path);
            var data = File.ReadAllBytes(path);
            // ShellLinkHeader: 76 bytes, LinkFlags at 20, IconIndex at 56.
            int flags = BitConverter.ToInt32(data, 20), iconIndex = BitConverter.ToInt32(data, 56), pos = 76;
            if ((flags & HasTargetIdList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(data, pos);
            }
            if ((flags & HasLinkInfo) != 0)
            {
                // LinkInfo: flags at 8; local base path offset at 16 and common path suffix offset at 24,
                // their Unicode twins at 28 and 32 when the header is 0x24 bytes or more.
                if ((BitConverter.ToInt32(data, pos + 8) & 1) != 0)
                {
                    TargetPath = BitConverter.ToInt32(data, pos + 4) >= 0x24
                        ? Text(data, pos + BitConverter.ToInt32(data, pos + 28), true) + Text(data, pos + BitConverter.ToInt32(data, pos + 32), true)
                        : Text(data, pos + BitConverter.ToInt32(data, pos + 16), false) + Text(data, pos + BitConverter.ToInt32(data, pos + 24), false);
                }
                pos += BitConverter.ToInt32(data, pos);
            }
            // StringData in order: name, relative path, working directory, arguments, icon location.
            var strings = new string[5];
            bool unicode = (flags & IsUnicode) != 0;
            for (int i = 0; i < strings.Length; i++)
            {
                if ((flags & (HasName << i)) != 0)
                {
                    int bytes = BitConverter.ToUInt16(data, pos) * (unicode ? 2 : 1);
                    strings[i] = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos + 2, bytes);
                    pos += 2 + bytes;
                }
            }
            Arguments = strings[3] ?? "";
            IconLocation = strings[4] + "," + iconIndex;
        }

        /// <summary>A NUL-terminated string at the offset.</summary>
        private static string Text(byte[] data, int offset, bool unicode)
        {
            int end = offset;
            while (unicode ? data[end] != 0 || data[end + 1] != 0 : data[end] != 0)
            {
                end += unicode ? 2 : 1;
            }
            return (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, offset, end - offset);
        }
    }
}
