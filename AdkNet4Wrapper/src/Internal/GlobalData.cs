/*
 * Holds one shared static warning callback, which starts out null.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace AdkNet4Wrapper.Internal
{
	internal class GlobalData 
	{
		public GlobalData() {
		}
		public static AdkNet4Wrapper.Api.AdkWarningDelegate warnDelegate = null;
	}
}
