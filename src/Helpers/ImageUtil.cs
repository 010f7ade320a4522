using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Helpers
{
	public static class ImageUtil
	{
		/// <summary>
		/// Premultiplied 32-bit BGRA, the one pixel format that RenderTargetBitmap takes.
		/// </summary>
		public static readonly PixelFormat DefaultPixelformat = PixelFormats.Pbgra32;

		public const double DefaultDPI = 96;

		/// <summary>
		/// An image of the bytes in the default pixel format at the default DPI.
		/// </summary>
		public static BitmapSource BytesToImage(byte[] data, int width, int height)
		{
			return BytesToImage(data, width, height, DefaultPixelformat, DefaultDPI, DefaultDPI, 0, null);
		}

		/// <summary>
		/// A frozen image of the bytes, row by row; a stride of 0 means width times the bytes of a
		/// pixel. Null when there are no bytes or fewer than the image needs.
		/// </summary>
		public static BitmapSource BytesToImage(byte[] data, int width, int height, PixelFormat pixelFormat, double dpiX, double dpiY, int stride, BitmapPalette palette)
		{
			if (0 == stride)
			{
				stride = width * ((pixelFormat.BitsPerPixel + 7) / 8);
			}
			if ((null == data) || (data.Length < stride * height))
			{
				return null;
			}
			BitmapSource image = BitmapSource.Create(width, height, dpiX, dpiY, pixelFormat, palette, data, stride);
			image.Freeze();
			return image;
		}

		/// <summary>
		/// The pixels of the image, row by row.
		/// </summary>
		public static byte[] ImageToBytes(BitmapSource image)
		{
			int stride = image.PixelWidth * ((image.Format.BitsPerPixel + 7) / 8);
			byte[] data = new byte[stride * image.PixelHeight];
			image.CopyPixels(data, stride, 0);
			return data;
		}
	}
}
