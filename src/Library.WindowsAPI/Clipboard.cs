using System.Collections.Specialized;
using System.Windows.Forms;

namespace PELDEBEX.Library.WindowsAPI
{
    public static class Clipboard
    {
        /// <summary>
        /// Puts the paths on dataObj as a file drop list and dataObj on the system clipboard.
        /// </summary>
        public static void SetFileDrop(DataObject dataObj, string[] paths)
        {
            StringCollection files = new StringCollection();
            files.AddRange(paths);
            dataObj.SetFileDropList(files);
            System.Windows.Forms.Clipboard.SetDataObject(dataObj, true);
        }
    }
}
