/*
 * Builds a keyboard option panel by setting its header, help path and option names when
 * constructed.
 */
namespace GlinkI.config
{
	class Keyboard : OptionPanel
	{
		public Keyboard() : base()
		{
			init();
		}

		private void init()
		{
			header = no.gallavo.glink.Texts.getText(4213);
			help = "div/keyboard";
			optionNames = new string[][] {
			new string[] {
			"",
			"",
			"keyboard.altinput"
			}
		};

		}
	}
}
