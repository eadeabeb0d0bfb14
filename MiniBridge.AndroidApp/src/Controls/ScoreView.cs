/*
 * Builds a vertical score table for a Game, with a bold header row and then one row per player
 * showing an icon, display name, total points and win count. The constructor only stores the game
 * and sets orientation and padding, and UpdateView fills the view. UpdateView clears and rebuilds
 * every child view on each call, so it must run after construction and again whenever scores
 * change. TextColor should be set before UpdateView, because each label reads it only when it is
 * created. Rows are sorted by points, then by wins, both descending.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using MiniBridge.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiniBridge.AndroidApp.Controls
{
	public class ScoreView : LinearLayout
	{
		/// <summary>
		/// Unscaled radius, converted through Tools.GetPixelSize for each of the eight corner
		/// values.
		/// </summary>
		const int RoundCornerSize = 20;

		private Game Game { get; }

		/// <summary>
		/// Copied into each label as it is made, so changing it later has no effect until
		/// UpdateView rebuilds the rows.
		/// </summary>
		public Color TextColor { get; set; }

		public ScoreView(Context context, Game g) : base(context)
		{
			Game = g;

			Orientation = Android.Widget.Orientation.Vertical;

			var size = Tools.DpToPx(2);
			SetPadding(size, size, size, size);
		}

		/// <summary>
		/// Gives every label the same color, a size of 50 scaled by Tools.GetPixelSize, and start
		/// alignment; callers then set the text, width and boldness.
		/// </summary>
		private TextView GetTextView()
		{
			var t = new MyTextView(Context);
			t.SetTextColor(TextColor);
			t.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSize(50));
			t.TextAlignment = TextAlignment.ViewStart;
			return t;
		}

		/// <summary>
		/// Human and remote players get fixed icons, and any other player is taken as a
		/// ComputerPlayer whose Type picks the icon.
		/// </summary>
		private View GeneratePlayerIconView(Player p)
		{
			var panel = new LinearLayout(Context)
			{
				LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(90), Tools.GetPixelSize(60))
				{
					Gravity = GravityFlags.Center
				}
			};
			((LinearLayout.LayoutParams)panel.LayoutParameters).MarginEnd = Tools.GetPixelSize(10);

			var img = new ImageView(Context);
			panel.AddView(img);
			img.SetPadding(Tools.GetPixelSize(4), Tools.GetPixelSize(4), Tools.GetPixelSize(4), Tools.GetPixelSize(4));

			if (p is HumanPlayer)
			{
				img.SetImageResource(Resource.Drawable.ic_person_white_24dp);
			}
			else if (p is RemotePlayer)
			{
				img.SetImageResource(Resource.Drawable.ic_phonelink_white_24dp);
			}
			else
			{
				var cp = p as ComputerPlayer;

				// Advanced shares the human icon and Super shares the Simple icon; an unlisted type
				// throws rather than showing no icon.
				switch (cp.Type)
				{
					case ComputerPlayerType.Simple:
						img.SetImageResource(Resource.Drawable.ic_offline_bolt_white_24dp);
						break;
					case ComputerPlayerType.Advanced:
						img.SetImageResource(Resource.Drawable.ic_person_white_24dp);
						break;
					case ComputerPlayerType.Super:
						img.SetImageResource(Resource.Drawable.ic_offline_bolt_white_24dp);
						break;
					default: throw new NotImplementedException();
				}
			}

			var gradient = new GradientDrawable(GradientDrawable.Orientation.TlBr, new int[] { Color.ParseColor("#2BB1FF"), Color.ParseColor("#9EFFFB") });
			// SetCornerRadii expects an x and a y radius for each of the four corners, so the same
			// value repeated eight times rounds all corners equally.
			gradient.SetCornerRadii(new float[] { Tools.GetPixelSize(RoundCornerSize), Tools.GetPixelSize(RoundCornerSize), Tools.GetPixelSize(RoundCornerSize), Tools.GetPixelSize(RoundCornerSize), Tools.GetPixelSize(RoundCornerSize), Tools.GetPixelSize(RoundCornerSize), Tools.GetPixelSize(RoundCornerSize), Tools.GetPixelSize(RoundCornerSize) });
			gradient.SetShape(ShapeType.Rectangle);
			panel.Background = gradient;

			return panel;
		}

		public void UpdateView()
		{
			// Without this, repeated calls would stack a second table under the first.
			RemoveAllViews();

			LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

			var scores = new List<Tuple<Player, int, int>>();

			// The current round counts only once all hands have no cards left. For example, with
			// three rounds where the third is current and a hand still holds cards, only the first
			// two are summed.
			var scoredRounds = Game.Rounds.Where(x => x != Game.CurrentRound || Game.CurrentRound.Hands.All(y => y.Cards.Count == 0));

			for (int i = 0; i < Game.Players.Count; i++)
			{
				var p = Game.Players[i];
				// Hand i in each round is taken to belong to Players[i], so every scored round
				// needs at least as many hands as there are players. For example, round scores 10,
				// 0 and -5 give 5 points.
				int totalPoints = scoredRounds.Sum(x => x.Hands[i].Score);
				// Only a positive hand score counts as a win, so the scores 10, 0 and -5 give one
				// win.
				int wins = scoredRounds.Count(x => x.Hands[i].Score > 0);
				scores.Add(new Tuple<Player, int, int>(p, totalPoints, wins));
			}

			var titleRow = new LinearLayout(Context) { Orientation = Android.Widget.Orientation.Horizontal };
			titleRow.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			{
				// The braces scope size so the row loop below can declare its own.
				int size = Tools.GetPixelSize(10);
				titleRow.SetPadding(size, size, size, size);
			}
			AddView(titleRow);

			TextView tx = GetTextView();
			tx.SetTypeface(null, TypefaceStyle.Bold);
			tx.Text = Resources.GetString(Resource.String.Player);
			tx.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(420), ViewGroup.LayoutParams.WrapContent);
			titleRow.AddView(tx);

			tx = GetTextView();
			tx.SetTypeface(null, TypefaceStyle.Bold);
			tx.Text = Resources.GetString(Resource.String.Points);
			// The Points and Wins header widths, 150 and 400, match the data columns below.
			tx.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(150), ViewGroup.LayoutParams.WrapContent);
			titleRow.AddView(tx);

			tx = GetTextView();
			tx.SetTypeface(null, TypefaceStyle.Bold);
			tx.Text = Resources.GetString(Resource.String.Wins);
			tx.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(400), ViewGroup.LayoutParams.WrapContent);
			tx.TextAlignment = TextAlignment.Center;
			titleRow.AddView(tx);


			// Ties on points fall back to wins, so (12 points, 2 wins) sorts above (12, 1), which
			// sorts above (8, 3). Sorting happens only after the totals are built, so the index
			// lookup above still uses the original player order.
			scores = scores.OrderByDescending(x => x.Item2).ThenByDescending(x => x.Item3).ToList();

			foreach (var t in scores)
			{
				LinearLayout row = new LinearLayout(Context) { Orientation = Android.Widget.Orientation.Horizontal };
				row.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				{
					int size = Tools.GetPixelSize(10);
					row.SetPadding(size, size, size, size);
				}
				AddView(row);

				View v = GeneratePlayerIconView(t.Item1);
				row.AddView(v);

				tx = GetTextView();
				tx.Text = t.Item1.DisplayName;
				tx.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(330), ViewGroup.LayoutParams.WrapContent);
				row.AddView(tx);

				tx = GetTextView();
				tx.Text = string.Format("{0}", t.Item2);
				tx.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(150), ViewGroup.LayoutParams.WrapContent);
				row.AddView(tx);

				tx = GetTextView();
				tx.Text = string.Format("{0}", t.Item3);
				tx.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSizeHorizontal(400), ViewGroup.LayoutParams.WrapContent);
				tx.TextAlignment = TextAlignment.Center;
				row.AddView(tx);
			}
		}
	}
}
