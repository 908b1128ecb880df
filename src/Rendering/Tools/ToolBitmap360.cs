/*
 * Examines a bitmap's pixels to choose which MathUV360 layout it uses, and resamples a source
 * bitmap or six cube faces through coordinate samplers into a newly allocated destination bitmap.
 * estimateType360 runs shape tests that share one colour-cluster state, and these must be called
 * in order: readPixelPrep1 and readPixel1 build clusters, readPixelPrep2 picks the dominant
 * colour, readPixel2 counts matches, and readPixelResult returns the matching fraction. Border
 * tests use compareLines and compareEdges, which scale the mean colour distance to the range 0–1.
 * convertBitmap splits the destination rows into one band per processor, runs convertWorker on
 * each band in its own thread, and polls the workers' done flags and progress. convertCubemap does
 * the same per-pixel supersampling on the calling thread.
 */
using System.Threading;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Platform;

namespace Rendering.Tools
{
    public class ToolBitmap360
    {
        /// <summary>
        /// One colour cluster. It keeps the seed colour it was created with, plus a running count
        /// and per-channel sums of every pixel folded into it, so readPixelPrep2 can take the mean
        /// as totalR/totalNum. The seed itself counts as the first member.
        /// </summary>
        private class ToolColorRange
        {
            public byte colorR, colorG, colorB;
            public int totalNum, totalR, totalG, totalB;

            public ToolColorRange(byte r, byte g, byte b)
            {
                colorR = r;
                colorG = g;
                colorB = b;
                totalNum = 1;
                totalR = colorR;
                totalG = colorG;
                totalB = colorB;
            }

            /// <summary>
            /// Puts a pooled instance back into the state the constructor produces, so readPixel1
            /// can reuse objects left from an earlier pass instead of allocating new ones.
            /// </summary>
            public void reset(byte r, byte g, byte b)
            {
                colorR = r;
                colorG = g;
                colorB = b;
                totalNum = 1;
                totalR = colorR;
                totalG = colorG;
                totalB = colorB;
            }

