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
        private readonly List<string> _messages = new List<string>();
        private DialogResult _answer = DialogResult.Yes;
        private VipGradeForm _form;

        public FormTests()
        {
            Database.ConnectionString = "Data Source=" + _file + ";Version=3";
            XtraMessageBox.Answer = (text, caption) => { _messages.Add(text); return _answer; };
        }

        public void Dispose()
        {
            _form?.Dispose();
            XtraMessageBox.Answer = null;
            File.Delete(_file);
        }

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
            _form.Show();
            Application.DoEvents();
            return _form;
        }

        private T Field<T>(string name)
        {
            return (T)typeof(VipGradeForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
        }

        private DevGridView Grades => Field<DevGridView>("gridView1");
        private DevGridView Rules => Field<DevGridView>("gvDetail");

        private void Click(ToolbarItems item)
        {
            Field<ToolbarManager>("_BarManager").GetBarItem(item).PerformClick();
            Application.DoEvents();
        }

        /// <summary>Types text into a cell as a user would and leaves the cell.</summary>
        private void Type(DevGridView view, int row, string field, string text)
        {
            view.FocusedRowHandle = row;
            view.FocusedColumn = view.Columns[field];
            var grid = view.GridControl;
            if (!grid.BeginEdit(true)) return;
            grid.EditingControl.Text = text;
            grid.NotifyCurrentCellDirty(true);
            grid.EndEdit();
            Application.DoEvents();
        }

        [Fact]
        public void Open_ShowsGrades()
        {
            Sql("INSERT INTO VipGrade (VipGradeGroup, VipGrade, VipGradeName) VALUES ('G', 'A', 'Gold'), ('G', 'B', 'Silver');"
                + "INSERT INTO VipGradeUpPolicy VALUES ('A', 2, 30, 100, NULL), ('B', 3, 0, NULL, 50)");
            Open();
            Assert.Equal(2, Grades.RowCount);
            Assert.Equal("等级组", Grades.Columns["VipGradeGroup"].Caption);
            Assert.Equal(1, Rules.RowCount);
            Assert.Equal("累计积分", Rules.GetFocusedRowCellDisplayText("UpType"));
            Grades.FocusedRowHandle = 1;
            Assert.Equal("单次消费", Rules.GetFocusedRowCellDisplayText("UpType"));
        }

        private void Tick(DevGridView view, int row, string field)
        {
            view.FocusedRowHandle = row;
            view.FocusedColumn = view.Columns[field];
            var grid = view.GridControl;
            grid.BeginEdit(true);
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.CurrentCell.ColumnIndex, row) });
            Application.DoEvents();
        }

        private void Key(DevGridView view, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view.GridControl, new object[] { new KeyEventArgs(key) });
            Application.DoEvents();
        }

        [Fact]
        public void Probe2()
        {
            Sql("INSERT INTO VipGrade (VipGradeGroup, VipGrade) VALUES ('G', 'A');INSERT INTO VipGradeUpPolicy VALUES ('A', 2, 30, 100, NULL)");
            Open();
            Console.WriteLine("focus m=" + Grades.GridControl.ContainsFocus + "/" + Grades.GridControl.Focused + " d=" + Rules.GridControl.ContainsFocus + "/" + Rules.GridControl.Focused + " active=" + _form.ActiveControl);
            Grades.GridControl.Focus(); Application.DoEvents();
            Console.WriteLine("focus m=" + Grades.GridControl.ContainsFocus + "/" + Grades.GridControl.Focused + " d=" + Rules.GridControl.ContainsFocus + "/" + Rules.GridControl.Focused + " active=" + _form.ActiveControl);
        }

        [Fact]
        public void Probe()
        {
            Sql("INSERT INTO VipGrade (VipGradeGroup, VipGrade, VipGradeName, ValidDays, IsDefault, ParentVipGrade) VALUES ('G', 'A', 'Gold', 0, 1, NULL), ('G', 'B', 'Silver', 5, 0, 'A');"
              + "INSERT INTO VipGradeUpPolicy VALUES ('A', 2, 30, 100, NULL), ('B', 3, 0, NULL, 50); INSERT INTO CustomerVip VALUES ('C1', 'B')");
            Open();
            Click(ToolbarItems.New);
            Tick(Grades, 1, "IsDefault");
            Console.WriteLine("default B: " + Grades.GetRowCellValue(1, "IsDefault") + " msgs=" + string.Join("|", _messages));
            Key(Grades, Keys.Down);
            Console.WriteLine("rows " + Grades.RowCount + " focus " + Grades.FocusedRowHandle + " col " + Grades.FocusedColumn.FieldName + " IsAddValue=" + Grades.GetRowCellValue(2, "IsAddValue"));
            Type(Grades, 2, "VipGradeGroup", "G");
            Type(Grades, 2, "VipGrade", "N");
            Key(Rules, Keys.Insert);
            Console.WriteLine("rules " + Rules.RowCount + " grade " + Rules.GetFocusedRowCellValue("VipGrade") + " type " + Rules.GetFocusedRowCellValue("UpType")+ " text '" + Rules.GetFocusedRowCellDisplayText("UpType") + "'");
            Type(Rules, 0, "UpType", "单次积分");
            Console.WriteLine("type " + Rules.GetFocusedRowCellValue("UpType") + " col " + Rules.FocusedColumn.FieldName);
            Console.WriteLine("allow " + Rules.Columns["IntegralStep"].OptionsColumn.AllowEdit + " disp '" + Rules.GetFocusedRowCellDisplayText("UpType")+"'");
            Type(Rules, 0, "IntegralStep", "10");
            Console.WriteLine("allow " + Rules.Columns["IntegralStep"].OptionsColumn.AllowEdit + " focus " + Rules.FocusedColumn.FieldName);
            Type(Rules, 0, "AmountStep", "10");
            Console.WriteLine("steps " + Rules.GetFocusedRowCellValue("IntegralStep") + "/" + Rules.GetFocusedRowCellValue("AmountStep"));
            _messages.Clear();
            Grades.FocusedRowHandle = 1;
            Key(Grades, Keys.Delete);
            Console.WriteLine("del B rows " + Grades.RowCount + " msgs=" + string.Join("|", _messages));
            Grades.FocusedRowHandle = 0;
            Key(Grades, Keys.Delete);
            Console.WriteLine("del A rows " + Grades.RowCount + " parentB=" + Grades.GetRowCellValue(0, "ParentVipGrade") + " msgs=" + string.Join("|", _messages));
            _messages.Clear();
            Click(ToolbarItems.Save);
            Console.WriteLine("save msgs=" + string.Join("|", _messages) + " editable " + Grades.Editable);
            Console.WriteLine(string.Join(";", Torvoza.Common.Database.Query("SELECT VipGrade, ParentVipGrade FROM VipGrade").Rows.Cast<DataRow>().Select(r => r[0] + ">" + r[1])));
            Console.WriteLine(string.Join(";", Torvoza.Common.Database.Query("SELECT * FROM VipGradeUpPolicy").Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray))));
        }
    }
}
