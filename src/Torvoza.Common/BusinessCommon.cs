/*
 * Holds two shared helpers: one shows a DevExpress message box, the other inserts a row into
 * OperateLog through Database.
 */
using System.Configuration;
using DevExpress.XtraEditors;
using Mono.Data.Sqlite;

namespace Torvoza.Common
{
    public static class BusinessCommon
    {
        public static void ShowMessage(string text, string caption)
        {
            XtraMessageBox.Show(text, caption);
        }

        public static void RecordOperateLogData(int logType, string fileName, string moduleName, string operation, string billNo, string memo)
        {
            // Each call opens its own connection, so the log row commits apart from any
            // transaction the caller holds; a missing UserCode setting is bound as NULL by
            // Database.Command.
            using (SqliteConnection cn = Database.Open())
            using (SqliteCommand cmd = Database.Command(cn,
                "INSERT INTO OperateLog (LogType, FileName, ModuleName, Operation, BillNo, Memo, UserCode) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                logType, fileName, moduleName, operation, billNo, memo, ConfigurationManager.AppSettings["UserCode"]))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
