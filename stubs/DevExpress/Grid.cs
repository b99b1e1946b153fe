// Stand-in for DevExpress XtraGrid (DevExpress is served by no registry here): the grid on a DataGridView and its
// view over a DataView of the DataSource (row handle = index in the filtered view), with only the members the
// project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public readonly List<BaseView> ViewCollection = new List<BaseView>();
        private GridView _mainView;

        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            MultiSelect = false;
        }

        /// <summary>A click gives the grid the keyboard focus, which Mono's DataGridView does not take by itself.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        public GridView MainView
        {
            get { return _mainView; }
            set { _mainView = value; value.GridControl = this; }
        }

        public new object DataSource
        {
            get { return MainView.Table; }
            // Any value but a DataTable throws an invalid cast here; DevExpress also accepts
            // lists, DataViews and DataSets.
            set { MainView.Bind((DataTable)value); }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit = true;
    }

    public class GridColumn
    {
        private readonly GridView _view;
        private RepositoryItem _columnEdit;
        internal DataGridViewColumn Column;
        internal readonly RepositoryItem DefaultEdit;
        public readonly string FieldName;
        public readonly OptionsColumn OptionsColumn = new OptionsColumn();

        internal GridColumn(GridView view, DataColumn column)
        {
            _view = view;
            FieldName = column.ColumnName;
            DefaultEdit = column.DataType == typeof(bool) ? new RepositoryItemCheckEdit() : (RepositoryItem)new RepositoryItemTextEdit();
        }

        public string Caption
        {
            get { return Column.HeaderText; }
            set { Column.HeaderText = value; }
        }

        public string ToolTip
        {
            get { return Column.ToolTipText; }
            set { Column.ToolTipText = value; }
        }

        public bool Visible
        {
            get { return Column.Visible; }
            set { Column.Visible = value; }
        }

        public int VisibleIndex
        {
            get { return Visible ? Column.DisplayIndex : -1; }
            set
            {
                Visible = value >= 0;
                if (value >= 0) Column.DisplayIndex = value;
            }
        }

        public RepositoryItem ColumnEdit
        {
            get { return _columnEdit; }
            set { _columnEdit = value; _view.ReplaceColumn(this); }
        }

        public RepositoryItem RealColumnEdit
        {
            get { return _columnEdit ?? DefaultEdit; }
        }
    }

    public class GridColumnCollection : List<GridColumn>
    {
        public GridColumn this[string fieldName]
        {
            get { return Find(c => c.FieldName == fieldName); }
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode { Default, ShowAlways, Never }

    public class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }

        /// <summary>
        /// BeginInit and EndInit do nothing in this stub; DevExpress views defer their
        /// initialization between the two calls.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);
    public delegate void FocusedColumnChangedEventHandler(object sender, FocusedColumnChangedEventArgs e);
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public int FocusedRowHandle;
    }

    public class FocusedColumnChangedEventArgs : EventArgs
    {
        public GridColumn FocusedColumn;
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public int RowHandle;
        public GridColumn Column;
        public object Value;
    }

    public class InvalidRowExceptionEventArgs : EventArgs
    {
        public string ErrorText;
        public ExceptionMode ExceptionMode = ExceptionMode.DisplayError;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);
    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

    public class InitNewRowEventArgs : EventArgs
    {
        public int RowHandle;
    }

    public class RowCellStyleEventArgs : EventArgs
    {
        public int RowHandle;
        public GridColumn Column;
        public AppearanceObject Appearance;
    }

    public class GridOptionsBehavior
    {
        private readonly GridView _view;
        private bool _editable = true;
        /// <summary>
        /// Stored but never read here, where an editor opens on a cell click whatever it says; in
        /// DevExpress it decides when editors open.
        /// </summary>
        public EditorShowMode EditorShowMode;

        internal GridOptionsBehavior(GridView view)
        {
            _view = view;
        }

        /// <summary>When false nothing can be typed: an open editor is dropped.</summary>
        public bool Editable
        {
            get { return _editable; }
            set
            {
                _editable = value;
                if (_view.GridControl == null) return;
                if (!value) _view.GridControl.CancelEdit();
                _view.GridControl.Invalidate();
            }
        }
    }

    public class GridOptionsCustomization
    {
        /// <summary>
        /// Neither flag is read here: columns are built NotSortable and no filter UI exists, while
        /// DevExpress lets the user sort and filter from the column headers when these are true.
        /// </summary>
        public bool AllowFilter = true, AllowSort = true;
    }

    public class GridOptionsNavigation
    {
        /// <summary>
        /// Stored but never read here; in DevExpress it makes Enter move focus to the next cell.
        /// </summary>
        public bool EnterMoveNextColumn;
    }

    public class GridOptionsSelection
    {
        public bool InvertSelection;
    }

    /// <summary>
    /// These change nothing on screen here; DevExpress shows or hides its footer, group panel and
    /// filter panel by them.
    /// </summary>
    public class GridOptionsView
    {
        public bool ShowFooter, ShowGroupPanel = true;
        public ShowFilterPanelMode ShowFilterPanelMode;
    }

    /// <summary>A combo cell that takes typed text; a lookup's display text gives its value, and NullText keeps the value.</summary>
    internal class ComboBoxCell : DataGridViewComboBoxCell
    {
        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            GridView view = ((GridControl)DataGridView).MainView;
            RepositoryItemLookUpEdit lookUp = view.ColumnAt(ColumnIndex).RealColumnEdit as RepositoryItemLookUpEdit;
            string text = Convert.ToString(formattedValue);
            if (lookUp == null) return text == "" ? (object)DBNull.Value : text;
            foreach (DataRow row in lookUp.DataSource.Rows)
            {
                if (row[lookUp.DisplayMember].ToString() == text) return row[lookUp.ValueMember];
            }
            return Value;
        }
    }

    public class GridView : BaseView
    {
        public const int NewItemRowHandle = -2147483647;
        private GridControl _grid;
        private DataView _view;
        private DataRow _newRow;
        private GridColumn _focusedColumn;
        private int _focusedRow = -1;
        private string _filter = "";
        // Set while an editor event runs: HideEditor then drops the value being validated or changed.
        private bool _inEditorEvent, _dropValue;
        // The row, field and value that a dropped edit puts back once the editor has closed.
        private object[] _restore;

        public readonly GridColumnCollection Columns = new GridColumnCollection();
        public readonly GridOptionsBehavior OptionsBehavior;
        public readonly GridOptionsCustomization OptionsCustomization = new GridOptionsCustomization();
        public readonly GridOptionsNavigation OptionsNavigation = new GridOptionsNavigation();
        public readonly GridOptionsSelection OptionsSelection = new GridOptionsSelection();
        public readonly GridOptionsView OptionsView = new GridOptionsView();

        public event InitNewRowEventHandler InitNewRow;
        public event RowCellStyleEventHandler RowCellStyle;
        public event CancelEventHandler ShowingEditor;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event FocusedColumnChangedEventHandler FocusedColumnChanged;
        /// <summary>
        /// CellValueChanging is raised here only when a check box is clicked; DevExpress raises it
        /// for every change a user makes in any cell editor.
        /// </summary>
        public event CellValueChangedEventHandler CellValueChanged, CellValueChanging;
        public event InvalidRowExceptionEventHandler InvalidRowException;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event KeyEventHandler KeyDown;

        public GridView()
        {
            OptionsBehavior = new GridOptionsBehavior(this);
        }

        public GridControl GridControl
        {
            get { return _grid; }
            set
            {
                if (_grid == value) return;
                _grid = value;
                value.CurrentCellChanged += delegate { SyncFocus(); };
                value.CellClick += delegate (object s, DataGridViewCellEventArgs e) { if (e.RowIndex >= 0) value.BeginEdit(true); };
                value.CellBeginEdit += OnCellBeginEdit;
                value.EditingControlShowing += OnEditingControlShowing;
                value.CellContentClick += OnCellContentClick;
                value.CellValidating += OnCellValidating;
                value.CellEndEdit += delegate
                {
                    object[] restore = _restore;
                    _restore = null;
                    if (restore != null) SetRowCellValue((int)restore[0], (string)restore[1], restore[2]);
                };
                value.CellValueChanged += delegate (object s, DataGridViewCellEventArgs e)
                {
                    if (e.RowIndex >= 0) CellValueChanged?.Invoke(this, CellArgs(e.RowIndex, e.ColumnIndex, value[e.ColumnIndex, e.RowIndex].Value));
                };
                value.CellFormatting += OnCellFormatting;
                value.DataError += OnDataError;
                value.KeyDown += delegate (object s, KeyEventArgs e) { KeyDown?.Invoke(this, e); };
            }
        }

        internal DataTable Table
        {
            get { return _view == null ? null : _view.Table; }
        }

        internal void Bind(DataTable table)
        {
            _view = new DataView(table) { RowFilter = _filter };
            Columns.Clear();
            _grid.Columns.Clear();
            foreach (DataColumn column in table.Columns)
            {
                GridColumn c = new GridColumn(this, column);
                Columns.Add(c);
                _grid.Columns.Add(c.Column = NewColumn(c));
            }
            ((DataGridView)_grid).DataSource = _view;
            SyncFocus();
        }

        private DataGridViewColumn NewColumn(GridColumn c)
        {
            RepositoryItem edit = c.RealColumnEdit;
            DataGridViewColumn column;
            if (edit is RepositoryItemCheckEdit) column = new DataGridViewCheckBoxColumn();
            else if (edit is RepositoryItemTextEdit) column = new DataGridViewTextBoxColumn();
            else
            {
                DataGridViewComboBoxColumn combo = new DataGridViewComboBoxColumn { CellTemplate = new ComboBoxCell() };
                RepositoryItemLookUpEdit lookUp = edit as RepositoryItemLookUpEdit;
                if (lookUp != null)
                {
                    foreach (DataRow row in lookUp.DataSource.Rows) combo.Items.Add(row[lookUp.DisplayMember].ToString());
                }
                column = combo;
            }
            column.Name = column.DataPropertyName = column.HeaderText = c.FieldName;
            column.SortMode = DataGridViewColumnSortMode.NotSortable;
            return column;
        }

        /// <summary>Shows the column again with the DataGridView column that fits its new editor.</summary>
        internal void ReplaceColumn(GridColumn c)
        {
            DataGridViewColumn old = c.Column, column = NewColumn(c);
            column.HeaderText = old.HeaderText;
            column.ToolTipText = old.ToolTipText;
            column.Visible = old.Visible;
            int index = old.Index;
            _grid.Columns.RemoveAt(index);
            _grid.Columns.Insert(index, c.Column = column);
        }

        internal GridColumn ColumnAt(int index)
        {
            return Columns.Find(c => c.Column.Index == index);
        }

        public bool Editable
        {
            get { return OptionsBehavior.Editable; }
        }

        /// <summary>
        /// The string is handed to DataView.RowFilter, so it follows that syntax here rather than
        /// the DevExpress criteria language.
        /// </summary>
        public string ActiveFilterString
        {
            get { return _filter; }
            set
            {
                _filter = value;
                if (_view != null) _view.RowFilter = value;
            }
        }

        public int RowCount
        {
            get { return _view == null ? 0 : _view.Count; }
        }

        public DataRow GetDataRow(int rowHandle)
        {
            if (rowHandle == NewItemRowHandle) return _newRow;
            return rowHandle >= 0 && rowHandle < RowCount ? _view[rowHandle].Row : null;
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            DataRow row = GetDataRow(rowHandle);
            return row == null || !row.Table.Columns.Contains(fieldName) ? null : row[fieldName];
        }

        /// <summary>Writes the value into the row; a field that the table lacks is passed over.</summary>
        public void SetRowCellValue(int rowHandle, string fieldName, object value)
        {
            DataRow row = GetDataRow(rowHandle);
            if (row == null || !row.Table.Columns.Contains(fieldName)) return;
            row[fieldName] = value ?? DBNull.Value;
            _grid.Invalidate();
        }

        public object GetFocusedRowCellValue(string fieldName)
        {
            return GetRowCellValue(_focusedRow, fieldName);
        }

        public void SetFocusedRowCellValue(string fieldName, object value)
        {
            SetRowCellValue(_focusedRow, fieldName, value);
        }

        public string GetRowCellDisplayText(int rowHandle, string fieldName)
        {
            return GetDisplayText(Columns[fieldName], GetRowCellValue(rowHandle, fieldName));
        }

        public string GetFocusedRowCellDisplayText(string fieldName)
        {
            return GetRowCellDisplayText(_focusedRow, fieldName);
        }

        public object FocusedValue
        {
            get { return _focusedColumn == null ? null : GetFocusedRowCellValue(_focusedColumn.FieldName); }
        }

        public int FocusedRowHandle
        {
            get { return _focusedRow; }
            set { MoveTo(value, _focusedColumn); }
        }

        public GridColumn FocusedColumn
        {
            get { return _focusedColumn; }
            set { MoveTo(_focusedRow, value); }
        }

        /// <summary>Moves the current cell, which raises the focus events; without a row the column is only kept.</summary>
        private void MoveTo(int rowHandle, GridColumn column)
        {
            if (rowHandle < 0 || rowHandle >= _grid.Rows.Count)
            {
                _focusedColumn = column;
                return;
            }
            DataGridViewColumn target = column != null && column.Visible ? column.Column : _grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
            if (target != null) _grid.CurrentCell = _grid[target.Index, rowHandle];
        }

        private void SyncFocus()
        {
            DataGridViewCell cell = _grid.CurrentCell;
            int row = cell == null ? -1 : cell.RowIndex;
            GridColumn column = cell == null ? _focusedColumn : ColumnAt(cell.ColumnIndex);
            bool rowChanged = row != _focusedRow, columnChanged = column != _focusedColumn;
            _focusedRow = row;
            _focusedColumn = column;
            if (rowChanged) FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs { FocusedRowHandle = row });
            if (columnChanged && column != null) FocusedColumnChanged?.Invoke(this, new FocusedColumnChangedEventArgs { FocusedColumn = column });
        }

        /// <summary>Adds a row at the end as a user would: InitNewRow fills it, then it joins the table and takes the focus.</summary>
        public void AddNewRow()
        {
            // Here the row joins the table at once and is focused by its index; DevExpress keeps a
            // row added this way at NewItemRowHandle until it is posted.
            _grid.EndEdit();
            _newRow = Table.NewRow();
            InitNewRow?.Invoke(this, new InitNewRowEventArgs { RowHandle = NewItemRowHandle });
            DataRow row = _newRow;
            _newRow = null;
            Table.Rows.Add(row);
            for (int i = 0; i < RowCount; i++)
            {
                if (_view[i].Row == row) MoveTo(i, _focusedColumn);
            }
        }

        public void DeleteRow(int rowHandle)
        {
            _grid.CancelEdit();
            _view[rowHandle].Delete();
            SyncFocus(); // Mono moves the current cell off a deleted row without raising CurrentCellChanged
        }

        public void PostEditor()
        {
            if (_grid.IsCurrentCellInEditMode) _grid.EndEdit();
        }

        public void UpdateCurrentRow()
        {
            PostEditor();
            if (_view != null) _grid.BindingContext[_view].EndCurrentEdit();
        }

        public void HideEditor()
        {
            if (_inEditorEvent) _dropValue = true;
            else _grid.CancelEdit();
        }

        protected virtual string GetDisplayText(GridColumn column, object value)
        {
            RepositoryItemLookUpEdit lookUp = column.RealColumnEdit as RepositoryItemLookUpEdit;
            if (lookUp != null) return lookUp.GetDisplayText(value);
            return value == null ? "" : value.ToString();
        }

        private CellValueChangedEventArgs CellArgs(int rowHandle, int columnIndex, object value)
        {
            return new CellValueChangedEventArgs { RowHandle = rowHandle, Column = ColumnAt(columnIndex), Value = value };
        }

        private void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs(!Editable || !ColumnAt(e.ColumnIndex).OptionsColumn.AllowEdit);
            if (!args.Cancel) ShowingEditor?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        private void OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            RepositoryItem edit = ColumnAt(_grid.CurrentCell.ColumnIndex).RealColumnEdit;
            TextBox textBox = e.Control as TextBox;
            if (textBox != null) textBox.CharacterCasing = edit is RepositoryItemTextEdit ? ((RepositoryItemTextEdit)edit).CharacterCasing : CharacterCasing.Normal;
            RepositoryItemComboBox combo = edit as RepositoryItemComboBox;
            ComboBox comboBox = e.Control as ComboBox;
            if (combo != null && comboBox != null)
            {
                comboBox.DropDownStyle = ComboBoxStyle.DropDown;
                comboBox.Items.Clear();
                comboBox.Items.AddRange(combo.Items.ToArray());
                comboBox.Text = Convert.ToString(_grid.CurrentCell.FormattedValue);
            }
        }

        /// <summary>Raises an editor event; returns whether a handler dropped the value with HideEditor.</summary>
        private bool RaiseEditorEvent(Action raise)
        {
            _inEditorEvent = true;
            _dropValue = false;
            try
            {
                raise();
            }
            finally
            {
                _inEditorEvent = false;
            }
            return _dropValue;
        }

        /// <summary>A check box raises CellValueChanging as it is ticked, then its value is posted unless dropped.</summary>
        private void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewCheckBoxCell cell = _grid.CurrentCell as DataGridViewCheckBoxCell;
            if (cell == null || !cell.IsInEditMode) return;
            if (RaiseEditorEvent(() => CellValueChanging?.Invoke(this, CellArgs(cell.RowIndex, cell.ColumnIndex, cell.EditedFormattedValue)))) _grid.CancelEdit();
            else _grid.EndEdit();
            cell.EditingCellValueChanged = false; // else Mono paints and toggles the box from the ended edit
        }

        private void OnCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (!_grid.IsCurrentCellInEditMode || e.RowIndex >= RowCount) return;
            // Mono's DataGridView hands over the value already parsed by the cell.
            GridColumn column = ColumnAt(e.ColumnIndex);
            object value = e.FormattedValue ?? DBNull.Value;
            if (Convert.ToString(value) == Convert.ToString(GetRowCellValue(e.RowIndex, column.FieldName))) return;
            BaseContainerValidateEditorEventArgs args = new BaseContainerValidateEditorEventArgs(value);
            RaiseEditorEvent(() => ValidatingEditor?.Invoke(this, args));
            _grid.Rows[e.RowIndex].ErrorText = args.Valid || _dropValue ? "" : args.ErrorText;
            e.Cancel = !args.Valid && !_dropValue;
            if (_dropValue) _restore = new object[] { e.RowIndex, column.FieldName, GetRowCellValue(e.RowIndex, column.FieldName) };
        }

        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= RowCount) return;
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (!(column.RealColumnEdit is RepositoryItemCheckEdit))
            {
                e.Value = GetDisplayText(column, e.Value);
                e.FormattingApplied = true;
            }
            RowCellStyleEventArgs args = new RowCellStyleEventArgs { RowHandle = e.RowIndex, Column = column, Appearance = new AppearanceObject { ForeColor = e.CellStyle.ForeColor, BackColor = e.CellStyle.BackColor } };
            RowCellStyle?.Invoke(this, args);
            e.CellStyle.ForeColor = args.Appearance.ForeColor;
            e.CellStyle.BackColor = args.Appearance.BackColor;
        }

        private void OnDataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            InvalidRowExceptionEventArgs args = new InvalidRowExceptionEventArgs { ErrorText = e.Exception.Message };
            InvalidRowException?.Invoke(this, args);
            e.ThrowException = false;
            if (args.ExceptionMode == ExceptionMode.DisplayError) XtraMessageBox.Show(args.ErrorText, "Error");
        }
    }
}
