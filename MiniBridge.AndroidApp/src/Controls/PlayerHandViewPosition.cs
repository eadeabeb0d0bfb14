/*
 * Defines an enum of four positions: Bottom, Left, Top and Right.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using MiniBridge.Core.Model;

namespace MiniBridge.AndroidApp.Controls
{
	public enum PlayerHandViewPosition { Bottom, Left, Top, Right }
}
