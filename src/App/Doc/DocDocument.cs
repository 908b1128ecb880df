using
    System;

namespace
    App.Doc
{
    using DocUnit = DocUnits.DocUnit;
    using MathVec2 = Rendering.Mathe.MathVec2;

    /* ==========================================================================
     *
     * The DocDocument class represents a single "document", which can contain
     * multiple pages.  Since this app does not support multiple pages, the 
     * DocDocument contains a pointer to a single DocPage called "activePage".
     *
     * ==========================================================================
     */

    class DocDocument
    {
        public DocUnit unitStorage;             // unit used to store dimensions in DocItems
        public DocUnit unitDisplay;             // unit used to display document-level dimensions
        public MathVec2 origViewportCenter;     // always same as usableViewport if margins are not defined
        public MathVec2 origViewportRadius;     // always same as usableViewport if margins are not defined
        public MathVec2 viewportCenter;         // measured in pixels ("viewport units"), may be the same as usableViewport if margins are not defined
        public MathVec2 viewportRadiusFull;     // measured in pixels ("viewport units"), may be the same as usableViewport if margins are not defined
        public MathVec2 viewportRadiusUsable;   // measured in pixels ("viewport units"); the best choice of viewport to use if no margins are defined
        public MathVec2 screenRadiusFull;       // may be the same as usableScreen if margins are not defined
        public MathVec2 screenRadiusUsable;     // the best choice of viewport to use if no margins are defined
        public MathVec2 pixelRadius;            // scale factor for pixels in the current viewport
        public DocPage activePage;              // the currently-active page in this viewport
        public double usableMinRadius;          // usableRadiusX or usableRadiusY, whichever is smaller
        public double pointRadius;              // used for rendering page text
        public double screenScale;              // how much to scale page on the screen, set by UI
        public double chaseScale;               // how much to scale page on the screen, animated
        public double snapshotScale;            // scale factor used while Move or Size operations are processing

        public DocDocument ()
        {
            unitStorage = DocUnit.inch100th;
            unitDisplay = DocUnit.inch;
            origViewportCenter = new MathVec2();
            origViewportRadius = new MathVec2();
            viewportCenter = new MathVec2();
            viewportRadiusFull = new MathVec2();
            viewportRadiusUsable = new MathVec2();
            screenRadiusFull = new MathVec2();
            screenRadiusUsable = new MathVec2();
            pixelRadius = new MathVec2();
            activePage = null;
            usableMinRadius = 0d;
            pointRadius = 0d;
            screenScale = 1d;
            chaseScale = 1d;
            snapshotScale = 1d;
        }

        public void dispose ()
        {
            if (origViewportCenter != null)
            {
                origViewportCenter = null;
            }
            if (origViewportRadius != null)
            {
                origViewportRadius = null;
            }
            if (viewportCenter != null)
            {
                viewportCenter = null;
            }
            if (viewportRadiusFull != null)
            {
                viewportRadiusFull = null;
            }
            if (viewportRadiusUsable != null)
            {
                viewportRadiusUsable = null;
            }
            if (screenRadiusFull != null)
            {
                screenRadiusFull = null;
            }
            if (screenRadiusUsable != null)
            {
                screenRadiusUsable = null;
            }
            if (pixelRadius != null)
            {
                pixelRadius = null;
            }
            activePage = null;
        }

        /// <summary>
        /// Takes a viewport rectangle as [x, y, width, height] in pixels. The usable and full
        /// viewports come out identical, so this overload is for the case without margins. The
        /// original viewport is also reset here, so every later call replaces any margin geometry
        /// set before it.
        /// </summary>
        public void setViewport(double[] viewport, bool setScreenRadius)
        {
            this.viewportRadiusUsable.x = viewport [2] / 2;
            this.viewportRadiusUsable.y = viewport [3] / 2;
            this.viewportCenter.x = viewport [0] + this.viewportRadiusUsable.x;
            this.viewportCenter.y = viewport [1] + this.viewportRadiusUsable.y;
            this.viewportRadiusFull.x = this.viewportRadiusUsable.x;
            this.viewportRadiusFull.y = this.viewportRadiusUsable.y;

            this.origViewportCenter.x = this.viewportCenter.x;
            this.origViewportCenter.y = this.viewportCenter.y;
            this.origViewportRadius.x = this.viewportRadiusFull.x;
            this.origViewportRadius.y = this.viewportRadiusFull.y;

            // The shorter side of the viewport maps to a screen radius of 1 and the longer side to
            // its aspect ratio. For example, 800x600 gives a screen radius of (1.3333, 1). A zero
            // width or height makes the ratio infinite or NaN.
            if (setScreenRadius)
            {
                if (viewport [2] >= viewport [3])
                {
                    this.screenRadiusFull.x = (double)(viewport [2]) / viewport [3];
                    this.screenRadiusFull.y = 1;
                }
                else
                {
                    this.screenRadiusFull.x = 1;
                    this.screenRadiusFull.y = (double)(viewport [3]) / viewport [2];
                }
                this.screenRadiusUsable.x = this.screenRadiusFull.x;
                this.screenRadiusUsable.y = this.screenRadiusFull.y;
                // With the shorter axis normalized to 1, the smaller usable radius is 1 by
                // construction.
                this.usableMinRadius = 1.0d;
            }
        }

        /* If we are using margins, we need to give dual thought to the
         * notion of viewport and screen dimensions.  All the dimensions
         * computed above were based upon the viewport.  Yet, if margins
         * are in use, the viewport will NOT occupy the same "real estate"
         * as the usable screen.  Important uses for the full viewport
         * are: computePixelRadius, computePointRadius, mapViewportToScreen,
         * and convertViewportToUnit and convertUnitToViewport.
         */

        public void setViewport(double[] fullViewport, double[] usableViewport)
        {
            /* compute full viewport dimensions
             */

            this.origViewportRadius.x = fullViewport [2] / 2d;
            this.origViewportRadius.y = fullViewport [3] / 2d;
            this.origViewportCenter.x = fullViewport [0] + this.origViewportRadius.x;
            this.origViewportCenter.y = fullViewport [1] + this.origViewportRadius.y;

            /* compute usable viewport
             */

            this.viewportRadiusUsable.x = usableViewport [2] / 2d;
            this.viewportRadiusUsable.y = usableViewport [3] / 2d;
            this.viewportCenter.x = usableViewport [0] + this.viewportRadiusUsable.x;
            this.viewportCenter.y = usableViewport [1] + this.viewportRadiusUsable.y;

            /* compute full viewport size that yields given usable viewport
             */

            double viewportOffsetLoX, viewportOffsetHiX;
            double viewportOffsetLoY, viewportOffsetHiY;
            double adjustedX, adjustedY;
            double fullSizeX, fullSizeY;

            // The wider of the two margins on each axis is applied to both sides, so the full
            // viewport stays centered on the usable one. For example, a full viewport from x=0 to
            // 1000 and a usable one from 100 to 850 gives offsets 100 and 150. Both become 150, so
            // the full size is 750 + 300 = 1050 and the full left edge is -50.
            viewportOffsetLoX = usableViewport [0] - fullViewport [0];
            viewportOffsetHiX = (fullViewport [0] + fullViewport [2]) - (usableViewport [0] + usableViewport [2]);
            if (viewportOffsetLoX > viewportOffsetHiX)
            {
                viewportOffsetHiX = viewportOffsetLoX;
            }
            else
            {
                viewportOffsetLoX = viewportOffsetHiX;
            }
            viewportOffsetLoY = usableViewport [1] - fullViewport [1];
            viewportOffsetHiY = (fullViewport [1] + fullViewport [3]) - (usableViewport [1] + usableViewport [3]);
            if (viewportOffsetLoY > viewportOffsetHiY)
            {
                viewportOffsetHiY = viewportOffsetLoY;
            }
            else
            {
                viewportOffsetLoY = viewportOffsetHiY;
            }

            adjustedX = usableViewport [0] - viewportOffsetLoX;
            adjustedY = usableViewport [1] - viewportOffsetLoY;
            fullSizeX = usableViewport [2] + viewportOffsetLoX + viewportOffsetHiX;
            fullSizeY = usableViewport [3] + viewportOffsetLoY + viewportOffsetHiY;

            this.viewportRadiusFull.x = fullSizeX / 2d;
            this.viewportRadiusFull.y = fullSizeY / 2d;
            this.viewportCenter.x = adjustedX + this.viewportRadiusFull.x;
            this.viewportCenter.y = adjustedY + this.viewportRadiusFull.y;

            // The screen radii are derived from the usable viewport, not the full one, so the
            // usable region spans a screen radius of 1 on its shorter axis.
            if (usableViewport [2] >= usableViewport [3])
            {
                this.screenRadiusUsable.x = (double)(usableViewport [2]) / usableViewport [3];
                this.screenRadiusUsable.y = 1;
            }
            else
            {
                this.screenRadiusUsable.x = 1;
                this.screenRadiusUsable.y = (double)(usableViewport [3]) / usableViewport [2];
            }
            this.usableMinRadius = 1.0d;

            // The full screen radius scales the usable screen radius by the ratio of full size to
            // usable size. For example, a usable width of 750 with screen radius 1.3333 and a full
            // size of 1050 gives 1.8667.
            this.screenRadiusFull.x = this.screenRadiusUsable.x / usableViewport [2] * fullSizeX;
            this.screenRadiusFull.y = this.screenRadiusUsable.y / usableViewport [3] * fullSizeY;
        }

        /* ==========================================================================
         * Computes the screen-space size of a single viewport pixel.
         * Result gets stored in member 'pixelRadius'.
         * ==========================================================================
         */

        public void computePixelRadius()
        {
            // The usable viewport spans 2 screen-radius units per axis, so one pixel is the screen
            // radius divided by the pixel width. For example, 1.3333 / 800 = 0.001667.
            this.pixelRadius.x = (double)(this.screenRadiusUsable.x) / (this.viewportRadiusUsable.x * 2);
            this.pixelRadius.y = (double)(this.screenRadiusUsable.y) / (this.viewportRadiusUsable.y * 2);
        }

        public void computePointRadius()
        {
            // Half a point is converted along Y, so pointRadius is the screen-space radius of a
            // one-point length. This depends on screenRadiusUsable and viewportRadiusUsable
            // already being set by setViewport.
            this.pointRadius = this.convertUnitToScreenY(0.5d, DocUnit.point);
        }

        /* ==========================================================================
         * Convenience methods for converting among viewport, screen, and unit lengths
         * ==========================================================================
         */

        public void convertViewportToUnit(double sizeX, double sizeY, DocUnit toUnit, MathVec2 result)
        {
            // These unit conversions go through DocUnit.pixel directly and do not use any viewport
            // or screen scale. Only the screen conversions below depend on the current viewport.
            result.x = DocUnits.convert(sizeX, DocUnit.pixel, toUnit);
            result.y = DocUnits.convert(sizeY, DocUnit.pixel, toUnit);
        }

        public void convertUnitToViewport(double sizeX, double sizeY, DocUnit fromUnit, MathVec2 result)
        {
            result.x = DocUnits.convert(sizeX, fromUnit, DocUnit.pixel);
            result.y = DocUnits.convert(sizeY, fromUnit, DocUnit.pixel);
        }

        /// <summary>
        /// Converts lengths, not positions, so no center offset is applied. A viewport length equal
        /// to the usable radius maps to the usable screen radius.
        /// </summary>
        public void convertViewportToScreen(double sizeX, double sizeY, MathVec2 result)
        {
            result.x = sizeX / this.viewportRadiusUsable.x * this.screenRadiusUsable.x;
            result.y = sizeY / this.viewportRadiusUsable.y * this.screenRadiusUsable.y;
        }

        public double convertViewportToScreenX(double sizeX)
        {
            return sizeX / this.viewportRadiusUsable.x * this.screenRadiusUsable.x;
        }

        public double convertViewportToScreenY(double sizeY)
        {
            return sizeY / this.viewportRadiusUsable.y * this.screenRadiusUsable.y;
        }

        public void convertScreenToViewport(double sizeX, double sizeY, MathVec2 result)
        {
            result.x = sizeX / this.screenRadiusUsable.x * this.viewportRadiusUsable.x;
            result.y = sizeY / this.screenRadiusUsable.y * this.viewportRadiusUsable.y;
        }

        public double convertScreenToViewportX(double sizeX)
        {
            return sizeX / this.screenRadiusUsable.x * this.viewportRadiusUsable.x;
        }

        public double convertScreenToViewportY(double sizeY)
        {
            return sizeY / this.screenRadiusUsable.y * this.viewportRadiusUsable.y;
        }

        /// <summary>
        /// The usable viewport radius is first expressed in the target unit, then the screen length
        /// is scaled by it. A screen length equal to screenRadiusUsable therefore yields the usable
        /// radius in that unit.
        /// </summary>
        public void convertScreenToUnit(double vecX, double vecY, DocUnit toUnit, MathVec2 result)
        {
            double radiusX, radiusY;

            radiusX = DocUnits.convert(this.viewportRadiusUsable.x, DocUnit.pixel, toUnit);
            radiusY = DocUnits.convert(this.viewportRadiusUsable.y, DocUnit.pixel, toUnit);
            result.x = vecX / this.screenRadiusUsable.x * radiusX;
            result.y = vecY / this.screenRadiusUsable.y * radiusY;
        }

        public double convertScreenToUnitX(double vecX, DocUnit toUnit)
        {
            double radiusX;

            radiusX = DocUnits.convert(this.viewportRadiusUsable.x, DocUnit.pixel, toUnit);
            return vecX / this.screenRadiusUsable.x * radiusX;
        }

        public double convertScreenToUnitY(double vecY, DocUnit toUnit)
        {
            double radiusY;

            radiusY = DocUnits.convert(this.viewportRadiusUsable.y, DocUnit.pixel, toUnit);
            return vecY / this.screenRadiusUsable.y * radiusY;
        }

        /// <summary>
        /// This is the inverse of convertScreenToUnit. A zero converted radius would divide by
        /// zero.
        /// </summary>
        public void convertUnitToScreen(double vecX, double vecY, DocUnit fromUnit, MathVec2 result)
        {
            double radiusX, radiusY;

            radiusX = DocUnits.convert(this.viewportRadiusUsable.x, DocUnit.pixel, fromUnit);
            radiusY = DocUnits.convert(this.viewportRadiusUsable.y, DocUnit.pixel, fromUnit);
            result.x = vecX / radiusX * this.screenRadiusUsable.x;
            result.y = vecY / radiusY * this.screenRadiusUsable.y;
        }

        public double convertUnitToScreenX(double vecX, DocUnit fromUnit)
        {
            double radiusX;

            radiusX = DocUnits.convert(this.viewportRadiusUsable.x, DocUnit.pixel, fromUnit);
            return vecX / radiusX * this.screenRadiusUsable.x;
        }

        public double convertUnitToScreenY(double vecY, DocUnit fromUnit)
        {
            double radiusY;

            radiusY = DocUnits.convert(this.viewportRadiusUsable.y, DocUnit.pixel, fromUnit);
            return vecY / radiusY * this.screenRadiusUsable.y;
        }

        /// <summary>
        /// Maps a position rather than a length: the viewport center becomes screen origin 0, and
        /// the usable radius edges become plus or minus screenRadiusUsable.
        /// </summary>
        public void mapViewportToScreen(double locX, double locY, MathVec2 result)
        {
            result.x = (locX - this.viewportCenter.x) / this.viewportRadiusUsable.x * this.screenRadiusUsable.x;
            result.y = (locY - this.viewportCenter.y) / this.viewportRadiusUsable.y * this.screenRadiusUsable.y;
        }

        public double mapViewportToScreenX(double locX)
        {
            return (locX - this.viewportCenter.x) / this.viewportRadiusUsable.x * this.screenRadiusUsable.x;
        }

        public double mapViewportToScreenY(double locY)
        {
            return (locY - this.viewportCenter.y) / this.viewportRadiusUsable.y * this.screenRadiusUsable.y;
        }

        /// <summary>
        /// This is the inverse of mapViewportToScreen, adding the viewport center back after
        /// scaling.
        /// </summary>
        public void mapScreenToViewport(double locX, double locY, MathVec2 result)
        {
            result.x = locX / this.screenRadiusUsable.x * this.viewportRadiusUsable.x + this.viewportCenter.x;
            result.y = locY / this.screenRadiusUsable.y * this.viewportRadiusUsable.y + this.viewportCenter.y;
        }

        public double mapScreenToViewportX(double locX)
        {
            return locX / this.screenRadiusUsable.x * this.viewportRadiusUsable.x + this.viewportCenter.x;
        }

        public double mapScreenToViewportY(double locY)
        {
            return locY / this.screenRadiusUsable.y * this.viewportRadiusUsable.y + this.viewportCenter.y;
        }

        /// <summary>
        /// Tests against the original full viewport, not the usable one. A positive margin shrinks
        /// the accepted region on every side. The low edges are inclusive and the high edges are
        /// exclusive.
        /// </summary>
        public bool locationInViewport(double locX, double locY, double margin)
        {
            /* given a location in viewport units, determine whether it
             * lies within the (smaller) viewport allowed by the margins
             */

            if (locX < this.origViewportCenter.x - this.origViewportRadius.x + margin ||
                locX >= this.origViewportCenter.x + this.origViewportRadius.x - margin ||
                locY < this.origViewportCenter.y - this.origViewportRadius.y + margin ||
                locY >= this.origViewportCenter.y + this.origViewportRadius.y - margin)
            {
                return false;
            }
            return true;
        }

        public bool locationInViewport(MathVec2 loc, double margin)
        {
            /* return true if the given location is "inside"
             * the viewport.  (The resulting value of this function
             * is only valid if the information in loc.x and
             * loc.y are themselves valid.
             */

            if (loc.x < this.origViewportCenter.x - this.origViewportRadius.x + margin ||
                loc.x >= this.origViewportCenter.x + this.origViewportRadius.x - margin ||
                loc.y < this.origViewportCenter.y - this.origViewportRadius.y + margin ||
                loc.y >= this.origViewportCenter.y + this.origViewportRadius.y - margin)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves chaseScale toward screenScale by the fraction elapsedPow90 of the remaining gap
        /// each frame. Once the gap falls under 1e-5, it snaps exactly to the target so the
        /// animation ends. Returns true if anything visible changed.
        /// </summary>
        public bool processFrame(double elapsedTime,
            double elapsedPow80, double elapsedPow90)
        {
            bool visualsChanged = false;
            double distPow90 = 1.0d - elapsedPow90;
            double deltaPow90;

            deltaPow90 = this.screenScale - this.chaseScale;
            if (deltaPow90 != 0.0d)
            {
                // Without this snap, the exponential approach would never reach the target
                // exactly, and a redraw would be reported on every frame.
                if (deltaPow90 < 0.00001d && deltaPow90 > -0.00001d)
                {
                    this.chaseScale = this.screenScale;
                }
                else
                {
                    this.chaseScale += deltaPow90 * distPow90;
                }
                visualsChanged = true;
            }
            // activePage must be set before frames are processed, because it is dereferenced
            // without a null check.
            if (this.activePage.processFrame(elapsedTime,
                elapsedPow80, elapsedPow90))
            {
                visualsChanged = true;
            }
            return visualsChanged;
        }
    }
}
