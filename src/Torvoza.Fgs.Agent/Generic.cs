/*
 * Reads a whole table, or the distinct values of one column, by name; the names are escaped with
 * Database.Quote because SQL cannot bind identifiers as parameters.
 */
using System.Data;
using Torvoza.Common;

namespace Torvoza.Fgs.Agent
{
    public static class Generic
    {
        public static DataTable GetTableData(string table)
        {
            return Database.Query("SELECT * FROM " + Database.Quote(table));
        }

        public static DataTable GetDistinctFieldForDataTable(string table, string field)
        {
            return Database.Query("SELECT DISTINCT " + Database.Quote(field) + " AS " + Database.Quote(field) + " FROM " + Database.Quote(table));
        }
    }
}
