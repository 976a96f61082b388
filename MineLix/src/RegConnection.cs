using Microsoft.Win32;
using System;

namespace MineLix
{
	public class RegConnection
	{
		#region Private Fields

		/// <summary>
		/// Must be set through InitRegistryConnection before any open; it is static, so one root is
		/// shared by all callers.
		/// </summary>
		private static string _registryString;

		#endregion

		#region Public Methods

		/// <summary>
		/// Zwraca ciąg do klucza rejestru.
		/// </summary>
		public static string RegistryString
		{
			get { return _registryString; }
		}

		/// <summary>
		/// Inicjalizuje ciąg łączący do rejestru.
		/// </summary>
		public static void InitRegistryConnection(string registryString)
		{
			_registryString = registryString;
		}

		/// <summary>
		/// Zwraca obiekt rejestru.
		/// </summary>
		/// <param name="subKey">Nazwa subklucza.</param>
		/// <param name="createIfNotExists">Tworzyć nowy klucz jeżeli nie istnieje?</param>
		/// <returns>Obiekt rejestru.</returns>
		public static RegistryKey OpenRegistry(string subKey, bool createIfNotExists, bool canWriteToRegistry)
		{
			RegistryKey registryKey;
			try
			{
				if (!createIfNotExists)
				{
					registryKey = Registry.LocalMachine.OpenSubKey($"{_registryString}\\{subKey}", canWriteToRegistry);
				}
				else
				{
					// An existing key opens with the access asked for; CreateSubKey, which always
					// opens for writing, is used only when the key is missing.
					registryKey = Registry.LocalMachine.OpenSubKey($"{_registryString}\\{subKey}", canWriteToRegistry)
						?? Registry.LocalMachine.CreateSubKey($"{_registryString}\\{subKey}");
				}

				if (registryKey == null)
				{
					// A missing key comes back as null; throwing here turns it into the same
					// RegConnectionEx as other failures.
					throw new Exception();
				}

				return registryKey;
			}
			catch (Exception)
			{
				// The original exception is dropped, so callers see only this message.
				throw new RegConnectionEx("Błąd podczas odczytu wartości z rejestru");
			}
		}

		/// <summary>
		/// Zapisuje wartość do rejestru na kliencie.
		/// </summary>
		/// <param name="subKey">Podklucz rejestru.</param>
		/// <param name="name">Nazwa wartości.</param>
		/// <param name="value">Wartość do zapisania.</param>
		/// <param name="valueKind">Typ wartości do zapisania do rejestru.</param>
		public static void SaveToRegistry(string subKey, string name, object value, RegistryValueKind valueKind)
		{
			try
			{
				// Closes the key that was opened here, because SaveToRegistry owns it, also when
				// the write fails.
				using (RegistryKey registry = OpenRegistry(subKey, true, true))
				{
					registry.SetValue(name, value, valueKind);
				}
			}
			catch (Exception ex)
			{
				throw new RegConnectionEx("Błąd podczas zapisu wartości do rejestru", ex);
			}
		}

		#endregion
	}
}
