/*
 * Builds an in-memory bitmap filled with random pixel bytes, for use as a placeholder image.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Renrimex.RAMDisk.ClassicControls.Designer
{
	internal static class MockImageSource
	{
		/// <summary>Generates an <see cref="ImageSource"/> with random pixel values.</summary>
		internal static ImageSource RandomImage(int width, int height)
		{
			var pixelFormat = PixelFormats.Bgr32;
			// Rounds bits up to whole bytes: Bgr32 has 32 bits, so (32 + 7) / 8 = 4.
			int bytesPerPixel = (pixelFormat.BitsPerPixel + 7) / 8;
			// Row length in bytes with no padding; a 10-pixel-wide image gives 40.
			int stride = width * bytesPerPixel;

			var imageData = new byte[stride * height];
			var rng = new Random();
			rng.NextBytes(imageData);

			// 96 dpi both ways and no palette, since Bgr32 is not indexed.
			return BitmapSource.Create(
				width,
				height,
				96,
				96,
				pixelFormat,
				null,
				imageData,
				stride);
		}
	}
}
