/*
 * Holds one image as a raw byte buffer and edits it in place: reordering channels, flipping,
 * rotating, premultiplying, removing alpha, and reading, writing or bilinearly sampling pixels by
 * UV coordinates. The buffer is laid out as rows of stride bytes, numChannels bytes per pixel,
 * with channel positions given by an Order. Every pixel loop steps through rows by stride and
 * through pixels by numChannels, so width, height, stride, numChannels and channelOrder must
 * describe pixelData before any of these methods runs. The UV lookups treat uv.y = 0 as the last
 * row in memory. The remaining image work is handed to a ToolBitmap360 converter, which is created
 * on first use and released by dispose.
 */
using Rendering.Mathe;
using Rendering.Tools;
using System;
using System.Drawing.Imaging;

namespace Rendering.Core {
	public class CoreBitmap {
		/// <summary>
		/// These are shared mutable instances. The constructor and setChannelOrder copy their
		/// values rather than keeping the reference, so no bitmap ever changes them.
		/// </summary>
		public static Order kBGRA =new Order(2,1,0,3);
		public static Order kRGBA =new Order(0,1,2,3);

		/// <summary>
		/// Holds the byte offset of each channel inside one pixel. stripOutAlpha and moveAlphaToEnd
		/// set indexA to 3 once alpha has been removed or moved last.
		/// </summary>
		public class Order {
			public int indexR;
			public int indexG;
			public int indexB;
			public int indexA;

			public Order (int redIndex, int greenIndex, int blueIndex, int alphaIndex) {
				indexR =redIndex;
				indexG =greenIndex;
				indexB =blueIndex;
				indexA =alphaIndex;
			}

			public Order (Order target) {
				indexR =target.indexR;
				indexG =target.indexG;
				indexB =target.indexB;
				indexA =target.indexA;
			}

			public void copy (Order target) {
				indexR =target.indexR;
				indexG =target.indexG;
				indexB =target.indexB;
				indexA =target.indexA;
			}

			public bool isSameAs (Order target) {
				return (indexR==target.indexR && indexG==target.indexG && indexB==target.indexB && indexA==target.indexA);
			}

			/// <summary>
			/// Used when alpha is removed: channels that came after alpha move down one slot. For
			/// BGRA-like (1,2,3,0) this gives (0,1,2,3).
			/// </summary>
			public void moveAlphaToEnd() {
				// When alpha is already last (3), nothing moves. Only channels stored after alpha
				// shift down, so the relative order of R, G and B is kept.
				if (indexA<3) {
					if (indexR>indexA) {
						indexR--;
					}
					if (indexG>indexA) {
						indexG--;
					}
					if (indexB>indexA) {
						indexB--;
					}
					indexA =3;
				}
			}
		}

		public ToolBitmap360 converter;
		public byte[] pixelData;
		public Order channelOrder;
		public int numChannels;
		public int stride;
		public int width;
		public int height;
		public int origWidth;
		public int origHeight;
		public bool alphaIsUsed;
		public bool alphaIsPremultiplied;
		public bool bottomToTop;

		public CoreBitmap (Order channelOrder) {
			// Copies the given order, so later changes to kBGRA, kRGBA or the caller's object do
			// not reach this bitmap.
			this.channelOrder =new Order(channelOrder);
			converter =null;
			pixelData =null;
			numChannels =0;
			stride =0;
			width =0;
			height =0;
			origWidth =0;
			origHeight =0;
			alphaIsUsed =false;
			alphaIsPremultiplied =false;
			bottomToTop =false;
		}

		/// <summary>
		/// Releases the converter and drops the buffer and the channel order. Because channelOrder
		/// becomes null, any method that reads it cannot be used on this instance afterwards.
		/// </summary>
		public void dispose() {
			if (converter!=null) {
				converter.dispose();
				converter =null;
			}
			if (pixelData!=null) {
				pixelData =null;
			}
			if (channelOrder!=null) {
				channelOrder =null;
			}
		}

