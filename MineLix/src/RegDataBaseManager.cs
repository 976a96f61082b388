/*
 * Keeps database connection profiles as subkeys of the DBList registry key, each named by its
 * unique id. CreateIntegration encrypts the server name, both base names and two flags through
 * VerDataCon with the two keys read from the Data subkey, and GetDataBaseList decrypts them back
 * into a DataTable of all profiles. Each profile also holds a plain-string Settings value that the
 * setting methods create, read and write, and DeleteIntegration removes a profile. Every method
 * opens DBList with createIfNotExists set, so the list key is made on first use.
 */
using ABSM_VerDataCon;
using Microsoft.Win32;
using System;
using System.Data;

namespace MineLix
{
	public class RegDataBaseManager
	{
		#region Public Methods

		public static DataTable GetDataBaseList()
		{
			DataTable dbTable = new DataTable();
			dbTable.Columns.Add("UniqueId", typeof(string));
			dbTable.Columns.Add("ServerName", typeof(string));
			dbTable.Columns.Add("centralBaseName", typeof(string));
			dbTable.Columns.Add("mobileBaseName", typeof(string));
			dbTable.Columns.Add("encrypt", typeof(bool));
			dbTable.Columns.Add("trustCert", typeof(bool));
			dbTable.AcceptChanges();

			// Jeżeli chwyciło rejestr to wyciągamy wszystkie dostępne bazy
			RegistryKey dbLists = RegConnection.OpenRegistry("DBList", true, false);

			// An empty list returns the table with its columns and no rows.
			if (dbLists.SubKeyCount == 0)
			{
				dbLists.Close();
				return dbTable;
			}

			// Each GetKey and GetKeySec call reopens the Data subkey, so both keys are read again
			// for every value decrypted.
			RegData registryOperator = new RegData("Data");

			// Iterujemy się po rejestrze aby wyciągnąć bazy
			foreach (string key in dbLists.GetSubKeyNames())
			{
				RegistryKey subKey = dbLists.OpenSubKey(key);

				// Any failure for one profile, such as a null subkey, a missing value or a wrong
				// value kind, is swallowed and skips only that profile's row.
				try
				{
					// Tworzymy nowy wiersz
					DataRow dbRow = dbTable.NewRow();
					// Odczytujemy dane z rejestru
					dbRow["ServerName"] = VerDataCon.GetUnCryptData((byte[])subKey.GetValue("Server"), registryOperator.GetKey(), registryOperator.GetKeySec());
					dbRow["centralBaseName"] = VerDataCon.GetUnCryptData((byte[])subKey.GetValue("CentralBase"), registryOperator.GetKey(), registryOperator.GetKeySec());
					dbRow["mobileBaseName"] = VerDataCon.GetUnCryptData((byte[])subKey.GetValue("MobileBase"), registryOperator.GetKey(), registryOperator.GetKeySec());
					dbRow["UniqueId"] = key;
					// A missing Encrypt value means false; a stored one counts as true only when
					// it decrypts to exactly "true".
					if (subKey.GetValue("Encrypt") != null)
					{
						dbRow["encrypt"] = VerDataCon.GetUnCryptData((byte[])subKey.GetValue("Encrypt"), registryOperator.GetKey(), registryOperator.GetKeySec()).Equals("true") ? "true" : "false";
					}
					else
					{
						dbRow["encrypt"] = false;
					}
					// Same rule as Encrypt, applied to TrustCert.
					if (subKey.GetValue("TrustCert") != null)
					{
						dbRow["trustCert"] = VerDataCon.GetUnCryptData((byte[])subKey.GetValue("TrustCert"), registryOperator.GetKey(), registryOperator.GetKeySec()).Equals("true") ? "true" : "false";
					}
					else
					{
						dbRow["trustCert"] = false;
					}
					// Dodajemy wiersz do tabeli
					dbTable.Rows.Add(dbRow);
				}
				catch
				{
				}
				finally
				{
					// Runs whether the row was added or skipped, so each profile key is closed.
					subKey?.Close();
				}
			}
			dbLists.Close();

			// Marks the added rows as unchanged, so callers see no pending additions.
			dbTable.AcceptChanges();

			return dbTable;
		}

		public static string GetDataBaseSetting(string uniqueId)
		{
			using (RegistryKey dbLists = RegConnection.OpenRegistry("DBList", true, false))
			{
				if (dbLists.SubKeyCount == 0)
				{
					return String.Empty;
				}

				// A missing profile or "Settings" value gives an empty string, as an empty list does.
				using (RegistryKey profile = dbLists.OpenSubKey(uniqueId))
				{
					return Convert.ToString(profile?.GetValue("Settings"));
				}
			}
		}

		/// <summary>
		/// Creates the profile subkey if needed, or only opens and closes an existing one, and
		/// always returns an empty string.
		/// </summary>
		public static string CreateDataBaseSetting(string uniqueId)
		{
			RegistryKey dbLists = RegConnection.OpenRegistry("DBList", true, true);

			dbLists.CreateSubKey(uniqueId).Close();
			dbLists.Close();

			return String.Empty;
		}

		public static void SetDataBaseSetting(string uniqueId, string value)
		{
			RegistryKey dbLists = RegConnection.OpenRegistry("DBList", true, true);

			// The profile must already exist; otherwise OpenSubKey returns null and SetValue
			// throws.
			using (RegistryKey profile = dbLists.OpenSubKey(uniqueId, true))
			{
				profile.SetValue("Settings", value);
			}
			dbLists.Close();
		}

		public static void CreateIntegration(string uniqueId,
											string server,
											string centralBase,
											string mobileBase,
											bool encrypt,
											bool trustCert)
		{
			RegistryKey dbLists = RegConnection.OpenRegistry("DBList", true, true);
			// CreateSubKey also opens an existing profile, so reusing an id overwrites its values.
			RegistryKey newIntegration = dbLists.CreateSubKey(uniqueId);
			RegData registryOperator = new RegData("Data");
			string encryptString = encrypt ? "true" : "false";
			string trustCertString = trustCert ? "true" : "false";

			newIntegration.SetValue("Server", VerDataCon.SetCryptData(server, registryOperator.GetKey(), registryOperator.GetKeySec()), RegistryValueKind.Binary);
			newIntegration.SetValue("CentralBase", VerDataCon.SetCryptData(centralBase, registryOperator.GetKey(), registryOperator.GetKeySec()), RegistryValueKind.Binary);
			newIntegration.SetValue("MobileBase", VerDataCon.SetCryptData(mobileBase, registryOperator.GetKey(), registryOperator.GetKeySec()), RegistryValueKind.Binary);
			// Status is the only value stored unencrypted as text.
			newIntegration.SetValue("Status", "1", RegistryValueKind.String);
			newIntegration.SetValue("Encrypt", VerDataCon.SetCryptData(encryptString, registryOperator.GetKey(), registryOperator.GetKeySec()), RegistryValueKind.Binary);
			newIntegration.SetValue("TrustCert", VerDataCon.SetCryptData(trustCertString, registryOperator.GetKey(), registryOperator.GetKeySec()), RegistryValueKind.Binary);
			newIntegration.Close();
			dbLists.Close();
		}

		public static void DeleteIntegration(string uniqueId)
		{
			RegistryKey dbLists = RegConnection.OpenRegistry("DBList", true, true);

			// Passing false makes a missing id do nothing instead of throwing.
			dbLists.DeleteSubKey(uniqueId, false);
			dbLists.Close();
		}
		#endregion
	}
}
