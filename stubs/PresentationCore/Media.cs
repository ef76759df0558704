// Stand-in for WPF's PresentationCore (System.Windows.Media), which Mono lacks: the types the console program loads. Nothing is drawn.
using System.IO;

namespace System.Windows.Media
{
    /// <summary>An image; nothing is drawn here.</summary>
    public abstract class ImageSource
    {
    }

    public abstract class Brush
    {
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }

    public static class Colors
    {
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }

        public static Color WhiteSmoke { get { return Color.FromArgb(255, 245, 245, 245); } }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>An image read from a stream; the bytes are kept, not decoded.</summary>
    public sealed class BitmapFrame : ImageSource
    {
        private BitmapFrame(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        public static BitmapFrame Create(Stream bitmapStream)
        {
            var buffer = new MemoryStream();
            bitmapStream.CopyTo(buffer);
            return new BitmapFrame(buffer.ToArray());
        }
    }
}
