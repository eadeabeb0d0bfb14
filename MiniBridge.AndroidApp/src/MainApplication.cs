using Android.App;

namespace MiniBridge.AndroidApp
{
	/// <summary>
	/// Application-wide state: the activity on screen, set by MainActivity, so that background
	/// work can post to its UI thread.
	/// </summary>
	public static class MainApplication
	{
		public static Activity CurrentActivity { get; set; }
	}
}
