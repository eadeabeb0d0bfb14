// Stand-in for an Android device (not the real platform): its UI thread, its window stack and its
// host part (Android.Host.Device), which starts the app, shows the top window as text and taps,
// types and presses back for a person at a terminal or for tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    /// <summary>
    /// The UI thread: one thread working through a queue, and the SynchronizationContext of the
    /// work it runs, so an await in UI code resumes there. A posted item that throws is printed
    /// and recorded; the thread keeps running.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext
    {
        private sealed class WorkItem
        {
            public SendOrPostCallback Callback;
            public object State;
            public ManualResetEventSlim Done;
            public ExceptionDispatchInfo Error;
        }

        private readonly BlockingCollection<WorkItem> _queue = new BlockingCollection<WorkItem>();
        private readonly Thread _thread;
        private volatile bool _stopped;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "Android UI thread" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(new WorkItem { Callback = d, State = state });

        /// <summary>Runs the work on the UI thread and waits for it; its exception is thrown here.</summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            var item = new WorkItem { Callback = d, State = state, Done = new ManualResetEventSlim() };
            if (!Enqueue(item)) throw new InvalidOperationException("The device has been restarted; this UI thread has stopped.");
            item.Done.Wait();
            item.Error?.Throw();
        }

        private bool Enqueue(WorkItem item)
        {
            lock (_queue)
            {
                if (_stopped) return false;
                _queue.Add(item);
                return true;
            }
        }

        /// <summary>Work posted from now on is dropped.</summary>
        public void Stop()
        {
            lock (_queue)
            {
                _stopped = true;
                _queue.CompleteAdding();
            }
        }

        private void Loop()
        {
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                // After a restart, work posted to this thread is dropped; waiting senders still run.
                if (_stopped && item.Done == null) continue;
                SetSynchronizationContext(this);
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception ex)
                {
                    if (item.Done != null) item.Error = ExceptionDispatchInfo.Capture(ex);
                    else Device.ReportError(ex);
                }
                finally
                {
                    item.Done?.Set();
                }
            }
        }
    }

    /// <summary>The root view of a window (an activity's content, a dialog, a menu).</summary>
    internal sealed class WindowRoot : FrameLayout
    {
        public WindowRoot(Context context) : base(context)
        {
        }

        public void AttachWindow() => DispatchAttachedToWindow();

        public void DetachWindow() => DispatchDetachedFromWindow();
    }

    /// <summary>One window of the device's stack.</summary>
    internal sealed class DeviceWindow
    {
        public Activity Owner;
        public WindowRoot Root;
        public Dialog Dialog;
        public ContextMenu Menu;

        public bool IsActivity => Dialog == null && Menu == null;

        public string Header
            => Dialog != null ? (string.IsNullOrEmpty(Dialog.Title) ? "== dialog ==" : $"== dialog: {OneLine(Dialog.Title)} ==")
            : Menu != null ? (string.IsNullOrEmpty(Menu.HeaderTitle) ? "== menu ==" : $"== menu: {OneLine(Menu.HeaderTitle)} ==")
            : $"== {Owner.GetType().Name} ==";

        internal static string OneLine(string text)
            => string.Join(" / ", Regex.Split(text ?? string.Empty, "\r\n|\r|\n").Select(l => l.Trim()).Where(l => l.Length > 0));
    }

    /// <summary>
    /// The device, seen from the host: it starts the app's launcher activity, shows the top window
    /// as text (Screen), taps, types and presses back, and prints what the app prints (toasts,
    /// logs, sounds, errors) to Output and to Printed.
    /// </summary>
    public static class Device
    {
        internal const int ScreenWidth = 1080;
        internal const int ScreenHeight = 1920;
        internal const float Density = 2.625f;

        private static readonly object _startLock = new object();
        private static readonly object _printLock = new object();
        private static readonly object _windowLock = new object();
        private static readonly List<string> _printed = new List<string>();
        private static readonly List<Exception> _errors = new List<Exception>();
        private static readonly List<DeviceWindow> _windows = new List<DeviceWindow>();
        private static TextWriter _output;
        private static volatile UiThread _ui;

        internal static readonly Resources Resources = new Resources();
        internal static readonly SharedPreferences Preferences = new SharedPreferences();
        internal static readonly Java.Lang.Object WindowManager = new WindowManagerImpl();

        private sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }

        /// <summary>Where the device prints; Console.Out (as it is at the time) unless set.</summary>
        public static TextWriter Output
        {
            get => _output ?? Console.Out;
            set => _output = value;
        }

        /// <summary>Everything printed so far (toast:, log, sound:, error: lines), as a snapshot.</summary>
        public static IReadOnlyList<string> Printed
        {
            get { lock (_printLock) return _printed.ToArray(); }
        }

        /// <summary>The exceptions that escaped work on the UI thread, as a snapshot.</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (_printLock) return _errors.ToArray(); }
        }

        /// <summary>Forgets Printed and Errors.</summary>
        public static void ClearPrinted()
        {
            lock (_printLock)
            {
                _printed.Clear();
                _errors.Clear();
            }
        }

        public static string DataFolder { get; private set; }

        internal static string FilesFolder
        {
            get
            {
                var folder = Path.Combine(DataFolder ?? Path.Combine(Path.GetTempPath(), "android-device"), "files");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>The top activity, or null when none is running.</summary>
        public static Activity CurrentActivity
        {
            get { lock (_windowLock) return _windows.LastOrDefault(w => w.IsActivity)?.Owner; }
        }

        internal static UiThread CurrentUiThread => _ui;

        internal static bool IsOnUiThread => _ui == null || _ui.IsCurrent;

        internal static void Print(string line)
        {
            lock (_printLock)
            {
                _printed.Add(line);
                try
                {
                    var output = Output;
                    output.WriteLine(line);
                    output.Flush();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        internal static void ReportError(Exception ex)
        {
            lock (_printLock) _errors.Add(ex);
            Print("error: " + ex.Message);
            Print(ex.GetType().FullName + Environment.NewLine + ex.StackTrace);
        }

        /// <summary>Posts to the UI thread; runs at once when the device is not started.</summary>
        internal static void Post(Action action)
        {
            var ui = _ui;
            if (ui == null) action();
            else ui.Post(_ => action(), null);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void RunOnUi(Action action) => RunOnUi<object>(() =>
        {
            action();
            return null;
        });

        /// <summary>Runs the function on the UI thread and returns its result.</summary>
        public static T RunOnUi<T>(Func<T> func)
        {
            var ui = _ui;
            if (ui == null) return func();
            T result = default;
            ui.Send(_ => result = func(), null);
            return result;
        }

        /// <summary>
        /// (Re)starts the device: closes what runs (a restart in the same process), uses the data
        /// folder (files/ and shared_prefs.xml), resets the locale to English, creates TActivity on
        /// a new UI thread and returns once its OnCreate has run.
        /// </summary>
        public static void Start<TActivity>(string dataFolder) where TActivity : Activity, new()
        {
            lock (_startLock)
            {
                var old = _ui;
                if (old != null)
                {
                    try { old.Send(_ => CloseAll(), null); }
                    catch (InvalidOperationException) { }
                    old.Stop();
                }
                DataFolder = Path.GetFullPath(dataFolder);
                Directory.CreateDirectory(Path.Combine(DataFolder, "files"));
                Java.Util.Locale.Default = Java.Util.Locale.DeviceDefault;
                Resources.Reset(typeof(TActivity).Assembly);
                Preferences.Load(Path.Combine(DataFolder, "shared_prefs.xml"));
                var ui = new UiThread();
                _ui = ui;
                ui.Send(_ => Launch(new TActivity()), null);
            }
        }

        private static void CloseAll()
        {
            List<DeviceWindow> windows;
            lock (_windowLock)
            {
                windows = _windows.ToList();
                _windows.Clear();
            }
            for (int i = windows.Count - 1; i >= 0; i--) CloseWindow(windows[i]);
        }

        /// <summary>Detaches the window's views; a dialog stops showing, an activity is finished.</summary>
        private static void CloseWindow(DeviceWindow w)
        {
            if (w.Dialog != null) w.Dialog.IsShowing = false;
            if (w.IsActivity) w.Owner.IsFinishing = true;
            w.Root.DetachWindow();
        }

        private static void Launch(Activity activity)
        {
            activity.UiThread = _ui;
            var w = new DeviceWindow { Owner = activity, Root = activity.Root };
            lock (_windowLock) _windows.Add(w);
            w.Root.AttachWindow();
            activity.PerformCreate();
        }

        internal static void StartActivity(Intent intent)
        {
            var type = intent?.ActivityType ?? throw new ArgumentNullException(nameof(intent));
            if (!typeof(Activity).IsAssignableFrom(type)) throw new ArgumentException(type + " is not an activity");
            Post(() => Launch((Activity)Activator.CreateInstance(type)));
        }

        internal static void Finish(Activity activity)
        {
            if (!IsOnUiThread)
            {
                Post(() => Finish(activity));
                return;
            }
            List<DeviceWindow> closing;
            lock (_windowLock)
            {
                closing = _windows.Where(w => w.Owner == activity).ToList();
                _windows.RemoveAll(w => w.Owner == activity);
            }
            activity.IsFinishing = true;
            for (int i = closing.Count - 1; i >= 0; i--) CloseWindow(closing[i]);
        }

        internal static void Recreate(Activity activity)
        {
            Post(() =>
            {
                if (activity.IsFinishing) return;
                List<DeviceWindow> closing;
                lock (_windowLock)
                {
                    closing = _windows.Where(w => w.Owner == activity && !w.IsActivity).ToList();
                    _windows.RemoveAll(closing.Contains);
                }
                for (int i = closing.Count - 1; i >= 0; i--) CloseWindow(closing[i]);
                activity.Root.RemoveAllViews();
                activity.PerformCreate();
            });
        }

        /// <summary>Puts the window above the last window of its activity (the top one when that activity is on top).</summary>
        private static void AddAbove(Activity owner, DeviceWindow w)
        {
            lock (_windowLock)
            {
                if (owner == null || owner.IsFinishing)
                    throw new InvalidOperationException("Unable to add window -- token is not valid; is your activity running?");
                var index = _windows.FindLastIndex(x => x.Owner == owner);
                _windows.Insert(index + 1, w);
            }
            w.Root.AttachWindow();
        }

        internal static void ShowDialog(Dialog dialog)
        {
            var owner = dialog.Context as Activity ?? CurrentActivity;
            AddAbove(owner, new DeviceWindow { Owner = owner, Root = dialog.Root, Dialog = dialog });
            dialog.IsShowing = true;
        }

        internal static void RemoveDialog(Dialog dialog)
        {
            DeviceWindow w;
            lock (_windowLock)
            {
                w = _windows.FirstOrDefault(x => x.Dialog == dialog);
                if (w != null) _windows.Remove(w);
            }
            dialog.IsShowing = false;
            if (w != null) w.Root.DetachWindow();
        }

        internal static void ShowMenu(Activity activity, ContextMenu menu)
        {
            var root = new WindowRoot(activity);
            var w = new DeviceWindow { Owner = activity, Root = root, Menu = menu };
            var list = new LinearLayout(activity) { Orientation = Orientation.Vertical };
            foreach (var item in menu.Items.OrderBy(i => i.Order))
            {
                var line = new TextView(activity) { Text = item.Title };
                line.Click += (s, e) =>
                {
                    CloseMenu(w);
                    activity.OnContextItemSelected(item);
                };
                list.AddView(line);
            }
            root.AddView(list);
            AddAbove(activity, w);
        }

        private static void CloseMenu(DeviceWindow w)
        {
            lock (_windowLock) _windows.Remove(w);
            w.Root.DetachWindow();
        }

        private static DeviceWindow TopWindow
        {
            get { lock (_windowLock) return _windows.LastOrDefault(); }
        }

        private sealed class Line
        {
            public View View;
            public string Label;
            public string Text;
        }

        /// <summary>The top window: its lines, and the clickable views in number order.</summary>
        private static string Render(out List<Line> clickables)
        {
            var list = new List<Line>();
            clickables = list;
            var w = TopWindow;
            if (w == null) return "== no window ==" + Environment.NewLine;
            var sb = new StringBuilder();
            sb.AppendLine(w.Header);
            void Walk(View v)
            {
                if (v.Visibility != ViewStates.Visible || v.Alpha <= 0f) return;
                var text = ShownText(v, out var label);
                var clickable = v.HasClickHandler || v is Button || v is EditText;
                if (label != null || clickable)
                {
                    label ??= "<" + v.GetType().Name + ">";
                    var line = new Line { View = v, Label = label, Text = text ?? label };
                    if (clickable)
                    {
                        list.Add(line);
                        sb.Append('[').Append(list.Count).Append("] ");
                    }
                    sb.Append(label);
                    if (v.Selected) sb.Append(" (selected)");
                    if (v.Animation != null && v.Animation.IsRunning && v.Animation.RepeatCount == global::Android.Views.Animations.Animation.Infinite) sb.Append(" (pulsing)");
                    if (!v.Enabled) sb.Append(" (disabled)");
                    sb.AppendLine();
                }
                if (v is ViewGroup g)
                    foreach (var child in g.ChildrenSnapshot()) Walk(child);
            }
            Walk(w.Root);
            return sb.ToString();
        }

        /// <summary>What a view shows: label is the whole shown form, the return value its bare text.</summary>
        private static string ShownText(View v, out string label)
        {
            label = null;
            string text = null;
            if (v is TextView tv)
            {
                text = DeviceWindow.OneLine(tv.Text);
                if (text.Length == 0) text = null;
                if (v is CompoundButton cb) label = (cb.Checked ? "[x] " : "[ ] ") + (text ?? string.Empty);
                else if (v is EditText) label = text ?? $"({DeviceWindow.OneLine(tv.Hint)})";
                else label = text;
            }
            else if (v is ImageView iv && iv.ImageResource != 0)
            {
                text = label = "[image: " + (v.Resources.NameOf("drawable", iv.ImageResource) ?? $"#0x{iv.ImageResource:x}") + "]";
            }
            if (label == null && !string.IsNullOrEmpty(v.ContentDescription)) text = label = DeviceWindow.OneLine(v.ContentDescription);
            return text;
        }

        /// <summary>
        /// The top window as text: a header line (== ActivityName ==, == dialog: title ==,
        /// == menu: header ==), then a line per visible view that shows something, clickable ones
        /// numbered [n] from 1.
        /// </summary>
        public static string Screen() => RunOnUi(() => Render(out _));

        private static Line Find(List<Line> clickables, string textOrNumber)
        {
            var key = (textOrNumber ?? string.Empty).Trim();
            if (int.TryParse(key, out var n))
            {
                if (n >= 1 && n <= clickables.Count) return clickables[n - 1];
            }
            else
            {
                var found = clickables.FirstOrDefault(l => l.Text == key || l.Label == key)
                    ?? clickables.FirstOrDefault(l => l.Label.Contains(key, StringComparison.Ordinal))
                    ?? clickables.FirstOrDefault(l => l.Label.Contains(key, StringComparison.OrdinalIgnoreCase));
                if (found != null) return found;
            }
            throw new InvalidOperationException($"Nothing to tap for \"{key}\" on the screen:{Environment.NewLine}{Render(out _)}");
        }

        /// <summary>Taps the numbered clickable view, or the first whose text equals (then contains) the text.
        /// A disabled view ignores the tap. Returns once the click handler has run.</summary>
        public static void Tap(string textOrNumber) => RunOnUi(() =>
        {
            Render(out var clickables);
            var line = Find(clickables, textOrNumber);
            if (line.View.Enabled) line.View.PerformClick();
        });

        /// <summary>Types the text into the numbered view (an EditText), replacing its text.</summary>
        public static void Type(int number, string text) => RunOnUi(() =>
        {
            Render(out var clickables);
            var line = Find(clickables, number.ToString());
            if (!(line.View is EditText edit)) throw new InvalidOperationException($"[{number}] is not a text field");
            edit.Text = text;
        });

        /// <summary>The back key: the top menu closes, else the top dialog's OnBackPressed, else the top activity's.</summary>
        public static void Back() => RunOnUi(() =>
        {
            var w = TopWindow;
            if (w == null) return;
            if (w.Menu != null) CloseMenu(w);
            else if (w.Dialog != null) w.Dialog.OnBackPressed();
            else w.Owner.OnBackPressed();
        });

        /// <summary>Polls the screen until it contains the text; false after the timeout.</summary>
        public static bool WaitFor(string text, double seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                if (Screen().Contains(text)) return true;
                if (watch.Elapsed.TotalSeconds >= seconds) return false;
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// A loop for a person at a terminal: prints the screen, reads a command (a number or a
        /// text to tap, "type N text", "back", an empty line to refresh) and runs it; ends at the
        /// end of the input or when the last activity has finished.
        /// </summary>
        public static void Run(TextReader input, TextWriter output)
        {
            while (true)
            {
                if (CurrentActivity == null)
                {
                    output.WriteLine("(the app has finished)");
                    return;
                }
                output.Write(Screen());
                output.Write("> ");
                output.Flush();
                var command = input.ReadLine();
                if (command == null) return;
                command = command.Trim();
                try
                {
                    var type = Regex.Match(command, @"^type\s+(\d+)\s?(.*)$", RegexOptions.IgnoreCase);
                    if (command.Length == 0) { }
                    else if (command.Equals("back", StringComparison.OrdinalIgnoreCase)) Back();
                    else if (type.Success) Type(int.Parse(type.Groups[1].Value), type.Groups[2].Value);
                    else Tap(command);
                    // Let quick follow-up work (posted items, short awaits) show on the next screen.
                    Thread.Sleep(200);
                    RunOnUi(() => { });
                }
                catch (Exception ex)
                {
                    output.WriteLine("error: " + ex.Message.Split('\n')[0].TrimEnd());
                }
                output.WriteLine();
            }
        }
    }
}
