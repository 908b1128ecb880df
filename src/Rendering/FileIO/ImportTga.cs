/*
 * Decodes a TGA image held in a MyFile into a CoreBitmap. read parses the 18-byte header and picks
 * a writer by image type. For the run-length types it first expands the packets through decodeRLE
 * into a temporary MyFile, which then feeds the same colormap, RGB or grayscale writer as the
 * plain types. Each writer sets the bitmap's channel count and 4-byte-aligned stride, checks that
 * the source holds enough bytes, then copies pixels bottom-up or top-down and left-to-right or
 * right-to-left as the descriptor bits say. Any path that leaves pixelData null makes read zero
 * the bitmap's size and alpha fields.
 */
using Rendering.Core;
using Rendering.Platform;

namespace Rendering.FileIO
{
    public static class ImportTga
    {
        /// <summary>
        /// Image type codes from header byte 2; each run-length variant is its plain type plus 8.
        /// </summary>
        const int COLORMAP         = 1;
        const int RGB              = 2;
        const int GRAYSCALE        = 3;
        const int COLORMAP_RLE     = 9;
        const int RGB_RLE          = 10;
        const int GRAYSCALE_RLE    = 11;
        /// <summary>
        /// Descriptor byte bits: 0x10 means pixels in a row run right to left, 0x20 means rows run
        /// top to bottom; with neither set, the first row in the file is the bottom row of the
        /// image.
        /// </summary>
        const int RIGHT_ORIGIN     = 0x10;
        const int UPPER_ORIGIN     = 0x20;

