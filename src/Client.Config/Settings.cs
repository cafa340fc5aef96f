using System.Windows.Forms;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Config
{
    public static class ActivityLog
    {
        /// <summary>
        /// The days of items that the client keeps; the same for every type.
        /// </summary>
        public static int GetDaysToKeep(ItemType itemType)
        {
            return 30;
        }
    }

    public static class EditorConfig
    {
        public static string DefaultFont
        {
            get
            {
                return "Arial";
            }
        }

        public static float DefaultFontSize
        {
            get
            {
                return 10f;
            }
        }
    }

    /// <summary>
    /// The keys of the reading window.
    /// </summary>
    public class TTS
    {
        private static readonly TTS instance = new TTS();

        public static TTS InstanceOf()
        {
            return instance;
        }

        public Keys PlayKeyCodes
        {
            get
            {
                return Keys.F5;
            }
        }

        public Keys StopKeyCodes
        {
            get
            {
                return Keys.Escape;
            }
        }
    }
}
