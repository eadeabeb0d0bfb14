// Stand-in for Android's activities, dialogs, preference screens and media player (not the real
// platform): the device (Android.Host.Device) keeps their windows in a stack and shows the top
// one as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
    }

    public class Application : Context
    {
        private static readonly Application _device = new Application();

        /// <summary>The device's context.</summary>
        public static Context Context => _device;
    }

    public class Activity : Context
    {
        private readonly HashSet<View> _contextMenuViews = new HashSet<View>();

        public Activity()
        {
            Root = new WindowRoot(this);
        }

        internal WindowRoot Root { get; }

        internal UiThread UiThread { get; set; }

        public bool IsFinishing { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void PerformCreate() => OnCreate(null);

        /// <summary>The old content leaves the window (OnDetachedFromWindow), the new one joins it.</summary>
        public void SetContentView(View view)
        {
            Root.RemoveAllViews();
            if (view != null) Root.AddView(view);
        }

        public virtual void Finish() => Device.Finish(this);

        /// <summary>Back key: finishes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        /// <summary>OnCreate runs again on this activity, right after the current work.</summary>
        public void Recreate() => Device.Recreate(this);

        /// <summary>Runs at once on the UI thread, else is posted there.</summary>
        public void RunOnUiThread(Action action)
        {
            var ui = UiThread ?? Device.CurrentUiThread;
            if (ui == null || ui.IsCurrent) action();
            else ui.Post(_ => action(), null);
        }

        public void RegisterForContextMenu(View view)
        {
            if (view != null) _contextMenuViews.Add(view);
        }

        /// <summary>For a registered view: OnCreateContextMenu fills a menu that the device shows on top.</summary>
        public void OpenContextMenu(View view)
        {
            if (view == null || !_contextMenuViews.Contains(view)) return;
            var menu = new ContextMenu();
            // The menu info is always null here. Android passes an AdapterContextMenuInfo when the
            // view is an AdapterView such as a list.
            OnCreateContextMenu(menu, view, null);
            if (menu.Items.Count > 0) Device.ShowMenu(this, menu);
        }

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
        }

        public virtual bool OnContextItemSelected(IMenuItem item) => false;
    }

    internal sealed class ContextMenu : Java.Lang.Object, IContextMenu
    {
        internal string HeaderTitle { get; private set; }

        internal List<MenuItem> Items { get; } = new List<MenuItem>();

        public IContextMenu SetHeaderTitle(string title)
        {
            HeaderTitle = title;
            return this;
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(groupId, itemId, order, title);
            Items.Add(item);
            return item;
        }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        internal sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int groupId, int itemId, int order, string title)
            {
                GroupId = groupId;
                ItemId = itemId;
                Order = order;
                Title = title ?? string.Empty;
            }

            public int GroupId { get; }
            public int ItemId { get; }
            public int Order { get; }
            public string Title { get; }
        }
    }

    public class Dialog : Java.Lang.Object
    {
        private bool _created;
        private bool _canceled;

        public Dialog(Context context)
        {
            Context = context;
            Root = new WindowRoot(context);
        }

        public Context Context { get; }

        public Window Window { get; } = new Window();

        internal WindowRoot Root { get; }

        internal string Title { get; private set; }

        internal bool Cancelable { get; private set; } = true;

        public bool IsShowing { get; internal set; }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>The first Show runs OnCreate; the dialog then stays on top until dismissed.</summary>
        public void Show()
        {
            if (!Device.IsOnUiThread)
            {
                Device.Post(Show);
                return;
            }
            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }
            if (IsShowing) return;
            _canceled = false;
            Device.ShowDialog(this);
        }

        /// <summary>Leaves the screen and raises DismissEvent; nothing when not showing.</summary>
        public virtual void Dismiss()
        {
            if (!Device.IsOnUiThread)
            {
                Device.Post(Dismiss);
                return;
            }
            if (!IsShowing) return;
            Device.RemoveDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raises CancelEvent (once per showing), then dismisses.</summary>
        public void Cancel()
        {
            if (!Device.IsOnUiThread)
            {
                Device.Post(Cancel);
                return;
            }
            if (!_canceled)
            {
                _canceled = true;
                CancelEvent?.Invoke(this, EventArgs.Empty);
            }
            Dismiss();
        }

        /// <summary>Back key: cancels when cancelable.</summary>
        public virtual void OnBackPressed()
        {
            if (Cancelable) Cancel();
        }

        public void SetTitle(string title) => SetTitle(title == null ? null : new Java.Lang.String(title));

        public void SetTitle(int titleId) => SetTitle(Context.Resources.GetString(titleId));

        public virtual void SetTitle(Java.Lang.ICharSequence title) => Title = title?.ToString();

        public void SetContentView(View view)
        {
            Root.RemoveAllViews();
            if (view != null) Root.AddView(view);
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            if (@params != null) Root.AddView(view, @params);
            else Root.AddView(view);
        }

        /// <summary>
        /// Always reports success and turns nothing on, whatever the feature id. Android returns
        /// whether the requested feature is supported and enables it.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// The flag has no effect in this stub. Android uses it to cancel the dialog when the user
        /// touches outside it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }
    }

    /// <summary>Title, message, custom view and buttons; a button runs its handler, then dismisses.</summary>
    public class AlertDialog : Dialog
    {
        private string _message;
        private View _view;
        private string _positiveText, _negativeText;
        private EventHandler<DialogClickEventArgs> _positive, _negative;

        protected internal AlertDialog(Context context) : base(context)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (!string.IsNullOrEmpty(_message)) layout.AddView(new TextView(Context) { Text = _message });
            if (_view != null) layout.AddView(_view);
            if (_positiveText != null || _negativeText != null)
            {
                var buttons = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
                if (_negativeText != null) buttons.AddView(MakeButton(_negativeText, _negative, -2));
                if (_positiveText != null) buttons.AddView(MakeButton(_positiveText, _positive, -1));
                layout.AddView(buttons);
            }
            SetContentView(layout);
        }

        private Button MakeButton(string text, EventHandler<DialogClickEventArgs> handler, int which)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
            };
            return button;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private string _title, _message, _positiveText, _negativeText;
            private View _view;
            private bool _cancelable = true;
            private EventHandler<DialogClickEventArgs> _positive, _negative;

            public Builder(Context context) => _context = context;

            private string Text(int resId) => _context.Resources.GetString(resId);

            public Builder SetTitle(string title) { _title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(Text(titleId));
            public Builder SetMessage(string message) { _message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(Text(messageId));
            public Builder SetView(View view) { _view = view; return this; }
            public Builder SetCancelable(bool cancelable) { _cancelable = cancelable; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _positiveText = text ?? string.Empty;
                _positive = handler;
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Text(textId), handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _negativeText = text ?? string.Empty;
                _negative = handler;
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Text(textId), handler);

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context)
                {
                    _message = _message,
                    _view = _view,
                    _positiveText = _positiveText,
                    _negativeText = _negativeText,
                    _positive = _positive,
                    _negative = _negative,
                };
                if (_title != null) dialog.SetTitle(_title);
                dialog.SetCancelable(_cancelable);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.Preferences
{
    using Android.App;

    /// <summary>Shows one check box per CheckBoxPreference, bound to the default shared preferences.</summary>
    public class PreferenceActivity : Activity
    {
        private LinearLayout _list;

        /// <summary>
        /// Takes an id from the layout class as well as the xml class, and reads the file straight
        /// from the Resources folder. Android inflates an XML resource only.
        /// </summary>
        public void AddPreferencesFromResource(int preferencesResId)
        {
            var res = Resources;
            var name = res.NameOf("layout", preferencesResId) ?? res.NameOf("xml", preferencesResId)
                ?? throw new Android.Content.Res.Resources.NotFoundException($"Preference resource ID #0x{preferencesResId:x}");
            var path = new[] { "layout", "xml" }.Select(d => System.IO.Path.Combine(res.ResourcesFolder, d, name + ".xml")).FirstOrDefault(System.IO.File.Exists)
                ?? throw new Android.Content.Res.Resources.NotFoundException("No file for preference resource " + name);
            if (_list == null)
            {
                _list = new LinearLayout(this) { Orientation = Orientation.Vertical };
                var scroll = new ScrollView(this);
                scroll.AddView(_list);
                SetContentView(scroll);
            }
            AddPreferences(XDocument.Load(path).Root);
        }

        private void AddPreferences(XElement group)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var prefs = Device.Preferences;
            foreach (var e in group.Elements())
            {
                var title = ResolveText((string)e.Attribute(android + "title"));
                var key = (string)e.Attribute(android + "key");
                var kind = e.Name.LocalName;
                if ((kind == "CheckBoxPreference" || kind == "SwitchPreference") && key != null)
                {
                    // Only the literal text true counts as a true default. A default given as a
                    // resource reference such as @bool/name reads as false here, whereas Android
                    // resolves the reference.
                    var defaultValue = (string)e.Attribute(android + "defaultValue") == "true";
                    // As on a device, a preference shown without a stored value stores its default.
                    if (!prefs.Contains(key)) prefs.Edit().PutBoolean(key, defaultValue).Apply();
                    var box = new CheckBox(this) { Text = title ?? key, Checked = prefs.GetBoolean(key, defaultValue) };
                    box.CheckedChange += (s, args) => prefs.Edit().PutBoolean(key, args.IsChecked).Apply();
                    _list.AddView(box);
                }
                else
                {
                    // Elements such as EditTextPreference or ListPreference show only their title,
                    // and their children are searched for more preferences. Android shows them as
                    // preferences the user can edit.
                    if (title != null) _list.AddView(new TextView(this) { Text = title });
                    AddPreferences(e);
                }
            }
        }

        private string ResolveText(string value)
        {
            if (value == null || !value.StartsWith("@string/")) return value;
            var name = value.Substring("@string/".Length);
            return Resources.GetStringByName(name) ?? value;
        }
    }
}

namespace Android.Media
{
    /// <summary>No audio: Start prints "sound: &lt;raw resource name&gt;", then Completion is raised.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private readonly string _name;

        private MediaPlayer(string name) => _name = name;

        /// <summary>
        /// Never returns null: an id with no raw resource name still gives a player named by its
        /// hex id, for example 255 gives #0xff. Android's MediaPlayer.create returns null when the
        /// player can't be created.
        /// </summary>
        public static MediaPlayer Create(Context context, int resid)
            => new MediaPlayer((context?.Resources ?? Device.Resources).NameOf("raw", resid) ?? $"#0x{resid:x}");

        public event EventHandler Completion;

        public void Start()
        {
            Device.Print("sound: " + _name);
            Device.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Does nothing, and Start still works afterwards. Android frees the native player here,
        /// and using the player after that throws.
        /// </summary>
        public void Release()
        {
        }
    }
}