		/// <summary>
		/// Makes this bitmap a deep copy of target's pixels and settings, but keeps its own
		/// converter and its own Order object. With verticalFlip the rows are written in reverse,
		/// and bottomToTop is inverted so the flag still describes the data.
		/// </summary>
		public void copy (CoreBitmap target, bool verticalFlip) {
			if (pixelData!=null) {
				pixelData =null;
			}
			channelOrder.copy(target.channelOrder);
			numChannels =target.numChannels;
			stride =target.stride;
			width =target.width;
			height =target.height;
			origWidth =target.origWidth;
			origHeight =target.origHeight;
			alphaIsUsed =target.alphaIsUsed;
			alphaIsPremultiplied =target.alphaIsPremultiplied;
			bottomToTop =verticalFlip ? !target.bottomToTop : target.bottomToTop;
			// A target without pixels leaves this bitmap with metadata only and pixelData null.
			if (target.pixelData==null) {
				return;
			}
			pixelData =new byte[height*stride];
			if (verticalFlip) {
				int i =0;
				// e starts at target's last row. For height 3 and stride 12, the rows at 24, 12
				// and 0 go to 0, 12 and 24. Whole strides are copied, padding included.
				int e =stride*(height-1);
				for (int j=0;j<height;j++) {
					Array.Copy(target.pixelData,e,pixelData,i,stride);
					i +=stride;
					e -=stride;
				}
			}
			else {
				Array.Copy(target.pixelData,pixelData,height*stride);
			}
			return;
		}

		/// <summary>
		/// Rewrites every pixel so each channel sits where the new order says, then stores that
		/// order. The parameter shadows the field, so this.channelOrder is still the old layout
		/// while the loop runs.
		/// </summary>
		public void setChannelOrder (Order channelOrder) {
			if (channelOrder.isSameAs(this.channelOrder)) {
				return;
			}
			// swap channel data if there is any
			if (pixelData!=null && numChannels>2) {
				byte[] pixel =new byte[4];
				int h=0;
				for (int y=0;y<height;y++) {
					int o=h;
					for (int x=0;x<width;x++) {
						if (numChannels==4) {
							// Reads by the old order into fixed R, G, B, A slots and writes by the
							// new order. For example, going from kBGRA to kRGBA reads R at offset
							// 2 and writes it to offset 0.
							pixel[0] =pixelData[o+this.channelOrder.indexR];
							pixel[1] =pixelData[o+this.channelOrder.indexG];
							pixel[2] =pixelData[o+this.channelOrder.indexB];
							pixel[3] =pixelData[o+this.channelOrder.indexA];
							pixelData[o+channelOrder.indexR] =pixel[0];
							pixelData[o+channelOrder.indexG] =pixel[1];
							pixelData[o+channelOrder.indexB] =pixel[2];
							pixelData[o+channelOrder.indexA] =pixel[3];
						}
						else {
							// Three-channel pixels move only R, G and B; indexA is not used here.
							pixel[0] =pixelData[o+this.channelOrder.indexR];
							pixel[1] =pixelData[o+this.channelOrder.indexG];
							pixel[2] =pixelData[o+this.channelOrder.indexB];
							pixelData[o+channelOrder.indexR] =pixel[0];
							pixelData[o+channelOrder.indexG] =pixel[1];
							pixelData[o+channelOrder.indexB] =pixel[2];
						}
						o +=numChannels;
					}
					h +=stride;
				}
			}
			this.channelOrder.copy(channelOrder);
		}

		/// <summary>
		/// Swaps column i0 with column width-1-i0 in every row; with an odd width the middle column
		/// stays put. bottomToTop is left unchanged.
		/// </summary>
		public void flipHorizontally() {
			if (pixelData==null) {
				return;
			}
			int j0 =width/2;
			int i1 =height;
			for (int i0=0;i0<j0;i0++) {
				int k0 =i0*numChannels;
				int k1 =(width-i0-1)*numChannels;
				for (int y=0;y<i1;y++) {
					for (int c=0;c<numChannels;c++) {
						byte bb =pixelData[k0+c];
						pixelData[k0+c] =pixelData[k1+c];
						pixelData[k1+c] =bb;
					}
					k0 +=stride;
					k1 +=stride;
				}
			}
			return;
		}

