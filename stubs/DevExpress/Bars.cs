// Stand-in for DevExpress XtraBars (DevExpress is served by no registry here): bars on ToolStrip, with only
// the members the project calls.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public readonly BarItem Item;

        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }
    }

    public class Bar : ToolStrip
    {
    }

    public class BarItem : ToolStripButton
    {
        public event ItemClickEventHandler ItemClick;

        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    public class PopupMenu : Component, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
