/*
 * Loads, checks and saves VIP grades and their up-policy rules as one two-table DataSet. Select
 * keys both tables so DataRow states can follow the user's edits; CheckVipGradeForCte copies the
 * live grades into a temporary table and finds parent cycles with a recursive query; Save replays
 * the pending changes through Write, one parameterised statement per table and row state, inside a
 * single transaction.
 */
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;
using Torvoza.Common;

namespace Torvoza.Vip.Agent
{
    public static class VipGrade
    {
        /// <summary>
        /// Used both as the DataTables' primary keys and as the WHERE columns of updates and
        /// deletes.
        /// </summary>
        private static readonly string[] MasterKey = { "VipGrade" }, DetailKey = { "VipGrade", "UpType" };

        public static DataSet Select()
        {
            DataTable m = Database.Query("SELECT * FROM VipGrade"), d = Database.Query("SELECT * FROM VipGradeUpPolicy");
            m.TableName = "VipGrade";
            d.TableName = "VipGradeUpPolicy";
            m.PrimaryKey = MasterKey.Select(c => m.Columns[c]).ToArray();
            d.PrimaryKey = DetailKey.Select(c => d.Columns[c]).ToArray();
            DataSet ds = new DataSet();
            ds.Tables.Add(m);
            ds.Tables.Add(d);
            return ds;
        }

        // Tables[0] holds each grade that reaches itself through its ParentVipGrade chain.
        public static DataSet CheckVipGradeForCte(DataSet ds)
        {
            using (SqliteConnection cn = Database.Open())
            {
                // A TEMP table belongs to this connection alone and is dropped when it closes, so
                // each call starts empty.
                Execute(cn, "CREATE TEMP TABLE g (VipGrade TEXT, Parent TEXT)");
                foreach (DataRow r in ds.Tables["VipGrade"].Rows)
                {
                    // A deleted row's current values cannot be read, and a deleted grade no longer
                    // belongs in the chain.
                    if (r.RowState != DataRowState.Deleted)
                    {
                        // A NULL or empty parent marks a top grade: Parent <> '' is not true for
                        // either, so the walk never follows them.
                        Execute(cn, "INSERT INTO g VALUES (@p0, @p1)", r["VipGrade"], r["ParentVipGrade"]);
                    }
                }
                // UNION drops repeated (start, current) pairs, so the walk ends on a cycle.
                using (SqliteCommand cmd = Database.Command(cn,
                    "WITH RECURSIVE w (Start, Cur) AS (SELECT VipGrade, Parent FROM g WHERE Parent <> ''"
                    + " UNION SELECT w.Start, g.Parent FROM w JOIN g ON g.VipGrade = w.Cur WHERE g.Parent <> '')"
                    + " SELECT DISTINCT Start AS VipGrade FROM w WHERE Cur = Start"))
                {
                    // With A under B and B under A, the walk yields (A,B), (A,A), (B,A) and (B,B),
                    // so both grades are returned; a grade C under A is not, since none of its
                    // pairs reaches C again.
                    DataSet result = new DataSet();
                    new SqliteDataAdapter(cmd).Fill(result);
                    return result;
                }
            }
        }

        // One transaction, rolled back if disposed uncommitted. Rules go before grades for deletes and updates
        // (a grade's delete or new code cascades to its rules), grades before rules for inserts.
        public static void Save(DataSet ds)
        {
            DataTable m = ds.Tables["VipGrade"], d = ds.Tables["VipGradeUpPolicy"];
            using (SqliteConnection cn = Database.Open())
            using (SqliteTransaction tr = cn.BeginTransaction())
            {
                Write(cn, d, DataRowState.Deleted, DetailKey);
                Write(cn, m, DataRowState.Deleted, MasterKey);
                Write(cn, d, DataRowState.Modified, DetailKey);
                Write(cn, m, DataRowState.Modified, MasterKey);
                Write(cn, m, DataRowState.Added, MasterKey);
                Write(cn, d, DataRowState.Added, DetailKey);
                // Rows keep their row states after the commit; nothing here calls AcceptChanges.
                tr.Commit();
            }
        }

        private static void Write(SqliteConnection cn, DataTable t, DataRowState state, string[] key)
        {
            // In column order, which is also the order of each row's ItemArray.
            string[] cols = t.Columns.Cast<DataColumn>().Select(c => Database.Quote(c.ColumnName)).ToArray();
            // With three columns and a one-column key, an update binds the values to @p0 to @p2
            // and the original key to @p3, while a delete binds the key alone to @p0.
            int n = state == DataRowState.Deleted ? 0 : cols.Length; // the key's original values follow the row's values
            string table = Database.Quote(t.TableName), where = " WHERE " + string.Join(" AND ", key.Select((k, i) => $"{Database.Quote(k)} = @p{n + i}"));
            string sql = state == DataRowState.Added ? $"INSERT INTO {table} ({string.Join(", ", cols)}) VALUES ({string.Join(", ", cols.Select((c, i) => "@p" + i))})"
                : state == DataRowState.Modified ? $"UPDATE {table} SET {string.Join(", ", cols.Select((c, i) => $"{c} = @p{i}"))}{where}"
                : "DELETE FROM " + table + where;
            foreach (DataRow r in t.Rows.Cast<DataRow>().Where(r => r.RowState == state))
            {
                object[] values = state == DataRowState.Deleted ? new object[0] : r.ItemArray;
                // Added rows have no original version to read, and deleted rows have only that
                // one; taking the key from Original also lets a row whose key was edited still
                // find its stored row.
                Execute(cn, sql, state == DataRowState.Added ? values : values.Concat(key.Select(k => r[k, DataRowVersion.Original])).ToArray());
            }
        }

        private static void Execute(SqliteConnection cn, string sql, params object[] args)
        {
            using (SqliteCommand cmd = Database.Command(cn, sql, args))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
