// Stand-in for Android's contexts, intents, resources and shared preferences (not the real
// platform): resource ids come from the app's Resource class, resource files from the Resources/
// folder beside the app's assembly, and preferences from an XML file in the device's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Host;
using Android.Util;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WindowService = "window";

        public virtual Resources Resources => Device.Resources;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Java.IO.File FilesDir => new Java.IO.File(Device.FilesFolder);

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);

        /// <summary>
        /// Gives the window manager only, and every other service name gives null. Android returns
        /// the matching system service, such as the layout inflater for layout_inflater.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == WindowService ? Device.WindowManager : null;

        /// <summary>The named activity is created, put on top and its OnCreate run, right after the current work.</summary>
        public virtual void StartActivity(Intent intent) => Device.StartActivity(intent);
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type)
        {
            PackageContext = packageContext;
            ActivityType = type;
        }

        internal Context PackageContext { get; }

        internal Type ActivityType { get; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        /// <summary>-1 for the positive button, -2 for the negative one.</summary>
        public int Which { get; }
    }

    /// <summary>
    /// Offers only booleans, ints and strings. Unlike Android's SharedPreferences, there are no
    /// longs, floats, string sets, GetAll or change-listener registration. The editor also has no
    /// Clear.
    /// </summary>
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : Android.Runtime.IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    /// <summary>The default preferences, kept in Android's map format in &lt;dataFolder&gt;/shared_prefs.xml.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly object _lock = new object();
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        private string _path;

        public void Load(string path)
        {
            var values = new Dictionary<string, object>();
            if (path != null && File.Exists(path))
            {
                // Only boolean, int and string entries are read. Long, float and set entries,
                // which Android writes in the same map format, are skipped.
                foreach (var e in XDocument.Load(path).Root.Elements())
                {
                    var name = (string)e.Attribute("name");
                    if (name == null) continue;
                    var v = (string)e.Attribute("value");
                    switch (e.Name.LocalName)
                    {
                        case "boolean": values[name] = v == "true"; break;
                        case "int": values[name] = int.Parse(v, CultureInfo.InvariantCulture); break;
                        case "string": values[name] = e.Value; break;
                    }
                }
            }
            lock (_lock)
            {
                _path = path;
                _values = values;
            }
        }

        public bool Contains(string key)
        {
            lock (_lock) return _values.ContainsKey(key);
        }

        private T Get<T>(string key, T defValue)
        {
            lock (_lock)
            {
                if (!_values.TryGetValue(key, out var v)) return defValue;
                if (v is T t) return t;
                throw new InvalidCastException($"Preference {key} holds a {v.GetType().Name}, not a {typeof(T).Name}");
            }
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public string GetString(string key, string defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private void Apply(Dictionary<string, object> puts, HashSet<string> removes)
        {
            lock (_lock)
            {
                foreach (var key in removes) _values.Remove(key);
                foreach (var kv in puts)
                {
                    if (kv.Value == null) _values.Remove(kv.Key);
                    else _values[kv.Key] = kv.Value;
                }
                if (_path == null) return;
                var map = new XElement("map", _values.OrderBy(x => x.Key, StringComparer.Ordinal).Select(kv =>
                    kv.Value is bool b ? new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false"))
                    : kv.Value is int i ? new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i.ToString(CultureInfo.InvariantCulture)))
                    : new XElement("string", new XAttribute("name", kv.Key), kv.Value.ToString())));
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                var temp = _path + ".tmp";
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(temp);
                File.Move(temp, _path, true);
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _puts = new Dictionary<string, object>();
            private readonly HashSet<string> _removes = new HashSet<string>();

            public Editor(SharedPreferences owner) => _owner = owner;

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            private ISharedPreferencesEditor Put(string key, object value)
            {
                lock (_puts) _puts[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                lock (_puts) _removes.Add(key);
                return this;
            }

            /// <summary>Saved at once, as Commit.</summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (_puts)
                {
                    _owner.Apply(_puts, _removes);
                    _puts.Clear();
                    _removes.Clear();
                }
                // Always reports true. A failed write throws here instead of giving the false that
                // Android's commit returns.
                return true;
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }

        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    /// <summary>The device's one set of resources: strings and raw files in the configured locale.</summary>
    public class Resources : Java.Lang.Object
    {
        private readonly object _lock = new object();
        private Java.Util.Locale _locale = Java.Util.Locale.DeviceDefault;
        private Assembly _appAssembly;
        private Dictionary<string, Dictionary<int, string>> _names;
        private readonly Dictionary<string, Dictionary<string, string>> _strings = new Dictionary<string, Dictionary<string, string>>();

        internal Resources()
        {
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics
        {
            Density = Device.Density,
            ScaledDensity = Device.Density,
            WidthPixels = Device.ScreenWidth,
            HeightPixels = Device.ScreenHeight,
        };

        /// <summary>A copy: changes take effect through UpdateConfiguration.</summary>
        public Configuration Configuration
        {
            // Each read builds a new object holding only the locale. Android instead returns the
            // resources' own configuration, with screen, orientation and other fields filled in.
            get { lock (_lock) return new Configuration { Locale = _locale }; }
        }

        /// <summary>
        /// Only the locale is taken from config, and metrics is ignored. Android also applies the
        /// given display metrics. A null config or locale falls back to Locale.Default.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            lock (_lock) _locale = config?.Locale ?? Java.Util.Locale.Default;
        }

        public string GetString(int id)
        {
            var name = NameOf("string", id) ?? throw NotFound("String", id);
            return GetStringByName(name) ?? throw NotFound("String", id);
        }

        public string GetString(int id, params object[] formatArgs) => JavaFormat(GetString(id), formatArgs);

        /// <summary>
        /// Returns a plain string, because element text drops inline tags: &lt;b&gt;Hi&lt;/b&gt;
        /// gives Hi. Android's getText keeps such markup as styled text.
        /// </summary>
        public string GetText(int id) => GetString(id);

        /// <summary>Opens raw/&lt;name&gt;.* (raw-&lt;language&gt; first).</summary>
        public Stream OpenRawResource(int id)
        {
            var name = NameOf("raw", id) ?? throw NotFound("Raw", id);
            foreach (var folder in LocaleFolders("raw"))
            {
                var dir = Path.Combine(ResourcesFolder, folder);
                if (!Directory.Exists(dir)) continue;
                var file = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                    .FirstOrDefault(f => Path.GetFileName(f) == name || Path.GetFileNameWithoutExtension(f) == name);
                if (file != null) return File.OpenRead(file);
            }
            throw NotFound("Raw", id);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        private static NotFoundException NotFound(string kind, int id)
            => new NotFoundException($"{kind} resource ID #0x{id:x}");

        internal void Reset(Assembly appAssembly)
        {
            lock (_lock)
            {
                _appAssembly = appAssembly;
                _names = null;
                _strings.Clear();
                _locale = Java.Util.Locale.Default;
            }
        }

        internal string ResourcesFolder
        {
            get
            {
                var asm = _appAssembly ?? FindResourceType()?.Assembly;
                var dir = asm != null && !string.IsNullOrEmpty(asm.Location) ? Path.GetDirectoryName(asm.Location) : AppContext.BaseDirectory;
                var folder = Path.Combine(dir, "Resources");
                return Directory.Exists(folder) ? folder : Path.Combine(AppContext.BaseDirectory, "Resources");
            }
        }

        private Type FindResourceType()
        {
            IEnumerable<Assembly> assemblies = _appAssembly != null
                ? new[] { _appAssembly }
                : AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);
            foreach (var asm in assemblies)
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var found = types.FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("String") != null);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The name of an id in one of the Resource class's nested classes (string, raw, drawable, layout).</summary>
        internal string NameOf(string kind, int id)
        {
            lock (_lock)
            {
                if (_names == null)
                {
                    _names = new Dictionary<string, Dictionary<int, string>>();
                    var type = FindResourceType();
                    foreach (var nested in type?.GetNestedTypes() ?? new Type[0])
                    {
                        var map = new Dictionary<int, string>();
                        foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (f.FieldType != typeof(int)) continue;
                            var value = (int)(f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null));
                            map.TryAdd(value, f.Name);
                        }
                        _names[nested.Name.ToLowerInvariant()] = map;
                    }
                }
                return _names.TryGetValue(kind, out var m) && m.TryGetValue(id, out var name) ? name : null;
            }
        }

        private IEnumerable<string> LocaleFolders(string kind)
        {
            Java.Util.Locale locale;
            lock (_lock) locale = _locale;
            var languages = new List<string> { locale.Language };
            if (locale.Language == "iw") languages.Add("he");
            if (locale.Language == "in") languages.Add("id");
            foreach (var lang in languages.Where(l => l.Length > 0))
            {
                if (locale.Country.Length > 0) yield return $"{kind}-{lang}-r{locale.Country}";
                yield return $"{kind}-{lang}";
            }
            yield return kind;
        }

        /// <summary>A string in values-&lt;language&gt;/strings.xml of the configured locale, else values/.</summary>
        internal string GetStringByName(string name)
        {
            foreach (var folder in LocaleFolders("values"))
            {
                if (LoadStrings(folder).TryGetValue(name, out var s)) return s;
            }
            return null;
        }

        private Dictionary<string, string> LoadStrings(string folder)
        {
            lock (_lock)
            {
                if (_strings.TryGetValue(folder, out var cached)) return cached;
                var map = new Dictionary<string, string>();
                var path = Path.Combine(ResourcesFolder, folder, "strings.xml");
                if (File.Exists(path))
                {
                    foreach (var e in XDocument.Load(path, LoadOptions.PreserveWhitespace).Root.Elements("string"))
                    {
                        var key = (string)e.Attribute("name");
                        if (key != null) map[key] = DecodeString(e.Value);
                    }
                }
                _strings[folder] = map;
                return map;
            }
        }

        /// <summary>Android's rules: surrounding quotes keep the text as is, else white space
        /// collapses; then \n, \t, \', \", \\ and \@ are decoded.</summary>
        private static string DecodeString(string raw)
        {
            var s = raw.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            else s = Regex.Replace(s, @"\s+", " ");
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    var c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>Java's %s, %d, %1$s ... as .NET's {0}; a string with {0} is formatted as it is.</summary>
        private static string JavaFormat(string format, object[] args)
        {
            if (args == null || args.Length == 0) return format;
            if (format.Contains('%'))
            {
                int next = 0;
                // Flags, width, precision and the conversion letter are dropped, so each specifier
                // prints its argument in .NET's default form. For example, %1$.2f with 3.14159
                // gives 3.14159, and %x with 255 gives 255, where Java gives 3.14 and ff.
                format = Regex.Replace(format.Replace("{", "{{").Replace("}", "}}"),
                    @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([a-zA-Z%])",
                    m => m.Groups[2].Value == "%" ? "%"
                        : m.Groups[2].Value == "n" ? "\n"
                        : "{" + (m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++) + "}");
            }
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
            => Device.Preferences;
    }
}