		/// <summary>
		/// Reverses the row order in place. invertFlipFlag decides whether bottomToTop records the
		/// flip, and that toggle happens even when there is no pixel data.
		/// </summary>
		public void flipVertically (bool invertFlipFlag) {
			if (invertFlipFlag) {
				bottomToTop =!bottomToTop;
			}
			if (pixelData==null) {
				return;
			}
			int k0 =0;
			int k1 =stride*(height-1);
			int vc =height/2;
			int hc =width*numChannels;
			// Padding bytes at the end of each row are not swapped.
			int sk =stride-width*numChannels;
			for (int y=0;y<vc;y++) {
				for (int i=0;i<hc;i++) {
					byte bb =pixelData[k0];
					pixelData[k0] =pixelData[k1];
					pixelData[k1] =bb;
					k0 +=1;
					k1 +=1;
				}
				k0 +=sk;
				// By this point k1 has moved hc bytes along its row. Adding stride-hc and
				// subtracting 2*stride lands it at the start of the row above. Example: with
				// stride 16 and hc 12, k1 goes from 32 to 44, then 44+4-32 = 16.
				k1 +=sk-stride*2;
			}
			return;
		}

		/// <summary>
		/// Swaps pixel (x,y) with (width-1-x, height-1-y). With an odd height the middle row is
		/// paired with itself, so only its first half is swapped.
		/// </summary>
		public void rotate180() {
			if (pixelData==null) {
				return;
			}
			int k0 =0;
			int k1 =stride*(height-1);
			// lk is the offset of a row's last pixel, so xk1 walks its row from right to left
			// while xk0 walks from the left.
			int lk =(width-1)*numChannels;
			// Rounding up includes the middle row when the height is odd. For example, height 3
			// gives vc 2: rows 0 and 2 are swapped, then row 1 is paired with itself.
			int vc =(height+1)/2;
			for (int y=0;y<vc;y++) {
				int xk0 =k0;
				int xk1 =k1+lk;
				for (int x=0;x<(k0==k1 ? width/2 : width);x++) {
					for (int a=0;a<numChannels;a++) {
						byte bb =pixelData[xk0+a];
						pixelData[xk0+a] =pixelData[xk1+a];
						pixelData[xk1+a] =bb;
					}
					xk0 +=numChannels;
					xk1 -=numChannels;
				}
				k0 +=stride;
				k1 -=stride;
			}
			return;
		}

		/// <summary>
		/// Converts the colour bytes between straight and premultiplied alpha in place. The flag is
		/// updated first, so it changes even when there are no pixels or fewer than four channels
		/// and nothing is converted.
		/// </summary>
		public void setPremultipliedAlpha (bool premultiplied) {
			if (premultiplied==alphaIsPremultiplied) {
				return;
			}
			alphaIsPremultiplied =premultiplied;
			if (pixelData==null || numChannels!=4) {
				return;
			}
			int k=0;
			int a;
			if (premultiplied) {
				// premultiply
				for (int y=0;y<height;y++) {
					int j=k;
					for (int x=0;x<width;x++) {
						a =pixelData[j+channelOrder.indexA];
						// Fully opaque pixels are unchanged in either direction, so they are
						// skipped. Integer division truncates: a value of 200 at alpha 128 becomes
						// 200*128/255 = 100.
						if (a!=255) {
							pixelData[j+channelOrder.indexR] =(byte)(pixelData[j+channelOrder.indexR]*a/255);
							pixelData[j+channelOrder.indexG] =(byte)(pixelData[j+channelOrder.indexG]*a/255);
							pixelData[j+channelOrder.indexB] =(byte)(pixelData[j+channelOrder.indexB]*a/255);
						}
						j +=numChannels;
					}
					k +=stride;
				}
				return;
			}
			else {
				// unpremultiply
				for (int y=0;y<height;y++) {
					int j=k;
					for (int x=0;x<width;x++) {
						a =pixelData[j+channelOrder.indexA];
						// Alpha 0 is skipped to avoid dividing by zero, so those colours stay as
						// stored. Truncation makes the round trip lossy: 100 at alpha 128 becomes
						// 100*255/128 = 199, not 200.
						if (a!=255 && a!=0) {
							pixelData[j+channelOrder.indexR] =(byte)(pixelData[j+channelOrder.indexR]*255/a);
							pixelData[j+channelOrder.indexG] =(byte)(pixelData[j+channelOrder.indexG]*255/a);
							pixelData[j+channelOrder.indexB] =(byte)(pixelData[j+channelOrder.indexB]*255/a);
						}
						j +=numChannels;
					}
					k +=stride;
				}
				return;
			}
		}

