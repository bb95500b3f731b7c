// Issue 7: to be completed (compile-only: the members its callers use).

namespace RalmeMex.mainsitesetup
{
	public class mlcsetupsvc
	{
		public string Url { get; set; }

		public string GetVersionXml()
		{
			return "";
		}
	}
}
