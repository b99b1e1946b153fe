/*
 * Drops a DataTable's primary key, leaving its rows and columns as they are.
 */
using System.Data;

namespace Torvoza.Common
{
    public static class GenericCommon
    {
        public static void RemoveDataTableKey(DataTable table)
        {
            table.PrimaryKey = null;
        }
    }
}
