// Stands in for Xamarin.Mac's CoreGraphics, CoreAnimation, ObjCRuntime and AVFoundation namespaces: only what the
// Mac program calls. Nothing is drawn.
using Foundation;

namespace CoreGraphics
{
    public struct CGSize
    {
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
    }

    public struct CGPoint
    {
        public nfloat X { get; set; }
        public nfloat Y { get; set; }

        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public CGPoint(double x, double y) : this((nfloat)x, (nfloat)y) { }
    }

    public struct CGRect
    {
        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
        public CGSize Size => new CGSize { Width = Width, Height = Height };

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public class CGColor
    {
    }
}

namespace CoreAnimation
{
    public class CALayer : NSObject
    {
        public static CALayer Create() => new CALayer();

        public CoreGraphics.CGColor BackgroundColor { get; set; }
        public nfloat CornerRadius { get; set; }
    }
}

namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name) { Name = name; }

        public string Name { get; }
    }
}

namespace AVFoundation
{
    /// <summary>The Info page imports AVFoundation and uses none of it; this type only makes the namespace exist.</summary>
    public static class AVFoundationNamespace
    {
    }
}
