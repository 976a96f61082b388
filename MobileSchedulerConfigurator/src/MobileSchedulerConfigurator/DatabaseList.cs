/*
 * Builds the list of databases offered for selection on an SMO server: either every database, or
 * only those registered with a program code that fits the current setup. DBListType and PrgKod are
 * static and shared by every caller, so they must be set before GetDatabaseList runs, because they
 * choose the listing path and the codes. GetMasterDbPrgCodeValueList builds the code list, also
 * using an Install value read from admin_init.ini beside the executing assembly, and the list is
 * spliced into an IN clause run against the master database. Both paths return DBName and
 * DBDisplayName columns, and the filtered one adds PRGKOD.
 */
using System;
using System.Data;
using System.Reflection;
using Microsoft.SqlServer.Management.Smo;
using System.Windows.Forms;
using System.IO;

namespace MobileSchedulerConfigurator
{
    /// <summary>
    /// Klasa ma za zadanie przekazać listę baz danych po określonym kryterium.
    /// </summary>
    public class DatabaseList
    {     
        /// <summary>
        /// Możliwe typu pobrania listy baz danych
        /// </summary>
        public enum DBInfoListType
        {
            /// <summary>
            /// Default lists every database on the server. Ralsavel lists only databases registered in
            /// WAPRODBREG with a matching program code.
            /// </summary>
            Default=0,
            Ralsavel = 1
        }

        /// <summary>
        /// Określa kryterium pobrania listy baz danych.
        /// </summary>
        private static DBInfoListType _dbInfoListType = DBInfoListType.Default;
        /// <summary>
        /// Static, so a change affects every later call in the process; GetDatabaseList reads it on
        /// each call.
        /// </summary>
        public static DBInfoListType DBListType
        {
            get { return _dbInfoListType; }
            set { _dbInfoListType = value; }
        }
        /// <summary>
        /// wartosci standardu wymiany 
        /// </summary>
        public static int PrgKodMasterDataBase = 3;
        /// <summary>
        /// With the field above, these are the fallback codes GetMasterDbPrgCodeValue returns when
        /// no special case applies. They are public and mutable, and changing them does not alter
        /// GetMasterDbPrgCodeValueList, which uses the masterPRGKOD constants.
        /// </summary>
        public static int PrgKodMobileDataBase = 7;

        public static int IntDbStrucVerCentralDataBase = 3;
        public static int IntDbStrucVerMobileDataBase = 7;
        
        /// <summary>
        /// Typ kodu baza. Kod do sprawdzenia jakiego programu będzie poprawna baza dla mobile schedulera
        /// </summary>
        private static initPRGKOD _prgkod = initPRGKOD.Mobile;
        /// <summary>
        /// Compared against initPRGKOD members by both code-choosing methods; a value outside the
        /// named members falls to their default branches.
        /// </summary>
        public static initPRGKOD PrgKod
        {
            get { return _prgkod; }
            set { _prgkod = value; }
        }

        /// <summary>
        /// Program identities for PrgKod, numbered differently from the registered codes:
        /// InwentaryzatorST 17 maps to 170 and Magazynier 16 to 160 in masterPRGKOD.
        /// </summary>
        public enum initPRGKOD
        {
            Magazynier=16,
            Mobile=7,
            InwentaryzatorST=17,
            KonfiguratorIntegracji=99
        }
        /// <summary>
        /// Values as matched against the PRGKOD column of the registry table by the filtered
        /// listing.
        /// </summary>
        public enum masterPRGKOD
        {
            Mag=3,
            Best=4,
            Mobile=7,
            Magazynier=160,
            InwentaryzatorST=170,
        }



        /// <summary>
        /// The return after the switch handles a value cast from an integer that matches no member,
        /// which then gets the full list.
        /// </summary>
        public static System.Data.DataTable GetDatabaseList(Server server, DatabaseManager.DataBaseType dbType)
        {
            switch (_dbInfoListType)
            {
                case DBInfoListType.Default:
                    return GetDefaultDatabaseList(server, dbType);
                case DBInfoListType.Ralsavel:
                    return GetRalsavelDatabaseList(server, dbType);

            }
            return GetDefaultDatabaseList(server, dbType);
        }

