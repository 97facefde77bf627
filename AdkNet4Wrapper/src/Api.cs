using System.Runtime.InteropServices;
using System.Text;

namespace AdkNet4Wrapper
{
	/// <summary>
	/// The calls into the ADK library (Adk.dll) that the programs use.
	/// </summary>
	public class Api
	{
		const string AdkLibrary = "Adk.dll";

		public delegate void AdkWarningDelegate(string warning);

		public enum ADK_ERROR_TEXT_TYPE
		{
			elRc = 0
		}

		/// <summary>
		/// Result of an ADK call; lRc is zero on success.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ADKERROR
		{
			public int lRc;
		}

		[DllImport(AdkLibrary, CharSet = CharSet.Ansi)]
		public static extern void AdkGetProgramVersion(out int upper, out int lower);

		[DllImport(AdkLibrary, CharSet = CharSet.Ansi)]
		public static extern ADKERROR AdkOpen2(string commonFilePath, string companyFilePath, string username, string password);

		[DllImport(AdkLibrary, CharSet = CharSet.Ansi)]
		public static extern void AdkClose();

		[DllImport(AdkLibrary, CharSet = CharSet.Ansi, EntryPoint = "AdkGetErrorText")]
		static extern void AdkGetErrorText(ADKERROR error, ADK_ERROR_TEXT_TYPE type, StringBuilder text, int size);

		public static string AdkGetErrorText(ADKERROR error, ADK_ERROR_TEXT_TYPE type)
		{
			var text = new StringBuilder(256);
			AdkGetErrorText(error, type, text, text.Capacity);
			return text.ToString();
		}
	}
}
