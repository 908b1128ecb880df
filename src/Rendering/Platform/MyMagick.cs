/*
 * Loads, animates and saves images through Magick.NET: a still image is held in magickImage and an
 * animation in magickImages. Loading fills one of them, and computeDimensions derives the canvas
 * size from it. goToFirstFrame and goToNextFrame then composite frames, one step at a time, into
 * the System.Drawing platformBitmap, following each frame's dispose and compose settings. saveFile
 * picks a writer from the destination suffix and reads the source itself when nothing is held. It
 * writes to a .tmp file and renames it into place on success. Progress and abort requests pass
 * through the task fields, which imageProgressCB updates during Magick operations.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ImageMagick;
using ImageMagick.Formats;
using Rendering.Mathe;
using Rendering.FileIO;

namespace Rendering.Platform {
	/// <summary>
	/// Holds one image or animation at a time. Each load starts with disposeImage, and callers read
	/// results through the public fields errorText, platformBitmap and saveHasBegun.
	/// </summary>
	public class MyMagick {
	// global

		public string errorText;   // assigned in loadFile(), saveFile(), and goToFrame()
		/// <summary>
		/// Owned by this instance: it is disposed by disposeImage, replaced frame by frame in
		/// goToFrame and optionally disposed by platformToMagick, so a reference held by a caller
		/// can become invalid after those calls.
		/// </summary>
		public Bitmap platformBitmap;   // assigned in loadFile(), goToFrame(), and platformToMagick()
		/// <summary>
		/// Set false on entry and true only after the format check and any source read have
		/// succeeded, so a caller can tell early rejection from a failure during writing.
		/// </summary>
		public bool saveHasBegun;   // assigned in saveFile()

		/// <summary>
		/// Static and set before the setup work, so the native library setup in magickInit runs at
		/// most once per process, even if that setup fails.
		/// </summary>
		private static bool loadedDLL;   // assigned in magickInit()
		/// <summary>
		/// dlopen flag bits RTLD_NOW (2) and RTLD_DEEPBIND (8), combined for the Unix load in
		/// magickInit.
		/// </summary>
		private const int kRTLD_NOW_DEEPBIND = 2 | 8;

		/// <summary>
		/// Called only on Unix from magickInit; the returned handle isn't stored.
		/// </summary>
		[DllImport("libdl.so.2")]
		private static extern IntPtr dlopen(string fileName, int flags);


	// instance

		private string fileName;
		/// <summary>
		/// Canvas width; for animations computeDimensions grows it to the largest page extent, and
		/// goToFrame pads smaller frames to it.
		/// </summary>
		private int width;
		private int height;
		private MagickImage magickImage;            // used for still images, not used for animated images
		private MagickImageCollection magickImages;  // used for animated images, not used for still images
		/// <summary>
		/// Keeps the canvas as it was before a frame whose dispose method is Previous, so the
		/// following frame can draw onto that saved state.
		/// </summary>
		private Bitmap platformPrevBitmap;  // used by goToFrame() when restoring the previous frame is required

		private double animDuration;   // assigned in loadFile() and saveFile(), used by fullDuration(), but otherwise irrelevant
		private int animCurFrame;   // assigned in goToFrame(), used by goToNextFrame(), keeps track of [magickImages]

		private double taskProgress;   // assigned in imageProgressCB(), reset/used by loadAsAnimation() and saveFile()
		private int taskFrameIndex;   // assigned in imageProgressCB()
		private bool taskAbort;   // assigned in abort(), assigned to false by imageProgressCB(), loadAsAnimation() and saveFile()
		private bool taskWasAborted;   // assigned in imageProgressCB() and loadAsAnimation(), assigned to false by loadAsAnimation() and saveFile()

		private bool imageIsFileSequence;   // assigned in loadAsAnimation(), set to false by disposeImage(), used by isFileSequence()
		private bool taskAnimAlphaForBorder;   // assigned in computeDimensions(), used by saveFile()

	// instance -- constructor

		public MyMagick() {
			errorText = "";
			platformBitmap = null;
			saveHasBegun = false;

			// The native library must be in place before any Magick type is created, so setup runs
			// first in the constructor.
			magickInit();

			fileName = "";
			width = 0;
			height = 0;
			magickImage = null;
			magickImages = null;
			platformPrevBitmap = null;

			animDuration = 0.0;
			// Starting at -1 means the first goToNextFrame computes frame 0 and the first
			// goToFrame(0) can't take the same-frame shortcut.
			animCurFrame = -1;

			taskProgress = 0.0;
			// -1 means no frame index has been reported yet.
			taskFrameIndex = -1;
			taskAbort = false;
			taskWasAborted = false;
			imageIsFileSequence = false;
			taskAnimAlphaForBorder = false;
		}

	// private global methods

		private static void magickInit() {
			if (!loadedDLL) {
				loadedDLL = true;
				// The embedded native DLL is unpacked only when Magick is usable and the
				// application runs from embedded resources; the x64 or x86 Q8 build is chosen by
				// process bitness.
				if (magickIsEnabled() && MyFile.embeddedResourcesUsed()) {
					if (Environment.Is64BitProcess) {
						MyFile.loadDLLFromEmbeddedResource("Magick.Native-Q8-x64.dll","Magick.Native-7.1.0.30");
					} else {
						MyFile.loadDLLFromEmbeddedResource("Magick.Native-Q8-x86.dll","Magick.Native-7.1.0.30");
					}
				}
				// On Unix the native .so that sits beside the Magick.NET assembly is preloaded,
				// and its name is built from the lower-cased process architecture.
				if (magickIsEnabled() && Environment.OSVersion.Platform == PlatformID.Unix) {
					// The native library carries its own GLib. Bound deep, it keeps to it instead of
					// the GLib that WinForms already loaded; mixing the two aborts the process.
					dlopen(Path.Combine(Path.GetDirectoryName(typeof(MagickImage).Assembly.Location), "libMagick.Native-Q8-" +
						RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant() + ".dll.so"), kRTLD_NOW_DEEPBIND);
				}
			}
		}

	// private global methods

		private static void autoOrient(IMagickImage<byte> theImage) {
			if (theImage == null) return;
			// ImageMagick can report Undefined or TopLeft while the EXIF profile still holds a
			// different value. Copying an EXIF value in 2..8 into Orientation lets AutoOrient act
			// on it. Example: EXIF 6 with Orientation Undefined becomes (OrientationType)6.
			if ((theImage.Orientation == OrientationType.Undefined) ||
				(theImage.Orientation == OrientationType.TopLeft)) {
				IExifProfile exifData = theImage.GetExifProfile();
				if (exifData != null) {
					IExifValue orientationTag = exifData.GetValue(ExifTag.Orientation);
					if (orientationTag != null) {
						ushort v = (ushort)orientationTag.GetValue();
						if ((v > 1) && (v <= 8)) theImage.Orientation = (OrientationType)v;
					}
				}
			}
			// Runs in every case, using whatever Orientation the image carries by now.
			theImage.AutoOrient();
		}

	// private global methods

		private static MagickImageCollection createMipmaps(IMagickImage<byte> target) {
			// Builds a chain of clones with each side halved by integer division until either side
			// reaches 0. Example 100x60: 100x60, 50x30, 25x15, 12x7, 6x3, 3x1, then 1x0 stops. The
			// caller owns the returned collection and must dispose it.
			MagickImageCollection mipmaps = new MagickImageCollection();
			for (int w = (int)target.Width, h = (int)target.Height; (w > 0) && (h > 0); w /= 2, h /= 2) {
				mipmaps.Add(target.Clone());
				// Level 0 stays the original; IgnoreAspectRatio forces the exact halved size even
				// where the halves round differently, as in 25x15 to 12x7.
				if (w != target.Width) {
					MagickGeometry size = new MagickGeometry((uint)w,(uint)h);
					size.IgnoreAspectRatio = true;
					mipmaps[mipmaps.Count - 1].Resize(size);
				}
			}
			return mipmaps;
		}

	// private global methods

		// Stand in for Magick.NET.SystemDrawing's ToBitmap() and Image.Create(bitmap): the pixels
		// are copied through LockBits, 32-bit ARGB with alpha, else 24-bit RGB.
		private static Bitmap magickToBitmap(IMagickImage<byte> image) {
			bool alpha = image.HasAlpha;
			Bitmap bitmap = new Bitmap((int)image.Width,(int)image.Height,alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
			// The BGR/BGRA byte order matches the in-memory layout of GDI+ 24bpp RGB and 32bpp
			// ARGB, so the bytes can be copied without reordering.
			byte[] pixels = image.GetPixels().ToByteArray(alpha ? "BGRA" : "BGR");
			BitmapData data = bitmap.LockBits(new Rectangle(0,0,bitmap.Width,bitmap.Height),ImageLockMode.WriteOnly,bitmap.PixelFormat);
			// ToByteArray returns tightly packed rows, but Stride can be larger because of 4-byte
			// row padding, so rows are copied one at a time. Example: width 5 RGB gives 15 packed
			// bytes against a stride of 16.
			int rowBytes = bitmap.Width * (alpha ? 4 : 3);
			for (int y = 0; y < bitmap.Height; y++) System.Runtime.InteropServices.Marshal.Copy(pixels,y * rowBytes,data.Scan0 + y * data.Stride,rowBytes);
			bitmap.UnlockBits(data);
			return bitmap;
		}

		private static MagickImage bitmapToMagick(Bitmap bitmap) {
			bool alpha = Image.IsAlphaPixelFormat(bitmap.PixelFormat);
			// Asking LockBits for 24bpp RGB or 32bpp ARGB makes GDI+ convert other source formats,
			// so the copied bytes always match the BGR or BGRA map used below.
			BitmapData data = bitmap.LockBits(new Rectangle(0,0,bitmap.Width,bitmap.Height),ImageLockMode.ReadOnly,alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
			int rowBytes = bitmap.Width * (alpha ? 4 : 3);
			byte[] pixels = new byte[rowBytes * bitmap.Height];
			for (int y = 0; y < bitmap.Height; y++) System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride,pixels,y * rowBytes,rowBytes);
			bitmap.UnlockBits(data);
			MagickImage image = new MagickImage();
			// StorageType.Char means one byte per channel, matching the packed rows copied above.
			image.ReadPixels(pixels,new PixelReadSettings((uint)bitmap.Width,(uint)bitmap.Height,StorageType.Char,alpha ? "BGRA" : "BGR"));
			return image;
		}

	// private global methods

		private static MagickImage magickFromPNG(PngImage thePNG) {
			try {
				using (MemoryStream mem = new MemoryStream()) {
					thePNG.writeFile(mem,true);
					// The stream must be rewound after writing, or the decoder starts at its end.
					// Any failure returns null, and loadPNG then reports that the read failed.
					mem.Position = 0;
					return new MagickImage(mem);
				}
			} catch {}
			return null;
		}

	// private global methods

		private static MagickImageCollection magickFromPNG(PngImage thePNG, bool coalesce) {
			MagickImageCollection magickImages;
			int numFrames = thePNG.getNumFrames();

			// With at most one frame, the whole PNG goes through ImageMagick's own reader as a
			// collection.
			if (numFrames <= 1) {
				try {
					using (MemoryStream mem = new MemoryStream()) {
						thePNG.writeFile(mem,true);
						mem.Position = 0;
						return new MagickImageCollection(mem);
					}
				} catch {}
				return null;
			}

			// Each APNG frame is written out as a standalone PNG and decoded separately; the f-th
			// fcTL chunk supplies its placement, timing and dispose/blend ops.
			magickImages = new MagickImageCollection();
			try {
				for (int f = 0; f <numFrames; f++) {
					int index;
					PngChunk fcTL;
					IMagickImage<byte> frame;
					PngDisposeOps dispose = PngDisposeOps.none;
					PngBlendOps blend = PngBlendOps.source;
					int xOffset = 0, yOffset = 0, width = 0, height = 0;

					using (MemoryStream mem = new MemoryStream()) {
						thePNG.writeFrame(mem,f);
						mem.Position = 0;
						frame = new MagickImage(mem);
					}
					// A negative index means the frame has no fcTL chunk, so dispose none, blend
					// source and zero offsets and sizes stay in effect.
					index = thePNG.getNthChunk(PngChunk.kChunkType_fcTL,f);
					fcTL = (index < 0 ? null : thePNG.theChunks[index]);
					if (fcTL != null) {
						// Offsets follow the APNG fcTL layout: width at 4, height 8, x 12, y 16,
						// delay numerator 20, delay denominator 22, dispose byte 24, blend byte
						// 25.
						dispose = (PngDisposeOps)fcTL.getUInt8(24);
						blend = (PngBlendOps)fcTL.getUInt8(25);
						width = fcTL.getInt32(4);
						height = fcTL.getInt32(8);
						xOffset = fcTL.getInt32(12);
						yOffset = fcTL.getInt32(16);
					}

					// Coalescing turns each later frame into a full canvas, starting from what the
					// previous frame's dispose op leaves behind. That is a copy of frame f-1 for
					// none, a copy of frame f-2 for previous (from f=2 on) and a transparent
					// canvas the size of frame 0 otherwise. This frame's pixels are then copied in
					// at its offset.
					if (coalesce && f != 0 && index >= 0) {
						IMagickImage<byte> img;
						index = thePNG.getNthChunk(PngChunk.kChunkType_fcTL,f-1);
						PngDisposeOps fdispose = (PngDisposeOps)thePNG.theChunks[index].getUInt8(24);
						if ((fdispose == PngDisposeOps.previous) && (f > 1)) img = new MagickImage(magickImages[f-2]);
						else if (fdispose == PngDisposeOps.none) img = new MagickImage(magickImages[f-1]);
						else img = new MagickImage(MagickColors.Transparent,magickImages[0].Width,magickImages[0].Height);
						// Copy replaces the pixels of the covered region, alpha included; the
						// composed canvas takes the place of the decoded frame, which is disposed
						// because it is never added.
						img.Composite(frame,xOffset,yOffset,CompositeOperator.Copy);
						frame.Dispose();
						frame = img;
					}

					if (fcTL != null) {
						// The delay numerator becomes AnimationDelay and the denominator becomes
						// ticks per second, so frameDuration yields num/den seconds; 1/10 gives
						// 0.1 s.
						frame.AnimationDelay = (ushort)fcTL.getInt16(20);
						frame.AnimationTicksPerSecond = fcTL.getInt16(22);
					}
					// Coalesced frames are full canvases and get Background dispose. Uncoalesced
					// frames keep their offset in Page, and their APNG dispose ops are mapped onto
					// the GIF ones that goToFrame reads.
					if (coalesce) {
						frame.GifDisposeMethod = GifDisposeMethod.Background;
					} else {
						frame.Page = new MagickGeometry(xOffset,yOffset,(uint)width,(uint)height);
						if (dispose == PngDisposeOps.none) frame.GifDisposeMethod = GifDisposeMethod.None;
						else if (dispose == PngDisposeOps.background) frame.GifDisposeMethod = GifDisposeMethod.Background;
						else if (dispose == PngDisposeOps.previous) frame.GifDisposeMethod = GifDisposeMethod.Previous;
						// Source blend becomes Copy compose, which goToFrame turns into SourceCopy
						// drawing; for Over blend Compose isn't set here.
						if (blend == PngBlendOps.source) frame.Compose = CompositeOperator.Copy;
					}

					magickImages.Add(frame);
				}

				return magickImages;
			} catch {}
			// Any exception discards the partly built collection and returns null.
			magickImages.Dispose();
			return null;
		}

	// private global methods

		private static PngImage magickToPNG(MagickImageCollection magickImages, int width, int height) {
			// The APNG is built through PngImage.addFrame, one PNG stream per frame, instead of
			// ImageMagick's APNG writer.
			PngImage thePNG = new PngImage();

			// take care of image size mismatch
			if ((magickImages[0].Width != width) || (magickImages[0].Height != height)) {
				MagickImage magickImage = new MagickImage(MagickColors.Transparent,(uint)width,(uint)height);
				magickImage.Composite(magickImages[0],magickImages[0].Page.X,magickImages[0].Page.Y,CompositeOperator.Copy);
				magickImage.AnimationDelay = magickImages[0].AnimationDelay;
				magickImage.AnimationTicksPerSecond = magickImages[0].AnimationTicksPerSecond;
				magickImage.GifDisposeMethod = magickImages[0].GifDisposeMethod;
				magickImages.RemoveAt(0);
				magickImages.Insert(0,magickImage);
			}

			// whether there's an alpha channel
			bool hasAlpha = false;
			// If any frame has alpha, the frames written by ImageMagick below are all given alpha,
			// so they share one setting.
			for (int f = 0; f < magickImages.Count; f++) {
				if (magickImages[f].HasAlpha) {
					hasAlpha = true;
					break;
				}
			}

			// convert images
			for (int f = 0; f < magickImages.Count; f++) {
				using (MemoryStream mem = new MemoryStream()) {
					PngDisposeOps dispose;
					PngBlendOps blend;
					// Frames with at most 256 colors are encoded by GDI+ instead; more colorful
					// frames are written by ImageMagick.
					if (magickImages[f].TotalColors <= 256) {
						// use Bitmap, because ImageMagick might save paletted as Format32bppPArgb
						Bitmap bitmap = magickToBitmap(magickImages[f]);
						// convert indexed pixels to RGB, or to aRGB if there's transparency
						if ( (bitmap.PixelFormat == PixelFormat.Indexed) ||
							 (bitmap.PixelFormat == PixelFormat.Format1bppIndexed) ||
							 (bitmap.PixelFormat == PixelFormat.Format4bppIndexed) ||
							 (bitmap.PixelFormat == PixelFormat.Format8bppIndexed) ) {
							Bitmap bm = new Bitmap(bitmap.Width,bitmap.Height,hasAlpha ? PixelFormat.Format32bppPArgb : PixelFormat.Format24bppRgb);
							Graphics g = Graphics.FromImage(bm);
							g.DrawImage(bitmap,new Rectangle(0,0,bitmap.Width,bitmap.Height));
							g.Dispose();
							bitmap.Dispose();
							bitmap = bm;
						}
						bitmap.Save(mem,ImageFormat.Png);
						bitmap.Dispose();
					} else {
						// HasAlpha is set to the collection-wide value just before ImageMagick
						// writes the frame.
						magickImages[f].HasAlpha = hasAlpha;
						magickImages[f].Write(mem,MagickFormat.Png);
					}
					mem.Position = 0;
					// GIF dispose methods map back to APNG ops, and anything other than Background
					// or Previous becomes none. The page offset and the delay/ticks pair go into
					// the frame's fcTL through addFrame.
					if (magickImages[f].GifDisposeMethod == GifDisposeMethod.Background) dispose = PngDisposeOps.background;
					else if (magickImages[f].GifDisposeMethod == GifDisposeMethod.Previous) dispose = PngDisposeOps.previous;
					else dispose = PngDisposeOps.none;
					blend = PngBlendOps.source;
					thePNG.addFrame(mem,magickImages[f].Page.X,magickImages[f].Page.Y,(int)magickImages[f].AnimationDelay,magickImages[f].AnimationTicksPerSecond,dispose,blend);
				}
			}

			return thePNG;
		}

	// private instance methods

		private void computeDimensions(bool expandFirstFrame, bool centerFrames) {
			// Without an animation, the size is that of the still image, or 0x0 when nothing is
			// loaded.
			if (magickImages == null) {
				if (magickImage == null) {
					width = 0;
					height = 0;
				} else {
					width = (int)magickImage.Width;
					height = (int)magickImage.Height;
				}
				return;
			}
			// The canvas starts at frame 0's size and grows only to larger page extents; differing
			// frame sizes just set sizesDiffer. Example: frame 0 100x80 and frame 1 120x80 with a
			// smaller page keep width 100, with sizesDiffer true.
			width = (int)magickImages[0].Width;
			height = (int)magickImages[0].Height;
			bool sizesDiffer = false;
			bool pageSizeIsMaximum = false;
			for (int f = 0; f < magickImages.Count; f++) {
				if (magickImages[f].Width != width) sizesDiffer = true;
				if (magickImages[f].Height != height) sizesDiffer = true;
				if (magickImages[f].Page.Width > width) {
					width = (int)magickImages[f].Page.Width;
					pageSizeIsMaximum = true;
				}
				if (magickImages[f].Page.Height > height) {
					height = (int)magickImages[f].Page.Height;
					pageSizeIsMaximum = true;
				}
			}
			// Frame 0 needs expanding when a page is larger than it, or when frames differ in size
			// and frame 0 is opaque; only loadAsAnimation asks for the expansion.
			bool needsExpandFrames = (pageSizeIsMaximum | (sizesDiffer & !magickImages[0].HasAlpha));
			if (expandFirstFrame & needsExpandFrames) {
				// Records that a transparent border was added around an opaque first frame;
				// saveFile checks this for JPEG output from file sequences.
				taskAnimAlphaForBorder = !magickImages[0].HasAlpha;
				MagickImage expanded = new MagickImage(MagickColors.Transparent,(uint)width,(uint)height);
				// The original is centered: a 100x60 frame on a 120x80 canvas gives differences 20
				// and 20 and is composited at (10,10).
				int x = width - (int)magickImages[0].Width;
				int y = height - (int)magickImages[0].Height;
				expanded.Composite(magickImages[0],x / 2,y / 2,CompositeOperator.Copy);
				magickImages.RemoveAt(0);
				magickImages.Insert(0,expanded);
			}
			// When sizes differ, each frame's Page is set to center it on the canvas using the
			// same halved differences, and goToFrame draws frames at Page.X/Page.Y.
			if (centerFrames & sizesDiffer) {
				for (int f = 0; f < magickImages.Count; f++) {
					int x = width - (int)magickImages[f].Width;
					int y = height - (int)magickImages[f].Height;
					magickImages[f].Page = new MagickGeometry(x / 2,y / 2,magickImages[f].Width,magickImages[f].Height);
				}
			}
		}

	// private instance methods

		private void imageProgressCB(object sender, ProgressEventArgs e) {
			// Magick.NET reports 0..100 percent, which is stored as 0..1 for getProgress; 37.5%
			// becomes 0.375.
			taskProgress = e.Progress.ToDouble() / 100.0;
			int frameIndex = -1;
			// The sender is matched by reference against the collection to report which frame is
			// being processed; for a still image or no match the index stays -1.
			if (magickImages != null) {
				IMagickImage<byte> image = (IMagickImage<byte>)sender;
				for (int i = 0; i < magickImages.Count; i++) {
					if (image == magickImages[i]) {
						frameIndex = i;
						break;
					}
				}
			}
			taskFrameIndex = frameIndex;
			// Setting e.Cancel stops the running Magick operation. taskAbort is cleared so one
			// request cancels once, and taskWasAborted lets saveFile report the abort.
			if (taskAbort) {
				e.Cancel = true;
				taskWasAborted = true;
				taskAbort = false;
			}
		}

	// private instance methods

		private void convertCYMK2RGB(MagickImage theImage) {
			// The frame passed in (from a file sequence) is converted; without one, the loaded image is.
			if (theImage == null) theImage = magickImage;
			if (theImage != null) {
				// CMYK is transformed to sRGB through the image's own color profile when it has
				// one, otherwise with US Web Coated SWOP as the source profile.
				if (theImage.ColorSpace == ColorSpace.CMYK) {
					IColorProfile inProfile = theImage.GetColorProfile();
					theImage.TransformColorSpace(inProfile != null ? inProfile : ColorProfile.USWebCoatedSWOP,ColorProfile.SRGB);
				}
			} else if (magickImages != null) {
				// A collection is converted only when it holds exactly one frame; multi-frame
				// collections stay as they are.
				if (magickImages.Count == 1) {
					if (magickImages[0].ColorSpace == ColorSpace.CMYK) {
						IColorProfile inProfile = magickImages[0].GetColorProfile();
						magickImages[0].TransformColorSpace(inProfile != null ? inProfile : ColorProfile.USWebCoatedSWOP,ColorProfile.SRGB);
					}
				}
			}
		}

	// private instance methods

		private bool loadPNG(string fileName, bool coalesce) {
			PngImage thePNG;
			try {
				// PngImage parses the file itself; if parsing fails this returns false and the
				// caller reads the file with ImageMagick instead.
				thePNG = new PngImage(fileName,false);
			} catch { return false; }
			// One frame becomes a still image; more frames become a collection whose total
			// duration is summed from frameDuration.
			if (thePNG.getNumFrames() <= 1) {
				magickImage = magickFromPNG(thePNG);
				return (magickImage != null);
			}
			magickImages = magickFromPNG(thePNG,coalesce);
			animDuration = 0.0;
			if ( (magickImages != null) && (magickImages.Count > 0) ) {
				for (int f = 0; f < magickImages.Count; f++) {
					animDuration += frameDuration(f);
				}
			}
			return (magickImages != null);
		}

	// private instance methods

		private bool goToFrame(int frameIndex) {
			errorText = "";
			// Asking for the frame already shown does nothing, as long as the bitmap still exists.
			if (frameIndex == animCurFrame) {
				if (platformBitmap != null) return true;
			}
			try {
				// The bitmap is rebuilt from scratch for frame 0, a still image, or when no bitmap
				// exists yet. Otherwise the frame is drawn over the previous canvas, so frames
				// have to be reached in order, as goToNextFrame does.
				if ( (frameIndex == 0) || (magickImages == null) || (platformBitmap == null) ) {
					if (platformBitmap != null) platformBitmap.Dispose();
					if (magickImages == null) {
						if (magickImage != null){
							platformBitmap = magickToBitmap(magickImage);
						}
					} else {
						platformBitmap = magickToBitmap(magickImages[frameIndex]);
						// A frame smaller than the canvas is drawn at its Page offset on a
						// transparent canvas; non-alpha formats switch to 32bpp PArgb so the
						// uncovered area can stay transparent.
						if ( (platformBitmap.Width < width) || (platformBitmap.Height < height) ) {
							PixelFormat format = platformBitmap.PixelFormat;
							if ( (format != PixelFormat.Format32bppArgb) && (format != PixelFormat.Format32bppPArgb) ) format = PixelFormat.Format32bppPArgb;
							Bitmap src = platformBitmap;
							platformBitmap = new Bitmap(width,height,format);
							IMagickGeometry page = magickImages[frameIndex].Page;
							Graphics g = Graphics.FromImage(platformBitmap);
							g.Clear(Color.Transparent);
							g.DrawImage(src,page.X,page.Y);
							g.Dispose();
							src.Dispose();
							src = null;
						}
					}
				} else {
					// Incremental path: the frame is decoded and composited over the canvas left
					// by the frames before it.
					Bitmap src = magickToBitmap(magickImages[frameIndex]);
					if (src != null) {
						// temp holds the canvas saved before the previous frame. If this frame's
						// dispose is Previous, the current canvas is remembered before anything is
						// drawn on it.
						Bitmap temp = platformPrevBitmap;
						platformPrevBitmap = null;
						if (magickImages[frameIndex].GifDisposeMethod == GifDisposeMethod.Previous) platformPrevBitmap = platformBitmap;
						// If the previous frame's dispose is Previous, the saved canvas is
						// restored, and the current one is disposed unless it was just kept.
						// Otherwise, when this frame needs a saved state, a copy is taken so
						// drawing doesn't change it.
						if ( (magickImages[frameIndex - 1].GifDisposeMethod == GifDisposeMethod.Previous) && (temp != null) ) {
							if (platformPrevBitmap == null) platformBitmap.Dispose();
							platformBitmap = temp;
							temp = null;
						} else if (platformPrevBitmap != null) {
							platformPrevBitmap = new Bitmap(platformBitmap);
						}
						// A saved canvas that wasn't used for restoring is released here.
						if (temp != null) {
							temp.Dispose();
							temp = null;
						}
						IMagickGeometry page = magickImages[frameIndex].Page;
						Graphics g = Graphics.FromImage(platformBitmap);
						// The previous frame's Background dispose clears the whole canvas to
						// transparent, not just that frame's rectangle.
						if (magickImages[frameIndex - 1].GifDisposeMethod == GifDisposeMethod.Background) {
							g.Clear(Color.Transparent);
						}
						// Copy compose replaces destination pixels, alpha included; otherwise the
						// frame is blended over what is there.
						if (magickImages[frameIndex].Compose == CompositeOperator.Copy) {
							g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
						} else {
							g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
						}
						g.DrawImage(src,page.X,page.Y);
						g.Dispose();
						g = null;
						src.Dispose();
						src = null;
					}
				}
			} catch (Exception ex) {
				// On any failure the bitmap is dropped, errorText carries the message and
				// animCurFrame stays where it was.
				if (platformBitmap != null) {
					platformBitmap.Dispose();
					platformBitmap = null;
				}
				errorText = ex.Message;
				return false;
			}
			// animCurFrame moves only after the frame has been drawn.
			animCurFrame = frameIndex;
			return true;
		}

	// public global methods

		public static bool magickIsEnabled() {
			// The result decides whether magickInit sets up the native library.
			Percentage percent = default(Percentage);
			return (percent.ToInt32() != -12345);
		}

	// public global methods

		public static bool suffixIsDNG(string suffix) {
			// Expects a lower-cased suffix that includes the dot, as every caller in this class
			// passes; each listed suffix is read with the DNG reader and camera white balance.
			if (
				suffix.Equals(".dng") || suffix.Equals(".3fr") || suffix.Equals(".arw") ||
				suffix.Equals(".cr2") || suffix.Equals(".cr3") || suffix.Equals(".crw") ||
				suffix.Equals(".dcr") || suffix.Equals(".erf") || suffix.Equals(".iiq") ||
				suffix.Equals(".insp") || suffix.Equals(".fff") || suffix.Equals(".kdc") ||
				suffix.Equals(".mdc") || suffix.Equals(".mef") || suffix.Equals(".mos") ||
				suffix.Equals(".mrw") || suffix.Equals(".nef") || suffix.Equals(".orf") ||
				suffix.Equals(".pef") || suffix.Equals(".raf") || suffix.Equals(".raw") ||
				suffix.Equals(".rw2") || suffix.Equals(".rwl") || suffix.Equals(".sr2") ||
				suffix.Equals(".srf") || suffix.Equals(".srw")) return true;
			return false;
		}

	// (public) global method

		public static bool fileTypeCanAnimate(string fileName) {
			// The extension is lower-cased, so ".GIF" matches; saveFile uses the result to decide
			// on temp-file writing and coalescing.
			string suffix = MyFile.getExtension(fileName).ToLower();
			if (
				suffix.Equals(".png") || suffix.Equals(".apng") ||
				suffix.Equals(".avif") || suffix.Equals(".avifs") ||
				suffix.Equals(".gif") || suffix.Equals(".heic") ||
				suffix.Equals(".heics") || suffix.Equals(".heif") ||
				suffix.Equals(".heifs") || suffix.Equals(".tif") ||
				suffix.Equals(".tiff") || suffix.Equals(".webp")
			) return true;
			return false;
		}

	// public instance methods

		public void dispose() {
			// Same as disposeImage, so the instance can load again afterwards.
			disposeImage();
		}

	// public instance methods

		public void disposeImage() {
			// Releases both native image holders and both bitmaps and resets the size and the
			// sequence flag; fileName, animDuration, animCurFrame and the task fields keep their
			// values.
			if (magickImage != null) {
				magickImage.Dispose();
				magickImage = null;
			}
			if (magickImages != null) {
				magickImages.Dispose();
				magickImages = null;
			}
			if (platformPrevBitmap != null) {
				platformPrevBitmap.Dispose();
				platformPrevBitmap = null;
			}
			if (platformBitmap != null) {
				platformBitmap.Dispose();
				platformBitmap = null;
			}
			errorText = "";
			width = 0;
			height = 0;
			imageIsFileSequence = false;
		}

	// public instance methods

		public bool hasImage() {
			// A platformBitmap on its own doesn't count as an image.
			return ( (magickImages != null) || (magickImage != null) );
		}

	// public instance methods

		public bool platformToMagick(bool disposePlatformBitmap) {
			// An existing still is kept and only the bitmap is optionally released; the bitmap is
			// converted only when no still exists.
			if (magickImage != null) {
				if (disposePlatformBitmap && (platformBitmap != null)) {
					platformBitmap.Dispose();
					platformBitmap = null;
				}
				return true;
			}
			if (platformBitmap == null) return false;
			try {
				// If conversion fails, this returns false and leaves platformBitmap in place even
				// when disposal was requested.
				magickImage = bitmapToMagick(platformBitmap);
			} catch { return false; }
			if (disposePlatformBitmap) {
				platformBitmap.Dispose();
				platformBitmap = null;
			}
			return true;
		}

	// public instance methods

		public bool isFileSequence() {
			return imageIsFileSequence;
		}

	// public instance methods

		public int getWidth() {
			return width;
		}

	// public instance methods

		public int getHeight() {
			return height;
		}

	// public instance methods

		public void getMetadataEXIF(MyExifData exifData) {
			// Metadata comes from the still image, or from frame 0 of an animation; nothing
			// happens when neither exists or the profile is missing or empty.
			IMagickImage<byte> src = (magickImage == null) ? ( (magickImages != null) && (magickImages.Count > 0) ? magickImages[0] : null) : magickImage;
			if (src == null) return;
			IExifProfile profile = src.GetExifProfile();
			if (profile == null) return;
			// The raw EXIF profile bytes go to MyExifData.extractMetadata as a stream.
			byte[] data = profile.ToByteArray();
			if ( (data == null) || (data.Length == 0) ) return;
			using (MemoryStream ms = new MemoryStream(data)) {
				exifData.extractMetadata(ms,true,false,false);
			}
		}

	// public instance methods

		public void getMetadataXMP(MyExifData exifData) {
			IMagickImage<byte> src = (magickImage == null) ? ( (magickImages != null) && (magickImages.Count > 0) ? magickImages[0] : null) : magickImage;
			if (src == null) return;
			IXmpProfile profile = src.GetXmpProfile();
			if (profile == null) return;
			byte[] data = profile.ToByteArray();
			if ( (data == null) || (data.Length == 0) ) return;
			// The XMP packet bytes are decoded as UTF-8 into a string.
			exifData.xmpStringXML = Encoding.UTF8.GetString(data);
		}

	// public instance methods

		public void getMetadataIPTC(MyExifData exifData) {
			IMagickImage<byte> src = (magickImage == null) ? ( (magickImages != null) && (magickImages.Count > 0) ? magickImages[0] : null) : magickImage;
			if (src == null) return;
			IIptcProfile profile = src.GetIptcProfile();
			if (profile == null) return;
			// The raw IPTC profile bytes are stored as they are.
			exifData.iptcBytes = profile.ToByteArray();
		}

	// public instance methods

		public string getExifUserComment() {
			// The Magick EXIF profile is checked first and the bitmap's property 37510 second, so
			// a comment written by setExifUserComment is found through either one; null means
			// neither holds one.
			IMagickImage<byte> src = (magickImage == null) ? ( (magickImages != null) && (magickImages.Count > 0) ? magickImages[0] : null) : magickImage;
			if (src != null) {
				IExifProfile profile = src.GetExifProfile();
				if (profile != null) {
					IExifValue value = profile.GetValue(ExifTag.UserComment);
					if (value != null) {
						byte[] bytes = (byte [])value.GetValue();
						return Encoding.UTF8.GetString(bytes);
					}
				}
			}
			if (platformBitmap != null) {
				if (Array.IndexOf(platformBitmap.PropertyIdList,37510) >= 0) {
					PropertyItem item = platformBitmap.GetPropertyItem(37510);
					return Encoding.UTF8.GetString(item.Value);
				}
			}
			return null;
		}

	// public instance methods

		public void setExifUserComment(string comment) {
			if (platformBitmap != null) {
				// The comment is written to both the System.Drawing bitmap and the Magick EXIF
				// profile, so either one can be read back.
				// GetPropertyItem throws when the bitmap has no 37510 property, so a new item is made then.
				PropertyItem item = (Array.IndexOf(platformBitmap.PropertyIdList, 37510) >= 0) ? platformBitmap.GetPropertyItem(37510) : (PropertyItem)Activator.CreateInstance(typeof(PropertyItem), true);
				item.Id = 37510;
				item.Type = 7;
				item.Value = Encoding.UTF8.GetBytes(comment);
				item.Len = item.Value.Length;
				platformBitmap.SetPropertyItem(item);
			}
			// On the Magick side the still image or frame 0 is used, and an EXIF profile is
			// created when none exists; SetProfile then replaces the image's EXIF profile.
			IMagickImage<byte> src = (magickImage == null) ? ( (magickImages != null) && (magickImages.Count > 0) ? magickImages[0] : null) : magickImage;
			if (src == null) return;
			IExifProfile profile = src.GetExifProfile();
			if (profile == null) profile = new ExifProfile();
			profile.SetValue(ExifTag.UserComment,Encoding.UTF8.GetBytes(comment));
			src.SetProfile(profile);
		}

	// public instance methods

		public bool loadFile(string fileName) {
			errorText = "";
			this.fileName = fileName;
			string suffix = MyFile.getExtension(fileName).ToLower();
			bool animate;
			// Previous images and bitmaps are released before reading.
			disposeImage();
			// These suffixes are read as collections, with PNG/APNG going through loadPNG; any
			// other suffix is read as a single image.
			animate = (
					suffix.Equals(".gif") ||
					suffix.Equals(".png") || suffix.Equals(".apng") ||
					suffix.Equals(".webp") ||
					suffix.Equals(".avifs") || suffix.Equals(".heics") || suffix.Equals(".heifs") ||
					suffix.Equals(".avif") || suffix.Equals(".heic") || suffix.Equals(".heif") ||
					suffix.Equals(".tif") || suffix.Equals(".tiff")
			);
			try {
				if (animate) {
					if (suffix.Equals(".png") || suffix.Equals(".apng")) {
						// loadPNG is called without coalescing, so frame offsets and dispose ops
						// stay for goToFrame; if it fails, ImageMagick reads the file as a still.
						if (!loadPNG(fileName,false)) magickImage = new MagickImage(fileName);
					} else {
						magickImages = new MagickImageCollection(fileName);
					}
					// A one-frame collection is turned into a still image, so later code can rely
					// on magickImages meaning an animation; a still PNG is one already.
					if ( (magickImages == null) || (magickImages.Count == 1) ) {
						makeNonAnimated();
					} else {
						// Animated WebP with any transparent frame is coalesced into full frames
						// with Background dispose; fully opaque WebP keeps its frames as decoded.
						if (suffix.Equals(".webp")) {
							bool opaque = true;
							for (int f = 0; opaque && (f < magickImages.Count); f++) {
								opaque = !magickImages[f].HasAlpha;
							}
							if (!opaque) {
								magickImages.Coalesce();
								for (int f = 0; f < magickImages.Count; f++) {
									magickImages[f].GifDisposeMethod = GifDisposeMethod.Background;
								}
							}
						} else if (!suffix.Equals(".gif")) {
							for (int f = 0; f < magickImages.Count; f++) {
								magickImages[f].GifDisposeMethod = GifDisposeMethod.Background;
							}
						}
						// TIFF and AVIF carry per-frame timing as text, in the form saveFile
						// writes it: TIFF in IPTC SpecialInstructions, AVIF in EXIF UserComment.
						string animTimes = null;
						if (suffix.Equals(".tif") || suffix.Equals(".tiff")) {
							IIptcProfile profile = magickImages[0].GetIptcProfile();
							if (profile != null) {
								IIptcValue value = profile.GetValue(IptcTag.SpecialInstructions);
								if (value != null) {
									animTimes = value.Value;
								}
							}
						} else if (suffix.Equals(".avif") || suffix.Equals(".avifs")) {
							IExifProfile profile = magickImages[0].GetExifProfile();
							if (profile != null) {
								IExifValue value = profile.GetValue(ExifTag.UserComment);
								if (value != null) {
									byte[] bytes = (byte [])value.GetValue();
									animTimes = Encoding.UTF8.GetString(bytes);
								}
							}
						}
						// The text holds space-separated 'delay/ticks' pairs, and entries past the
						// frame count are ignored. A pair with an empty or non-numeric side leaves
						// that frame's timing unchanged. Example: '10/100' sets delay 10 at 100
						// ticks per second, which is 0.1 s.
						if ( (animTimes != null) && (animTimes.Length > 0) ) {
							string[] times = animTimes.Split(' ');
							int num = (times.Length < magickImages.Count) ? times.Length : magickImages.Count;
							for (int f = 0; f < num; f++) {
								int ndx = times[f].IndexOf('/');
								if ( (ndx > 0) && (ndx < times[f].Length - 1) ) {
									int delay, timeScale;
									if (Int32.TryParse(times[f].Substring(0,ndx),out delay) &&
										Int32.TryParse(times[f].Substring(ndx + 1),out timeScale)) {
										magickImages[f].AnimationDelay = (uint)delay;
										magickImages[f].AnimationTicksPerSecond = timeScale;
									}
								}
							}
						}
						animDuration = 0.0;
						for (int f = 0; f < magickImages.Count; f++) {
							animDuration += frameDuration(f);
						}
					}
				} else {
					// PSD layers are merged into one image, which is copied into magickImage
					// before the temporary collection and the merge result are disposed.
					if (suffix.Equals(".psd")) {
						using (MagickImageCollection temp = new MagickImageCollection(fileName)) {
							using (IMagickImage<byte> img = temp.Merge()) magickImage = new MagickImage(img);
						}
					} else if (suffix.Equals(".svg")) {
						// SVG is rasterized at 300 DPI over a background whose four channels are
						// all set to zero, alpha included.
						MagickReadSettings settings = new MagickReadSettings();
						settings.Density = new Density(300.0);
						settings.BackgroundColor.R = 0;
						settings.BackgroundColor.G = 0;
						settings.BackgroundColor.B = 0;
						settings.BackgroundColor.A = 0;
						magickImage = new MagickImage(fileName,settings);
					} else if (suffixIsDNG(suffix)) {
						MagickReadSettings settings = new MagickReadSettings(new DngReadDefines { UseCameraWhiteBalance = true });
						settings.Format = MagickFormat.Dng;
						magickImage = new MagickImage(fileName,settings);
					} else {
						magickImage = new MagickImage(fileName);
					}
				}
			} catch (Exception ex) {
				// A read failure returns false with the exception text in errorText.
				errorText = ex.Message;
				platformBitmap = null;
				return false;
			}
			// Only a still image is auto-oriented; animation frames aren't.
			if (magickImage != null) autoOrient(magickImage);
			convertCYMK2RGB(null);
			// Called with false, false: a normal load only measures and doesn't expand or recenter
			// frames.
			computeDimensions(false,false);
			return true;
		}

	// public instance methods

		public bool loadAsAnimation(string taskAnimPath, string[] taskAnimFiles, double taskAnimScale, int taskAnimClamp, int taskAnimDelay) {
			// Builds an animation from separate files, one frame for each file that can be read,
			// in array order.
			disposeImage();
			errorText = "";
			taskProgress = 0.0;
			taskFrameIndex = -1;
			taskAbort = false;
			taskWasAborted = false;
			imageIsFileSequence = true;
			magickImages = new MagickImageCollection();
			// i is the file count. An unreadable file is skipped, and only the first error message
			// is kept.
			for (int i = taskAnimFiles.Length, f = 0; f < i; f++) {
				bool rescale = false;
				MagickImage theImage;
				string suffix = MyFile.getExtension(taskAnimFiles[f]).ToLower();
				try {
					if (suffix.Equals(".svg")) {
						MagickReadSettings settings = new MagickReadSettings();
						// SVG scaling is applied through density (300 × scale DPI), so vector
						// frames render at the target size without resizing; DNG frames aren't
						// rescaled.
						settings.Density = new Density(300.0 * taskAnimScale);
						settings.BackgroundColor.R = 0;
						settings.BackgroundColor.G = 0;
						settings.BackgroundColor.B = 0;
						settings.BackgroundColor.A = 0;
						theImage = new MagickImage(MyFile.getFullPath(taskAnimPath,taskAnimFiles[f],true),settings);
					} else if (suffixIsDNG(suffix)) {
						MagickReadSettings settings = new MagickReadSettings(new DngReadDefines { UseCameraWhiteBalance = true });
						settings.Format = MagickFormat.Dng;
						theImage = new MagickImage(MyFile.getFullPath(taskAnimPath,taskAnimFiles[f],true),settings);
					} else {
						theImage = new MagickImage(MyFile.getFullPath(taskAnimPath,taskAnimFiles[f],true));
						rescale = (taskAnimScale != 1.0);
					}
				} catch (Exception ex) {
					if (errorText.Length == 0) errorText = ex.Message;
					theImage = null;
				}
				if (theImage != null) {
					convertCYMK2RGB(theImage);
					int w = (int)theImage.Width, h = (int)theImage.Height;
					// Example: 1000x500 at scale 0.5 gives 500x250. With clamp 400, width becomes
					// 400 and height is recomputed from the original ratio, giving 200.
					if (rescale) {
						w = (int)(w * taskAnimScale + 0.5);
						h = (int)(h * taskAnimScale + 0.5);
					}
					if (w > taskAnimClamp) {
						w = taskAnimClamp;
						h = (int)((double)theImage.Height * w / theImage.Width + 0.5);
					}
					if (h > taskAnimClamp) {
						h = taskAnimClamp;
						w = (int)((double)theImage.Width * h / theImage.Height + 0.5);
					}
					// If the resize fails, the frame is still added at the size it has.
					if ((w != theImage.Width) || (h != theImage.Height)) {
						try {
							MagickGeometry size = new MagickGeometry((uint)w,(uint)h);
							size.IgnoreAspectRatio = true;
							theImage.Resize(size);
						} catch {}
					}
					magickImages.Insert(magickImages.Count,theImage);
				}
				// Progress counts the files handled before this one, so inside the loop it reaches
				// (n-1)/n rather than 1.
				taskProgress = (double)f / i;
				taskFrameIndex = f;
				// Abort is checked once per file; the frames read so far are kept and processed
				// below.
				if (taskAbort) {
					taskWasAborted = true;
					break;
				}
			}
			// With no frames at all, the collection is released and a message ensures false is
			// returned.
			if (magickImages.Count == 0) {
				magickImages.Dispose();
				magickImages = null;
				if (errorText.Length == 0) errorText = "No images were loaded.";
				return false;
			}
			// Frames are expanded and centered on a common canvas before timing is set.
			computeDimensions(true,true);
			animDuration = 0.0;
			for (int f = 0; f < magickImages.Count; f++) {
				// Every frame gets Background dispose and the same delay in hundredths of a
				// second; taskAnimDelay 5 gives 0.05 s per frame.
				magickImages[f].GifDisposeMethod = GifDisposeMethod.Background;
				magickImages[f].AnimationDelay = (uint)taskAnimDelay;
				magickImages[f].AnimationTicksPerSecond = 100;
				animDuration += frameDuration(f);
			}
			// True only when no file failed to load.
			return (errorText.Length == 0);
		}

	// public instance methods

		/// <summary>
		/// The length of saveSettings.frameTimes should be numFrames(), including the case where there's only 1 frame.
		/// </summary>
		public bool saveFile(string fileName, MyBitmapSave saveSettings) {
			errorText = "";
			saveHasBegun = false;
			// An empty fileName means the file this instance last loaded is the source.
			if ( (fileName == null) || (fileName.Length == 0) ) fileName = this.fileName;
			// The source suffix picks the reader in case saveFile has to load; the destination
			// suffix picks the output format.
			string sourceFileSuffix = MyFile.getExtension(fileName).ToLower();
			string destinFileSuffix = MyFile.getExtension(saveSettings.saveName).ToLower();
			MagickFormat format;
			if (destinFileSuffix.Equals(".apng")) format = MagickFormat.APng;
			else if (destinFileSuffix.Equals(".avif") || destinFileSuffix.Equals(".avifs")) format = MagickFormat.Avif;
			else if (destinFileSuffix.Equals(".bmp")) format = MagickFormat.Bmp;
			else if (destinFileSuffix.Equals(".dds")) format = MagickFormat.Dds;
			else if (destinFileSuffix.Equals(".dng")) format = MagickFormat.Dng;
			else if (destinFileSuffix.Equals(".gif")) format = MagickFormat.Gif;
			else if (destinFileSuffix.Equals(".heic") || destinFileSuffix.Equals(".heics")) format = MagickFormat.Heic;
			else if (destinFileSuffix.Equals(".heif") || destinFileSuffix.Equals(".heifs")) format = MagickFormat.Heif;
			else if (destinFileSuffix.Equals(".jpg")) format = MagickFormat.Jpg;
			else if (destinFileSuffix.Equals(".jpeg")) format = MagickFormat.Jpeg;
			else if (destinFileSuffix.Equals(".png")) format = MagickFormat.Png;
			else if (destinFileSuffix.Equals(".tga")) format = MagickFormat.Tga;
			else if (destinFileSuffix.Equals(".tif")) format = MagickFormat.Tif;
			else if (destinFileSuffix.Equals(".tiff")) format = MagickFormat.Tiff;
			else if (destinFileSuffix.Equals(".webp")) format = MagickFormat.WebP;
			else {
				// An unknown destination suffix fails before anything is read or written.
				errorText = "Bad format: " + destinFileSuffix;
				return false;
			}

			// When nothing is held, saveFile reads the source itself and disposes what it read at
			// the end; images already held by the instance stay with it.
			bool callerLoadedFile = ( (magickImage == null) && (magickImages == null) );
			if (callerLoadedFile) {
				try {
					if (sourceFileSuffix.Equals(".png") || sourceFileSuffix.Equals(".apng")) {
						// PNG is loaded coalesced here, unlike in loadFile, so each frame is a
						// full canvas for the writers below.
						if (!loadPNG(fileName,true)) magickImage = new MagickImage(fileName);
					} else if (sourceFileSuffix.Equals(".svg")) {
						MagickReadSettings settings = new MagickReadSettings();
						settings.Density = new Density(300.0);
						settings.BackgroundColor.R = 0;
						settings.BackgroundColor.G = 0;
						settings.BackgroundColor.B = 0;
						settings.BackgroundColor.A = 0;
						magickImage = new MagickImage(fileName,settings);
					} else if (suffixIsDNG(sourceFileSuffix)) {
						MagickReadSettings settings = new MagickReadSettings(new DngReadDefines { UseCameraWhiteBalance = true });
						settings.Format = MagickFormat.Dng;
						magickImage = new MagickImage(fileName,settings);
					} else {
						// Other formats are read as a collection whether or not they animate.
						magickImages = new MagickImageCollection(fileName);
					}
				} catch (Exception ex) {
					errorText = ex.Message;
					return false;
				}
			}

			convertCYMK2RGB(null);

			// A single image, or any format fileTypeCanAnimate accepts, is written to a .tmp path
			// beside the target and renamed into place on success or deleted on failure. Example:
			// out.webp is written as out.tmp.
			bool moveAndRename = ( (magickImages == null) || (magickImages.Count == 1) || fileTypeCanAnimate(saveSettings.saveName) );
			string fullPath = MyFile.getFullPath(null,saveSettings.saveName,true);
			string saveFilePath = moveAndRename ? fullPath.Substring(0,fullPath.Length - destinFileSuffix.Length) + ".tmp" : fullPath;

			taskAbort = false;
			taskWasAborted = false;
			saveHasBegun = true;
			// numEntries marks that no compression was chosen; only TIFF and TGA take one from the
			// settings, and Undefined leaves the writer's default.
			BitmapCompression compressType = BitmapCompression.numEntries;
			if ( (format == MagickFormat.Tif) || (format == MagickFormat.Tiff) ) compressType = saveSettings.compressionTIFF;
			else if (format == MagickFormat.Tga) compressType = saveSettings.compressionTGA;
			CompressionMethod compressionMethod = CompressionMethod.Undefined;
			if (compressType == BitmapCompression.none) compressionMethod = CompressionMethod.NoCompression;
			else if (compressType == BitmapCompression.rle) compressionMethod = CompressionMethod.RLE;
			else if (compressType == BitmapCompression.lzw) compressionMethod = CompressionMethod.LZW;
			else if (compressType == BitmapCompression.zip) compressionMethod = CompressionMethod.Zip;
			else if (compressType == BitmapCompression.jpg) compressionMethod = CompressionMethod.JPEG;
			// Lossless formats and lossless compressions take qualityCompression, and lossy output
			// takes qualityImage; lossless WebP also takes qualityCompression.
			int quality;
			if ( (format == MagickFormat.APng) || (format == MagickFormat.Png) ||
				 (format == MagickFormat.Bmp) || (format == MagickFormat.Dds) || (format == MagickFormat.Gif) || (format == MagickFormat.Tga) ||
				 (compressionMethod == CompressionMethod.NoCompression) || (compressionMethod == CompressionMethod.Zip) ||
				 (compressionMethod == CompressionMethod.LZW) || (compressionMethod == CompressionMethod.RLE) ) {
				quality = saveSettings.qualityCompression;
			} else {
				if (saveSettings.lossless && (format == MagickFormat.WebP)) quality = saveSettings.qualityCompression;
				else quality = saveSettings.qualityImage;
			}
			IWriteDefines writeDefines = null;
			// Lossless WebP is set as a define on each frame for animations and through write
			// defines for a single image; lossy output removes any lossless define left from an
			// earlier save.
			if (format == MagickFormat.WebP) {
				if (saveSettings.lossless) {
					if ( (magickImages != null) && (magickImages.Count > 1) ) {
						for (int f = 0; f < magickImages.Count; f++) {
							magickImages[f].Settings.SetDefine(MagickFormat.WebP,"lossless",true);
						}
					} else {
						writeDefines = new WebPWriteDefines { Lossless = true };
					}
				} else {
					if (magickImages != null) {
						for (int f = 0; f < magickImages.Count; f++) {
							magickImages[f].Settings.RemoveDefine(format,"lossless");
						}
					}
					if (magickImage != null) magickImage.Settings.RemoveDefine(format,"lossless");
				}
			}
			MagickImageCollection mipmaps = null;
			// A mipmap chain is built here only for a single image with a side that isn't a power
			// of two, such as 100x64; other DDS output uses the defines as set.
			if (format == MagickFormat.Dds) {
				if (saveSettings.includeMipmaps) {
					DdsWriteDefines ddsDefines = new DdsWriteDefines();
					ddsDefines.MipmapCount = 0;
					if ( (magickImages == null) || (magickImages.Count == 1) ) {
						IMagickImage<byte> img = (magickImages == null) ? magickImage : magickImages[0];
						if (!MathUtils.isPowerOfTwo((int)img.Width) || !MathUtils.isPowerOfTwo((int)img.Height)) {
							mipmaps = createMipmaps(img);
							ddsDefines.MipmapsFromCollection = (mipmaps != null);
						}
					}
					writeDefines = ddsDefines;
				} else {
					if (magickImages != null) {
						for (int f = 0; f < magickImages.Count; f++) {
							magickImages[f].Settings.RemoveDefine(format,"mipmaps");
						}
					}
					if (magickImage != null) magickImage.Settings.RemoveDefine(format,"mipmaps");
				}
			}
			// '-pos-' or '-neg-' in the path turns on color-type preservation for the single-image
			// branch below.
			bool autoGrayscale = saveFilePath.Contains("-pos-") || saveFilePath.Contains("-neg-");

			taskProgress = 0.0;
			taskFrameIndex = -1;
			try {
				if ( (magickImages != null) && (magickImages.Count > 1) ) {
					if ( (format == MagickFormat.Gif) || (format == MagickFormat.WebP) ||
						 (format == MagickFormat.Png) || (format == MagickFormat.APng) ) {
						// Optimize is applied to animated GIF, WebP and PNG when all frames share
						// one size, except for WebP from a non-GIF, non-JPEG source with any alpha
						// frame.
						bool optimizing = true;
						if ( (format == MagickFormat.WebP) &&
							 !sourceFileSuffix.Equals(".gif") &&
							 !sourceFileSuffix.Equals(".jpg") && !sourceFileSuffix.Equals(".jpeg") ) {
							for (int f = 0; f < magickImages.Count; f++) {
								if (magickImages[f].HasAlpha) {
									optimizing = false;
									break;
								}
							}
						}
						bool first = true;
						for (int f = 1; f < magickImages.Count; f++) {
							if ((magickImages[f].Width != magickImages[f - 1].Width) || (magickImages[f].Height != magickImages[f - 1].Height)) {
								first = false;
								break;
							}
						}
						if (optimizing && first) {
							// Frames with alpha and Background dispose are remembered, and if
							// Optimize changed them to Previous they are set back to Background.
							bool[] save = new bool[magickImages.Count];
							for (int f = 0; f < magickImages.Count; f++) {
								save[f] = magickImages[f].HasAlpha && (magickImages[f].GifDisposeMethod == GifDisposeMethod.Background);
							}
							magickImages.Optimize();
							for (int f = 0; f < magickImages.Count; f++) {
								if (save[f] && (magickImages[f].GifDisposeMethod == GifDisposeMethod.Previous)) {
									magickImages[f].GifDisposeMethod = GifDisposeMethod.Background;
								}
							}
						}
					} else if (!fileTypeCanAnimate(fullPath) ||
							   (format == MagickFormat.Avif) ||
							   (format == MagickFormat.Heic) ||
							   (format == MagickFormat.Heif) ||
							   (format == MagickFormat.Tif) ||
							   (format == MagickFormat.Tiff)
					) {
						// For output that doesn't keep frame layout (non-animatable suffixes,
						// AVIF, HEIC/HEIF, TIFF), frames from GIF, WebP, PNG or a file sequence
						// are coalesced into full images first.
						if (sourceFileSuffix.Equals(".gif") ||
							sourceFileSuffix.Equals(".webp") ||
							sourceFileSuffix.Equals(".png") || sourceFileSuffix.Equals(".apng") ||
							isFileSequence()) {
							if (isFileSequence() && taskAnimAlphaForBorder) {
								if ( (format == MagickFormat.Jpg) || (format == MagickFormat.Jpeg) ) {
									magickImages.Coalesce();
								}
							}
							magickImages.Coalesce();
						}
					}
					// A collection read by saveFile hasn't been measured yet, and magickToPNG
					// needs width and height.
					if (callerLoadedFile) {
						computeDimensions(false,false);
					}
					// AVIF and TIFF also get the delays as text, the form loadFile reads back.
					// Example: frameTimes {0.1, 0.05} gives delays 10 and 5 at 100 ticks, stored
					// as '10/100 5/100'.
					bool setAnimTimes = ((format == MagickFormat.Avif) || (format == MagickFormat.Tif) || (format == MagickFormat.Tiff));
					string animTimes = "";
					for (int f = 0; f < magickImages.Count; f++) {
						if ( (saveSettings.frameTimes != null) && (f < saveSettings.frameTimes.Length) ) {
							magickImages[f].AnimationDelay = (uint)(saveSettings.frameTimes[f] * 100 + 0.5);
							magickImages[f].AnimationTicksPerSecond = 100;
						}
						if (setAnimTimes) {
							if (f != 0) animTimes = animTimes + " ";
							animTimes = animTimes + magickImages[f].AnimationDelay + "/" + magickImages[f].AnimationTicksPerSecond;
						}
						if (compressionMethod != CompressionMethod.Undefined) magickImages[f].Settings.Compression = compressionMethod;
						magickImages[f].Quality = (uint)quality;
						// The progress handler is attached to each frame here and detached after
						// the write, whatever its outcome.
						magickImages[f].Progress += new EventHandler<ProgressEventArgs>(imageProgressCB);
					}
					if (setAnimTimes) {
						if ( (format == MagickFormat.Tif) || (format == MagickFormat.Tiff) ) {
							IIptcProfile profile = magickImages[0].GetIptcProfile();
							if (profile == null) profile = new IptcProfile();
							profile.SetValue(IptcTag.SpecialInstructions,animTimes);
							magickImages[0].SetProfile(profile);
						} else {
							IExifProfile profile = magickImages[0].GetExifProfile();
							if (profile == null) profile = new ExifProfile();
							profile.SetValue(ExifTag.UserComment,Encoding.UTF8.GetBytes(animTimes));
							magickImages[0].SetProfile(profile);
						}
					}
					// PNG/APNG animations are assembled by magickToPNG and written by PngImage
					// rather than by ImageMagick's collection writer.
					if ( (format == MagickFormat.APng) || (format == MagickFormat.Png) ) {
						PngImage temp = magickToPNG(magickImages,width,height);
						temp.saveFile(saveFilePath,false);
					} else if (writeDefines != null) magickImages.Write(saveFilePath,writeDefines);
					else magickImages.Write(saveFilePath,format);
				} else {
					// Single-frame path: the still image, or frame 0 of a one-frame collection.
					IMagickImage<byte> img = (magickImages == null) ? magickImage : magickImages[0];
					// loadFile has oriented its still already and left the EXIF tag as it was, so
					// only a file read for this save is oriented here.
					if (callerLoadedFile) autoOrient(img);
					if (compressionMethod != CompressionMethod.Undefined) img.Settings.Compression = compressionMethod;
					img.Quality = (uint)quality;
					img.Progress += new EventHandler<ProgressEventArgs>(imageProgressCB);
					// Turning off auto-grayscale and calling PreserveColorType keep the image's
					// color type instead of letting the writer reduce it to gray.
					if (autoGrayscale) {
						img.SetAttribute("colorspace:auto-grayscale","false");
						img.PreserveColorType();
					}
					// Each mipmap level takes the DDS format from the write defines, and the chain
					// starts with the full-size level.
					if (mipmaps != null) {
						for (int i = 0; i < mipmaps.Count; i++) {
							mipmaps[i].Format = writeDefines.Format;
						}
						mipmaps.Write(saveFilePath,writeDefines);
					} else if (writeDefines != null) img.Write(saveFilePath,writeDefines);
					else if (autoGrayscale && (format == MagickFormat.Png)) {
						// The PNG32:/PNG24: prefix fixes the output as 8-bit RGBA or RGB,
						// depending on alpha.
						img.Write((img.HasAlpha ? "PNG32:" : "PNG24:") + saveFilePath,format);
					} else img.Write(saveFilePath,format);
				}
			} catch (Exception ex) {
				// A write error only sets errorText, so the cleanup below still runs.
				errorText = ex.Message;
			}
			// An abort seen during the write is reported as "Aborted" unless an error message is
			// already set, and the abort flags are cleared.
			if (taskWasAborted) {
				taskAbort = false;
				taskWasAborted = false;
				if (errorText.Length == 0) errorText = "Aborted";
			}
			// The .tmp file is renamed over the target only when no error occurred; otherwise it
			// is deleted.
			if (moveAndRename) {
				if (errorText.Length == 0) MyFile.fileRename(null,saveFilePath,fullPath,true);
				else MyFile.fileDelete(null,saveFilePath,false);
			}
			if (magickImages != null) {
				for (int f = 0; f < magickImages.Count; f++) {
					magickImages[f].Progress -= new EventHandler<ProgressEventArgs>(imageProgressCB);
				}
			} else if (magickImage != null) magickImage.Progress -= new EventHandler<ProgressEventArgs>(imageProgressCB);
			if (mipmaps != null) {
				mipmaps.Dispose();
				mipmaps = null;
			}
			// Images that saveFile read itself are released, so the instance is again empty, as it
			// was before the call.
			if (callerLoadedFile) {
				if (magickImage != null) {
					magickImage.Dispose();
					magickImage = null;
				}
				if (magickImages != null) {
					magickImages.Dispose();
					magickImages = null;
				}
			}
			return (errorText.Length == 0);
		}

		public void makeNonAnimated() {
			// Keeps a copy of frame 0 as the still image and releases the collection; without a
			// collection nothing happens.
			if (magickImages == null) return;
			magickImage = new MagickImage(magickImages[0]);
			magickImages.Dispose();
			magickImages = null;
		}

	// public instance methods

		public int numFrames() {
			// 0 when nothing is loaded, 1 for a still image, otherwise the frame count.
			return (magickImages != null) ? magickImages.Count : ( (magickImage == null) ? 0 : 1 );
		}

	// public instance methods

		public double fullDuration() {
			// A still image reports 0.
			return (magickImages == null) ? 0.0 : animDuration;
		}

	// public instance methods

		public double frameDuration(int frameIndex) {
			// A still image or an out-of-range index gives 0.1 s. A delay below the minimum (2
			// ticks for GIF frames, 1 otherwise) becomes 10 ticks, and ticks per second below 1
			// become 100. Example: a GIF delay of 1 at 100 gives 0.1 s, and 25 at 100 gives 0.25
			// s.
			if ( (magickImages == null) || (frameIndex < 0) || (frameIndex >= magickImages.Count) ) return 0.1;
			int delayTicks = (int)magickImages[frameIndex].AnimationDelay;
			int numTicks = magickImages[frameIndex].AnimationTicksPerSecond;
			int minimumTicks = (magickImages[frameIndex].Format == MagickFormat.Gif) ? 2 : 1;
			if (delayTicks < minimumTicks) delayTicks = 10;
			if (numTicks < 1) numTicks = 100;
			return delayTicks / (double)(numTicks);
		}

	// public instance methods

		public void setFullDuration(double duration) {
			// Spreads the total evenly in hundredths, and animDuration takes the rounded total.
			// Example: 1.0 s over 3 frames gives 33.83, so 33 ticks each and 0.99 s, computed at
			// 100 ticks per second.
			if ( (magickImages == null) || (magickImages.Count <= 1) ) return;
			int delayTicks = (int)(duration / magickImages.Count * 100 + 0.5);
			for (int f = 0; f < magickImages.Count; f++) {
				magickImages[f].AnimationDelay = (uint)delayTicks;
			}
			animDuration = magickImages.Count * delayTicks / 100.0;
		}

	// public instance methods

		/// <summary>
		/// Only works with [magickImages]
		/// </summary>
		public int currentFrame() {
			// A still image reports frame 0.
			return (magickImages == null) ? 0 : animCurFrame;
		}

	// public instance methods

		public bool goToFirstFrame() {
			if ( (magickImages == null) && (magickImage == null) ) {
				errorText = "There is no image.";
				return false;
			}
			// Frame 0 rebuilds the canvas from scratch unless it is already shown.
			return goToFrame(0);
		}

	// public instance methods

		public bool goToNextFrame() {
			if ( (magickImages == null) && (magickImage == null) ) {
				errorText = "There is no image.";
				return false;
			}
			// Wraps to 0 after the last frame. A still image counts as one frame, so it stays on 0
			// and takes the same-frame shortcut.
			int frameIndex = animCurFrame + 1;
			if (frameIndex >= ( (magickImages != null) ? magickImages.Count : 1) ) frameIndex = 0;
			return goToFrame(frameIndex);
		}

	// public instance methods

		public void abort() {
			// Acts only at the next progress callback during saveFile, or between files in
			// loadAsAnimation.
			taskAbort = true;
		}

	// public instance methods

		public double getProgress() {
			// A fraction from 0 to 1, set by imageProgressCB or by the file loop in
			// loadAsAnimation.
			return taskProgress;
		}

	// public instance methods

		/// <summary>
		/// This is the index of the image that had finished loading/saving when this method is called.
		/// </summary>
		public int getProgressFrame() {
			return taskFrameIndex;
		}

	}

}
