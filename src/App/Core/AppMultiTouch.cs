using System;
using System.Linq;
using Tools.Common;

namespace App.Core
{
    /// <summary>
    /// Custom class for tracking application having multiple touches
    /// </summary>
    class AppMultiTouch
    {
        /// <summary>
        /// Number of current touches
        /// </summary>
        public int numTouches;
        
        /// <summary>
        /// Array of indices for current touches (ie. 0, 1, 2, or 3)
        /// </summary>
        public int[] touchIndexes;
        
        /// <summary>
        /// Parallel arrays: entries 0..numTouches-1 of touchIndexes, locX and locY describe the
        /// same touch.
        /// </summary>
        public double[] locX;   //Array of X location for current touches
        public double[] locY;   //Array of Y location for current touches

        /// <summary>
        /// Standard constructor.  Sets up custom class with no touches and defines the arrays of indices and locations..
        /// </summary>
        public AppMultiTouch()
        {
            numTouches  = 0;
            // Fixed capacity of four touches, so addTouch gives no room for a fifth distinct touch
            // index.
            touchIndexes = new int[4];
            locX = new double[4];
            locY = new double[4];
        }

        /// <summary>
        /// Standard disposer for custom class.  Removes references to arrays.
        /// </summary>
        public void dispose()
        {
            if(touchIndexes != null) { touchIndexes = null; }
            if(locX != null) { locX = null; }
            if(locY != null) { locY = null; }
        }

        /// <summary>
        /// Returns the index of a specific touch in the class' object.
        /// </summary>
        /// <param name="touchIndex">Index of touch to look for in the class' object.</param>
        /// <returns>The index of the requested touch.  Otherwise -1 if not found.</returns>
        public int getTouch(int touchIndex)
        {
            // Only slots below numTouches count, since removal leaves stale values past the count.
            if (numTouches == 0) { return -1; }
            for (int t = 0; t < numTouches; t++)
            {
                if (touchIndexes[t] == touchIndex) { return t; }
            }
            return -1;
        }
        /// <summary>
        /// Adds a new current touch to the class' internal arrays and count of current touches.
        /// </summary>
        /// <param name="theTouch">New touch to add to the class' internal arrays and count of current touches.</param>
        /// <returns>The index of the added touch, otherwise if the touch is already in the class' internal arrays (to be assumed updated).</returns>
        public int addTouch(CmnTouch theTouch)
        {
            int index = getTouch(theTouch.index);
            // A touch already tracked keeps its slot and its stored location; only updateLocations
            // refreshes it.
            if (index >= 0) { return index; }
            // The new touch goes at the end, so slot order follows the order touches arrived in.
            touchIndexes[numTouches] = theTouch.index;
            locX[numTouches] = theTouch.appCurLocX;
            locY[numTouches] = theTouch.appCurLocY;
            numTouches++;
            return numTouches - 1;
        }

        /// <summary>
        /// Removes a added touch from the class' internal arrays and count of current touches.  Shifts the remaining touches like a stack pop.
        /// </summary>
        /// <param name="theTouch">Removes the requested touch from the class' object and shifts the remaining touches like a stack pop.</param>
        public void removeTouch(CmnTouch theTouch)
        {
            int index = getTouch(theTouch.index);
            if (index < 0) { return; }
            // Later slots shift down one place, so the first two slots stay the two oldest
            // remaining touches used by canZoom.
            numTouches--;
            if (index < numTouches)
            {
                for (int t = index; t < numTouches; t++)
                {
                    touchIndexes[t] = touchIndexes[t + 1];
                    locX[t] = locX[t + 1];
                    locY[t] = locY[t + 1];
                }
            }
        }

        /// <summary>
        /// Removes all added to stouches from the class' internal arrays and count of current touches.
        /// </summary>
        public void removeAllTouches()
        {
            // Array contents are left in place; lowering the count alone hides them from getTouch.
            numTouches = 0;
        }

        /// <summary>
        /// Updates locations of all added touches in the class' object to latest variables from the Common touch manager's arrays.
        /// </summary>
        /// <param name="theTouches">Updates locations of all added touches in the class' object to latest variables from the Common touch manager's arrays.</param>
        public void updateLocations(CmnTouches theTouches)
        {
            // Walks all four touch-manager slots; ones whose index is not tracked here are
            // skipped.
            for (int t = 0; t < 4; t++)
            {
                CmnTouch aTouch = theTouches.touches[t];
                int index = getTouch(aTouch.index);
                if(index < 0) { continue; }
                locX[index] = aTouch.appCurLocX;
                locY[index] = aTouch.appCurLocY;
            }
        }
        
        /// <summary>
        /// Checks if there are 2 or more touches and their distance is large enough for easy zooming.
        /// </summary>
        /// <param name="minDistance">Minimum distance for easy zooming.</param>
        /// <returns>If there are 2 or more touches and their distance is large enough for easy zooming return true, otherwise false.</returns>
        public bool canZoom(double minDistance)
        {
            // Only the first two tracked touches are measured; a third or fourth touch never
            // changes the result.
            if (numTouches < 2) { return false; }
            double dif1 = locX[1] - locX[0];
            double dif2 = locY[1] - locY[0];
            // Euclidean distance, e.g. touches at (0,0) and (30,40) are 50 apart and pass a
            // minimum of 50.
            if (Math.Sqrt(dif1 * dif1 + dif2 * dif2) < minDistance) { return false; }
            return true;
        }
    }
}
