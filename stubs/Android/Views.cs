// Stands in for Android.Views: the View tree, menus, key and touch events, window and layout inflation from the app's Resources/layout.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		Left = 3,
		Right = 5,
		Top = 48,
		Bottom = 80,
		CenterHorizontal = 1,
		CenterVertical = 16,
		Center = 17,
		Start = 8388611,
		End = 8388613,
	}

	public enum DescendantFocusability
	{
		BeforeDescendants = 131072,
		AfterDescendants = 262144,
		FocusAfterDescendants = 262144,
		BlockDescendants = 393216,
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0,
		StateHidden = 2,
		StateAlwaysHidden = 3,
		StateVisible = 4,
		StateAlwaysVisible = 5,
		AdjustResize = 16,
		AdjustPan = 32,
	}

	public enum WindowFeatures
	{
		OptionsPanel = 0,
		NoTitle = 1,
		Progress = 2,
		IndeterminateProgress = 5,
		ActionBar = 8,
	}

	[Flags]
	public enum ShowAsAction
	{
		Never = 0,
		IfRoom = 1,
		Always = 2,
		WithText = 4,
		CollapseActionView = 8,
	}

	public class View : Java.Lang.Object
	{
		internal readonly Context context;
		internal ViewGroup parent;
		bool hasClick, hasLongClick;
		EventHandler click;
		EventHandler<LongClickEventArgs> longClick;
		int width, height;

		public View(Context context)
		{
			this.context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
		{
		}

		public Context Context => context;

		public virtual int Id { get; set; } = -1;

		public Java.Lang.Object Tag { get; set; }

		public virtual ViewStates Visibility { get; set; }

		public virtual bool Enabled { get; set; } = true;

		public bool Focusable { get; set; }

		public bool FocusableInTouchMode { get; set; }

		public bool Clickable { get; set; }

		public bool LongClickable { get; set; }

		public float TranslationX { get; set; }

		public float TranslationY { get; set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public Android.Graphics.Drawables.Drawable Background { get; set; }

		public Color BackgroundColor { get; private set; }

		public ViewGroup Parent => parent;

		public View RootView => parent == null ? this : parent.RootView;

		public int Width => width;

		public int Height => height;

		public bool IsFocused => AndroidHost.Current.FocusedView(this) == this;

		public virtual void SetBackgroundColor(Color color)
		{
			BackgroundColor = color;
		}

		/// <summary>
		/// The resource is ignored and Background stays as it was, unlike Android, which loads the
		/// drawable and sets it as the background.
		/// </summary>
		public void SetBackgroundResource(int resid)
		{
		}

		public event EventHandler Click
		{
			add { click += value; hasClick = true; Clickable = true; }
			remove { click -= value; }
		}

		public event EventHandler<LongClickEventArgs> LongClick
		{
			add { longClick += value; hasLongClick = true; LongClickable = true; }
			remove { longClick -= value; }
		}

		public event EventHandler<TouchEventArgs> Touch;

		public event EventHandler<KeyEventArgs> KeyPress;

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		internal bool HasClickHandler => click != null;

		internal bool HasLongClickHandler => longClick != null;

		public virtual bool PerformClick()
		{
			if (click == null)
			{
				return false;
			}
			click(this, EventArgs.Empty);
			return true;
		}

		public virtual bool PerformLongClick()
		{
			if (longClick == null)
			{
				return false;
			}
			LongClickEventArgs e = new LongClickEventArgs(true);
			longClick(this, e);
			return e.Handled;
		}

		// A touch: the Touch event listener first, then OnTouchEvent (as View.dispatchTouchEvent).
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (Touch != null)
			{
				TouchEventArgs a = new TouchEventArgs(true, e);
				Touch(this, a);
				if (a.Handled)
				{
					return true;
				}
			}
			return OnTouchEvent(e);
		}

		// A key: the KeyPress listener first, then OnKeyDown/OnKeyUp (as View.dispatchKeyEvent).
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (KeyPress != null)
			{
				KeyEventArgs a = new KeyEventArgs(true, e.KeyCode, e);
				KeyPress(this, a);
				if (a.Handled)
				{
					return true;
				}
			}
			return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
		}

		// A press of 500 ms or more is a long click; when no listener takes it, it is a click (as View.onTouchEvent).
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Up && Enabled)
			{
				// The long click is decided only when the finger lifts, measured from DownTime to
				// EventTime. Android fires it while the press is still held.
				if (e.EventTime - e.DownTime >= 500 && PerformLongClick())
				{
					return true;
				}
				return PerformClick() || Clickable;
			}
			return Clickable || LongClickable;
		}

		public virtual bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if ((keyCode == Keycode.Enter || keyCode == Keycode.DpadCenter) && Enabled && hasClick)
			{
				return PerformClick();
			}
			return false;
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		protected virtual void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
		{
		}

		internal void PerformDraw(Canvas canvas) => OnDraw(canvas);

		internal void SetSize(int w, int h)
		{
			if (w != width || h != height)
			{
				int ow = width, oh = height;
				width = w;
				height = h;
				OnSizeChanged(w, h, ow, oh);
			}
		}

		internal void FocusChanged(bool gained)
		{
			// Always reports Forward and no previously focused rect, whereas Android passes the
			// real direction of the focus move.
			OnFocusChanged(gained, FocusSearchDirection.Forward, null);
			FocusChange?.Invoke(this, new FocusChangeEventArgs(gained));
		}

		// Asks the host to draw this view (OnDraw) on its next turn.
		public void Invalidate()
		{
			AndroidHost.Current.RequestDraw(this);
		}

		public void PostInvalidate()
		{
			AndroidHost.Current.RequestDraw(this);
		}

		public bool Post(Action action)
		{
			AndroidHost.Current.Post(action, 0);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			AndroidHost.Current.Post(action, delayMillis);
			return true;
		}

		public bool RequestFocus()
		{
			// Only visibility is checked here, and Focusable is not consulted. Android also
			// returns false for a view that is not focusable.
			if (Visibility != ViewStates.Visible)
			{
				return false;
			}
			AndroidHost.Current.SetFocus(this);
			return true;
		}

		public void ClearFocus()
		{
			if (IsFocused)
			{
				AndroidHost.Current.SetFocus(null, this);
			}
		}

		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			// The frame is always the whole screen here. On Android, the status bar and a shown
			// soft keyboard are taken out of it.
			outRect.Set(0, 0, AndroidHost.Current.ScreenWidth, AndroidHost.Current.ScreenHeight);
		}

		public View FindViewById(int id)
		{
			return FindViewTraversal(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		internal virtual View FindViewTraversal(int id)
		{
			return id == Id ? this : null;
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
			{
				Handled = handled;
				KeyCode = keyCode;
				Event = e;
			}

			public bool Handled { get; set; }

			public Keycode KeyCode { get; }

			public KeyEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}
	}

	public enum FocusSearchDirection
	{
		Backward = 1,
		Forward = 2,
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

		public int ChildCount => children.Count;

		public View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1);
		}

		public virtual void AddView(View child, int index)
		{
			if (child.parent != null)
			{
				throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
			}
			child.parent = this;
			// An index beyond the child count appends in this stub, where Android throws
			// IndexOutOfBoundsException.
			if (index < 0 || index > children.Count)
			{
				children.Add(child);
			}
			else
			{
				children.Insert(index, child);
			}
			AndroidHost.Current.ViewAdded(child);
		}

		public virtual void AddView(View child, LayoutParams p)
		{
			child.LayoutParameters = p;
			AddView(child, -1);
		}

		public virtual void RemoveView(View child)
		{
			if (children.Remove(child))
			{
				child.parent = null;
			}
		}

		public virtual void RemoveAllViews()
		{
			foreach (View v in children)
			{
				v.parent = null;
			}
			children.Clear();
		}

		internal override View FindViewTraversal(int id)
		{
			if (id == Id)
			{
				return this;
			}
			foreach (View v in children)
			{
				View f = v.FindViewTraversal(id);
				if (f != null)
				{
					return f;
				}
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
			{
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public MarginLayoutParams(LayoutParams source) : base(source)
			{
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }
		int GroupId { get; }
		string Title { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		bool IsChecked { get; }
		IMenuItem SetIcon(int iconRes);
		void SetShowAsAction(ShowAsAction actionEnum);
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetTitle(string title);
		IMenuItem SetCheckable(bool checkable);
		IMenuItem SetChecked(bool isChecked);
	}

	public interface IMenu : IJavaObject
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem Add(string title);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		int Size();
		void Clear();
		void RemoveItem(int id);
	}

	internal class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public int GroupId { get; set; }
		public int Order { get; set; }
		public string Title { get; set; }
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
		public bool IsCheckable { get; set; }
		public bool IsChecked { get; set; }
		public int Icon { get; set; }
		public ShowAsAction ShowAs { get; set; }

		public IMenuItem SetIcon(int iconRes)
		{
			Icon = iconRes;
			return this;
		}

		public void SetShowAsAction(ShowAsAction actionEnum)
		{
			ShowAs = actionEnum;
		}

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}

		public IMenuItem SetEnabled(bool enabled)
		{
			IsEnabled = enabled;
			return this;
		}

		public IMenuItem SetTitle(string title)
		{
			Title = title;
			return this;
		}

		public IMenuItem SetCheckable(bool checkable)
		{
			IsCheckable = checkable;
			return this;
		}

		public IMenuItem SetChecked(bool isChecked)
		{
			IsChecked = isChecked;
			return this;
		}
	}

	internal class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> items = new List<MenuItem>();

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			MenuItem m = new MenuItem { GroupId = groupId, ItemId = itemId, Order = order, Title = title };
			int i = items.Count;
			while (i > 0 && items[i - 1].Order > order)
			{
				i--;
			}
			items.Insert(i, m);
			return m;
		}

		public IMenuItem Add(string title)
		{
			return Add(0, 0, 0, title);
		}

		public IMenuItem FindItem(int id)
		{
			return items.Find(m => m.ItemId == id);
		}

		public IMenuItem GetItem(int index)
		{
			return items[index];
		}

		public int Size()
		{
			return items.Count;
		}

		public void Clear()
		{
			items.Clear();
		}

		public void RemoveItem(int id)
		{
			items.RemoveAll(m => m.ItemId == id);
		}
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Outside = 4,
		PointerDown = 5,
		PointerUp = 6,
		Mask = 255,
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float x, y;

		public MotionEvent(MotionEventActions action, float x, float y, long downTime, long eventTime)
		{
			Action = action;
			this.x = x;
			this.y = y;
			DownTime = downTime;
			EventTime = eventTime;
		}

		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			// metaState is dropped in this stub, while Android keeps it in the event's meta state.
			return new MotionEvent(action, x, y, downTime, eventTime);
		}

		public MotionEventActions Action { get; }

		public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

		public long DownTime { get; }

		public long EventTime { get; }

		public int PointerCount => 1;

		public float GetX()
		{
			return x;
		}

		public float GetY()
		{
			return y;
		}

		/// <summary>
		/// Raw coordinates equal the view-relative ones in this stub. On Android, RawX and RawY are
		/// screen coordinates, and GetX and GetY are offset to the view.
		/// </summary>
		public float RawX => x;

		public float RawY => y;
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
		Multiple = 2,
	}

	[Flags]
	public enum MetaKeyStates
	{
		None = 0,
		ShiftOn = 1,
		AltOn = 2,
		SymOn = 4,
		ShiftLeftOn = 64,
		AltLeftOn = 16,
		CtrlOn = 4096,
		CtrlLeftOn = 8192,
		CapsLockOn = 1048576,
		NumLockOn = 2097152,
	}

	public class KeyEvent : Java.Lang.Object
	{
		readonly int unicodeChar;

		public KeyEvent(KeyEventActions action, [GeneratedEnum] Keycode code)
		{
			Action = action;
			KeyCode = code;
			unicodeChar = DefaultChar(code, MetaKeyStates.None);
		}

		public KeyEvent(long downTime, long eventTime, KeyEventActions action, [GeneratedEnum] Keycode code, int repeat, MetaKeyStates metaState)
		{
			Action = action;
			KeyCode = code;
			RepeatCount = repeat;
			MetaState = metaState;
			DownTime = downTime;
			EventTime = eventTime;
			unicodeChar = DefaultChar(code, metaState);
		}

		// A key whose character is given (what the host types; Characters is set for ACTION_MULTIPLE).
		public KeyEvent(KeyEventActions action, Keycode code, MetaKeyStates metaState, int unicodeChar)
		{
			Action = action;
			KeyCode = code;
			MetaState = metaState;
			this.unicodeChar = unicodeChar;
		}

		/// <summary>
		/// deviceId and flags are ignored, so Flags stays None even for SoftKeyboard. Android keeps
		/// the flags passed in.
		/// </summary>
		public KeyEvent(long time, string characters, int deviceId, KeyEventFlags flags)
		{
			Action = KeyEventActions.Multiple;
			KeyCode = Keycode.Unknown;
			Characters = characters;
			DownTime = EventTime = time;
		}

		public KeyEventActions Action { get; }

		public Keycode KeyCode { get; }

		public int RepeatCount { get; }

		public MetaKeyStates MetaState { get; }

		public long DownTime { get; }

		public long EventTime { get; }

		public string Characters { get; }

		public KeyEventFlags Flags => KeyEventFlags.None;

		public int UnicodeChar => unicodeChar;

		public int GetUnicodeChar(MetaKeyStates metaState)
		{
			return DefaultChar(KeyCode, metaState) is int c && c != 0 ? c : unicodeChar;
		}

		public int GetUnicodeChar(int metaState)
		{
			return GetUnicodeChar((MetaKeyStates)metaState);
		}

		public char DisplayLabel => (char)char.ToUpperInvariant((char)DefaultChar(KeyCode, MetaKeyStates.None));

		public bool IsShiftPressed => (MetaState & MetaKeyStates.ShiftOn) != 0;

		public bool IsCtrlPressed => (MetaState & MetaKeyStates.CtrlOn) != 0;

		public bool IsAltPressed => (MetaState & MetaKeyStates.AltOn) != 0;

		public bool IsCapsLockOn => (MetaState & MetaKeyStates.CapsLockOn) != 0;

		public bool IsPrintingKey => unicodeChar != 0;

		public bool HasNoModifiers => (MetaState & (MetaKeyStates.ShiftOn | MetaKeyStates.CtrlOn | MetaKeyStates.AltOn)) == 0;

		/// <summary>
		/// A fixed US layout: caps lock is not applied and only shift changes a character. Android
		/// maps through the device's key character map and gives capitals with caps lock on.
		/// </summary>
		static int DefaultChar(Keycode code, MetaKeyStates meta)
		{
			bool shift = (meta & MetaKeyStates.ShiftOn) != 0;
			if (code >= Keycode.A && code <= Keycode.Z)
			{
				return (shift ? 'A' : 'a') + (code - Keycode.A);
			}
			if (code >= Keycode.Num0 && code <= Keycode.Num9)
			{
				return shift ? ")!@#$%^&*("[code - Keycode.Num0] : '0' + (code - Keycode.Num0);
			}
			switch (code)
			{
				case Keycode.Space: return ' ';
				case Keycode.Enter: return '\n';
				case Keycode.Tab: return '\t';
				case Keycode.Comma: return shift ? '<' : ',';
				case Keycode.Period: return shift ? '>' : '.';
				case Keycode.Minus: return shift ? '_' : '-';
				case Keycode.Equals: return shift ? '+' : '=';
				case Keycode.Slash: return shift ? '?' : '/';
				case Keycode.Semicolon: return shift ? ':' : ';';
				case Keycode.Apostrophe: return shift ? '"' : '\'';
				case Keycode.LeftBracket: return shift ? '{' : '[';
				case Keycode.RightBracket: return shift ? '}' : ']';
				case Keycode.Backslash: return shift ? '|' : '\\';
				case Keycode.Grave: return shift ? '~' : '`';
				case Keycode.At: return '@';
				case Keycode.Plus: return '+';
				case Keycode.Star: return '*';
				case Keycode.Pound: return '#';
			}
			return 0;
		}

		public override string ToString()
		{
			return "KeyEvent { action=" + Action + ", keyCode=" + KeyCode + ", metaState=" + MetaState + (Characters != null ? ", characters=" + Characters : "") + " }";
		}
	}

	[Flags]
	public enum KeyEventFlags
	{
		None = 0,
		SoftKeyboard = 2,
	}

	public enum Keycode
	{
		Unknown = 0, SoftLeft = 1, SoftRight = 2, Home = 3, Back = 4, Call = 5, Endcall = 6,
		Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
		Star = 17, Pound = 18, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
		VolumeUp = 24, VolumeDown = 25, Power = 26, Camera = 27, Clear = 28,
		A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, G = 35, H = 36, I = 37, J = 38, K = 39, L = 40, M = 41,
		N = 42, O = 43, P = 44, Q = 45, R = 46, S = 47, T = 48, U = 49, V = 50, W = 51, X = 52, Y = 53, Z = 54,
		Comma = 55, Period = 56, AltLeft = 57, AltRight = 58, ShiftLeft = 59, ShiftRight = 60, Tab = 61, Space = 62,
		Sym = 63, Explorer = 64, Envelope = 65, Enter = 66, Del = 67, Grave = 68, Minus = 69, Equals = 70,
		LeftBracket = 71, RightBracket = 72, Backslash = 73, Semicolon = 74, Apostrophe = 75, Slash = 76, At = 77,
		Num = 78, Headsethook = 79, Focus = 80, Plus = 81, Menu = 82, Notification = 83, Search = 84,
		PageUp = 92, PageDown = 93, Escape = 111, ForwardDel = 112, CtrlLeft = 113, CtrlRight = 114, CapsLock = 115,
		ScrollLock = 116, MetaLeft = 117, MetaRight = 118, Function = 119, Sysrq = 120, Break = 121,
		MoveHome = 122, MoveEnd = 123, Insert = 124, Forward = 125,
		F1 = 131, F2 = 132, F3 = 133, F4 = 134, F5 = 135, F6 = 136, F7 = 137, F8 = 138, F9 = 139, F10 = 140, F11 = 141, F12 = 142,
		NumLock = 143, Numpad0 = 144, Numpad1 = 145, Numpad2 = 146, Numpad3 = 147, Numpad4 = 148, Numpad5 = 149,
		Numpad6 = 150, Numpad7 = 151, Numpad8 = 152, Numpad9 = 153, NumpadDivide = 154, NumpadMultiply = 155,
		NumpadSubtract = 156, NumpadAdd = 157, NumpadDot = 158, NumpadComma = 159, NumpadEnter = 160,
	}

	public class Window : Java.Lang.Object
	{
		internal Window(object owner)
		{
		}

		public SoftInput SoftInputMode { get; private set; }

		public void SetSoftInputMode(SoftInput mode)
		{
			SoftInputMode = mode;
		}

		/// <summary>
		/// Both flag calls are empty in this stub, so KeepScreenOn and Fullscreen have no effect.
		/// Android applies them to the window.
		/// </summary>
		public void AddFlags(WindowManagerFlags flags)
		{
		}

		public void ClearFlags(WindowManagerFlags flags)
		{
		}
	}

	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 128,
		Fullscreen = 1024,
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	internal class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay => new Display();
	}

	public class Display : Java.Lang.Object
	{
		public int Width => AndroidHost.Current.ScreenWidth;

		public int Height => AndroidHost.Current.ScreenHeight;

		/// <summary>
		/// Rotation is guessed from the aspect ratio, taking portrait as the natural orientation.
		/// Android reports the rotation from the device's natural orientation, which may be
		/// landscape.
		/// </summary>
		public SurfaceOrientation Rotation => Width > Height ? SurfaceOrientation.Rotation90 : SurfaceOrientation.Rotation0;

		public void GetSize(Point outSize)
		{
			outSize.X = Width;
			outSize.Y = Height;
		}

		public void GetMetrics(DisplayMetrics outMetrics)
		{
			// Only the pixel size is filled. Android's getMetrics also sets density, scaled
			// density and dpi, which here keep whatever the instance held.
			outMetrics.WidthPixels = Width;
			outMetrics.HeightPixels = Height;
		}
	}

	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3,
	}

	public class ScaleGestureDetector : Java.Lang.Object
	{
		readonly IOnScaleGestureListener listener;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
		{
			this.listener = listener;
		}

		// One finger only on this host: never a pinch.
		public bool IsInProgress => false;

		public float ScaleFactor => 1f;

		public bool OnTouchEvent(MotionEvent e)
		{
			// Returns true without calling the listener, so OnScaleBegin, OnScale and OnScaleEnd
			// are never reached.
			return true;
		}

		public interface IOnScaleGestureListener : IJavaObject
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScale(ScaleGestureDetector detector)
			{
				return false;
			}

			public virtual bool OnScaleBegin(ScaleGestureDetector detector)
			{
				return true;
			}

			public virtual void OnScaleEnd(ScaleGestureDetector detector)
			{
			}
		}
	}

	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener listener;
		MotionEvent down;
		long lastUp = -1000;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			this.listener = listener;
		}

		// Recognises a long press (down held 500 ms or more before up) and a double tap (two ups within 300 ms).
		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action & MotionEventActions.Mask)
			{
				case MotionEventActions.Down:
					down = e;
					return listener.OnDown(e);
				case MotionEventActions.Up:
					if (down != null && e.EventTime - down.EventTime >= 500)
					{
						listener.OnLongPress(down);
						down = null;
						return true;
					}
					down = null;
					// The double tap is reported at the second up here, whereas Android calls
					// OnDoubleTap at the second down. Move and Cancel are not looked at, so a drag
					// still ends as a tap or long press.
					if (e.EventTime - lastUp <= 300 && listener is IOnDoubleTapListener dt)
					{
						lastUp = -1000;
						return dt.OnDoubleTap(e);
					}
					lastUp = e.EventTime;
					return listener.OnSingleTapUp(e);
			}
			return false;
		}

		public interface IOnGestureListener : IJavaObject
		{
			bool OnDown(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
			void OnLongPress(MotionEvent e);
		}

		public interface IOnDoubleTapListener : IJavaObject
		{
			bool OnDoubleTap(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
		{
			public virtual bool OnDown(MotionEvent e)
			{
				return false;
			}

			public virtual bool OnSingleTapUp(MotionEvent e)
			{
				return false;
			}

			public virtual void OnLongPress(MotionEvent e)
			{
			}

			public virtual bool OnDoubleTap(MotionEvent e)
			{
				return false;
			}
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		Unspecified = 0,
		ImeNull = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
		Previous = 7,
	}

	[Flags]
	public enum ShowFlags
	{
		None = 0,
		Implicit = 1,
		Forced = 2,
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2,
	}

	// The soft keyboard: the host types on a hardware one, so this only keeps whether it was asked to show.
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsShown { get; private set; }

		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
		{
			IsShown = !IsShown;
		}
	}
}
