/*
 * Translates Xamarin.Forms text alignment values into Android text alignment and gravity flags,
 * with one extension method per target. Each method maps Start, Center and End, and throws
 * InvalidOperationException carrying the value's name for anything else.
 */
using System;
using Android.Views;
using Xamarin.Forms;
using TextAlignment = Android.Views.TextAlignment;

namespace EvleVik.Droid.Extensions
{
	public static class AlignmentExtensions
	{
		public static TextAlignment ToDroidTextAlignment(this Xamarin.Forms.TextAlignment alignment) =>
			 alignment switch
			 {
				 Xamarin.Forms.TextAlignment.Center => TextAlignment.Center,
				 Xamarin.Forms.TextAlignment.End => TextAlignment.ViewEnd,
				 Xamarin.Forms.TextAlignment.Start => TextAlignment.ViewStart,
				_ => throw new InvalidOperationException(alignment.ToString())
			};

		public static GravityFlags ToDroidHorizontalGravity(this Xamarin.Forms.TextAlignment alignment) =>
			alignment switch
			{
				Xamarin.Forms.TextAlignment.Center => GravityFlags.CenterHorizontal,
				Xamarin.Forms.TextAlignment.End => GravityFlags.Right,
				Xamarin.Forms.TextAlignment.Start => GravityFlags.Left,
				_ => throw new InvalidOperationException(alignment.ToString())
			};

		public static GravityFlags ToDroidVerticalGravity(this Xamarin.Forms.TextAlignment alignment) =>
			alignment switch
			{
				Xamarin.Forms.TextAlignment.Center => GravityFlags.CenterVertical,
				Xamarin.Forms.TextAlignment.End => GravityFlags.Bottom,
				Xamarin.Forms.TextAlignment.Start => GravityFlags.Top,
				_ => throw new InvalidOperationException(alignment.ToString())
			};

	}
}
