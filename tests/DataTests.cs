/*
 * Checks the grade data layer directly against a fresh database file, with no window involved. One
 * test builds a parent chain in memory and checks which grades the cycle check reports, including
 * after a deletion. The other makes Save fail partway through and checks that nothing is stored
 * and that the row states stay as they were, so the same DataSet can be saved again.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Torvoza.Common;
using Xunit;
using VipGradeDAL = Torvoza.Vip.Agent.VipGrade;

namespace Torvoza.Vip.Tests
{
    public class DataTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own file name.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public DataTests()
        {
            // The connection string is static, so every test that runs at the same time shares it.
            Database.ConnectionString = "Data Source=" + _file + ";Version=3";
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        /// <summary>
        /// Every row goes into group "G". An empty parent marks a grade that has no parent.
        /// </summary>
        private static DataRow AddGrade(DataSet ds, string grade, string parent)
        {
            DataRow row = ds.Tables["VipGrade"].NewRow();
            row["VipGradeGroup"] = "G";
            row["VipGrade"] = grade;
            row["ParentVipGrade"] = parent;
            ds.Tables["VipGrade"].Rows.Add(row);
            return row;
        }

        [Fact]
        public void CheckVipGradeForCte_ReturnsOnlyGradesThatReachThemselves()
        {
            // A and B point at each other. C points into that loop but is never reached from
            // itself. D has no parent. So only A and B are expected.
            DataSet ds = VipGradeDAL.Select();
            AddGrade(ds, "A", "B");
            AddGrade(ds, "B", "A");
            AddGrade(ds, "C", "A");
            AddGrade(ds, "D", "");
            var found = VipGradeDAL.CheckVipGradeForCte(ds).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r[0]).OrderBy(g => g);
            Assert.Equal(new[] { "A", "B" }, found);
            // After AcceptChanges, Delete marks B as Deleted instead of removing it. The second
            // check shows that a deleted row breaks the loop.
            ds.AcceptChanges();
            ds.Tables["VipGrade"].Rows[1].Delete();
            Assert.Empty(VipGradeDAL.CheckVipGradeForCte(ds).Tables[0].Rows);
        }

        [Fact]
        public void Save_OnFailure_RollsBackAndKeepsTheRowStates()
        {
            DataSet ds = VipGradeDAL.Select();
            DataRow grade = AddGrade(ds, "A", "");
            // This rule names grade "Z", which has no grade row. The test expects that reference
            // to make Save throw.
            ds.Tables["VipGradeUpPolicy"].Rows.Add("Z", 1, 0, 1, null);
            Assert.ThrowsAny<Exception>(() => VipGradeDAL.Save(ds));
            // The grade row is still Added and no grade was stored, so the grade write was undone
            // along with the failed rule.
            Assert.Equal(DataRowState.Added, grade.RowState);
            Assert.Empty(VipGradeDAL.Select().Tables["VipGrade"].Rows);
            // Once the rule points at the pending grade "A", the same DataSet saves, because its
            // rows kept their Added state.
            ds.Tables["VipGradeUpPolicy"].Rows[0]["VipGrade"] = "A";
            VipGradeDAL.Save(ds);
            Assert.Single(VipGradeDAL.Select().Tables["VipGradeUpPolicy"].Rows);
        }
    }
}
