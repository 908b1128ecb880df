/*
 * Declares managed counterparts of libwebp's encoder presets, image hints and decoder structures,
 * for marshaling to native code. WebPDecoderConfig nests the bitstream features, the output buffer
 * description and the decoder options. The output buffer holds either an RGBA or a YUVA plane
 * description in one shared slot, and its colorspace field tells which one applies. The private
 * uint arrays are inline reserved padding, there so each struct matches its native size.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace WebPWrapper
{
internal enum WebPPreset
{
	WEBP_PRESET_DEFAULT = 0,
	WEBP_PRESET_PICTURE,
	WEBP_PRESET_PHOTO,
	WEBP_PRESET_DRAWING,
	WEBP_PRESET_ICON,
	WEBP_PRESET_TEXT
}

internal enum WebPImageHint
{
	WEBP_HINT_DEFAULT = 0,
	WEBP_HINT_PICTURE,
	WEBP_HINT_PHOTO,
	WEBP_HINT_GRAPH,
	WEBP_HINT_LAST
}

/// <summary>
/// The size is a UIntPtr so it takes the native pointer width, like C size_t.
/// </summary>
internal struct WebPRGBABuffer
{
	public IntPtr rgba;
	public int stride;
	public UIntPtr size;
}

/// <summary>
/// Mirrors libwebp's WEBP_CSP_MODE (decode.h). The YUV modes come after the RGB ones.
/// </summary>
internal enum WEBP_CSP_MODE
{
	MODE_RGB = 0, MODE_RGBA = 1,
	MODE_BGR = 2, MODE_BGRA = 3,
	MODE_ARGB = 4, MODE_RGBA_4444 = 5,
	MODE_RGB_565 = 6,
	MODE_rgbA = 7, MODE_bgrA = 8, MODE_Argb = 9, MODE_rgbA_4444 = 10,
	MODE_YUV = 11, MODE_YUVA = 12,
	MODE_LAST = 13
}

internal struct WebPYUVABuffer
{
	public IntPtr y, u, v, a;
	public int y_stride;
	public int u_stride, v_stride;
	public int a_stride;
	public UIntPtr y_size;
	public UIntPtr u_size, v_size;
	public UIntPtr a_size;
}

/// <summary>
/// Stages of an incremental decode, ending in either STATE_DONE or STATE_ERROR.
/// </summary>
internal enum DecState 
{
	STATE_WEBP_HEADER,
	STATE_VP8_HEADER,
	STATE_VP8_PARTS0,
	STATE_VP8_DATA,
	STATE_VP8L_HEADER,
	STATE_VP8L_DATA,
	STATE_DONE,
	STATE_ERROR
}

/// <summary>
/// Both fields sit at offset 0 and overlap like a C union, so writing one view overwrites the
/// other. Only the view matching the buffer's colorspace holds meaningful data.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal struct RGBA_YUVA_Buffer 
{
	[FieldOffset(0)]
	public WebPRGBABuffer RGBA;
	[FieldOffset(0)]
	public WebPYUVABuffer YUVA;
}

internal struct WebPBitstreamFeatures
{
    public int Width;
    public int Height;
    public int Has_alpha;
    public int Has_animation;
    public int Format;

    /// <summary>
    /// ByValArray with SizeConst 5 marshals five uints inline rather than as a pointer, which keeps
    /// the native layout size.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.U4)]
    private readonly uint[] pad;
}

/// <summary>
/// Passed to native decoding, so field order and sizes must match libwebp's WebPDecoderConfig.
/// </summary>
/// <summary>
/// Mirrors libwebp's WebPDecBuffer, the decoder's output description.
/// </summary>
internal struct WebPDecBuffer
{
	public WEBP_CSP_MODE colorspace;
	public int width, height;
	public int is_external_memory;
	public RGBA_YUVA_Buffer u;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U4)]
	private readonly uint[] pad;
	public IntPtr private_memory;
}

/// <summary>
/// Mirrors libwebp's WebPDecoderOptions.
/// </summary>
internal struct WebPDecoderOptions
{
	public int bypass_filtering;
	public int no_fancy_upsampling;
	public int use_cropping;
	public int crop_left, crop_top;
	public int crop_width, crop_height;
	public int use_scaling;
	public int scaled_width, scaled_height;
	public int use_threads;
	public int dithering_strength;
	public int flip;
	public int alpha_dithering_strength;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.U4)]
	private readonly uint[] pad;
}

/// <summary>
/// Struct fields marshal in declaration order, so input, output and options must stay in this
/// order.
/// </summary>
internal struct WebPDecoderConfig {
	public WebPBitstreamFeatures input;
	public WebPDecBuffer output;
	public WebPDecoderOptions options;
}
}
