using Android.App;
using MiniBridge.Core.Model;
using MiniBridge.Core.XML;
using System.IO;

namespace MiniBridge.AndroidApp
{
	/// <summary>
	/// Files of the app in its files folder: the stored offline and online games, the last
	/// settings, the online player and the disclaimer agreement.
	/// </summary>
	public static class LocalStorage
	{
		private static string FilesFolder => Application.Context.FilesDir.AbsolutePath;

		public static string LastGamePath => Path.Combine(FilesFolder, "LastGame.xml");

		public static string LastOnlineGamePath => Path.Combine(FilesFolder, "LastOnlineGame.xml");

		public static string LastGameSettingsPath => Path.Combine(FilesFolder, "LastGameSettings.xml");

		public static string LastNewGameSettingsPath => Path.Combine(FilesFolder, "LastNewGameSettings.xml");

		public static string LastOnlineGameSettingsPath => Path.Combine(FilesFolder, "LastOnlineGameSettings.xml");

		private static string OnlinePlayerPath => Path.Combine(FilesFolder, "OnlinePlayer.xml");

		private static string OnlineGamePath => Path.Combine(FilesFolder, "OnlineGame.xml");

		private static string DisclaimerAgreementPath => Path.Combine(FilesFolder, "DisclaimerAgreement");

		public static bool OnlineDisclaimerAgreementExists => File.Exists(DisclaimerAgreementPath);

		public static void MarkDisclaimerAgreement() => File.WriteAllText(DisclaimerAgreementPath, string.Empty);

		public static OnlinePlayer GetOnlinePlayer() => Read<OnlinePlayer>(OnlinePlayerPath);

		public static void StoreOnlinePlayer(OnlinePlayer player) => Store(OnlinePlayerPath, player);

		public static OnlineGame GetOnlineGame() => Read<OnlineGame>(OnlineGamePath);

		public static void StoreOnlineGame(OnlineGame game) => Store(OnlineGamePath, game);

		/// <summary>
		/// Forgets the online game together with its stored play.
		/// </summary>
		public static void ClearStoredOnlineGame()
		{
			File.Delete(OnlineGamePath);
			File.Delete(LastOnlineGamePath);
		}

		/// <summary>
		/// Null when the file does not exist.
		/// </summary>
		public static T Read<T>(string path) where T : class, new()
			=> File.Exists(path) ? XmlConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;

		public static void Store<T>(string path, T o) => File.WriteAllText(path, XmlConvert.SerializeObject(o));
	}
}
