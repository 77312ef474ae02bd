// Stands in for Android.App: Application, Activity lifecycle, ActionBar, AlertDialog, Toast's host side, all driven by AndroidHost.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool Debuggable { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public string Name { get; set; }
	}

	// Which implicit intents (action, data scheme) Android delivers to an activity.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string[] DataSchemes { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1,
	}

	public class Application : ContextWrapper
	{
		public Application()
		{
		}

		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public static Context Context => AndroidHost.Current.Application;

		public virtual void OnCreate()
		{
		}

		public virtual void OnTerminate()
		{
		}
	}

	public class ActionBar : Java.Lang.Object
	{
		public string Title { get; set; }

		public string Subtitle { get; set; }

		public bool DisplayHomeAsUp { get; private set; }

		public bool IsShowing { get; private set; } = true;

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			DisplayHomeAsUp = showHomeAsUp;
		}

		public void Show()
		{
			IsShowing = true;
		}

		public void Hide()
		{
			IsShowing = false;
		}
	}

	public class Activity : ContextWrapper
	{
		internal readonly Menu menu = new Menu();
		internal bool menuValid;
		internal Activity caller;
		internal int requestCode = -1;
		internal Result resultCode = Result.Canceled;
		internal Intent resultData;
		internal View contentView;
		internal View focused;
		internal bool created, resumed, destroyed;
		ActionBar actionBar;
		Window window;

		public Activity()
		{
		}

		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public Intent Intent { get; set; }

		public ActionBar ActionBar
		{
			get
			{
				if (actionBar == null)
				{
					string label = Title;
					actionBar = new ActionBar();
					actionBar.Title = label;
				}
				return actionBar;
			}
		}

		public string Title
		{
			get
			{
				if (actionBar != null)
				{
					return actionBar.Title;
				}
				object[] a = GetType().GetCustomAttributes(typeof(ActivityAttribute), true);
				return a.Length > 0 ? ((ActivityAttribute)a[0]).Label : GetType().Name;
			}
			set { ActionBar.Title = value; }
		}

		public Application Application => AndroidHost.Current.Application;

		public Window Window => window ?? (window = new Window(this));

		public IWindowManager WindowManager => new WindowManagerImpl();

		public LayoutInflater LayoutInflater => new LayoutInflater(this);

		public View CurrentFocus => focused;

		public bool IsFinishing { get; internal set; }

		public bool IsDestroyed => destroyed;

		// The view tree set by SetContentView (for the host to show and search).
		public View ContentView => contentView;

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
			created = true;
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnPrepareOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		// The focused view first, then the activity's own OnKeyDown/OnKeyUp (as Activity.dispatchKeyEvent).
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (focused != null && focused.DispatchKeyEvent(e))
			{
				return true;
			}
			if (e.Action == KeyEventActions.Down)
			{
				return OnKeyDown(e.KeyCode, e);
			}
			return OnKeyUp(e.KeyCode, e);
		}

		public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				OnBackPressed();
				return true;
			}
			return false;
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			return false;
		}

		// Entry points for the host (the lifecycle methods are protected, as on Android).
		internal void PerformCreate(Bundle b) => OnCreate(b);
		internal void PerformStart() => OnStart();
		internal void PerformRestart() => OnRestart();
		internal void PerformResume() => OnResume();
		internal void PerformPause() => OnPause();
		internal void PerformStop() => OnStop();
		internal void PerformDestroy() => OnDestroy();
		internal void PerformActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

		public virtual void SetContentView(int layoutResID)
		{
			SetContentView(new LayoutInflater(this).Inflate(layoutResID, null));
		}

		public virtual void SetContentView(View view)
		{
			contentView = view;
			focused = null;
			AndroidHost.Current.ContentChanged(this);
		}

		public View FindViewById(int id)
		{
			return contentView?.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			AndroidHost.Current.StartActivity(this, intent, requestCode);
		}

		public void StartActivityForResult(Type activityType, int requestCode)
		{
			StartActivityForResult(new Intent(this, activityType), requestCode);
		}

		public override void StartActivity(Intent intent)
		{
			AndroidHost.Current.StartActivity(this, intent, -1);
		}

		public void SetResult([GeneratedEnum] Result resultCode)
		{
			this.resultCode = resultCode;
			resultData = null;
		}

		public void SetResult([GeneratedEnum] Result resultCode, Intent data)
		{
			this.resultCode = resultCode;
			resultData = data;
		}

		public virtual void Finish()
		{
			AndroidHost.Current.Finish(this);
		}

		public void RunOnUiThread(Action action)
		{
			if (AndroidHost.Current.IsUiThread)
			{
				action();
			}
			else
			{
				AndroidHost.Current.Post(action, 0);
			}
		}

		public void InvalidateOptionsMenu()
		{
			menuValid = false;
		}

		/// <summary>
		/// Always returns true and records nothing, whereas Android throws once content has been
		/// added.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId)
		{
			return true;
		}

		// The busy spinner in the title bar (shown by the host as "(busy)" after the title).
		public bool ProgressShown { get; private set; }

		public void SetProgressBarIndeterminateVisibility(bool visible)
		{
			ProgressShown = visible;
		}
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal readonly Context context;
		internal View view;
		internal View focused;

		public Dialog(Context context)
		{
			this.context = context;
		}

		public bool IsShowing { get; internal set; }

		public View CurrentFocus => focused;

		public Window Window => new Window(this);

		public virtual void Show()
		{
			AndroidHost.Current.ShowDialog(this);
		}

		public virtual void Dismiss()
		{
			AndroidHost.Current.DismissDialog(this);
		}

		public void Cancel()
		{
			Dismiss();
		}

		public void SetCancelable(bool flag)
		{
			Cancelable = flag;
		}

		internal bool Cancelable { get; set; } = true;

		public View FindViewById(int id)
		{
			return view?.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}
	}

	public class AlertDialog : Dialog
	{
		internal string title, message;
		internal string[] items;
		internal bool[] checkedItems;
		internal int checkedItem = -1;
		internal int itemsMode; // 0 plain, 1 single choice, 2 multi choice
		internal EventHandler<DialogClickEventArgs> itemsHandler;
		internal EventHandler<DialogMultiChoiceClickEventArgs> multiHandler;
		internal readonly string[] buttonText = new string[3];
		internal readonly EventHandler<DialogClickEventArgs>[] buttonHandler = new EventHandler<DialogClickEventArgs>[3];
		internal readonly Button[] buttons = new Button[3];

		protected AlertDialog(Context context) : base(context)
		{
		}

		public string Title => title;

		public string Message => message;

		public void SetTitle(string title)
		{
			this.title = title;
		}

		public void SetMessage(string message)
		{
			this.message = message;
		}

		// Button index: 0 positive, 1 negative, 2 neutral (whichButton is a DialogButtonType value).
		internal static int Slot(int whichButton) => -1 - whichButton;

		public Button GetButton(int whichButton)
		{
			int i = Slot(whichButton);
			if (i < 0 || i > 2 || buttonText[i] == null)
			{
				return null;
			}
			if (buttons[i] == null)
			{
				buttons[i] = new Button(context);
				buttons[i].Text = buttonText[i];
			}
			return buttons[i];
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog d;

			public Builder(Context context)
			{
				d = new AlertDialog(context);
			}

			/// <summary>
			/// The theme id is ignored in this stub.
			/// </summary>
			public Builder(Context context, int themeResId) : this(context)
			{
			}

			public Context Context => d.context;

			public Builder SetTitle(string title)
			{
				d.title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				d.message = message;
				return this;
			}

			/// <summary>
			/// The icon id is ignored, so no dialog in this stub has an icon.
			/// </summary>
			public Builder SetIcon(int iconId)
			{
				return this;
			}

			public Builder SetView(View view)
			{
				d.view = view;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				d.Cancelable = cancelable;
				return this;
			}

			Builder Button(int slot, string text, EventHandler<DialogClickEventArgs> handler)
			{
				d.buttonText[slot] = text;
				d.buttonHandler[slot] = handler;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(0, text, handler);

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(1, text, handler);

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(2, text, handler);

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				d.items = items;
				d.itemsMode = 0;
				d.itemsHandler = handler;
				return this;
			}

			public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
			{
				d.items = items;
				d.itemsMode = 1;
				d.checkedItem = checkedItem;
				d.itemsHandler = handler;
				return this;
			}

			public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
			{
				d.items = items;
				d.itemsMode = 2;
				d.checkedItems = checkedItems ?? new bool[items.Length];
				d.multiHandler = handler;
				return this;
			}

			/// <summary>
			/// Returns the same dialog on every call in this stub, whereas Android's create()
			/// builds a new dialog each time.
			/// </summary>
			public AlertDialog Create()
			{
				return d;
			}

			public AlertDialog Show()
			{
				d.Show();
				return d;
			}
		}
	}
}
