using System;
using System.IO;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL;

namespace Rendering.Platform {
	/// <summary>
	/// Shared settings of the texture loaders. OpenGLDefaultTexture is the id a failed load returns.
	/// </summary>
	public static class TextureLoaderParameters {
		public static uint OpenGLDefaultTexture = 0;
	}

	/// <summary>
	/// Reads an S3TC compressed DDS file (DXT1, DXT3 or DXT5; 2D or cube map, with its mipmaps)
	/// and uploads it as it is with GL.CompressedTexImage2D. Other DDS formats return
	/// OpenGLDefaultTexture so the caller falls back to the general loader.
	/// </summary>
	public class MyDDS {
		public int _Width;
		public int _Height;
		public int _MipMapCount;
		public ExtTextureCompressionS3tc _PixelInternalFormat;

		private byte[] data;

		private const uint kMagic = 0x20534444;        // "DDS "
		private const uint kFlagMipMapCount = 0x20000;  // DDSD_MIPMAPCOUNT
		private const uint kFlagAlphaPixels = 0x1;      // DDPF_ALPHAPIXELS
		private const uint kFlagFourCC = 0x4;           // DDPF_FOURCC
		private const uint kCaps2CubeMap = 0x200;       // DDSCAPS2_CUBEMAP

		public void LoadFromDisk(string fileName, out uint textureID, out TextureTarget target) {
			textureID = TextureLoaderParameters.OpenGLDefaultTexture;
			target = TextureTarget.Texture2D;
			data = File.ReadAllBytes(fileName);
			if ( (data.Length < 128) || (BitConverter.ToUInt32(data,0) != kMagic) ) return;
			// header fields, offsets counted from the file start ("DDS " then the 124 byte header)
			uint flags = BitConverter.ToUInt32(data,8);
			_Height = (int)BitConverter.ToUInt32(data,12);
			_Width = (int)BitConverter.ToUInt32(data,16);
			_MipMapCount = ((flags & kFlagMipMapCount) != 0) ? Math.Max(1,(int)BitConverter.ToUInt32(data,28)) : 1;
			uint pfFlags = BitConverter.ToUInt32(data,80);
			string fourCC = System.Text.Encoding.ASCII.GetString(data,84,4);
			bool isCubeMap = (BitConverter.ToUInt32(data,112) & kCaps2CubeMap) != 0;
			if ((pfFlags & kFlagFourCC) == 0) return;
			int blockBytes = 16;
			if (fourCC == "DXT1") {
				blockBytes = 8;
				_PixelInternalFormat = ((pfFlags & kFlagAlphaPixels) != 0) ? ExtTextureCompressionS3tc.CompressedRgbaS3tcDxt1Ext : ExtTextureCompressionS3tc.CompressedRgbS3tcDxt1Ext;
			} else if (fourCC == "DXT3") _PixelInternalFormat = ExtTextureCompressionS3tc.CompressedRgbaS3tcDxt3Ext;
			else if (fourCC == "DXT5") _PixelInternalFormat = ExtTextureCompressionS3tc.CompressedRgbaS3tcDxt5Ext;
			else return;

			// Each face holds its whole mip chain; cube faces come in the order +X, -X, +Y, -Y, +Z, -Z.
			int numFaces = isCubeMap ? 6 : 1;
			target = isCubeMap ? TextureTarget.TextureCubeMap : TextureTarget.Texture2D;
			GCHandle pin = GCHandle.Alloc(data,GCHandleType.Pinned);
			try {
				int offset = 128;
				textureID = (uint)GL.GenTexture();
				GL.BindTexture(target,textureID);
				for (int face = 0; face < numFaces; face++) {
					TextureTarget faceTarget = isCubeMap ? TextureTarget.TextureCubeMapPositiveX + face : TextureTarget.Texture2D;
					int w = _Width, h = _Height;
					for (int level = 0; level < _MipMapCount; level++) {
						int size = Math.Max(1,(w + 3) / 4) * Math.Max(1,(h + 3) / 4) * blockBytes;
						if (offset + size > data.Length) throw new EndOfStreamException(fileName);
						GL.CompressedTexImage2D(faceTarget,level,(PixelInternalFormat)_PixelInternalFormat,w,h,0,size,pin.AddrOfPinnedObject() + offset);
						offset += size;
						w = Math.Max(1,w / 2);
						h = Math.Max(1,h / 2);
					}
				}
				GL.TexParameter(target,TextureParameterName.TextureMaxLevel,_MipMapCount - 1);
			} catch {
				if (textureID != TextureLoaderParameters.OpenGLDefaultTexture) GL.DeleteTexture(textureID);
				textureID = TextureLoaderParameters.OpenGLDefaultTexture;
				throw;
			} finally {
				pin.Free();
			}
		}

		public void dispose() {
			data = null;
		}
	}
}
