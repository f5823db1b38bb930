// Stand-in for Android.Widget: widgets hold their state and raise their events; adapter views keep the rows their adapter makes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public enum ToastLength { Short = 0, Long = 1 }

    public enum LayoutRules { LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15 }

    public class Toast : Java.Lang.Object
    {
        string _text;
        /// <summary>
        /// The duration is ignored here, unlike Android, where Long keeps the toast on screen
        /// longer than Short.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast { _text = Res.String(resId) };
        public void Show() => Host.Toast(_text);
    }

    public class TextView : View
    {
        string _text = "";
        Java.Lang.ICharSequence _formatted;
        string _error;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = value ?? "";
                // Bindings hear of it first, as on Android, where ReactiveUI's text watcher is added when the view is bound.
                if (old != _text) OnPropertyChanged(nameof(Text));
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, old.Length, _text.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => _formatted;
            set { _formatted = value; Text = value?.ToString(); }
        }

        public string Hint { get; set; }
        public string Error => _error;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public float TextSize { get; set; }

        public void SetHint(int resid) { Hint = Res.String(resid); }
        public void SetError(string error, Drawable icon) { _error = error; OnPropertyChanged(nameof(Error)); }
        /// <summary>
        /// These setters keep nothing in this stub, while Android changes how the text is drawn.
        /// </summary>
        public void SetAllCaps(bool allCaps) { }
        public void SetTextColor(Color color) { }
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class CompoundButton : Button
    {
        bool _checked;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                OnPropertyChanged(nameof(Checked));
                if (value && this is RadioButton && Parent is RadioGroup group)
                    foreach (var other in group.Children.OfType<RadioButton>().Where(r => r != this)) other.Checked = false;
            }
        }

        public virtual void Toggle() { Checked = !Checked; }

        /// <summary>
        /// Returns true even when no click listener ran, unlike Android, whose CompoundButton
        /// returns whether a listener handled the click.
        /// </summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { Checked = true; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal string Image { get; set; }

        public virtual void SetImageBitmap(Bitmap bm) { Image = bm == null ? null : "bitmap"; }
        public virtual void SetImageDrawable(Drawable drawable) { Image = drawable?.ToString(); }
        public virtual void SetImageResource(int resId) { Image = Res.Name(resId); }
        /// <summary>
        /// Scale type and view bounds are dropped here, while Android uses them to size and place
        /// the image.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
        public void SetAdjustViewBounds(bool adjustViewBounds) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitCenter = new ScaleType();
            public static readonly ScaleType CenterCrop = new ScaleType();
            public static readonly ScaleType FitXy = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        int _progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int Max { get; set; } = 100;

        public int Progress
        {
            get => _progress;
            set => SetProgress(value, false);
        }

        internal void SetProgress(int value, bool fromUser)
        {
            value = Math.Max(0, Math.Min(Max, value));
            if (_progress == value) return;
            _progress = value;
            (this as SeekBar)?.RaiseProgressChanged(fromUser);
            OnPropertyChanged(nameof(Progress));
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        internal void RaiseProgressChanged(bool fromUser) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public class VideoView : View
    {
        public VideoView(Context context) : base(context) { }
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal string Video { get; private set; }
        public void SetVideoURI(Android.Net.Uri uri) { Video = uri?.ToString(); }
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
        public Space(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public Orientation Orientation { get; set; }
        public float WeightSum { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public GravityFlags Gravity { get; set; }
            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// Rules are not recorded in this stub, unlike Android, where AddRule stores the rule
            /// so that RelativeLayout positions the child by it.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int anchor) { }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        /// <summary>
        /// GetItem has a null default here, unlike Android's BaseAdapter, where it is abstract and
        /// each subclass must supply it.
        /// </summary>
        public virtual Java.Lang.Object GetItem(int position) => null;
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => JavaValue.Wrap(this[position]);
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context _context;
        readonly int _resource;
        readonly IList<T> _items;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { _context = context; _resource = textViewResourceId; _items = objects; }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects) { }

        public override int Count => _items.Count;
        public override Java.Lang.Object GetItem(int position) => JavaValue.Wrap(_items[position]);
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Res.Inflate(_context, _resource, parent, false);
            // A row with no TextView of its own is searched for its first descendant TextView,
            // unlike Android's ArrayAdapter, which throws when the resource is not a TextView and
            // no field id is given.
            var text = view as TextView ?? Res.Descendants(view).OfType<TextView>().First();
            text.Text = _items[position]?.ToString();
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        IAdapter _adapter;
        bool _dirty;
        int _selected = -1;
        int _reported = -1;
        internal readonly List<View> Rows = new List<View>();

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        internal IAdapter RawAdapter
        {
            get => _adapter;
            set
            {
                if (_adapter is BaseAdapter old) old.Changed -= DataChanged;
                _adapter = value;
                if (value is BaseAdapter b) b.Changed += DataChanged;
                Rows.Clear();
                if (this is AbsSpinner) { Select(-1); _reported = -1; }
                DataChanged();
            }
        }

        public int SelectedItemPosition => _selected;
        public Java.Lang.Object SelectedItem => _selected >= 0 && _selected < (_adapter?.Count ?? 0) ? _adapter.GetItem(_selected) : null;
        public View SelectedView { get { Layout(); return _selected >= 0 && _selected < Rows.Count ? Rows[_selected] : null; } }

        public virtual void SetSelection(int position)
        {
            Select(position);
            Looper.Post(Layout);
        }

        void Select(int position)
        {
            if (_selected == position) return;
            _selected = position;
            OnPropertyChanged(nameof(SelectedItemPosition));
        }

        void DataChanged()
        {
            _dirty = true;
            Looper.Post(Layout);
        }

        /// <summary>
        /// A row is built for every item, not only the ones on screen as ListView does on Android,
        /// and a row from before is reused only at its own position.
        /// </summary>
        internal void Layout()
        {
            int count = _adapter?.Count ?? 0;
            if (_dirty)
            {
                _dirty = false;
                var old = Rows.ToArray();
                Rows.Clear();
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        var row = _adapter.GetView(i, i < old.Length ? old[i] : null, this);
                        row.Parent = this;
                        Rows.Add(row);
                    }
                }
                catch (Exception e) { Host.Crash(e); }
            }
            if (!(this is AbsSpinner)) return;
            Select(count == 0 ? -1 : Math.Max(0, Math.Min(count - 1, _selected)));
            if (_selected == _reported) return;
            _reported = _selected;
            if (_selected >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, SelectedView, _selected, _adapter.GetItemId(_selected)));
            else NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
        }

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick?.Invoke(this, args);
            return args.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent) { Parent = parent; }
            public AdapterView Parent { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public T Adapter
        {
            get => (T)RawAdapter;
            set => RawAdapter = value;
        }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; } = 1;
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The style argument is ignored here, while Android applies it to the spinner.
        /// </summary>
        public Spinner(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
        public void SetGravity(GravityFlags gravity) { }
    }

    public class AutoCompleteTextView : EditText
    {
        IListAdapter _adapter;

        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter
        {
            get => _adapter;
            set { _adapter = value; DroppedDown = false; }
        }

        internal bool DroppedDown { get; private set; }
        /// <summary>
        /// Every adapter item is listed, with no filtering by the typed text, unlike Android, which
        /// filters suggestions through the adapter's filter as the user types.
        /// </summary>
        internal string[] Items => Enumerable.Range(0, _adapter?.Count ?? 0).Select(i => _adapter.GetItem(i)?.ToString()).ToArray();

        public void ShowDropDown() { DroppedDown = _adapter != null; }

        internal void Choose(int position)
        {
            DroppedDown = false;
            Text = Items[position];
            // The parent passed to listeners is null here, while Android passes the drop-down's
            // list view.
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, this, position, _adapter.GetItemId(position)));
        }
    }
}
