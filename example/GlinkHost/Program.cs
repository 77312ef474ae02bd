/*
 * Runs the app in AndroidHost from the command line: parses option pairs, creates the data folder
 * with a cache subfolder that becomes the temp folder, starts the host and launches the named
 * activity, printing what the launch returns. It then reads one command per line from standard
 * input, splits it into command, id and argument, calls the matching host action and writes its
 * output. Both "quit" and the end of input call Quit before returning 0.
 */
using System;
using System.IO;
using Android.App;

namespace GlinkHost
{
	// The Android host's part: makes the data folder, starts the app and its launcher activity,
	// then takes the user's actions one a line from standard input and prints what they bring.
	public static class Program
	{
		public static int Main(string[] args)
		{
			string data = Path.Combine(Environment.CurrentDirectory, "glink-data");
			string package = null, androidId = null, activity = "GlinkI.GlinkIViewController";
			// Options come in pairs; a last option with no value is skipped because i + 1 must
			// stay below the length, and any unknown option ends the run with code 2.
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--data": data = args[i + 1]; break;
					case "--package": package = args[i + 1]; break;
					case "--android-id": androidId = args[i + 1]; break;
					case "--activity": activity = args[i + 1]; break;
					default:
						Console.Error.WriteLine("usage: GlinkHost [--data DIR] [--package NAME] [--android-id ID] [--activity NAME]");
						return 2;
				}
			}
			Directory.CreateDirectory(data);
			// As Xamarin on Android: the temp folder (Path.GetTempPath) is the app's cache folder, inside its data folder.
			Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(data, "cache")).FullName);
			AndroidHost host = AndroidHost.Start(typeof(GlinkI.SharedObjects).Assembly, data, package, androidId);
			Type launcher = host.FindActivity(activity);
			if (launcher == null)
			{
				Console.Error.WriteLine("no activity " + activity);
				return 1;
			}
			Console.Write(host.Launch(launcher));
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				int sp = line.IndexOf(' ');
				string cmd = sp < 0 ? line : line.Substring(0, sp);
				string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
				// Example: "longtap list 3" gives cmd "longtap", rest "list 3", id "list" and arg
				// "3"; "tap ok" gives rest "ok", id "ok" and arg "".
				string id = rest.Split(' ')[0];
				string arg = rest.Length > id.Length ? rest.Substring(id.Length + 1) : "";
				string output;
				switch (cmd)
				{
					// A blank line, after trimming, is skipped without writing any output.
					case "": continue;
					case "quit": host.Quit(); return 0;
					case "screen": output = host.Screen(); break;
					case "tap": output = host.Tap(rest); break;
					// Three forms are tried in order: one integer means an item index, two
					// integers a column and row, otherwise the whole rest names the view; "longtap
					// grid 4 7" calls LongTapAt("grid", 4, 7).
					case "longtap": output = int.TryParse(arg, out int li) ? host.LongItem(id, li) : Two(arg, out int c, out int r) ? host.LongTapAt(id, c, r) : host.LongTap(rest); break;
					case "drag": output = Two(arg, out int from, out int to) ? host.Drag(id, from, to) : "error: drag ID FROM TO\n"; break;
					case "set": output = host.SetText(id, arg); break;
					case "check": output = host.Check(id, arg == "on"); break;
					case "item": output = int.TryParse(arg, out int n) ? host.Item(id, n) : "error: item ID N\n"; break;
					case "menu": output = host.Menu(rest); break;
					case "dialog": output = host.PressDialog(rest); break;
					case "key": output = host.Key(rest); break;
					case "type": output = host.TypeText(rest); break;
					case "back": output = host.Back(); break;
					case "view": output = host.View(rest); break;
					case "wait": output = int.TryParse(rest, out int ms) ? host.Wait(ms) : "error: wait MS\n"; break;
					default: output = "error: unknown command " + cmd + "\n"; break;
				}
				Console.Write(output);
			}
			host.Quit();
			return 0;
		}

		static bool Two(string arg, out int a, out int b)
		{
			// The added space makes "4 7" split into three parts with the last one empty, so only
			// exactly two words pass; "3 4 5" gives four parts and "" gives two, both false.
			string[] p = (arg + " ").Split(' ');
			// The non-short-circuit & runs both TryParse calls, so a and b are always assigned as
			// out parameters require, even when the count is wrong.
			return p.Length == 3 & int.TryParse(p[0], out a) & int.TryParse(p[1], out b);
		}
	}
}
