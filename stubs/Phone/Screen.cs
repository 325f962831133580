// Stand-in for the phone's screen and touch: starts the app as Android does, then reads the page
// on top as text and acts on it as a finger would (tap, type, answer a dialog, go back, draw a
// canvas into a PNG), one command at a time on the app's main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public class Screen
    {
        static Screen started;
        readonly TextWriter echo;

        /// <param name="echo">Where each command ("> command") and its output are written as they run; null for nowhere.</param>
        public Screen(TextWriter echo = null) => this.echo = echo;

        public bool HasQuit { get; private set; }

        /// <summary>
        /// Points PHONE_SETTINGS at the phone.json beside the program when none is given or in the
        /// current folder, and makes the phone's data folder the app's home, before anything
        /// touches the app.
        /// </summary>
        public static void PreparePhone()
        {
            string beside = Path.Combine(AppContext.BaseDirectory, "phone.json");
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PHONE_SETTINGS")) && !File.Exists("phone.json") && File.Exists(beside))
                Environment.SetEnvironmentVariable("PHONE_SETTINGS", beside);
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(PhoneStandIn.PhoneSettings.Current.InternetProxy);
            string home = Path.GetFullPath(PhoneStandIn.PhoneSettings.Current.DataFolder);
            string config = Path.Combine(home, ".config");
            Directory.CreateDirectory(config);
            Environment.SetEnvironmentVariable("HOME", home);
            // .NET on Linux takes SpecialFolder.Personal from the XDG documents folder (and answers
            // "" while that does not exist), where Android gives the app's home: a user-dirs file
            // makes them one.
            File.WriteAllText(Path.Combine(config, "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + home + "\"\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }

        /// <summary>
        /// Has the main thread create and launch the app's activity, as Android does.
        /// </summary>
        public static void LaunchApp() => MainThread.Post(() => new ZalvaLix.Droid.MainActivity().Launch());

        /// <summary>
        /// For tests: prepares the phone, runs the main thread in the background, launches the app
        /// and returns once the activity is created. The app lives as long as the process, so later
        /// calls return the same screen.
        /// </summary>
        public static Screen Start(TextWriter echo = null)
        {
            lock (typeof(Screen))
            {
                if (started == null)
                {
                    PreparePhone();
                    new Thread(MainThread.Run) { IsBackground = true, Name = "main" }.Start();
                    LaunchApp();
                    MainThread.Invoke(() => { });
                    started = new Screen(echo);
                }
                return started;
            }
        }

        /// <summary>
        /// Runs one command line and returns what it printed, the echo excluded. Dialogs print
        /// themselves on the console as they open, and in the screen command.
        /// </summary>
        public string Execute(string commandLine)
        {
            commandLine = commandLine.Trim();
            if (commandLine.Length == 0)
                return "";
            echo?.WriteLine("> " + commandLine);
            echo?.Flush();
            string[] words = commandLine.Split(new[] { ' ' }, 2);
            string command = words[0].ToLowerInvariant(), rest = words.Length > 1 ? words[1].Trim() : "";
            string output = "";
            try
            {
                // A wait sleeps here, so the main thread works meanwhile.
                if (command == "wait")
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                else
                    output = MainThread.Invoke(() => Run(command, rest));
            }
            catch (Exception e)
            {
                e = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                output = "! " + e.GetType().Name + ": " + e.Message + "\n";
            }
            echo?.Write(output);
            echo?.Flush();
            return output;
        }

        string Run(string command, string rest)
        {
            string[] words = rest.Split(new[] { ' ' }, 2);
            string second = words.Length > 1 ? words[1] : "";
            if (rest.Length == 0 && "tab tap type answer action snap".Split(' ').Contains(command))
                return "! " + command + " needs a target\n";
            switch (command)
            {
                case "screen": return Show();
                case "tab": return Tab(rest);
                case "tap": return Tap(rest);
                case "type": return Type(words[0], second);
                case "answer": return Answer(rest);
                case "action": return Action(rest);
                case "back": return Back();
                case "snap": return second.Length > 0 ? Snap(words[0], second) : "! usage: snap <name> <file.png>\n";
                case "quit":
                    HasQuit = true;
                    Device.PlatformServices.QuitApplication();
                    return "";
                default: return "! unknown command: " + command + "\n";
            }
        }

        // ---- reading the screen ----

        string Show()
        {
            var pages = FormsAppCompatActivity.ShownPages();
            if (pages.Count == 0)
                return "! no page shown\n";
            var page = pages.Last();
            var text = new StringBuilder("[page " + page.GetType().Name + "] " + page.Title + "\n");
            if (pages.OfType<TabbedPage>().LastOrDefault() is TabbedPage tabs)
                text.Append("[tabs] " + string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? "*" + t.Title + "*" : t.Title)) + "\n");
            foreach (var e in Visible(page))
            {
                if (Describe(e) is string line)
                    text.Append(line + "\n");
                if (e is ListView list)
                    foreach (var row in Rows(list).Take(200))
                        text.Append(row.Describe() + "\n");
            }
            lock (Dialogs.Pending)
                foreach (var dialog in Dialogs.Pending)
                    text.Append(Dialogs.Describe(dialog) + "\n");
            return text.ToString();
        }

        // The element's line on the screen; null for a container or an empty label.
        static string Describe(Element e)
        {
            switch (e)
            {
                case Label label: return string.IsNullOrEmpty(LabelText(label)) ? null : LabelText(label);
                case Entry _:
                case Editor _: return "[entry " + e.StyleId + "] " + ((InputView)e).Text;
                case Button button: return "[button] " + button.Text;
                case ImageButton imageButton: return "[imagebutton " + (imageButton.StyleId ?? ImageName(imageButton.Source)) + "]";
                case Image image: return "[image " + ImageName(image.Source) + "]";
            }
            if (IsCanvas(e))
                return "[canvas " + (e.StyleId ?? e.GetType().Name) + "]";
            if (e.GetType().GetProperty("VisibleRegion") == null)
                return null;
            // The map stand-in is read by property names, so the phone does not depend on it.
            object region = Property(e, "VisibleRegion"), centre = Property(region, "Center");
            return region == null ? "[map]" : string.Format(CultureInfo.InvariantCulture, "[map centre {0:0.000000}, {1:0.000000} span {2:0.######} x {3:0.######}]",
                Property(centre, "Latitude"), Property(centre, "Longitude"), Property(region, "LatitudeDegrees"), Property(region, "LongitudeDegrees"));
        }

        static object Property(object o, string name) => o?.GetType().GetProperty(name)?.GetValue(o);

        static bool IsCanvas(Element e) => e is SKCanvasView;

        static string LabelText(Label label) => label.Text ?? label.FormattedText?.ToString();

        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case null: return "none";
                case FileImageSource file: return Path.GetFileName(file.File);
                case UriImageSource uri: return uri.Uri?.ToString();
                case StreamImageSource stream: return ResourceId(stream.Stream) ?? "stream";
                default: return source.GetType().Name;
            }
        }

        // ImageSource.FromResource keeps the resource id only in the closures it makes, so it is read there.
        static string ResourceId(Delegate d, int depth = 0)
        {
            if (d?.Target == null || depth > 3)
                return null;
            foreach (var field in d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = field.GetValue(d.Target);
                if (value is string id)
                    return id;
                if (value is Delegate inner && ResourceId(inner, depth + 1) is string innerId)
                    return innerId;
            }
            return null;
        }

        // The element and its visible descendants in tree order; a list's rows are read from its cells.
        static IEnumerable<Element> Visible(Element e)
        {
            if (e is VisualElement v && !v.IsVisible)
                return Enumerable.Empty<Element>();
            var children = e is ListView ? new List<Element>() : ((IElementController)e).LogicalChildren.ToList();
            return new[] { e }.Concat(children.SelectMany(Visible));
        }

        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.ToList().SelectMany(All));

        class Row
        {
            public ListView List;
            public int Group, InGroup, Number;
            public Cell Cell;
            public bool IsHeader;
            public List<string> Texts;

            public string Describe() => (IsHeader ? "[group] " : "[row " + Number + "] ") + string.Join(" | ", Texts);
        }

        // The list's rows as its renderer shows them: each group's header, then its items.
        static List<Row> Rows(ListView list)
        {
            var rows = new List<Row>();
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int number = 0;
            for (int g = 0; g < (list.IsGroupingEnabled ? items.Count : 1); g++)
            {
                var group = list.IsGroupingEnabled ? items.GetGroup(g) : items;
                if (list.IsGroupingEnabled && group.HeaderContent != null)
                    rows.Add(new Row { List = list, Group = g, IsHeader = true, Cell = group.HeaderContent, Texts = CellTexts(group.HeaderContent) });
                for (int i = 0; i < group.Count; i++)
                    rows.Add(new Row { List = list, Group = g, InGroup = i, Number = number++, Cell = group[i], Texts = CellTexts(group[i]) });
            }
            return rows;
        }

        static List<string> CellTexts(Cell cell)
        {
            IEnumerable<string> texts;
            switch (cell)
            {
                case TextCell t: texts = new[] { t.Text, t.Detail }; break;
                case ViewCell v when v.View != null: texts = Visible(v.View).OfType<Label>().Select(LabelText); break;
                default: texts = new string[0]; break;
            }
            return texts.Where(t => !string.IsNullOrEmpty(t)).ToList();
        }

        // The first item with a text equal to the wanted one (case ignored), else the first with a text containing it.
        static T Pick<T>(IEnumerable<T> items, Func<T, IEnumerable<string>> texts, string wanted) where T : class
        {
            var list = items.ToList();
            return list.FirstOrDefault(i => texts(i).Any(t => Matches(t, wanted, true))) ?? list.FirstOrDefault(i => texts(i).Any(t => Matches(t, wanted, false)));
        }

        static bool Matches(string text, string wanted, bool exact) => text != null && (exact ? string.Equals(text, wanted, StringComparison.OrdinalIgnoreCase) : text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);

        static Page Top() => FormsAppCompatActivity.TopPage() ?? throw new InvalidOperationException("no page shown");

        // ---- touching the screen ----

        string Tab(string title)
        {
            var tabs = FormsAppCompatActivity.ShownPages().OfType<TabbedPage>().LastOrDefault();
            var page = tabs == null ? null : Pick(tabs.Children, p => new[] { p.Title }, title);
            if (page == null)
                return "! no tab " + title + "\n";
            tabs.CurrentPage = page;
            return "[tab] " + page.Title + "\n";
        }

        string Tap(string wanted)
        {
            // What a finger may aim at, by kind in the order tried: button text, x:Name, list row,
            // label text, class name.
            var targets = new List<(int Kind, string Text, Element Element, Row Row)>();
            foreach (var e in Visible(Top()))
            {
                if (e is Button b)
                    targets.Add((0, b.Text, e, null));
                targets.Add((1, e.StyleId, e, null));
                if (e is ListView list)
                    targets.AddRange(Rows(list).Where(r => !r.IsHeader).SelectMany(r => r.Texts.Select(t => (2, t, e, r))));
                if (e is Label label)
                    targets.Add((3, LabelText(label), e, null));
                targets.Add((4, e.GetType().Name, e, null));
            }
            (int Kind, string Text, Element Element, Row Row) target = default;
            foreach (bool exact in new[] { true, false })
                for (int kind = 0; kind <= 4 && target.Element == null; kind++)
                    target = targets.FirstOrDefault(t => t.Kind == kind && Matches(t.Text, wanted, exact));
            if (target.Element == null)
                return "! nothing to tap: " + wanted + "\n";

            if (target.Row is Row row)
            {
                if (row.List.IsGroupingEnabled)
                    row.List.NotifyRowTapped(row.Group, row.InGroup, row.Cell);
                else
                    row.List.NotifyRowTapped(row.InGroup, row.Cell);
                return "tapped " + row.Describe() + "\n";
            }
            string what = Describe(target.Element) ?? target.Element.GetType().Name;
            if (target.Element is IButtonController button)
            {
                // What Android's touch and click listeners send: finger down, finger up, click.
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                return "tapped " + what + (((VisualElement)button).IsEnabled ? "" : " (disabled)") + "\n";
            }
            // The nearest tap gesture: on the element, then its ancestors, then inside a widget
            // named by its class.
            var candidates = new List<Element>();
            for (var e = target.Element; e != null && !(e is Page); e = e.Parent)
                candidates.Add(e);
            if (target.Kind == 4)
                candidates.AddRange(Visible(target.Element));
            foreach (var view in candidates.OfType<View>())
                if (view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                    return "tapped " + what + (view == target.Element ? "" : " (gesture on " + (view.StyleId ?? view.GetType().Name) + ")") + "\n";
                }
            return "! " + what + " does not respond to taps\n";
        }

        string Type(string name, string text)
        {
            var field = Pick(Visible(Top()).OfType<InputView>().Where(e => e is Entry || e is Editor), e => new[] { e.StyleId }, name);
            if (field == null)
                return "! no entry " + name + "\n";
            field.Text = text;
            return "typed [entry " + field.StyleId + "] " + text + "\n";
        }

        string Answer(string wanted)
        {
            object dialog;
            lock (Dialogs.Pending)
                dialog = Dialogs.Pending.FirstOrDefault();
            var alert = dialog as AlertArguments;
            var sheet = dialog as ActionSheetArguments;
            if (dialog == null)
                return "! no dialog open\n";
            var buttons = alert != null ? new[] { alert.Accept, alert.Cancel } : Dialogs.Choices(sheet).Concat(new[] { sheet.Cancel });
            string chosen = Pick(buttons.Where(b => b != null), b => new[] { b }, wanted);
            if (chosen == null)
                return "! no button " + wanted + " in " + Dialogs.Describe(dialog) + "\n";
            lock (Dialogs.Pending)
                Dialogs.Pending.Remove(dialog);
            // As Android's dialogs: Accept answers true, Cancel false; a sheet answers the button's text.
            if (alert != null)
                alert.SetResult(chosen == alert.Accept);
            else
                sheet.SetResult(chosen);
            return "answered " + chosen + "\n";
        }

        string Action(string rest)
        {
            var rows = Visible(Top()).OfType<ListView>().SelectMany(Rows).Where(r => !r.IsHeader).ToList();
            // The row text may hold spaces: the first split where both the row and its action match.
            for (int i = rest.IndexOf(' '); i > 0; i = rest.IndexOf(' ', i + 1))
            {
                string rowText = rest.Substring(0, i), actionText = rest.Substring(i + 1);
                var row = Pick(rows.Where(r => Pick(r.Cell.ContextActions, m => new[] { m.Text }, actionText) != null), r => r.Texts, rowText);
                if (row == null)
                    continue;
                var item = Pick(row.Cell.ContextActions, m => new[] { m.Text }, actionText);
                ((IMenuItemController)item).Activate();
                return "[action] " + item.Text + " on " + row.Describe() + "\n";
            }
            return "! no row with that action: " + rest + "\n";
        }

        string Back()
        {
            var pages = FormsAppCompatActivity.ShownPages();
            if (pages.Count == 0)
                return "! no page shown\n";
            object dialog;
            lock (Dialogs.Pending)
            {
                dialog = Dialogs.Pending.FirstOrDefault();
                Dialogs.Pending.Remove(dialog);
            }
            // As Android's back key, an open dialog goes first: an alert answers Cancel, a sheet
            // nothing.
            if (dialog != null)
            {
                if (dialog is AlertArguments alert)
                    alert.SetResult(false);
                else
                    ((ActionSheetArguments)dialog).SetResult(null);
                return "dismissed " + Dialogs.Describe(dialog) + "\n";
            }
            string from = "back from " + pages.Last().GetType().Name + "\n";
            // As Android's back key: the pages may handle it (a navigation page pops, a modal page
            // pops itself), else the top modal page or pushed page goes.
            if (pages[0].SendBackButtonPressed())
                return from;
            var navigation = Application.Current.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
                navigation.PopModalAsync();
            else if (pages.OfType<NavigationPage>().LastOrDefault() is NavigationPage stack && stack.Navigation.NavigationStack.Count > 1)
                stack.PopAsync();
            else
                return "! nothing to go back to\n";
            return from;
        }

        // ---- drawing ----

        string Snap(string name, string file)
        {
            var app = Application.Current;
            var everything = new Element[] { Top(), app.MainPage }.Concat(app.MainPage.Navigation.ModalStack).SelectMany(All).ToList();
            var found = everything.FirstOrDefault(e => IsCanvas(e) && Matches(e.StyleId, name, true)) ?? everything.FirstOrDefault(e => Matches(e.GetType().Name, name, true));
            var layers = found == null ? new List<Element>() : Visible(found).Where(IsCanvas).ToList();
            if (layers.Count == 0)
                return "! no canvas or widget with canvases: " + name + "\n";
            // Each layer gets a surface of its own, then they are stacked as in their grid cell:
            // on one surface, each layer's Clear would wipe the layers below.
            var images = new List<SKImage>();
            foreach (SKCanvasView layer in layers)
            {
                // The size the canvas view paints at when invalidated.
                var info = layer.CanvasInfo;
                using (var surface = SKSurface.Create(info))
                {
                    surface.Canvas.Clear(SKColors.Transparent);
                    layer.PaintInto(surface, info);
                    images.Add(surface.Snapshot());
                }
            }
            var size = new SKImageInfo(images.Max(i => i.Width), images.Max(i => i.Height));
            using (var surface = SKSurface.Create(size))
            {
                surface.Canvas.Clear(SKColors.Transparent);
                foreach (var image in images)
                    using (image)
                        surface.Canvas.DrawImage(image, 0, 0);
                using (var snapshot = surface.Snapshot())
                using (var png = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(file, png.ToArray());
            }
            return "[snap] " + file + " " + size.Width + " x " + size.Height + "\n";
        }
    }
}
