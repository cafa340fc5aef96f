using System.Collections.Generic;

namespace PELDEBEX.Client.Language
{
    /// <summary>
    /// The program's texts by key. A key that the table does not hold comes back as it is.
    /// </summary>
    public static class LanguageService
    {
        private static readonly Dictionary<string, string> m_texts = new Dictionary<string, string>
        {
            { "$Prompt_AttachPathOverflow", "The path of the file is too long to copy it." },
            { "$Prompt_QueryError", "The query results could not be shown." },
            { "$Prompt_FatalError", "Error" },
            { "$TempAction_Server_ItemRemoving", "Sending the changes to the server" }
        };

        public static string GetString(string key)
        {
            string text;
            return key != null && m_texts.TryGetValue(key, out text) ? text : key;
        }

        public static string GetString(string key, object[] args)
        {
            return string.Format(GetString(key), args);
        }
    }
}
