using System;
using System.IO;

namespace PELDEBEX.Utils.Common
{
    public static class Disk
    {
        /// <summary>
        /// True for a path of an existing file that is not empty.
        /// </summary>
        public static bool IsValidFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path) && new FileInfo(path).Length > 0;
        }

        /// <summary>
        /// Deletes the file if there is one. A null path or an IO error does nothing.
        /// </summary>
        public static void SafeDelete(string path)
        {
            try
            {
                if (path != null && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Makes a new, empty folder under root and returns its path.
        /// </summary>
        public static string GetTempFolder(string root)
        {
            string path = Path.Combine(root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Deletes the folder with its content, ignoring errors.
        /// </summary>
        public static void SafeDeleteDirectory(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (Exception)
            {
            }
        }
    }

    public static class Format
    {
        /// <summary>
        /// The name with every character that a file name cannot hold replaced by '_'.
        /// </summary>
        public static string FormatFilename(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }
    }
}
