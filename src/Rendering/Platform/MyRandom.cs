/*
 * Supplies random doubles, floats, ints and bools from one of three sources, checked in order on
 * each draw: a caller-supplied list of preset values, a built-in generator whose state is two int
 * words, or a System.Random instance. The constructor fixes which generator an instance uses and
 * seeds it from the clock. The seed methods let a seedable instance report or replace that state,
 * and a non-seedable instance ignores them. randomFloat, randomInt and randomBool all draw through
 * randomDouble (randomInt only does so outside System.Random mode), so a preset list feeds all of
 * them until it runs out. The static class methods share one non-seedable instance.
 */
#nullable disable
using System;


namespace Rendering.Platform
{
    public class MyRandom
    {
        // OVERVIEW /////////////////////////////////////////////////
        // Not quite a class, not quite subroutines.

        
        
        
        // MEMBERS //////////////////////////////////////////////////

        // Properties
        private bool isSeedable;
        private bool commonRNG;

        // State, part 1
        private int seedValue;
        /// <summary>
        /// In commonRNG mode seedValue and seedValu2 are the two state words that every
        /// randomDouble call advances; otherwise seedValu2 stays 0 and seedValue only records the
        /// seed given to systemRandom.
        /// </summary>
        private int seedValu2;

        // Platform
        private static MyRandom classRNG = new MyRandom(false, false);
        private System.Random systemRandom;

        // Predetermined sequence
        private double[] givenValues;
        /// <summary>
        /// Position of the next preset value; reset to 0 whenever a list is set or runs out.
        /// </summary>
        private int givenIndex;



        // CONSTRUCTOR //////////////////////////////////////////////

        public MyRandom(bool seedable, bool useCommonRNG)
        {
            this.isSeedable = seedable;
            this.commonRNG = useCommonRNG;
            this.seedValue = uniqueSeed();

            if (this.commonRNG)
            {
                this.systemRandom = null;
                this.seedValu2 = this.seedValue ^ 0x5A781043;
            }
            else
            {
                this.systemRandom = new System.Random(this.seedValue);
                this.seedValu2 = 0;
            }

            this.givenValues = null;
            this.givenIndex = 0;
        }



        // Private -------------------------------------------------

        private static int uniqueSeed()
        {
            // The file time of any current date is positive, so the remainder lies in 0 to
            // int.MaxValue - 1; two calls within the same clock tick return the same seed.
            return (int)( DateTime.Now.ToFileTime() % int.MaxValue );
        }



        // STATIC ///////////////////////////////////////////////////

        public static double classRandomDouble() { return classRNG.randomDouble(); }
        public static float classRandomFloat() { return classRNG.randomFloat(); }
        public static int classRandomInt(int ceiling) { return classRNG.randomInt(ceiling); }
        public static bool classRandomBool() { return classRNG.randomBool(); }


        /// <summary>
        /// Keeps no state and is deterministic in x and y; it returns the fractional part of a
        /// scaled sine, truncated toward zero, so a negative product gives a negative result and
        /// the range is (-1, 1).
        /// </summary>
        public static double classRandomViaXY(float x, float y)
        {
            double x0 = 12.9898 - x;
            double y0 = 78.233 - y;
            double a = Math.Sin(x0 * x0 + y0 * y0) * 43758.5453;
            return a - (int)a;
        }



        // INSTANCE /////////////////////////////////////////////////

        // Output control

        public long getSeedL()
        {
            // In commonRNG mode the return value holds seedValu2 in the high 32 bits and seedValue
            // in the low 32 bits, so passing it to setSeedL restores both words. In System.Random
            // mode it instead reseeds from the clock and returns the new seed, which restarts the
            // stream.
            if (!this.isSeedable)
                return 0;

            if (this.commonRNG)
            {
                long lo = this.seedValue;
                long hi = unchecked((long)this.seedValu2 << 32);
                return hi | lo;
            }
            else
            {
                this.seedValue = uniqueSeed();
                this.systemRandom = new System.Random(this.seedValue);
                return this.seedValue;
            }
        }


