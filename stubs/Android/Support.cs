// Stand-in for the Android support libraries (V4 ContextCompat/DrawerLayout/SwipeRefreshLayout, V7 AppCompat, Toolbar, CardView, AlertDialog).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => Res.Drawable(id);
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal bool Open { get; private set; }
        /// <summary>
        /// The drawerView argument is ignored and one flag stands for every drawer. Android's
        /// DrawerLayout opens the drawer it is given and tracks each drawer separately.
        /// </summary>
        public void OpenDrawer(View drawerView) { Open = true; }
        public void CloseDrawers() { Open = false; }
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler Refresh;
        public bool Refreshing { get; set; }
        internal void RaiseRefresh() { Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        string _title;
        internal Android.Support.V7.Widget.Toolbar Toolbar;
        internal bool HomeAsUp;
        public string Title
        {
            get => _title;
            set { _title = value; if (Toolbar != null) Toolbar.Title = value; }
        }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { HomeAsUp = showHomeAsUp; }
        /// <summary>
        /// Does nothing here, while Android's ActionBar changes its display options to show or hide
        /// the home element.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome) { }
    }

    public class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar { get; } = new ActionBar();
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { SupportActionBar.Toolbar = toolbar; }
    }

    public class AlertDialog : Android.App.Dialog
    {
        internal string Text;
        internal string[] Items;
        internal bool[] CheckedItems;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;
        internal IDialogInterfaceOnClickListener ItemsListener;
        internal EventHandler<DialogMultiChoiceClickEventArgs> MultiChoiceHandler;
        internal readonly List<(string Label, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();

        internal AlertDialog(Context context) : base(context) { }

        internal override string Message => Text;
        internal override string[] Options => (Items ?? new string[0]).Concat(Buttons.Select(b => b.Label)).ToArray();

        internal override void Answer(string text)
        {
            int i = Match(text), n = Items?.Length ?? 0;
            if (i < n && CheckedItems != null)
            {
                CheckedItems[i] = !CheckedItems[i];
                MultiChoiceHandler?.Invoke(this, new DialogMultiChoiceClickEventArgs(i, CheckedItems[i]));
                return;
            }
            Dismiss();
            if (i < n)
            {
                ItemsHandler?.Invoke(this, new DialogClickEventArgs(i));
                ItemsListener?.OnClick(this, i);
            }
            else Buttons[i - n].Handler?.Invoke(this, new DialogClickEventArgs(Buttons[i - n].Which));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetTitle(int titleId) { _dialog.Title = Res.String(titleId); return this; }
            public Builder SetMessage(string message) { _dialog.Text = message; return this; }
            /// <summary>
            /// The cancelable flag is ignored. Android's builder uses it to decide whether back or
            /// a touch outside may cancel the dialog.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetView(View view) { _dialog.ContentView = view; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { _dialog.Items = items; _dialog.ItemsHandler = handler; return this; }
            public Builder SetItems(string[] items, IDialogInterfaceOnClickListener listener) { _dialog.Items = items; _dialog.ItemsListener = listener; return this; }
            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler) { _dialog.Items = items; _dialog.CheckedItems = checkedItems ?? new bool[items.Length]; _dialog.MultiChoiceHandler = handler; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -1, handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(Res.String(textId), -1, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -2, handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(Res.String(textId), -2, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -3, handler);
            /// <summary>
            /// Every call returns the one dialog this builder filled in. Android's Builder.create
            /// makes a new dialog on each call.
            /// </summary>
            public AlertDialog Create() => _dialog;
            public AlertDialog Show() { _dialog.Show(); return _dialog; }

            Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Add((text, which, handler));
                return this;
            }
        }
    }
}
