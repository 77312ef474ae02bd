// Stands in for ZXing.Net.Mobile (ZXing.Mobile) on Android: barcode images as Bitmaps; the camera scanner has no camera, so it scans only what a test supplies.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Mobile
{
	public class BarcodeWriter : BarcodeWriter<Bitmap>
	{
		public BarcodeWriter()
		{
			Renderer = new BitmapRenderer();
		}
	}

	// Draws the dark modules black on white, one pixel per module, a rectangle per run of a row.
	public class BitmapRenderer : IBarcodeRenderer<Bitmap>
	{
		public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
		{
			return Render(matrix, format, content, null);
		}

		public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
		{
			Bitmap bitmap = Bitmap.CreateBitmap(matrix.Width, matrix.Height, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas(bitmap);
			Paint black = new Paint();
			black.Color = Color.Black;
			canvas.DrawColor(Color.White);
			for (int y = 0; y < matrix.Height; y++)
			{
				for (int x = 0; x < matrix.Width; x++)
				{
					int start = x;
					while (x < matrix.Width && matrix[x, y])
					{
						x++;
					}
					if (x > start)
					{
						canvas.DrawRect(start, y, x, y + 1, black);
					}
				}
			}
			return bitmap;
		}
	}

	public class MobileBarcodeScanningOptions
	{
		public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
	}

	public class MobileBarcodeScanner
	{
		static readonly Queue<Result> supplied = new Queue<Result>();

		// Test hook: the next scan gives this result (there is no camera).
		public static void Supply(Result result)
		{
			lock (supplied)
			{
				supplied.Enqueue(result);
			}
		}

		public Task<Result> Scan()
		{
			return Scan(new MobileBarcodeScanningOptions());
		}

		// The next supplied result of a wanted format, or null (the scan is cancelled) when none is left.
		public Task<Result> Scan(MobileBarcodeScanningOptions options)
		{
			lock (supplied)
			{
				while (supplied.Count > 0)
				{
					Result r = supplied.Dequeue();
					if (options.PossibleFormats == null || options.PossibleFormats.Count == 0 || options.PossibleFormats.Contains(r.BarcodeFormat))
					{
						return Task.FromResult(r);
					}
				}
			}
			return Task.FromResult<Result>(null);
		}
	}
}

namespace ZXing.Mobile.Resource
{
	public static class Id
	{
		public static int contentFrame;
	}

	public static class Layout
	{
		public static int zxingscanneractivitylayout;
		public static int zxingscannerfragmentlayout;
	}
}
