using System.IO;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Library.ClientLibrary
{
    /// <summary>
    /// The cache of item files: one folder per item type under Global.DataPath, each file named by
    /// its item's id.
    /// </summary>
    public static class Disk
    {
        public static string GetTempFolder(string root)
        {
            return Utils.Common.Disk.GetTempFolder(root);
        }

        /// <summary>
        /// The cache folder of the type, or null when it does not exist.
        /// </summary>
        public static string GetFolderPath(ItemType itemType)
        {
            string path = Path.Combine(Client.Global.Global.DataPath, itemType.ToString());
            return Directory.Exists(path) ? path : null;
        }

        /// <summary>
        /// Moves the file into the type's cache folder under its own name, replacing an older copy,
        /// and returns its new path.
        /// </summary>
        public static string MovePath(ItemType itemType, string path)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Client.Global.Global.DataPath, itemType.ToString())).FullName;
            string destPath = Path.Combine(folder, Path.GetFileName(path));
            if (File.Exists(destPath))
            {
                File.Delete(destPath);
            }
            File.Move(path, destPath);
            return destPath;
        }
    }
}
