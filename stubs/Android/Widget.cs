// Stands in for Android.Widget: the widgets and adapters the app uses, keeping their state and raising their events.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		string text = "";
		float textSize = 14f * 3;

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual string Text
		{
			get { return text; }
			set
			{
				string old = text;
				text = value ?? "";
				// Listeners are told only when the text really changes, while Android's setText
				// notifies its text watchers on every call, even with the same text.
				if (old != text)
				{
					TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
					AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(text));
				}
			}
		}

		public string Hint { get; set; }

		public float TextSize
		{
			get { return textSize; }
			set { textSize = value; }
		}

		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

		public InputTypes InputType { get; set; } = InputTypes.ClassText;

		public ImeAction ImeOptions { get; set; }

		public PaintFlags PaintFlags { get; set; }

		public Color CurrentTextColor { get; private set; } = Color.Black;

		public Typeface Typeface { get; private set; }

		/// <summary>
		/// A new paint is made on each read here, so changes made to it are lost; Android returns
		/// the view's own paint, which it draws with.
		/// </summary>
		public TextPaint Paint => new TextPaint { TextSize = textSize, Flags = PaintFlags };

		public bool HorizontallyScrolling { get; private set; }

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		public event EventHandler<EditorActionEventArgs> EditorAction;

		/// <summary>
		/// The buffer type is ignored here, while Android uses it to choose the kind of text object
		/// it keeps.
		/// </summary>
		public void SetText(string text, BufferType type)
		{
			Text = text;
		}

		public void SetTextSize(ComplexUnitType unit, float size)
		{
			// Every unit but Px is scaled by a fixed 3 here, while Android converts sp, dp, pt, in
			// and mm through the display metrics.
			textSize = unit == ComplexUnitType.Px ? size : size * 3;
		}

		public void SetTextColor(Color color)
		{
			CurrentTextColor = color;
		}

		/// <summary>
		/// The style is dropped here, while Android applies it and fakes bold or italic when the
		/// typeface lacks them.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style)
		{
			Typeface = tf;
		}

		public void SetHorizontallyScrolling(bool whether)
		{
			HorizontallyScrolling = whether;
		}

		/// <summary>
		/// The body is empty here, while Android switches the view to one line with horizontal
		/// scrolling.
		/// </summary>
		public void SetSingleLine(bool singleLine)
		{
		}

		public void Append(string text)
		{
			Text = Text + text;
		}

		// The IME's action key: listeners first; an unhandled Next moves the focus on (as on Android).
		public virtual void OnEditorAction(ImeAction actionCode)
		{
			// Nothing here moves the focus or hides the keyboard when no listener handles the
			// action, as Android's onEditorAction does for Next and Done.
			EditorActionEventArgs e = new EditorActionEventArgs(true, actionCode, null);
			if (EditorAction != null)
			{
				EditorAction(this, e);
				if (e.Handled)
				{
					return;
				}
			}
		}

		public enum BufferType
		{
			Normal = 0,
			Spannable = 1,
			Editable = 2,
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
			{
				Handled = handled;
				ActionId = actionId;
				Event = e;
			}

			public bool Handled { get; set; }

			public ImeAction ActionId { get; }

			public KeyEvent Event { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
			Focusable = true;
			FocusableInTouchMode = true;
		}

		public EditText(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public int SelectionStart { get; private set; }

		public int SelectionEnd { get; private set; }

		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
				SelectionStart = SelectionEnd = base.Text.Length;
			}
		}

		public void SetSelection(int index)
		{
			SetSelection(index, index);
		}

		public void SetSelection(int start, int stop)
		{
			// Android's setSelection also takes start after stop (a backward selection) and throws
			// Java's IndexOutOfBoundsException; here start > stop throws, and as .NET's
			// IndexOutOfRangeException.
			if (start < 0 || stop > Text.Length || start > stop)
			{
				throw new IndexOutOfRangeException("setSpan (" + start + " ... " + stop + ") ends beyond length " + Text.Length);
			}
			SelectionStart = start;
			SelectionEnd = stop;
		}

		public void SelectAll()
		{
			SetSelection(0, Text.Length);
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class CompoundButton : Button
	{
		bool isChecked;

		public CompoundButton(Context context) : base(context)
		{
		}

		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked != value)
				{
					isChecked = value;
					CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
				}
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public void Toggle()
		{
			Checked = !Checked;
		}

		public override bool PerformClick()
		{
			Toggle();
			base.PerformClick();
			// Always true here, while Android's performClick returns whether a click listener ran.
			return true;
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}

		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context)
		{
		}

		public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public string TextOn { get; set; }

		public string TextOff { get; set; }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int ImageResource { get; private set; }

		public Bitmap ImageBitmap { get; private set; }

		public void SetImageResource(int resId)
		{
			ImageResource = resId;
			ImageBitmap = null;
		}

		public void SetImageBitmap(Bitmap bm)
		{
			ImageBitmap = bm;
			ImageResource = 0;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
			Focusable = true;
		}

		public ImageButton(Context context, IAttributeSet attrs) : this(context)
		{
		}
	}

	public class ProgressBar : View
	{
		int progress;

		public ProgressBar(Context context) : base(context)
		{
		}

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// Setting Max here leaves Progress as it was, while Android's setMax lowers a progress
		/// above the new maximum.
		/// </summary>
		public int Max { get; set; } = 100;

		public virtual int Progress
		{
			get { return progress; }
			set { SetProgress(value, false); }
		}

		internal virtual void SetProgress(int value, bool fromUser)
		{
			progress = Math.Max(0, Math.Min(Max, value));
		}
	}

	public class SeekBar : ProgressBar
	{
		public SeekBar(Context context) : base(context)
		{
		}

		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		// A change by the app or by the user's drag (fromUser) tells the listeners, as on Android.
		internal override void SetProgress(int value, bool fromUser)
		{
			int old = Progress;
			base.SetProgress(value, fromUser);
			if (Progress != old)
			{
				ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
			}
		}

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
			{
				SeekBar = seekBar;
				Progress = progress;
				FromUser = fromUser;
			}

			public SeekBar SeekBar { get; }
			public int Progress { get; }
			public bool FromUser { get; }
		}
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Orientation Orientation { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float weight) : base(width, height)
			{
				Weight = weight;
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}

			public float Weight { get; set; }
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}

		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
		bool IsEnabled(int position);
	}

	public interface ISpinnerAdapter : IAdapter
	{
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event EventHandler Changed;

		protected BaseAdapter()
		{
		}

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual bool IsEnabled(int position)
		{
			return true;
		}

		public virtual bool HasStableIds => false;

		public virtual void NotifyDataSetChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// This raises the same Changed event as NotifyDataSetChanged, while Android tells an
		/// invalidated data set apart from a changed one.
		/// </summary>
		public virtual void NotifyDataSetInvalidated()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }

		public override Java.Lang.Object GetItem(int position)
		{
			object o = this[position];
			return o as Java.Lang.Object ?? (o == null ? null : new Java.Lang.Boxed(o));
		}
	}

	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
		Multiple = 2,
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public const int InvalidPosition = -1;

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal abstract IAdapter RawAdapter { get; }

		public int SelectedItemPosition { get; private set; } = -1;

		public int Count => RawAdapter?.Count ?? 0;

		public Java.Lang.Object GetItemAtPosition(int position)
		{
			return RawAdapter?.GetItem(position);
		}

		public virtual bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null)
			{
				return false;
			}
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		public bool PerformItemLongClick(View view, int position, long id)
		{
			if (ItemLongClick == null)
			{
				return false;
			}
			ItemLongClickEventArgs e = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick(this, e);
			return e.Handled;
		}

		public virtual void SetSelection(int position)
		{
			if (position != SelectedItemPosition)
			{
				SelectedItemPosition = position;
				ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, RawAdapter?.GetItemId(position) ?? position));
			}
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : ItemClickEventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
			{
			}
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public abstract T Adapter { get; set; }

		internal override IAdapter RawAdapter => Adapter;
	}

	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		IListAdapter adapter;
		readonly HashSet<int> checkedPositions = new HashSet<int>();
		internal readonly Dictionary<int, View> rows = new Dictionary<int, View>();

		protected AbsListView(Context context) : base(context)
		{
		}

		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public override IListAdapter Adapter
		{
			get { return adapter; }
			set
			{
				adapter = value;
				rows.Clear();
				checkedPositions.Clear();
			}
		}

		public ChoiceMode ChoiceMode { get; set; }

		public int CheckedItemPosition
		{
			get
			{
				if (ChoiceMode == ChoiceMode.Single && checkedPositions.Count == 1)
				{
					foreach (int p in checkedPositions)
					{
						return p;
					}
				}
				return -1;
			}
		}

		public int CheckedItemCount => checkedPositions.Count;

		public bool IsItemChecked(int position)
		{
			return checkedPositions.Contains(position);
		}

		public void SetItemChecked(int position, bool value)
		{
			if (ChoiceMode == ChoiceMode.None)
			{
				return;
			}
			if (ChoiceMode == ChoiceMode.Single && value)
			{
				checkedPositions.Clear();
			}
			if (value)
			{
				checkedPositions.Add(position);
			}
			else
			{
				checkedPositions.Remove(position);
			}
		}

		public void ClearChoices()
		{
			checkedPositions.Clear();
		}

		// Scrolls only as far as the row then shows (the rows that fit the list's height show at once).
		public void SmoothScrollToPosition(int position)
		{
			int shown = Math.Max(1, Height / RowHeight);
			if (position < FirstVisiblePosition || position >= FirstVisiblePosition + shown)
			{
				// The move is made at once here, with no animation.
				FirstVisiblePosition = Math.Max(0, position < FirstVisiblePosition ? position : position - shown + 1);
			}
		}

		public int FirstVisiblePosition { get; private set; }

		// Rows stand one under another, RowHeight pixels each, from the first visible one.
		internal const int RowHeight = 150;

		public int PointToPosition(int x, int y)
		{
			int p = FirstVisiblePosition + y / RowHeight;
			return y >= 0 && p < Count ? p : InvalidPosition;
		}

		// A click on a row: the choice mode's check first, then the ItemClick listeners (as AbsListView.performItemClick).
		public override bool PerformItemClick(View view, int position, long id)
		{
			if (ChoiceMode == ChoiceMode.Multiple)
			{
				SetItemChecked(position, !IsItemChecked(position));
			}
			else if (ChoiceMode == ChoiceMode.Single)
			{
				SetItemChecked(position, true);
			}
			return base.PerformItemClick(view, position, id) || ChoiceMode != ChoiceMode.None;
		}

		// The row view of a position, made by the adapter's GetView (each row's old view is given back for reuse).
		public View GetRowView(int position)
		{
			View old;
			rows.TryGetValue(position, out old);
			View v = adapter.GetView(position, old, this);
			rows[position] = v;
			return v;
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
		}

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public bool ItemsCanFocus { get; set; }

		public override void SetSelection(int position)
		{
			SmoothScrollToPosition(position);
			base.SetSelection(position);
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public class Toast : Java.Lang.Object
	{
		readonly string text;

		Toast(string text)
		{
			this.text = text;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(text);
		}

		public void Show()
		{
			AndroidHost.Current.ShowToast(text);
		}
	}
}
