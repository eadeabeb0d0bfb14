/*
 * Shows the main menu on start, with the language read from the default shared preferences already
 * applied. Starting, resuming or entering an online game makes a GameView the content and wires
 * its callbacks: store the game to an XML file, ask the human for a bid, and end the game. Whether
 * _gameView is null decides which context menu is built and whether back leaves the app or returns
 * to the menu. Offline play is stored at LastGamePath and online play at LastOnlineGamePath, and
 * the file is deleted when its game finishes.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.Preference;
using Java.Util;
using MiniBridge.AndroidApp.Controls;
using MiniBridge.Core;
using MiniBridge.Core.Model;
using MiniBridge.Core.XML;
using System;
using System.IO;
using System.Linq;

namespace MiniBridge.AndroidApp
{
	/// <summary>
	/// The launcher activity: shows the main menu, runs offline and online games in a GameView,
	/// and serves the language and in-game context menus.
	/// </summary>
	[Activity(Label = "@string/app_name", MainLauncher = true)]
	public class MainActivity : Activity
	{
		/// <summary>
		/// Holds the chosen LanguageEnum as an int; OnCreate reads it and the language menu items
		/// write it.
		/// </summary>
		private const string LanguageKey = "LanguageKey";
		private const int ScoresMenuId = 1;
		private const int RulesMenuId = 2;
		private const int SettingsMenuId = 3;
		private const int MainMenuMenuId = 4;
		/// <summary>
		/// A language item's id is 100 plus its LanguageEnum value, so the default branch of
		/// OnContextItemSelected gets the enum back by subtracting this base.
		/// </summary>
		private const int LanguageMenuIdBase = 100;

		/// <summary>
		/// Null while the main menu is shown and set by ShowGameView; the back key and the context
		/// menu branch on it.
		/// </summary>
		private GameView _gameView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			MainApplication.CurrentActivity = this;
			// Runs before ShowMainMenu so the menu's strings load in the chosen locale.
			ApplyLanguage((LanguageEnum)PreferenceManager.GetDefaultSharedPreferences(this).GetInt(LanguageKey, (int)LanguageEnum.Default));
			ShowMainMenu();
		}

		private void ApplyLanguage(LanguageEnum language)
		{
			// Hebrew uses the code "iw"; Default keeps the device's own locale.
			var locale = language == LanguageEnum.Hebrew ? new Locale("iw") : language == LanguageEnum.English ? new Locale("en") : Locale.Default;
			var configuration = Resources.Configuration;
			configuration.SetLocale(locale);
			Resources.UpdateConfiguration(configuration, Resources.DisplayMetrics);
		}

		private void ShowMainMenu()
		{
			// Clearing it first makes back leave the app and the context menu offer languages
			// again.
			_gameView = null;
			SetContentView(new MainMenuView(this)
			{
				StartOfflineGameClick = StartOfflineGame,
				ResumeOfflineGameClick = ResumeOfflineGame,
				StartOnlineGameClick = StartOnlineGame,
			});
		}

		public override void OnBackPressed()
		{
			if (_gameView != null)
			{
				ShowMainMenu();
			}
			else
			{
				base.OnBackPressed();
			}
		}

		/// <summary>
		/// The language button of the main menu and the settings icon of a game are the two views
		/// registered for a context menu.
		/// </summary>
		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu(menu, v, menuInfo);
			if (_gameView == null)
			{
				menu.SetHeaderTitle(GetString(Resource.String.main_menu_language));
				menu.Add(0, LanguageMenuIdBase + (int)LanguageEnum.English, 0, GetString(Resource.String.language_english));
				menu.Add(0, LanguageMenuIdBase + (int)LanguageEnum.Hebrew, 1, GetString(Resource.String.language_hebrew));
				menu.Add(0, LanguageMenuIdBase + (int)LanguageEnum.Default, 2, GetString(Resource.String.language_default));
			}
			else
			{
				menu.Add(0, ScoresMenuId, 0, GetString(Resource.String.menu_scores));
				menu.Add(0, RulesMenuId, 1, GetString(Resource.String.action_rules));
				menu.Add(0, SettingsMenuId, 2, GetString(Resource.String.main_menu_settings));
				menu.Add(0, MainMenuMenuId, 3, GetString(Resource.String.menu_main_menu));
			}
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case ScoresMenuId:
					// The scores item is only added while a game is shown, so _gameView is set
					// here.
					ShowScores(_gameView.Game, Resource.String.menu_scores);
					break;
				case RulesMenuId:
					new RulesDialog(this).Show();
					break;
				case SettingsMenuId:
					StartActivity(new Intent(this, typeof(SettingsActivity)));
					break;
				case MainMenuMenuId:
					ShowMainMenu();
					break;
				default:
					// The choice is kept in the default shared preferences and applied by OnCreate.
					var editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
					editor.PutInt(LanguageKey, item.ItemId - LanguageMenuIdBase);
					editor.Apply();
					// Recreate runs OnCreate again, which applies the new locale and rebuilds the
					// main menu in it.
					Recreate();
					break;
			}
			return true;
		}

		private AlertDialog ShowScores(Game game, int titleId)
		{
			var scoreView = new ScoreView(this, game) { TextColor = Color.Black };
			scoreView.UpdateView();
			// The dialog is returned so GameFinished can go back to the menu once it is dismissed.
			return new AlertDialog.Builder(this).SetTitle(titleId).SetView(scoreView).Show();
		}

		private void StartOfflineGame()
		{
			var dialog = new NewGameDialog(this);
			dialog.GameCreated = game =>
			{
				// ShowGameView wires the callbacks before StartRound, so the first round can
				// already store the game and ask for the human's bid.
				ShowGameView(new GameView(this, game));
				game.StartRound();
			};
			dialog.Show();
		}

		private void ResumeOfflineGame()
		{
			var game = XmlConvert.DeserializeObject<Game>(File.ReadAllText(LocalStorage.LastGamePath));
			ContinueStoredGame(ShowGameView(new GameView(this, game)));
		}

		/// <summary>
		/// Goes on where the stored game stopped: the missing bids, the next round after a finished
		/// one, the next trick when the board was full, else the player whose turn it is.
		/// </summary>
		private static void ContinueStoredGame(GameView gameView)
		{
			var game = gameView.Game;
			// A game stored before its first round began starts one now.
			if (game.Rounds.Count == 0)
			{
				game.StartRound();
				return;
			}
			var round = game.CurrentRound;
			if (round.Hands.Any(x => x.Bid == null))
			{
				gameView.ContinueBids();
			}
			else if (round.Hands.All(x => x.Cards.Count == 0))
			{
				// Stored after the last trick of a round: the round's button would go on from here.
				round.ClearBoard();
				if (round.Hands.Sum(x => x.Score) == 0)
				{
					game.PlaySameRoundAgain();
				}
				else
				{
					game.StartRound();
				}
			}
			else if (round.Board.Count == round.Hands.Count)
			{
				gameView.NextRoundStep(round);
			}
			else
			{
				gameView.ContinueGame();
			}
		}

		private GameView ShowGameView(GameView gameView)
		{
			_gameView = gameView;
			// Online and offline play go to separate files, so neither overwrites the other's
			// saved game.
			var path = gameView is OnlineGameView ? LocalStorage.LastOnlineGamePath : LocalStorage.LastGamePath;
			gameView.StoreGame = () => LocalStorage.Store(path, gameView.Game);
			gameView.StartHumanBidAction = ShowHumanBidDialog;
			gameView.OnGameFinished = GameFinished;
			SetContentView(gameView);
			return gameView;
		}

		private void ShowHumanBidDialog(Round round, Hand hand)
		{
			// Captured now, so the bid goes to the view that asked for it even if _gameView
			// changes later.
			var gameView = _gameView;
			var dialog = new HumanBidDialog(this, round, hand);
			dialog.OnSelection = (r, h, bid) =>
			{
				// AfterHumanBid runs only when SetPlayerBid accepts the bid.
				if (r.SetPlayerBid(r.Hands.IndexOf(h), bid))
				{
					gameView.AfterHumanBid(r);
				}
			};
			dialog.OnDismiss = ShowMainMenu;
			dialog.Show();
		}

		private void GameFinished(GameView gameView)
		{
			if (gameView is OnlineGameView)
			{
				// Both online files are removed, so the next online start does not resume the
				// finished game.
				LocalStorage.ClearStoredOnlineGame();
			}
			else
			{
				File.Delete(LocalStorage.LastGamePath);
			}
			ShowScores(gameView.Game, Resource.String.final_scores).DismissEvent += (s, e) => ShowMainMenu();
		}

		/// <summary>
		/// Enters the stored online game: the stored play of that game when there is one, else a
		/// game built from the server's seats, which starts its first round.
		/// </summary>
		private async void StartOnlineGame()
		{
			var onlineGame = LocalStorage.GetOnlineGame();
			var me = LocalStorage.GetOnlinePlayer();
			// A stored game that does not deserialize as a RemoteGame counts as none, and a new
			// game is built.
			var stored = File.Exists(LocalStorage.LastOnlineGamePath) ? XmlConvert.DeserializeObject<Game>(File.ReadAllText(LocalStorage.LastOnlineGamePath)) as RemoteGame : null;
			// The stored play is resumed only when it belongs to the online game now stored.
			if (stored != null && stored.OnlineId == onlineGame.Id)
			{
				ContinueStoredGame(ShowGameView(new OnlineGameView(this, stored)));
				return;
			}

			try
			{
				// Any status other than Started is thrown, so it ends in the catch and shows the
				// server error.
				var status = await new OnlineClient().GameStatus(onlineGame.Id, me.Id);
				if (status.Status != GameStatusResultEnum.Started)
				{
					throw new ApplicationException("Game status " + status.Status);
				}
				// Ordering by Position makes the list index match the server's seats; the local
				// player becomes the HumanPlayer, a seat with an AI level a ComputerPlayer, and
				// any other seat a RemotePlayer.
				var players = status.Players.OrderBy(x => x.Position).Select(x =>
				{
					Player p = x.Id == me.Id ? new HumanPlayer() : x.AiLevel != null ? new ComputerPlayer((ComputerPlayerType)x.AiLevel.Value) : new RemotePlayer();
					p.Guid = x.Id;
					p.DisplayName = x.Nickname;
					return p;
				}).ToList();
				// If CreateGame returns another type, the cast throws InvalidCastException, which
				// the catch below handles.
				var game = (RemoteGame)Game.CreateGame(players);
				game.GameLength = onlineGame.GameLength;
				game.LocalPlayerIndex = players.FindIndex(x => x.Guid == me.Id);
				ShowGameView(new OnlineGameView(this, game));
				game.StartRound();
			}
			catch (Exception ex)
			{
				// The main menu stays on screen, since ShowGameView was not reached or its game
				// failed to start.
				Android.Util.Log.Error("StartOnlineGame", ex.Message + " " + ex.StackTrace);
				Tools.ShowServerError(this);
			}
		}
	}
}
