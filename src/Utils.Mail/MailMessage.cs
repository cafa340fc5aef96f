using System.IO;
using MimeKit;
using MimeKit.Text;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Utils.Mail
{
    /// <summary>
    /// A mail read from an .eml file.
    /// </summary>
    public class MailMessage
    {
        private readonly MimeMessage m_message;

        public MailMessage(string emlPath)
        {
            m_message = MimeMessage.Load(emlPath);
        }

        /// <summary>
        /// The HTML body (a text-only mail's text turned into HTML). Each part that the HTML names
        /// as cid: is saved into destFolder, and the reference points to the saved file.
        /// </summary>
        public string GetHtmlAndSaveRelatedFilesForLocal(string destFolder)
        {
            string html = m_message.HtmlBody ?? new TextToHtml().Convert(m_message.TextBody ?? string.Empty);
            foreach (MimeEntity entity in m_message.BodyParts)
            {
                MimePart part = entity as MimePart;
                if (part == null || string.IsNullOrEmpty(part.ContentId) || !html.Contains("cid:" + part.ContentId))
                {
                    continue;
                }
                string path = Path.Combine(destFolder, Format.FormatFilename(part.FileName ?? part.ContentId));
                using (FileStream stream = File.Create(path))
                {
                    part.Content.DecodeTo(stream);
                }
                html = html.Replace("cid:" + part.ContentId, new System.Uri(path).AbsoluteUri);
            }
            return html;
        }
    }
}
