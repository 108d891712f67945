namespace FBS
{
	public interface IBrowserContext
	{
	}

	public static class FunctionLibrary
	{
		// The view that browser commands run on, set by the program that shows it.
		public static object FbsMainView;

		// Set by that program once the view is ready.
		public static bool Initialized;
	}
}