        public void setSeedL(long seed)
        {
            if (!this.isSeedable)
                return;

            // Only the low 31 bits are kept, so seedValue is never negative; for example, a seed
            // of 0x1_8000_0005 gives seedValue 5 and seedValu2 1.
            this.seedValue = unchecked((int)(seed & int.MaxValue));
            if (this.commonRNG)
            {
                this.seedValu2 = unchecked((int)(seed >> 32));
            }
            else
            {
                this.systemRandom = new System.Random(this.seedValue);
            }
        }


        public int getSeed()
        {
            if (!this.isSeedable)
                return 0;

            if (this.commonRNG)
            {
                // Re-derives the second word from the first, so setSeed replays from this point on.
                this.seedValu2 = this.seedValue ^ 0x5A781043;
                return this.seedValue;
            }
            else
            {
                this.seedValue = uniqueSeed();
                this.systemRandom = new System.Random(this.seedValue);
                return this.seedValue;
            }
        }


        public void setSeed(int seed)
        {
            if (!this.isSeedable)
                return;

            this.seedValue = seed;
            if (this.commonRNG)
            {
                // Uses the same derivation as the constructor and getSeed, so an int seed fully
                // determines both words.
                this.seedValu2 = seedValue ^ 0x5A781043;
            }
            else 
            {
                this.systemRandom = new System.Random(this.seedValue);
            }
        }


        public int setRandomSeed()
        {
            if (!this.isSeedable)
                return 0;

            // Returns the fresh clock seed so the caller can replay this stream later by passing
            // it to setSeed.
            this.seedValue = uniqueSeed();

            if (this.commonRNG)
            {
                this.seedValu2 = seedValue ^ 0x5A781043;
            }
            else 
            {
                this.systemRandom = new System.Random(this.seedValue);
            }
            return this.seedValue;
        }


        // Sequence

        public void setPredeterminedValues(double[] values)
        {
            // A negative entry marks the end of the list, so a list whose first entry is negative
            // is dropped at once; values must hold at least one entry.
            this.givenValues = values;
            this.givenIndex = 0;
            if (this.givenValues[this.givenIndex] < 0)
                this.givenValues = null;
        }



        // Calls ---------------------------------------------------
        
        public double randomDouble()
        {
            double next;

            // #1 Use a preset list if we got one
            if (givenValues != null)
            {
                // Returns the current entry, then looks one ahead. If the next entry is negative
                // the list is dropped and later calls fall back to a generator, which means the
                // list must end with a negative entry.
                next = this.givenValues[this.givenIndex++];
                if (this.givenValues[this.givenIndex] < 0)
                {
                    this.givenValues = null;
                    this.givenIndex = 0;
                }

            }

            // #2
            else if (this.commonRNG)
            {
                // Each word becomes its low 16 bits times a multiplier plus its high 16 bits,
                // masked to 31 bits because the & binds after the +. Starting from words 1 and 2,
                // this gives 36969 and 36000. Then 36969 << 16 wraps to -1872166912, adding 36000
                // and masking gives 275352736, and dividing by 2^31 gives about 0.128, always in
                // [0, 1).
                this.seedValue = 36969 * (this.seedValue & 65535) + (this.seedValue >> 16) & int.MaxValue;
                this.seedValu2 = 18000 * (this.seedValu2 & 65535) + (this.seedValu2 >> 16) & int.MaxValue;
                next = (((this.seedValue << 16) + this.seedValu2) & int.MaxValue) / 2.147483648E9;
            }

            // #3
            else
            {
                next = this.systemRandom.NextDouble();
            }

            return next;
        }


        public float randomFloat()
        {
            // Should be two different random(), but random() is double precision only.
            return (float)this.randomDouble();
        }


        /// <summary>
        /// For a positive ceiling the result is 0 to ceiling - 1. Preset and built-in modes
        /// truncate randomDouble() * ceiling, so a draw of 0.75 with ceiling 4 gives 3, while
        /// System.Random mode uses its own Next.
        /// </summary>
        public int randomInt(int ceiling)
        {
            // #1, #2
            if (this.commonRNG || (this.givenValues != null))
                return (int)(this.randomDouble() * ceiling);
            
            // #3
            return this.systemRandom.Next(ceiling);
        }


        public bool randomBool()
        {
            // True only for draws below 0.5, so a preset entry of exactly 0.5 gives false.
            return ( this.randomDouble() < 0.5 );
        }

    }
}
