// Stands in for the Android system around the app: the process, the UI thread's queue, the activity stack, dialogs, drawing, and the user's actions (AndroidHost is the host's driver).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.App
{
	public sealed class AndroidHost
	{
		static AndroidHost current;
		static readonly object startLock = new object();

		readonly object sync = new object();
		readonly List<Posted> queue = new List<Posted>();
		readonly List<View> drawRequests = new List<View>();
		readonly List<Activity> stack = new List<Activity>();
		readonly List<Dialog> dialogs = new List<Dialog>();
		View looseFocus; // focused in a view tree of no window yet (a dialog's before Show()): that window's focus when it shows
		readonly StringBuilder notes = new StringBuilder();
		readonly Dictionary<View, Canvas> drawn = new Dictionary<View, Canvas>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		Thread uiThread;
		ResourceMap resources;
		object audio;
		InputMethodManager ime;

		sealed class Posted
		{
			public long Due;
			public Action Action;
		}

		// The host for this process; made with the defaults (the app assembly found among those loaded) when none was started.
		public static AndroidHost Current
		{
			get
			{
				lock (startLock)
				{
					return current ?? (current = new AndroidHost(null, null, null, null));
				}
			}
		}

		// Starts the host on the calling thread, which becomes the UI thread. packageName/androidId null: from the manifest / a fixed id.
		public static AndroidHost Start(Assembly app, string dataDir, string packageName = null, string androidId = null)
		{
			lock (startLock)
			{
				current = new AndroidHost(app, dataDir, packageName, androidId);
				return current;
			}
		}

		AndroidHost(Assembly app, string dataDir, string packageName, string androidId)
		{
			uiThread = Thread.CurrentThread;
			AppAssembly = app ?? FindApp();
			AppDir = System.IO.Path.GetDirectoryName(AppAssembly.Location);
			if (string.IsNullOrEmpty(AppDir))
			{
				AppDir = AppContext.BaseDirectory;
			}
			DataDir = System.IO.Path.GetFullPath(dataDir ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "glinkhost-data"));
			// Files and data share one folder here, while Android's files dir is a files folder
			// inside the app's data dir.
			FilesDir = DataDir;
			Directory.CreateDirectory(FilesDir);
			// Xamarin's MyDocuments (and Personal) is the app's files dir; .NET on Linux takes it from XDG_DOCUMENTS_DIR (absolute, existing).
			System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataDir);
			AssetsDir = Find("Assets", true) ?? System.IO.Path.Combine(AppDir, "Assets");
			string manifest = Find("AndroidManifest.xml", false) ?? Find(System.IO.Path.Combine("Properties", "AndroidManifest.xml"), false);
			PackageName = "no.gallavo.Glink";
			VersionName = "1.0";
			VersionCode = 1;
			Label = "Glink";
			if (manifest != null)
			{
				ReadManifest(manifest);
			}
			if (packageName != null)
			{
				PackageName = packageName;
			}
			// Without a given id, every run gets the same fixed ANDROID_ID, while a real device
			// has a value of its own.
			AndroidId = androidId ?? "9774d56d682e549c";
		}

		static Assembly FindApp()
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.GetType("GlinkA.Resource") != null)
				{
					return a;
				}
			}
			return Assembly.GetEntryAssembly() ?? typeof(AndroidHost).Assembly;
		}

		// A file or folder of the app's: next to the app assembly, else in 001_GlinkA/ above it (a build tree).
		string Find(string name, bool folder)
		{
			for (string d = AppDir; d != null; d = System.IO.Path.GetDirectoryName(d))
			{
				foreach (string c in new[] { System.IO.Path.Combine(d, name), System.IO.Path.Combine(d, "001_GlinkA", name) })
				{
					if (folder ? Directory.Exists(c) : System.IO.File.Exists(c))
					{
						return c;
					}
				}
			}
			return null;
		}

		void ReadManifest(string file)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			XElement m = XDocument.Load(file).Root;
			PackageName = (string)m.Attribute("package") ?? PackageName;
			VersionName = (string)m.Attribute(android + "versionName") ?? VersionName;
			int.TryParse((string)m.Attribute(android + "versionCode") ?? "1", out int code);
			VersionCode = code;
			XElement app = m.Element("application");
			string label = (string)app?.Attribute(android + "label");
			if (label != null && !label.StartsWith("@"))
			{
				Label = label;
			}
		}

		// Settings of the device the app sees.
		public Assembly AppAssembly { get; }
		public string AppDir { get; }
		public string DataDir { get; }
		public string FilesDir { get; }
		public string AssetsDir { get; }
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
		public string Label { get; set; }
		public string AndroidId { get; set; }
		public string Model { get; set; } = "GlinkHost";
		public string Manufacturer { get; set; } = "GlinkHost";
		public string Release { get; set; } = "10";
		public int SdkInt { get; set; } = 29;
		public int ScreenWidth { get; set; } = 1080;
		public int ScreenHeight { get; set; } = 1920;
		public string Clipboard { get; set; }

		public Application Application { get; private set; }

		public ResourceMap Resources
		{
			get
			{
				lock (sync)
				{
					if (resources == null)
					{
						string layouts = Find(System.IO.Path.Combine("001_GlinkA", "Resources", "layout"), true) ?? Find(System.IO.Path.Combine("Resources", "layout"), true);
						resources = new ResourceMap(AppAssembly, layouts);
					}
					return resources;
				}
			}
		}

		public bool IsUiThread => Thread.CurrentThread == uiThread;

		public Activity Top
		{
			get
			{
				lock (sync)
				{
					return stack.Count > 0 ? stack[stack.Count - 1] : null;
				}
			}
		}

		public IList<Activity> Activities
		{
			get
			{
				lock (sync)
				{
					return stack.ToArray();
				}
			}
		}

		public Dialog OpenDialog
		{
			get
			{
				lock (sync)
				{
					// A dialog of an activity that another one covers stays behind it.
					Activity top = stack.Count > 0 ? stack[stack.Count - 1] : null;
					return dialogs.FindLast(d => !(d.context is Activity a) || a == top);
				}
			}
		}

		// The system services the app asks its Context for.
		internal Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case Context.ClipboardService:
					return new ClipboardManager();
				case Context.WindowService:
					return new WindowManagerImpl();
				case Context.InputMethodService:
					return ime ?? (ime = new InputMethodManager());
				case Context.AudioService:
					if (audio == null)
					{
						Type t = typeof(AndroidHost).Assembly.GetType("Android.Media.AudioManager");
						audio = t == null ? null : Activator.CreateInstance(t, true);
					}
					return audio as Java.Lang.Object;
			}
			// Any other service name gives null here, while Android also serves many more names,
			// such as the notification, connectivity or location services.
			return null;
		}

		internal void Note(string line)
		{
			lock (notes)
			{
				notes.Append(line).Append('\n');
			}
		}

		string TakeNotes()
		{
			lock (notes)
			{
				string s = notes.ToString();
				notes.Clear();
				return s;
			}
		}

		internal void ShowToast(string text)
		{
			// A toast only joins the notes that the next action or Screen() returns, and nothing
			// is drawn, unlike Android, which shows it over the window for a short time.
			Note("toast: " + text);
		}

		// ---- the UI thread's queue ----

		internal void Post(Action action, long delayMillis)
		{
			lock (queue)
			{
				queue.Add(new Posted { Due = clock.ElapsedMilliseconds + Math.Max(0, delayMillis), Action = action });
				Monitor.PulseAll(queue);
			}
		}

		internal void RemovePosted(Action action)
		{
			lock (queue)
			{
				queue.RemoveAll(p => p.Action == action);
			}
		}

		internal void RequestDraw(View v)
		{
			lock (queue)
			{
				if (!drawRequests.Contains(v))
				{
					drawRequests.Add(v);
				}
				Monitor.PulseAll(queue);
			}
		}

		// Runs what is due on the UI thread: posted work, then the views' draws; app exceptions are noted, not thrown.
		public void RunPending()
		{
			// At most 10000 due actions run per call, so work that keeps posting itself with no
			// delay cannot hold one call forever; Android's Looper has no such limit.
			for (int round = 0; round < 10000; round++)
			{
				Posted next = null;
				lock (queue)
				{
					long now = clock.ElapsedMilliseconds;
					int best = -1;
					for (int i = 0; i < queue.Count; i++)
					{
						if (queue[i].Due <= now && (best < 0 || queue[i].Due < queue[best].Due))
						{
							best = i;
						}
					}
					if (best >= 0)
					{
						next = queue[best];
						queue.RemoveAt(best);
					}
				}
				if (next == null)
				{
					break;
				}
				// An exception from posted work only becomes a note here, while on Android an
				// uncaught exception on the main thread ends the app's process.
				Guard(next.Action);
			}
			Layout();
			View[] views;
			lock (queue)
			{
				views = drawRequests.ToArray();
				drawRequests.Clear();
			}
			foreach (View v in views)
			{
				Guard(() =>
				{
					Canvas c = new Canvas();
					v.PerformDraw(c);
					lock (drawn)
					{
						drawn[v] = c;
					}
				});
			}
		}

		// Runs the UI loop for ms milliseconds: due work as it falls due.
		public string Wait(int ms)
		{
			RunFor(ms);
			return TakeNotes();
		}

		void RunFor(int ms)
		{
			long end = clock.ElapsedMilliseconds + ms;
			while (true)
			{
				RunPending();
				long now = clock.ElapsedMilliseconds;
				if (now >= end)
				{
					break;
				}
				lock (queue)
				{
					long due = end;
					foreach (Posted p in queue)
					{
						due = Math.Min(due, p.Due);
					}
					if (drawRequests.Count == 0 && due > now)
					{
						Monitor.Wait(queue, (int)Math.Min(int.MaxValue, due - now));
					}
				}
			}
		}

		void Guard(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Note(Describe(e));
			}
		}

		// An exception thrown by app code: type, message and top frames (file:line where known), then its cause.
		public static string Describe(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
			{
				e = e.InnerException;
			}
			StringBuilder sb = new StringBuilder("exception: ");
			for (int depth = 0; e != null && depth < 3; depth++, e = e.InnerException)
			{
				sb.Append(depth > 0 ? "\n  caused by: " : "").Append(e.GetType().FullName).Append(": ").Append(e.Message);
				StackFrame[] frames = new StackTrace(e, true).GetFrames();
				for (int i = 0; i < Math.Min(frames.Length, 5); i++)
				{
					MethodBase m = frames[i].GetMethod();
					string file = frames[i].GetFileName();
					int cut = file == null ? -1 : Math.Max(file.LastIndexOf("001_GlinkA"), file.LastIndexOf("stubs"));
					sb.Append("\n    at ").Append(m?.DeclaringType?.FullName).Append('.').Append(m?.Name);
					if (file != null)
					{
						sb.Append(" (").Append(cut >= 0 ? file.Substring(cut) : file).Append(':').Append(frames[i].GetFileLineNumber()).Append(')');
					}
				}
			}
			return sb.ToString();
		}

		// Sizes every view of the shown windows that has none yet (each view gets the whole screen).
		void Layout()
		{
			Activity top = Top;
			if (top?.contentView != null)
			{
				Size(top.contentView);
			}
			Dialog d = OpenDialog;
			if (d?.view != null)
			{
				Size(d.view);
			}
		}

		void Size(View v)
		{
			if (v.Width == 0 && v.Visibility != ViewStates.Gone)
			{
				View view = v;
				// The size is set straight to the screen's, with no measure or layout pass, so
				// LayoutParams, padding, margins and weights play no part; on Android each parent
				// measures and places its children.
				Guard(() => view.SetSize(ScreenWidth, ScreenHeight));
			}
			if (v is ViewGroup g)
			{
				for (int i = 0; i < g.ChildCount; i++)
				{
					Size(g.GetChildAt(i));
				}
			}
		}

		internal void ContentChanged(Activity a)
		{
		}

		internal void ViewAdded(View v)
		{
		}

		// ---- application and activities ----

		// Creates the app's [Application] class through its (IntPtr, JniHandleOwnership) constructor and calls OnCreate.
		public Application CreateApplication()
		{
			Type type = null;
			foreach (Type t in AppAssembly.GetTypes())
			{
				if (typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null)
				{
					type = t;
				}
			}
			Application = type == null ? new Application() : (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
			Application.OnCreate();
			return Application;
		}

		// Starts an activity of the app, as Android's launcher does; returns what was noted meanwhile.
		public string Launch(Type activity)
		{
			if (Application == null)
			{
				Guard(() => CreateApplication());
			}
			StartActivity(null, new Intent(Application, activity), -1);
			RunPending();
			return TakeNotes();
		}

		public Type FindActivity(string name)
		{
			Type t = AppAssembly.GetType(name);
			if (t == null)
			{
				foreach (Type c in AppAssembly.GetTypes())
				{
					if (c.Name == name || c.FullName == name)
					{
						t = c;
					}
				}
			}
			return t != null && typeof(Activity).IsAssignableFrom(t) ? t : null;
		}

		internal void StartActivity(Activity caller, Intent intent, int requestCode)
		{
			if (intent.Component == null)
			{
				// Meant for another app (browser, mail, market, chooser): none is installed here.
				Note("intent: " + intent);
				return;
			}
			// Only the type is checked here, while Android also throws ActivityNotFoundException
			// for an activity class that the manifest does not declare.
			if (!typeof(Activity).IsAssignableFrom(intent.Component))
			{
				throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.FullName);
			}
			Post(() => DoStart(caller, intent, requestCode), 0);
		}

		void DoStart(Activity caller, Intent intent, int requestCode)
		{
			Activity a = (Activity)Activator.CreateInstance(intent.Component);
			a.Intent = intent;
			a.caller = caller;
			a.requestCode = requestCode;
			Activity below = Top;
			if (below != null && below.resumed)
			{
				below.resumed = false;
				below.PerformPause();
			}
			lock (sync)
			{
				stack.Add(a);
			}
			a.PerformCreate(null);
			if (a.IsFinishing)
			{
				return;
			}
			a.PerformStart();
			a.PerformResume();
			a.resumed = true;
			if (below != null)
			{
				below.PerformStop();
			}
		}

		internal void Finish(Activity a)
		{
			if (a.IsFinishing)
			{
				return;
			}
			a.IsFinishing = true;
			Post(() => DoFinish(a), 0);
		}

		void DoFinish(Activity a)
		{
			bool wasTop;
			lock (sync)
			{
				wasTop = Top == a;
				stack.Remove(a);
				dialogs.RemoveAll(d => d.context == a);
			}
			if (a.resumed)
			{
				a.resumed = false;
				a.PerformPause();
			}
			Activity top = Top;
			if (wasTop && top != null && !top.resumed)
			{
				top.PerformRestart();
				top.PerformStart();
			}
			if (a.caller != null && a.requestCode >= 0 && !a.caller.IsDestroyed)
			{
				a.caller.PerformActivityResult(a.requestCode, a.resultCode, a.resultData);
			}
			if (wasTop && top != null && !top.resumed)
			{
				top.PerformResume();
				top.resumed = true;
			}
			a.PerformStop();
			a.destroyed = true;
			a.PerformDestroy();
			if (top == null)
			{
				Note("app: no activity left");
			}
		}

		// ---- dialogs ----

		internal void ShowDialog(Dialog d)
		{
			lock (sync)
			{
				if (!dialogs.Contains(d))
				{
					dialogs.Add(d);
				}
				d.IsShowing = true;
				if (d.focused == null && d.view != null && looseFocus != null && Contains(d.view, looseFocus))
				{
					d.focused = looseFocus;
				}
			}
		}

		internal void DismissDialog(Dialog d)
		{
			lock (sync)
			{
				dialogs.Remove(d);
				d.IsShowing = false;
			}
		}

		// ---- focus ----

		static bool Contains(View root, View v)
		{
			for (View p = v; p != null; p = p.parent)
			{
				if (p == root)
				{
					return true;
				}
			}
			return false;
		}

		internal void SetFocus(View v, View losing = null)
		{
			View old;
			lock (sync)
			{
				Dialog d = dialogs.Find(x => x.view != null && Contains(x.view, v ?? losing));
				if (d != null)
				{
					old = d.focused;
					d.focused = v;
				}
				else
				{
					Activity a = stack.FindLast(x => x.contentView != null && Contains(x.contentView, v ?? losing));
					if (a == null)
					{
						old = looseFocus;
						looseFocus = v;
					}
					else
					{
						old = a.focused;
						a.focused = v;
					}
				}
			}
			if (old != v)
			{
				old?.FocusChanged(false);
				v?.FocusChanged(true);
			}
		}

		internal View FocusedView(View v)
		{
			lock (sync)
			{
				Dialog d = dialogs.Find(x => x.view != null && Contains(x.view, v));
				if (d != null)
				{
					return d.focused;
				}
				Activity a = stack.FindLast(x => x.contentView != null && Contains(x.contentView, v));
				return a != null ? a.focused : looseFocus;
			}
		}

		// ---- the user's actions (each returns what was noted: toasts, intents, app exceptions; an error line for a bad request) ----

		string Act(Action action)
		{
			RunPending();
			// What the action works on may not show yet (a dialog that an app thread asks for): the user waits for it a while.
			for (long giveUp = clock.ElapsedMilliseconds + 5000; ; RunFor(20))
			{
				try
				{
					action();
				}
				catch (HostError e) when (e.NotShown && clock.ElapsedMilliseconds < giveUp)
				{
					continue;
				}
				catch (HostError e)
				{
					Note("error: " + e.Message);
				}
				catch (Exception e)
				{
					Note(Describe(e));
				}
				break;
			}
			RunPending();
			return TakeNotes();
		}

		sealed class HostError : Exception
		{
			public readonly bool NotShown;

			public HostError(string message, bool notShown = false) : base(message)
			{
				NotShown = notShown;
			}
		}

		// The window the user sees: the open dialog's view, else the top activity's.
		View Find(string name)
		{
			List<View> roots = new List<View>();
			Dialog d = OpenDialog;
			if (d?.view != null)
			{
				roots.Add(d.view);
			}
			Activity top = Top;
			if (top == null)
			{
				throw new HostError("no activity");
			}
			if (top.contentView != null)
			{
				roots.Add(top.contentView);
			}
			if (Resources.TryIdValue(name, out int id))
			{
				foreach (View r in roots)
				{
					View v = r.FindViewById(id);
					if (v != null)
					{
						return v;
					}
				}
			}
			foreach (View r in roots)
			{
				View v = FindIn(r, x => x is TextView tv && !(x is EditText) && tv.Text == name);
				if (v != null)
				{
					return v;
				}
			}
			throw new HostError("no view " + name, true);
		}

		// The first shown view of v's tree (v first) that matches.
		static View FindIn(View v, Func<View, bool> match)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
			{
				return null;
			}
			if (match(v))
			{
				return v;
			}
			for (int i = 0; v is ViewGroup g && i < g.ChildCount; i++)
			{
				View f = FindIn(g.GetChildAt(i), match);
				if (f != null)
				{
					return f;
				}
			}
			return null;
		}

		// A finger on the view at x,y (its centre when not given), lifted after hold ms.
		void Touch(View v, long hold, float x = -1, float y = -1)
		{
			if (!v.Enabled)
			{
				throw new HostError("view is disabled");
			}
			if (v.FocusableInTouchMode)
			{
				v.RequestFocus();
			}
			long t = clock.ElapsedMilliseconds;
			if (x < 0)
			{
				x = Math.Max(1, v.Width) / 2f;
				y = Math.Max(1, v.Height) / 2f;
			}
			// The events go straight to the target view, so its parents never see them and cannot
			// intercept them, unlike Android, which dispatches a touch from the window's root down
			// the view tree.
			v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, y, t, t));
			v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y, t, t + hold));
		}

		public string Tap(string id)
		{
			return Act(() => Touch(Find(id), 50));
		}

		public string LongTap(string id)
		{
			return Act(() => Touch(Find(id), 600));
		}

		// A long press on the character at column col of line line (from 1) of the text the view drew, as Screen() shows it.
		public string LongTapAt(string id, int col, int line)
		{
			return Act(() =>
			{
				View v = Find(id);
				Canvas c;
				lock (drawn)
				{
					drawn.TryGetValue(v, out c);
				}
				if (c == null || !c.surface.PointOf(col - 1, line - 1, out float x, out float y))
				{
					throw new HostError(id + " shows no line " + line, true);
				}
				Touch(v, 600, x, y);
			});
		}

		// A finger held on row from of a list until it long-presses, moved over the rows to row to and lifted there.
		public string Drag(string id, int from, int to)
		{
			return Act(() =>
			{
				if (!(Find(id) is AbsListView lv) || lv.Adapter == null)
				{
					throw new HostError(id + " has no items");
				}
				if (Math.Min(from, to) < 0 || Math.Max(from, to) >= lv.Count)
				{
					throw new HostError("no item " + Math.Max(from, to) + " in " + id, true);
				}
				long t = clock.ElapsedMilliseconds;
				float x = Math.Max(1, lv.Width) / 2f;
				Func<int, float> y = n => (n - lv.FirstVisiblePosition) * AbsListView.RowHeight + AbsListView.RowHeight / 2f;
				lv.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, y(from), t, t));
				// Held still: the list's long press on the row (as AbsListView's CheckForLongPress)
				lv.PerformItemLongClick(lv.GetRowView(from), from, lv.Adapter.GetItemId(from));
				for (int n = from; n != to; )
				{
					n += Math.Sign(to - from);
					lv.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, x, y(n), t, t + 600 + 50 * Math.Abs(n - from)));
				}
				lv.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y(to), t, t + 700 + 50 * Math.Abs(to - from)));
			});
		}

		// The user leaves the app: Android ends the app's process, and its threads with it.
		public void Quit()
		{
			Console.Out.Flush();
			System.Environment.Exit(0);
		}

		public string SetText(string id, string text)
		{
			return Act(() =>
			{
				View v = Find(id);
				if (v is ProgressBar pb && int.TryParse(text, out int p))
				{
					pb.SetProgress(p, true);
					return;
				}
				if (!(v is TextView tv))
				{
					throw new HostError(id + " takes no text");
				}
				tv.RequestFocus();
				tv.Text = text;
			});
		}

		public string Check(string id, bool on)
		{
			return Act(() =>
			{
				if (!(Find(id) is CompoundButton cb))
				{
					throw new HostError(id + " is not a check box");
				}
				if (cb.Checked != on)
				{
					Touch(cb, 50);
				}
			});
		}

		public string Item(string id, int n)
		{
			return ItemAction(id, n, false);
		}

		// A long press on item N of a list (ItemLongClick; unhandled, it is a click).
		public string LongItem(string id, int n)
		{
			return ItemAction(id, n, true);
		}

		string ItemAction(string id, int n, bool longPress)
		{
			return Act(() =>
			{
				if (!(Find(id) is AdapterView av) || av.RawAdapter == null)
				{
					throw new HostError(id + " has no items");
				}
				if (n < 0 || n >= av.RawAdapter.Count)
				{
					throw new HostError("no item " + n + " in " + id, true);
				}
				if (longPress)
				{
					View row = av is AbsListView l ? l.GetRowView(n) : null;
					if (av.PerformItemLongClick(row, n, av.RawAdapter.GetItemId(n)))
					{
						// The finger held on the row now lifts there.
						long t = clock.ElapsedMilliseconds;
						float y = (n - (av is AbsListView l2 ? l2.FirstVisiblePosition : 0)) * AbsListView.RowHeight + AbsListView.RowHeight / 2f;
						av.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, Math.Max(1, av.Width) / 2f, y, t - 600, t));
						return;
					}
				}
				if (av is AbsListView lv)
				{
					lv.PerformItemClick(lv.GetRowView(n), n, av.RawAdapter.GetItemId(n));
				}
				else
				{
					av.SetSelection(n);
				}
			});
		}

		public string Menu(string title)
		{
			return Act(() =>
			{
				Activity a = Top ?? throw new HostError("no activity");
				IMenuItem item = null;
				if (a.ActionBar.DisplayHomeAsUp && (title == "home" || title == "up"))
				{
					MenuItem home = new MenuItem { ItemId = Android.Resource.Id.Home, Title = "home" };
					item = home;
				}
				else
				{
					foreach (MenuItem m in MenuOf(a))
					{
						if (m.IsVisible && string.Equals(m.Title?.Trim(), title, StringComparison.OrdinalIgnoreCase))
						{
							item = m;
						}
					}
				}
				if (item == null)
				{
					throw new HostError("no menu item " + title, true);
				}
				if (!item.IsEnabled)
				{
					throw new HostError("menu item is disabled");
				}
				a.OnOptionsItemSelected(item);
			});
		}

		List<MenuItem> MenuOf(Activity a)
		{
			if (!a.menuValid)
			{
				a.menuValid = true;
				a.menu.Clear();
				a.OnCreateOptionsMenu(a.menu);
				a.OnPrepareOptionsMenu(a.menu);
			}
			return a.menu.items;
		}

		// Presses a dialog button by its text (or positive/negative/neutral), or picks item N of its list.
		public string PressDialog(string buttonOrItem)
		{
			return Act(() =>
			{
				if (!(OpenDialog is AlertDialog d))
				{
					throw new HostError("no dialog", true);
				}
				int slot = Array.FindIndex(d.buttonText, t => t != null && string.Equals(t, buttonOrItem, StringComparison.OrdinalIgnoreCase));
				if (slot < 0)
				{
					slot = Array.IndexOf(new[] { "positive", "negative", "neutral" }, buttonOrItem.ToLowerInvariant());
					if (slot >= 0 && d.buttonText[slot] == null)
					{
						slot = -1;
					}
				}
				if (slot >= 0)
				{
					Button b = d.buttons[slot];
					if (b != null && b.HasClickHandler)
					{
						b.PerformClick();
						return;
					}
					d.buttonHandler[slot]?.Invoke(d, new DialogClickEventArgs(-1 - slot));
					d.Dismiss();
					return;
				}
				// A list of the dialog's own view (no items of the builder): a tap on its row.
				if (d.items == null && FindIn(d.view, x => x is AbsListView) is AbsListView lv && int.TryParse(buttonOrItem, out int r) && r >= 0 && r < lv.Count)
				{
					lv.PerformItemClick(lv.GetRowView(r), r, lv.Adapter.GetItemId(r));
					return;
				}
				if (!int.TryParse(buttonOrItem, out int n) || d.items == null || n < 0 || n >= d.items.Length)
				{
					throw new HostError("no button or item " + buttonOrItem, true);
				}
				if (d.itemsMode == 2)
				{
					d.checkedItems[n] = !d.checkedItems[n];
					d.multiHandler?.Invoke(d, new DialogMultiChoiceClickEventArgs(n, d.checkedItems[n]));
				}
				else
				{
					d.checkedItem = n;
					d.itemsHandler?.Invoke(d, new DialogClickEventArgs(n));
					if (d.itemsMode == 0)
					{
						d.Dismiss();
					}
				}
			});
		}

		// Names the host's keys: Enter, Tab, Backspace, Delete, Escape, Up/Down/Left/Right, Home, End, PageUp, PageDown, Insert, F1..F24 (F13..F24 are shifted F1..F12), Back, Menu, Ime (the soft keyboard's action key), a letter or digit.
		static bool KeyOf(string name, out Keycode code, out MetaKeyStates meta)
		{
			meta = MetaKeyStates.None;
			string n = name.ToLowerInvariant();
			int plus = n.LastIndexOf('+');
			if (plus > 0 && plus < n.Length - 1)
			{
				foreach (string mod in n.Substring(0, plus).Split('+'))
				{
					meta |= mod == "shift" ? MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn : mod == "ctrl" ? MetaKeyStates.CtrlOn | MetaKeyStates.CtrlLeftOn : mod == "alt" ? MetaKeyStates.AltOn | MetaKeyStates.AltLeftOn : MetaKeyStates.None;
				}
				n = n.Substring(plus + 1);
			}
			switch (n)
			{
				case "enter": code = Keycode.Enter; return true;
				case "numpadenter": code = Keycode.NumpadEnter; return true;
				case "tab": code = Keycode.Tab; return true;
				case "backspace": code = Keycode.Del; return true;
				case "delete": code = Keycode.ForwardDel; return true;
				case "escape": case "esc": code = Keycode.Escape; return true;
				case "up": code = Keycode.DpadUp; return true;
				case "down": code = Keycode.DpadDown; return true;
				case "left": code = Keycode.DpadLeft; return true;
				case "right": code = Keycode.DpadRight; return true;
				case "home": code = Keycode.MoveHome; return true;
				case "end": code = Keycode.MoveEnd; return true;
				case "pageup": code = Keycode.PageUp; return true;
				case "pagedown": code = Keycode.PageDown; return true;
				case "insert": code = Keycode.Insert; return true;
				case "space": code = Keycode.Space; return true;
				case "back": code = Keycode.Back; return true;
				case "menu": code = Keycode.Menu; return true;
			}
			if (n.Length > 1 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 24)
			{
				if (f > 12)
				{
					f -= 12;
					meta |= MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn;
				}
				code = Keycode.F1 + (f - 1);
				return true;
			}
			if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z')
			{
				code = Keycode.A + (n[0] - 'a');
				return true;
			}
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9')
			{
				code = Keycode.Num0 + (n[0] - '0');
				return true;
			}
			code = Keycode.Unknown;
			return false;
		}

		View FocusedNow()
		{
			lock (sync)
			{
				Dialog d = OpenDialog;
				if (d != null)
				{
					return d.focused;
				}
				return stack.Count > 0 ? stack[stack.Count - 1].focused : null;
			}
		}

		// One key event: the focused view's OnKeyPreIme, then a text field's own editing, then the activity's dispatch.
		void SendKey(KeyEvent e)
		{
			Activity a = Top ?? throw new HostError("no activity");
			View f = FocusedNow();
			if (f == null)
			{
				// A key leaves touch mode: the window's first focusable view takes the focus, as on Android.
				f = FirstFocusable(OpenDialog?.view ?? a.contentView);
				f?.RequestFocus();
			}
			if (f != null && f.OnKeyPreIme(e.KeyCode, e))
			{
				return;
			}
			if (f is EditText et && Edit(et, e))
			{
				return;
			}
			if (OpenDialog != null)
			{
				if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up && OpenDialog.Cancelable)
				{
					OpenDialog.Dismiss();
				}
				if (f == null || !f.DispatchKeyEvent(e))
				{
					return;
				}
				return;
			}
			a.DispatchKeyEvent(e);
		}

		static View FirstFocusable(View v)
		{
			if (v == null || v.Visibility != ViewStates.Visible || !v.Enabled)
			{
				return null;
			}
			if (v.Focusable || v.FocusableInTouchMode)
			{
				return v;
			}
			for (int i = 0; v is ViewGroup g && i < g.ChildCount; i++)
			{
				View f = FirstFocusable(g.GetChildAt(i));
				if (f != null)
				{
					return f;
				}
			}
			return null;
		}

		// What a text field does with a key: Backspace deletes, Enter is the editor action ImeNull, a character (or an ACTION_MULTIPLE string) is typed.
		static bool Edit(EditText et, KeyEvent e)
		{
			if (e.Action == KeyEventActions.Multiple && e.Characters != null)
			{
				Insert(et, e.Characters);
				return true;
			}
			if (e.Action != KeyEventActions.Down)
			{
				return e.KeyCode == Keycode.Del || e.KeyCode == Keycode.Enter || e.UnicodeChar != 0;
			}
			if (e.KeyCode == Keycode.Del)
			{
				int at = et.SelectionStart;
				if (at > 0)
				{
					et.Text = et.Text.Remove(at - 1, 1);
					et.SetSelection(at - 1);
				}
				return true;
			}
			if (e.KeyCode == Keycode.Enter)
			{
				// Enter never types a newline here, even in a multi-line field, where Android
				// inserts one; the field always gets the editor action ImeNull instead.
				et.OnEditorAction(ImeAction.ImeNull);
				return true;
			}
			if (e.UnicodeChar != 0 && e.KeyCode != Keycode.Tab)
			{
				Insert(et, ((char)e.UnicodeChar).ToString());
				return true;
			}
			return false;
		}

		static void Insert(EditText et, string s)
		{
			int at = et.SelectionStart;
			et.Text = et.Text.Insert(at, s);
			et.SetSelection(at + s.Length);
		}

		public string Key(string name)
		{
			return Act(() =>
			{
				if (name.ToLowerInvariant() == "ime")
				{
					if (!(FocusedNow() is TextView tv))
					{
						throw new HostError("no text field has the focus");
					}
					tv.OnEditorAction(tv.ImeOptions == ImeAction.Unspecified ? ImeAction.Done : tv.ImeOptions);
					return;
				}
				if (!KeyOf(name, out Keycode code, out MetaKeyStates meta))
				{
					throw new HostError("unknown key " + name);
				}
				long t = clock.ElapsedMilliseconds;
				SendKey(new KeyEvent(t, t, KeyEventActions.Down, code, 0, meta));
				SendKey(new KeyEvent(t, t, KeyEventActions.Up, code, 0, meta));
			});
		}

		// Types text: into the focused text field, else as key events (a character without a key of its own comes as ACTION_MULTIPLE).
		public string TypeText(string text)
		{
			return Act(() =>
			{
				if (FocusedNow() is EditText et)
				{
					Insert(et, text);
					return;
				}
				foreach (char c in text)
				{
					long t = clock.ElapsedMilliseconds;
					Keycode code = Keycode.Unknown;
					MetaKeyStates meta = MetaKeyStates.None;
					char l = char.ToLowerInvariant(c);
					if (l >= 'a' && l <= 'z')
					{
						code = Keycode.A + (l - 'a');
						meta = c != l ? MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn : MetaKeyStates.None;
					}
					else if (c >= '0' && c <= '9')
					{
						code = Keycode.Num0 + (c - '0');
					}
					else if (c == ' ')
					{
						code = Keycode.Space;
					}
					if (code == Keycode.Unknown)
					{
						SendKey(new KeyEvent(t, c.ToString(), 0, KeyEventFlags.None));
						continue;
					}
					SendKey(new KeyEvent(KeyEventActions.Down, code, meta, c));
					SendKey(new KeyEvent(KeyEventActions.Up, code, meta, c));
				}
			});
		}

		// Opening a link or file with the app (ACTION_VIEW): the activity whose IntentFilter takes the scheme starts with the Uri.
		public string View(string uri)
		{
			return Act(() =>
			{
				string scheme = Android.Net.Uri.Parse(uri).Scheme;
				foreach (Type t in AppAssembly.GetTypes())
				{
					foreach (IntentFilterAttribute f in t.GetCustomAttributes<IntentFilterAttribute>())
					{
						// Only the action and the scheme are matched, while Android also needs the
						// filter to carry the DEFAULT category for an implicit start and checks
						// hosts, paths and MIME types as well.
						if (Array.IndexOf(f.Actions, Intent.ActionView) >= 0 && f.DataSchemes != null && Array.IndexOf(f.DataSchemes, scheme) >= 0)
						{
							StartActivity(Top, new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)) { Component = t }, -1);
							return;
						}
					}
				}
				throw new HostError("no activity views " + uri);
			});
		}

		// The Back key: a cancelable dialog goes, else the key goes the usual way (OnKeyPreIme, activity, OnBackPressed).
		public string Back()
		{
			return Act(() =>
			{
				Dialog d = OpenDialog;
				if (d != null)
				{
					if (d.Cancelable)
					{
						d.Dismiss();
					}
					return;
				}
				long t = clock.ElapsedMilliseconds;
				SendKey(new KeyEvent(t, t, KeyEventActions.Down, Keycode.Back, 0, MetaKeyStates.None));
				SendKey(new KeyEvent(t, t, KeyEventActions.Up, Keycode.Back, 0, MetaKeyStates.None));
			});
		}

		// ---- what the screen shows ----

		public string Screen()
		{
			RunPending();
			StringBuilder sb = new StringBuilder(TakeNotes());
			Activity a = Top;
			if (a == null)
			{
				return sb.Append("(no activity)\n").ToString();
			}
			sb.Append("activity: ").Append(a.GetType().FullName).Append('\n');
			int titleAt = sb.Length;
			List<string> menu = new List<string>();
			try
			{
				foreach (MenuItem m in MenuOf(a))
				{
					if (m.IsVisible)
					{
						menu.Add(m.Title + (m.IsEnabled ? "" : " (disabled)"));
					}
				}
			}
			catch (Exception e)
			{
				sb.Append(Describe(e)).Append('\n');
			}
			// The action bar shows after the menu is made (OnCreateOptionsMenu may set its title).
			sb.Insert(titleAt, "title: " + a.Title + (a.ProgressShown ? " (busy)" : "") + "\n" + (a.ActionBar.Subtitle != null ? "subtitle: " + a.ActionBar.Subtitle + "\n" : ""));
			if (a.ActionBar.DisplayHomeAsUp)
			{
				menu.Insert(0, "home");
			}
			if (menu.Count > 0)
			{
				sb.Append("menu: ").Append(string.Join(" | ", menu)).Append('\n');
			}
			if (a.contentView != null)
			{
				Print(sb, a.contentView, 1, a.focused);
			}
			Dialog d = OpenDialog;
			if (d is AlertDialog ad)
			{
				sb.Append("dialog:").Append(ad.title != null ? " " + ad.title : "").Append('\n');
				if (ad.message != null)
				{
					sb.Append("  message: ").Append(ad.message).Append('\n');
				}
				for (int i = 0; ad.items != null && i < ad.items.Length; i++)
				{
					bool on = ad.itemsMode == 1 ? i == ad.checkedItem : ad.itemsMode == 2 && ad.checkedItems[i];
					sb.Append("  item ").Append(i).Append(on ? " [x] " : ad.itemsMode == 0 ? " " : " [ ] ").Append(ad.items[i]).Append('\n');
				}
				if (ad.view != null)
				{
					Print(sb, ad.view, 1, ad.focused);
				}
				List<string> buttons = new List<string>();
				foreach (string b in ad.buttonText)
				{
					if (b != null)
					{
						buttons.Add("[" + b + "]");
					}
				}
				if (buttons.Count > 0)
				{
					sb.Append("  buttons: ").Append(string.Join(" ", buttons)).Append('\n');
				}
			}
			return sb.ToString();
		}

		void Print(StringBuilder sb, View v, int depth, View focused)
		{
			if (v.Visibility != ViewStates.Visible)
			{
				return;
			}
			string id = v.Id != -1 ? Resources.IdName(v.Id) : null;
			string line = v.GetType().Name;
			if (id != null)
			{
				line = id + " " + line;
			}
			if (v is TextView tv)
			{
				string text = tv.Text;
				if (v is EditText && ((int)tv.InputType & 0xff0) == (int)Android.Text.InputTypes.TextVariationPassword)
				{
					text = new string('*', text.Length);
				}
				line += " \"" + text + "\"";
			}
			if (v is CompoundButton cb)
			{
				line += cb.Checked ? " [x]" : " [ ]";
			}
			if (v is Android.Webkit.WebView wv && wv.Url != null)
			{
				line += " " + wv.Url;
			}
			if (!v.Enabled)
			{
				line += " (disabled)";
			}
			if (v == focused)
			{
				line += " (focus)";
			}
			bool container = v is ViewGroup && !(v is AdapterView);
			if (!container || id != null)
			{
				sb.Append(' ', depth * 2).Append(line).Append('\n');
			}
			Canvas c;
			lock (drawn)
			{
				drawn.TryGetValue(v, out c);
			}
			if (c != null)
			{
				foreach (string l in c.TextLines())
				{
					sb.Append(' ', depth * 2).Append("| ").Append(l).Append('\n');
				}
				List<string> looks = c.TextLooks();
				if (looks.Count > 0)
				{
					sb.Append(' ', depth * 2).Append("drawn: ").Append(string.Join(" | ", looks)).Append('\n');
				}
			}
			if (v is AbsListView lv && lv.Adapter != null)
			{
				int count = 0;
				try
				{
					count = lv.Adapter.Count;
					for (int i = 0; i < count; i++)
					{
						View row = lv.GetRowView(i);
						sb.Append(' ', depth * 2 + 2).Append("item ").Append(i).Append(lv.IsItemChecked(i) ? " [x]" : "").Append(':').Append(RowText(row)).Append('\n');
					}
				}
				catch (Exception e)
				{
					sb.Append(' ', depth * 2 + 2).Append(Describe(e)).Append('\n');
				}
			}
			else if (v is ViewGroup g)
			{
				for (int i = 0; i < g.ChildCount; i++)
				{
					Print(sb, g.GetChildAt(i), container && id == null ? depth : depth + 1, focused);
				}
			}
		}

		static string RowText(View v)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
			{
				return "";
			}
			string s = "";
			if (v is TextView tv && tv.Text.Length > 0)
			{
				s = " " + tv.Text;
			}
			if (v is CompoundButton cb)
			{
				s += cb.Checked ? " [x]" : " [ ]";
			}
			if (v is ViewGroup g)
			{
				for (int i = 0; i < g.ChildCount; i++)
				{
					s += RowText(g.GetChildAt(i));
				}
			}
			return s;
		}

		// The text last drawn by each view of the top activity that draws itself (the terminal), as lines.
		public List<string> TerminalLines()
		{
			RunPending();
			List<string> lines = new List<string>();
			Activity a = Top;
			lock (drawn)
			{
				foreach (KeyValuePair<View, Canvas> kv in drawn)
				{
					if (a?.contentView != null && Contains(a.contentView, kv.Key))
					{
						lines.AddRange(kv.Value.TextLines());
					}
				}
			}
			return lines;
		}
	}
}
