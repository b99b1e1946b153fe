using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Torvoza.Controls
{
    public enum ToolbarItems { New, Save, Cancel, Export }

    /// <summary>Builds a bill's toolbar, enables its items by edit state and access right, and exports the grid.</summary>
    public class ToolbarManager
    {
        private readonly Bar _barNavigation;
        private readonly ToolStripLabel _status = new ToolStripLabel();
        private readonly Dictionary<ToolbarItems, BarItem> _items = new Dictionary<ToolbarItems, BarItem>();
        private readonly List<ToolbarItems> _denied = new List<ToolbarItems>();

        public ToolbarManager(Bar barNavigation, ImageList imageList, Bar barStatus)
        {
            _barNavigation = barNavigation;
            _barNavigation.ImageList = imageList;
            barStatus.Items.Add(_status);
        }

        public void InitToolbar(ToolbarItems[] items, ToolbarItems[] beginGroupItems)
        {
            foreach (ToolbarItems item in items)
            {
                if (Array.IndexOf(beginGroupItems, item) >= 0) _barNavigation.Items.Add(new ToolStripSeparator());
                BarItem barItem = new BarItem { Caption = item.ToString(), ImageKey = item.ToString() };
                _items[item] = barItem;
                _barNavigation.Items.Add(barItem);
            }
            if (_items.ContainsKey(ToolbarItems.Export)) _items[ToolbarItems.Export].ItemClick += delegate { Export(); };
        }

        public BarItem GetBarItem(ToolbarItems item)
        {
            return _items[item];
        }

        /// <summary>Browsing enables Edit and Export, editing Save and Cancel; an item without the right stays disabled.</summary>
        public void SetBarItemStatus(EditStatus state)
        {
            bool browse = state == EditStatus.Browse;
            foreach (KeyValuePair<ToolbarItems, BarItem> item in _items)
            {
                bool browseItem = item.Key == ToolbarItems.New || item.Key == ToolbarItems.Export;
                item.Value.Enabled = browseItem == browse && !_denied.Contains(item.Key);
            }
            _status.Text = browse ? "浏览" : "编辑";
        }

        public void SetBarItemAccessRight(ToolbarItems item, bool hasRight)
        {
            if (hasRight) return;
            _denied.Add(item);
            GetBarItem(item).Enabled = false;
        }

        /// <summary>Locks the items of a posted bill; this window's grades are never posted, so nothing changes.</summary>
        public void SetBarItemStatusByPost(bool isPost)
        {
        }

        /// <summary>Saves the rows of the grid that has the focus, else the form's first grid, to the CSV file the user picks.</summary>
        private void Export()
        {
            List<GridControl> grids = new List<GridControl>();
            FindGrids(_barNavigation.FindForm(), grids);
            grids.Sort((a, b) => a.TabIndex.CompareTo(b.TabIndex));
            GridView view = (grids.Find(g => g.ContainsFocus) ?? grids[0]).MainView;
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv" })
            {
                if (dialog.ShowDialog() == DialogResult.OK) ExportTo(view, dialog.FileName);
            }
        }

        /// <summary>Writes the view's rows to a CSV file: the visible columns, their captions as the header.</summary>
        public static void ExportTo(GridView view, string fileName)
        {
            List<GridColumn> columns = view.Columns.FindAll(c => c.Visible);
            columns.Sort((a, b) => a.VisibleIndex.CompareTo(b.VisibleIndex));
            StringBuilder csv = new StringBuilder();
            csv.AppendLine(string.Join(",", columns.ConvertAll(c => Quote(c.Caption))));
            for (int i = 0; i < view.RowCount; i++)
            {
                csv.AppendLine(string.Join(",", columns.ConvertAll(c => Quote(view.GetRowCellDisplayText(i, c.FieldName)))));
            }
            File.WriteAllText(fileName, csv.ToString(), Encoding.UTF8);
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        private static void FindGrids(Control parent, List<GridControl> grids)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is GridControl) grids.Add((GridControl)control);
                else FindGrids(control, grids);
            }
        }
    }
}
