/*
 * Plays short sound effects, each gated by a boolean shared preference that counts as on when
 * unset. Every call creates a fresh MediaPlayer for its raw resource and starts it at once. That
 * player frees itself when playback completes, so repeated calls can overlap. BoardView calls
 * these methods from background tasks.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Widget;
using AndroidX.Preference;

namespace MiniBridge.AndroidApp
{
	internal static class SoundPlayer
	{
		/// <summary>
		/// The completion handler releases the native player and disposes the wrapper, so the
		/// returned player must not be used after it finishes.
		/// </summary>
		static MediaPlayer CreatePlayer(Context c, int resId)
		{
			MediaPlayer p = MediaPlayer.Create(c, resId);
			p.Completion += (a,b)=>
			{
				p.Release();
				p.Dispose();
			};
			return p;
		}

		public static void PlayTrumpCard()
		{
			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			// The trump sound is switched by CardDealingSoundKey, the same key that governs hand
			// dealing.
			bool soundsEnabled = prefs.GetBoolean("CardDealingSoundKey", true);
			if (soundsEnabled)
			{
				MediaPlayer player = CreatePlayer(Application.Context, Resource.Raw.TrumpCard);
				player.Start();
			}
		}

		public static void PlayWrongCard()
		{
			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			bool soundsEnabled = prefs.GetBoolean("WrongCardSoundKey", true);
			if (soundsEnabled)
			{
				MediaPlayer player = CreatePlayer(Application.Context, Resource.Raw.WrongCard);
				player.Start();
			}
		}

		public static void PlayCardHandDeal()
		{
			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			bool soundsEnabled = prefs.GetBoolean("CardDealingSoundKey", true);
			if (soundsEnabled)
			{
				MediaPlayer player = CreatePlayer(Application.Context, Resource.Raw.CardHandDeal2);
				player.Start();
			}
		}

		public static void PlayCardOnBoard()
		{
			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			// Board sounds have their own key, separate from the dealing sounds.
			bool soundsEnabled = prefs.GetBoolean("CardOnBoardSoundKey", true);
			if (soundsEnabled)
			{
				MediaPlayer player = CreatePlayer(Application.Context, Resource.Raw.CardOnBoard);
				player.Start();
			}
		}

		public static void PlayButtonClick()
		{
			ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			bool soundsEnabled = prefs.GetBoolean("ButtonClickSoundKey", true);
			if (soundsEnabled)
			{
				MediaPlayer player = CreatePlayer(Application.Context, Resource.Raw.ButtonClick);
				player.Start();
			}
		}
	}
}
