namespace no.gallavo.glink.ext
{
	/// <summary>
	/// A screen position (column X, row Y), compared by value.
	/// </summary>
	public struct Point
	{
		public static readonly Point Empty = new Point();

		public int X;
		public int Y;

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		public bool IsEmpty
		{
			get
			{
				return X == 0 && Y == 0;
			}
		}

		public override string ToString()
		{
			return "{X=" + X + ",Y=" + Y + "}";
		}
	}
}
