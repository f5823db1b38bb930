// The stand-in device's side of the Android platform: resource ids <-> names, values (strings, arrays, dimens), layout and menu inflation from the app's Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public class Menu : IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    public class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get; set; } = true;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
    }

    class Attrs : Android.Util.IAttributeSet
    {
        readonly XElement _e;
        public Attrs(XElement e) { _e = e; }
        /// <summary>
        /// The namespace argument is ignored and the first attribute with that local name is used.
        /// Android's AttributeSet matches the namespace and the name together.
        /// </summary>
        public string GetAttributeValue(string ns, string name) => _e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
    }

    public static class Res
    {
        static readonly Dictionary<int, (string Kind, string Name)> ById = new Dictionary<int, (string, string)>();
        static readonly Dictionary<string, int> Exact = new Dictionary<string, int>();
        static readonly Dictionary<string, int> AnyCase = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        static readonly Dictionary<string, string[]> Arrays = new Dictionary<string, string[]>();
        static readonly Dictionary<string, string> Dimens = new Dictionary<string, string>();
        static readonly Dictionary<string, XElement> Xml = new Dictionary<string, XElement>();
        static readonly Dictionary<string, string> FrameworkStrings = new Dictionary<string, string> { ["android:Ok"] = "OK", ["android:Cancel"] = "Cancel", ["android:Yes"] = "Yes", ["android:No"] = "No" };
        static readonly string[] BuiltinLayouts = { "simplespinneritem", "simplelistitem1", "simplespinnerdropdownitem", "supportsimplespinnerdropdownitem" };
        static Dictionary<string, Type> _viewTypes;
        static string _dir;
        static int _nextId = 0x7f7f0000;

        static Res() => Register(typeof(Android.Resource), "android:");

        public static void Load(Type resourceType, string resourcesDir)
        {
            _dir = resourcesDir;
            Register(resourceType, "");
            foreach (var file in Directory.GetFiles(Path.Combine(resourcesDir, "values"), "*.xml"))
            {
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    var name = (string)e.Attribute("name");
                    switch (e.Name.LocalName)
                    {
                        case "string": Strings[name] = Unescape(e.Value); break;
                        case "string-array": case "array": case "integer-array": Arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray(); break;
                        case "dimen": Dimens[name] = e.Value.Trim(); break;
                    }
                }
            }
        }

        static void Register(Type resourceType, string prefix)
        {
            foreach (var nested in resourceType.GetNestedTypes())
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    Add(nested.Name == "Dimension" ? "dimen" : nested.Name.ToLowerInvariant(), prefix + f.Name, (int)f.GetValue(null));
        }

        static void Add(string kind, string name, int id)
        {
            ById[id] = (kind, name);
            Exact[kind + "/" + name] = id;
            AnyCase.TryAdd(kind + "/" + name, id);
            AnyCase.TryAdd(kind + "/" + Norm(name), id);
        }

        static string Norm(string name) => name.Replace("_", "").ToLowerInvariant();

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            else s = Regex.Replace(s, @"\s+", " ");
            s = Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
            return s;
        }

        public static int? IdOf(string kind, string name) =>
            Exact.TryGetValue(kind + "/" + name, out var id) || AnyCase.TryGetValue(kind + "/" + name, out id) ? id : (int?)null;

        public static string Name(int id) => ById.TryGetValue(id, out var r) ? r.Name : null;

        static (string Kind, string Name) Entry(int id) => ById.TryGetValue(id, out var r) ? r : throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));

        static T Lookup<T>(Dictionary<string, T> table, string name, string kind)
        {
            if (table.TryGetValue(name, out var v)) return v;
            var key = table.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            return key != null ? table[key] : throw new Android.Content.Res.Resources.NotFoundException(kind + " resource '" + name + "' is not in " + _dir);
        }

        public static string String(int id)
        {
            var name = Entry(id).Name;
            if (name.StartsWith("android:")) return FrameworkStrings.GetValueOrDefault(name, name.Substring(8));
            var value = Lookup(Strings, name, "string");
            return value.StartsWith("@string/") ? String(IdOf("string", value.Substring(8)) ?? 0) : value;
        }

        public static string[] StringArray(int id) => Lookup(Arrays, Entry(id).Name, "array");

        public static float Dimension(int id)
        {
            // The leading number is returned as written and its unit is dropped, so "16dp" and
            // "16sp" both give 16. Android's getDimension scales the value to pixels using the
            // display metrics.
            var m = Regex.Match(Lookup(Dimens, Entry(id).Name, "dimen"), @"^-?[\d.]+");
            return m.Success ? float.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }

        public static Android.Graphics.Drawables.Drawable Drawable(int id) => new Android.Graphics.Drawables.Drawable { Name = Entry(id).Name };

        static string Value(string v)
        {
            if (v == null || !v.StartsWith("@")) return v;
            var m = Regex.Match(v, @"^@(\+?android:)?(\w+)/(\w+)$");
            if (!m.Success) return v;
            int? id = m.Groups[1].Success ? IdOf(m.Groups[2].Value, "android:" + Norm(m.Groups[3].Value)) : IdOf(m.Groups[2].Value, m.Groups[3].Value);
            if (m.Groups[2].Value == "string") return id == null ? Lookup(Strings, m.Groups[3].Value, "string") : String(id.Value);
            return v;
        }

        static int RefId(string v)
        {
            var m = Regex.Match(v, @"^@\+?(android:)?id/(\w+)$");
            var name = m.Success ? (m.Groups[1].Success ? "android:" + Norm(m.Groups[2].Value) : m.Groups[2].Value) : v;
            var id = IdOf("id", name);
            if (id != null) return id.Value;
            Add("id", name, ++_nextId);
            return _nextId;
        }

        static XElement Load(string folder, string name)
        {
            var key = folder + "/" + name;
            if (Xml.TryGetValue(key, out var x)) return x;
            var dir = Path.Combine(_dir ?? "", folder);
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
            var file = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            return Xml[key] = file == null ? null : XDocument.Load(file).Root;
        }

        public static View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot)
        {
            var name = Entry(resource).Name;
            var xml = name.StartsWith("android:") ? null : Load("layout", name);
            View view;
            if (xml == null)
            {
                if (!BuiltinLayouts.Contains(Norm(name.Replace("android:", "")))) throw new Android.Content.Res.Resources.NotFoundException("layout '" + name + "' is not in " + _dir);
                view = new TextView(context) { Id = Android.Resource.Id.Text1 };
            }
            else if (xml.Name.LocalName == "merge")
            {
                // A merge layout is added to root here even when attachToRoot is false, and a null
                // root fails on AddView. Android's inflater throws an InflateException in both
                // cases.
                foreach (var child in xml.Elements()) root.AddView(Build(context, child));
                return root;
            }
            else view = Build(context, xml);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && (a.Name.NamespaceName == "" || a.Name.NamespaceName.EndsWith("/android")))?.Value;

        static int Size(string v)
        {
            // A missing width or height becomes -1 (match_parent) here, while Android's inflater
            // throws because layout_width and layout_height must be supplied. Numbers keep their
            // written value with no unit conversion, and wrap_content or any other word falls
            // through to -2.
            if (v == null || v == "match_parent" || v == "fill_parent") return -1;
            if (v.StartsWith("@dimen/")) return (int)Dimension(IdOf("dimen", v.Substring(7)) ?? 0);
            var m = Regex.Match(v, @"^-?[\d.]+");
            return m.Success ? (int)double.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture) : -2;
        }

        static View Build(Context context, XElement e)
        {
            View view;
            if (e.Name.LocalName == "include")
            {
                var layout = (string)e.Attribute("layout");
                view = Build(context, Load("layout", layout.Substring(layout.IndexOf('/') + 1)));
            }
            else
            {
                var type = ViewType(e.Name.LocalName) ?? throw new InvalidOperationException("no view class for <" + e.Name.LocalName + ">");
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
                try { view = (View)(ctor != null ? ctor.Invoke(new object[] { context, new Attrs(e) }) : Activator.CreateInstance(type, context)); }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Throw(ex.InnerException); throw; }
            }
            if (Attr(e, "id") is string id) view.Id = RefId(id);
            view.LayoutParameters = new ViewGroup.MarginLayoutParams(Size(Attr(e, "layout_width")), Size(Attr(e, "layout_height")));
            if (Attr(e, "visibility") is string vis) view.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (Attr(e, "enabled") == "false") view.Enabled = false;
            if (view is TextView tv)
            {
                if (Attr(e, "text") is string text) tv.Text = Value(text);
                if (Attr(e, "hint") is string hint) tv.Hint = Value(hint);
            }
            if (view is CompoundButton cb && Attr(e, "checked") == "true") cb.Checked = true;
            if (view is LinearLayout ll) ll.Orientation = Attr(e, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            if (view is Android.Support.V7.Widget.Toolbar bar && Attr(e, "title") is string title) bar.Title = Value(title);
            if (view is ProgressBar pb && Attr(e, "max") is string max) pb.Max = int.Parse(max);
            if (view is AdapterView av && Attr(e, "entries") is string entries)
                av.RawAdapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleSpinnerItem, Lookup(Arrays, entries.Substring(entries.IndexOf('/') + 1), "array"));
            if (view is ViewGroup group)
                foreach (var child in e.Elements()) group.AddView(Build(context, child));
            return view;
        }

        static Type ViewType(string name)
        {
            if (name == "view") name = "View";
            var candidates = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name };
            for (int pass = 0; pass < 2; pass++)
            {
                if (_viewTypes == null || pass == 1)
                    _viewTypes = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).Where(t => typeof(View).IsAssignableFrom(t) && t.FullName != null)
                        .GroupBy(t => t.FullName, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
                foreach (var c in candidates)
                    if (_viewTypes.TryGetValue(c, out var t)) return t;
            }
            return null;
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public static void InflateMenu(int menuRes, Menu menu)
        {
            var xml = Load("menu", Entry(menuRes).Name) ?? throw new Android.Content.Res.Resources.NotFoundException("menu '" + Entry(menuRes).Name + "' is not in " + _dir);
            foreach (var item in xml.Descendants().Where(d => d.Name.LocalName == "item"))
                menu.Items.Add(new MenuItem { ItemId = Attr(item, "id") is string id ? RefId(id) : 0, Title = Value(Attr(item, "title")), IsVisible = Attr(item, "visible") != "false" });
        }

        public static IEnumerable<View> Descendants(View view)
        {
            yield return view;
            if (view is ViewGroup g)
                foreach (var c in g.Children.ToArray())
                    foreach (var d in Descendants(c)) yield return d;
        }
    }
}
