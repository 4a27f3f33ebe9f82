/*
 * Declares an empty type with no fields and a constructor that does nothing.
 */
using System.Security.Cryptography;
using com.bramero.logging;

namespace com.bramero.util
{
	class BrameroDateConfig
	{
		public BrameroDateConfig()
		{
		}
	}
}
