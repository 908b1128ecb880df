/*
 * Wraps one OpenGL ES texture, framebuffer or animated frame set and moves it through a load
 * pipeline whose stage is kept in currentState. A caller starts with loadFromFile or the bitmap
 * constructor, polls getState until it reports readyToPrepare, calls prepareBitmap, polls again
 * until it reports prepared, and then calls createTexture where GL calls can be made;
 * loadFromFile, prepareBitmap and createTexture each return at once if the state is not the one
 * they expect. DDS files, newFramebuffer and the wrapping constructor go straight to
 * readyToRender. Animated bitmaps upload frame 0 in createTexture; process then prepares each
 * later frame on a background task, uploads it and switches textureID by frame time. The
 * framebuffer helpers save and restore the previous GL binding around their work, and the export
 * helpers read pixels back into a System.Drawing bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.ES30;
using ImageMagick;
using Rendering.Core;
using PixelFormat = OpenTK.Graphics.ES30.PixelFormat;

namespace Rendering.Platform {
	public class MyTexture {
		/// <summary>
		/// Marks textureID and animation frame slots that hold no GL texture; textureUnload and
		/// textureBind test against it.
		/// </summary>
		public const int kNullTexture = -1;
		//
		public enum textureState {
			/// <summary>
			/// Stages kept in currentState; animState reuses empty, preparing and prepared to track
			/// the background preparation of the next animation frame.
			/// </summary>
			empty,
			loading,
			readyToPrepare,
			preparing,
			prepared,
			readyToRender,
			failed
		}
		/// <summary>
		/// Cast by value to MyBitmap.alphaProcs in loadFromFile, so the members must stay in the
		/// same order as that enum.
		/// </summary>
		public enum alphaProcs {
		    normal,
			discard,
		    discardIfUnused
		}
		/// <summary>
		/// Taken from the bitmap or cubemap error on failure, or set to "Failed" when no error text
		/// exists.
		/// </summary>
		public string stateError;
		/// <summary>
		/// Source pixels. After createTexture they are kept only for animations, which upload their
		/// later frames from this bitmap.
		/// </summary>
		public MyBitmap bitmapImage;
		public CoreCubemap cubemapImage;
		/// <summary>
		/// GL name of the texture that is drawn; for animations it is switched among the
		/// animFrameID entries.
		/// </summary>
		public int textureID;
		public Mathe.MathSpecs3D spec360;
		public MyExifData exifData;
		/// <summary>
		/// specWidth and specHeight come from the image's original size, while specSourceWidth and
		/// specSourceHeight come from the bitmap's spec size and are the sizes used for uploads, so
		/// the two pairs can differ.
		/// </summary>
		public int specWidth;
		public int specHeight;
		public int specSourceWidth;
		public int specSourceHeight;
		public bool specIsCubeMap;
		public bool specHasAlpha;
		public bool specPremultiplied;
		public bool specTileable;
		public bool specSmooth;
		/// <summary>
		/// Records the mipmap request; createTexture can still skip mipmaps when the renderer
		/// cannot use them.
		/// </summary>
		public bool specMipmap;
		textureState currentState;
		/// <summary>
		/// frameBufferID is -1 unless newFramebuffer made it. frameBufferRestoreID holds the
		/// binding saved by bindFrameBuffer and is -1 while this framebuffer has not been bound
		/// through it.
		/// </summary>
		int frameBufferID;
		int frameBufferRestoreID;
		int frameBufferDepthID;
		bool frameBufferStencil;
		/// <summary>
		/// When false, textureUnload forgets textureID without deleting it, leaving that to the
		/// texture's real owner.
		/// </summary>
		bool isOwner;
		/// <summary>
		/// Set on size, state or frame changes and cleared by refreshNeeded.
		/// </summary>
		bool needsRefresh;
		// For animations
		textureState animState;
		/// <summary>
		/// Zero marks a still image, and most animation methods return early on it.
		/// </summary>
		int animNumFrames;
		/// <summary>
		/// Count of frames already uploaded into animFrameID; outside real-time mode only frames
		/// below this index can be shown.
		/// </summary>
		int animNumCreated;
		int animFrameIndex;
		int[] animFrameID;
		/// <summary>
		/// Per-frame delays; animSetFrameDelay keeps animDuration equal to their sum.
		/// </summary>
		double[] animFrameTime;
		/// <summary>
		/// Copies made by animTimingSave for animTimingRestore.
		/// </summary>
		double[] animSavedTime;
		double animSavedDuration;
		double animDuration;
		double animCurTime;
		bool animPaused;
		/// <summary>
		/// When true, a single texture is overwritten with each frame in turn instead of keeping
		/// one texture per frame.
		/// </summary>
		bool animRealTime;
		//
		public MyTexture() {
			// Starts empty with no texture, so loadFromFile is the next valid step.
			currentState = textureState.empty;
			stateError = null;
			bitmapImage = null;
			cubemapImage = null;
			textureID = kNullTexture;
			frameBufferID = -1;
			frameBufferRestoreID = -1;
			frameBufferDepthID = -1;
			frameBufferStencil = false;
			//
			spec360 = null;
			exifData = null;
			specWidth = 0;
			specHeight = 0;
			specSourceWidth = 0;
			specSourceHeight = 0;
			specIsCubeMap = false;
			specHasAlpha = false;
			specPremultiplied = false;
			specTileable = false;
			specSmooth = false;
			specMipmap = false;
			//
			isOwner = true;
			needsRefresh = false;
			animState = textureState.empty;
			animNumFrames = 0;
			animNumCreated = 0;
			animFrameIndex = 0;
			animFrameID = null;
			animFrameTime = null;
			animSavedTime = null;
			animSavedDuration = 0.0;
			animDuration = 0.0;
			animCurTime = 0.0;
			animPaused = false;
			animRealTime = false;
		}
		/// <summary>
		/// Adopts a bitmap that already exists and starts at readyToPrepare, so prepareBitmap can
		/// run without a load step.
		/// </summary>
		public MyTexture(MyBitmap theBitmap) {
			bitmapImage = theBitmap;
			cubemapImage = null;
			textureID = kNullTexture;
			frameBufferID = -1;
			frameBufferRestoreID = -1;
			frameBufferDepthID = -1;
			frameBufferStencil = false;
			//
			if(bitmapImage != null) {
				// Moves the 360 and EXIF data onto the texture and clears them on the bitmap, so
				// afterward only the texture holds them.
				spec360 = bitmapImage.spec360;
				bitmapImage.spec360 = null;
				exifData = bitmapImage.exifData;
				bitmapImage.exifData = null;
			}
			if(bitmapImage != null) {
				specWidth = bitmapImage.origWidth;
				specHeight = bitmapImage.origHeight;
				specSourceWidth = bitmapImage.specWidth;
				specSourceHeight = bitmapImage.specHeight;
			}
			else {
				specWidth = specHeight = 0;
				specSourceWidth = specSourceHeight = 0;
			}
			specIsCubeMap = false;
			specHasAlpha = false;
			specPremultiplied = false;
			specTileable = false;
			specSmooth = false;
			specMipmap = false;
			if(bitmapImage != null) {
				currentState = textureState.readyToPrepare;
			}
			else {
				currentState = textureState.empty;
			}
			//
			isOwner = true;
			needsRefresh = false;
			animState = textureState.empty;
			animNumFrames = 0;
			animNumCreated = 0;
			animFrameIndex = 0;
			animFrameID = null;
			animFrameTime = null;
			animDuration = 0.0;
			animCurTime = 0.0;
			animPaused = false;
			animRealTime = false;
		}
		/// <summary>
		/// Wraps a GL texture made elsewhere as ready to render; when takeOwnership is false,
		/// unloading only forgets the name.
		/// </summary>
		public MyTexture(int textureID, int width, int height, bool takeOwnership) {
			currentState = textureState.readyToRender;
			bitmapImage = null;
			cubemapImage = null;
			this.textureID = textureID;
			frameBufferID = -1;
			frameBufferRestoreID = -1;
			frameBufferDepthID = -1;
			frameBufferStencil = false;
			//
			spec360 = null;
			exifData = null;
			specWidth = width;
			specHeight = height;
			specSourceWidth = width;
			specSourceHeight = height;
			specIsCubeMap = false;
			specHasAlpha = false;
			specPremultiplied = false;
			specTileable = false;
			specSmooth = false;
			specMipmap = false;
			//
			isOwner = takeOwnership;
			needsRefresh = false;
			animState = textureState.empty;
			animNumFrames = 0;
			animNumCreated = 0;
			animFrameIndex = 0;
			animFrameID = null;
			animFrameTime = null;
			animDuration = 0.0;
			animCurTime = 0.0;
			animPaused = false;
			animRealTime = false;
		}
		/// <summary>
		/// Returns the bitmap used for specs and pixels: face 0 of a cubemap, otherwise the plain
		/// bitmap, which can be null.
		/// </summary>
		MyBitmap fetchBitmap() {
			if(specIsCubeMap && cubemapImage != null) {
				return cubemapImage.cubemaps[0];
			}
			return bitmapImage;
		}
		/// <summary>
		/// Runs on the background task that process starts while animState is preparing. For a
		/// paused real-time animation whose clock sits at zero it rewinds the bitmap to frame 0;
		/// otherwise it advances one frame. Setting animState to prepared comes last, because
		/// process waits for that value before it uploads the frame.
		/// </summary>
		void taskPrepFrame() {
			if(animPaused && animRealTime && animCurTime == 0.0) {
				bitmapImage.goToFirstFrame();
			}
			else {
				bitmapImage.goToNextFrame();
			}
			animState = textureState.prepared;
		}
		/// <summary>
		/// Uploads the bitmap's current frame. In real-time mode the pixels overwrite textureID.
		/// Otherwise a new GL texture is made at animFrameID[animNumCreated] with the same filter
		/// and wrap rules as createTexture, and the caller increments animNumCreated afterward.
		/// </summary>
		void animCreateNextFrame() {
			// Local copies let the capability check turn mipmaps off for this upload without
			// changing the recorded request.
			bool useMipmap = specMipmap;
			bool repeating = specTileable;
			OpenTK.Graphics.ES30.TextureTarget texType = TextureTarget.Texture2D;
			if(useMipmap && !MyRender.getCapability(MyRender.MyRenderFeatures.canUseMipmap)) {
				useMipmap = false;
			}
			// In real-time mode the texture keeps the parameters it got in createTexture, and only
			// its pixels are replaced.
			if(animRealTime) {
				GL.BindTexture(TextureTarget.Texture2D, textureID);
			}
			else {
				animFrameID[animNumCreated] = GL.GenTexture();
				GL.BindTexture(texType, animFrameID[animNumCreated]);
				if(MyRender.getCapability(MyRender.MyRenderFeatures.canUseAnisotropic)) {
					float AF;
					// Applies the largest anisotropy value the driver reports.
					GL.GetFloat((GetPName)OpenTK.Graphics.OpenGL.ExtTextureFilterAnisotropic.MaxTextureMaxAnisotropyExt, out AF);
					GL.TexParameter(TextureTarget.Texture2D, (TextureParameterName)OpenTK.Graphics.OpenGL.ExtTextureFilterAnisotropic.TextureMaxAnisotropyExt, AF);
				}
				if(useMipmap) {
					if(specSmooth) {
						GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
						GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
					}
					else {
						GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.NearestMipmapNearest);
						GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
					}
				}
				else {
					if(specSmooth) {
						GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Linear);
						GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
					}
					else {
						GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Nearest);
						GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
					}
				}
				if(repeating) {
					GL.TexParameter(texType, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
					GL.TexParameter(texType, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);
					if(texType == TextureTarget.TextureCubeMap) {
						GL.TexParameter(texType, TextureParameterName.TextureWrapR, (int)TextureWrapMode.Repeat);
					}
				}
				else {
					GL.TexParameter(texType, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
					GL.TexParameter(texType, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
					if(texType == TextureTarget.TextureCubeMap) {
						GL.TexParameter(texType, TextureParameterName.TextureWrapR, (int)TextureWrapMode.ClampToEdge);
					}
				}
			}
			OpenTK.Graphics.ES30.TextureComponentCount internalFormat;
			OpenTK.Graphics.ES30.PixelFormat pixelFormat;
			// Three channels upload as RGB; any other channel count is treated as four-channel
			// RGBA.
			if(bitmapImage.coreBitmap.numChannels == 3) {
				internalFormat = TextureComponentCount.Rgb;
				pixelFormat = PixelFormat.Rgb;
			}
			else {
				internalFormat = TextureComponentCount.Rgba;
				pixelFormat = PixelFormat.Rgba;
			}
			// GL takes the first row as the bottom of the image, so top-down pixel data is flipped
			// in place before the upload.
			if(!bitmapImage.coreBitmap.bottomToTop) {
				bitmapImage.coreBitmap.flipVertically(true);
			}
			GL.TexImage2D(TextureTarget2d.Texture2D, 0, internalFormat, specSourceWidth, specSourceHeight,
						0, pixelFormat, PixelType.UnsignedByte, bitmapImage.coreBitmap.pixelData);
			// Mipmaps are built from the level 0 image just uploaded, so this call must follow
			// TexImage2D.
			if(useMipmap) {
				GL.GenerateMipmap(texType);
			}
		}
		/// <summary>
		/// Creates an off-screen render target: a color texture of the given size attached to a new
		/// framebuffer, plus an optional depth or depth-stencil renderbuffer. The caller's draw
		/// framebuffer binding is saved first and restored on both success and failure. Returns
		/// null when the framebuffer is incomplete, after releasing what was made. The viewport is
		/// left at width by height.
		/// </summary>
		public static MyTexture newFramebuffer(int width, int height, bool depthBuffer, bool stencilBuffer, bool smoothScaling,
			bool alphaChannel) {
			MyTexture texture = new MyTexture();
			texture.frameBufferRestoreID = GL.GetInteger(GetPName.DrawFramebufferBinding);
			texture.frameBufferID = GL.GenFramebuffer();
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, texture.frameBufferID);
			texture.textureID = GL.GenTexture();
			GL.BindTexture(TextureTarget.Texture2D, texture.textureID);
			texture.specHasAlpha = alphaChannel;
			// IntPtr.Zero allocates storage with no initial pixels.
			GL.TexImage2D(TextureTarget2d.Texture2D, 0, alphaChannel ? TextureComponentCount.Rgba : TextureComponentCount.Rgb, width, height,
				0, alphaChannel ? PixelFormat.Rgba : PixelFormat.Rgb, PixelType.UnsignedByte, IntPtr.Zero);
			texture.specSmooth = smoothScaling;
			texture.specTileable = false;
			texture.specMipmap = false;
			if(smoothScaling) {
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
			}
			else {
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
			}
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
			if(depthBuffer) {
				texture.frameBufferStencil = stencilBuffer;
				// Stencil is only created together with depth here: a stencil request without
				// depthBuffer gets neither buffer.
				RenderbufferInternalFormat rbStorage = 
					(stencilBuffer) ? RenderbufferInternalFormat.Depth24Stencil8 : RenderbufferInternalFormat.DepthComponent24;
				FramebufferAttachment fbStorage =
					(stencilBuffer) ? FramebufferAttachment.DepthStencilAttachment : FramebufferAttachment.DepthAttachment;
				texture.frameBufferDepthID = GL.GenRenderbuffer();
				GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, texture.frameBufferDepthID);
				GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, rbStorage, width, height);
				GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, fbStorage,
					RenderbufferTarget.Renderbuffer, texture.frameBufferDepthID);
			}
			else {
				texture.frameBufferDepthID = -1;
				texture.frameBufferStencil = false;
			}
			GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0,
								TextureTarget2d.Texture2D, texture.textureID, 0);
			var drawBuffers = new DrawBufferMode[1] { DrawBufferMode.ColorAttachment0 };
			GL.DrawBuffers(1, drawBuffers);
			// An incomplete framebuffer cannot be used, so the binding is restored and dispose
			// deletes every GL object made so far.
			if(GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer) != FramebufferErrorCode.FramebufferComplete) {
				GL.BindFramebuffer(FramebufferTarget.Framebuffer, texture.frameBufferRestoreID);
				texture.dispose();
				return null;
			}
			GL.Viewport(0, 0, width, height);
			texture.specSourceWidth = texture.specWidth = width;
			texture.specSourceHeight = texture.specHeight = height;
			texture.currentState = textureState.readyToRender;
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, texture.frameBufferRestoreID);
			// Cleared so that eraseFrameBuffer and newBitmapFromFrameBuffer see the framebuffer as
			// not bound and bind it themselves.
			texture.frameBufferRestoreID = -1;
			return texture;
		}
		/// <summary>
		/// Same as the full overload with no alpha channel, so the color texture is RGB.
		/// </summary>
		public static MyTexture newFramebuffer(int width, int height, bool depthBuffer, bool stencilBuffer, bool smoothScaling) {
			return newFramebuffer(width, height, depthBuffer, stencilBuffer, smoothScaling, false);
		}
		/// <summary>
		/// Deletes the GL objects through textureUnload, then releases the bitmap, cubemap and EXIF
		/// data held in memory.
		/// </summary>
		public void dispose() {
			textureUnload();
			if(animSavedTime != null) {
				animSavedTime = null;
				animSavedDuration = 0.0;
			}
			if(bitmapImage != null) {
				// Keeps calling abort until the background frame task leaves the preparing state,
				// so the bitmap is not disposed while taskPrepFrame still uses it.
				while(animState == textureState.preparing) {
					bitmapImage.abort();
				}
				bitmapImage.dispose();
				bitmapImage = null;
			}
			if(cubemapImage != null) {
				cubemapImage.dispose();
				cubemapImage = null;
			}
			if(spec360 != null) {
				spec360 = null;
			}
			if(exifData != null) {
				exifData.dispose();
				exifData = null;
			}
		}
		/// <summary>
		/// Polls the background load or preparation and advances currentState; Synchronized locks
		/// the instance so concurrent callers see a single transition. Only loading and preparing
		/// are checked, and other states are returned unchanged. While loading, the image must
		/// reach ready to move on to readyToPrepare; while preparing, it must reach obtainable to
		/// move on to prepared. Either move copies sizes and alpha flags from the image and sets
		/// needsRefresh.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public textureState getState() {
			if(currentState == textureState.loading || currentState == textureState.preparing) {
				MyBitmap.bitmapState bitmapState;
				if(cubemapImage != null) {
					MyBitmap.bitmapState cubemapState = cubemapImage.getState();
					if(cubemapState == MyBitmap.bitmapState.failed) {
						stateError = cubemapImage.stateError;
						currentState = textureState.failed;
						needsRefresh = true;
						return currentState;
					}
					// A cubemap that has neither failed nor reached the stage being waited for
					// leaves the state as it is.
					if(currentState == textureState.loading && cubemapState != MyBitmap.bitmapState.ready) {
						return currentState;		// Still loading
					}
					if(currentState == textureState.preparing && cubemapState != MyBitmap.bitmapState.obtainable) {
						return currentState;		// Still preparing
					}
					specWidth = cubemapImage.cubemaps[0].origWidth;
					specHeight = cubemapImage.cubemaps[0].origHeight;
					specSourceWidth = cubemapImage.cubemaps[0].specWidth;
					specSourceHeight = cubemapImage.cubemaps[0].specHeight;
					specHasAlpha = cubemapImage.cubemaps[0].specHasAlpha;
					specPremultiplied = cubemapImage.cubemaps[0].specPremultiplied;
					needsRefresh = true;
					if(currentState == textureState.loading) {
						currentState = textureState.readyToPrepare;
					}
					else {
						currentState = textureState.prepared;
					}
					return currentState;
				}
				// With no bitmap while loading or preparing, there is nothing left to wait for, so
				// the texture fails.
				if(bitmapImage == null) {
					if(stateError == null || stateError.Length == 0) {
						stateError = "Failed";
					}
					currentState = textureState.failed;
					needsRefresh = true;
					return currentState;
				}
				bitmapState = bitmapImage.getState();
				// A failed bitmap is disposed here. Its state can never match expectedState below,
				// so this call returns the state unchanged, and the next call finds bitmapImage
				// null and reports failed while keeping this error text.
				if(bitmapState == MyBitmap.bitmapState.failed) {
					stateError = bitmapImage.stateError;
					bitmapImage.dispose();
					bitmapImage = null;
				}
				MyBitmap.bitmapState expectedState = MyBitmap.bitmapState.obtainable;
				if(currentState == textureState.loading) {
					expectedState = MyBitmap.bitmapState.ready;
				}
				if(bitmapState == expectedState) {
					specWidth = bitmapImage.origWidth;
					specHeight = bitmapImage.origHeight;
					specSourceWidth = bitmapImage.specWidth;
					specSourceHeight = bitmapImage.specHeight;
					specHasAlpha = bitmapImage.specHasAlpha;
					specPremultiplied = bitmapImage.specPremultiplied;
					needsRefresh = true;
					if(currentState == textureState.loading) {
						// The 360 and EXIF data move to the texture only on the loading step.
						spec360 = bitmapImage.spec360;
						bitmapImage.spec360 = null;
						exifData = bitmapImage.exifData;
						bitmapImage.exifData = null;
						currentState = textureState.readyToPrepare;
					}
					else {
						currentState = textureState.prepared;
					}
				}
			}
			return currentState;
		}
		/// <summary>
		/// Starts a cubemap load; only valid from empty, and a null reference fails at once.
		/// </summary>
		public void loadFromFile(CoreCubeRef cubemapFile) {
			if(currentState != textureState.empty) {
				return;
			}
			if(cubemapFile == null) {
				currentState = textureState.failed;
				return;
			}
			currentState = textureState.loading;
			if(cubemapImage != null) {
				cubemapImage.dispose();
			}
			cubemapImage = new CoreCubemap();
			cubemapImage.beginLoading(cubemapFile);
		}
		/// <summary>
		/// Loads an image file into this empty texture. Text from the first "?" onward is split off
		/// as arguments: for "a.png?x", the name checked here is "a.png" and "?x" is passed back on
		/// to the bitmap loader. A .dds name is first read at once into a GL texture and ends at
		/// readyToRender. If that read throws or yields the default texture, loading falls through
		/// to the bitmap or cubemap path, whose progress getState tracks.
		/// </summary>
		public void loadFromFile(string pathName, string fileName, alphaProcs alphaProc) {
		    // Default param: alphaProc = alphaProcs.normal
			if(currentState != textureState.empty) {
				return;
			}
			// A null or empty name fails without loading anything.
			if(fileName == null || fileName.Length == 0) {
				currentState = textureState.failed;
				return;
			}
			currentState = textureState.loading;
			string addOnStr;
			// Check file name for args
			if(fileName.Contains("?")) {
				int it = fileName.IndexOf("?");
				addOnStr = fileName.Substring(it);
				fileName = fileName.Substring(0, it);
			}
			else {
				addOnStr = "";
			}
			// Attempt DDS reader first
			if(fileName.ToLower().EndsWith(".dds")) {
				MyDDS ddsReader = new MyDDS();
				uint textureIDTemp;
				OpenTK.Graphics.OpenGL.TextureTarget textureTargetTemp;
				try {
					ddsReader.LoadFromDisk(MyFile.getFullPath(pathName, fileName, true), out textureIDTemp, out textureTargetTemp);
				}
				catch {
					// Any exception from the DDS reader becomes the default texture value, so the
					// code below falls through to the bitmap path.
					textureIDTemp = TextureLoaderParameters.OpenGLDefaultTexture;
					textureTargetTemp = OpenTK.Graphics.OpenGL.TextureTarget.Texture2D;
				}
				if(textureIDTemp != TextureLoaderParameters.OpenGLDefaultTexture) {
					textureID = (int)textureIDTemp;
					specWidth = ddsReader._Width;
					specHeight = ddsReader._Height;
					specSourceWidth = specWidth;
					specSourceHeight = specHeight;
					// Only the three listed RGBA S3TC formats count as having alpha.
					specHasAlpha =
						ddsReader._PixelInternalFormat == OpenTK.Graphics.OpenGL.ExtTextureCompressionS3tc.CompressedRgbaS3tcDxt1Ext ||
						ddsReader._PixelInternalFormat == OpenTK.Graphics.OpenGL.ExtTextureCompressionS3tc.CompressedRgbaS3tcDxt3Ext ||
						ddsReader._PixelInternalFormat == OpenTK.Graphics.OpenGL.ExtTextureCompressionS3tc.CompressedRgbaS3tcDxt5Ext;
					specPremultiplied = !specHasAlpha && MyBitmap.kPremultiplyAlpha;
					// The DDS reader decides whether this is a cubemap, and that choice sets the
					// bind target for the parameters below.
					specIsCubeMap = textureTargetTemp == OpenTK.Graphics.OpenGL.TextureTarget.TextureCubeMap;
					TextureTarget texType = specIsCubeMap ? TextureTarget.TextureCubeMap : TextureTarget.Texture2D;
					GL.BindTexture(texType, textureID);
					
					// A mipmap chain that was requested is generated only when the file holds at
					// most one level. Otherwise specMipmap follows the file, so a file with
					// several levels turns mipmaps on even when none were requested.
					bool hadMipmaps = ddsReader._MipMapCount > 1;
					if(specMipmap && !hadMipmaps) {
						GL.GenerateMipmap(texType);
					}
					else {
						specMipmap = hadMipmaps;
					}
					if(MyRender.getCapability(MyRender.MyRenderFeatures.canUseAnisotropic)) {
					    float AF;
						GL.GetFloat((GetPName)OpenTK.Graphics.OpenGL.ExtTextureFilterAnisotropic.MaxTextureMaxAnisotropyExt, out AF);
						GL.TexParameter(texType, (TextureParameterName)OpenTK.Graphics.OpenGL.ExtTextureFilterAnisotropic.TextureMaxAnisotropyExt, AF);
					}
					if(specMipmap) {
						if(specSmooth) {
							GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
							GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
						}
						else {
							GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.NearestMipmapNearest);
							GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
						}
					}
					else {
						if(specSmooth) {
							GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Linear);
							GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
						}
						else {
							GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Nearest);
							GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
						}
					}
					if(specTileable) {
						GL.TexParameter(texType, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
						GL.TexParameter(texType, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);
						if(texType == TextureTarget.TextureCubeMap) {
							GL.TexParameter(texType, TextureParameterName.TextureWrapR, (int)TextureWrapMode.Repeat);
						}
					}
					else {
						GL.TexParameter(texType, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
						GL.TexParameter(texType, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
						if(texType == TextureTarget.TextureCubeMap) {
							GL.TexParameter(texType, TextureParameterName.TextureWrapR, (int)TextureWrapMode.ClampToEdge);
						}
					}
					ddsReader.dispose();
					ddsReader = null; 
					currentState = textureState.readyToRender;
					return;
				}
			}
			MyBitmap.alphaProcs alphaMode = (MyBitmap.alphaProcs)alphaProc;
			// The cubemap branch loads only the base name, without the argument suffix.
			if(!specIsCubeMap) {
				if(bitmapImage == null) {
					bitmapImage = new MyBitmap();
				}
				bitmapImage.loadFromFile(pathName, fileName + addOnStr, alphaMode);
			}
			else {
				CoreCubeRef cubemapFile = new CoreCubeRef(fileName);
				cubemapFile.filePath = pathName;
				if(cubemapImage != null) {
					cubemapImage.dispose();
				}
				cubemapImage = new CoreCubemap();
				cubemapImage.beginLoading(cubemapFile);
				cubemapFile.dispose();
			}
		}
		public void loadFromFile(string pathName, string fileName) {
			loadFromFile(pathName, fileName, alphaProcs.normal);
		}
		/// <summary>
		/// Deletes the GL objects. The state goes back to readyToPrepare when a bitmap remains, so
		/// prepareBitmap and createTexture can run again, and to empty otherwise.
		/// </summary>
		public void textureUnload() {
			if(bitmapImage != null) {
				currentState = textureState.readyToPrepare;
			}
			else {
				currentState = textureState.empty;
			}
			// Each animation frame texture is deleted whatever isOwner holds; textureID points at
			// one of these frames, so it is cleared here without a second delete.
			if(animNumFrames != 0) {
				for(int iFrame = 0;iFrame < animNumFrames;iFrame++) {
					if(animFrameID[iFrame] != -1) {
						GL.DeleteTexture(animFrameID[iFrame]);
						animFrameID[iFrame] = kNullTexture;
					}
				}
				animNumFrames = 0;
				animFrameIndex = 0;
				textureID = kNullTexture;
			}
			// Only an owned texture is deleted; the name is forgotten either way.
			if(textureID != kNullTexture) {
				if(isOwner) {
					GL.DeleteTexture(textureID);
				}
				textureID = kNullTexture;
			}
			if(frameBufferID != -1) {
				GL.DeleteFramebuffer(frameBufferID);
				frameBufferID = -1;
			}
			if(frameBufferDepthID != -1) {
				GL.DeleteRenderbuffer(frameBufferDepthID);
				frameBufferDepthID = -1;
			}
			frameBufferRestoreID = -1;
			frameBufferStencil = false;
		}
		/// <summary>
		/// Binds to the cube map or 2D target to match how the texture was created; a null texture
		/// binds nothing.
		/// </summary>
		public void textureBind() {
			if(textureID != kNullTexture) {
				if(specIsCubeMap) {
					GL.BindTexture(TextureTarget.TextureCubeMap, textureID);
				}
				else {
					GL.BindTexture(TextureTarget.Texture2D, textureID);
				}
			}
		}
		public void textureUnbind() {
		}
		public void prepareBitmap() {
			prepareBitmap(false);
		}
		/// <summary>
		/// Starts background preparation of the loaded image and is only valid from readyToPrepare.
		/// Power-of-two sizes are requested when the renderer lacks non-power-of-two support in
		/// general, for mipmaps, or for repeating mipmaps. The bitmap also receives the renderer's
		/// maximum texture size. getState then watches for the obtainable state.
		/// </summary>
		public void prepareBitmap(bool autoArrangeSides) {
			if(currentState != textureState.readyToPrepare) {
				return;
			}
			MyBitmap theBitmap = fetchBitmap();
			if(theBitmap == null) {
				if(stateError == null || stateError.Length == 0) {
					stateError = "Failed";
				}
				currentState = textureState.failed;
				return;
			}
			// Sizes and alpha flags are read here and read again when getState sees the prepared
			// result.
			specSourceWidth = theBitmap.specWidth;
			specSourceHeight = theBitmap.specHeight;
			specHasAlpha = theBitmap.specHasAlpha;
			specPremultiplied = theBitmap.specPremultiplied;
			currentState = textureState.preparing;
			// De-power if useful
			bool useHardPow2;
			if(!MyRender.getCapability(MyRender.MyRenderFeatures.nonPotTexture)) {
				useHardPow2 = true;
			}
			else if(specMipmap && !MyRender.getCapability(MyRender.MyRenderFeatures.nonPotMipmap)) {
				useHardPow2 = true;
			}
			else if(specMipmap && specTileable && !MyRender.getCapability(MyRender.MyRenderFeatures.nonPotMipRepeat)) {
				useHardPow2 = true;
			}
			else {
				useHardPow2 = false;
			}
			// Prepare within a background thread
			int screenMaxTextureSize = MyRender.getMaxTextureSize();
			if(bitmapImage != null) {
				bitmapImage.makeObtainable(true, true, screenMaxTextureSize, useHardPow2, MyBitmap.kPremultiplyAlpha);
			}
			if(cubemapImage != null) {
				cubemapImage.beginPreparing(autoArrangeSides);
			}
		}
		/// <summary>
		/// Uploads the prepared image and moves to readyToRender; only valid from prepared, and it
		/// makes GL calls, so it needs a current context. The spec fields record the request, while
		/// the local useMipmap turns off when the renderer cannot mipmap. Cubemaps upload six faces
		/// and plain bitmaps one level 0 image.
		/// </summary>
		public void createTexture(bool smoothScaling, bool repeating, bool useMipmap) {
			if(currentState != textureState.prepared) {
				return;
			}
			specSmooth = smoothScaling;
			specTileable = repeating;
			specMipmap = useMipmap;
			TextureTarget texType = specIsCubeMap ? TextureTarget.TextureCubeMap : TextureTarget.Texture2D;
			if(useMipmap && !MyRender.getCapability(MyRender.MyRenderFeatures.canUseMipmap)) {
				useMipmap = false;
			}
			MyBitmap theBitmap = fetchBitmap();
			if(theBitmap == null) {
				if(stateError == null || stateError.Length == 0) {
					stateError = "Failed";
				}
				currentState = textureState.failed;
				return;
			}
			specHasAlpha = theBitmap.specHasAlpha;
			specPremultiplied = theBitmap.specPremultiplied;
			// Submit Texture
			textureID = GL.GenTexture();
			GL.BindTexture(texType, textureID);
			if(MyRender.getCapability(MyRender.MyRenderFeatures.canUseAnisotropic)) {
				float AF;
				GL.GetFloat((GetPName)OpenTK.Graphics.OpenGL.ExtTextureFilterAnisotropic.MaxTextureMaxAnisotropyExt, out AF);
				GL.TexParameter(texType, (TextureParameterName)OpenTK.Graphics.OpenGL.ExtTextureFilterAnisotropic.TextureMaxAnisotropyExt, AF);
			}
			if(useMipmap) {
				if(smoothScaling) {
					GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
					GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
				}
				else {
					GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.NearestMipmapNearest);
					GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
				}
			}
			else {
				if(smoothScaling) {
					GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Linear);
					GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
				}
				else {
					GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Nearest);
					GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
				}
			}
			if(repeating) {
				GL.TexParameter(texType, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
				GL.TexParameter(texType, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);
				if(texType == TextureTarget.TextureCubeMap) {
					GL.TexParameter(texType, TextureParameterName.TextureWrapR, (int)TextureWrapMode.Repeat);
				}
			}
			else {
				GL.TexParameter(texType, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
				GL.TexParameter(texType, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
				if(texType == TextureTarget.TextureCubeMap) {
					GL.TexParameter(texType, TextureParameterName.TextureWrapR, (int)TextureWrapMode.ClampToEdge);
				}
			}
			OpenTK.Graphics.ES30.TextureComponentCount internalFormat;
			OpenTK.Graphics.ES30.PixelFormat pixelFormat;
			if(theBitmap.coreBitmap.numChannels == 3) {
				internalFormat = TextureComponentCount.Rgb;
				pixelFormat = PixelFormat.Rgb;
			}
			else {
				internalFormat = TextureComponentCount.Rgba;
				pixelFormat = PixelFormat.Rgba;
			}
			if(!specIsCubeMap) {
				if(!bitmapImage.coreBitmap.bottomToTop) {
					bitmapImage.coreBitmap.flipVertically(true);
				}
				GL.TexImage2D(TextureTarget2d.Texture2D, 0, internalFormat, specSourceWidth, specSourceHeight,
					0, pixelFormat, PixelType.UnsignedByte, bitmapImage.coreBitmap.pixelData);
			}
			else {
				// The faces are reoriented before upload, then sent in GL's +X, -X, +Y, -Y, +Z, -Z
				// order from cubemaps[0] through cubemaps[5].
				cubemapImage.makeRightHanded();
				GL.TexImage2D(TextureTarget2d.TextureCubeMapPositiveX, 0, internalFormat, specSourceWidth, specSourceHeight,
					0, pixelFormat, PixelType.UnsignedByte, cubemapImage.cubemaps[0].coreBitmap.pixelData);
				GL.TexImage2D(TextureTarget2d.TextureCubeMapNegativeX, 0, internalFormat, specSourceWidth, specSourceHeight,
					0, pixelFormat, PixelType.UnsignedByte, cubemapImage.cubemaps[1].coreBitmap.pixelData);
				GL.TexImage2D(TextureTarget2d.TextureCubeMapPositiveY, 0, internalFormat, specSourceWidth, specSourceHeight,
					0, pixelFormat, PixelType.UnsignedByte, cubemapImage.cubemaps[2].coreBitmap.pixelData);
				GL.TexImage2D(TextureTarget2d.TextureCubeMapNegativeY, 0, internalFormat, specSourceWidth, specSourceHeight,
					0, pixelFormat, PixelType.UnsignedByte, cubemapImage.cubemaps[3].coreBitmap.pixelData);
				GL.TexImage2D(TextureTarget2d.TextureCubeMapPositiveZ, 0, internalFormat, specSourceWidth, specSourceHeight,
					0, pixelFormat, PixelType.UnsignedByte, cubemapImage.cubemaps[4].coreBitmap.pixelData);
				GL.TexImage2D(TextureTarget2d.TextureCubeMapNegativeZ, 0, internalFormat, specSourceWidth, specSourceHeight,
					0, pixelFormat, PixelType.UnsignedByte, cubemapImage.cubemaps[5].coreBitmap.pixelData);
			}
			// Determine if animated
			bool animated = !specIsCubeMap && bitmapImage.numFrames() > 1;
			// An animation keeps the texture just made as frame 0 and fills the other slots with
			// kNullTexture; process creates those frames one at a time through the frame task.
			if(animated) {
				animRealTime = false;
				animDuration = bitmapImage.fullDuration();
				animCurTime = 0.0;
				animNumFrames = bitmapImage.numFrames();
				animFrameID = new int[animNumFrames];
				animFrameTime = new double[animNumFrames];
				for(int i = 0;i < animNumFrames;i++) {
					animFrameID[i] = kNullTexture;
					animFrameTime[i] = bitmapImage.frameDuration(i);
				}
				animFrameID[0] = textureID;
				animNumCreated = 1;
				animFrameIndex = 0;
				animState = textureState.empty;
			}
			// Release bitmaps if no longer needed
			if(bitmapImage != null && !animated) {
				// An animated bitmap is kept, because process uploads later frames from it;
				// cubemaps are always released once uploaded.
				bitmapImage.dispose();
				bitmapImage = null;
			}
			if(cubemapImage != null) {
				cubemapImage.dispose();
				cubemapImage = null;
			}
			// Create mipmaps if necessary
			if(useMipmap) {
				// The texture is still bound from above, so the mipmap chain is built for it.
				GL.GenerateMipmap(texType);
			}
			currentState = textureState.readyToRender;
		}
		/// <summary>
		/// Rewrites the filters only when the setting changes and a texture exists; the mipmap
		/// choice follows specMipmap.
		/// </summary>
		public void setSmoothScaling(bool smoothScaling) {
			if(smoothScaling != specSmooth && textureID != kNullTexture) {
				specSmooth = smoothScaling;
				TextureTarget texType = specIsCubeMap ? TextureTarget.TextureCubeMap : TextureTarget.Texture2D;
				textureBind();
				if(specMipmap) {
					if(smoothScaling) {
						GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
						GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
					}
					else {
						GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.NearestMipmapNearest);
						GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
					}
				}
				else {
					if(smoothScaling) {
						GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Linear);
						GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
					}
					else {
						GL.TexParameter(texType, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Nearest);
						GL.TexParameter(texType, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
					}
				}
				textureUnbind();
			}
		}
		/// <summary>
		/// Advances the animation by elapsedTime, in the units of the frame delays, and chooses the
		/// frame to show. Unless paused, the clock wraps by animDuration. The frame is found by
		/// summing delays: with delays 0.1, 0.1, 0.1 and a time of 0.15, frame 0 ends at about 0.1,
		/// so keyFrame is 1. A finished frame task is uploaded here, and a new task starts when
		/// frames remain or in real-time mode.
		/// </summary>
		public void process(double elapsedTime) {
			if(animNumFrames == 0 || currentState != textureState.readyToRender) {
				return;
			}
			if(!animPaused) {
				animCurTime += elapsedTime;
				// A loop rather than a modulo wraps several durations at once. If animDuration is
				// zero or less, no wrapping is done.
				while(animDuration > 0.0 && animCurTime >= animDuration) {
					animCurTime -= animDuration;
				}
			}
			// Advance to keyframe
			int keyFrame = 0;
			// Real-time mode searches every frame; otherwise only frames that already exist are
			// searched.
			int maxFrames = animRealTime ? animNumFrames : animNumCreated;
			// Starting slightly below zero makes a time that sits on a frame boundary fall into
			// the later frame even when the summed delays drift upward by rounding. If the time
			// lies past every searched frame, the loop ends with keyFrame equal to maxFrames and
			// totalTime near the sum of their delays.
			double totalTime = -0.000001;
			for(;keyFrame < maxFrames;totalTime += animFrameTime[keyFrame], keyFrame++) {
				if(totalTime + animFrameTime[keyFrame] > animCurTime) {
					break;
				}
			}
			if(animState == textureState.prepared) {
				if(animRealTime) {
					// Process real-time animations
					int curFrame = bitmapImage.currentFrame();
					// lastFrame is curFrame - 1, wrapping to the last index when curFrame is 0;
					// when keyFrame equals lastFrame nothing is uploaded and the prepared frame
					// waits.
					int lastFrame = curFrame - 1;
					if(lastFrame < 0) {
						lastFrame = bitmapImage.numFrames() - 1;
					}
					if(keyFrame != lastFrame) {
						// When the wanted frame differs from curFrame, the clock jumps to the
						// start of curFrame so it follows the decoded frame: with delays of 0.1
						// each and curFrame 2, animCurTime becomes 0.2.
						if(keyFrame != curFrame) {
							// Frame up front, reset to that time
							keyFrame = curFrame;
							animCurTime = 0.0;
							for(int i = 0;i < keyFrame;i++) {
								animCurTime += animFrameTime[i];
							}
						}
						animCreateNextFrame();
						animState = textureState.empty;
					}
				}
				else {
					// Process out-of-core animations
					animCreateNextFrame();
					animNumCreated++;
					animState = textureState.empty;
					// Delete bitmap if full anim is created
					if(animNumCreated == animNumFrames && !bitmapImage.isFileSequence()) {
						// Once every frame has its own texture the bitmap is no longer needed,
						// unless it is a file sequence.
						if(bitmapImage != null) {
							bitmapImage.dispose();
							bitmapImage = null;
						}
					}
				}
			}
			// At most one frame task runs at a time, because a new one starts only from empty.
			if(animState == textureState.empty) {
				if(animRealTime || animNumCreated < animNumFrames) {
					// Start next frame
					animState = textureState.preparing;
					MyTask.beginTaskInNewThread(taskPrepFrame);
				}
			}
			if(!animRealTime) {
				if(keyFrame < animNumCreated) {
					textureID = animFrameID[keyFrame];
				}
				else {
					// Animation not fully created, so freeze at last frame in set
					keyFrame = animNumCreated - 1;
					// Playback holds on the newest created frame, and the clock is pulled back to
					// the sum of the delays the search counted so it does not run ahead of the
					// frames that exist.
					textureID = animFrameID[animNumCreated - 1];
					animCurTime = totalTime;
				}
			}
			// needsRefresh is raised only when the shown frame actually changes.
			if(keyFrame != animFrameIndex) {
				animFrameIndex = keyFrame;
				needsRefresh = true;
			}
		}
		/// <summary>
		/// Real-time animations always report loading; other animations report true while some
		/// frames are still not created, and a still image reports false.
		/// </summary>
		public bool animIsStillLoading() {
			if(animRealTime) {
				return true; //always loading
			}
			else {
				return animNumFrames != 0 && animNumCreated != animNumFrames;
			}
		}
		public int animGetNumFrames() {
			return animNumFrames;
		}
		public int animGetCurFrame() {
			return animFrameIndex;
		}
		/// <summary>
		/// Jumps to a frame and sets the clock to the sum of the delays before it: delays of 0.1
		/// and 0.2 put frame 2 at 0.3. Outside real-time mode an index past the created frames is
		/// lowered to the last created frame.
		/// </summary>
		public void animSetCurFrame(int frameIndex) {
			if(!animRealTime) {
				if(frameIndex < animNumCreated) {
					textureID = animFrameID[frameIndex];
				}
				else {
					frameIndex = animNumCreated - 1;
					textureID = animFrameID[animNumCreated - 1];
				}
			}
			double totalTime = 0.0;
			for(int i = 0;i < frameIndex;i++) {
				totalTime += animFrameTime[i];
			}
			animCurTime = totalTime;
			if(frameIndex != animFrameIndex) {
				animFrameIndex = frameIndex;
				needsRefresh = true;
			}
		}
		/// <summary>
		/// goToStart resets the clock whichever way the pause flag flips.
		/// </summary>
		public void animTogglePause(bool goToStart) {
			animPaused = !animPaused;
			if(goToStart) {
				animCurTime = 0.0;
			}
		}
		public bool animIsPaused() {
			return animPaused;
		}
		/// <summary>
		/// Takes a snapshot of the delays and duration for animTimingRestore; the array is
		/// allocated on the first save and reused after that.
		/// </summary>
		public void animTimingSave() {
			if(animNumFrames != 0) {
				if(animSavedTime == null) {
					animSavedTime = new double[animNumFrames];
				}
				for(int iFrame = 0;iFrame < animNumFrames;iFrame++) {
					animSavedTime[iFrame] = animFrameTime[iFrame];
				}
				animSavedDuration = animDuration;
			}
		}
		public void animTimingRestore() {
			if(animNumFrames != 0 && animSavedTime != null) {
				for(int iFrame = 0;iFrame < animNumFrames;iFrame++) {
					animFrameTime[iFrame] = animSavedTime[iFrame];
				}
				animDuration = animSavedDuration;
			}
		}
		public double animGetFrameDelay(int frameIndex) {
			if(frameIndex < 0 || frameIndex >= animNumFrames) {
				return 0.0;
			}
			return animFrameTime[frameIndex];
		}
		/// <summary>
		/// Keeps animDuration equal to the delay sum by adding the change: raising one delay from
		/// 0.1 to 0.25 lifts a duration of 1.0 to 1.15. Indices out of range are ignored.
		/// </summary>
		public void animSetFrameDelay(int frameIndex, double delay) {
			if(frameIndex < 0 || frameIndex >= animNumFrames) {
				return;
			}
			double diff = delay - animFrameTime[frameIndex];
			if(diff != 0.0) {
				animFrameTime[frameIndex] = delay;
				animDuration += diff;
			}
		}
		public double animGetDuration() {
			return animDuration;
		}
		/// <summary>
		/// With a bitmap, the bitmap spreads the new duration over its frames and the delays are
		/// read back from it; without one, each frame gets an equal share, so 2.0 over 4 frames
		/// gives 0.5 each. Still images are left as they are.
		/// </summary>
		public void animSetDuration(double duration) {
			if(animNumFrames != 0) {
				if(bitmapImage != null) {
					bitmapImage.setFullDuration(duration);
					for(int i = 0;i < animNumFrames;i++) {
						animFrameTime[i] = bitmapImage.frameDuration(i);
					}
					animDuration = bitmapImage.fullDuration();
				}
				else {
					double delay = duration / animNumFrames;
					for(int i = 0;i < animNumFrames;i++) {
						animFrameTime[i] = delay;
					}
					animDuration = duration;
				}
			}
		}
		public double animGetTime() {
			return animCurTime;
		}
		/// <summary>
		/// Clamps to the range 0 through animDuration: -1 becomes 0, and 5 with a duration of 3
		/// becomes 3.
		/// </summary>
		public void animSetTime(double theTime) {
			animCurTime = theTime < 0.0 ? 0.0 : theTime > animDuration ? animDuration : theTime;
		}
		/// <summary>
		/// Returns the flag and clears it, so each change is reported once.
		/// </summary>
		public bool refreshNeeded() {
			bool oldValue = needsRefresh;
			needsRefresh = false;
			return oldValue;
		}
		/// <summary>
		/// Reallocates the color texture and any depth renderbuffer at the new size, which discards
		/// their contents; does nothing for a texture that is not a framebuffer or for an unchanged
		/// size. The previous draw binding is restored, but the viewport stays at the new size and
		/// the texture stays bound.
		/// </summary>
		public void resizeFramebuffer(int width, int height) {
			if(frameBufferID == -1) {
				return;
			}
			if(width == specWidth && height == specHeight) {
				return;
			}
			int resizeRestoreID = GL.GetInteger(GetPName.DrawFramebufferBinding);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, frameBufferID);
			GL.BindTexture(TextureTarget.Texture2D, textureID);
			GL.TexImage2D(TextureTarget2d.Texture2D, 0, specHasAlpha ? TextureComponentCount.Rgba : TextureComponentCount.Rgb, width, height,
				0, specHasAlpha ? PixelFormat.Rgba : PixelFormat.Rgb, PixelType.UnsignedByte, IntPtr.Zero);
			// The stencil choice made at creation carries over to the new storage.
			if(frameBufferDepthID !=	 -1) {
				GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, frameBufferDepthID);
				if(frameBufferStencil) {
					GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.Depth24Stencil8, width, height);
				}
				else {
					GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferInternalFormat.DepthComponent24, width, height);
				}
			}
			GL.Viewport(0, 0, width, height);
			specWidth = specSourceWidth = width;
			specHeight = specSourceHeight = height;
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, resizeRestoreID);
		}
		/// <summary>
		/// Saves the current draw binding so unbindFrameBuffer can return to it; a second call
		/// before unbinding saves this framebuffer's own name instead.
		/// </summary>
		public void bindFrameBuffer() {
			if(frameBufferID != -1) {
				frameBufferRestoreID = GL.GetInteger(GetPName.DrawFramebufferBinding);
				GL.BindFramebuffer(FramebufferTarget.Framebuffer, frameBufferID);
			}
		}
		public void unbindFrameBuffer() {
			// Does nothing unless bindFrameBuffer saved a binding; resetting to -1 lets
			// eraseFrameBuffer and newBitmapFromFrameBuffer detect the unbound state.
			if(frameBufferRestoreID != -1) {
				GL.BindFramebuffer(FramebufferTarget.Framebuffer, frameBufferRestoreID);
				frameBufferRestoreID = -1;
			}
		}
		/// <summary>
		/// Clears color and depth, binding the framebuffer around the clear only if it is not
		/// already bound through bindFrameBuffer.
		/// </summary>
		public void eraseFrameBuffer(float colorR, float colorG, float colorB, float colorA) {
			bool unbind = (frameBufferRestoreID == -1);
			if(unbind) {
				bindFrameBuffer();
			}
			GL.ClearColor(colorR, colorG, colorB, colorA);
			GL.Clear(ClearBufferMask.DepthBufferBit | ClearBufferMask.ColorBufferBit);
			if(unbind) {
				unbindFrameBuffer();
			}
		}
		/// <summary>
		/// Copies color from this framebuffer to the destination's and stretches it from this size
		/// to the destination size; the read and draw bindings are restored separately afterward.
		/// </summary>
		public void blitFrameBuffer(MyTexture destination, bool smoothScaling) {
			var readBufferRestoreID = GL.GetInteger(GetPName.ReadFramebufferBinding);
			var drawBufferRestoreID = GL.GetInteger(GetPName.DrawFramebufferBinding);
			GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, frameBufferID);
			GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, destination.frameBufferID);
			GL.BlitFramebuffer(0, 0, specWidth, specHeight, 0, 0, destination.specWidth, destination.specHeight,
							ClearBufferMask.ColorBufferBit, smoothScaling ? BlitFramebufferFilter.Linear : BlitFramebufferFilter.Nearest);
			GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, readBufferRestoreID);
			GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, drawBufferRestoreID);
		}
		/// <summary>
		/// A name ending in .jpg, in any letter case, saves as JPEG; other names go to Bitmap.Save
		/// without a format.
		/// </summary>
		public void saveFrameBuffer(string fileName) {
			Bitmap tempBitmap = newBitmapFromFrameBuffer();
			if(fileName.ToLower().EndsWith(".jpg")) {
				tempBitmap.Save(fileName, ImageFormat.Jpeg);
			}
			else {
				tempBitmap.Save(fileName);
			}
			tempBitmap.Dispose();
			tempBitmap = null;
		}
		/// <summary>
		/// Reads the framebuffer into a new System.Drawing bitmap of specWidth by specHeight, with
		/// alpha when specHasAlpha is set. GL returns R, G, B order with the bottom row first,
		/// while the bitmap stores B, G, R with the top row first, so red and blue are swapped in
		/// each pixel and the image is flipped; Rotate180FlipX equals a vertical flip. The caller
		/// owns the returned bitmap.
		/// </summary>
		public Bitmap newBitmapFromFrameBuffer() {
			System.Drawing.Imaging.PixelFormat sysFormat;
			OpenTK.Graphics.ES30.PixelFormat glFormat;
			sysFormat = specHasAlpha ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : System.Drawing.Imaging.PixelFormat.Format24bppRgb;
			glFormat = specHasAlpha ? OpenTK.Graphics.ES30.PixelFormat.Rgba : OpenTK.Graphics.ES30.PixelFormat.Rgb;
			Bitmap tempBitmap = new Bitmap(specWidth, specHeight, sysFormat);
			tempBitmap.SetResolution(72.0f, 72.0f);
			BitmapData tempData = tempBitmap.LockBits(new Rectangle(0, 0, specWidth, specHeight), ImageLockMode.WriteOnly, sysFormat);
			// Binds around the read only if the framebuffer is not already bound, as
			// eraseFrameBuffer does.
			bool unbind = (frameBufferRestoreID == -1);
			if(unbind) {
				bindFrameBuffer();
			}
			GL.ReadPixels(0, 0, specWidth, specHeight, glFormat, PixelType.UnsignedByte, tempData.Scan0);
			if(unbind) {
				unbindFrameBuffer();
			}
			int bytesPerPixel = specHasAlpha ? 4 : 3;
			// Red sits at offset 0 and blue at offset 2 in both layouts; only the pixel step
			// differs, 4 bytes with alpha and 3 without.
			int sourceR = specHasAlpha ? 0 : 0;
			int sourceB = specHasAlpha ? 2 : 2;
			// The swap works on a managed copy and steps rows by Stride, because the bitmap can
			// pad each row.
			byte[] byteData     = new byte[tempData.Stride * tempData.Height];
			Marshal.Copy(tempData.Scan0, byteData, 0, tempData.Stride * tempData.Height);
			int rowScan = 0;
			for(int rowIndex = 0;rowIndex < tempData.Height;rowIndex++) {
				int colScan = rowScan;
				for(int colIndex = 0;colIndex < tempData.Width;colIndex++) {
					byte swapByte = byteData[colScan + sourceR];
					byteData[colScan + sourceR] = byteData[colScan + sourceB];
					byteData[colScan + sourceB] = swapByte;
					colScan += bytesPerPixel;
				}
				rowScan += tempData.Stride;
			}
			Marshal.Copy(byteData, 0, tempData.Scan0, tempData.Stride * tempData.Height);
			tempBitmap.UnlockBits(tempData);
			tempData = null;
			tempBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return tempBitmap;
		}
		/// <summary>
		/// Follows the same naming rule as saveFrameBuffer but reads from the texture.
		/// </summary>
		public void saveTexture(string fileName) {
			Bitmap tempBitmap = newBitmapFromTexture();
			if(fileName.ToLower().EndsWith(".jpg")) {
				tempBitmap.Save(fileName, ImageFormat.Jpeg);
			}
			else {
				tempBitmap.Save(fileName);
			}
			tempBitmap.Dispose();
			tempBitmap = null;
		}
		/// <summary>
		/// Performs the same read-back as newBitmapFromFrameBuffer, taking the texture's level 0
		/// image through desktop OpenGL GetTexImage, and leaves the texture bound.
		/// </summary>
		public Bitmap newBitmapFromTexture() {
			System.Drawing.Imaging.PixelFormat sysFormat;
			OpenTK.Graphics.OpenGL.PixelFormat glFormat;
			sysFormat = specHasAlpha ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : System.Drawing.Imaging.PixelFormat.Format24bppRgb;
			glFormat = specHasAlpha ? OpenTK.Graphics.OpenGL.PixelFormat.Rgba : OpenTK.Graphics.OpenGL.PixelFormat.Rgb;
			Bitmap tempBitmap = new Bitmap(specWidth, specHeight, sysFormat);
			tempBitmap.SetResolution(72.0f, 72.0f);
			BitmapData tempData = tempBitmap.LockBits(new Rectangle(0, 0, specWidth, specHeight), ImageLockMode.WriteOnly, sysFormat);
			textureBind();
			OpenTK.Graphics.OpenGL.GL.GetTexImage(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, 0, glFormat, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte, tempData.Scan0);
			int bytesPerPixel = specHasAlpha ? 4 : 3;
			int sourceR = specHasAlpha ? 0 : 0;
			int sourceB = specHasAlpha ? 2 : 2;
			byte[] byteData     = new byte[tempData.Stride * tempData.Height];
			Marshal.Copy(tempData.Scan0, byteData, 0, tempData.Stride * tempData.Height);
			int rowScan = 0;
			for(int rowIndex = 0;rowIndex < tempData.Height;rowIndex++) {
				int colScan = rowScan;
				for(int colIndex = 0;colIndex < tempData.Width;colIndex++) {
					byte swapByte = byteData[colScan + sourceR];
					byteData[colScan + sourceR] = byteData[colScan + sourceB];
					byteData[colScan + sourceB] = swapByte;
					colScan += bytesPerPixel;
				}
				rowScan += tempData.Stride;
			}
			Marshal.Copy(byteData, 0, tempData.Scan0, tempData.Stride * tempData.Height);
			tempBitmap.UnlockBits(tempData);
			tempData = null;
			tempBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return tempBitmap;
		}
	}
}
