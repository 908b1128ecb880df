using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace WebPWrapper
{
/// <summary>
/// Mirrors libwebp's WebPPreset. Values are passed to native code, so the order must stay as it is.
/// </summary>
internal enum WebPPreset
{
	WEBP_PRESET_DEFAULT = 0,
	WEBP_PRESET_PICTURE,
	WEBP_PRESET_PHOTO,
	WEBP_PRESET_DRAWING,
	WEBP_PRESET_ICON,
	WEBP_PRESET_TEXT
}

/// <summary>
/// Mirrors libwebp's WebPImageHint. WEBP_HINT_LAST marks the end and is not a usable hint.
/// </summary>
internal enum WebPImageHint
{
	WEBP_HINT_DEFAULT = 0,
	WEBP_HINT_PICTURE,
	WEBP_HINT_PHOTO,
	WEBP_HINT_GRAPH,
	WEBP_HINT_LAST
}

internal struct WebPRGBABuffer
{
	public IntPtr rgba;
	public int stride;
	public UIntPtr size;
}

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
/// Both views start at offset 0, like a C union. Only the one matching the output colorspace holds
/// valid data.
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
    /// Padding keeps the size equal to native WebPBitstreamFeatures: five extra 32-bit words.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.U4)]
    private readonly uint[] pad;
}

/// <summary>
/// Passed to native decoding, so field order and sizes must match libwebp's WebPDecoderConfig.
/// </summary>
internal struct WebPDecoderConfig {
	public WebPBitstreamFeatures input;
	public WebPDecBuffer output;
	public WebPDecoderOptions options;
}
}
