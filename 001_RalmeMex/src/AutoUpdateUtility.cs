// Issue 7: to be completed (compile-only: the members its callers use).

namespace RalmeMex
{
	public static class AutoUpdateUtility
	{
		public static bool NeedUpdate
		{
			get { return false; }
		}

		public static mainsitesetup.mlcsetupsvc CreateUpdateService()
		{
			return new mainsitesetup.mlcsetupsvc();
		}
	}
}