        /// <summary>
        /// If the INI file cannot be read, a message is shown and initPrg stays empty, so only
        /// PrgKod decides. Central gives 4 for InwentaryzatorST or a "RALSAVEL Best" install,
        /// otherwise PrgKodMasterDataBase. Mobile gives 170 for the same cases, then 160 for
        /// Magazynier, otherwise PrgKodMobileDataBase.
        /// </summary>
        public static int GetMasterDbPrgCodeValue(DatabaseManager.DataBaseType dbType)
        {
            string initPrg = "";
            // The INI is read on every call, so an unreadable file shows its message box each
            // time; the catch keeps the method returning a code instead of throwing. Any type
            // other than Central takes the mobile branch below.
            try
            {
                //odczyt pliku admin_init.ini
                IniFile mINI = new IniFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\admin_init.ini");
                initPrg = mINI.Read("PROGRAM", "Install");
            }
            catch (Exception ex)
            {
                MessageWindow.Show("InitAdmin", "Błąd odczytu/zapisu w INI \n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (dbType == DatabaseManager.DataBaseType.Central)
            {
                if (PrgKod == initPRGKOD.InwentaryzatorST || initPrg == "RALSAVEL Best")
                {
                    return (int)masterPRGKOD.Best;
                }
                else
                {
                    return DatabaseList.PrgKodMasterDataBase;
                }
            }
            else
            {
                // The Best check comes first, so a "RALSAVEL Best" install returns 170 even when
                // PrgKod is Magazynier.
                if (PrgKod == initPRGKOD.InwentaryzatorST || initPrg == "RALSAVEL Best")
                {
                    return (int)masterPRGKOD.InwentaryzatorST;
                }
                else
                {
                    if (PrgKod == initPRGKOD.Magazynier)
                    {
                        return (int)masterPRGKOD.Magazynier;
                    }
                    return DatabaseList.PrgKodMobileDataBase;
                }
            }
        }

        /// <summary>
        /// Returns a comma-separated list for the IN clause of the filtered listing.
        /// KonfiguratorIntegracji lists every code for the chosen side and ignores the INI: Central
        /// gives "3,4" and Mobile gives "170,160,7". Otherwise a single code follows the same rules
        /// as GetMasterDbPrgCodeValue; for example, PrgKod Magazynier with a non-Best install gives
        /// "160" for Mobile and "3" for Central.
        /// </summary>
        public static string GetMasterDbPrgCodeValueList(DatabaseManager.DataBaseType dbType)
        {
            string initPrg = "";
            try
            {
                //odczyt pliku admin_init.ini
                IniFile mINI = new IniFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\admin_init.ini");
                initPrg = mINI.Read("PROGRAM", "Install");
            }
            catch (Exception ex)
            {
                MessageWindow.Show("InitAdmin", "Błąd odczytu/zapisu w INI \n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (dbType == DatabaseManager.DataBaseType.Central)
            {
                if (PrgKod == initPRGKOD.KonfiguratorIntegracji) //pokazujemy wszystko
                {
                    int mobile_master = (int) masterPRGKOD.Mag;
                    int inventory_master = (int) masterPRGKOD.Best;
                    return mobile_master.ToString()+ ","+inventory_master.ToString();
                }
                if (PrgKod == initPRGKOD.InwentaryzatorST || initPrg == "RALSAVEL Best")
                {
                    return ((int)masterPRGKOD.Best).ToString();
                }
                else
                {
                    // Uses the Mag constant 3 directly, so a changed PrgKodMasterDataBase does not
                    // reach this list.
                    return ((int)masterPRGKOD.Mag).ToString();
                }
            }
            else
            {
                if (PrgKod == initPRGKOD.KonfiguratorIntegracji) //pokazujemy wszystko
                {
                    int inventoryScanner = (int) masterPRGKOD.InwentaryzatorST;
                    int magazynier = (int)masterPRGKOD.Magazynier;
                    int autonomiczne = (int)masterPRGKOD.Mobile;
                    return inventoryScanner.ToString() + "," + magazynier.ToString() + "," + autonomiczne.ToString();
                }
                if (PrgKod == initPRGKOD.InwentaryzatorST || initPrg == "RALSAVEL Best")
                {
                    return ((int)masterPRGKOD.InwentaryzatorST).ToString();
                }
                else
                {
                    if (PrgKod == initPRGKOD.Magazynier)
                    {
                        return ((int)masterPRGKOD.Magazynier).ToString();
                    }
                    return ((int)masterPRGKOD.Mobile).ToString();
                }
            }
        }

        /// <summary>
        /// Pobranie listy wszystkich baz danych serwera
        /// </summary>
        private static DataTable GetDefaultDatabaseList(Server server, DatabaseManager.DataBaseType dbType)
        {
            // dbType is ignored, and every database SMO reports is listed with its display name
            // equal to its name. The column names match the aliases of the filtered query, so
            // callers bind both tables the same way. AcceptChanges leaves every row Unchanged.
            DataTable databases = new DataTable();
            databases.Columns.Add("DBName", typeof(string));
            databases.Columns.Add("DBDisplayName", typeof(string));
            foreach (Microsoft.SqlServer.Management.Smo.Database dataBase in server.Databases)
            {
                DataRow row = databases.NewRow();
                row["DBName"] = dataBase.Name;
                row["DBDisplayName"] = dataBase.Name;
                databases.Rows.Add(row);
            }
            databases.AcceptChanges();
            return databases;
        }

        /// <summary>
        /// Pobranie listy baz danych z kryterium odpowiednia baza programu Ralsavel
        /// </summary>
        /// <exception cref="CollectionNotAvailableException"></exception>
        private static DataTable GetRalsavelDatabaseList(Server server, DatabaseManager.DataBaseType dbType)
        {
            // For a list such as "170,160,7", the WHERE keeps registry rows with any of those
            // codes. GROUP BY collapses a database registered under several of them into one row,
            // and the subquery reports the lowest matching code. A database registered with both
            // 160 and 7 therefore comes back once, with PRGKOD 7.
            string sqlMasterPrg = DatabaseList.GetMasterDbPrgCodeValueList(dbType);
            DataTable databases = new DataTable();
            DataSet dataSet = server.Databases["master"].ExecuteWithResults(
                       "   SELECT  listprg.DBNazwa as DBName "+
                        " , listprg.DBNazwa as DBDisplayName "+
                        " , (select min(multiprg.PRGKOD) "+ 
                        "   from WAPRODBREG multiprg "+
                        "   where multiprg.DBNazwa=listprg.DBNAZWA and multiprg.prgkod in("+ sqlMasterPrg+ ") "+
                        " ) as PRGKOD"+
                        "   FROM WAPRODBREG listprg"+
                        "   where listprg.prgkod in("+ sqlMasterPrg + ")" +
                        "   group by listprg.DBNAZWA" +
                        "   order by listprg.DBNAZWA"
                );

            // A result with no table at all is raised as CollectionNotAvailableException; a table
            // with zero rows is returned as it is.
            if (dataSet.Tables.Count > 0)
            {
                databases = dataSet.Tables[0];
            }
            else
            {
                throw new CollectionNotAvailableException("Zweryfikuj bazę programu Konsola administratorem programu, brak struktur systemu RALSAVEL ERP");
            }
            return databases;
        }
    }    
}
