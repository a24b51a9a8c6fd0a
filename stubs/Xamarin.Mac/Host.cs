// Stands in for macOS, the host of a Xamarin.Mac program. NSApplication.Main comes here: it loads the storyboard that
// Info.plist names, makes the app delegate, the windows and the controllers, and then takes the user's input as lines
// on standard input (click, type, select, key, menu, close, wait; see the README), printing the front window after
// each line. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
    static class Host
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<NSTimer> Timers = new List<NSTimer>();
        internal static readonly List<NSWindow> Windows = new List<NSWindow>();
        internal static bool Terminated;
        static Dictionary<string, XElement> elements;
        static Dictionary<string, Type> registered;

        internal static NSWindow FrontWindow => Windows.LastOrDefault();

        static NSViewController FrontScreen =>
            FrontWindow?.Sheets.LastOrDefault()?.ContentViewController ?? FrontWindow?.ContentViewController;

        internal static void Run(string[] args)
        {
            NSApplication.Init();
            try
            {
                // Where macOS mounts drives; it is always there on a Mac.
                Directory.CreateDirectory("/Volumes");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
            var bundle = NSBundle.MainBundle;
            var storyboard = bundle.ObjectForInfoDictionary("NSMainStoryboardFile") + ".storyboard";
            var document = XDocument.Load(Path.Combine(bundle.ResourcePath, storyboard)).Root;
            elements = document.Descendants().Where(e => e.Attribute("id") != null).ToDictionary(e => (string)e.Attribute("id"));
            registered = new[] { Assembly.GetEntryAssembly(), typeof(Host).Assembly }.Distinct().SelectMany(a => a.GetTypes())
                .Where(t => t.IsDefined(typeof(RegisterAttribute), false))
                .ToDictionary(t => t.GetCustomAttribute<RegisterAttribute>(false).Name);

            var delegateOutlet = document.Descendants("application").SelectMany(a => Connections(a, "outlet"))
                .FirstOrDefault(o => (string)o.Attribute("property") == "delegate");
            if (delegateOutlet != null)
            {
                NSApplication.SharedApplication.Delegate = (NSApplicationDelegate)Make(elements[(string)delegateOutlet.Attribute("destination")]);
            }
            ShowWindow(((NSWindowController)Instantiate((string)document.Attribute("initialViewController"))).Window);
            NSApplication.SharedApplication.Delegate?.DidFinishLaunching(new NSNotification());

            string line = "";
            while (!Terminated && line != null)
            {
                Print();
                line = Console.ReadLine();
                // Due timers fire only here, after an input line arrives, and during wait. A macOS
                // run loop fires them on time while the program waits for input.
                FireTimers();
                if (line != null && !Terminated)
                {
                    Do(line.Trim());
                }
            }
        }

        static IEnumerable<XElement> Connections(XElement element, string kind) =>
            element.Element("connections")?.Elements(kind) ?? Enumerable.Empty<XElement>();

        static XElement Keyed(XElement element, string key) =>
            element.Elements().FirstOrDefault(e => (string)e.Attribute("key") == key);

        /// <summary>
        /// Makes the object of a storyboard element: its customClass found by [Register] name, else the AppKit class of
        /// its tag. Like Xamarin.Mac, it takes an [Export("initWithCoder:")] constructor, else the handle constructor.
        /// </summary>
        static NSObject Make(XElement element)
        {
            var custom = (string)element.Attribute("customClass");
            var tag = element.Name.LocalName;
            var type = custom != null ? registered[custom]
                : typeof(Host).Assembly.GetType("AppKit.NS" + char.ToUpperInvariant(tag[0]) + tag.Substring(1));
            var coder = type.GetConstructor(AnyInstance, new[] { typeof(NSCoder) });
            if (coder?.GetCustomAttribute<ExportAttribute>()?.Selector == "initWithCoder:")
            {
                return (NSObject)coder.Invoke(new object[] { new NSCoder() });
            }
            var handle = type.GetConstructor(AnyInstance, new[] { typeof(IntPtr) });
            return (NSObject)(handle != null ? handle.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(type, true));
        }

        /// <summary>A controller of the storyboard; a window controller comes with its window, menu and content.</summary>
        static NSObject Instantiate(string id)
        {
            var element = elements[id];
            var controller = Make(element);
            if (controller is NSViewController viewController)
            {
                viewController.Scene = element;
            }
            if (controller is NSWindowController windowController)
            {
                var windowElement = element.Element("window");
                var window = (NSWindow)Make(windowElement);
                window.Title = (string)windowElement.Attribute("title") ?? "";
                window.Menu = MakeMenu(windowElement.Element("menu"));
                windowController.Window = window;
                var content = Connections(element, "segue").FirstOrDefault(s => (string)s.Attribute("kind") == "relationship");
                if (content != null)
                {
                    window.ContentViewController = (NSViewController)Instantiate((string)content.Attribute("destination"));
                }
                windowController.AwakeFromNib();
            }
            return controller;
        }

        static NSMenu MakeMenu(XElement menu) => menu == null ? null : new NSMenu
        {
            Items = menu.Element("items").Elements("menuItem").Select(item => new NSMenuItem
            {
                Enabled = (string)item.Attribute("enabled") != "NO",
                Submenu = MakeMenu(item.Element("menu")),
                SegueDestination = (string)Connections(item, "segue").FirstOrDefault()?.Attribute("destination"),
            }).ToArray(),
        };

        /// <summary>Builds a controller's view from its scene, then sets its outlets and the controls' action targets.</summary>
        internal static NSView LoadView(NSViewController controller)
        {
            var objects = new Dictionary<string, NSObject> { [(string)controller.Scene.Attribute("id")] = controller };
            var actions = new List<(NSControl, string)>();
            var view = Build(Keyed(controller.Scene, "view"), objects, actions);
            foreach (var outlet in Connections(controller.Scene, "outlet"))
            {
                controller.GetType().GetProperty((string)outlet.Attribute("property"), AnyInstance)
                    .SetValue(controller, objects[(string)outlet.Attribute("destination")]);
            }
            foreach (var (control, target) in actions)
            {
                control.Target = objects[target];
            }
            return view;
        }

        static NSView Build(XElement element, Dictionary<string, NSObject> objects, List<(NSControl, string)> actions)
        {
            var view = (NSView)Make(element);
            objects[(string)element.Attribute("id")] = view;
            view.Hidden = (string)element.Attribute("hidden") == "YES";
            var cell = Keyed(element, "cell");
            if (cell != null && view is NSControl control)
            {
                control.Enabled = (string)cell.Attribute("enabled") != "NO";
                if (view is NSButton button)
                {
                    button.Title = (string)cell.Attribute("title") ?? "";
                    button.IsRadio = (string)cell.Attribute("type") == "radio";
                    button.State = (string)cell.Attribute("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
                }
                else if (view is NSTextField field)
                {
                    field.Cell = (NSTextFieldCell)Make(cell);
                    field.StringValue = (string)cell.Attribute("title");
                }
            }
            foreach (var action in Connections(element, "action"))
            {
                ((NSControl)view).ActionSelector = (string)action.Attribute("selector");
                actions.Add(((NSControl)view, (string)action.Attribute("target")));
            }
            foreach (var child in element.Element("subviews")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                view.AddSubview(Build(child, objects, actions));
            }
            var document = Keyed(element, "documentView");
            if (document != null)
            {
                ((NSScrollView)view).DocumentView = Build(document, objects, actions);
                view.AddSubview(((NSScrollView)view).DocumentView);
            }
            return view;
        }

        internal static void PerformSegue(NSViewController source, string identifier, NSObject sender)
        {
            var element = Connections(source.Scene, "segue").FirstOrDefault(s => (string)s.Attribute("identifier") == identifier)
                ?? throw new InvalidOperationException("Storyboard has no segue with identifier '" + identifier + "'");
            var destination = Instantiate((string)element.Attribute("destination"));
            var custom = (string)element.Attribute("customClass");
            var segue = custom != null
                ? (NSStoryboardSegue)Activator.CreateInstance(registered[custom], identifier, source, destination)
                : new NSStoryboardSegue(identifier, source, destination);
            source.PrepareForSegue(segue, sender);
            segue.Perform();
        }

        internal static void ShowWindow(NSWindow window)
        {
            Windows.Add(window);
            window.Show();
        }

        static void FireTimers()
        {
            foreach (var timer in Timers.Where(t => t.FireDate <= DateTime.UtcNow).ToList())
            {
                Timers.Remove(timer);
                timer.Block(timer);
            }
        }

        static void Wait(double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Terminated && DateTime.UtcNow < end)
            {
                var next = Timers.Select(t => t.FireDate).Append(end).Min();
                if (next > DateTime.UtcNow)
                {
                    Thread.Sleep(next - DateTime.UtcNow);
                }
                FireTimers();
            }
        }

        /// <summary>The outlet of that name in the front screen, if it is there, shown and enabled.</summary>
        static T Find<T>(string name) where T : NSView
        {
            var screen = FrontScreen;
            var view = screen?.GetType().GetProperty(name, AnyInstance)?.GetValue(screen) as T;
            var why = view == null ? " is not here" : view.Hidden ? " is hidden" : (view as NSControl)?.Enabled == false ? " is disabled" : null;
            if (why != null)
            {
                Console.WriteLine(name + why);
                return null;
            }
            return view;
        }

        static NSTextField Focus(string name)
        {
            var field = Find<NSTextField>(name);
            var editor = field?.Window.Editor;
            if (editor != null && editor.Client != field)
            {
                editor.Client?.DidEndEditing(new NSNotification());
                if (!field.BecomeFirstResponder())
                {
                    return null;
                }
                editor.BeginEditing(field);
            }
            return field;
        }

        static void Do(string line)
        {
            var words = line.Split(' ', 3);
            string Word(int i) => words.Length > i ? words[i] : "";
            switch (words[0])
            {
                case "click":
                    Find<NSButton>(Word(1))?.PerformClick();
                    break;
                case "type":
                    var field = Focus(Word(1));
                    foreach (var character in field == null ? "" : Word(2))
                    {
                        field.CurrentEditor?.Replace(character.ToString());
                    }
                    break;
                case "select":
                    Find<NSComboBox>(Word(1))?.PickItem(int.Parse(Word(2)));
                    break;
                case "key":
                    var keys = Word(2).ToLowerInvariant().Split('+');
                    var modifiers = keys.Take(keys.Length - 1).Aggregate((NSEventModifierMask)0, (mask, key) => mask | key switch
                    {
                        "cmd" => NSEventModifierMask.CommandKeyMask,
                        "shift" => NSEventModifierMask.ShiftKeyMask,
                        "ctrl" => NSEventModifierMask.ControlKeyMask,
                        "alt" => NSEventModifierMask.AlternateKeyMask,
                        "capslock" => NSEventModifierMask.AlphaShiftKeyMask,
                        _ => 0,
                    });
                    // The key equivalent goes only to the named field, whereas macOS offers it to
                    // the key window's view hierarchy.
                    Focus(Word(1))?.PerformKeyEquivalent(new NSEvent(keys.Last(), modifiers));
                    break;
                case "menu":
                    var item = FrontWindow?.Menu?.Items.ElementAtOrDefault(int.Parse(Word(1)))?.Submenu?.Items.ElementAtOrDefault(int.Parse(Word(2)));
                    // Only an enabled item with a segue does anything in this stub; on macOS a
                    // menu item without a segue still sends its action to its target or the
                    // responder chain.
                    if (item?.Enabled == true && item.SegueDestination != null)
                    {
                        ShowWindow(((NSWindowController)Instantiate(item.SegueDestination)).Window);
                    }
                    else
                    {
                        Console.WriteLine("menu item is not enabled");
                    }
                    break;
                case "close":
                    FrontWindow?.Close();
                    break;
                case "wait":
                    Wait(double.Parse(Word(1), CultureInfo.InvariantCulture));
                    break;
                default:
                    Console.WriteLine("unknown input: " + line);
                    break;
            }
        }

        static void Print()
        {
            var window = FrontWindow;
            if (window == null)
            {
                Console.WriteLine("no window");
                Console.WriteLine();
                return;
            }
            Console.WriteLine("window: " + Quote(window.Title));
            foreach (var sheet in window.Sheets)
            {
                Console.WriteLine("dialog: " + Quote(sheet.Title) + " " + string.Join(" ", Labels(sheet.ContentView).Select(Quote)));
            }
            var screen = FrontScreen;
            foreach (var outlet in screen.GetType().GetProperties(AnyInstance).Where(p => p.IsDefined(typeof(OutletAttribute))).OrderBy(p => p.Name))
            {
                Console.WriteLine("  " + outlet.Name + ": " + Show(outlet.GetValue(screen) as NSView));
            }
            Console.WriteLine();
        }

        static IEnumerable<string> Labels(NSView view) =>
            (view is NSTextField field && !(view is NSComboBox) ? new[] { field.StringValue } : Enumerable.Empty<string>())
                .Concat(view.Subviews.SelectMany(Labels));

        static string Show(NSView view)
        {
            string text;
            switch (view)
            {
                case null:
                    return "none";
                case NSButton button:
                    text = button.IsRadio ? "radio " + Quote(button.Title) + (button.State == NSCellStateValue.On ? " on" : " off") : "button " + Quote(button.Title);
                    break;
                case NSComboBox combo:
                    text = "combo " + Quote(combo.StringValue) + " selected " + combo.SelectedIndex + " of [" + string.Join(", ", combo.Items.Select(i => Quote(i.ToString()))) + "]";
                    break;
                case NSTextField field:
                    text = Quote(field.Cell is NSSecureTextFieldCell ? new string('•', field.StringValue.Length) : field.StringValue);
                    break;
                case NSScrollView scroll:
                    text = "text " + Quote((scroll.DocumentView as NSText)?.Value);
                    break;
                default:
                    text = view.GetType().Name;
                    break;
            }
            return text + ((view as NSControl)?.Enabled == false ? " disabled" : "") + (view.Hidden ? " hidden" : "");
        }

        static string Quote(string text) => "\"" + (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
    }
}