            /// <summary>
            /// Returns true only when the colour exactly matches the seed. A colour within RMS
            /// distance 4.5 of the seed is also added to the totals but returns false, so the
            /// caller still creates a new cluster for it. Example: with seed (100,100,100), pixel
            /// (104,100,100) gives sqrt(16/3) ≈ 2.31 and is counted, while (108,100,100) gives
            /// about 4.62 and is not.
            /// </summary>
            public bool addColor(byte r, byte g, byte b)
            {
                if (r == colorR && g == colorG && b == colorB)
                {
                    totalNum++;
                    totalR += r;
                    totalG += g;
                    totalB += b;
                    return true;
                }
                else
                {
                    int diffR = r - colorR;
                    int diffG = g - colorG;
                    int diffB = b - colorB;
                    double root = System.Math.Sqrt((diffR * diffR + diffG * diffG + diffB * diffB) / 3.0);

                    if (root <= 4.5)
                    {
                        totalNum++;
                        totalR += r;
                        totalG += g;
                        totalB += b;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Work order for one convertWorker thread: a band of destination rows from startRowIndex
        /// up to startRowIndex+numRows, plus that thread's own specs object. The worker sets done
        /// as its last step, and convertBitmap polls it.
        /// </summary>
        private class ToolBitmapParams
        {
            public ToolConvert360 specs;
            public CoreBitmap destMap, sourceMap;
            public int startRowIndex, numRows;
            public bool done;

            public ToolBitmapParams
            (ToolConvert360 specs, CoreBitmap destMap, CoreBitmap sourceMap, int startRowIndex, int numRows)
            {
                this.specs = specs;
                this.destMap = destMap;
                this.sourceMap = sourceMap;
                this.startRowIndex = startRowIndex;
                this.numRows = numRows;
                done = false;
            }
        }

        /// <summary>
        /// Output buffer of readPixel. It keeps its previous contents when a read falls outside the
        /// bitmap.
        /// </summary>
        private byte[] rgb = new byte[3];
        /// <summary>
        /// Cluster pool state. numColors clusters are live in the current pass, numAllocated
        /// objects in theColors can be reused, and colorArraySize is the array length, which stays
        /// 0 until the first readPixel1 call.
        /// </summary>
        private int numColors, numAllocated, colorArraySize;
        private ToolColorRange[] theColors;
        /// <summary>
        /// totalNum is the denominator and numSimilar the count of readPixel2 matches. Their ratio
        /// is the fraction the shape tests compare against their thresholds.
        /// </summary>
        private int totalNum, numSimilar;
        /// <summary>
        /// Mean colour of the largest cluster. readPixelPrep2 sets it and readPixel2 measures
        /// distances from it.
        /// </summary>
        private double commonR, commonG, commonB;

        /// <summary>
        /// theColors is allocated lazily by the first readPixel1 call, not here.
        /// </summary>
        public ToolBitmap360()
        {
            numColors = 0;
            numAllocated = 0;
            colorArraySize = 0;
            theColors = null;
            totalNum = 0;
            numSimilar = 0;
            commonR = 0;
            commonG = 0;
            commonB = 0;
        }

        /// <summary>
        /// Converts normalised coordinates to a pixel by truncation (locX 0.5 on a 100-wide bitmap
        /// gives column 50) and copies R, G and B into rgb using the bitmap's channel order. A
        /// coordinate outside the bitmap leaves rgb untouched, so the caller then sees the previous
        /// pixel's values again.
        /// </summary>
        private void readPixel(CoreBitmap sourceMap, double locX, double locY)
        {
            int x = (int)(locX * sourceMap.width);
            int y = (int)(locY * sourceMap.height);
            if (x < 0 || x >= sourceMap.width || y < 0 || y >= sourceMap.height)
            {
                return;
            }

            // Rows are stride bytes apart, and stride can exceed width*numChannels because of row
            // padding.
            int offset = y * sourceMap.stride + x * sourceMap.numChannels;
            rgb[0] = sourceMap.pixelData[offset + sourceMap.channelOrder.indexR];
            rgb[1] = sourceMap.pixelData[offset + sourceMap.channelOrder.indexG];
            rgb[2] = sourceMap.pixelData[offset + sourceMap.channelOrder.indexB];
        }

        /// <summary>
        /// Starts a clustering pass. Only the live cluster count and the pixel count are cleared;
        /// the array and its pooled objects are kept.
        /// </summary>
        private void readPixelPrep1()
        {
            totalNum = 0;
            numColors = 0;
        }

        /// <summary>
        /// Folds one pixel into the cluster set. Reads outside the bitmap are ignored and not added
        /// to totalNum. The pixel is offered to every live cluster and can join several of them. A
        /// new cluster seeded with it is appended unless some cluster's seed matched it exactly.
        /// </summary>
        private void readPixel1(CoreBitmap sourceMap, double locX, double locY)
        {
            int x = (int)(locX * sourceMap.width);
            int y = (int)(locY * sourceMap.height);
            if (x < 0 || x >= sourceMap.width || y < 0 || y >= sourceMap.height)
            {
                return;
            }

            totalNum++;
            int offset = y * sourceMap.stride + x * sourceMap.numChannels;
            byte colorR = sourceMap.pixelData[offset + sourceMap.channelOrder.indexR];
            byte colorG = sourceMap.pixelData[offset + sourceMap.channelOrder.indexG];
            byte colorB = sourceMap.pixelData[offset + sourceMap.channelOrder.indexB];

            // The very first pixel read allocates 256 slots and skips matching, because no
            // clusters exist yet. Later passes keep the array, so in those passes the first pixel
            // goes through the loop, which runs zero times.
            if (colorArraySize == 0)
            {
                colorArraySize = 256;
                theColors = new ToolColorRange[colorArraySize];
            }
            else
            {
                bool addedColor = false;
                for (int i = 0; i < numColors; i++)
                {
                    if (theColors[i].addColor(colorR, colorG, colorB))
                    {
                        addedColor = true;
                    }
                }

                if (addedColor)
                {
                    return;
                }
            }

            // When the array is full, its capacity doubles and the live clusters move into the new
            // array. For example, the 257th seed grows it from 256 to 512 slots.
            if (numColors == colorArraySize)
            {
                ToolColorRange[] temp = new ToolColorRange[colorArraySize * 2];

                for (int i = 0; i < numColors; i++)
                {
                    temp[i] = theColors[i];
                    theColors[i] = null;
                }

                theColors = temp;
                colorArraySize *= 2;
            }

            // Slots below numAllocated already hold objects from an earlier pass, so they are
            // reset. Past that point a new object is created and the pool grows by one.
            if (numColors < numAllocated)
            {
                theColors[numColors].reset(colorR, colorG, colorB);
            }
            else
            {
                theColors[numColors] = new ToolColorRange(colorR, colorG, colorB);
                numAllocated++;
            }

            numColors++;
        }

        /// <summary>
        /// Picks the cluster with the largest member count, the earliest one winning ties, and
        /// stores its mean colour as the reference for readPixel2. It starts from theColors[0], so
        /// the readPixel1 pass before it needs at least one in-bounds pixel. It clears numSimilar
        /// but not totalNum, so the later ratio divides by the readPixel1 pixel count.
        /// </summary>
        private void readPixelPrep2()
        {
            numSimilar = 0;

            int index = 0;
            for (int i = 1; i < numColors; i++)
            {
                if (theColors[i].totalNum > theColors[index].totalNum)
                {
                    index = i;
                }
            }

            commonR = (double)theColors[index].totalR / theColors[index].totalNum;
            commonG = (double)theColors[index].totalG / theColors[index].totalNum;
            commonB = (double)theColors[index].totalB / theColors[index].totalNum;
        }

        /// <summary>
        /// Adds one to numSimilar when the pixel's RMS distance from the reference colour is at
        /// most range. With range 30, a pixel that differs by 30 in every channel still counts, but
        /// one that differs by 52 in a single channel (sqrt(52²/3) ≈ 30.02) does not. Reads outside
        /// the bitmap are skipped without counting.
        /// </summary>
        private void readPixel2(CoreBitmap sourceMap, double locX, double locY, double range)
        {
            int x = (int)(locX * sourceMap.width);
            int y = (int)(locY * sourceMap.height);
            if (x < 0 || x >= sourceMap.width || y < 0 || y >= sourceMap.height)
            {
                return;
            }

            int offset = y * sourceMap.stride + x * sourceMap.numChannels;
            double r = sourceMap.pixelData[offset + sourceMap.channelOrder.indexR] - commonR;
            double g = sourceMap.pixelData[offset + sourceMap.channelOrder.indexG] - commonG;
            double b = sourceMap.pixelData[offset + sourceMap.channelOrder.indexB] - commonB;

            double root = System.Math.Sqrt((r * r + g * g + b * b) / 3);
            if (root <= range)
            {
                numSimilar++;
            }
        }

        /// <summary>
        /// Fraction of the pixels counted by readPixel1 that matched the dominant colour. The
        /// interior checks of the shape tests reset both counters and compute the same ratio inline
        /// instead.
        /// </summary>
        private double readPixelResult()
        {
            return numSimilar / (double)totalNum;
        }

        // compare 2 lines where each line consists of locX1a, locY1a, locX1b, and locY1b
        private double compareLines
        (CoreBitmap bitmap,
         double locX1a,
         double locX1b,
         double locY1a,
         double locY1b,
         double locX2a,
         double locX2b,
         double locY2a,
         double locY2b)
        {
            // Walks both segments in step from their a-ends toward their b-ends over 128 samples;
            // ratio stops at 127/128, so the b-end is never read. For each pair it takes the RMS
            // colour difference, then returns the mean scaled to 0–1. Each segment's two x values
            // come before its two y values in the parameter list.
            int r1, g1, b1;

            int numSamples = 128;
            double totalDifference = 0;
            // Dividing by numSamples*255 turns the sum into a mean on the 0–1 scale. For example,
            // a constant per-channel difference of 51 gives 51*128/(128*255) = 0.2.
            double divisor = numSamples * 255.0;
            double dispX1 = locX1b - locX1a, dispY1 = locY1b - locY1a;
            double dispX2 = locX2b - locX2a, dispY2 = locY2b - locY2a;

            for (int i = 0; i < numSamples; i++)
            {
                double ratio = i / (double)numSamples;

                readPixel(bitmap, dispX1 * ratio + locX1a, dispY1 * ratio + locY1a);
                r1 = rgb[0];
                g1 = rgb[1];
                b1 = rgb[2];

                readPixel(bitmap, dispX2 * ratio + locX2a, dispY2 * ratio + locY2a);
                r1 -= rgb[0];
                g1 -= rgb[1];
                b1 -= rgb[2];

                totalDifference += System.Math.Sqrt((r1 * r1 + g1 * g1 + b1 * b1) / 3.0);
            }

            return totalDifference / divisor;
        }

        /// <summary>
        /// Treats the image as a grid of three columns by two rows of faces. It checks eight pairs
        /// of face borders, each traced in the direction that lines up matching pixels, and rejects
        /// the image if any pair exceeds 0.2 (0.4 for the last pair). A final check requires the
        /// rows just above and just below the horizontal centre seam to differ by at least 0.025.
        /// </summary>
        private bool isEAC(CoreBitmap sourceMap)
        {
            // The margins are just under one pixel, so the "Inner" positions truncate to the last
            // pixel inside a third. With width 1536, oneThirdInner*1536 = 512 - 0.99 = 511.01,
            // which is column 511.
            double marginX = 0.99 / sourceMap.width;
            double marginY = 0.99 / sourceMap.height;
            double left = 0;
            double oneThirdInner = 0.3333333333333333 - marginX;
            double oneThird = 0.3333333333333333;
            double twoThirdsInner = 0.6666666666666666 - marginX;
            double twoThirds = 0.6666666666666666;
            double right = 1 - marginX;

            // For odd heights the lower seam row is pushed down one more pixel, skipping the
            // centre row. Top-down, height 1025 gives rows 511 and 513, while height 1024 gives
            // rows 511 and 512.
            double tinyBit = ((sourceMap.height & 1) != 0) ? marginY : 0;
            double top, middle, middle2, bottom;
            // For bitmaps stored bottom to top, the vertical coordinates are mirrored so the same
            // rows of the displayed image are compared.
            if (sourceMap.bottomToTop)
            {
                top = 1 - marginY;
                middle = 0.5 + tinyBit;
                middle2 = 0.5 - marginY;
                bottom = 0;
            }
            else
            {
                top = 0;
                middle = 0.5 - marginY;
                middle2 = 0.5 + tinyBit;
                bottom = 1 - marginY;
            }

            if (compareLines(sourceMap, left, left, middle, top, oneThird, twoThirdsInner, bottom, bottom) > 0.2)
            {
                return false;
            }

            if (compareLines(sourceMap, left, oneThirdInner, top, top, twoThirds, right, bottom, bottom) > 0.2)
            {
                return false;
            }

            if (compareLines(sourceMap, oneThird, twoThirdsInner, top, top, right, right, bottom, middle2) > 0.2)
            {
                return false;
            }

            if (compareLines(sourceMap, twoThirds, right, top, top, right, twoThirds, middle2, middle2) > 0.2)
            {
                return false;
            }

            if (compareLines(sourceMap, right, right, top, middle, twoThirdsInner, oneThird, middle2, middle2) > 0.2)
            {
                return false;
            }

            if (compareLines(sourceMap, right, twoThirds, middle, middle, oneThirdInner, left, middle2, middle2) > 0.2)
            {
                return false;
            }

            if (compareLines(sourceMap, twoThirdsInner, oneThird, middle, middle, left, left, middle2, bottom) > 0.2)
            {
                return false;
            }

            if (compareLines(sourceMap, oneThirdInner, left, middle, middle, left, oneThirdInner, bottom, bottom) > 0.4)
            {
                return false;
            }

            // Compares the whole row above the seam with the whole row below it. Unlike the checks
            // above, this one rejects when the value is too small rather than too large.
            if (compareLines(sourceMap, left, right, middle, middle, left, right, middle2, middle2) < 0.025)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires three things. The last column must match the first column (compareEdges with
        /// edge 1, at most 0.3). Then, in both the first row and the last row, at least half of 128
        /// evenly spaced samples must lie within RMS distance 30 of that row's dominant colour.
        /// </summary>
        private bool isEquirectangular(CoreBitmap sourceMap)
        {
            if (compareEdges(sourceMap, sourceMap, 1) > 0.3)
            {
                return false;
            }

            int numSamples = 128;
            double divisor = numSamples;
            double testLocY = 0;

            readPixelPrep1();
            for (int i = 0; i < numSamples; i++)
            {
                readPixel1(sourceMap, i / divisor, testLocY);
            }

            readPixelPrep2();
            for (int i = 0; i < numSamples; i++)
            {
                readPixel2(sourceMap, i / divisor, testLocY, 30);
            }

            if (readPixelResult() < 0.5)
            {
                return false;
            }

            // Selects the last pixel row for the second row check.
            testLocY = (sourceMap.height - 1) / (double)sourceMap.height;

            readPixelPrep1();
            for (int i = 0; i < numSamples; i++)
            {
                readPixel1(sourceMap, i / divisor, testLocY);
            }

            readPixelPrep2();
            for (int i = 0; i < numSamples; i++)
            {
                readPixel2(sourceMap, i / divisor, testLocY, 30);
            }

            if (readPixelResult() < 0.5)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Assumes a disc inscribed in the shorter side and centred in the image. First, samples in
        /// the corners outside the disc (radii 1.2–1.4 of the disc radius) must match their
        /// dominant colour in at least cutoff percent of cases. Then the image is rejected if more
        /// than cutoff percent of samples inside the disc (radii 0.2–0.8, every 4 degrees) also
        /// match that colour.
        /// </summary>
        private bool isFisheye(CoreBitmap sourceMap)
        {
            double ratioX, ratioY;
            // The ratios shrink the longer axis so the circle fits the shorter side. A 2000×1000
            // image gets ratioX 0.5, so radius 1 spans 500 pixels each way horizontally, the same
            // as vertically.
            if (sourceMap.width > sourceMap.height)
            {
                ratioX = sourceMap.height / (double)sourceMap.width;
                ratioY = 1;
            }
            else if (sourceMap.height > sourceMap.width)
            {
                ratioX = 1;
                ratioY = sourceMap.width / (double)sourceMap.height;
            }
            else
            {
                ratioX = 1;
                ratioY = 1;
            }

            // Images within about 5% of square use an 85 percent threshold; all others use 90.
            int cutoff = (ratioX > 0.95 && ratioX < 1.05 && ratioY > 0.95 && ratioY < 1.05) ? 85 : 90;

            readPixelPrep1();
            for (int angleD = 0; angleD < 360; angleD++)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                // Radii above 1 stay inside the image only away from the axes. For a square image,
                // the 1.2 ring needs both |cos| and |sin| below 1/1.2 ≈ 0.833, which means angles
                // of roughly 34–56 degrees and their mirrors, so only the four corners are
                // sampled. The break ends a ray once it leaves the image, since larger radii on it
                // would be outside too.
                for (double radius = 1.2; radius <= 1.4; radius += 0.05)
                {
                    double coordX = cos * radius * ratioX;
                    double coordY = sin * radius * ratioY;

                    if (coordX >= 1 || coordX <= -1 || coordY >= 1 || coordY <= -1)
                    {
                        break;
                    }

                    // Maps circle coordinates in [-1,1] to normalised bitmap coordinates in [0,1].
                    readPixel1(sourceMap, coordX / 2 + 0.5, coordY / 2 + 0.5);
                }
            }

            readPixelPrep2();
            for (int angleD = 0; angleD < 360; angleD++)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                for (double radius = 1.2; radius <= 1.4; radius += 0.05)
                {
                    double coordX = cos * radius * ratioX;
                    double coordY = sin * radius * ratioY;

                    if (coordX >= 1 || coordX <= -1 || coordY >= 1 || coordY <= -1)
                    {
                        break;
                    }

                    readPixel2(sourceMap, coordX / 2 + 0.5, coordY / 2 + 0.5, 22);
                }
            }

            if (readPixelResult() < cutoff / 100.0)
            {
                return false;
            }

            // This interior pass counts every sample itself, because no readPixel1 pass precedes
            // it. All samples land inside the image, since both the radius and the ratios stay
            // below 1.
            numSimilar = 0;
            totalNum = 0;
            for (int angleD = 0; angleD < 360; angleD += 4)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                for (double radius = 0.2; radius <= 0.8; radius += 0.1)
                {
                    double coordX = cos * radius * ratioX;
                    double coordY = sin * radius * ratioY;

                    readPixel2(sourceMap, coordX / 2 + 0.5, coordY / 2 + 0.5, 22);
                    totalNum++;
                }
            }

            if (numSimilar / (double)totalNum > cutoff / 100.0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects two discs side by side, each filling a square half of the image. The corner-ring
        /// sampling is applied to both halves. The dominant corner colour must be dark (no channel
        /// mean above 25). At least 85 percent of corner samples must match it within distance 22,
        /// and at most 85 percent of interior samples may match it.
        /// </summary>
        private bool isUnstitchedHorz(CoreBitmap sourceMap)
        {
            readPixelPrep1();
            for (int angleD = 0; angleD < 360; angleD++)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                for (double radius = 1.2; radius <= 1.4; radius += 0.05)
                {
                    double coordX = cos * radius;
                    double coordY = sin * radius;

                    if (coordX >= 1 || coordX <= -1 || coordY >= 1 || coordY <= -1)
                    {
                        break;
                    }

                    // Halving x places the circle in the left half; adding 0.5 moves it to the
                    // right half.
                    readPixel1(sourceMap, (coordX / 2 + 0.5) / 2, coordY / 2 + 0.5);
                    readPixel1(sourceMap, (coordX / 2 + 0.5) / 2 + 0.5, coordY / 2 + 0.5);
                }
            }

            readPixelPrep2();
            // Rejects early, before the matching pass over the corners, when the dominant corner
            // colour is not near black.
            if (commonR > 25 || commonG > 25 || commonB > 25)
            {
                return false;
            }

            for (int angleD = 0; angleD < 360; angleD++)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                for (double radius = 1.2; radius <= 1.4; radius += 0.05)
                {
                    double coordX = cos * radius;
                    double coordY = sin * radius;

                    if (coordX >= 1 || coordX <= -1 || coordY >= 1 || coordY <= -1)
                    {
                        break;
                    }

                    readPixel2(sourceMap, (coordX / 2 + 0.5) / 2, coordY / 2 + 0.5, 22);
                    readPixel2(sourceMap, (coordX / 2 + 0.5) / 2 + 0.5, coordY / 2 + 0.5, 22);
                }
            }

            if (readPixelResult() < 0.85)
            {
                return false;
            }

            numSimilar = 0;
            totalNum = 0;
            for (int angleD = 0; angleD < 360; angleD += 4)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                // The radius is stepped before sampling, so the interior rings start at 0.3 rather
                // than 0.2.
                double radius = 0.2;
                while (radius <= 0.8)
                {
                    radius += 0.1;
                    double coordX = cos * radius;
                    double coordY = sin * radius;

                    readPixel2(sourceMap, (coordX / 2 + 0.5) / 2, coordY / 2 + 0.5, 22);
                    totalNum++;
                    readPixel2(sourceMap, (coordX / 2 + 0.5) / 2 + 0.5, coordY / 2 + 0.5, 22);
                    totalNum++;
                }
            }

            if (numSimilar / (double)totalNum > 0.85)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same test as isUnstitchedHorz, but with the two discs stacked vertically. The y
        /// coordinate is halved for the first disc and shifted by 0.5 for the second.
        /// </summary>
        private bool isUnstitchedVert(CoreBitmap sourceMap)
        {
            readPixelPrep1();
            for (int angleD = 0; angleD < 360; angleD++)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                for (double radius = 1.2; radius <= 1.4; radius += 0.05)
                {
                    double coordX = cos * radius;
                    double coordY = sin * radius;

                    if (coordX >= 1 || coordX <= -1 || coordY >= 1 || coordY <= -1)
                    {
                        break;
                    }

                    readPixel1(sourceMap, coordX / 2 + 0.5, (coordY / 2 + 0.5) / 2);
                    readPixel1(sourceMap, coordX / 2 + 0.5, (coordY / 2 + 0.5) / 2 + 0.5);
                }
            }

            readPixelPrep2();
            if (commonR > 25 || commonG > 25 || commonB > 25)
            {
                return false;
            }

            for (int angleD = 0; angleD < 360; angleD++)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                for (double radius = 1.2; radius <= 1.4; radius += 0.05)
                {
                    double coordX = cos * radius;
                    double coordY = sin * radius;

                    if (coordX >= 1 || coordX <= -1 || coordY >= 1 || coordY <= -1)
                    {
                        break;
                    }

                    readPixel2(sourceMap, coordX / 2 + 0.5, (coordY / 2 + 0.5) / 2, 22);
                    readPixel2(sourceMap, coordX / 2 + 0.5, (coordY / 2 + 0.5) / 2 + 0.5, 22);
                }
            }

            if (readPixelResult() < 0.85)
            {
                return false;
            }

            numSimilar = 0;
            totalNum = 0;
            for (int angleD = 0; angleD < 360; angleD += 4)
            {
                double angle = angleD * (System.Math.PI / 180);
                double cos = System.Math.Cos(angle);
                double sin = System.Math.Sin(angle);

                double radius = 0.2;
                while (radius <= 0.8)
                {
                    radius += 0.1;
                    double coordX = cos * radius;
                    double coordY = sin * radius;

                    readPixel2(sourceMap, coordX / 2 + 0.5, (coordY / 2 + 0.5) / 2, 22);
                    totalNum++;
                    readPixel2(sourceMap, coordX / 2 + 0.5, (coordY / 2 + 0.5) / 2 + 0.5, 22);
                    totalNum++;
                }
            }

            if (numSimilar / (double)totalNum > 0.85)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renders one band of destination rows. For each destination pixel it maps
        /// numSamples×numSamples sub-pixel positions through dstSampler into srcSampler
        /// coordinates, optionally rotated. It accumulates either source colour or, where there is
        /// no usable source sample, a synthetic grid value, using tent-filter weights, and turns
        /// the covered weight into alpha when transparency is on. It writes only its own rows of
        /// destMap and its own specs object, which lets convertBitmap run the bands in parallel. It
        /// sets tbp.done last.
        /// </summary>
        private void convertWorker(object convertParams)
        {
            ToolBitmapParams tbp = (ToolBitmapParams)convertParams;
            ToolConvert360 specs = tbp.specs;
            CoreBitmap destMap = tbp.destMap;
            CoreBitmap sourceMap = tbp.sourceMap;
            int startRowIndex = tbp.startRowIndex, numRows = tbp.numRows;
            // sampleSource is false for a null source or a flat360 source type. In that case every
            // covered sample draws the grid pattern.
            bool sampleSource = sourceMap != null && specs.sourceSampler.uvType != MathUV360.flat360;

            double longScale = 3.819718634205488;
            double dl, latOffset, sampleDist, gridWeight;
            // Settings for the synthetic grid; the target computation further down shows how they
            // combine.
            if (sampleSource)
            {
                dl = 64;
                latOffset = 0;
                sampleDist = 0.05 + latOffset;
                gridWeight = 0.125;
            }
            else
            {
                dl = 96;
                latOffset = 0.2;
                sampleDist = 0.085 + latOffset;
                gridWeight = 12;
            }

            double ratioX = 1, ratioY = 1;
            // For a fisheye source, source UVs are rescaled about the centre so the circle fits
            // the shorter side, as in isFisheye. For a square image the else branch leaves ratioY
            // at 1.
            if (sourceMap != null && specs.sourceSampler.uvType == MathUV360.fisheye)
            {
                if (sourceMap.width > sourceMap.height)
                {
                    ratioX = sourceMap.height / (double)sourceMap.width;
                }
                else
                {
                    ratioY = sourceMap.width / (double)sourceMap.height;
                }

                // adjust rises linearly from 1 when sphereBounds is 0 to diag when sphereBounds is
                // 1. For a square image diag is √2, so sphereBounds 0.5 gives an adjust of about
                // 1.207.
                if (specs.sourceSampler.sphereBounds != 0)
                {
                    double maxX, maxY;
                    if (sourceMap.width < sourceMap.height)
                    {
                        maxX = sourceMap.height / (double)sourceMap.width;
                        maxY = 1;
                    }
                    else
                    {
                        maxX = 1;
                        maxY = sourceMap.width / (double)sourceMap.height;
                    }

                    double diag = System.Math.Sqrt(maxX * maxX + maxY * maxY);
                    double adjust = 1 + (diag - 1) * specs.sourceSampler.sphereBounds;
                    ratioX *= adjust;
                    ratioY *= adjust;
                }
            }

            MathCoord3D srcSampler = specs.sourceSampler, dstSampler = specs.destSampler;
            MathVec3 sample = new MathVec3();
            bool useRotation = !specs.rotation.isIdentity();
            bool equiAngularCubemap = srcSampler.uvType == MathUV360.equiAngularCubemap;
            int numSamples = specs.numSamples;
            int sumWeights = 0;
            double[] weightXarray = new double[numSamples], uvArrayX = new double[numSamples];
            double[] weightYarray = new double[numSamples], uvArrayY = new double[numSamples];
            // Sub-sample positions are centred in equal slices of the pixel and weighted by a
            // tent. numSamples 4 gives offsets 1/8, 3/8, 5/8, 7/8 and weights 1,2,2,1, normalised
            // to 1/6, 1/3, 1/3, 1/6, so the weight products over the whole grid sum to 1.
            // numSamples 3 gives weights 1,2,1.
            for (int i = 0; i < numSamples; i++)
            {
                uvArrayX[i] = (double)(i * 2 + 1) / (double)(numSamples * 2);

                int w = (i < numSamples / 2) ? i + 1 : numSamples - i;
                weightXarray[i] = w;
                sumWeights += w;
            }

            for (int i = 0; i < numSamples; i++)
            {
                weightXarray[i] /= sumWeights;
            }

            // render all rows from startRowIndex to startRowIndex+numRows
            int destRow = destMap.height - (startRowIndex + numRows);
            // Memory rows are filled bottom-up. destPixel starts at the band's last memory row and
            // moves up one stride per row, while the UV row destRow+i increases, so uv.y 0 is the
            // bottom of the image. Example: with height 100 and a band covering rows 0–24, i = 0
            // writes memory row 24 with UV row 75 (99 - 24).
            int destPixel = (startRowIndex + numRows - 1) * destMap.stride;
            for (int i = 0; i < numRows; i++)
            {
                for (int j = 0; j < numSamples; j++)
                {
                    uvArrayY[j] = (uvArrayX[j] + destRow + i) / (double)destMap.height;
                }

                int destX = destPixel;
                // weightYarray is reused here to hold the horizontal UV positions of this column's
                // sub-samples, while weightXarray supplies the weights for both axes.
                for (int srcX = 0; srcX < destMap.width; srcX++)
                {
                    for (int j = 0; j < numSamples; j++)
                    {
                        weightYarray[j] = (uvArrayX[j] + srcX) / destMap.width;
                    }

                    double r = 0, g = 0, b = 0, alpha = 0;
                    for (int y = 0; y < numSamples; y++)
                    {
                        dstSampler.uv.y = uvArrayY[y];
                        for (int x = 0; x < numSamples; x++)
                        {
                            dstSampler.uv.x = weightYarray[x];

                            if (useRotation)
                            {
                                srcSampler.uv2uv(dstSampler, specs.rotation);
                            }
                            else
                            {
                                srcSampler.uv2uv(dstSampler);
                            }

                            // Rescales the mapped source u about the image centre: it maps u to
                            // [-1,1], scales it, and maps it back. The sample is marked out of
                            // bounds if the result leaves [0,1]. For ratioX 0.5, u = 1 becomes
                            // 0.75.
                            if (ratioX != 1)
                            {
                                srcSampler.uv.x = srcSampler.uv.x * 2 - 1;
                                srcSampler.uv.x *= ratioX;
                                srcSampler.uv.x = (srcSampler.uv.x + 1) / 2;
                                if (srcSampler.uv.x < 0 || srcSampler.uv.x > 1)
                                {
                                    srcSampler.inBounds = false;
                                }
                            }

                            if (ratioY != 1)
                            {
                                srcSampler.uv.y = srcSampler.uv.y * 2 - 1;
                                srcSampler.uv.y *= ratioY;
                                srcSampler.uv.y = (srcSampler.uv.y + 1) / 2;
                                if (srcSampler.uv.y < 0 || srcSampler.uv.y > 1)
                                {
                                    srcSampler.inBounds = false;
                                }
                            }

                            // Samples that fall outside the destination projection add nothing,
                            // not even alpha. A fisheye destination is the exception and is always
                            // accumulated.
                            if (dstSampler.inBounds || dstSampler.uvType == MathUV360.fisheye)
                            {
                                double weight = weightXarray[y] * weightXarray[x];
                                alpha += weight;

                                if (sampleSource && srcSampler.inBounds)
                                {
                                    // A blended sampler gives two source positions, whose colours
                                    // are mixed by blendRatio and 1 - blendRatio.
                                    if (srcSampler.blended)
                                    {
                                        sourceMap.sample(srcSampler.uv, sample, false);
                                        r += srcSampler.blendRatio * sample.x * weight;
                                        g += srcSampler.blendRatio * sample.y * weight;
                                        b += srcSampler.blendRatio * sample.z * weight;

                                        double otherRatio = 1.0 - srcSampler.blendRatio;
                                        sourceMap.sample(srcSampler.uv2, sample, false);
                                        r += otherRatio * sample.x * weight;
                                        g += otherRatio * sample.y * weight;
                                        b += otherRatio * sample.z * weight;
                                    }
                                    else
                                    {
                                        // Only the unblended path passes the equiAngularCubemap
                                        // flag to sample.
                                        sourceMap.sample(srcSampler.uv, sample, equiAngularCubemap);
                                        r += sample.x * weight;
                                        g += sample.y * weight;
                                        b += sample.z * weight;
                                    }
                                }
                                else
                                {
                                    // The grid value comes from the destination longitude and
                                    // latitude. When a rotation is set, they are rotated the same
                                    // way as the source lookup.
                                    if (useRotation)
                                    {
                                        dstSampler.uv2xyz(true);
                                        specs.rotation.rotateVector(dstSampler.xyz);
                                        MathCoord3D.xyz_to_long_lat(dstSampler.xyz, dstSampler.longLat, false, true);
                                    }
                                    else
                                    {
                                        dstSampler.uv2longlat();
                                    }

                                    // For grid value g, each sample's brightness is min(sampleDist
                                    // + gridWeight*g, 1) - latOffset. With no source, g = 0 gives
                                    // 0.285 - 0.2 = 0.085 (about 22 of 255), and any g of 0.0596
                                    // or more saturates at 0.8 (204). With a source, g = 0 gives
                                    // 0.05 (about 13).
                                    double target = MathCoord3D.long_lat_to_grid(dstSampler.longLat, longScale, dl);
                                    target = System.Math.Min(sampleDist + gridWeight * target, 1.0) - latOffset;

                                    target = 255.0 * weight * target;
                                    r += target;
                                    g += target;
                                    b += target;
                                }
                            }
                        }
                    }

                    // Colour sums were built against partial coverage, so dividing by alpha
                    // restores full intensity at the edges. For example, alpha 0.5 with r 60 gives
                    // r 120 and a stored alpha of 128. Zero coverage leaves the colour at 0,
                    // because nothing was accumulated.
                    if (specs.applyTransparency)
                    {
                        if (alpha < 1 && alpha != 0)
                        {
                            r /= alpha;
                            g /= alpha;
                            b /= alpha;
                        }

                        destMap.pixelData[destX + destMap.channelOrder.indexA]
                        = (byte)(255 * alpha + 0.5);
                    }

                    // Adding 0.5 before the byte cast rounds each channel to the nearest value
                    // instead of truncating.
                    destMap.pixelData[destX + destMap.channelOrder.indexR] = (byte)(r + 0.5);
                    destMap.pixelData[destX + destMap.channelOrder.indexG] = (byte)(g + 0.5);
                    destMap.pixelData[destX + destMap.channelOrder.indexB] = (byte)(b + 0.5);
                    destX += destMap.numChannels;

                    // Abort is checked after each pixel and again after each row, so a worker
                    // stops within one pixel of the request.
                    if (specs.abort)
                    {
                        break;
                    }
                }

                destPixel -= destMap.stride;
                // Progress here reaches at most (numRows-1)/numRows; convertBitmap sets it to 1
                // when the whole conversion completes.
                specs.progress = i / (double)numRows;
                if (specs.abort)
                {
                    break;
                }
            }

            tbp.done = true;
        }

        public void dispose()
        {
        }

        /// <summary>
        /// Tries layouts in a fixed order and returns the first one that passes, gating most tests
        /// on the aspect ratio origWidth/origHeight. Around 2:1 it tries unstitchedHorz, then
        /// equirectangular. Around 1:2 it tries unstitchedVert. Ratios from 1.45 to 2.05 try
        /// equiAngularCubemap. Any image that gets this far then tries fisheye before falling back
        /// to flat360. All the tests share this instance's cluster fields, so calls on one instance
        /// must not overlap.
        /// </summary>
        public MathUV360 estimateType360(CoreBitmap sourceMap)
        {
            if (sourceMap.pixelData == null || sourceMap.origWidth == 0 || sourceMap.origHeight == 0)
            {
                return MathUV360.flat360;
            }

            double ratio = sourceMap.origWidth / (double)sourceMap.origHeight;

            if (ratio < 2.05 && ratio > 1.95)
            {
                if (isUnstitchedHorz(sourceMap))
                {
                    return MathUV360.unstitchedHorz;
                }
                else if (isEquirectangular(sourceMap))
                {
                    return MathUV360.equirectangular;
                }
            }

            if (ratio < 0.55 && ratio > 0.45 && isUnstitchedVert(sourceMap))
            {
                return MathUV360.unstitchedVert;
            }

            if (ratio < 2.05 && ratio > 1.45 && isEAC(sourceMap))
            {
                return MathUV360.equiAngularCubemap;
            }

            if (isFisheye(sourceMap))
            {
                return MathUV360.fisheye;
            }

            return MathUV360.flat360;
        }

        // lower number means closer to matching
        public double compareEdges(CoreBitmap bitmap1, CoreBitmap bitmap2, int edge)
        {
            // Compares a border of bitmap1 with the opposite border of bitmap2 over 128 samples
            // and returns the mean RMS colour difference on a 0–1 scale. Edge 1 pairs bitmap1's
            // last column with bitmap2's first column, and edge 3 is the reverse. Edge 2 pairs
            // bitmap1's last row with bitmap2's first row, and any other value pairs bitmap1's
            // first row with bitmap2's last row. Passing the same bitmap twice tests wrap-around.
            int r1, g1, b1;

            int numSamples = 128;
            double divisor = numSamples * 255.0;
            double totalDifference = 0;

            // (size-1)/size truncates to the last pixel index; for example, width 4 gives 0.75,
            // which is column 3.
            double edge1x = (bitmap1.width - 1) / (double)bitmap1.width;
            double edge1y = (bitmap1.height - 1) / (double)bitmap1.height;
            double edge2x = (bitmap2.width - 1) / (double)bitmap2.width;
            double edge2y = (bitmap2.height - 1) / (double)bitmap2.height;

            double x1 = edge == 1 ? edge1x : 0;
            double y1 = edge == 2 ? edge1y : 0;
            double x2 = edge == 1 ? 0 : edge2x;
            double y2 = edge == 2 ? 0 : edge2y;
            bool vertical = edge == 1 || edge == 3;

            for (int i = 0; i < numSamples; i++)
            {
                double ratio = i / (double)numSamples;

                if (vertical)
                {
                    readPixel(bitmap1, x1, ratio);
                    r1 = rgb[0];
                    g1 = rgb[1];
                    b1 = rgb[2];

                    readPixel(bitmap2, x2, ratio);
                }
                else
                {
                    readPixel(bitmap1, ratio, y1);
                    r1 = rgb[0];
                    g1 = rgb[1];
                    b1 = rgb[2];

                    readPixel(bitmap2, ratio, y2);
                }

                r1 -= rgb[0];
                g1 -= rgb[1];
                b1 -= rgb[2];

                totalDifference += System.Math.Sqrt((r1 * r1 + g1 * g1 + b1 * b1) / 3.0);
            }

            return totalDifference / divisor;
        }

        /// <summary>
        /// Sets up the destination: size from specs, 3 or 4 channels, and rows padded to a multiple
        /// of 4 bytes. It splits the rows into one band per processor and starts convertWorker for
        /// each band on its own thread. It then blocks, polling every 10 ms to average progress
        /// into specs and pass specs.abort on to the workers. Returns false if sampling is needed
        /// but the source has fewer than 3 channels, or if allocation fails; otherwise it returns
        /// true unless aborted.
        /// </summary>
        public bool convertBitmap(ToolConvert360 specs, CoreBitmap destMap, CoreBitmap sourceMap)
        {
            if (sourceMap != null && specs.sourceSampler.uvType != MathUV360.flat360 && sourceMap.numChannels < 3)
            {
                return false;
            }

            specs.isConverting = true;
            specs.progress = 0;

            destMap.width = specs.destWidth;
            destMap.height = specs.destHeight;
            destMap.alphaIsUsed = specs.applyTransparency;
            destMap.alphaIsPremultiplied = false;
            destMap.numChannels = specs.applyTransparency ? 4 : 3;
            // Example: width 101 with 3 channels needs 303 bytes per row, padded to 304.
            destMap.stride = (destMap.width * destMap.numChannels + 3) / 4 * 4;

            try
            {
                destMap.pixelData = new byte[destMap.stride * destMap.height];
            }
            catch
            {
                specs.isConverting = false;
                return false;
            }

            if (!specs.applyTransparency)
            {
                destMap.channelOrder.moveAlphaToEnd();
            }

            // The band and thread count equals the processor count, raised to at least 1.
            int numCores = System.Environment.ProcessorCount;
            if (numCores < 1)
            {
                numCores = 1;
            }

            ToolConvert360[] specsArray = new ToolConvert360[numCores];
            ToolBitmapParams[] convertParams = new ToolBitmapParams[numCores];
            for (int i = 0; i < numCores; i++)
            {
                // Integer division spreads the remainder across bands. Height 10 on 4 cores gives
                // start rows 0, 2, 5, 7 and row counts 2, 3, 2, 3, covering every row exactly
                // once. With fewer rows than cores, some bands are empty.
                int startRowIndex = destMap.height * i / numCores;
                int endRowIndex = destMap.height * (i + 1) / numCores;
                int numRows = endRowIndex - startRowIndex;
                specsArray[i] = new ToolConvert360();
                // Each worker gets its own ToolConvert360 filled by copy, because convertWorker
                // writes sampler coordinates and progress on the object it is given.
                specsArray[i].copy(specs);

                convertParams[i]
                = new ToolBitmapParams(specsArray[i], destMap, sourceMap, startRowIndex, numRows);
                MyTask.beginTaskInNewThread(convertWorker, convertParams[i]);
            }

            // Loops until every worker has set done. Each round copies specs.abort to every
            // worker's object, so an abort reaches all bands within about one 10 ms sleep.
            bool keepPolling = true;
            while (keepPolling)
            {
                double progress = 0;

                keepPolling = false;
                for (int i = 0; i < numCores; i++)
                {
                    if (!convertParams[i].done)
                    {
                        keepPolling = true;
                    }

                    progress += specsArray[i].progress;
                    specsArray[i].abort = specs.abort;
                }

                specs.progress = progress / numCores;

                if (keepPolling)
                {
                    Thread.Sleep(10);
                }
            }

            for (int i = 0; i < numCores; i++)
            {
                convertParams[i] = null;
                specsArray[i] = null;
            }

            if (specs.applyTransparency && !specs.abort)
            {
                destMap.stripOutAlpha(true);
            }

            if (!specs.abort)
            {
                specs.progress = 1;
            }

            specs.isConverting = false;

            // An aborted conversion returns false and leaves partly rendered pixel data in
            // destMap.
            return !specs.abort;
        }

        /// <summary>
        /// Single-threaded variant that renders the whole destination from six face bitmaps. Each
        /// covered destination sub-sample reads the face named by srcSampler.cubeIndex at
        /// srcSampler.uv. It uses the same tent weighting, row order, transparency handling and
        /// abort checks as convertWorker, but without fisheye rescaling or a grid fallback. It
        /// returns false only when a face or its bitmap is missing, or when allocation fails.
        /// </summary>
        public bool convertCubemap(ToolConvert360 specs, CoreBitmap destMap, CoreCubemap sourceCube)
        {
            for (int i = 0; i < 6; i++)
            {
                if (sourceCube.cubemaps[i] == null || sourceCube.cubemaps[i].coreBitmap == null)
                {
                    return false;
                }
            }

            specs.isConverting = true;
            specs.progress = 0;

            destMap.width = specs.destWidth;
            destMap.height = specs.destHeight;
            destMap.alphaIsUsed = specs.applyTransparency;
            destMap.alphaIsPremultiplied = false;
            destMap.numChannels = specs.applyTransparency ? 4 : 3;
            destMap.stride = (destMap.width * destMap.numChannels + 3) / 4 * 4;

            try
            {
                destMap.pixelData = new byte[destMap.stride * destMap.height];
            }
            catch
            {
                specs.isConverting = false;
                return false;
            }

            if (!specs.applyTransparency)
            {
                destMap.channelOrder.moveAlphaToEnd();
            }

            MathCoord3D srcSampler = specs.sourceSampler, dstSampler = specs.destSampler;
            MathVec3 sample = new MathVec3();
            bool useRotation = !specs.rotation.isIdentity();
            int numSamples = specs.numSamples;
            int sumWeights = 0;
            double[] weightXarray = new double[numSamples], uvArrayX = new double[numSamples];
            double[] weightYarray = new double[numSamples], uvArrayY = new double[numSamples];
            for (int i = 0; i < numSamples; i++)
            {
                uvArrayX[i] = (double)(i * 2 + 1) / (double)(numSamples * 2);

                int w = (i < numSamples / 2) ? i + 1 : numSamples - i;
                weightXarray[i] = w;
                sumWeights += w;
            }

            for (int i = 0; i < numSamples; i++)
            {
                weightXarray[i] /= sumWeights;
            }

            // Starts at the last memory row and moves up, so uv.y 0 again maps to the bottom row
            // of the image.
            int destPixel = (destMap.height - 1) * destMap.stride;
            for (int i = 0; i < destMap.height; i++)
            {
                for (int j = 0; j < numSamples; j++)
                {
                    uvArrayY[j] = (uvArrayX[j] + i) / destMap.height;
                }

                int destX = destPixel;
                for (int srcX = 0; srcX < destMap.width; srcX++)
                {
                    for (int j = 0; j < numSamples; j++)
                    {
                        weightYarray[j] = (uvArrayX[j] + srcX) / destMap.width;
                    }

                    double r = 0, g = 0, b = 0, alpha = 0;
                    for (int y = 0; y < numSamples; y++)
                    {
                        dstSampler.uv.y = uvArrayY[y];
                        for (int x = 0; x < numSamples; x++)
                        {
                            dstSampler.uv.x = weightYarray[x];

                            if (useRotation)
                            {
                                srcSampler.uv2uv(dstSampler, specs.rotation);
                            }
                            else
                            {
                                srcSampler.uv2uv(dstSampler);
                            }

                            double weight = weightXarray[y] * weightXarray[x];
                            // Unlike convertWorker, this loop does not check srcSampler.inBounds,
                            // so every accepted sample reads a face.
                            if (dstSampler.inBounds || dstSampler.uvType == MathUV360.fisheye)
                            {
                                alpha += weight;
                                sourceCube.cubemaps[srcSampler.cubeIndex].coreBitmap.sample(
                                    srcSampler.uv, sample, false);
                                r += sample.x * weight;
                                g += sample.y * weight;
                                b += sample.z * weight;
                            }
                        }
                    }

                    if (specs.applyTransparency)
                    {
                        if (alpha < 1 && alpha != 0)
                        {
                            r /= alpha;
                            g /= alpha;
                            b /= alpha;
                        }

                        destMap.pixelData[destX + destMap.channelOrder.indexA]
                        = (byte)(255 * alpha + 0.5);
                    }

                    destMap.pixelData[destX + destMap.channelOrder.indexR] = (byte)(r + 0.5);
                    destMap.pixelData[destX + destMap.channelOrder.indexG] = (byte)(g + 0.5);
                    destMap.pixelData[destX + destMap.channelOrder.indexB] = (byte)(b + 0.5);
                    destX += destMap.numChannels;

                    if (specs.abort)
                    {
                        break;
                    }
                }

                destPixel -= destMap.stride;
                specs.progress = i / (double)destMap.height;
                if (specs.abort)
                {
                    break;
                }
            }

            if (!specs.abort)
            {
                specs.progress = 1;
            }

            specs.isConverting = false;

            return true;
        }
    }
}
