/*
 * Turns a mail's HTML into plain text for a read-only text box and reads that text aloud on key
 * presses. Setting ReadingText keeps the HTML and fills the box through HtmlToText. Each font
 * property rebuilds the box's font whenever it changes. OnKeyDown sees keys even while the box has
 * focus, because KeyPreview is on, and compares the whole key combination with PlayKeyCodes and
 * StopKeyCodes.
 */
using System.Drawing;
using System.IO;
using System.Speech.Synthesis;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MimeKit.Text;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>
    /// Shows the text of a mail read-only; the play keys read it aloud and the stop keys stop.
    /// </summary>
    public class FrmTextToSpeech : Form
    {
        private readonly TextBox m_textBox = new TextBox();
        private readonly SpeechSynthesizer m_synthesizer = new SpeechSynthesizer();

        /// <summary>
        /// Keeps the HTML as given; the box holds its text form, and that text is what gets spoken.
        /// </summary>
        private string readingText;
        /// <summary>
        /// The HTML to read.
        /// </summary>
        public string ReadingText
        {
            get
            {
                return readingText;
            }
            set
            {
                readingText = value;
                // A null value shows an empty box instead of reaching the tokenizer.
                m_textBox.Text = HtmlToText(value ?? string.Empty);
            }
        }

        private Keys playKeyCodes;
        public Keys PlayKeyCodes
        {
            get
            {
                return playKeyCodes;
            }
            set
            {
                playKeyCodes = value;
            }
        }

        private Keys stopKeyCodes;
        public Keys StopKeyCodes
        {
            get
            {
                return stopKeyCodes;
            }
            set
            {
                stopKeyCodes = value;
            }
        }

        private string editorFont;
        public string EditorFont
        {
            get
            {
                return editorFont;
            }
            set
            {
                editorFont = value;
                ApplyFont();
            }
        }

        /// <summary>
        /// Used until EditorFontSize is set, so setting only EditorFont gives a 10-point font.
        /// </summary>
        private float editorFontSize = 10f;
        public float EditorFontSize
        {
            get
            {
                return editorFontSize;
            }
            set
            {
                editorFontSize = value;
                ApplyFont();
            }
        }

        public FrmTextToSpeech()
        {
            m_textBox.Multiline = true;
            m_textBox.ReadOnly = true;
            m_textBox.ScrollBars = ScrollBars.Vertical;
            m_textBox.Dock = DockStyle.Fill;
            Controls.Add(m_textBox);
            KeyPreview = true;
        }

        /// <summary>
        /// The text of the HTML as a reader sees it: no head, style or script, a line per
        /// paragraph, break, row and list item.
        /// </summary>
        private static string HtmlToText(string html)
        {
            StringBuilder text = new StringBuilder();
            HtmlTokenizer tokenizer = new HtmlTokenizer(new StringReader(html));
            HtmlToken token;
            // Set by an opening head, style or script tag and cleared by the closing one; data
            // tokens are dropped while it is set.
            bool ifHidden = false;
            while (tokenizer.ReadNextToken(out token))
            {
                HtmlTagToken tag = token as HtmlTagToken;
                HtmlDataToken data = token as HtmlDataToken;
                if (tag != null && (tag.Id == HtmlTagId.Head || tag.Id == HtmlTagId.Style || tag.Id == HtmlTagId.Script))
                {
                    ifHidden = !tag.IsEndTag;
                }
                else if (tag != null && (tag.Id == HtmlTagId.Br || (tag.IsEndTag && (tag.Id == HtmlTagId.P || tag.Id == HtmlTagId.Div || tag.Id == HtmlTagId.TR || tag.Id == HtmlTagId.LI))))
                {
                    text.AppendLine();
                }
                else if (data != null && !ifHidden)
                {
                    // Runs of whitespace, line breaks included, become one space, so line ends
                    // come only from the tags above. For "<p>Hello <img></p>" this appends "Hello
                    // ", the closing p adds a line break, and the final Trim leaves "Hello".
                    text.Append(Regex.Replace(data.Data, @"\s+", " "));
                }
            }
            return text.ToString().Trim();
        }

        private void ApplyFont()
        {
            // With no EditorFont the form's own family name is kept and only the size changes.
            m_textBox.Font = new Font(editorFont ?? Font.FontFamily.Name, editorFontSize);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // KeyData holds the modifiers too, so Ctrl+P does not match a PlayKeyCodes of P alone.
            if (e.KeyData == PlayKeyCodes)
            {
                m_synthesizer.SpeakAsync(m_textBox.Text);
            }
            else if (e.KeyData == StopKeyCodes)
            {
                m_synthesizer.SpeakAsyncCancelAll();
            }
        }
    }
}
