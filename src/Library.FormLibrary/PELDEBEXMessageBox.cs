using System.Windows.Forms;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>
    /// The program's message box, owned by its main window.
    /// </summary>
    public static class PELDEBEXMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(Client.Global.Global.FrmMain, text, caption, buttons, icon);
        }
    }
}
