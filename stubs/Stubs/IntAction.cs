// Stand-in for the maker's ABSM_IntAction library (not to be had here): the integration actions
// and the T-SQL that runs the ERP database procedure of each one. The procedures themselves are
// the SQL Server stand-in's (stubs/SqlServer/seed.sql).
namespace ABSM_IntAction
{
    public static class Actions
    {
        public enum ActionType
        {
            IntGetCentralInformation = 3,
            IntImportToMobileDb = 4,
            IntExportFromMobileDb = 5,
            IntUpdateCentralInformation = 6,
            IntArchivizationTable = 7,
            IntGenerateReports = 11,
            IntReplacement = 50,
            IntManageCentral = 100,
            IntValidateCentral = 101,
            IntValidate = 102,
            IntSettingsDelete = 103
        }

        /// <summary>
        /// IntManageCentral: {0} central database. IntValidateCentral: {0} central database, {1}
        /// restart-tracking flag. IntValidate: {0} central database. IntSettingsDelete: {0}
        /// integration id, {1} tracking flag, {2} central database. The others take no values.
        /// </summary>
        public static string GetAction(ActionType type)
        {
            switch (type)
            {
                case ActionType.IntManageCentral:
                    return "exec IntManageCentral '{0}'";
                case ActionType.IntValidateCentral:
                    return "exec IntValidateCentral '{0}', {1}";
                case ActionType.IntValidate:
                    return "exec IntValidate '{0}'";
                case ActionType.IntSettingsDelete:
                    return "exec IntSettingsDelete {0}, {1}, '{2}'";
                default:
                    return "exec " + type;
            }
        }
    }
}