        /// <summary>
        /// Reports whether the buffer holds width*height pixels of bytesPerPixel bytes starting at
        /// srcOffset. The product is taken in long so that a 65535 by 65535 image at 4 bytes, about
        /// 17 billion bytes, cannot wrap to a small int and pass. A null file, null buffer or
        /// negative offset gives false, which is how a null result from decodeRLE stops the
        /// writers.
        /// </summary>
        static bool hasSourceBytes(MyFile srcFile, int srcOffset, int width, int height, int bytesPerPixel)
        {
            if (srcFile == null || srcFile.fileBytes == null || srcOffset < 0)
            {
                return false;
            }
            long required = (long)srcOffset + (long)width * height * bytesPerPixel;
            return required <= srcFile.fileBytes.Length;
        }
        /// <summary>
        /// Expands TGA run-length packets starting at srcOffset into a new buffer of exactly
        /// width*height*(bitsPerPixel/8) bytes, returning null if any packet would read past the
        /// source or write past the output. A header byte's low seven bits plus one give a pixel
        /// count. With the high bit clear that many raw pixels follow; with it set, one pixel
        /// follows and is repeated. At 3 bytes per pixel, 0x02 copies the next 9 bytes and 0x83
        /// writes one 3-byte pixel 4 times.
        /// </summary>
        static MyFile decodeRLE(int width, int height, int bitsPerPixel, MyFile srcFile, int srcOffset)
        {
            int numberOfBytes = bitsPerPixel / 8;
            int srcLength = srcFile.fileBytes.Length;
            // Computed in long so the int.MaxValue test below sees the true size.
            long outputBytes = (long)numberOfBytes * width * height;
            // a packet expands to at most 128 times its own size
            if (srcOffset < 0 || srcOffset > srcLength || outputBytes > int.MaxValue || outputBytes > (long)(srcLength - srcOffset) * 128)
            {
                // The output must fit an int-sized array and cannot exceed what the remaining
                // source could expand to, so a tiny file declaring a huge image is rejected before
                // allocating; 100 source bytes allow at most 12800 output bytes.
                return null;
            }
            byte[] v = new byte[numberOfBytes];
            MyFile file = new MyFile(null, null);
            file.fileNumBytes = (int)outputBytes;
            file.fileBytes = new byte[file.fileNumBytes];
            // n counts output bytes written, and the loop ends only when the buffer is full. A
            // source that runs out first gives null rather than a partly filled image.
            for (int n = 0; n < file.fileNumBytes; )
            {
                if (srcOffset >= srcLength)
                {
                    return null;
                }
                int c = srcFile.fileBytes[srcOffset++];
                if ((c & 0x80) == 0)
                {
                    // Raw packet: t is its byte count, e.g. c = 2 at 4 bytes per pixel gives 12
                    // bytes.
                    int t = (c + 1) * numberOfBytes;
                    if (n + t > file.fileNumBytes || srcOffset + t > srcLength)
                    {
                        return null;
                    }
                    for (int m = 0; m < t; m++)
                    {
                        file.fileBytes[n++] = srcFile.fileBytes[srcOffset++];
                    }
                    continue;
                }
                // Run packet: the single pixel value must be fully present before it is copied
                // into v.
                if (srcOffset + numberOfBytes > srcLength)
                {
                    return null;
                }
                for (int m = 0; m < numberOfBytes; m++)
                {
                    v[m] = srcFile.fileBytes[srcOffset++];
                }
                // e.g. c = 0xFF gives 128 copies, the largest run one packet can hold.
                int count = (c & 0x7F) + 1;
                if (n + count * numberOfBytes > file.fileNumBytes)
                {
                    return null;
                }
                for (int m = 0; m < count; m++)
                {
                    for (int p = 0; p < numberOfBytes; p++)
                    {
                        file.fileBytes[n++] = v[p];
                    }
                }
            }
            return file;
        }
        /// <summary>
        /// Turns 8-bit palette indices into BGR or BGRA pixels, looking each index up in the
        /// palette file after subtracting colormapOrigin. Entries are read at 18 + index * entry
        /// size, so the palette is taken to start right after the header. An index below the origin
        /// or past the end of the palette buffer writes white, plus opaque alpha in the 32-bit
        /// case. Only bitsPerPixel 24 and 32 allocate pixelData; any other value leaves it null.
        /// </summary>
        static void createPixelsFromColormap(CoreBitmap dstBitmap, int width, int height, int bitsPerPixel, 
                                             MyFile srcFile, int srcOffset, MyFile palette, int colormapOrigin,
                                             int srcDesc)
        {
            CoreBitmap.Order order = dstBitmap.channelOrder;
            dstBitmap.numChannels = bitsPerPixel == 32 ? 4 : 3;
            // Rows are padded to a multiple of 4 bytes: width 5 at 3 channels needs 15 bytes, (15
            // + 3) / 4 * 4 = 16, so strideDeficit is 1.
            dstBitmap.stride = ((width * dstBitmap.numChannels + 3) / 4) * 4;

            int numC = dstBitmap.numChannels;
            int stride = dstBitmap.stride;
            int strideDeficit = stride - (width * numC);
            // These checks run after numChannels and stride are set, so on an early return those
            // two keep their new values while pixelData stays null. One source byte per pixel is
            // required because each pixel is a single index.
            if ((long)stride * height > int.MaxValue || !hasSourceBytes(srcFile, srcOffset, width, height, 1))
            {
                return;
            }

            bool flipX = (srcDesc & RIGHT_ORIGIN) != 0;
            bool flipY = (srcDesc & UPPER_ORIGIN) != 0;

            switch (bitsPerPixel)
            {
                default:
                    break;

                case 24:
                    dstBitmap.pixelData = new byte[stride * height];
                    {
                        int dstY, dstPixel;
                        // Without the upper-origin bit, the first source row goes to the last
                        // destination row and dstY then steps back one row each time.
                        dstY = flipY ? 0 : stride * (height - 1);
                        for (int y = 0; y < height; y++)
                        {
                            // With the right-origin bit a row starts at its last pixel: for width
                            // 5, 3 channels and stride 16 that is dstY + 16 - 1 - 3 = dstY + 12,
                            // and dstPixel then moves left by numC.
                            dstPixel = flipX ? dstY + stride - strideDeficit - numC : dstY;
                            for (int x = 0; x < width; x++)
                            {
                                int color = srcFile.fileBytes[srcOffset++] - colormapOrigin;
                                int paletteOffset = color * 3 + 18; // skip 18-byte header
                                if (color >= 0 && paletteOffset + 3 <= palette.fileBytes.Length)
                                {
                                    // Palette entries are stored blue, green, red and are mapped
                                    // through channelOrder to the bitmap's own layout.
                                    dstBitmap.pixelData[dstPixel + order.indexB] = palette.fileBytes[paletteOffset];
                                    dstBitmap.pixelData[dstPixel + order.indexG] = palette.fileBytes[paletteOffset + 1];
                                    dstBitmap.pixelData[dstPixel + order.indexR] = palette.fileBytes[paletteOffset + 2];
                                }
                                else
                                {
                                    dstBitmap.pixelData[dstPixel + order.indexB] = 255;
                                    dstBitmap.pixelData[dstPixel + order.indexG] = 255;
                                    dstBitmap.pixelData[dstPixel + order.indexR] = 255;
                                }
                                dstPixel += flipX ? -numC : numC;
                            }
                            dstY += flipY ? stride : -stride;
                        }
                    }
                    break;

                case 32:
                    dstBitmap.pixelData = new byte[stride * height];
                    {
                        int dstY, dstPixel;
                        dstY = flipY ? 0 : stride * (height - 1);
                        for (int y = 0; y < height; y++)
                        {
                            dstPixel = flipX ? dstY + stride - strideDeficit - numC : dstY;
                            for (int x = 0; x < width; x++)
                            {
                                int color = srcFile.fileBytes[srcOffset++] - colormapOrigin;
                                int paletteOffset = color * numC + 18; // skip 18-byte header
                                if (color >= 0 && paletteOffset + numC <= palette.fileBytes.Length)
                                {
                                    dstBitmap.pixelData[dstPixel + order.indexB] = palette.fileBytes[paletteOffset];
                                    dstBitmap.pixelData[dstPixel + order.indexG] = palette.fileBytes[paletteOffset + 1];
                                    dstBitmap.pixelData[dstPixel + order.indexR] = palette.fileBytes[paletteOffset + 2];
                                    dstBitmap.pixelData[dstPixel + order.indexA] = palette.fileBytes[paletteOffset + 3];
                                    // alphaIsUsed becomes true as soon as any pixel is not fully
                                    // opaque; read clears it before calling the writer.
                                    if (dstBitmap.pixelData[dstPixel + order.indexA] != 255)
                                    {
                                        dstBitmap.alphaIsUsed = true;
                                    }
                                }
                                else
                                {
                                    dstBitmap.pixelData[dstPixel + order.indexB] = 255;
                                    dstBitmap.pixelData[dstPixel + order.indexG] = 255;
                                    dstBitmap.pixelData[dstPixel + order.indexR] = 255;
                                    dstBitmap.pixelData[dstPixel + order.indexA] = 255;
                                }
                                dstPixel += flipX ? -numC : numC;
                            }
                            dstY += flipY ? stride : -stride;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Copies true-color pixels into the bitmap, 3 bytes (blue, green, red) at 24 bits or 4
        /// with alpha at 32. It uses the same stride and flip rules as the colormap writer, and any
        /// other bit depth leaves pixelData null.
        /// </summary>
        static void createPixelsFromRGB(CoreBitmap dstBitmap, int width, int height, int bitsPerPixel,
                                        MyFile srcFile, int srcOffset, int srcDesc)
        {
            CoreBitmap.Order order = dstBitmap.channelOrder;
            dstBitmap.numChannels = bitsPerPixel == 32 ? 4 : 3;
            dstBitmap.stride = ((width * dstBitmap.numChannels + 3) / 4) * 4;

            int numC = dstBitmap.numChannels;
            int stride = dstBitmap.stride;
            int strideDeficit = stride - (width * numC);
            // The source must hold width*height pixels of bitsPerPixel/8 bytes, e.g. 640x480 at 32
            // bits needs 1228800 bytes after srcOffset.
            if ((long)stride * height > int.MaxValue || !hasSourceBytes(srcFile, srcOffset, width, height, bitsPerPixel / 8))
            {
                return;
            }

            bool flipX = (srcDesc & RIGHT_ORIGIN) != 0;
            bool flipY = (srcDesc & UPPER_ORIGIN) != 0;

            switch (bitsPerPixel)
            {
                default:
                    break;

                case 24:
                    dstBitmap.pixelData = new byte[stride * height];
                    {
                        int dstY, dstPixel;
                        dstY = flipY ? 0 : stride * (height - 1);
                        for (int y = 0; y < height; y++)
                        {
                            dstPixel = flipX ? dstY + stride - strideDeficit - numC : dstY;
                            for (int x = 0; x < width; x++)
                            {
                                dstBitmap.pixelData[dstPixel + order.indexB] = srcFile.fileBytes[srcOffset++];
                                dstBitmap.pixelData[dstPixel + order.indexG] = srcFile.fileBytes[srcOffset++];
                                dstBitmap.pixelData[dstPixel + order.indexR] = srcFile.fileBytes[srcOffset++];
                                dstPixel += flipX ? -numC : numC;
                            }
                            dstY += flipY ? stride : -stride;
                        }
                    }
                    break;

                case 32:
                    dstBitmap.pixelData = new byte[stride * height];
                    {
                        int dstY, dstPixel;
                        dstY = flipY ? 0 : stride * (height - 1);
                        for (int y = 0; y < height; y++)
                        {
                            dstPixel = flipX ? dstY + stride - strideDeficit - numC : dstY;
                            for (int x = 0; x < width; x++)
                            {
                                dstBitmap.pixelData[dstPixel + order.indexB] = srcFile.fileBytes[srcOffset++];
                                dstBitmap.pixelData[dstPixel + order.indexG] = srcFile.fileBytes[srcOffset++];
                                dstBitmap.pixelData[dstPixel + order.indexR] = srcFile.fileBytes[srcOffset++];
                                dstBitmap.pixelData[dstPixel + order.indexA] = srcFile.fileBytes[srcOffset++];
                                if (dstBitmap.pixelData[dstPixel + order.indexA] != 255)
                                {
                                    dstBitmap.alphaIsUsed = true;
                                }
                                dstPixel += flipX ? -numC : numC;
                            }
                            dstY += flipY ? stride : -stride;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Expands each gray sample into equal blue, green and red bytes. At 16 bits the second
        /// byte of each pixel is alpha and the bitmap gets 4 channels; at 8 bits it gets 3.
        /// </summary>
        static void createPixelsFromGrayscale(CoreBitmap dstBitmap, int width, int height, int bitsPerPixel,
                                              MyFile srcFile, int srcOffset, int srcDesc)
        {
            CoreBitmap.Order order = dstBitmap.channelOrder;
            dstBitmap.numChannels = bitsPerPixel == 16 ? 4 : 3;
            dstBitmap.stride = ((width * dstBitmap.numChannels + 3) / 4) * 4;

            int numC = dstBitmap.numChannels;
            int stride = dstBitmap.stride;
            int strideDeficit = stride - (width * numC);
            if ((long)stride * height > int.MaxValue || !hasSourceBytes(srcFile, srcOffset, width, height, bitsPerPixel / 8))
            {
                return;
            }

            bool flipX = (srcDesc & RIGHT_ORIGIN) != 0;
            bool flipY = (srcDesc & UPPER_ORIGIN) != 0;

            switch (bitsPerPixel)
            {
                default:
                    break;

                case 8:
                    dstBitmap.pixelData = new byte[stride * height];
                    {
                        int dstY, dstPixel;
                        dstY = flipY ? 0 : stride * (height - 1);
                        for (int y = 0; y < height; y++)
                        {
                            dstPixel = flipX ? dstY + stride - strideDeficit - numC : dstY;
                            for (int x = 0; x < width; x++)
                            {
                                // srcOffset advances only on the last of the three writes, so all
                                // three channels copy the same byte.
                                dstBitmap.pixelData[dstPixel + order.indexB] = srcFile.fileBytes[srcOffset];
                                dstBitmap.pixelData[dstPixel + order.indexG] = srcFile.fileBytes[srcOffset];
                                dstBitmap.pixelData[dstPixel + order.indexR] = srcFile.fileBytes[srcOffset++];
                                dstPixel += flipX ? -numC : numC;
                            }
                            dstY += flipY ? stride : -stride;
                        }
                    }
                    break;

                case 16:
                    dstBitmap.pixelData = new byte[stride * height];
                    {
                        int dstY, dstPixel;
                        dstY = flipY ? 0 : stride * (height - 1);
                        for (int y = 0; y < height; y++)
                        {
                            dstPixel = flipX ? dstY + stride - strideDeficit - numC : dstY;
                            for (int x = 0; x < width; x++)
                            {
                                dstBitmap.pixelData[dstPixel + order.indexB] = srcFile.fileBytes[srcOffset];
                                dstBitmap.pixelData[dstPixel + order.indexG] = srcFile.fileBytes[srcOffset];
                                dstBitmap.pixelData[dstPixel + order.indexR] = srcFile.fileBytes[srcOffset++];
                                dstBitmap.pixelData[dstPixel + order.indexA] = srcFile.fileBytes[srcOffset++];
                                if (dstBitmap.pixelData[dstPixel + order.indexA] != 255)
                                {
                                    dstBitmap.alphaIsUsed = true;
                                }
                                dstPixel += flipX ? -numC : numC;
                            }
                            dstY += flipY ? stride : -stride;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Header bytes 12 and 13 hold the width little-endian: 0x20, 0x03 gives 0x320 = 800. No
        /// length check is made here, so the buffer must have at least 14 bytes.
        /// </summary>
        public static int getWidth(MyFile srcFile)
        {
            return srcFile.fileBytes[12] | srcFile.fileBytes[13] << 8;
        }
        /// <summary>
        /// Bytes 14 and 15, little-endian as in getWidth; the buffer needs at least 16 bytes.
        /// </summary>
        public static int getHeight(MyFile srcFile)
        {
            return srcFile.fileBytes[14] | srcFile.fileBytes[15] << 8;
        }
        /// <summary>
        /// Fills dstBitmap from srcFile. If the file is shorter than a header or any decode step
        /// fails, it leaves null pixelData with zero size, zero channel count and cleared alpha
        /// flags. Unknown image types fall through the switch and end in that same zeroed state.
        /// </summary>
        public static void read(MyFile srcFile, CoreBitmap dstBitmap)
        {
            if (srcFile.fileBytes == null || srcFile.fileBytes.Length < 18)
            {
                dstBitmap.pixelData = null;
                dstBitmap.numChannels = 0;
                dstBitmap.width = 0;
                dstBitmap.height = 0;
                dstBitmap.alphaIsUsed = false;
                dstBitmap.alphaIsPremultiplied = false;
                return;
            }
            int imageType      = srcFile.fileBytes[2];
            // colormapOrigin is the index of the first palette entry and is subtracted from every
            // pixel index; paletteSize counts entries and paletteBits is their size in bits.
            int colormapOrigin = srcFile.fileBytes[3] | srcFile.fileBytes[4] << 8;
            int paletteSize    = srcFile.fileBytes[5] | srcFile.fileBytes[6] << 8;
            int paletteBits    = srcFile.fileBytes[7];
            int width          = getWidth(srcFile);
            int height         = getHeight(srcFile);
            int pixelSize      = srcFile.fileBytes[0x10];
            int descriptor     = srcFile.fileBytes[0x11];

            dstBitmap.pixelData = null;
            dstBitmap.numChannels = 4;
            dstBitmap.width = width;
            dstBitmap.height = height;
            // Provisional values; the writer reached below overwrites numChannels and stride.
            dstBitmap.stride = dstBitmap.width * dstBitmap.numChannels;
            dstBitmap.alphaIsUsed = false;
            dstBitmap.alphaIsPremultiplied = false;

            int imageOffset; MyFile rleFile;
            switch (imageType)
            {
                case COLORMAP:
                    // Pixel data follows the header and the palette: 256 entries of 24 bits put it
                    // at 18 + 3 * 256 = 786.
                    imageOffset = 18 + (paletteBits / 8) * paletteSize;
                    createPixelsFromColormap(dstBitmap, width, height, paletteBits, srcFile, imageOffset, srcFile, colormapOrigin, descriptor);
                    break;
                case RGB:
                    createPixelsFromRGB(dstBitmap, width, height, pixelSize, srcFile, 18, descriptor);
                    break;
                case GRAYSCALE:
                    createPixelsFromGrayscale(dstBitmap, width, height, pixelSize, srcFile, 18, descriptor);
                    break;
                case COLORMAP_RLE:
                    imageOffset = 18 + (paletteBits / 8) * paletteSize;
                    rleFile = decodeRLE(width, height, pixelSize, srcFile, imageOffset);
                    // Indices now come from the decoded buffer at offset 0, while palette entries
                    // are still read from the original file.
                    createPixelsFromColormap(dstBitmap, width, height, paletteBits, rleFile, 0, srcFile, colormapOrigin, descriptor);
                    break;
                case RGB_RLE:
                    rleFile = decodeRLE(width, height, pixelSize, srcFile, 18);
                    createPixelsFromRGB(dstBitmap, width, height, pixelSize, rleFile, 0, descriptor);
                    break;
                case GRAYSCALE_RLE:
                    rleFile = decodeRLE(width, height, pixelSize, srcFile, 18);
                    createPixelsFromGrayscale(dstBitmap, width, height, pixelSize, rleFile, 0, descriptor);
                    break;
            }
            // Reached on every failure path, including unsupported bit depths, so callers can test
            // pixelData or width alone.
            if (dstBitmap.pixelData == null)
            {
                dstBitmap.numChannels = 0;
                dstBitmap.width = 0;
                dstBitmap.height = 0;
                dstBitmap.alphaIsUsed = false;
                dstBitmap.alphaIsPremultiplied = false;
            }
        }
    }
}
