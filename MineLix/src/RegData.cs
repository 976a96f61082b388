/*
 * Reads binary values from one registry subkey under the connection's root. Each getter passes a
 * fixed value name to GetByteData, which opens the subkey read-only, reads the value, closes the
 * key again and returns null when the value is absent. A missing subkey is not created here, so
 * OpenRegistry throws RegConnectionEx.
 */
using ABSM_VerDataCon;

namespace MineLix
{
	public class RegData
	{
		#region Private Fields

		private string _subKey;

		#endregion

		#region Constructors

		/// <summary>
		/// Ctor.
		/// </summary>
		public RegData(string subKey)
		{
			_subKey = subKey;
		}

		#endregion

		#region Public Methods

		public byte[] GetKey()
		{
			return GetByteData("KeyDB");
		}

		public byte[] GetKeySec()
		{
			return GetByteData("KeyDBSec");
		}

		public byte[] GetKeyLogC()
		{
			return GetByteData("KeyDBLogC");
		}

		public byte[] GetKeyLogCp()
		{
			return GetByteData("KeyDBLogCp");
		}

		public byte[] GetKeyLogM()
		{
			return GetByteData("KeyDBLogM");
		}

		public byte[] GetKeyLogMp()
		{
			return GetByteData("KeyDBLogMp");
		}

		#endregion

		#region Private Methods

		private byte[] GetByteData(string keyName)
		{
			object registryData;
			using (var registry = RegConnection.OpenRegistry(_subKey, false, false))
			{
				registryData = registry.GetValue(keyName);
			}

			if (registryData != null)
			{
				// A value stored as any kind other than binary makes this cast throw.
				return (byte[])registryData;
			}

			return null;
		}

		#endregion
	}
}
