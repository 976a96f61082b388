/*
 * Exception thrown by RegConnection when a registry key cannot be opened or a value written.
 */
using System;

namespace MineLix
{
	public class RegConnectionEx : Exception
	{
		#region Constructors

		public RegConnectionEx()
		{
		}

		public RegConnectionEx(string message)
			: base(message)
		{
		}

		public RegConnectionEx(string message, Exception ex)
			: base(message, ex)
		{
		}

		#endregion
	}
}
