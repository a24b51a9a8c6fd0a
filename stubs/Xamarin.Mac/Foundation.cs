// Stands in for Xamarin.Mac's Foundation namespace: only what the Mac program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AppKit;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : Attribute
    {
        public ActionAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : Attribute
    {
    }

    public sealed class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = new NSObjectFlag();
    }

    public class NSObject : IDisposable
    {
        public NSObject() { }
        public NSObject(IntPtr handle) { }
        public NSObject(NSObjectFlag t) { }

        public virtual void AwakeFromNib() { }

        /// <summary>
        /// Releases nothing in this stub; Xamarin.Mac's NSObject.Dispose releases the native object
        /// it wraps.
        /// </summary>
        public void Dispose() { }
    }

    public class NSCoder : NSObject
    {
    }

    public class NSNotification : NSObject
    {
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string value) { this.value = value; }

        public override string ToString() => value;
    }

    public struct NSRange
    {
        public nint Location;
        public nint Length;

        public NSRange(nint location, nint length)
        {
            Location = location;
            Length = length;
        }
    }

    public static class NSStringAttributeKey
    {
        public static NSString Font { get; } = new NSString("NSFont");
        public static NSString ForegroundColor { get; } = new NSString("NSColor");
    }

    public class NSAttributedString : NSObject
    {
        public NSAttributedString(string str, NSFont font = null, NSColor foregroundColor = null) { }
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(string str) : base(str) { }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range) { }

        public void SetAlignment(NSTextAlignment alignment, NSRange range) { }
    }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        /// <summary>The program's folder, which holds Info.plist and the storyboard.</summary>
        internal string ResourcePath => AppContext.BaseDirectory;

        Dictionary<string, string> info;

        public NSObject ObjectForInfoDictionary(string key)
        {
            // Every value becomes an NSString of the next element's text. Foundation instead
            // returns numbers, booleans, arrays and dictionaries as their own object types.
            info ??= XDocument.Load(Path.Combine(ResourcePath, "Info.plist")).Root.Element("dict").Elements("key")
                .ToDictionary(k => k.Value, k => ((XElement)k.NextNode).Value);
            return info.TryGetValue(key, out var value) ? new NSString(value) : null;
        }
    }

    public class NSTimer : NSObject
    {
        internal DateTime FireDate;
        internal Action<NSTimer> Block;

        public static NSTimer CreateScheduledTimer(double seconds, bool repeats, Action<NSTimer> block)
        {
            // repeats is ignored and the timer fires once; a repeating Foundation timer keeps
            // firing every interval until it is invalidated.
            var timer = new NSTimer { FireDate = DateTime.UtcNow.AddSeconds(seconds), Block = block };
            Host.Timers.Add(timer);
            return timer;
        }
    }
}
