/*
 * Keeps program-wide settings in static fields that any code reads, with no locking. Main sets
 * them at start-up, before any worker is made. TempPath falls back to the system temp folder, and
 * DataPath stays null until it is set.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PELDEBEX.Client.Global
{
    /// <summary>
    /// Settings that the program sets at start-up.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The system temp folder until the program sets its own. Fetch copies into whichever
        /// folder is set.
        /// </summary>
        private static string tempPath = Path.GetTempPath();
        public static string TempPath
        {
            get
            {
                return tempPath;
            }
            set
            {
                tempPath = value;
            }
        }

        private static string dataPath;
        /// <summary>
        /// The folder of cached item files, one subfolder per item type.
        /// </summary>
        public static string DataPath
        {
            get
            {
                return dataPath;
            }
            set
            {
                dataPath = value;
            }
        }

        private static Guid loginUserId;
        public static Guid LoginUserId
        {
            get
            {
                return loginUserId;
            }
            set
            {
                loginUserId = value;
            }
        }

        /// <summary>
        /// The example sets this to its own main form before the jobs run.
        /// </summary>
        private static Form frmMain;
        public static Form FrmMain
        {
            get
            {
                return frmMain;
            }
            set
            {
                frmMain = value;
            }
        }
    }
}
