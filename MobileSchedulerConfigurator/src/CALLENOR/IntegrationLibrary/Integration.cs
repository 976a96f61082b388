/*
 * Stores the given program code and a fixed database-list kind on DatabaseList, then points
 * RegConnection at the application's registry root and opens the Data and DBList keys. Init
 * returns true only when both keys open without a RegConnectionEx.
 */
using MineLix;
using Microsoft.Win32;
using MobileSchedulerConfigurator;

namespace CALLENOR.IntegrationLibrary
{
    public static class Integration
    {
        public static bool Init(DatabaseList.initPRGKOD prgkod)
        {
            DatabaseList.PrgKod = prgkod;
            DatabaseList.DBListType = DatabaseList.DBInfoListType.Ralsavel;
            return InitRegistry();
        }

        private static bool InitRegistry()
        {
            RegConnection.InitRegistryConnection(@"SOFTWARE\Syvafen Business Solutions S.A.\MobileScheduler");

            try
            {
                // Each key is opened and disposed at once, so the block only tests that the open
                // succeeds; the boolean arguments differ between the two keys and are passed
                // through as written.
                using (var key = RegConnection.OpenRegistry("Data", false, false))
                {
                }

                using (var key = RegConnection.OpenRegistry("DBList", true, true))
                {
                }

                return true;
            }
            catch (RegConnectionEx)
            {
                return false;
            }
        }
    }
}
