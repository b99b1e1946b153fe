/*
 * Drives the real grade window in-process, with a fresh database file for each test and message
 * boxes redirected into a list. The helpers act as a user would: they focus cells, start and
 * commit edits, raise clicks and key presses, and call DoEvents after each. The form's private
 * grids, toolbar and DataSet are reached by reflection using their field names. The connection
 * string and the message box hook are static, so the assembly runs its tests one at a time.
 * Dispose undoes the setup in reverse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Torvoza.Common;
using Torvoza.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torvoza.Vip.Tests
{
    /// <summary>Each test opens the real window on a database file of its own, made from the schema.</summary>
    public class FormTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        /// <summary>
        /// Collects the text of every message box shown. Asserts use Contains, so the order of
        /// messages does not matter.
        /// </summary>
        private readonly List<string> _messages = new List<string>();
        /// <summary>
        /// Every message box gets this answer. Only the Cancel test switches it to No.
        /// </summary>
        private DialogResult _answer = DialogResult.Yes;
        /// <summary>
        /// Kept so Dispose can close the window. Open overwrites it, so a test that reopens must
        /// dispose the old window first.
        /// </summary>
        private VipGradeForm _form;

        public FormTests()
        {
            Database.ConnectionString = "Data Source=" + _file + ";Version=3";
            XtraMessageBox.Answer = (text, caption) => { _messages.Add(text); return _answer; };
        }

        public void Dispose()
        {
            // The window is closed before its database file is deleted. The hook is cleared so
            // later code gets real message boxes.
            _form?.Dispose();
            XtraMessageBox.Answer = null;
            File.Delete(_file);
        }

        /// <summary>
        /// Runs raw SQL before the window opens, to seed rows or change options and rights.
        /// </summary>
        private static void Sql(string sql)
        {
            using (var cn = Database.Open())
            using (var cmd = Database.Command(cn, sql))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private VipGradeForm Open()
        {
            _form = new VipGradeForm();
            // DoEvents handles the messages queued while showing, so the window's loading work is
            // done before any assert.
            _form.Show();
            Application.DoEvents();
            return _form;
        }

        private T Field<T>(string name)
        {
            // If a field is renamed, GetField returns null and this line throws.
            return (T)typeof(VipGradeForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
        }

        private DevGridView Grades => Field<DevGridView>("gridView1");
        private DevGridView Rules => Field<DevGridView>("gvDetail");

        private void Click(ToolbarItems item)
        {
            var barItem = Field<ToolbarManager>("_BarManager").GetBarItem(item);
            // A disabled item is skipped as a user would skip it. A test then sees no effect
            // instead of an exception.
            if (barItem.Enabled) barItem.PerformClick();
            Application.DoEvents();
        }

        /// <summary>Types text into a cell as a user would and leaves the cell.</summary>
        private void Type(DevGridView view, int row, string field, string text)
        {
            view.FocusedRowHandle = row;
            view.FocusedColumn = view.Columns[field];
            var grid = view.GridControl;
            // If the cell cannot enter edit mode, for example while the grid is browsing, nothing
            // is typed and the value stays.
            if (!grid.BeginEdit(true)) return;
            grid.EditingControl.Text = text;
            // Marking the cell dirty and then calling EndEdit sends the text through the grid's
            // validation. A refused value is never committed.
            grid.NotifyCurrentCellDirty(true);
            grid.EndEdit();
            Application.DoEvents();
        }

        /// <summary>Clicks a check box cell as a user would.</summary>
        private void Tick(DevGridView view, int row, string field)
        {
            view.FocusedRowHandle = row;
            view.FocusedColumn = view.Columns[field];
            var grid = view.GridControl;
            grid.BeginEdit(true);
            // Check box cells change on a content click. Calling the protected handler raises
            // CellContentClick without a real mouse.
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.CurrentCell.ColumnIndex, row) });
            Application.DoEvents();
        }

        private void Key(DevGridView view, Keys key)
        {
            // The call is virtual, so it reaches the grid's own key handling and its KeyDown
            // handlers, just like a real key press.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view.GridControl, new object[] { new KeyEventArgs(key) });
            Application.DoEvents();
        }

        /// <summary>
        /// Grades A and B are in group G, and B's parent is A. A is G's default grade. C is in
        /// group H, which has no default. A and B each have one upgrade rule.
        /// </summary>
        private const string Seed = "INSERT INTO VipGrade (VipGradeGroup, VipGrade, VipGradeName, ParentVipGrade, IsDefault, ValidDays) VALUES"
            + " ('G', 'A', 'Gold', NULL, 1, 0), ('G', 'B', 'Silver', 'A', 0, 5), ('H', 'C', 'Staff', NULL, 0, NULL);"
            + "INSERT INTO VipGradeUpPolicy VALUES ('A', 2, 30, 100, NULL), ('B', 3, 0, NULL, 50);";

        private void OpenSeeded()
        {
            Sql(Seed);
            Open();
        }

        private static int Count(string table)
        {
            // The table name is put straight into the SQL. It is only ever called with fixed
            // names.
            return Database.Query("SELECT * FROM " + table).Rows.Count;
        }

        [Fact]
        public void Open_LoadsGradesAndTheFocusedGradesRules()
        {
            OpenSeeded();
            Assert.Equal(3, Grades.RowCount);
            Assert.Equal("等级组", Grades.Columns["VipGradeGroup"].Caption);
            Assert.False(Grades.Columns["IsSpecified"].Visible);
            Assert.False(Grades.Columns["TaobaoVipGradeSN"].Visible);
            // A stores 0 days, and the grid shows that as an empty cell.
            Assert.Equal("", Grades.GetRowCellDisplayText(0, "ValidDays"));
            Assert.Equal(1, Rules.RowCount);
            Assert.Equal("累计积分", Rules.GetFocusedRowCellDisplayText("UpType"));
            // The rules grid follows the focused grade: moving to B shows B's rule instead of A's.
            Grades.FocusedRowHandle = 1;
            Assert.Equal("单次消费", Rules.GetFocusedRowCellDisplayText("UpType"));
            Assert.Equal("0", Rules.GetFocusedRowCellDisplayText("UpgradeCycle"));
            Assert.False(Grades.Editable);
        }

        [Fact]
        public void Open_ShowsTaobaoGradeOnlyWhenTheOptionIsOn()
        {
            // This assumes the fresh schema already has the option row to update.
            Sql("UPDATE Options SET Value = '1' WHERE Name = 'UseAliIntegral'");
            Open();
            Assert.True(Grades.Columns["TaobaoVipGradeSN"].Visible);
        }

        [Fact]
        public void Edit_WithoutTheRight_OnlyBrowses()
        {
            // With no rights, New stays disabled, so Click does nothing.
            Sql("DELETE FROM UserRight");
            OpenSeeded();
            Click(ToolbarItems.New);
            Assert.False(Grades.Editable);
            Assert.False(Field<ToolbarManager>("_BarManager").GetBarItem(ToolbarItems.New).Enabled);
        }

        [Fact]
        public void Edit_MakesBothGridsEditable_AndKeepsHeldGradesCodes()
        {
            // A customer holds B, so renaming B is refused. A is not held, so it can be renamed.
            Sql("INSERT INTO CustomerVip VALUES ('C1', 'B')");
            OpenSeeded();
            var bar = Field<ToolbarManager>("_BarManager");
            Click(ToolbarItems.New);
            Assert.True(Grades.Editable && Rules.Editable);
            Assert.True(bar.GetBarItem(ToolbarItems.Save).Enabled && bar.GetBarItem(ToolbarItems.Cancel).Enabled);
            Assert.False(bar.GetBarItem(ToolbarItems.New).Enabled || bar.GetBarItem(ToolbarItems.Export).Enabled);
            Type(Grades, 1, "VipGrade", "X");
            Assert.Equal("B", Grades.GetRowCellValue(1, "VipGrade"));
            Assert.Contains("该等级已被赋用,请核实VIP资料-等级!", _messages);
            Type(Grades, 0, "VipGrade", "Z");
            Assert.Equal("Z", Grades.GetRowCellValue(0, "VipGrade"));
        }

        [Fact]
        public void Edit_OnAnEmptyTable_StartsOneRow()
        {
            Open();
            Click(ToolbarItems.New);
            Assert.Equal(1, Grades.RowCount);
            // A new row starts with IsDefault set to false, not null.
            Assert.Equal(false, Grades.GetRowCellValue(0, "IsDefault"));
        }

        [Fact]
        public void Grades_NewRowDefaults_AndCodeRules()
        {
            OpenSeeded();
            Click(ToolbarItems.New);
            Grades.FocusedRowHandle = 2;
            // Pressing Down on the last row adds a row and focuses its group column.
            Key(Grades, Keys.Down);
            Assert.Equal(4, Grades.RowCount);
            Assert.Equal(3, Grades.FocusedRowHandle);
            Assert.Equal("VipGradeGroup", Grades.FocusedColumn.FieldName);
            Assert.Equal(false, Grades.GetRowCellValue(3, "IsAddValue"));
            // Lower-case "b" is refused as a copy of B, so codes are compared without regard to
            // case.
            Type(Grades, 3, "VipGrade", "b");
            Assert.Equal("", Grades.GetRowCellValue(3, "VipGrade"));
            Assert.Contains("等级不能重复", _messages);
            // Renaming A clears B's parent to an empty string, not null.
            Type(Grades, 0, "VipGrade", "N");
            Assert.Equal("", Grades.GetRowCellValue(1, "ParentVipGrade"));
        }

        [Fact]
        public void Grades_ParentMustBeAnotherGradeOfTheSameGroup()
        {
            OpenSeeded();
            Click(ToolbarItems.New);
            // C belongs to group H, so it cannot be the parent of A, which is in group G. Q does
            // not exist at all, so A's parent stays null.
            Type(Grades, 0, "ParentVipGrade", "C");
            Assert.Contains("上级等级必须在同组内", _messages);
            Type(Grades, 0, "ParentVipGrade", "Q");
            Assert.Contains("不存在此等级", _messages);
            Assert.Equal(DBNull.Value, Grades.GetRowCellValue(0, "ParentVipGrade"));
            // B is accepted even though this makes a loop with A. Loops are only checked at save.
            Type(Grades, 0, "ParentVipGrade", "B");
            Assert.Equal("B", Grades.GetRowCellValue(0, "ParentVipGrade"));
        }

        [Fact]
        public void Grades_RefuseLongValidDays_AndASecondDefault()
        {
            OpenSeeded();
            Click(ToolbarItems.New);
            // 36500 is the largest allowed value, so B keeps its 5 days. The refused cell stays in
            // edit mode, which is why CancelEdit comes next.
            Type(Grades, 1, "ValidDays", "36501");
            Assert.Equal(5L, Grades.GetRowCellValue(1, "ValidDays"));
            Grades.GridControl.CancelEdit();
            Type(Grades, 1, "ValidDays", "36500");
            Assert.Equal(36500L, Grades.GetRowCellValue(1, "ValidDays"));
            // Group G already has a default grade, A, so B is refused. Group H has none, so C is
            // accepted.
            Tick(Grades, 1, "IsDefault");
            Assert.Equal(false, Grades.GetRowCellValue(1, "IsDefault"));
            Assert.Contains("当前组已存在默认等级，需先取消再操作", _messages);
            Tick(Grades, 2, "IsDefault");
            Assert.Equal(true, Grades.GetRowCellValue(2, "IsDefault"));
        }

        [Fact]
        public void Rules_BelongToTheFocusedGrade_AndFollowTheirType()
        {
            OpenSeeded();
            Click(ToolbarItems.New);
            // Insert adds a rule for the focused grade, which is A in row 0.
            Key(Rules, Keys.Insert);
            Assert.Equal(2, Rules.RowCount);
            Assert.Equal("A", Rules.GetFocusedRowCellValue("VipGrade"));
            // Picking a type the grade already uses sets the cell to -1.
            Type(Rules, 1, "UpType", "累计积分");
            Assert.Equal(-1L, Rules.GetRowCellValue(1, "UpType"));
            Assert.Contains("升级方式不能相同", _messages);
            Type(Rules, 1, "UpType", "单次消费");
            Type(Rules, 1, "IntegralStep", "7");
            Type(Rules, 1, "AmountStep", "8");
            // For this type the grid keeps IntegralStep empty and takes only AmountStep.
            Assert.Equal(DBNull.Value, Rules.GetRowCellValue(1, "IntegralStep"));
            Assert.Equal(8m, Convert.ToDecimal(Rules.GetRowCellValue(1, "AmountStep")));
            // Changing A's rule to this type clears its IntegralStep of 100. A cycle of 40000 is
            // refused, so 30 stays.
            Type(Rules, 0, "UpType", "单次积分");
            Assert.Equal(DBNull.Value, Rules.GetRowCellValue(0, "IntegralStep"));
            Type(Rules, 0, "UpgradeCycle", "40000");
            Assert.Equal(30L, Rules.GetRowCellValue(0, "UpgradeCycle"));
        }

        [Fact]
        public void Delete_RefusesHeldGrades_AndClearsChildrenAndRules()
        {
            Sql("INSERT INTO CustomerVip VALUES ('C1', 'C')");
            OpenSeeded();
            Click(ToolbarItems.New);
            Grades.FocusedRowHandle = 2;
            // C is held by a customer, so deleting it is refused and the row count stays at 3.
            Key(Grades, Keys.Delete);
            Assert.Equal(3, Grades.RowCount);
            Grades.FocusedRowHandle = 1;
            // B's only rule is deleted from the rules grid while B is focused.
            Key(Rules, Keys.Delete);
            Grades.FocusedRowHandle = 0;
            // Deleting A also removes A's rule and clears B's parent. B moves up to row 0 and has
            // no rules left.
            Key(Grades, Keys.Delete);
            Assert.Equal(2, Grades.RowCount);
            Assert.Equal("", Grades.GetRowCellValue(0, "ParentVipGrade"));
            Assert.Equal(0, Rules.RowCount);
            Click(ToolbarItems.Save);
            Assert.Equal(0, Count("VipGradeUpPolicy"));
            Assert.Equal(2, Count("VipGrade"));
        }

        [Fact]
        public void Save_WritesGradesAndRules_LogsAndBrowses()
        {
            OpenSeeded();
            Click(ToolbarItems.New);
            Grades.FocusedRowHandle = 2;
            Key(Grades, Keys.Down);
            // Adds grade D in group H and gives it one rule. The two Down keys follow before Save.
            Type(Grades, 3, "VipGradeGroup", "H");
            Type(Grades, 3, "VipGrade", "D");
            Key(Rules, Keys.Insert);
            Type(Rules, 0, "UpType", "累计消费");
            Type(Rules, 0, "AmountStep", "900");
            Key(Rules, Keys.Down);
            Key(Grades, Keys.Down);
            Click(ToolbarItems.Save);
            Assert.Contains("保存成功！", _messages);
            Assert.False(Grades.Editable);
            // Save writes one log row. It also writes three rules: the two seeded rules plus D's.
            Assert.Equal(1, Count("OperateLog"));
            Assert.Equal(3, Count("VipGradeUpPolicy"));
            _form.Dispose();
            Open();
            // Reopening reads back from the file and shows the four saved grades and D's rule.
            Assert.Equal(4, Grades.RowCount);
            Grades.FocusedRowHandle = 3;
            Assert.Equal("累计消费", Rules.GetFocusedRowCellDisplayText("UpType"));
        }

        [Fact]
        public void Save_RefusesEmptyTablesBlankKeysAndParentCycles()
        {
            Open();
            Click(ToolbarItems.New);
            // Saving with no rows only shows a message.
            Click(ToolbarItems.Save);
            Assert.Contains("没有数据可保存！", _messages);
            Key(Grades, Keys.Insert);
            Type(Grades, 0, "VipGrade", "A");
            Click(ToolbarItems.Save);
            Assert.Contains("等级组不能为空", _messages);
            // A blank group is refused, and focus moves to that cell.
            Assert.Equal("VipGradeGroup", Grades.FocusedColumn.FieldName);
            Type(Grades, 0, "VipGradeGroup", "G");
            Key(Grades, Keys.Down);
            Type(Grades, 1, "VipGradeGroup", "G");
            Click(ToolbarItems.Save);
            Assert.Contains("等级不能为空", _messages);
            // A blank code is refused, and focus moves to the row that has it.
            Assert.Equal(1, Grades.FocusedRowHandle);
            Type(Grades, 1, "VipGrade", "B");
            Type(Grades, 1, "ParentVipGrade", "A");
            // A and B now name each other as parent. Save refuses this, and nothing is written.
            Type(Grades, 0, "ParentVipGrade", "B");
            Click(ToolbarItems.Save);
            Assert.Contains("会员上级等级设置存在死循环，请检查！", _messages);
            Assert.Equal(0, Count("VipGrade"));
        }

        [Fact]
        public void Cancel_UndoesEveryEditOnlyWhenConfirmed()
        {
            OpenSeeded();
            Click(ToolbarItems.New);
            Type(Grades, 0, "VipGradeName", "Platinum");
            // Answering No keeps the edits and keeps editing.
            _answer = DialogResult.No;
            Click(ToolbarItems.Cancel);
            Assert.Equal("Platinum", Grades.GetRowCellValue(0, "VipGradeName"));
            _answer = DialogResult.Yes;
            Grades.FocusedRowHandle = 0;
            Key(Grades, Keys.Delete);
            // Answering Yes brings back the deleted A, its rule and every edited value, then
            // returns to browsing.
            Click(ToolbarItems.Cancel);
            Assert.Equal("Gold", Grades.GetRowCellValue(0, "VipGradeName"));
            Assert.Equal(2, Field<DataSet>("_DsVipGrade").Tables["VipGradeUpPolicy"].Rows.Count);
            Assert.False(Grades.Editable);
        }

        [Fact]
        public void Export_WritesTheGradeRows()
        {
            OpenSeeded();
            string file = _file + ".csv";
            ToolbarManager.ExportTo(Grades, file);
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal(4, lines.Length);
            Assert.StartsWith("\"等级组\",\"等级\"", lines[0]);
            Assert.StartsWith("\"G\",\"B\",\"Silver\",\"A\"", lines[2]);
        }
    }
}
