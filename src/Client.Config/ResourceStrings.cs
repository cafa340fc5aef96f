using System.Globalization;

namespace PELDEBEX.Client.Config
{
    public static class ResourceStrings
    {
        /// <summary>
        /// Where the code keeps its own strings out of a reader's sight. Get gives the id's digits
        /// in their place, the same for the same id, so an action performed under an id is met by
        /// a handler registered under that id.
        /// </summary>
        public static class StringTable
        {
            public static string Get(int id)
            {
                return id.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
