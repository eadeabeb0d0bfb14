/*
 * Shows the settings screen by loading its preference entries from a resource in OnCreate; the
 * change callback required by the listener interface is empty.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using Android.Media;
using System;

namespace MiniBridge.AndroidApp
{
	[Obsolete]
	[Android.App.Activity(Label = "@string/SettingsText")]
	public class SettingsActivity : PreferenceActivity, ISharedPreferencesOnSharedPreferenceChangeListener
	{
		public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
		{
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			AddPreferencesFromResource(Resource.Layout.SettingsActivity);
		}
	}
}
