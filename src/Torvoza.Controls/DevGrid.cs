/*
 * Extends the grid view with keyboard row editing while it is editable: Insert, or Down on the
 * last row, adds a row, and Delete removes the focused one after an optional prompt and veto
 * event. The view can also blank zero values and tint editable cells.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Torvoza.Controls
{
    public class DevGridControl : GridControl
    {
    }

    /// <summary>The product's grid view: rows added at the end and deleted with the Delete key while editable,
    /// zeros shown or blank, and editable cells tinted.</summary>
    public class DevGridView : GridView
    {
        public delegate bool OnBeforeDeleteRowEventHander(int rowHandle);
        public delegate bool OnAfterDeleteRowEventHander(int rowHandle);

        public event OnBeforeDeleteRowEventHander BeforeDeleteRow;
        public event OnAfterDeleteRowEventHander AfterDeleteRow;
        /// <summary>
        /// All false until set, so a new view neither adds nor deletes rows by key, nor tints
        /// cells.
        /// </summary>
        public bool AllowAddRow, AllowDeleteRow, ShowDeleteMessage, AllowSetEditColumnColor;
        public bool DisplayZeros = true;

        public DevGridView()
        {
            KeyDown += OnKeyDown;
            RowCellStyle += delegate (object sender, RowCellStyleEventArgs e)
            {
                if (AllowSetEditColumnColor && Editable && e.Column.OptionsColumn.AllowEdit) e.Appearance.BackColor = Color.LightYellow;
            };
        }

        /// <summary>Adds a row at the end as a user would, without opening an editor.</summary>
        public void NewRow()
        {
            AddNewRow();
        }

        protected override string GetDisplayText(GridColumn column, object value)
        {
            string text = base.GetDisplayText(column, value);
            decimal number;
            // Only non-string values are blanked: a decimal 0.00 shown as "0.00" becomes empty,
            // while a text cell holding "0" keeps it.
            return !DisplayZeros && !(value is string) && decimal.TryParse(text, out number) && number == 0 ? "" : text;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!Editable) return;
            // && binds tighter than ||, so Insert adds anywhere and Down only on the last row; on
            // an empty grid the focus -1 equals RowCount - 1, so Down adds a row there too.
            if (AllowAddRow && (e.KeyCode == Keys.Insert || e.KeyCode == Keys.Down && FocusedRowHandle == RowCount - 1))
            {
                e.Handled = true;
                NewRow();
            }
            else if (AllowDeleteRow && e.KeyCode == Keys.Delete && FocusedRowHandle >= 0)
            {
                e.Handled = true;
                int rowHandle = FocusedRowHandle;
                // No is the default button, so pressing Enter at the prompt keeps the row; a
                // BeforeDeleteRow handler returning false also keeps it.
                if (ShowDeleteMessage && XtraMessageBox.Show("是否删除当前行？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                if (BeforeDeleteRow != null && !BeforeDeleteRow(rowHandle)) return;
                DeleteRow(rowHandle);
                AfterDeleteRow?.Invoke(rowHandle);
            }
        }
    }
}
