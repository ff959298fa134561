/*
 * Measures the rendered width of a string in a font, using one shared 1×1 bitmap's Graphics with
 * typographic string formatting, and adds fixed padding.
 */
using System;

using System.Drawing;

namespace RenneBex {
	internal static class CommonHelpFunctions {
		public static int GetTextWidth(string aText, Font aFont) {
			// Convert.ToInt32 rounds the float width to the nearest integer before the padding is
			// added, e.g. a measured 54.6 gives 55 + 20 = 75.
			return System.Convert.ToInt32(graphics.MeasureString(aText, aFont, new PointF(0.0f, 0.0f), stringFormat).Width) + 20;
		}

		/// <summary>
		/// The bitmap is only a surface for the shared Graphics; these static fields are created
		/// once, before the class is first used.
		/// </summary>
		private static Bitmap bmp = new Bitmap(1, 1);
		private static Graphics graphics = Graphics.FromImage(bmp);
		private static StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
	}
}
