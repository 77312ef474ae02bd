// Stands in for Android.Graphics: colours, paints with fixed-pitch text metrics, and a Canvas that records the text and filled rectangles drawn (no pixels).
using System;
using System.Collections.Generic;
using System.Text;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		public Color(int r, int g, int b, int a)
		{
			argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255);
		}

		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;

		public int ToArgb()
		{
			return argb;
		}

		public static implicit operator int(Color c) => c.argb;

		public static bool operator ==(Color a, Color b) => a.argb == b.argb;

		public static bool operator !=(Color a, Color b) => a.argb != b.argb;

		public override bool Equals(object obj) => obj is Color c && c.argb == argb;

		public override int GetHashCode() => argb;

		public override string ToString() => "#" + ((uint)argb).ToString("X8");

		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Green => new Color(unchecked((int)0xFF00FF00));
		public static Color Blue => new Color(unchecked((int)0xFF0000FF));
		public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
		public static Color Cyan => new Color(unchecked((int)0xFF00FFFF));
		public static Color Magenta => new Color(unchecked((int)0xFFFF00FF));
		public static Color Gray => new Color(unchecked((int)0xFF888888));
		public static Color DarkGray => new Color(unchecked((int)0xFF444444));
		public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
		public static Color Transparent => new Color(0);

		// #RRGGBB or #AARRGGBB, or a colour name.
		public static Color ParseColor(string colorString)
		{
			if (colorString.StartsWith("#"))
			{
				uint v = Convert.ToUInt32(colorString.Substring(1), 16);
				if (colorString.Length == 7)
				{
					v |= 0xFF000000;
				}
				else if (colorString.Length != 9)
				{
					throw new ArgumentException("Unknown color");
				}
				return new Color(unchecked((int)v));
			}
			// Only these names are known here; Android also parses names such as aqua, lime, navy,
			// silver and teal, and throws IllegalArgumentException where this stub throws
			// ArgumentException or, for bad hex digits, FormatException.
			switch (colorString.ToLowerInvariant())
			{
				case "black": return Black;
				case "white": return White;
				case "red": return Red;
				case "green": return Green;
				case "blue": return Blue;
				case "yellow": return Yellow;
				case "cyan": return Cyan;
				case "magenta": return Magenta;
				case "gray": case "grey": return Gray;
				case "darkgray": return DarkGray;
				case "lightgray": return LightGray;
				case "transparent": return Transparent;
			}
			throw new ArgumentException("Unknown color");
		}
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		FilterBitmap = 2,
		Dither = 4,
		UnderlineText = 8,
		StrikeThruText = 16,
		FakeBoldText = 32,
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style)
		{
			Family = family;
			Style = style;
		}

		public string Family { get; }

		public TypefaceStyle Style { get; }

		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

		public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal);

		public static Typeface Create(Typeface family, TypefaceStyle style)
		{
			return new Typeface(family?.Family ?? "sans-serif", style);
		}

		// A font file from the app's assets; this host ships no fonts, so a missing one is the default face.
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			try
			{
				mgr.Open(path).Dispose();
				return new Typeface(path, TypefaceStyle.Normal);
			}
			catch (Java.IO.FileNotFoundException)
			{
				return Default;
			}
		}
	}

	public class Paint : Java.Lang.Object
	{
		// Every face is drawn fixed pitch here: each character is this share of the text size wide.
		internal const float Pitch = 0.6f;

		public Paint()
		{
		}

		public Paint(PaintFlags flags)
		{
			Flags = flags;
		}

		public float TextSize { get; set; } = 12f;

		public Color Color { get; set; } = Color.Black;

		/// <summary>
		/// Alpha is kept apart from Color and nothing here reads it, while on Android setting the
		/// alpha changes the alpha of the paint's colour.
		/// </summary>
		public int Alpha { get; set; } = 255;

		public PaintFlags Flags { get; set; }

		public bool AntiAlias
		{
			get { return (Flags & PaintFlags.AntiAlias) != 0; }
			set { Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
		}

		public bool UnderlineText
		{
			get { return (Flags & PaintFlags.UnderlineText) != 0; }
			set { Flags = value ? Flags | PaintFlags.UnderlineText : Flags & ~PaintFlags.UnderlineText; }
		}

		public Typeface Typeface { get; private set; }

		public Typeface SetTypeface(Typeface typeface)
		{
			Typeface = typeface;
			return typeface;
		}

		public float MeasureText(string text)
		{
			return (text ?? "").Length * TextSize * Pitch;
		}

		public float MeasureText(char[] text, int index, int count)
		{
			// The characters and index are ignored, so only count sets the width.
			return count * TextSize * Pitch;
		}

		public float Ascent()
		{
			// Ascent and descent are fixed shares of the text size whatever the typeface, where
			// Android takes them from the font's metrics.
			return -0.75f * TextSize;
		}

		public float Descent()
		{
			return 0.25f * TextSize;
		}
	}

	public class Point : Java.Lang.Object
	{
		public Point()
		{
		}

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; set; }

		public int Y { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect()
		{
		}

		public Rect(int left, int top, int right, int bottom)
		{
			Set(left, top, right, bottom);
		}

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Width()
		{
			return Right - Left;
		}

		public int Height()
		{
			return Bottom - Top;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }

		public float Width()
		{
			return Right - Left;
		}

		public float Height()
		{
			return Bottom - Top;
		}
	}

	// What a Canvas keeps: each character drawn at its place (by baseline and column), and the filled rectangles.
	internal sealed class TextSurface
	{
		internal struct Cell
		{
			public float X;
			public float Width;
			public char Ch;
			public Color Fore, Back;
		}

		internal readonly SortedDictionary<int, SortedDictionary<int, Cell>> rows = new SortedDictionary<int, SortedDictionary<int, Cell>>();
		internal int rectCount;
		// the last filled rectangle and its colour: the background of the text drawn into it next
		float fillL, fillT, fillR, fillB;
		Color fill;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		internal void Text(float x, float y, float cw, string s, Color fore, Color? back = null)
		{
			if (cw <= 0)
			{
				cw = 1;
			}
			int key = (int)Math.Round(y);
			SortedDictionary<int, Cell> row;
			if (!rows.TryGetValue(key, out row))
			{
				rows[key] = row = new SortedDictionary<int, Cell>();
			}
			for (int i = 0; i < s.Length; i++)
			{
				float cx = x + i * cw;
				bool filled = Covers(fillL, fillT, fillR, fillB, cx, cw, key);
				row[(int)Math.Round(cx / cw)] = new Cell { X = cx, Width = cw, Ch = s[i], Fore = fore, Back = back ?? (filled ? fill : default(Color)) };
			}
		}

		// A filled rectangle covers the characters whose baseline and the middle of whose cell lie inside it.
		static bool Covers(float l, float t, float r, float b, float x, float width, int baseline)
		{
			return baseline > t && baseline <= b + 0.5f && x + width / 2 >= l && x + width / 2 < r;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		internal void Fill(float l, float t, float r, float b, Color color)
		{
			rectCount++;
			fillL = l;
			fillT = t;
			fillR = r;
			fillB = b;
			fill = color;
			List<int> emptyRows = new List<int>();
			foreach (KeyValuePair<int, SortedDictionary<int, Cell>> row in rows)
			{
				if (row.Key <= t || row.Key > b + 0.5f)
				{
					continue;
				}
				List<int> gone = new List<int>();
				foreach (KeyValuePair<int, Cell> c in row.Value)
				{
					if (Covers(l, t, r, b, c.Value.X, c.Value.Width, row.Key))
					{
						gone.Add(c.Key);
					}
				}
				foreach (int k in gone)
				{
					row.Value.Remove(k);
				}
				if (row.Value.Count == 0)
				{
					emptyRows.Add(row.Key);
				}
			}
			foreach (int k in emptyRows)
			{
				rows.Remove(k);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		internal void Clear()
		{
			rows.Clear();
		}

		// The app draws into its bitmap on its worker threads while the UI thread copies it to the view.
		internal void CopyFrom(TextSurface other, float tx, float ty, float sx, float sy)
		{
			lock (other)
			foreach (KeyValuePair<int, SortedDictionary<int, Cell>> row in other.rows)
			{
				foreach (Cell c in row.Value.Values)
				{
					Text(tx + sx * c.X, ty + sy * row.Key, sx * c.Width, c.Ch.ToString(), c.Fore, c.Back);
				}
			}
			rectCount += other.rectCount;
		}

		int MinColumn()
		{
			int min = int.MaxValue;
			foreach (SortedDictionary<int, Cell> row in rows.Values)
			{
				foreach (int col in row.Keys)
				{
					min = Math.Min(min, col);
					break;
				}
			}
			return min;
		}

		// The middle of the character cell at column col of line line (from 0) as Lines() places them.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		internal bool PointOf(int col, int line, out float x, out float y)
		{
			int min = MinColumn(), i = 0;
			foreach (KeyValuePair<int, SortedDictionary<int, Cell>> row in rows)
			{
				if (i++ == line && col >= 0)
				{
					foreach (Cell c in row.Value.Values)
					{
						x = (min + col + 0.5f) * c.Width;
						y = row.Key - c.Width / 2;
						return true;
					}
				}
			}
			x = y = 0;
			return false;
		}

		// How the text is drawn: each text size and colour on background, in the order they first stand.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		internal List<string> Looks()
		{
			List<string> looks = new List<string>();
			foreach (SortedDictionary<int, Cell> row in rows.Values)
			{
				foreach (Cell c in row.Values)
				{
					string look = "size " + Math.Round(c.Width / Paint.Pitch) + " " + c.Fore + " on " + c.Back;
					if (!looks.Contains(look))
					{
						looks.Add(look);
					}
				}
			}
			return looks;
		}

		// The text as lines, one for each baseline, characters placed by column.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		internal List<string> Lines()
		{
			List<string> lines = new List<string>();
			int min = MinColumn();
			foreach (SortedDictionary<int, Cell> row in rows.Values)
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<int, Cell> c in row)
				{
					while (sb.Length < c.Key - min)
					{
						sb.Append(' ');
					}
					sb.Append(c.Value.Ch < ' ' ? ' ' : c.Value.Ch);
				}
				lines.Add(sb.ToString().TrimEnd());
			}
			return lines;
		}
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		internal readonly TextSurface surface = new TextSurface();

		Bitmap(int width, int height, Config config)
		{
			Width = width;
			Height = height;
			GetConfig = config;
		}

		public int Width { get; }

		public int Height { get; }

		public Config GetConfig { get; }

		public bool IsRecycled { get; private set; }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
			{
				throw new ArgumentException("width and height must be > 0");
			}
			return new Bitmap(width, height, config);
		}

		public void Recycle()
		{
			// Recycling here only marks the bitmap and clears its text, and drawing into it again
			// does not throw as it does on Android.
			IsRecycled = true;
			surface.Clear();
		}

		public sealed class Config : Java.Lang.Object
		{
			readonly string name;

			Config(string name)
			{
				this.name = name;
			}

			public static Config Argb8888 { get; } = new Config("ARGB_8888");

			public static Config Rgb565 { get; } = new Config("RGB_565");

			public override string ToString() => name;
		}
	}

	public class Canvas : Java.Lang.Object
	{
		internal readonly TextSurface surface;
		float tx, ty, sx = 1, sy = 1;

		public Canvas()
		{
			surface = new TextSurface();
		}

		public Canvas(Bitmap bitmap)
		{
			surface = bitmap.surface;
		}

		public void Translate(float dx, float dy)
		{
			tx += sx * dx;
			ty += sy * dy;
		}

		public void Scale(float x, float y)
		{
			sx *= x;
			sy *= y;
		}

		public void DrawColor(Color color)
		{
			// The colour is ignored and the recorded text is cleared, where Android fills the
			// whole clip with the colour.
			surface.Clear();
		}

		public void DrawText(char[] text, int index, int count, float x, float y, Paint paint)
		{
			DrawText(new string(text, index, count), x, y, paint);
		}

		public void DrawText(string text, float x, float y, Paint paint)
		{
			// Only the paint's colour and text size are used; its typeface, alpha and flags such
			// as underline have no effect here.
			surface.Text(tx + sx * x, ty + sy * y, sx * paint.TextSize * Paint.Pitch, text, paint.Color);
		}

		public void DrawRect(RectF rect, Paint paint)
		{
			DrawRect(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);
		}

		public void DrawRect(float left, float top, float right, float bottom, Paint paint)
		{
			// No pixels are drawn: the rectangle erases the text it covers, and its colour becomes
			// the background of text drawn into it afterwards.
			surface.Fill(tx + sx * left, ty + sy * top, tx + sx * right, ty + sy * bottom, paint.Color);
		}

		/// <summary>
		/// Lines are not recorded at all, unlike Android, which draws them.
		/// </summary>
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
		{
		}

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
			// The paint argument is ignored, and the bitmap's text is copied in, scaled and moved
			// by this canvas's transform.
			surface.CopyFrom(bitmap.surface, tx + sx * left, ty + sy * top, sx, sy);
		}

		// The text drawn on this canvas, as lines (for the host's screen print).
		public List<string> TextLines()
		{
			return surface.Lines();
		}

		// How that text is drawn (text size, colour on background).
		public List<string> TextLooks()
		{
			return surface.Looks();
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
	}

	public class GradientDrawable : Drawable
	{
		public int Color { get; private set; }
		public float CornerRadius { get; private set; }
		public int StrokeWidth { get; private set; }
		public Android.Graphics.Color StrokeColor { get; private set; }

		public void SetColor(int argb)
		{
			Color = argb;
		}

		public void SetCornerRadius(float radius)
		{
			CornerRadius = radius;
		}

		public void SetStroke(int width, Android.Graphics.Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}
	}
}
