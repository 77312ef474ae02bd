using System;
using System.Threading;
using Android.App;
using Android.Widget;
using no.gallavo.glink.com;
using no.gallavo.glink.config;

namespace no.gallavo.glink.ui
{
	/// <summary>
	/// Message, input and G-Gate dialogs the core opens over the terminal screen.
	/// </summary>
	public class UI
	{
		/// <summary>The G-Gate connect parameters, in the order of the G-Gate option panel.</summary>
		private static readonly string[] ggateKeys = { "Da", "Dx", "Dn", "Mn", "Du", "Pw", "Dp", "Db", "Hm", "Tm", "Ur", "Lm", "Cm" };

		private static Activity screen()
		{
			GlinkI.SharedObjects so = Application.Context as GlinkI.SharedObjects;
			return so == null ? null : so.ViewController;
		}

		/// <summary>
		/// Shows the message lines in a dialog with an OK button; does not wait.
		/// </summary>
		public static void showMessageDialog(object parent, string[] msg, string title, int type)
		{
			Activity a = screen();
			if (a == null)
			{
				Console.Error.WriteLine(title + ": " + string.Join(" ", msg));
				return;
			}
			a.RunOnUiThread(() => new AlertDialog.Builder(a).SetTitle(title).SetMessage(string.Join("\n", msg))
				.SetPositiveButton(Texts.getText(5030), (s, e) => { }).Show());
		}

		/// <summary>
		/// Asks the user for a text (called from a communication thread, waits for the answer).
		/// The position and the three flags are not used on Android (every caller passes -1 and false).
		/// </summary>
		/// <returns>the text entered, at most maxLength chars; null if cancelled or no screen is open</returns>
		public static string genericInput(GlinkMain glmain, int x, int y, string title, string prompt, string value, int maxLength, bool flag1, bool flag2, bool flag3)
		{
			Activity a = screen();
			if (a == null)
			{
				return null;
			}
			string result = null;
			ManualResetEvent done = new ManualResetEvent(false);
			a.RunOnUiThread(() =>
			{
				EditText input = new EditText(a);
				input.Text = value;
				new AlertDialog.Builder(a).SetTitle(title).SetMessage(prompt).SetView(input).SetCancelable(false)
					.SetPositiveButton(Texts.getText(5030), (s, e) => { result = input.Text; done.Set(); })
					.SetNegativeButton(Texts.getText(5062), (s, e) => done.Set()).Show();
			});
			done.WaitOne();
			if (result != null && result.Length > maxLength)
			{
				result = result.Substring(0, maxLength);
			}
			return result;
		}

		/// <summary>
		/// Builds the G-Gate connect parameters ("-DA value -DU value ... extra") from the host profile.
		/// </summary>
		/// <param name="ask">true: ask the user for the values marked interactive</param>
		/// <returns>the parameters; null if there are none</returns>
		public static string getGgateParams(GlinkMain glmain, bool ask)
		{
			Host h = glmain.config.com;
			string[] values = { h.ggateDa, h.ggateDx, h.ggateDn, h.ggateMn, h.ggateDu, h.ggatePw, h.ggateDp, h.ggateDb, h.ggateHm, h.ggateTm, h.ggateUr, h.ggateLm, h.ggateCm };
			bool[] interactive = { h.ggateDaInteractive, h.ggateDxInteractive, h.ggateDnInteractive, h.ggateMnInteractive, h.ggateDuInteractive, h.ggatePwInteractive,
				h.ggateDpInteractive, h.ggateDbInteractive, h.ggateHmInteractive, h.ggateTmInteractive, h.ggateUrInteractive, h.ggateLmInteractive, h.ggateCmInteractive };
			string p = string.Empty;
			for (int i = 0; i < ggateKeys.Length; i++)
			{
				string v = values[i];
				if (ask && interactive[i])
				{
					v = genericInput(glmain, -1, -1, Texts.getText(4005), Texts.getText("com.ggate" + ggateKeys[i]), v ?? string.Empty, 255, false, false, false) ?? v;
				}
				if (v != null && v.Length > 0)
				{
					p += " -" + ggateKeys[i].ToUpper() + " " + v;
				}
			}
			if (h.ggateExtra != null && h.ggateExtra.Length > 0)
			{
				p += " " + h.ggateExtra;
			}
			return p.Length == 0 ? null : p.Trim();
		}

		/// <summary>
		/// The menu of a running G-Gate connection: switches the G-Gate session and data traces.
		/// </summary>
		public static void ggateConnectMenu(GlinkMain glmain, ComGgate com)
		{
			Activity a = screen();
			if (a == null)
			{
				return;
			}
			string[] items = { "Session trace " + (com.getSTrace() ? "off" : "on"), "Data trace " + (com.getDTrace() ? "off" : "on") };
			a.RunOnUiThread(() => new AlertDialog.Builder(a).SetTitle(Texts.getText(4005)).SetItems(items, (s, e) =>
			{
				if (e.Which == 0)
				{
					com.toggleSTrace();
				}
				else
				{
					com.toggleDTrace();
				}
			}).SetNegativeButton(Texts.getText(5062), (s, e) => { }).Show());
		}
	}
}
