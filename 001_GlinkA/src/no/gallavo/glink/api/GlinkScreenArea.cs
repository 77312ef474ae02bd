/*
 * Holds a screen region's start and end points, a rectangle flag and its text, all set once by the
 * constructor and only read afterwards.
 */
using no.gallavo.glink.ext;

namespace no.gallavo.glink.api
{
	public class GlinkScreenArea
	{
		private Point start;
		private Point end;
		private string text;
		private bool rectangle;

		public GlinkScreenArea(Point start, Point end, bool rectangle, string _string)
		{
			this.start = start;
			this.end = end;
			this.rectangle = rectangle;
			this.text = _string;
		}

		public Point getStart()
		{
			return start;
		}

		public Point getEnd()
		{
			return end;
		}

		public bool isRectangle()
		{
			return rectangle;
		}

		public string getString()
		{
			return text;
		}
	}
}
