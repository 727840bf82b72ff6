/*
 * Writes the given files and folders into a new zip at zipPath. Folders are walked recursively,
 * and each entry is named relative to the parent of the path it came from, so every given item
 * sits at the zip's root. A password, if given, encrypts the entries.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.IO;

namespace syridex
{
    /// <summary>
    /// 压缩
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// 把文件与文件夹（连同其下的全部文件）压进一个 zip，各自以名字放在 zip 的根上；密码不为空时加密
        /// </summary>
        public bool ZipManyFilesDictorys(List<string> paths, string zipPath, string password)
        {
            // File.Create overwrites any existing file at zipPath. Disposing the stream finishes
            // the zip.
            using (var zip = new ZipOutputStream(File.Create(zipPath)))
            {
                // A null or empty password means no encryption.
                zip.Password = string.IsNullOrEmpty(password) ? null : password;
                foreach (string path in paths)
                {
                    // Entry names are cut from this parent. Example: path C:\a\docs and file
                    // C:\a\docs\x\y.txt give the entry docs/x/y.txt, since CleanName turns
                    // backslashes into slashes.
                    string root = Path.GetDirectoryName(Path.GetFullPath(path));
                    // A folder adds all files at any depth, while empty folders add no entry. Any
                    // other path is taken as a single file.
                    string[] files = Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories) : new[] { path };
                    foreach (string file in files)
                    {
                        // Each entry keeps the file's last write time.
                        zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(Path.GetFullPath(file).Substring(root.Length + 1))) { DateTime = File.GetLastWriteTime(file) });
                        using (var input = File.OpenRead(file))
                        {
                            input.CopyTo(zip);
                        }
                    }
                }
            }
            return true;
        }
    }
}
