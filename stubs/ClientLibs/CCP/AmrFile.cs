// Stands in for the CCP SDK's voice-file handling: the length of an AMR-NB voice message, which the
// replacement audio device (CCPCall.playVoiceMsg) plays for.
using System.IO;

namespace CCP.FileHandle
{
    public static class AmrFile
    {
        // Speech bytes per 20 ms frame for each frame type in the frame header (bits 3-6).
        private static readonly int[] frameBytes = { 12, 13, 15, 17, 19, 20, 26, 31, 5, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>Milliseconds of sound in the file; 0 for a missing file or one that is not AMR.</summary>
        public static int Duration(string file)
        {
            var data = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
            if (data.Length < 6 || System.Text.Encoding.ASCII.GetString(data, 0, 6) != "#!AMR\n")
            {
                return 0;
            }
            int frames = 0;
            for (int pos = 6; pos < data.Length; pos += 1 + frameBytes[(data[pos] >> 3) & 0xF])
            {
                frames++;
            }
            return frames * 20;
        }
    }
}
