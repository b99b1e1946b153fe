/*
 * Looks up an option's Value by name, reading the database on every call; no row or a NULL value
 * gives an empty string.
 */
using System.Data;
using Torvoza.Core;

namespace Torvoza.Common
{
    public static class CacheManager
    {
        public static string GetOption(string name)
        {
            DataTable dt = Database.Query("SELECT Value FROM Options WHERE Name = @p0", name);
            return dt.Rows.Count == 0 ? "" : ConvertService.ConvertToString(dt.Rows[0][0]);
        }
    }
}
