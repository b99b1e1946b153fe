// Stand-in for DevExpress XtraEditors (DevExpress is served by no registry here): split container and
// repository items on Windows Forms, with only the members the project calls.
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public enum SplitFixedPanel { None, Panel1, Panel2 }

    public class SplitContainerControl : SplitContainer
    {
        /// <summary>False puts Panel2 below Panel1.</summary>
        public bool Horizontal
        {
            get { return Orientation == Orientation.Vertical; }
            set { Orientation = value ? Orientation.Vertical : Orientation.Horizontal; }
        }

        /// <summary>
        /// Starts as None here, taken from SplitContainer; DevExpress's SplitContainerControl
        /// starts with Panel1 fixed.
        /// </summary>
        public new SplitFixedPanel FixedPanel
        {
            get { return (SplitFixedPanel)base.FixedPanel; }
            set { base.FixedPanel = (FixedPanel)value; }
        }

        /// <summary>The size of the fixed panel.</summary>
        public int SplitterPosition
        {
            get { return FixedPanel == SplitFixedPanel.Panel2 ? (Horizontal ? Width : Height) - SplitterDistance - SplitterWidth : SplitterDistance; }
            set { SplitterDistance = FixedPanel == SplitFixedPanel.Panel2 ? System.Math.Max(0, (Horizontal ? Width : Height) - value - SplitterWidth) : value; }
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ExceptionMode { DisplayError, ThrowException, NoAction, Ignore }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);

    public class BaseContainerValidateEditorEventArgs : System.EventArgs
    {
        public object Value;
        public bool Valid = true;
        public string ErrorText;

        public BaseContainerValidateEditorEventArgs(object value)
        {
            Value = value;
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem
    {
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        public CharacterCasing CharacterCasing;
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        public readonly ArrayList Items = new ArrayList();
    }

    public class LookUpColumnInfo
    {
        public string Caption;
        public bool Visible = true;
    }

    public class RepositoryItemLookUpEdit : RepositoryItem
    {
        /// <summary>
        /// Takes only a DataTable here; DevExpress accepts any bindable list or a DataSet as
        /// DataSource.
        /// </summary>
        public DataTable DataSource;
        public bool ShowFooter = true, ShowHeader = true;
        public string ValueMember, DisplayMember, NullText = "[EditValue is null]";
        public readonly System.Collections.Generic.Dictionary<string, LookUpColumnInfo> Columns = new System.Collections.Generic.Dictionary<string, LookUpColumnInfo>();

        public void PopulateColumns()
        {
            Columns.Clear();
            foreach (DataColumn column in DataSource.Columns)
            {
                Columns[column.ColumnName] = new LookUpColumnInfo { Caption = column.ColumnName };
            }
        }

        /// <summary>The DisplayMember of the row whose ValueMember is value; NullText when there is none.</summary>
        public string GetDisplayText(object value)
        {
            foreach (DataRow row in DataSource.Rows)
            {
                if (row[ValueMember].Equals(value)) return row[DisplayMember].ToString();
            }
            return NullText;
        }
    }
}
