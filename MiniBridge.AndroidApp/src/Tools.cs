/*
 * Scales layout sizes from a 1080×1920 reference design to the real screen, converts dp and sp to
 * pixels, and builds simple dialogs. The screen size is read once, on the first use of the class,
 * from the default display. GetPixelSize scales by width on screens taller than a 1.7
 * height-to-width ratio and by height otherwise, and most views size their text, margins and boxes
 * through it.
 */
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using Android.Content;
using MiniBridge.AndroidApp.Controls;

namespace MiniBridge.AndroidApp
{
	public static class Tools
	{
		private const int ReferenceScreenWidthInPixels = 1080;
		private const int ReferenceScreenHeightInPixels = 1920;

		public static int ScreenWidth { get; }
		public static int ScreenHeight { get; }

		/// <summary>
		/// Height divided by width; it is settable, and GetPixelSize reads it on every call.
		/// </summary>
		public static decimal ScreenRatio { get; set; }

		static Tools()
		{
			IWindowManager windowManager = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
			Point size = new Point();
			windowManager.DefaultDisplay.GetSize(size);
			ScreenWidth = size.X;
			ScreenHeight = size.Y;
			ScreenRatio = Convert.ToDecimal(ScreenHeight) / Convert.ToDecimal(ScreenWidth);
		}

		public static int GetPixelSize(int size)
		{
			// Example: 720×1280 has ratio 1.78, so 44 scales by width to 44×720/1080 = 29.33,
			// giving 29. 1600×2560 has ratio 1.6, so 44 scales by height to 44×2560/1920 = 58.67,
			// giving 59.
			if (ScreenRatio > 1.7M)
				return GetPixelSizeHorizontal(size);
			else
				return GetPixelSizeVertical(size);
		}

		public static int GetPixelSizeHorizontal(int size)
		{
			// Dividing by 1.0 first forces floating-point math; integer division by 1080 would
			// truncate the factor to 0 or 1.
			return Convert.ToInt32(Math.Round(size * (ScreenWidth / 1.0 / ReferenceScreenWidthInPixels), MidpointRounding.AwayFromZero));
		}

		public static int GetPixelSizeVertical(int size)
		{
			return Convert.ToInt32(Math.Round(size * (ScreenHeight / 1.0 / ReferenceScreenHeightInPixels), MidpointRounding.AwayFromZero));
		}

		public static int DpToPx(int dp)
		{
			DisplayMetrics displayMetrics = Application.Context.Resources.DisplayMetrics;
			int px = Convert.ToInt32(Math.Round(dp * displayMetrics.Density + 0.5));
			return px;
		}
		public static int SpToPx(int sp)
		{
			float scaledDensity = Application.Context.Resources.DisplayMetrics.ScaledDensity;
			float px = sp * scaledDensity;
			// ScaledDensity also includes the user's font-size setting, so sp sizes follow it.
			return Convert.ToInt32(Math.Round(px + 0.5));
		}

		public static double DpToPx(double dp)
		{
			DisplayMetrics displayMetrics = Application.Context.Resources.DisplayMetrics;
			// Unlike the int overload, this one returns the value without rounding.
			double px = (dp * displayMetrics.Density + 0.5);
			return px;
		}

		public static AlertDialog GetPleaseWait(Context c, string extraText = null, bool noDim = true, bool cancelable = false)
		{
			string text = c.Resources.GetString(Resource.String.PleaseWait);
			if (extraText != null)
				text = text + "\r\n\r\n" + extraText;

			LinearLayout ll = new LinearLayout(c);
			MyTextView tv = new MyTextView(c) { Gravity = GravityFlags.Center, Text = text };
			tv.SetTextSize(Android.Util.ComplexUnitType.Px, GetPixelSize(50));
			tv.SetTextColor(Color.White);
			LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			lp.SetMargins(GetPixelSize(30), GetPixelSize(30), GetPixelSize(30), GetPixelSize(30));
			tv.LayoutParameters = lp;
			ll.AddView(tv);

			AlertDialog.Builder builder = new AlertDialog.Builder(c)
				.SetCancelable(cancelable)
				.SetView(ll);
				
			// Show both builds and displays the dialog; the caller must dismiss it, since with
			// cancelable false the back key will not.
			AlertDialog dlg = builder.Show();
			if (noDim)
				dlg.Window.ClearFlags(WindowManagerFlags.DimBehind);
			return dlg;
		}

		public static AlertDialog ShowAlert(Context context, string text)
		{
			var ad = new AlertDialog.Builder(context);
			ad.SetTitle(context.Resources.GetString(Resource.String.AlertText));
			ad.SetMessage(text);
			return ad.Show();
		}

		public static AlertDialog ShowServerError(Context c)
		{
			return ShowAlert(c, c.Resources.GetString(Resource.String.ServerErrorText));
		}
	}
}
