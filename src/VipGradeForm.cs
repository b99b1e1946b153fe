/*
 * Edits a membership grade hierarchy in two linked grids. The top grid holds grades (group, code,
 * parent grade, flags) and the bottom grid holds each grade's upgrade rules, both bound to tables
 * of one DataSet that VipGradeDAL.Select loads. Load builds the toolbar, enters Browse state and
 * binds the data. Edit makes both views editable and fetches the grade codes already assigned to
 * customer records into _vipGroupByVipGrade, which then drives highlighting and blocks renaming or
 * deleting those grades. Moving focus in the top grid filters the rules to the focused grade and
 * refills the parent-grade list with other grades of the same group. Save posts editors, drops
 * blank rows, checks required fields and parent loops, then writes through the DAL, while Cancel
 * rolls the DataSet back.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.Utils;
using Torvoza.Controls;
using Torvoza.Eip;
using Torvoza.Core;
using Torvoza.Common;
using Torvoza.Fgs.Agent;
using Torvoza.Vip.Agent;
using VipGradeDAL = Torvoza.Vip.Agent.VipGrade;
namespace Torvoza.Vip
{
    /// <summary>窗体【会员等级体系】</summary>
    public class VipGradeForm : FormBill
    {
        /// <summary>
        /// Module name and DLL name are passed only to RecordOperateLogData after a successful
        /// save.
        /// </summary>
        private const string ModuleName = "会员政策";               //模块名称
        private const string FileName = "Torvoza.Vip.VipGrade.dll";      //模块对应的DLL
        /// <summary>
        /// Created in ToolbarSetting; SetControlsState calls into it, so ToolbarSetting must run
        /// first, which is the order Load keeps.
        /// </summary>
        private ToolbarManager _BarManager = null;
        private DevGridControl devGridControl1;
        private DevGridView gridView1;
        private DevGridControl dgDetail;
        private DevGridView gvDetail;
        /// <summary>
        /// Holds the VipGrade master table and the VipGradeUpPolicy detail table. SetViewData
        /// replaces it, Cancel rolls it back with RejectChanges, and Save commits it with
        /// AcceptChanges.
        /// </summary>
        private DataSet _DsVipGrade = null;
        private readonly string MAINTABLENAME = "VipGrade";
        private readonly string DETAILTABLENAME = "VipGradeUpPolicy";
        private System.ComponentModel.IContainer components = null;
        private SplitContainerControl splitContainerControl1;
        /// <summary>
        /// Grade codes already used by customer records. It is filled when editing starts and reset
        /// to null on save or cancel, so null means browse mode. RowCellStyle checks for null, but
        /// ShowingEditor and BeforeDeleteRow read its rows directly and rely on the views becoming
        /// editable only after ToolbarNew_Click has filled it.
        /// </summary>
        private DataTable _vipGroupByVipGrade = null;
        public VipGradeForm()
        {
            InitializeComponent();
        }

        #region Toolbar设置
        /// <summary>
        /// The New button acts as Edit: it gets a new caption, its handler switches the form into
        /// edit mode, and it is enabled only when the user holds the Modify right on VipGrade.
        /// </summary>
        private void ToolbarSetting()
        {
            _BarManager = new ToolbarManager(barNavigation, imageList1, barStatus);
            _BarManager.InitToolbar(new ToolbarItems[] { ToolbarItems.New, // 修改成编辑按钮
                ToolbarItems.Save,
                ToolbarItems.Cancel,
                ToolbarItems.Export }, new ToolbarItems[] { ToolbarItems.Save, ToolbarItems.Export });
            _BarManager.GetBarItem(ToolbarItems.Save).ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ToolbarSave_Click);
            _BarManager.GetBarItem(ToolbarItems.New).ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ToolbarNew_Click);
            _BarManager.GetBarItem(ToolbarItems.Cancel).ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ToolbarCancel_Click);
            _BarManager.GetBarItem(ToolbarItems.New).Caption = "编辑(&E)";
            _BarManager.SetBarItemAccessRight(ToolbarItems.New, AccessRightManager.IsHaveRight("VipGrade", "Modify"));

        }


        #endregion

        #region Load事件
        /// <summary>
        /// ToolbarSetting must come before SetControlsState, which uses _BarManager; the grids are
        /// bound last.
        /// </summary>
        private void VipGradeForm_Load(object sender, EventArgs e)
        {
            ToolbarSetting();
            SetControlsState(EditStatus.Browse);
            SetViewData();
        }
        #endregion

        #region SetControlsState(设置控件状态)
        /// <summary>
        /// Stores the state on the form, lets the toolbar enable or disable its items for it, and
        /// switches both views together. Browse is the only read-only state; any other value, New
        /// included, makes both grids editable.
        /// </summary>
        private void SetControlsState(EditStatus state)
        {
            this.CurrentEditStatus = state;
            _BarManager.SetBarItemStatus(state);
            _BarManager.SetBarItemStatusByPost(true);
            if (state == EditStatus.Browse)
            {
                this.gridView1.OptionsBehavior.Editable = false;
                this.gvDetail.OptionsBehavior.Editable = false;
            }
            else
            {
                this.gridView1.OptionsBehavior.Editable = true;
                this.gvDetail.OptionsBehavior.Editable = true;
            }
        }
        #endregion

        #region SetViewData（设置视图）
        private void SetViewData()
        {
            gvDetail.DisplayZeros = true;//在调用一次，否则下次不起效

            // Every call reloads a fresh DataSet, which replaces any unsaved rows.
            _DsVipGrade = VipGradeDAL.Select();
            // With the keys and constraints removed, a blank or duplicate grade code typed during
            // editing raises no DataTable constraint exception. Uniqueness and required fields are
            // checked instead by the ValidatingEditor handlers and by ToolbarSave_Click.
            GenericCommon.RemoveDataTableKey(_DsVipGrade.Tables[this.MAINTABLENAME]);
            _DsVipGrade.Tables[this.MAINTABLENAME].Constraints.Clear();
            devGridControl1.DataSource = _DsVipGrade.Tables[this.MAINTABLENAME];

            _DsVipGrade.Tables[DETAILTABLENAME].PrimaryKey = null;
            dgDetail.DataSource = _DsVipGrade.Tables[DETAILTABLENAME];

            // UpType stores the dictionary ID and displays its Name, with the ID column hidden. An
            // empty NullText keeps an unset cell blank.
            RepositoryItemLookUpEdit riUpType = new RepositoryItemLookUpEdit();
            riUpType.DataSource = Generic.GetTableData("DictVipUpType");
            riUpType.ShowFooter = false;
            riUpType.ShowHeader = false;
            riUpType.ValueMember = "ID";
            riUpType.DisplayMember = "Name";
            riUpType.PopulateColumns();
            riUpType.Columns["ID"].Caption = "编号";
            riUpType.Columns["ID"].Visible = false;
            riUpType.Columns["Name"].Caption = "升级方式";
            riUpType.NullText = "";
            gvDetail.Columns["UpType"].ColumnEdit = riUpType;

            // Starts with no items; the focus handlers refill it with grades from the focused
            // row's group whenever the ParentVipGrade column is entered or the focused row
            // changes.
            RepositoryItemComboBox riCombParent = new RepositoryItemComboBox();
            gridView1.Columns["ParentVipGrade"].ColumnEdit = riCombParent;


            // Only the listed fields stay visible, and every other column of the master table is
            // hidden. TaobaoVipGradeSN may be shown again below.
            for (int i = 0; i < gridView1.Columns.Count; i++)
            {
                string fieldName = gridView1.Columns[i].FieldName;
                if (fieldName == "VipGradeGroup" || fieldName == "VipGrade" || fieldName == "VipGradeName" || fieldName == "ParentVipGrade" || fieldName == "IsDefault" || fieldName == "IsAddValue" || fieldName == "ValidDays" || fieldName == "NotIntegral" || fieldName == "NotAllowExchange" || fieldName == "AddValueRestoreDpPrice" || fieldName == "SMS_MEMBERLEVELRIVERIFICATIONCODE")
                {
                    gridView1.Columns[i].Visible = true;
                }
                else
                {
                    gridView1.Columns[i].Visible = false;
                }
            }

            // The detail VipGrade is filled from the focused master row in gvDetail_InitNewRow and
            // is used by the detail filter, so it is not shown.
            gvDetail.Columns["VipGrade"].Visible = false;

            gridView1.Columns["VipGradeGroup"].VisibleIndex = 0;
            gridView1.Columns["VipGradeGroup"].Caption = "等级组";
            gridView1.Columns["VipGrade"].Caption = "等级";
            gridView1.Columns["VipGradeName"].Caption = "等级说明";
            gridView1.Columns["ParentVipGrade"].Caption = "上级等级";
            gridView1.Columns["IsDefault"].Caption = "默认等级";

            gvDetail.Columns["UpgradeCycle"].Caption = "周期(天)";
            gvDetail.Columns["IntegralStep"].Caption = "升级分数";
            gvDetail.Columns["AmountStep"].Caption = "升级金额";
            gvDetail.Columns["UpType"].Caption = " 升级方式";
            gridView1.Columns["IsAddValue"].Caption = "是否充值";
            gridView1.Columns["ValidDays"].Caption = "有效天数";
            gridView1.Columns["NotIntegral"].Caption = "不积分";
            gridView1.Columns["NotAllowExchange"].Caption = "不能积分兑换";
            gridView1.Columns["AddValueRestoreDpPrice"].Caption = "预付消费限正价";
            gridView1.Columns["SMS_MEMBERLEVELRIVERIFICATIONCODE"].Caption = "是否短信验证（EPOS)";

            // The column is touched only if the loaded table has it, and it is shown only when the
            // UseAliIntegral option equals "1".
            if (gridView1.Columns["TaobaoVipGradeSN"] != null)
            {
                gridView1.Columns["TaobaoVipGradeSN"].Caption = "淘宝等级编号";
                gridView1.Columns["TaobaoVipGradeSN"].Visible = CacheManager.GetOption("UseAliIntegral")=="1";
            }

            
            // The 36500-day limit in this tooltip is enforced by the ValidatingEditor handlers of
            // both views.
            gridView1.Columns["ValidDays"].ToolTip = "天数请不要超出36500，为空即是不限制。";

            gvDetail.Columns["UpgradeCycle"].ToolTip = "天数请不要超出36500，为空即是不限制。";

            (gridView1.Columns["VipGrade"].RealColumnEdit as RepositoryItemTextEdit).CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            // Makes the freshly loaded data the baseline, so a later Cancel's RejectChanges
            // returns to exactly this state.
            _DsVipGrade.AcceptChanges();
            // Filters the rules to the focused grade; for example, a focused grade A1 gives the
            // filter VipGrade='A1'. With no rows, no filter is set.
            if (gridView1.RowCount > 0)
            {
                gvDetail.ActiveFilterString = string.Format("VipGrade='{0}'", ConvertService.ConvertToString(gridView1.GetFocusedRowCellValue("VipGrade")));
            }
        }
        #endregion

        #region ToolbarNew_Click(新增)
        /// <summary>
        /// Makes both grids editable and focuses the master grid. If the grid is empty, it adds a
        /// row so there is somewhere to type.
        /// </summary>
        private void ToolbarNew_Click(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            SetControlsState(EditStatus.New);
            this.devGridControl1.Select();
            if (gridView1.RowCount == 0)
            {
                gridView1.NewRow();
            }
            // Loads the distinct grades found in CustomerVip. These grades are highlighted, cannot
            // be renamed in the grid and cannot be deleted until the next save or cancel.
            _vipGroupByVipGrade = Torvoza.Fgs.Agent.Generic.GetDistinctFieldForDataTable("CustomerVip", "VipGrade");                       
        }
        #endregion

        #region ToolbarCancel_Click (撤单)
        private void ToolbarCancel_Click(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The default button is No. On Yes, both tables go back to the last AcceptChanges,
            // which is either the load or the last save.
            if (XtraMessageBox.Show("是否撤消此次更改？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                _DsVipGrade.RejectChanges();
                SetControlsState(EditStatus.Browse);

                // Setting this to null turns off the highlighting in RowCellStyle and marks the
                // form as out of edit mode.
                _vipGroupByVipGrade = null;
            }
        }
        #endregion

        #region ToolbarSave_Click(保存)
        private void ToolbarSave_Click(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            gvDetail.PostEditor(); //最后再检查一次Editor保存改正?
            gridView1.PostEditor(); //最后再检查一次Editor保存改正?
            // Commits the row being edited into the DataTable, so the emptiness checks and the
            // save see its values.
            gridView1.UpdateCurrentRow(); //编辑完成保存提交编辑行
            #region 检查录入数据,清除空行
            // Detail rows are cleared first, and their VipGrade key and the not-chosen UpType -1 are
            // ignored when judging emptiness, because gvDetail_InitNewRow always sets both on a new
            // detail row and it would otherwise never count as empty.
            DeleteEmptyDetailRow(_DsVipGrade.Tables[DETAILTABLENAME]);
            // A master row counts as empty when every non-bool column is blank; the bool columns
            // are ignored because InitNewRow always sets them to false.
            DeleteEmptyRow(_DsVipGrade.Tables[MAINTABLENAME]);
            // Rows.Count still includes rows marked Deleted, so a save that only deletes grades
            // passes this check.
            if (_DsVipGrade.Tables[MAINTABLENAME].Rows.Count == 0)
            {
                BusinessCommon.ShowMessage("没有数据可保存！", "系统提示");
                return;
            }
            // Checks the visible rows in order. The first row with a blank group or grade gets
            // focus on the blank cell, and nothing is saved.
            for (int i = 0; i < gridView1.RowCount; i++)
            {
                if (ConvertService.ConvertToString(this.gridView1.GetRowCellValue(i, "VipGradeGroup")) == "")
                {
                    BusinessCommon.ShowMessage("等级组不能为空", "系统提示");
                    this.gridView1.FocusedRowHandle = i;
                    this.gridView1.FocusedColumn = this.gridView1.Columns["VipGradeGroup"];
                    return;
                }
                if (ConvertService.ConvertToString(this.gridView1.GetRowCellValue(i, "VipGrade")) == "")
                {
                    BusinessCommon.ShowMessage("等级不能为空", "系统提示");
                    this.gridView1.FocusedRowHandle = i;
                    this.gridView1.FocusedColumn = this.gridView1.Columns["VipGrade"];
                    return;
                }
            }
            // Any row returned means a parent chain loops back on itself, for example A whose
            // parent is B while B's parent is A; the save stops.
            DataSet dsCircularGrade= VipGradeDAL.CheckVipGradeForCte(_DsVipGrade);
            if(0<dsCircularGrade.Tables[0].Rows.Count)
            {
                BusinessCommon.ShowMessage("会员上级等级设置存在死循环，请检查！", "系统提示");
                return;
            }
            #endregion

            // The DAL writes before the form returns to Browse. If Save throws, the form stays in
            // edit mode with its changes still pending.
            VipGradeDAL.Save(_DsVipGrade);
            SetControlsState(EditStatus.Browse);
            // Marks all rows unchanged, so a later Cancel cannot undo work that has already been
            // saved.
            _DsVipGrade.AcceptChanges();
            _vipGroupByVipGrade = null;
            BusinessCommon.ShowMessage("保存成功！", "系统提示");
            BusinessCommon.RecordOperateLogData(0, FileName, ModuleName, "保存", "", "");
        }
        #endregion

        #region GridView1中
        /// <summary>
        /// Gives a new grade an empty code and sets every flag to false, so the bool columns never
        /// hold DBNull. Focus moves to the group column first.
        /// </summary>
        private void gridView1_InitNewRow(object sender, DevExpress.XtraGrid.Views.Grid.InitNewRowEventArgs e)
        {
            //SetRowCellValue方法主要用于在FocusedRowChanged,InitNewRow事件中给单元格赋值. 
            gridView1.SetRowCellValue(e.RowHandle, "VipGrade", "");
            gridView1.FocusedColumn = gridView1.Columns["VipGradeGroup"];
            gridView1.SetRowCellValue(e.RowHandle, "IsAddValue", false);
            gridView1.SetRowCellValue(e.RowHandle, "IsDefault", false);
            gridView1.SetRowCellValue(e.RowHandle, "NotIntegral", false);
            gridView1.SetRowCellValue(e.RowHandle, "NotAllowExchange", false);
            gridView1.SetRowCellValue(e.RowHandle, "AddValueRestoreDpPrice", false);
            
            gridView1.SetRowCellValue(e.RowHandle, "IsSpecified", false);
        }

        private void gridView1_ValidatingEditor(object sender, DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs e)
        {
            // A grade code must be unique among the visible rows, ignoring case, so VIP1 and vip1
            // clash. On a clash HideEditor closes the editor without posting, and the old value
            // stays.
            if (gridView1.FocusedColumn.FieldName == "VipGrade")
            {
                string strVipGrade = ConvertService.ConvertToString(e.Value);
                if (strVipGrade != "")
                {
                    for (int i = 0; i < gridView1.RowCount; i++)
                    {
                        if (i != gridView1.FocusedRowHandle)
                        {
                            if (ConvertService.ConvertToString(gridView1.GetRowCellValue(i, "VipGrade")).Equals(strVipGrade, StringComparison.OrdinalIgnoreCase))
                            {
                                BusinessCommon.ShowMessage("等级不能重复", "提示");
                                gridView1.HideEditor();
                                return;
                            }
                        }
                    }//for
                }
                // This reads the focused row's value from before the edit, because the editor has
                // not posted yet. Any other row whose parent is that old code loses its parent;
                // for example, renaming A to B clears ParentVipGrade on rows that pointed at A.
                // This also runs when the new code is blank.
                string vipGrade = ConvertService.ConvertToString(gridView1.GetFocusedRowCellValue("VipGrade"));
                for (int i = 0; i < gridView1.RowCount; i++)
                {
                    if (i != gridView1.FocusedRowHandle)
                    {
                        if (ConvertService.ConvertToString(gridView1.GetRowCellValue(i, "ParentVipGrade")).Equals(vipGrade, StringComparison.OrdinalIgnoreCase))
                        {
                            gridView1.SetRowCellValue(i, "ParentVipGrade", "");
                        }
                    }
                }
            }
            else if (gridView1.FocusedColumn.FieldName == "ParentVipGrade")
            {
                // A non-blank parent must exist as a grade (exact, case-sensitive match through
                // IsExist) and must be in the combo list, meaning it belongs to the same group and
                // is not the row itself. Failing either check closes the editor without posting.
                RepositoryItemComboBox riComb = (RepositoryItemComboBox)gridView1.Columns["ParentVipGrade"].RealColumnEdit;
                string strVipGrade = ConvertService.ConvertToString(e.Value);
                if (strVipGrade != "")
                {
                    if (!IsExist(strVipGrade))
                    {
                        BusinessCommon.ShowMessage("不存在此等级", "提示");
                        gridView1.HideEditor();
                    }
                    else
                    {
                        if (riComb.Items.IndexOf(strVipGrade) == -1)
                        {
                            BusinessCommon.ShowMessage("上级等级必须在同组内", "提示");
                            gridView1.HideEditor();
                        }
                    }
                }
            }
            else if (gridView1.FocusedColumn.FieldName == "ValidDays")
            {
                // Values above 36500 mark the editor invalid and show the error text instead of
                // closing it.
                if (ConvertService.ConvertToInt(e.Value) > 36500)
                {
                    e.Valid = false;
                    e.ErrorText = @"天数超出36500，请检查！";
                }
            }
        }
        #region 是否存在
        /// <summary>
        /// Does an exact, case-sensitive comparison against the visible rows, the focused row
        /// included.
        /// </summary>
        private bool IsExist(string vipGrade)
        {
            for (int i = 0; i < gridView1.RowCount; i++)
            {
                if (ConvertService.ConvertToString(gridView1.GetRowCellValue(i, "VipGrade")) == vipGrade)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 清除空行
        /// <summary>
        ///清理掉数据集中为空的行
        /// </summary>
        /// <param name="soureDt">要清理的数据集</param>			
        public static void DeleteEmptyRow(DataTable soureDt)
        {
            // Walks backwards because RemoveAt shifts the rows after the removed index. Rows
            // marked Deleted are skipped, since reading their values would throw. Empty rows are
            // removed outright rather than marked Deleted.
            int iColumnsCount = soureDt.Columns.Count;
            for (int i = soureDt.Rows.Count - 1; i >= 0; i--)
            {
                if (soureDt.Rows[i].RowState != DataRowState.Deleted)
                {
                    bool blHasValue = false;
                    for (int j = 0; j < iColumnsCount; j++)
                    {
                        if (soureDt.Columns[j].DataType != typeof(bool) &&
                            !ConvertService.ConvertToString(soureDt.Rows[i][j]).Equals(""))
                        {
                            blHasValue = true;
                        }
                    }
                    if (blHasValue == false)
                        soureDt.Rows.RemoveAt(i);
                }
            }
        }
        public static void DeleteEmptyDetailRow(DataTable soureDt)
        {
            // Uses the same backward walk as DeleteEmptyRow. For example, a rule with VipGrade A,
            // UpType -1 and blank steps is removed, while the same rule with UpType 2 is kept.
            int iColumnsCount = soureDt.Columns.Count;
            for (int i = soureDt.Rows.Count - 1; i >= 0; i--)
            {
                if (soureDt.Rows[i].RowState != DataRowState.Deleted)
                {
                    bool blHasValue = false;
                    for (int j = 0; j < iColumnsCount; j++)
                    {
                        if (soureDt.Columns[j].DataType != typeof(bool) &&
                            !ConvertService.ConvertToString(soureDt.Rows[i][j]).Equals("") &&
                            !(soureDt.Columns[j].ColumnName == "VipGrade") &&
                            !(soureDt.Columns[j].ColumnName == "UpType" && ConvertService.ConvertToInt(soureDt.Rows[i][j]) == -1))
                        {
                            blHasValue = true;
                        }
                    }
                    if (blHasValue == false)
                        soureDt.Rows.RemoveAt(i);
                }
            }
        }
        #endregion
        /// <summary>
        /// The listed columns use the Default editor show mode and all others use Click. Entering
        /// ParentVipGrade rebuilds the combo from rows in the focused row's group, excluding that
        /// row. For example, with rows (G1,A), (G1,B) and (G2,C) and focus on A, the list holds
        /// only B. If the group is blank, the old list is left as it was.
        /// </summary>
        private void gridView1_FocusedColumnChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedColumnChangedEventArgs e)
        {
            if (e.FocusedColumn.FieldName == "IsDefault" || e.FocusedColumn.FieldName == "UpType" ||
                e.FocusedColumn.FieldName == "ParentVipGrade" || e.FocusedColumn.FieldName == "IsAddValue" || e.FocusedColumn.FieldName == "NotIntegral" || e.FocusedColumn.FieldName == "NotAllowExchange" 
                || e.FocusedColumn.FieldName == "AddValueRestoreDpPrice")
                this.gridView1.OptionsBehavior.EditorShowMode = EditorShowMode.Default;
            else
                this.gridView1.OptionsBehavior.EditorShowMode = EditorShowMode.Click;
            if (gridView1.RowCount > 0)
            {
                if (e.FocusedColumn.FieldName == "ParentVipGrade")
                {
                    string strVipGradeGroup = ConvertService.ConvertToString(gridView1.GetFocusedRowCellValue("VipGradeGroup"));
                    if (strVipGradeGroup != "")
                    {
                        RepositoryItemComboBox riComb = (RepositoryItemComboBox)gridView1.Columns["ParentVipGrade"].RealColumnEdit;
                        riComb.Items.Clear();
                        for (int i = 0; i < gridView1.RowCount; i++)
                        {
                            if (ConvertService.ConvertToString(gridView1.GetRowCellValue(i, "VipGradeGroup")) == strVipGradeGroup && i != gridView1.FocusedRowHandle)
                            {
                                riComb.Items.Add(gridView1.GetRowCellValue(i, "VipGrade"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs while a cell is changing. Ticking IsDefault is reverted with HideEditor if another
        /// row in the same group (compared after trimming) already has IsDefault converting to 1.
        /// This keeps at most one default per group for values entered here.
        /// </summary>
        private void gridView1_CellValueChanging(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            if (gridView1.FocusedColumn.FieldName == "IsDefault")
            {
                if (ConvertService.ConvertToBool(e.Value))
                {
                    string strGradeGroup = ConvertService.ConvertToString(gridView1.GetRowCellValue(gridView1.FocusedRowHandle, "VipGradeGroup"));
                    for (int i = 0; i < gridView1.RowCount; i++)
                    {
                        DataRow dr = gridView1.GetDataRow(i);
                        if (ConvertService.ConvertToString(dr[@"VipGradeGroup"]).Trim() == strGradeGroup.Trim() && ConvertService.ConvertToInt(dr[@"IsDefault"]).Equals(1))
                        {
                            if (i != gridView1.FocusedRowHandle)
                            {
                                BusinessCommon.ShowMessage("当前组已存在默认等级，需先取消再操作", "");
                                this.gridView1.HideEditor();
                            }
                        }
                    }
                }
            }
        }

        private void gridView1_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Also called directly with null arguments from gvDetail_InitNewRow and
        /// gridView1_AfterDeleteRow; it never reads its arguments, so this is allowed.
        /// </summary>
        private void gridView1_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            #region 上级货号: 同一级别下的下级等级，不能作为上级等级。
            // The parent list is rebuilt only when the ParentVipGrade column has focus, so the
            // list matches the new row's group.
            if (gridView1.RowCount > 0 && gridView1.FocusedColumn != null)
            {
                if (gridView1.FocusedColumn.FieldName == "ParentVipGrade")
                {
                    string strVipGradeGroup = ConvertService.ConvertToString(gridView1.GetFocusedRowCellValue("VipGradeGroup"));
                    if (strVipGradeGroup != "")
                    {
                        RepositoryItemComboBox riComb = (RepositoryItemComboBox)gridView1.Columns["ParentVipGrade"].RealColumnEdit;
                        riComb.Items.Clear();
                        for (int i = 0; i < gridView1.RowCount; i++)
                        {
                            if (ConvertService.ConvertToString(gridView1.GetRowCellValue(i, "VipGradeGroup")) == strVipGradeGroup && i != gridView1.FocusedRowHandle)
                            {
                                riComb.Items.Add(gridView1.GetRowCellValue(i, "VipGrade"));
                            }
                        }
                    }
                }
            }
            #endregion
            if (gridView1.RowCount > 0)
            {
                // Keeps the detail grid showing only the focused grade's rules.
                gvDetail.ActiveFilterString = string.Format("VipGrade='{0}'", ConvertService.ConvertToString(gridView1.GetFocusedRowCellValue("VipGrade")));
            }
        }

        /// <summary>
        /// Returning false cancels the delete. A grade used by customers is refused first; this
        /// compares the focused row's display text with the trimmed codes.
        /// </summary>
        private bool gridView1_BeforeDeleteRow(int rowHandle)
        {
            //检查该会员等级是否被赋用
            foreach(DataRow rw in _vipGroupByVipGrade.Rows)
            {
                if(gridView1.GetFocusedRowCellDisplayText("VipGrade")==rw["VipGrade"].ToString().Trim())
                {
                    BusinessCommon.ShowMessage("该等级已被赋用,请核实VIP资料-等级!", "提示");
                    return false;
                }
            }


            // Deletion goes ahead only after the user confirms with Yes, which is not the default
            // button.
            if (XtraMessageBox.Show("删除此行将清除其他行上级等级（是此行的等级的），是否继续？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                #region 清除上级等级
                for (int i = 0; i < gridView1.RowCount; i++)
                {
                    // For example, deleting grade A clears ParentVipGrade on every visible row
                    // whose parent is exactly A.
                    if (ConvertService.ConvertToString(gridView1.GetRowCellValue(i, "ParentVipGrade")) == ConvertService.ConvertToString(gridView1.GetRowCellValue(rowHandle, "VipGrade")))
                    {
                        gridView1.SetRowCellValue(i, "ParentVipGrade", "");
                    }
                }
                #endregion
                #region 清除升级方式
                string vipGrade = ConvertService.ConvertToString(gridView1.GetRowCellValue(rowHandle, "VipGrade"));
                // The upgrade rules of the deleted grade are marked deleted, so the save deletes
                // them too; rules already deleted are skipped, walking from the end because a new
                // rule leaves the table when deleted.
                for (int i = _DsVipGrade.Tables[DETAILTABLENAME].Rows.Count - 1; i >= 0; i--)
                {
                    if (_DsVipGrade.Tables[DETAILTABLENAME].Rows[i].RowState != DataRowState.Deleted && _DsVipGrade.Tables[DETAILTABLENAME].Rows[i]["VipGrade"].Equals(vipGrade))
                    {
                        _DsVipGrade.Tables[DETAILTABLENAME].Rows[i].Delete();
                    }
                }
                #endregion
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region gvDetail_InitNewRow
        /// <summary>
        /// Ties the new rule to the focused master grade and sets UpType to -1, meaning no type
        /// chosen. TaobaoVipGradeSN is set to 0. Focus then moves to UpType so the type is picked
        /// before the step amounts.
        /// </summary>
        private void gvDetail_InitNewRow(object sender, DevExpress.XtraGrid.Views.Grid.InitNewRowEventArgs e)
        {
            gvDetail.SetRowCellValue(e.RowHandle, "VipGrade", gridView1.GetFocusedRowCellValue("VipGrade"));
            gvDetail.SetRowCellValue(e.RowHandle, "UpType", -1);

            gvDetail.SetRowCellValue(e.RowHandle, "TaobaoVipGradeSN", 0);
            
            gridView1_FocusedRowChanged(null, null);//解决新增状态下下拉框选项列表不刷新问题
            gvDetail.FocusedColumn = gvDetail.Columns["UpType"];
        }

        #endregion

        
        private void gvDetail_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Only one step column is editable for a rule, chosen by the displayed UpType name.
        /// IntegralStep is editable for the point-based names (two spellings of the cumulative one
        /// are accepted), and AmountStep for the spending and top-up names. AllowEdit is set on the
        /// column, so it applies to every row until focus enters the column again.
        /// </summary>
        private void gvDetail_FocusedColumnChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedColumnChangedEventArgs e)
        {
            if (this.gvDetail.Editable && this.gvDetail.RowCount>0)
            {
                string sUpType = gvDetail.GetFocusedRowCellDisplayText("UpType").Trim();
                if (e.FocusedColumn.FieldName == "IntegralStep")
                {
                    if (sUpType == "单次积分" || sUpType == "累计积分" || sUpType=="累积积分")
                        e.FocusedColumn.OptionsColumn.AllowEdit = true;
                    else
                        e.FocusedColumn.OptionsColumn.AllowEdit = false;
                }
                else if (e.FocusedColumn.FieldName == "AmountStep")
                {
                    if (sUpType == "单次消费" || sUpType == "累计消费" || sUpType.Contains("累计增提")||sUpType.Contains("单次增提"))
                        e.FocusedColumn.OptionsColumn.AllowEdit = true;
                    else
                        e.FocusedColumn.OptionsColumn.AllowEdit = false;
                }
            }
        }

        private void gvDetail_ValidatingEditor(object sender, DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs e)
        {
            // Within the visible rows, which the filter limits to one grade's rules, each upgrade
            // type may appear only once. The comparison uses object.Equals on the cell values.
            if (gvDetail.FocusedColumn.FieldName == "UpType")
            {
                for (int i = 0; i < gvDetail.RowCount; i++)
                {
                    if (i != gvDetail.FocusedRowHandle)
                    {
                        if (Equals(e.Value, gvDetail.GetRowCellValue(i, "UpType")))
                        {
                            BusinessCommon.ShowMessage("升级方式不能相同", "提示");
                            gvDetail.HideEditor();
                            return;
                        }
                    }
                }
                // Changing the type clears both step amounts. For example, switching from a points
                // type to a spending type drops the old IntegralStep.
                if (!Equals(e.Value, gvDetail.GetFocusedRowCellValue("UpType")))
                {
                    gvDetail.SetFocusedRowCellValue("AmountStep", null);
                    gvDetail.SetFocusedRowCellValue("IntegralStep", null);
                }
            }
            else if(gvDetail.FocusedColumn.FieldName == "UpgradeCycle")
            {
                if (ConvertService.ConvertToInt(e.Value) > 36500)
                {
                    e.Valid = false;
                    e.ErrorText = @"天数超出36500，请检查！";
                }
            }
        }

        /// <summary>
        /// Refreshes the parent list and the detail filter for the row that receives focus after
        /// the delete.
        /// </summary>
        private bool gridView1_AfterDeleteRow(int rowHandle)
        {
            gridView1_FocusedRowChanged(null, null);
            return false;
        }

        private void gridView1_InvalidRowException(object sender, DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventArgs e)
        {
            // Tells the view to ignore invalid-row exceptions instead of reporting them.
            e.ExceptionMode = DevExpress.XtraEditors.Controls.ExceptionMode.Ignore;
        }

        /// <summary>
        /// Cancels editing of a VipGrade cell whose trimmed value is a grade used by customers.
        /// Codes come from a distinct query, so the message appears once.
        /// </summary>
        private void gridView1_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (DataRow rw in _vipGroupByVipGrade.Rows)
            {
                if (gridView1.FocusedColumn.FieldName == "VipGrade" && gridView1.FocusedValue.ToString().Trim() == rw["VipGrade"].ToString().Trim())
                {
                    e.Cancel = true;
                    BusinessCommon.ShowMessage("该等级已被赋用,请核实VIP资料-等级!", "提示");
                }
            }
        }

        private void gridView1_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            // Runs only in edit mode, when the used-grade list has been loaded.
            if (_vipGroupByVipGrade == null) return;
            // Used grades are painted with black text on a horizontal salmon-to-seashell gradient.
            // The style object is rebuilt for every cell paint.
            AppearanceDefault style = new AppearanceDefault(Color.Black, Color.Salmon, new Color(), Color.SeaShell, LinearGradientMode.Horizontal);

            if (e.Column.FieldName == "VipGrade")
            {
                DataRow row = gridView1.GetDataRow(e.RowHandle);
                string strValue = row[e.Column.FieldName].ToString().Trim();
                if (!string.IsNullOrEmpty(strValue))
                {
                    foreach (DataRow rw in _vipGroupByVipGrade.Rows)
                    {
                        if (strValue == rw["VipGrade"].ToString().Trim())
                        {
                            AppearanceHelper.Apply(e.Appearance, style);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer component container before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// Places the master grid in the top panel and the rule grid in the bottom panel of a
        /// vertical split. The bottom panel keeps a fixed size when the form resizes. This method
        /// also wires every grid event handler used above and the form's Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VipGradeForm));
            this.devGridControl1 = new Torvoza.Controls.DevGridControl();
            this.gridView1 = new Torvoza.Controls.DevGridView();
            this.dgDetail = new Torvoza.Controls.DevGridControl();
            this.gvDetail = new Torvoza.Controls.DevGridView();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuContext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.devGridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDetail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvDetail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.Images.SetKeyName(0, "First");
            this.imageList1.Images.SetKeyName(1, "Previous");
            this.imageList1.Images.SetKeyName(2, "Next");
            this.imageList1.Images.SetKeyName(3, "Last");
            this.imageList1.Images.SetKeyName(4, "New");
            this.imageList1.Images.SetKeyName(5, "Modify");
            this.imageList1.Images.SetKeyName(6, "Delete");
            this.imageList1.Images.SetKeyName(7, "Save");
            this.imageList1.Images.SetKeyName(8, "Cancel");
            this.imageList1.Images.SetKeyName(9, "Find");
            this.imageList1.Images.SetKeyName(10, "Print");
            this.imageList1.Images.SetKeyName(11, "Post");
            this.imageList1.Images.SetKeyName(12, "Exit");
            this.imageList1.Images.SetKeyName(13, "GoodsSize");
            this.imageList1.Images.SetKeyName(14, "Info");
            this.imageList1.Images.SetKeyName(15, "Barcode");
            this.imageList1.Images.SetKeyName(16, "Copy");
            this.imageList1.Images.SetKeyName(17, "Export");
            this.imageList1.Images.SetKeyName(18, "Import");
            this.imageList1.Images.SetKeyName(19, "AssignSize");
            // 
            // devGridControl1
            // 
            this.devGridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.devGridControl1.Location = new System.Drawing.Point(0, 0);
            this.devGridControl1.MainView = this.gridView1;
            this.devGridControl1.Name = "devGridControl1";
            this.devGridControl1.Size = new System.Drawing.Size(712, 262);
            this.devGridControl1.TabIndex = 4;
            this.devGridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.AllowAddRow = true;
            this.gridView1.AllowDeleteRow = true;
            this.gridView1.AllowSetEditColumnColor = true;
            this.gridView1.DisplayZeros = false;
            this.gridView1.GridControl = this.devGridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.Click;
            this.gridView1.OptionsCustomization.AllowFilter = false;
            this.gridView1.OptionsCustomization.AllowSort = false;
            this.gridView1.OptionsNavigation.EnterMoveNextColumn = true;
            this.gridView1.OptionsSelection.InvertSelection = true;
            this.gridView1.OptionsView.ShowFooter = true;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.ShowDeleteMessage = true;
            this.gridView1.BeforeDeleteRow += new Torvoza.Controls.DevGridView.OnBeforeDeleteRowEventHander(this.gridView1_BeforeDeleteRow);
            this.gridView1.AfterDeleteRow += new Torvoza.Controls.DevGridView.OnAfterDeleteRowEventHander(this.gridView1_AfterDeleteRow);
            this.gridView1.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.gridView1_RowCellStyle);
            this.gridView1.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView1_ShowingEditor);
            this.gridView1.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridView1_InitNewRow);
            this.gridView1.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridView1_FocusedRowChanged);
            this.gridView1.FocusedColumnChanged += new DevExpress.XtraGrid.Views.Base.FocusedColumnChangedEventHandler(this.gridView1_FocusedColumnChanged);
            this.gridView1.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView1_CellValueChanged);
            this.gridView1.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView1_CellValueChanging);
            this.gridView1.InvalidRowException += new DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventHandler(this.gridView1_InvalidRowException);
            this.gridView1.ValidatingEditor += new DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventHandler(this.gridView1_ValidatingEditor);
            // 
            // dgDetail
            // 
            this.dgDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgDetail.Location = new System.Drawing.Point(0, 0);
            this.dgDetail.MainView = this.gvDetail;
            this.dgDetail.Name = "dgDetail";
            this.dgDetail.Size = new System.Drawing.Size(712, 200);
            this.dgDetail.TabIndex = 5;
            this.dgDetail.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvDetail});
            // 
            // gvDetail
            // 
            this.gvDetail.AllowAddRow = true;
            this.gvDetail.AllowDeleteRow = true;
            this.gvDetail.AllowSetEditColumnColor = true;
            this.gvDetail.DisplayZeros = false;
            this.gvDetail.GridControl = this.dgDetail;
            this.gvDetail.Name = "gvDetail";
            this.gvDetail.OptionsCustomization.AllowFilter = false;
            this.gvDetail.OptionsCustomization.AllowSort = false;
            this.gvDetail.OptionsNavigation.EnterMoveNextColumn = true;
            this.gvDetail.OptionsSelection.InvertSelection = true;
            this.gvDetail.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.gvDetail.OptionsView.ShowFooter = true;
            this.gvDetail.OptionsView.ShowGroupPanel = false;
            this.gvDetail.ShowDeleteMessage = true;
            this.gvDetail.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gvDetail_InitNewRow);
            this.gvDetail.FocusedColumnChanged += new DevExpress.XtraGrid.Views.Base.FocusedColumnChangedEventHandler(this.gvDetail_FocusedColumnChanged);
            this.gvDetail.ValidatingEditor += new DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventHandler(this.gvDetail_ValidatingEditor);
            // 
            // splitContainerControl1
            // 
            this.splitContainerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl1.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel2;
            this.splitContainerControl1.Horizontal = false;
            this.splitContainerControl1.Location = new System.Drawing.Point(0, 31);
            this.splitContainerControl1.Name = "splitContainerControl1";
            this.splitContainerControl1.Panel1.Controls.Add(this.devGridControl1);
            this.splitContainerControl1.Panel1.Text = "Panel1";
            this.splitContainerControl1.Panel2.Controls.Add(this.dgDetail);
            this.splitContainerControl1.Panel2.Text = "Panel2";
            this.splitContainerControl1.Size = new System.Drawing.Size(712, 467);
            this.splitContainerControl1.SplitterPosition = 200;
            this.splitContainerControl1.TabIndex = 4;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // VipGradeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(712, 525);
            this.Controls.Add(this.splitContainerControl1);
            this.Name = "VipGradeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "会员等级设置";
            this.Load += new System.EventHandler(this.VipGradeForm_Load);
            this.Controls.SetChildIndex(this.splitContainerControl1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuContext)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.devGridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDetail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvDetail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
