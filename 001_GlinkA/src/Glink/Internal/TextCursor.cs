/*
 * Holds the state of a scan through a string: the text, its cached length, the current Position
 * starting at 0, and the whitespace-skipping, offset and quoted settings.
 */
namespace Glink.Internal
{
	class TextCursor
	{
		public string Text;
		public int Length;
		public int Position;
		public bool SkipWhitespace;
		public int Offset;
		public bool Quoted;
		
		public TextCursor(string text, bool skipWhitespace)
		{
			Text = text;
			Length = text.Length;
			Position = 0;
			SkipWhitespace = skipWhitespace;
			Offset = 0;
			Quoted = false;
		}
		
		public TextCursor(string text, bool skipWhitespace, int offset, bool quoted)
		{
			Text = text;
			Length = text.Length;
			Position = 0;
			SkipWhitespace = skipWhitespace;
			Offset = offset;
			Quoted = quoted;
		}
	}
}
