/*
 * Grants a right only when a UserRight row matches the configured user code, the module and the
 * right name.
 */
using System.Configuration;
using Torvoza.Common;

namespace Torvoza.Eip
{
    public static class AccessRightManager
    {
        // Whether the signed-in user (appSettings UserCode) holds the right.
        public static bool IsHaveRight(string module, string right)
        {
            // A missing UserCode is bound as NULL, which equals nothing, so the answer is false.
            return Database.Query("SELECT 1 FROM UserRight WHERE UserCode = @p0 AND Module = @p1 AND RightName = @p2",
                ConfigurationManager.AppSettings["UserCode"], module, right).Rows.Count > 0;
        }
    }
}
