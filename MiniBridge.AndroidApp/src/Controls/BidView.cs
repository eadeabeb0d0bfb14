/*
 * Renders a vertical table of bids for a round: a header row, then one row per hand with the
 * player's name and bid. UpdateView rebuilds every child from scratch on each call, so it must be
 * called again whenever bids change. The constructor only sets orientation and padding. Once every
 * hand has bid, the header also shows the sum of bids against the round's starting card count.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Widget;
using Android.Views;
using MiniBridge.Core.Model;
using System;
using System.Linq;


namespace MiniBridge.AndroidApp.Controls
{
	public class BidView : LinearLayout
	{
		private Round Round { get; }

		public BidView(Context context, Round round) : base(context)
		{
			Round = round;

			Orientation = Orientation.Vertical;
			int padding = Tools.GetPixelSize(10);
			SetPadding(padding, padding, padding, padding);
		}

		/// <summary>
		/// Shared text style for every cell, with its size scaled to the screen through
		/// Tools.GetPixelSize.
		/// </summary>
		private TextView GetTextView()
		{
			TextView tv = new TextView(Context);
			tv.Paint.AntiAlias = true;
			tv.SetTextColor(Color.Black);
			tv.SetTextSize(ComplexUnitType.Px, Tools.GetPixelSize(44));
			tv.TextAlignment = TextAlignment.ViewStart;
			return tv;
		}

		public void UpdateView()
		{
			RemoveAllViews();

			LinearLayout llMain = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
			AddView(llMain);

			TextView tvHeader = GetTextView();
			tvHeader.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
			tvHeader.Text = Resources.GetString(Resource.String.BidHeader);
			tvHeader.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSize(250), ViewGroup.LayoutParams.WrapContent);
			llMain.AddView(tvHeader);

			// The difference cell is added only when every hand has bid, because Bid.Value on a
			// missing bid would throw.
			if (Round.Hands.All(x => x.Bid.HasValue))
			{
				tvHeader = GetTextView();
				tvHeader.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
				tvHeader.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSize(60), ViewGroup.LayoutParams.WrapContent);
				// Left-to-right direction keeps a leading sign on the left of the number.
				tvHeader.TextDirection = Android.Views.TextDirection.Ltr;
				llMain.AddView(tvHeader);

				// Example: bids 2, 1 and 3 against StartCardCount 5 give +1, while a sum of 4
				// gives -1. An equal sum shows 0 with no sign, since the plus is added only when
				// the difference is positive.
				var diff = Round.Hands.Sum(x => x.Bid.Value) - Round.StartCardCount;
				if (diff > 0)
					tvHeader.Text = $"+{diff}";
				else
					tvHeader.Text = $"{diff}";
			}

			for (int i = 0; i < Round.Hands.Count; i++)
			{
				// Rows follow the order produced by GetPlayerIndex, not the list order of
				// Round.Hands.
				Hand h = Round.Hands[Round.GetPlayerIndex(i)];

				llMain = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
				AddView(llMain);

				TextView tv = GetTextView();
				tv.Text = h.Player.DisplayName;
				tv.Ellipsize = TextUtils.TruncateAt.End;
				tv.SetSingleLine(true);
				tv.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSize(250), ViewGroup.LayoutParams.WrapContent);
				llMain.AddView(tv);

				tv = GetTextView();
				// A hand that has not bid yet gets an empty cell, so its row keeps the same column
				// widths.
				if (h.Bid.HasValue)
					tv.Text = h.Bid.ToString();
				tv.LayoutParameters = new LinearLayout.LayoutParams(Tools.GetPixelSize(60), ViewGroup.LayoutParams.WrapContent);
				llMain.AddView(tv);

			}

		}

	}
}
