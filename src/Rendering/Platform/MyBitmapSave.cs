/*
 * Holds the settings for saving a bitmap: file name, quality levels, TIFF and TGA compression
 * choices, per-frame times, and cubemap export data. The constructor sets defaults and leaves the
 * cubemap arrays null. dispose releases these references and disposes each non-null cubemap
 * bitmap. copy takes the scalar settings, frame times and export specs from another instance, but
 * not the cubemap data. Static helpers treat only jpg as lossy and convert between compression
 * values and ints.
 */
using Rendering.Core;
using Rendering.Tools;
using OpenTK.Graphics.OpenGL;

namespace Rendering.Platform
{
	public class MyBitmapSave
	{
		public string saveName;
		public int qualityImage;
        public int qualityCompression;
        public BitmapCompression compressionTIFF;
        public BitmapCompression compressionTGA;
        public double[] frameTimes; //must be same length as number of frames
		public bool lossless, includeMipmaps;
        public bool exportDidQuery;
        public static string[] kCompressionNames = { "None", "RLE", "LZW", "ZIP", "JPEG", "" };
        public static BitmapCompression[] kCompressionTIFF = { BitmapCompression.lzw, BitmapCompression.zip, BitmapCompression.jpg, BitmapCompression.none};

        //Export specs.
        public MyBitmap.bitmapSaveState[] cubemapState;
        public ToolConvert360 exportSpecs;
        public ToolConvert360[] cubeSpecs = new ToolConvert360[6];
        public CoreBitmap[] cubemaps;


        public MyBitmapSave()
        {
			saveName = "";
            frameTimes = null;
            qualityImage = 75;
            qualityCompression = 75;
			compressionTIFF = BitmapCompression.lzw;
			compressionTGA = BitmapCompression.rle;
			lossless = false;
            includeMipmaps = true;
            exportDidQuery = false;

            //Export specs.
            exportSpecs = new ToolConvert360();
            cubemaps = null;
            // Although the field initializer creates a six-slot array, a new instance ends up with
            // cubeSpecs null.
            cubeSpecs = null;
            cubemapState = null;
        }

        //IMPORTANT: this function should be called everytime you overwrite, dereference the MyBitmap class.
        public void dispose()
        {
            saveName = null;
            if (frameTimes != null) { frameTimes = null; }
            if (exportSpecs != null){ exportSpecs = null; }
            if (cubemaps != null)
            {
                // Assumes a non-null cubemaps array has at least six entries, or indexing throws.
                for (int i = 0; i < 6; i++)
                {
                    if (cubemaps[i] != null)
                    {
                        // Each bitmap is disposed before its slot is cleared, so dispose releases
                        // the cubemaps this object holds.
                        cubemaps[i].dispose();
                        cubemaps[i] = null;
                    }
                }
                cubemaps = null;
            }
            if (cubeSpecs != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (cubeSpecs[i] != null) { cubeSpecs[i] = null; }
                }
                cubeSpecs = null;
            }
            if (cubemapState != null) { cubemapState = null; }
        }

        /// <summary>
        /// exportSpecs must be non-null, so calling this after dispose throws when it reaches
        /// exportSpecs.copy.
        /// </summary>
        public void copy(MyBitmapSave target)
        {
            saveName = target.saveName;
            qualityImage = target.qualityImage;
            qualityCompression = target.qualityCompression;
            compressionTIFF = target.compressionTIFF;
            compressionTGA = target.compressionTGA;
            lossless = target.lossless;
            includeMipmaps = target.includeMipmaps;

            //Avoid shallow copy for this. Performance loss is negligible.
            if (frameTimes != null) { frameTimes = null;  }
            // Copies element by element so the two instances share no array; a null or empty
            // source leaves frameTimes null.
            if (target.frameTimes != null)
            {
                if (target.frameTimes.Length > 0)
                {
                    frameTimes = new double[target.frameTimes.Length];
                    for (int i = 0; i < target.frameTimes.Length; i++) { frameTimes[i] = target.frameTimes[i]; }
                }
            }
            
            exportDidQuery = target.exportDidQuery;
            exportSpecs.copy(target.exportSpecs);
        }

        public static bool compressionIsLossless(BitmapCompression value){
			// Only jpg counts as lossy, so rle, lzw, zip and none all return true.
			return value != BitmapCompression.jpg; //lossy compression
		}

		public static bool compressionIsLossy(BitmapCompression value) {
			return value == BitmapCompression.jpg;
        }

        public static int compressionToInt(BitmapCompression value)
        {
            return (int)value;
        }

        public static BitmapCompression intToCompression(int value)
        {
            // Accepts only 0 through 5; for example 3 casts directly, while 7 or -1 returns
            // numEntries.
            if (value >= 0 && value <= 5) { return (BitmapCompression)value; }
            return BitmapCompression.numEntries;
        }
    }
}
