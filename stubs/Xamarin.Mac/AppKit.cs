// Stands in for Xamarin.Mac's AppKit namespace: only the types and members that the Mac program calls or overrides.
// Properties hold their values and drawing draws nothing; Host.cs does macOS's part.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSCellStateValue { Off = 0, On = 1 }
    public enum NSFocusRingType { None }
    public enum NSTextAlignment { Center }
    public enum NSEventType { KeyDown = 10 }
    [Flags] public enum NSFontTraitMask { Italic = 1 }
    [Flags] public enum NSWindowStyle : ulong { Titled = 1, Closable = 2, Resizable = 8 }
    [Flags] public enum NSTrackingAreaOptions { MouseEnteredAndExited = 0x01, MouseMoved = 0x02, ActiveAlways = 0x80, InVisibleRect = 0x200 }

    [Flags]
    public enum NSEventModifierMask : ulong
    {
        AlphaShiftKeyMask = 1 << 16,
        ShiftKeyMask = 1 << 17,
        ControlKeyMask = 1 << 18,
        AlternateKeyMask = 1 << 19,
        CommandKeyMask = 1 << 20,
        DeviceIndependentModifierFlagsMask = 0xffff0000,
    }

    public class NSEvent : NSObject
    {
        internal NSEvent(string characters, NSEventModifierMask modifiers)
        {
            CharactersIgnoringModifiers = characters;
            ModifierFlags = modifiers;
        }

        /// <summary>
        /// Every event reports KeyDown in this stub, unlike AppKit, where Type gives the kind of
        /// event that actually occurred.
        /// </summary>
        public NSEventType Type => NSEventType.KeyDown;
        public string CharactersIgnoringModifiers { get; }
        public NSEventModifierMask ModifierFlags { get; }
    }

    public class NSColor : NSObject
    {
        /// <summary>
        /// The components are ignored in this stub, so every color is alike; AppKit's NSColor keeps
        /// the components it is given.
        /// </summary>
        public static NSColor FromRgb(int red, int green, int blue) => new NSColor();
        public static NSColor FromSrgb(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor();

        public CGColor CGColor { get; } = new CGColor();

        public void SetStroke() { }
    }

    public class NSFont : NSObject
    {
        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont();
    }

    public class NSFontManager : NSObject
    {
        public static NSFontManager SharedFontManager { get; } = new NSFontManager();

        /// <summary>
        /// The trait is ignored and the same font comes back, unlike AppKit, which returns a font
        /// with the trait applied when one is available.
        /// </summary>
        public NSFont ConvertFont(NSFont fontObj, NSFontTraitMask trait) => fontObj;
    }

    public class NSImage : NSObject
    {
    }

    public class NSAppearance : NSObject
    {
        public static NSString NameDarkAqua { get; } = new NSString("NSAppearanceNameDarkAqua");

        /// <summary>
        /// The name is ignored in this stub; AppKit returns the appearance that the name
        /// identifies.
        /// </summary>
        public static NSAppearance GetAppearance(NSString name) => new NSAppearance();
    }

    public class NSBezierPath : NSObject
    {
        public nfloat LineWidth { get; set; }

        public void MoveTo(CGPoint point) { }
        public void LineTo(CGPoint point) { }
        public void Stroke() { }
    }

    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSObject userInfo) { }
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        /// <summary>
        /// Nothing is opened: this stub prints the path and always returns true. AppKit opens the
        /// file with its default application and returns whether that succeeded.
        /// </summary>
        public bool OpenFile(string fullPath)
        {
            Console.WriteLine("open " + fullPath);
            return true;
        }
    }

    public class NSMenu : NSObject
    {
        public NSMenuItem[] Items { get; internal set; } = new NSMenuItem[0];
    }

    public class NSMenuItem : NSObject
    {
        internal string SegueDestination;

        public bool Enabled { get; set; } = true;
        public NSMenu Submenu { get; set; }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
    }

    public class NSApplication : NSResponder
    {
        public static NSApplication SharedApplication { get; private set; }

        public NSApplicationDelegate Delegate { get; set; }

        public static void Init()
        {
            SharedApplication ??= new NSApplication();
        }

        public static void Main(string[] args) => Host.Run(args);

        /// <summary>
        /// AppKit's terminate ends the process and never returns. This stub instead calls
        /// WillTerminate once, prints, sets Host.Terminated so the input loop stops, and returns.
        /// </summary>
        public void Terminate(NSObject sender)
        {
            if (Host.Terminated)
            {
                return;
            }
            Delegate?.WillTerminate(new NSNotification());
            Console.WriteLine("terminated");
            Host.Terminated = true;
        }

        /// <summary>Sends the action to the first responder: the field editor of the field being edited.</summary>
        public bool SendAction(Selector theAction, NSObject theTarget, NSObject sender)
        {
            // The target and sender are ignored, and only the front window's field editor is
            // tried. AppKit sends to a given target directly and otherwise searches the responder
            // chain.
            var editor = Host.FrontWindow?.Editor;
            return editor != null && editor.Client != null && editor.Perform(theAction.Name);
        }
    }

    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
        public NSResponder(NSCoder coder) { }
        public NSResponder(NSObjectFlag t) : base(t) { }

        public virtual bool BecomeFirstResponder() => true;
        public virtual void MouseDown(NSEvent theEvent) { }
        public virtual void MouseUp(NSEvent theEvent) { }
        public virtual void MouseEntered(NSEvent theEvent) { }
        public virtual void MouseExited(NSEvent theEvent) { }
    }

    public class NSView : NSResponder
    {
        internal NSWindow window;
        internal readonly List<NSView> Subviews = new List<NSView>();

        public NSView() { }
        public NSView(IntPtr handle) : base(handle) { }
        public NSView(NSCoder coder) : base(coder) { }
        public NSView(NSObjectFlag t) : base(t) { }
        public NSView(CGRect frameRect) { Frame = frameRect; }

        public NSView Superview { get; internal set; }
        public NSWindow Window => Superview != null ? Superview.Window : window;
        public bool Hidden { get; set; }
        public CGRect Frame { get; set; }
        public CGRect Bounds => new CGRect(0, 0, Frame.Width, Frame.Height);
        public CALayer Layer { get; set; }

        internal void AddSubview(NSView view)
        {
            view.Superview = this;
            Subviews.Add(view);
        }

        public virtual void ViewWillDraw() { }
        public virtual void DrawRect(CGRect dirtyRect) { }
        /// <summary>
        /// The rect is ignored here and only Hidden decides, unlike AppKit, which answers whether
        /// the rect overlaps the part of the view marked for redrawing.
        /// </summary>
        public virtual bool NeedsToDraw(CGRect rect) => !Hidden;
        public virtual void UpdateLayer() { }
        public virtual void UpdateTrackingAreas() { }
        /// <summary>
        /// Tracking areas are not kept in this stub, so no mouse-entered or mouse-exited events
        /// arrive through them; AppKit registers them with the view.
        /// </summary>
        public void AddTrackingArea(NSTrackingArea trackingArea) { }
        public void RemoveTrackingArea(NSTrackingArea trackingArea) { }
        /// <summary>
        /// Always false in this stub. AppKit's NSView passes the key equivalent on to its subviews
        /// and returns true if any of them handles it.
        /// </summary>
        public virtual bool PerformKeyEquivalent(NSEvent theEvent) => false;
    }

    public class NSControl : NSView
    {
        internal string ActionSelector;
        internal NSObject Target;
        string stringValue = "";

        public NSControl() { }
        public NSControl(IntPtr handle) : base(handle) { }
        public NSControl(NSCoder coder) : base(coder) { }
        public NSControl(NSObjectFlag t) : base(t) { }
        public NSControl(CGRect frameRect) : base(frameRect) { }

        public bool Enabled { get; set; } = true;
        public NSFocusRingType FocusRingType { get; set; }

        public virtual string StringValue
        {
            get { return stringValue; }
            set
            {
                stringValue = value ?? "";
                if (CurrentEditor != null)
                {
                    CurrentEditor.Value = stringValue;
                }
            }
        }

        /// <summary>The window's field editor while this control is being edited, else null.</summary>
        public NSText CurrentEditor => Window?.Editor.Client == this ? Window.Editor : null;

        internal void SetStringValueFromEditor(string value) => stringValue = value;

        internal void FireAction()
        {
            var method = Target?.GetType().GetMethods(Host.AnyInstance).FirstOrDefault(m =>
                m.GetCustomAttributes(typeof(ActionAttribute), true).Cast<ActionAttribute>().Any(a => a.Selector == ActionSelector) ||
                m.GetCustomAttributes(typeof(ExportAttribute), true).Cast<ExportAttribute>().Any(a => a.Selector == ActionSelector));
            method?.Invoke(Target, new object[] { this });
        }
    }

    public class NSButton : NSControl
    {
        internal bool IsRadio;

        public NSButton() { }
        public NSButton(IntPtr handle) : base(handle) { }
        public NSButton(NSCoder coder) : base(coder) { }
        public NSButton(NSObjectFlag t) : base(t) { }
        public NSButton(CGRect frameRect) : base(frameRect) { }
        public NSButton(System.Drawing.RectangleF frameRect) : base(new CGRect(frameRect.X, frameRect.Y, frameRect.Width, frameRect.Height)) { }

        public string Title { get; set; } = "";
        public NSAttributedString AttributedTitle { get; set; }
        public NSCellStateValue State { get; set; }

        /// <summary>A click: a radio button turns on and the others of its group (same action) turn off.</summary>
        internal void PerformClick()
        {
            if (IsRadio)
            {
                foreach (var other in Superview.Subviews.OfType<NSButton>().Where(b => b.IsRadio && b.ActionSelector == ActionSelector))
                {
                    other.State = NSCellStateValue.Off;
                }
                State = NSCellStateValue.On;
            }
            FireAction();
        }
    }

    public class NSTextField : NSControl
    {
        public NSTextField(IntPtr handle) : base(handle) { }

        public NSTextFieldCell Cell { get; set; } = new NSTextFieldCell(NSObjectFlag.Empty);
        public bool Bordered { get; set; }
        public bool Editable { get; set; } = true;

        /// <summary>The text changed notification, posted by DidChange.</summary>
        public event EventHandler Changed;

        public virtual void DidChange(NSNotification notification) => Changed?.Invoke(this, EventArgs.Empty);
        public virtual void DidEndEditing(NSNotification notification) { }
    }

    public class NSComboBox : NSTextField
    {
        internal readonly List<NSObject> Items = new List<NSObject>();

        public NSComboBox(IntPtr handle) : base(handle) { }

        public nint SelectedIndex { get; private set; } = -1;

        public event EventHandler SelectionChanged;
        public event EventHandler WillPopUp;
        public event EventHandler WillDismiss;

        public void Add(NSObject item) => Items.Add(item);

        public void RemoveAll()
        {
            Items.Clear();
            SelectedIndex = -1;
        }

        public NSObject GetItemObject(nint index) => Items[(int)index];

        /// <summary>The user picks an item from the pop-up list.</summary>
        internal void PickItem(int index)
        {
            WillPopUp?.Invoke(this, EventArgs.Empty);
            SelectedIndex = index;
            StringValue = Items[index].ToString();
            WillDismiss?.Invoke(this, EventArgs.Empty);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSCell : NSObject
    {
        public NSCell(IntPtr handle) : base(handle) { }
        public NSCell(NSObjectFlag t) : base(t) { }

        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView) { }
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) { }
        /// <summary>
        /// Both do nothing in this stub; AppKit's cell sets up the given field editor over the
        /// frame to select or edit its text.
        /// </summary>
        public virtual void SelectWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength) { }
        public virtual void EditWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent) { }
    }

    public class NSTextFieldCell : NSCell
    {
        public NSTextFieldCell(IntPtr handle) : base(handle) { }
        public NSTextFieldCell(NSObjectFlag t) : base(t) { }
        public NSTextFieldCell(NSCoder coder) : base(NSObjectFlag.Empty) { }

        public NSColor BackgroundColor { get; set; }
        public NSAttributedString PlaceholderAttributedString { get; set; }
    }

    public class NSSecureTextFieldCell : NSTextFieldCell
    {
        public NSSecureTextFieldCell(IntPtr handle) : base(handle) { }
        public NSSecureTextFieldCell(NSObjectFlag t) : base(t) { }
        public NSSecureTextFieldCell(NSCoder coder) : base(coder) { }
    }

    public class NSComboBoxCell : NSTextFieldCell
    {
        public NSComboBoxCell(IntPtr handle) : base(handle) { }
        public NSComboBoxCell(NSObjectFlag t) : base(t) { }
        public NSComboBoxCell(NSCoder coder) : base(NSObjectFlag.Empty) { }
        public NSComboBoxCell(string aString) : base(NSObjectFlag.Empty) { }
    }

    public class NSScrollView : NSView
    {
        public NSScrollView(IntPtr handle) : base(handle) { }

        public NSView DocumentView { get; set; }
    }

    /// <summary>
    /// Text with a selection. As a window's field editor it edits its Client's text: cut, copy, paste, selectAll, undo
    /// and redo, with an in-process pasteboard.
    /// </summary>
    public class NSText : NSView
    {
        static string pasteboard = "";
        readonly Stack<(string, NSRange)> undo = new Stack<(string, NSRange)>(), redo = new Stack<(string, NSRange)>();
        string value = "";
        NSRange selectedRange;

        public NSText() { }
        public NSText(IntPtr handle) : base(handle) { }

        internal NSTextField Client;

        public string Value
        {
            get { return value; }
            set
            {
                this.value = value ?? "";
                SelectedRange = selectedRange;
            }
        }

        public NSRange SelectedRange
        {
            get { return selectedRange; }
            set
            {
                var location = Math.Clamp((int)value.Location, 0, this.value.Length);
                selectedRange = new NSRange(location, Math.Clamp((int)value.Length, 0, this.value.Length - location));
            }
        }

        internal void BeginEditing(NSTextField client)
        {
            Client = client;
            Value = client.StringValue;
            SelectedRange = new NSRange(Value.Length, 0);
            undo.Clear();
            redo.Clear();
        }

        string Selected => value.Substring((int)selectedRange.Location, (int)selectedRange.Length);

        internal void Replace(string text)
        {
            undo.Push((value, selectedRange));
            redo.Clear();
            var at = (int)selectedRange.Location;
            SetText(value.Remove(at, (int)selectedRange.Length).Insert(at, text), new NSRange(at + text.Length, 0));
        }

        void SetText(string text, NSRange selection)
        {
            value = text;
            SelectedRange = selection;
            Client.SetStringValueFromEditor(text);
            Client.DidChange(new NSNotification());
        }

        void Restore(Stack<(string, NSRange)> from, Stack<(string, NSRange)> to)
        {
            if (from.Count > 0)
            {
                to.Push((value, selectedRange));
                var (text, selection) = from.Pop();
                SetText(text, selection);
            }
        }

        internal bool Perform(string selector)
        {
            switch (selector)
            {
                case "cut:":
                    if (selectedRange.Length > 0)
                    {
                        pasteboard = Selected;
                        Replace("");
                    }
                    return true;
                case "copy:":
                    if (selectedRange.Length > 0)
                    {
                        pasteboard = Selected;
                    }
                    return true;
                case "paste:":
                    Replace(pasteboard);
                    return true;
                case "selectAll:":
                    SelectedRange = new NSRange(0, value.Length);
                    return true;
                case "undo:":
                    Restore(undo, redo);
                    return true;
                case "redo:":
                    Restore(redo, undo);
                    return true;
            }
            return false;
        }
    }

    public class NSTextView : NSText
    {
        public NSTextView(IntPtr handle) : base(handle) { }
    }

    public class NSWindow : NSResponder
    {
        internal readonly NSText Editor = new NSText();
        internal readonly List<NSWindow> Sheets = new List<NSWindow>();
        internal bool Visible;
        NSViewController contentViewController;

        public NSWindow() { }
        public NSWindow(IntPtr handle) : base(handle) { }

        public string Title { get; set; } = "";
        public NSAppearance Appearance { get; set; }
        public bool TitlebarAppearsTransparent { get; set; }
        public NSObject WeakDelegate { get; set; }
        public NSMenu Menu { get; set; }
        public NSWindowStyle StyleMask { get; set; } = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable;
        public NSView ContentView { get; private set; }

        public event EventHandler WillClose;

        /// <summary>Shows the controller's view in this window; a visible window tells the old and new controllers.</summary>
        public NSViewController ContentViewController
        {
            get { return contentViewController; }
            set
            {
                var old = contentViewController;
                if (Visible)
                {
                    old?.ViewWillDisappear();
                }
                if (old != null)
                {
                    old.View.window = null;
                    Editor.Client = null;
                }
                contentViewController = value;
                ContentView = value.View;
                ContentView.window = this;
                if (Visible)
                {
                    value.ViewWillAppear();
                    value.ViewDidAppear();
                }
            }
        }

        /// <summary>
        /// Both arguments are ignored, and the window's one editor always comes back. AppKit
        /// returns null when createFlag is false and no field editor exists yet.
        /// </summary>
        public NSText FieldEditor(bool createFlag, NSObject forObject) => Editor;

        internal void Show()
        {
            Visible = true;
            ContentViewController.ViewWillAppear();
            ContentViewController.ViewDidAppear();
        }

        internal void Close()
        {
            ContentViewController?.ViewWillDisappear();
            WillClose?.Invoke(this, EventArgs.Empty);
            Visible = false;
            Host.Windows.Remove(this);
        }
    }

    public class NSWindowController : NSResponder
    {
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) : base(coder) { }
        /// <summary>
        /// The nib name is ignored and no window is loaded, whereas AppKit loads the named nib's
        /// window when Window is first read.
        /// </summary>
        public NSWindowController(string windowNibName) { }

        public NSWindow Window { get; set; }

        public virtual void WindowDidLoad() { }
    }

    public class NSViewController : NSResponder
    {
        internal System.Xml.Linq.XElement Scene;
        NSView view;

        public NSViewController(IntPtr handle) : base(handle) { }

        /// <summary>Loaded from the storyboard when first asked for; then ViewDidLoad.</summary>
        public NSView View
        {
            get
            {
                if (view == null && Scene != null)
                {
                    view = Host.LoadView(this);
                    ViewDidLoad();
                }
                return view;
            }
        }

        public virtual NSObject RepresentedObject { get; set; }

        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender) { }

        public void PerformSegue(string identifier, NSObject sender) => Host.PerformSegue(this, identifier, sender);

        public void PresentViewControllerAsSheet(NSViewController viewController)
        {
            var sheet = new NSWindow();
            sheet.ContentViewController = viewController;
            // A view still being put into its window (a segue from ViewDidLoad) has none yet: the front window takes the sheet.
            (View.Window ?? Host.FrontWindow).Sheets.Add(sheet);
            sheet.Show();
        }

        public void DismissViewController(NSViewController viewController)
        {
            var sheet = viewController.View.Window;
            viewController.ViewWillDisappear();
            sheet.Visible = false;
            View.Window?.Sheets.Remove(sheet);
        }

        /// <summary>
        /// Does nothing in this stub; AppKit removes the controller from its parent's child view
        /// controllers.
        /// </summary>
        public void RemoveFromParentViewController() { }
    }

    public class NSStoryboardSegue : NSObject
    {
        public NSStoryboardSegue() { }
        public NSStoryboardSegue(IntPtr handle) : base(handle) { }
        public NSStoryboardSegue(NSObjectFlag x) : base(x) { }

        public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
        {
            Identifier = identifier;
            SourceController = sourceController;
            DestinationController = destinationController;
        }

        public string Identifier { get; }
        public NSObject SourceController { get; }
        public NSObject DestinationController { get; }

        /// <summary>A sheet segue presents the destination as a sheet of the source; a show segue opens its window.</summary>
        public virtual void Perform()
        {
            if (DestinationController is NSWindowController windowController)
            {
                Host.ShowWindow(windowController.Window);
            }
            else
            {
                ((NSViewController)SourceController).PresentViewControllerAsSheet((NSViewController)DestinationController);
            }
        }
    }
}
