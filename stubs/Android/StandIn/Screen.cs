// The stand-in device's side of the Android platform: the screen as text (activity, view tree, list rows, menu, dialogs, loading, toasts, outside apps).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Screen
    {
        internal static View ActiveRoot() => Host.Windows.Count > 0 ? Host.Windows.Last().ContentView : Host.Top?.ContentView;

        internal static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible) yield break;
            yield return view;
            if (view is AdapterView list)
            {
                list.Layout();
                foreach (var row in list.Rows.ToArray())
                    foreach (var v in Visible(row)) yield return v;
            }
            else if (view is ViewGroup group)
                foreach (var child in group.Children.ToArray())
                    foreach (var v in Visible(child)) yield return v;
        }

        static bool Interactive(View v) => v is EditText || v is Button || v is ImageButton || v is AdapterView || v is SeekBar;

        static bool InRow(View v)
        {
            for (var p = v.Parent; p != null; p = p.Parent) if (p is AdapterView) return true;
            return false;
        }

        internal static List<View> Numbered(View root) => Visible(root).Where(v => Res.Name(v.Id) == null && Interactive(v) && !InRow(v)).ToList();

        internal static string RowText(View row) => string.Join(" | ", Visible(row).Select(v =>
            v is CompoundButton c ? (c.Checked ? "[x] " : "[ ] ") + c.Text
            : v is TextView t && t.Text != "" ? "\"" + t.Text + "\""
            : (v is Button || v is ImageButton) && Res.Name(v.Id) != null ? "<" + Res.Name(v.Id) + ">"
            : v is ImageView i && Res.Name(v.Id) != null && i.Image != null && Res.IdOf("drawable", i.Image) != null ? "(" + i.Image + ")"
            : null).Where(s => s != null));

        public static string Dump() => Looper.Run(Text);

        static string Short(string text) => text.Length > 200 ? text.Substring(0, 200) + "…" : text;

        static string Text()
        {
            var sb = new StringBuilder();
            var a = Host.Top;
            if (a == null) sb.AppendLine("== (no activity: the app is closed)");
            else
            {
                var title = (a as AppCompatActivity)?.SupportActionBar.Title ?? a.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
                sb.AppendLine("== " + a.GetType().Name + (title == null ? "" : " \"" + title + "\""));
                Tree(sb, a.ContentView, 1, Host.Windows.Count == 0 ? Numbered(a.ContentView) : null);
                var items = a.OptionsMenu?.Items.Where(i => i.IsVisible).Select(i => (Res.Name(i.ItemId) ?? "?") + " \"" + i.Title + "\"").ToList() ?? new List<string>();
                if ((a as AppCompatActivity)?.SupportActionBar.HomeAsUp == true) items.Insert(0, "up");
                if (items.Count > 0) sb.AppendLine("menu: " + string.Join(" | ", items));
            }
            foreach (var w in Host.Windows.ToArray())
            {
                sb.AppendLine("-- dialog" + (w.Title == null ? "" : " \"" + w.Title + "\"") + (w.Message == null ? "" : ": " + w.Message));
                Tree(sb, w.ContentView, 1, w == Host.Windows.Last() ? Numbered(w.ContentView) : null);
                var options = w.Options;
                if (w is AlertDialog alert && alert.CheckedItems != null)
                    options = options.Select((o, i) => i < alert.CheckedItems.Length ? (alert.CheckedItems[i] ? "[x] " : "[ ] ") + o : o).ToArray();
                if (options.Length > 0) sb.AppendLine("options: " + string.Join(" | ", options));
            }
            if (Host.Loading != null) sb.AppendLine("loading: " + Host.Loading);
            if (Host.Outside != null) sb.AppendLine("outside app: " + Host.Outside.What + (Host.Outside.WantsFile ? " (waiting: hand it a file, or go back)" : " (go back to return)"));
            foreach (var note in Host.TakeNotes()) sb.AppendLine(note);
            return sb.ToString();
        }

        static void Tree(StringBuilder sb, View v, int depth, List<View> numbered)
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            var name = Res.Name(v.Id);
            int n = numbered?.IndexOf(v) ?? -1;
            var label = name ?? (n >= 0 ? "#" + (n + 1) : "-");
            var type = v.GetType().Name;
            var off = v.Enabled ? "" : " (disabled)";
            string line = null;
            switch (v)
            {
                case AdapterView list:
                    list.Layout();
                    var rows = list.Rows.Select(RowText).ToList();
                    if (list is AbsSpinner)
                    {
                        var pos = list.SelectedItemPosition;
                        sb.Append(' ', depth * 2).AppendLine(label + ": " + type + " = " + (pos >= 0 && pos < rows.Count ? rows[pos] : "(none)") + " [" + pos + "]" + off + " of: " + string.Join(" / ", rows));
                        return;
                    }
                    sb.Append(' ', depth * 2).AppendLine(label + ": " + type + " (" + rows.Count + " rows)" + off);
                    for (int i = 0; i < rows.Count; i++) sb.Append(' ', depth * 2 + 2).AppendLine("[" + i + "] " + rows[i]);
                    return;
                case CompoundButton c:
                    line = label + ": " + type + (c.Checked ? " [x] " : " [ ] ") + "\"" + c.Text + "\"";
                    break;
                case AutoCompleteTextView auto:
                    line = label + ": " + type + " \"" + auto.Text + "\"" + (auto.DroppedDown ? " dropdown: " + string.Join(" / ", auto.Items.Select((s, i) => "[" + i + "] " + s)) : "");
                    break;
                case TextView t:
                    if (name == null && n < 0 && t.Text == "") return;
                    line = label + ": " + type + " \"" + Short(t.Text) + "\"" + (t.Text == "" && t.Hint != null ? " (hint: " + t.Hint + ")" : "") + (t.Error != null ? " [error: " + t.Error + "]" : "") + (t.Background is Android.Graphics.Drawables.PaintDrawable bg ? " (background " + bg + ")" : "");
                    break;
                case ImageView img:
                    if (name != null || n >= 0) line = label + ": " + type + (img.Image == null ? "" : " (" + img.Image + ")");
                    break;
                case ProgressBar bar:
                    line = label + ": " + type + " " + bar.Progress + "/" + bar.Max;
                    break;
                case VideoView video:
                    line = label + ": " + type + " (" + (video.Video ?? "no video") + ")";
                    break;
                case OxyPlot.Xamarin.Android.PlotView plot:
                    line = label + ": " + type + string.Concat(plot.Model?.Series.Select(s => " " + Series(s)) ?? new string[0]);
                    break;
                case DrawerLayout drawer:
                    line = label + ": " + type + (drawer.Open ? " (open)" : " (closed)");
                    break;
                default:
                    if (name != null && !(v is Android.Support.V7.Widget.Toolbar)) line = label + ": " + type;
                    break;
            }
            if (line != null) { sb.Append(' ', depth * 2).AppendLine(line + off); depth++; }
            if (v is ViewGroup g)
                foreach (var child in g.Children.ToArray()) Tree(sb, child, depth, numbered);
        }

        static string Series(OxyPlot.Series.Series s) => s switch
        {
            OxyPlot.Series.PieSeries pie => "pie[" + string.Join(", ", pie.Slices.Select(x => x.Label + "=" + x.Value)) + "]",
            OxyPlot.Series.BarSeries bar => "bars[" + string.Join(", ", bar.Items.Select(x => x.Value)) + "]",
            _ => s.GetType().Name
        };
    }
}
