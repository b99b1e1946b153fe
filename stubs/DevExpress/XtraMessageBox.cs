// Stand-in for DevExpress's XtraMessageBox (DevExpress is served by no registry here): a plain MessageBox.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        /// <summary>Set by tests only: answers (text, caption) without a window.</summary>
        public static Func<string, string, DialogResult> Answer;

        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return Answer != null ? Answer(text, caption) : MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