		/// <summary>
		/// Reports whether every alpha byte is at least minAlpha. Missing pixel data counts as not
		/// solid. alphaIsUsed being false counts as solid without reading any byte.
		/// </summary>
		public bool alphaIsSolid (byte minAlpha) {
			if (pixelData==null) {
				return false;
			}
			if (!alphaIsUsed) {
				return true;
			}
			int i=stride*height;
			int sk =stride-width*numChannels;
			int j=channelOrder.indexA;
			int a=0;
			// j lands on each pixel's alpha byte. After width pixels it skips the row padding sk,
			// which brings it to the next row's alpha byte.
			while (j<i) {
				if (pixelData[j]<minAlpha) {
					return false;
				}
				j +=numChannels;
				a++;
				if (a==width) {
					a =0;
					j +=sk;
				}
			}
			return true;
		}

		/// <summary>
		/// Rebuilds the buffer with three channels per pixel, keeping the relative order of R, G
		/// and B. With onlyIfAllSolid it does nothing unless every alpha is 255.
		/// alphaIsPremultiplied is left as it was.
		/// </summary>
		public void stripOutAlpha (bool onlyIfAllSolid) {
			if (pixelData==null || numChannels<4) {
				return;
			}
			if (onlyIfAllSolid && !alphaIsSolid(255)) {
				return;
			}
			// Channels stored after alpha move down one slot, as in Order.moveAlphaToEnd. kBGRA
			// (2,1,0,3) keeps 2, 1, 0, while (1,2,3,0) becomes 0, 1, 2.
			int iR =channelOrder.indexR-(channelOrder.indexR>channelOrder.indexA ? 1 :0);
			int iG =channelOrder.indexG-(channelOrder.indexG>channelOrder.indexA ? 1 :0);
			int iB =channelOrder.indexB-(channelOrder.indexB>channelOrder.indexA ? 1 :0);
			int numCs =3;
			// Rows are padded up to a multiple of 4 bytes; width 5 gives 15 bytes, rounded up to
			// 16. The padding stays zero, as the new array was initialised that way.
			int newStride =(width*numCs+3)/4*4;
			int sk =newStride-width*numCs;
			int sk2 =stride-width*numChannels;
			byte[] data =new byte[newStride*height];
			int j=0;
			int i=0;
			for (int y=0;y<height;y++) {
				for (int x=0;x<width;x++) {
					data[j+iR] =pixelData[i+channelOrder.indexR];
					data[j+iG] =pixelData[i+channelOrder.indexG];
					data[j+iB] =pixelData[i+channelOrder.indexB];
					j +=numCs;
					i +=numChannels;
				}
				j +=sk;
				i +=sk2;
			}
			pixelData =data;
			channelOrder.indexR =iR;
			channelOrder.indexG =iG;
			channelOrder.indexB =iB;
			channelOrder.indexA =3;
			numChannels =numCs;
			stride =newStride;
			alphaIsUsed =false;
		}

		/// <summary>
		/// Reads the nearest pixel for uv in 0..1 into rgb as raw 0–255 values. Rows count from the
		/// end of the buffer: with height 100, uv.y 0.25 gives y 25 and reads memory row 74. An x
		/// or y at or past the last index clamps to the last column or to memory row 0. bottomToTop
		/// is not consulted.
		/// </summary>
		public void getPixel (MathVec2 uv, MathVec3 rgb, bool roundDown) {
			int x;
			int y;
			if (roundDown) {
				x =(int)(uv.x*width);
				y =(int)(uv.y*height);
			}
			else {
				x =(int)(uv.x*width+0.5);
				y =(int)(uv.y*height+0.5);
			}
			int x1 =(x>=width ? width-1 : x)*numChannels;
			int ii =(y>=height-1 ? 0 : (height-1-y)*stride)+x1;
			rgb.x =pixelData[ii+channelOrder.indexR];
			rgb.y =pixelData[ii+channelOrder.indexG];
			rgb.z =pixelData[ii+channelOrder.indexB];
		}

