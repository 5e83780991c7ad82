// Stand-in for the maker's DG.Common.Utils.Encryption.Legacy. The maker's hidden strings and
// encryption are not reproduced: UnMangle and SimpleCrypt decode nothing and hand the value back unchanged.
namespace DG.Common.Utils.Encryption
{
	public static class Legacy
	{
		public static string SimpleCrypt(int encType, string text, string key, bool encrypt = true)
		{
			return text;
		}

		public static string UnMangle(string text)
		{
			return text;
		}
	}
}
