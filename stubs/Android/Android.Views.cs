// Stand-in for Android.Views: a view tree in memory whose changing properties report through INotifyPropertyChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80, Center = 17 }

    [Flags]
    public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 16, AdjustPan = 32 }

    public enum WindowFeatures { NoTitle = 1 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum Keycode { Back = 4, Enter = 66, Del = 67 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class Window : Java.Lang.Object
    {
        public SoftInput SoftInputMode { get; private set; }
        public void SetSoftInputMode(SoftInput mode) { SoftInputMode = mode; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu) => Res.InflateMenu(menuRes, (Menu)menu);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;
        internal LayoutInflater(Context context) { _context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Res.Inflate(_context, resource, root, attachToRoot);
    }

    public class View : Java.Lang.Object, INotifyPropertyChanged
    {
        ViewStates _visibility;
        bool _enabled = true;
        IOnClickListener _clickListener;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyle) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) { }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;
        public event EventHandler<ViewAttachedToWindowEventArgs> ViewAttachedToWindow;

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public bool LongClickable { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public Resources Resources => Resources.Instance;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        internal bool Attached { get; private set; }
        internal bool Clickable => Click != null || _clickListener != null;

        public ViewStates Visibility
        {
            get => _visibility;
            set { if (_visibility != value) { _visibility = value; OnPropertyChanged(nameof(Visibility)); } }
        }

        public bool Enabled
        {
            get => _enabled;
            set { if (_enabled != value) { _enabled = value; OnPropertyChanged(nameof(Enabled)); } }
        }

        public static View Inflate(Context context, int resource, ViewGroup root) => Res.Inflate(context, resource, root, root != null);

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        public void SetOnClickListener(IOnClickListener listener) { _clickListener = listener; }

        public virtual bool PerformClick()
        {
            if (!Clickable) return false;
            Click?.Invoke(this, EventArgs.Empty);
            _clickListener?.OnClick(this);
            return true;
        }

        public bool RequestFocus() { Host.Focus(this); return true; }
        public bool RequestFocusFromTouch() => RequestFocus();
        internal void RaiseFocusChange(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        internal bool RaiseKeyPress(KeyEvent e)
        {
            var args = new KeyEventArgs(false, e.KeyCode, e);
            KeyPress?.Invoke(this, args);
            return args.Handled;
        }

        internal virtual void Attach()
        {
            if (Attached) return;
            Attached = true;
            ViewAttachedToWindow?.Invoke(this, new ViewAttachedToWindowEventArgs(this));
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        /// <summary>
        /// Android's default measures from the suggested minimum size and the measure specs; this
        /// stub always measures 0 by 0.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(0, 0);
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }

        public void SetBackgroundColor(Color color) { Background = new PaintDrawable(color); }
        public void SetBackgroundResource(int resid) { Background = resid == 0 ? null : Res.Drawable(resid); }
        /// <summary>
        /// Padding is ignored here and never stored.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        public interface IOnClickListener { void OnClick(View v); }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        public class ViewAttachedToWindowEventArgs : EventArgs
        {
            public ViewAttachedToWindowEventArgs(View attachedView) { AttachedView = attachedView; }
            public View AttachedView { get; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        public void AddView(View child, LayoutParams @params) { child.LayoutParameters = @params; AddView(child); }

        public virtual void AddView(View child)
        {
            // Android throws when the child already has a parent; this stub quietly moves the
            // child from its old parent to this one.
            child.Parent?.RemoveView(child);
            child.Parent = this;
            child.LayoutParameters ??= new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            Children.Add(child);
            if (Attached) child.Attach();
        }

        public void RemoveView(View child)
        {
            if (Children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var c in Children) c.Parent = null;
            Children.Clear();
        }

        internal override View Find(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children)
            {
                var v = c.Find(id);
                if (v != null) return v;
            }
            return null;
        }

        internal override void Attach()
        {
            base.Attach();
            foreach (var c in Children.ToArray()) c.Attach();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }
}