		/// <summary>
		/// Writes rgb to the same pixel getPixel would read for these arguments; each component is
		/// cast straight to byte.
		/// </summary>
		public void setPixel (MathVec2 uv, MathVec3 rgb, bool roundDown) {
			int x;
			int y;
			if (roundDown) {
				x =(int)(uv.x*width);
				y =(int)(uv.y*height);
			}
			else {
				x =(int)(uv.x*width+0.5);
				y =(int)(uv.y*height+0.5);
			}
			int x1 =(x>=width ? width-1 : x)*numChannels;
			int ii =(y>=height-1 ? 0 : (height-1-y)*stride)+x1;
			pixelData[ii+channelOrder.indexR] =(byte)rgb.x;
			pixelData[ii+channelOrder.indexG] =(byte)rgb.y;
			pixelData[ii+channelOrder.indexB] =(byte)rgb.z;
		}

		/// <summary>
		/// Takes a bilinear sample at uv. Subtracting 0.5 puts pixel centres on whole numbers, so
		/// with width 4 a u of 0.625 gives x 2.0 and puts all horizontal weight on column 2.
		/// Negative positions clamp to 0, and at the far edges the last column and row are
		/// repeated. The four weights sum to 1, so the result stays within 0..255.
		/// </summary>
		public void sample (MathVec2 uv, MathVec3 rgb, bool isEAC) {
			double x =uv.x*width-0.5;
			if (x<0.0) {
				x =0.0;
			}
			double y =uv.y*height-0.5;
			if (y<0.0) {
				y =0.0;
			}
			else if (isEAC && uv.y>=0.5 && y/height<0.5) {
				y =height/2.0;
			}
			int x0 =(int)x;
			int y0 =(int)y;
			int x1;
			int x2;
			if (x0>=width-1) {
				x1 =(width-1)*numChannels;
				x2 =x1;
			}
			else {
				x1 =x0*numChannels;
				x2 =x1+numChannels;
			}
			int y11;
			int y12;
			if (y0>=height-1) {
				y11 =0;
				y12 =y11;
			}
			else {
				// y11 is the memory row of y0, and y12 is the row stored before it, which is image
				// row y0+1 because rows are stored in reverse.
				y11 =(height-1-y0)*stride;
				// With isEAC, the row pair straddling height/2 is not blended: the last row of the
				// first half is used for both.
				if (isEAC && y0==height/2-1) {
					y12 =y11;
				}
				else {
					y12 =y11-stride;
				}
			}
			double xx =x-x0;
			double yy =y-y0;
			double x_x =1.0-xx;
			double y_y =1.0-yy;
			double n =y_y*x_x;
			int ii =y11+x1;
			rgb.x =pixelData[ii+channelOrder.indexR]*n;
			rgb.y =pixelData[ii+channelOrder.indexG]*n;
			rgb.z =pixelData[ii+channelOrder.indexB]*n;
			n =y_y*xx;
			ii =y11+x2;
			rgb.x +=pixelData[ii+channelOrder.indexR]*n;
			rgb.y +=pixelData[ii+channelOrder.indexG]*n;
			rgb.z +=pixelData[ii+channelOrder.indexB]*n;
			n =yy*x_x;
			ii =y12+x1;
			rgb.x +=pixelData[ii+channelOrder.indexR]*n;
			rgb.y +=pixelData[ii+channelOrder.indexG]*n;
			rgb.z +=pixelData[ii+channelOrder.indexB]*n;
			n =yy*xx;
			ii =y12+x2;
			rgb.x +=pixelData[ii+channelOrder.indexR]*n;
			rgb.y +=pixelData[ii+channelOrder.indexG]*n;
			rgb.z +=pixelData[ii+channelOrder.indexB]*n;
		}

		/// <summary>
		/// Creates the converter only once. Each of the three delegating methods below calls this
		/// first, so callers need not.
		/// </summary>
		public void createConverter() {
			if (converter==null) {
				converter =new ToolBitmap360();
			}
		}

		public MathUV360 estimateType360 () {
			createConverter();
			return converter.estimateType360(this);
		}

		public double compareEdges (CoreBitmap targetMap, int edge) {
			createConverter();
			return converter.compareEdges(this,targetMap,edge);
		}

		public bool convertBitmap (ToolConvert360 specs, CoreBitmap sourceMap) {
			createConverter();
			return converter.convertBitmap(specs,this,sourceMap);
		}
	}

}
