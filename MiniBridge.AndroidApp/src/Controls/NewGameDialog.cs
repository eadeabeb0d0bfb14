/*
 * Builds four rows of level icons, one for each computer seat and a last one for the trainer, plus
 * a short-game check box and a start button. The choices live in two settings objects that
 * OnCreate loads from LocalStorage. A tap on an icon updates the matching setting, and
 * BuildLevelRow then redraws only that row. Start saves both settings back, builds the human
 * player followed by the three computer players, sets the game length, dismisses the dialog and
 * hands the game to GameCreated. The static BuildComputerLevelSelectionRow draws one row and
 * reports taps through ComputerLevelImageView, which carries its level and seat.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MiniBridge.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiniBridge.AndroidApp.Controls
{
    /// <summary>
    /// Sets up an offline game: a computer level for each of the three computer seats, a trainer
    /// level or none, and the game length. It opens on the last choices.
    /// </summary>
    public class NewGameDialog : MyDialog
    {
        private const int ComputerSeatCount = 3;
        /// <summary>
        /// The trainer row takes the index after the last computer seat, so rows 0 to 2 are
        /// computers and row 3 is the trainer.
        /// </summary>
        private const int TrainerSeatIndex = ComputerSeatCount;

        private GameSettings _gameSettings;
        private NewGameSettings _newGameSettings;
        /// <summary>
        /// Indexed by seat, which is also the order in which OnCreate adds the rows.
        /// </summary>
        private readonly List<LinearLayout> _levelRows = new List<LinearLayout>();
        private CheckBox _shortGame;

        /// <summary>
        /// Raised with the created game; the caller shows it and starts its first round.
        /// </summary>
        public Action<Game> GameCreated { get; set; }

        public NewGameDialog(Context context) : base(context)
        {
            SetTitle(context.Resources.GetString(Resource.String.new_game_dialog_title));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _gameSettings = LocalStorage.Read<GameSettings>(LocalStorage.LastGameSettingsPath) ?? new GameSettings();
            // A missing list, or one of the wrong length, is replaced by three Simple players, so
            // PlayerTypes[seat] stays in range for seats 0 to 2.
            if (_gameSettings.PlayerTypes == null || _gameSettings.PlayerTypes.Count != ComputerSeatCount)
            {
                _gameSettings.PlayerTypes = Enumerable.Repeat(ComputerPlayerType.Simple, ComputerSeatCount).ToList();
            }
            // Without a stored file the defaults are used; the trainer level and the short-game
            // flag come from this object.
            _newGameSettings = LocalStorage.Read<NewGameSettings>(LocalStorage.LastNewGameSettingsPath) ?? new NewGameSettings();

            var layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            layout.SetBackgroundColor(Color.Black);
            AddContentView(layout, new ViewGroup.LayoutParams(Tools.GetPixelSizeHorizontal(1000), ViewGroup.LayoutParams.WrapContent));

            // Runs TrainerSeatIndex + 1 = 4 times, once for each row.
            for (int seat = 0; seat <= TrainerSeatIndex; seat++)
            {
                var row = new LinearLayout(Context);
                // The row is added to the list before BuildLevelRow runs, because BuildLevelRow
                // looks the row up by seat.
                _levelRows.Add(row);
                layout.AddView(row);
                BuildLevelRow(seat);
            }

            _shortGame = new CheckBox(Context) { Text = Context.Resources.GetString(Resource.String.new_game_dialog_short_game), Checked = _newGameSettings.ShortGame };
            layout.AddView(_shortGame);

            var btnStart = new MyButton(Context) { Text = Context.Resources.GetString(Resource.String.new_game_dialog_start) };
            btnStart.Click += StartClick;
            layout.AddView(btnStart);
        }

        private void BuildLevelRow(int seat)
        {
            var padding = Tools.GetPixelSize(10);
            // The row is rebuilt from scratch, so only the current choice is marked.
            _levelRows[seat].RemoveAllViews();
            if (seat == TrainerSeatIndex)
            {
                var btnNoTrainer = new MyButton(Context) { Text = Context.Resources.GetString(Resource.String.new_game_dialog_no_trainer) };
                btnNoTrainer.Click += (s, e) =>
                {
                    _newGameSettings.TrainerLevel = null;
                    BuildLevelRow(TrainerSeatIndex);
                };
                // With no trainer the list is empty, so no trainer icon is marked.
                var selected = _newGameSettings.TrainerLevel == null ? new List<ComputerPlayerType>() : new List<ComputerPlayerType> { _newGameSettings.TrainerLevel.Value };
                _levelRows[seat].AddView(BuildComputerLevelSelectionRow(Context, padding, Context.Resources.GetString(Resource.String.new_game_dialog_trainer), seat, selected, LevelClick, btnNoTrainer));
            }
            else
            {
                // Seats are shown counting from 1, so seat 0 is formatted as computer 1.
                var title = string.Format(Context.Resources.GetString(Resource.String.new_game_dialog_computer), seat + 1);
                _levelRows[seat].AddView(BuildComputerLevelSelectionRow(Context, padding, title, seat, new List<ComputerPlayerType> { _gameSettings.PlayerTypes[seat] }, LevelClick, null));
            }
        }

        private void LevelClick(object sender, EventArgs e)
        {
            // Only ComputerLevelImageView instances get this handler, so the cast holds.
            var view = (ComputerLevelImageView)sender;
            if (view.SeatIndex == TrainerSeatIndex)
            {
                _newGameSettings.TrainerLevel = view.ComputerPlayerType;
            }
            else
            {
                _gameSettings.PlayerTypes[view.SeatIndex] = view.ComputerPlayerType;
            }
            // Redraws the tapped seat's row so the highlight moves to the new level.
            BuildLevelRow(view.SeatIndex);
        }

        private void StartClick(object sender, EventArgs e)
        {
            // The check box is read only here; toggling it changes nothing until Start is pressed.
            _newGameSettings.ShortGame = _shortGame.Checked;
            // Saved before the game is built, so the next time the dialog opens it shows these
            // choices.
            LocalStorage.Store(LocalStorage.LastGameSettingsPath, _gameSettings);
            LocalStorage.Store(LocalStorage.LastNewGameSettingsPath, _newGameSettings);

            // The human player comes first, followed by computer seats 0 to 2 in order.
            var players = new List<Player> { new HumanPlayer(Context.Resources.GetString(Resource.String.player_you)) { TrainerLevel = _newGameSettings.TrainerLevel } };
            players.AddRange(_gameSettings.PlayerTypes.Select(x => new ComputerPlayer(x)));
            var game = Game.CreateGame(players);
            game.GameLength = _newGameSettings.ShortGame ? GameLength.Short : GameLength.Normal;
            Dismiss();
            GameCreated?.Invoke(game);
        }

        /// <summary>
        /// A row with an optional title and one image per computer level, the selected levels
        /// marked; a click raises clickHandler with the image as sender. The extra view, when
        /// given, ends the row.
        /// </summary>
        public static LinearLayout BuildComputerLevelSelectionRow(Context context, int padding, string title, int seatIndex, List<ComputerPlayerType> selectedTypes, EventHandler clickHandler, View extraView)
        {
            var row = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            row.SetPadding(padding, padding, padding, padding);
            // A null or empty title leaves the row with icons only.
            if (!string.IsNullOrEmpty(title))
            {
                var tvTitle = new MyTextView(context) { Text = title };
                tvTitle.SetTextColor(Color.White);
                tvTitle.SetTextSize(Android.Util.ComplexUnitType.Px, Tools.GetPixelSize(40));
                tvTitle.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(400), ViewGroup.LayoutParams.WrapContent) { Gravity = GravityFlags.CenterVertical };
                row.AddView(tvTitle);
            }
            // One icon per enum value, in the order Enum.GetValues returns them, which is sorted
            // by underlying value.
            foreach (ComputerPlayerType type in Enum.GetValues(typeof(ComputerPlayerType)))
            {
                var image = new ComputerLevelImageView(context, type, seatIndex)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSize(120), Tools.GetPixelSize(90)) { MarginEnd = padding },
                    Selected = selectedTypes.Contains(type),
                };
                image.SetPadding(padding, padding, padding, padding);
                // Several entries in selectedTypes mark several icons, and an empty list marks
                // none.
                if (image.Selected)
                {
                    image.SetBackgroundColor(Color.ParseColor("#2BB1FF"));
                }
                // All icons share one handler, which tells them apart by the sender's
                // ComputerPlayerType and SeatIndex.
                image.Click += clickHandler;
                row.AddView(image);
            }
            if (extraView != null)
            {
                // The extra view, such as the no-trainer button, comes after all the icons.
                row.AddView(extraView);
            }
            return row;
        }

        /// <summary>
        /// One computer level's icon, as PlayerView shows the players of that level.
        /// </summary>
        public class ComputerLevelImageView : ImageView
        {
            public ComputerPlayerType ComputerPlayerType { get; }

            public int SeatIndex { get; }

            public ComputerLevelImageView(Context context, ComputerPlayerType computerPlayerType, int seatIndex) : base(context)
            {
                ComputerPlayerType = computerPlayerType;
                SeatIndex = seatIndex;
                // Simple and Advanced have their own icons; every other level falls back to
                // ic_window.
                switch (computerPlayerType)
                {
                    case ComputerPlayerType.Simple:
                        SetImageResource(Resource.Drawable.ic_dumb);
                        break;
                    case ComputerPlayerType.Advanced:
                        SetImageResource(Resource.Drawable.ic_bot);
                        break;
                    default:
                        SetImageResource(Resource.Drawable.ic_window);
                        break;
                }
            }
        }
    }
}
