namespace no.gallavo.glink.ext
{
	/// <summary>
	/// An opaque or translucent colour held as one 32-bit ARGB value, compared by value.
	/// </summary>
	public struct Color
	{
		public static readonly Color Black = FromArgb(0, 0, 0);
		public static readonly Color DarkGray = FromArgb(64, 64, 64);
		public static readonly Color Gray = FromArgb(128, 128, 128);
		public static readonly Color LightGray = FromArgb(192, 192, 192);
		public static readonly Color White = FromArgb(255, 255, 255);

		private int argb;

		/// <summary>
		/// Colour from a 32-bit ARGB value (alpha in the top byte).
		/// </summary>
		public static Color FromArgb(int argb)
		{
			Color c;
			c.argb = argb;
			return c;
		}

		/// <summary>
		/// Opaque colour from red, green and blue (0-255).
		/// </summary>
		public static Color FromArgb(int red, int green, int blue)
		{
			return FromArgb(unchecked((int) 0xFF000000) | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF));
		}

		public int ToArgb()
		{
			return argb;
		}

		public bool Equals(Color other)
		{
			return argb == other.argb;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && Equals((Color) obj);
		}

		public override int GetHashCode()
		{
			return argb;
		}
	}
}
