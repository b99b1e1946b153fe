using System.Windows.Forms;
using DevExpress.XtraBars;

namespace Torvoza.Controls
{
    public enum EditStatus { Browse, New }

    /// <summary>The base window of the product's bills: the toolbar on top, the status bar below, their images and the edit state.</summary>
    public class FormBill : Form
    {
        protected Bar barNavigation = new Bar { Dock = DockStyle.Top };
        protected Bar barStatus = new Bar { Dock = DockStyle.Bottom };
        protected ImageList imageList1 = new ImageList();
        protected PopupMenu popupMenuContext = new PopupMenu();

        public EditStatus CurrentEditStatus { get; set; }

        public FormBill()
        {
            Controls.Add(barNavigation);
            Controls.Add(barStatus);
        }
    }
}
