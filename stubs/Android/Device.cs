// Stand-in for the Android device that runs the app: its main looper, the launcher, the app's
// resources, the screen, and a touch screen driven by one command a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Android
{
    /// <summary>
    /// Runs an app assembly as a phone would. The constructor maps each constant of the nested
    /// Resource classes to its type and name, starts a background main thread that drains a work
    /// queue as the app's SynchronizationContext, and launches the MainLauncher activity there.
    /// Send posts each command to that queue and blocks until it has run. Once a callback throws
    /// and the loop stops, Send returns the crash text instead.
    /// </summary>
    public sealed class Device : SynchronizationContext
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        // The device whose main looper runs on this thread.
        [ThreadStatic] internal static Device Current;

        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal readonly List<string> Toasts = new List<string>(), Browsed = new List<string>();
        internal bool Offline;

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly TaskCompletionSource stopped = new TaskCompletionSource();
        readonly Dictionary<int, (string Type, string Name)> resources = new Dictionary<int, (string, string)>();
        readonly string folder;
        readonly TextWriter output;
        Activity activity;
        View focused;
        string label, crash;

        // Installs the app of this assembly and launches its MainLauncher activity.
        public Device(Assembly app, TextWriter output)
        {
            this.output = output;
            folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            foreach (var type in app.GetTypes().Single(t => t.Name == "Resource").GetNestedTypes())
                foreach (var field in type.GetFields())
                    resources[(int)field.GetValue(null)] = (type.Name, field.Name);
            var main = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var attribute = main.GetCustomAttribute<ActivityAttribute>();
            new Thread(Loop) { IsBackground = true, Name = "main" }.Start();
            Invoke(() =>
            {
                label = Value(attribute.Label) ?? throw NotFound(attribute.Label);
                _ = Value(attribute.Theme) ?? throw NotFound(attribute.Theme);
                activity = (Activity)Activator.CreateInstance(main);
                activity.Launch();
                return null;
            });
        }

        void Loop()
        {
            Current = this;
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // As on Android, an exception that reaches the main looper ends the app.
                    crash = $"the app crashed: {e.GetType().Name}: {e.Message}";
                    output.WriteLine(crash);
                    break;
                }
            }
            queue.CompleteAdding();
            stopped.SetResult();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                queue.Add(() => d(state));
            }
            catch (InvalidOperationException)
            {
                // The app has ended: nothing runs any more.
            }
        }

        string Invoke(Func<string> work)
        {
            var done = new TaskCompletionSource<string>();
            Post(_ => done.SetResult(work()), null);
            Task.WaitAny(done.Task, stopped.Task);
            return done.Task.IsCompleted ? done.Task.Result : crash;
        }

        // Reads touch commands until the input ends or the app crashes, then closes the app.
        public void Run(TextReader input)
        {
            for (string line; crash == null && (line = input.ReadLine()) != null;)
            {
                var answer = Send(line);
                if (!string.IsNullOrEmpty(answer)) output.WriteLine(answer);
            }
            Close();
        }

        public void Close() => queue.CompleteAdding();

        // Carries out one command and returns what it shows: the screen, or why it could not be done.
        public string Send(string command)
        {
            var words = command.Trim().Split(' ', 3);
            switch (words[0])
            {
                case "":
                    return null;
                case "wait" when double.TryParse(words.ElementAtOrDefault(1), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return null;
                default:
                    return Invoke(() => Touch(words));
            }
        }

        string Touch(string[] words)
        {
            switch (words[0])
            {
                case "screen":
                    return Screen();
                case "offline":
                case "online":
                    Offline = words[0] == "offline";
                    return null;
                case "press":
                    var alert = Dialogs.OfType<Support.V7.App.AlertDialog>().LastOrDefault();
                    if (alert == null) return "no alert dialog is open";
                    alert.Dismiss();
                    (words.ElementAtOrDefault(1) == "positive" ? alert.Positive : alert.Negative)?.Invoke(alert, new Content.DialogClickEventArgs());
                    return null;
                case "pick":
                    var picker = Dialogs.OfType<DatePickerDialog>().LastOrDefault();
                    if (picker == null) return "no date picker is open";
                    if (!DateTime.TryParseExact(words.ElementAtOrDefault(1), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        return "pick takes a date as YYYY-MM-DD";
                    picker.Dismiss();
                    picker.Listener.OnDateSet(new DatePicker(), date.Year, date.Month - 1, date.Day);
                    return null;
            }
            if (words.Length < 2 || words[0] is not ("tap" or "hold" or "type"))
                return "commands: tap ID, hold ID, type ID TEXT, pick YYYY-MM-DD, press positive|negative, wait SECONDS, screen, offline, online";
            if (Dialogs.Count > 0) return "an open dialog takes the touches";
            var view = activity?.Content?.All().FirstOrDefault(v => v.IdName == words[1]);
            if (view == null) return $"no view {words[1]} on the screen";
            if (!view.Enabled) return null;
            switch (words[0])
            {
                case "hold":
                    view.Hold();
                    return null;
                case "type" when view is EditText text:
                    Focus(view);
                    text.Text = words.ElementAtOrDefault(2) ?? "";
                    return null;
                case "type":
                    return $"{words[1]} takes no typing";
                default:
                    if (view is EditText) Focus(view);
                    view.Tap();
                    return null;
            }
        }

        void Focus(View view)
        {
            if (focused == view) return;
            var old = focused;
            focused = view;
            old?.Focus();
            view.Focus();
        }

        string Screen()
        {
            var screen = new StringBuilder(label).AppendLine();
            foreach (var view in activity?.Content?.All().Where(v => v.IdName != null) ?? Enumerable.Empty<View>())
            {
                screen.AppendLine($"{view.IdName}: {Describe(view)}".TrimEnd());
                if (view is ListView list && list.Adapter != null)
                {
                    if (list.Count != list.Adapter.Count)
                        throw new InvalidOperationException("IllegalStateException: the content of the adapter has changed but ListView did not receive a notification");
                    for (int i = 0; i < list.Adapter.Count; i++)
                    {
                        // Every row is built afresh on each screen read, with no view to reuse,
                        // while Android's ListView passes recycled rows back as convertView and
                        // asks only for the rows in view.
                        var row = list.Adapter.GetView(i, null, list);
                        screen.AppendLine("  " + string.Join(" | ", row.All().Skip(1).Append(row).Select(Describe).Where(s => s != "")));
                    }
                }
            }
            foreach (var dialog in Dialogs) screen.AppendLine($"dialog: {dialog.Text}");
            foreach (var toast in Toasts) screen.AppendLine($"toast: {toast}");
            foreach (var address in Browsed) screen.AppendLine($"browser: {address}");
            if (activity?.Finished == true) screen.AppendLine("finished");
            // A toast stays listed until the next screen read here, rather than for the Short or
            // Long time Android gives it.
            Toasts.Clear();
            return screen.ToString().TrimEnd();
        }

        static string Describe(View view) =>
            string.Join(" ", new[] { (view as TextView)?.Text, (view as ImageView)?.Image, view.Background, view.Enabled ? null : "(disabled)" }
                .Where(s => !string.IsNullOrEmpty(s)));

        // The name of the resource with this id, which must be in the app's Resources folder.
        internal string Find(int id)
        {
            if (resources.TryGetValue(id, out var resource) && resource.Type switch
            {
                "Layout" => File.Exists(Path.Combine(folder, "layout", resource.Name + ".xml")),
                "Animation" => File.Exists(Path.Combine(folder, "anim", resource.Name + ".xml")),
                "Drawable" => Directory.EnumerateFiles(Path.Combine(folder, "drawable"), resource.Name + ".*").Any(),
                _ => Value($"@{resource.Type.ToLowerInvariant()}/{resource.Name}") != null,
            })
                return resource.Name;
            throw NotFound($"#0x{id:x}");
        }

        static Exception NotFound(string resource) => new InvalidOperationException($"Resources.NotFoundException: resource {resource}");

        // The value of a reference such as @string/app_name, from the files of Resources/values.
        string Value(string reference)
        {
            var parts = reference.TrimStart('@').Split('/', 2);
            return Directory.EnumerateFiles(Path.Combine(folder, "values"), "*.xml")
                .SelectMany(file => XElement.Load(file).Elements(parts[0]))
                .FirstOrDefault(e => (string)e.Attribute("name") == parts[1])?.Value;
        }

        internal View Inflate(int layout) => Build(XElement.Load(Path.Combine(folder, "layout", Find(layout) + ".xml")));

        /// <summary>
        /// A tag with no class of that name in Android.Widget becomes a plain View, or a ViewGroup
        /// if it has children, whereas Android's inflater throws for a class it can't find. Only
        /// the id and text attributes are read, so sizes, colours and other attributes have no
        /// effect.
        /// </summary>
        View Build(XElement element)
        {
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName)
                ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type);
            view.IdName = ((string)element.Attribute(android + "id"))?.Split('/').Last();
            view.Id = resources.FirstOrDefault(r => r.Value == ("Id", view.IdName)).Key;
            if (view is TextView text) text.Text = (string)element.Attribute(android + "text");
            if (view is ViewGroup group) group.Children.AddRange(element.Elements().Select(Build));
            return view;
        }
    }
}
