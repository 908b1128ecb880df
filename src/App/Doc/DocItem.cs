using
    System;

namespace
    App.Doc
{
    using DocUnit = DocUnits.DocUnit;
    using Menus = App.Menus;
    using MathVec2 = Rendering.Mathe.MathVec2;

    /* ==========================================================================
     *
     * The DocItem class represents a single photo that is present on a "page".
     * ==========================================================================
     */

    class DocItem
    {
        /* Static class data
         */

        public const int kNumNodes = 8;
        /// <summary>
        /// These are direction bit flags for the eight resize nodes. 4 and 8 select the low and
        /// high X sides, and 1 and 2 select the low and high Y sides. The first four entries are
        /// corners and the last four are edge midpoints, matching getNodeLoc.
        /// </summary>
        public static int[] kNodeDirs = new int[]
        {
            4 | 1,
            4 | 2,
            8 | 2,
            8 | 1,
            4,
            8,
            1,
            2
        };

        /* Data for Move operation
         */

        public DocItem snapshot;

        /* Page that owns this object
         */

        public DocPage owner;

        /* The following data members keep track of the geometry
         * of an item, measured in the document's storage units.
         */

        public MathVec2 unitCenter;                // actual, possibly chasing values
        public MathVec2 unitRadius;
        public MathVec2 rotatedRadius;

        /* The following data members keep track of the geometry
         * of an item, measured in screen units.  These values
         * are computed from the above unit-based data.
         */

        public MathVec2 onscreenCenter;
        public MathVec2 onscreenRadius;

        /* Width-to-height ratio of the item's texture.
         */

        public double aspectRatio;

        /* The angle of rotation for this item.  All angles in the App
         * are measured in degrees.  "angle" holds the target value,
         * and "chaseAngle" holds the animated value that is actually
         * shown on the screen.
         */

        public double angle;
        public double chaseAngle;

        /* Horizontal and vertical flips are animated separately,
         * using chaseAngleY and chaseAngleX respectively, which
         * move towards 0 or 180 degrees.
         */

        public bool flipHorz;
        public bool flipVert;
        public double chaseAngleX;
        public double chaseAngleY;

        /* Flag that says whether or not this object is selected.
         */

        public bool selected;

        /* We retain an error message in case the texture
         * cannot be found
         */

        public string errorText = "";

        /* The textureIndex member refers to an entry in our
         * list of "active textures" known by class CoreTextures.
         */

        public int textureIndex;

        /* The texture width and height values are taken from the
         * texture once it is ready.
         */

        public int textureWidth, textureHeight;
		
        /* We keep a shadow of the onscreen center and radius in the
         * item data structure to help us detect when its geometry has
         * changed, so that a re-rendering can be scheduled.
         */

        private MathVec2 prevOnscreenCenter;
        private MathVec2 prevOnscreenRadius;

        /* Flag that keeps track of whether the texture is ready
         * and its dimensions are known.
         */

        bool textureReady;
		
        /// <summary>
        /// Writes into resultRadius only, leaving unitRadius untouched unless it is passed in as
        /// resultRadius. If aspectRatio is still 0 (texture not yet ready), the method returns
        /// without writing anything.
        /// </summary>
        private void getFitInBounds(MathVec2 resultRadius, MathVec2 usableRadius, bool rotatedBounds)
        {
            /* compute the vectors resulting from applying the given arguments
             * to the general Fit In Bounds algorithm, without modifying the
             * "real" item radius values.
             */

            double usableX, usableY;
            double ratioBasedOnX, ratioBasedOnY;

            if (this.aspectRatio == 0.0d)
            {
                return;
            }
            usableX = usableRadius.x;
            usableY = usableRadius.y;
            // When rotated, the bounding box of a (aspectRatio, 1) rectangle at this angle is
            // scaled so the box fits usableRadius. The limiting axis is the one with the smaller
            // ratio. resultRadius is used as scratch, so it may be the same object as usableRadius
            // only if usable values are read first, which this code does.
            if (rotatedBounds && this.angle != 0.0d)
            {
                // if valid angle, we use it to buffer tie item inside the defined margins
                resultRadius.getRotationBounds(this.aspectRatio, 1.0d, this.angle);
                ratioBasedOnX = usableX / resultRadius.x;
                ratioBasedOnY = usableY / resultRadius.y;
                if (ratioBasedOnX < ratioBasedOnY)
                {
                    resultRadius.x = ratioBasedOnX * this.aspectRatio;
                    resultRadius.y = ratioBasedOnX;
                }
                else
                {
                    resultRadius.x = ratioBasedOnY * this.aspectRatio;
                    resultRadius.y = ratioBasedOnY;
                }
            }
            else
            {
                // otherwise just fit the item in the rectangle
                ratioBasedOnX = usableX / this.aspectRatio;
                ratioBasedOnY = usableY;
                if (ratioBasedOnX < ratioBasedOnY)
                {
                    resultRadius.x = usableX;
                    resultRadius.y = ratioBasedOnX;
                }
                else
                {
                    resultRadius.x = ratioBasedOnY * this.aspectRatio;
                    resultRadius.y = ratioBasedOnY;
                }
            }
        }

        private void getFillBounds(MathVec2 resultRadius, MathVec2 usableRadius, bool rotatedBounds)
        {
            /* compute the vectors resulting from applying the given arguments
             * to the general Fill Bounds algorithm, without modifying the
             * "real" item radius values.
             */

            double usableX, usableY;
            double ratioBasedOnX, ratioBasedOnY;

            if (this.aspectRatio == 0.0d)
            {
                return;
            }
            usableX = usableRadius.x;
            usableY = usableRadius.y;
            // Fill chooses the larger ratio, so the rotated box covers usableRadius on both axes
            // and overflows on one of them.
            if (rotatedBounds && this.angle != 0.0d)
            {
                // if valid angle, we use it to buffer tie item inside the defined margins
                resultRadius.getRotationBounds(this.aspectRatio, 1.0d, this.angle);
                ratioBasedOnX = usableX / resultRadius.x;
                ratioBasedOnY = usableY / resultRadius.y;
                if (ratioBasedOnX > ratioBasedOnY)
                {
                    resultRadius.x = ratioBasedOnX * this.aspectRatio;
                    resultRadius.y = ratioBasedOnX;
                }
                else
                {
                    resultRadius.x = ratioBasedOnY * this.aspectRatio;
                    resultRadius.y = ratioBasedOnY;
                }
            }
            else
            {
                // otherwise just fill the rectangle with the item
                ratioBasedOnX = usableX / this.aspectRatio;
                ratioBasedOnY = usableY;
                if (ratioBasedOnX > ratioBasedOnY)
                {
                    resultRadius.x = usableX;
                    resultRadius.y = ratioBasedOnX;
                }
                else
                {
                    resultRadius.x = ratioBasedOnY * this.aspectRatio;
                    resultRadius.y = ratioBasedOnY;
                }
            }
        }

        public DocItem(DocPage owner)
        {
            this.snapshot = null;
            this.owner = owner;
            this.unitCenter = new MathVec2();
            this.unitRadius = new MathVec2();
            this.rotatedRadius = new MathVec2();
            this.onscreenCenter = new MathVec2();
            this.onscreenRadius = new MathVec2();
            this.aspectRatio = 0.0d;
            this.angle = 0.0d;
            this.chaseAngle = 0.0d;
            this.chaseAngleX = 0.0d;
            this.chaseAngleY = 0.0d;
            this.flipHorz = false;
            this.flipVert = false;
            this.selected = false;
            this.prevOnscreenCenter = new MathVec2();
            this.prevOnscreenRadius = new MathVec2();
            this.textureIndex = -1;
            this.textureWidth = 0;
            this.textureHeight = 0;
            this.textureReady = false;
        }

        public void dispose()
        {
            // Dispose of the snapshot data, if any
            if (this.snapshot != null)
            {
                this.snapshot.dispose();
                this.snapshot = null;
            }

            // Dispose of the active data, if any
            if (this.unitCenter != null)
            {
                this.unitCenter = null;
            }
            if (this.unitRadius != null)
            {
                this.unitRadius = null;
            }
            if (this.rotatedRadius != null)
            {
                this.rotatedRadius = null;
            }
            if (this.onscreenCenter != null)
            {
                this.onscreenCenter = null;
            }
            if (this.onscreenRadius != null)
            {
                this.onscreenRadius = null;
            }
            if (this.prevOnscreenCenter != null)
            {
                this.prevOnscreenCenter = null;
            }
            if (this.prevOnscreenRadius != null)
            {
                this.prevOnscreenRadius = null;
            }
            this.owner = null;
        }

        /// <summary>
        /// Despite its name, this copies from target into this. Chase angles are copied only on
        /// request, so restoring a snapshot can leave an animation running toward the restored
        /// target. selected, owner and snapshot are not copied.
        /// </summary>
        public void copy(DocItem target, bool copyChaseValues)
        {
            this.unitCenter.copy(target.unitCenter);
            this.unitRadius.copy(target.unitRadius);
            this.rotatedRadius.copy(target.rotatedRadius);
            this.aspectRatio = target.aspectRatio;
            this.angle = target.angle;
            this.flipHorz = target.flipHorz;
            this.flipVert = target.flipVert;
            if (copyChaseValues)
            {
                this.chaseAngle = target.chaseAngle;
                this.chaseAngleX = target.chaseAngleX;
                this.chaseAngleY = target.chaseAngleY;
            }
            this.errorText = target.errorText;
            this.textureIndex = target.textureIndex;
            this.textureWidth = target.textureWidth;
            this.textureHeight = target.textureHeight;
            this.textureReady = target.textureReady;
            this.computeScreenDimenions();
        }

        /// <summary>
        /// The snapshot is reused across operations rather than reallocated, and it records the
        /// chase values as they are now.
        /// </summary>
        public void takeSnapshot()
        {
            if (this.snapshot == null)
            {
                this.snapshot = new DocItem(this.owner);
            }
            this.snapshot.copy(this, true);
        }

        public void restoreSnapshot(bool restoreChaseValues)
        {
            if (this.snapshot != null)
            {
                this.copy(this.snapshot, restoreChaseValues);
            }
        }

        /// <summary>
        /// Resizes while keeping the anchor point (in item-local, unrotated units) fixed on the
        /// page. The anchor's displacement caused by scaling is rotated into page space and
        /// subtracted from the center. For example, at angle 0, radius 2 to 3 with anchor x=-2
        /// gives a displacement of -1, so the center moves by +1 and the left edge stays put. A
        /// zero current radius divides by zero.
        /// </summary>
        public void setItemRadius(double radiusX, double radiusY, MathVec2 anchor)
        {
            MathVec2 locRotate = new MathVec2(
                anchor.x / this.unitRadius.x * radiusX - anchor.x,
                anchor.y / this.unitRadius.y * radiusY - anchor.y
            );
            locRotate.rotateDegrees(this.angle);
            this.unitCenter.x -= locRotate.x;
            this.unitCenter.y -= locRotate.y;
            this.unitRadius.x = radiusX;
            this.unitRadius.y = radiusY;
            // rotatedRadius must be recomputed after any radius change, and the angle is reapplied
            // without animation for that.
            this.setAngle(this.angle, false);
            this.computeScreenDimenions();			
        }

        public void setItemRadius(double radiusX, double radiusY, DocUnit unit)
        {
            // Converts from the given unit into the document's storage unit. The center is left
            // unchanged, so the item resizes about its center.
            this.unitRadius.x = DocUnits.convert(radiusX, unit, this.owner.owner.unitStorage);
            this.unitRadius.y = DocUnits.convert(radiusY, unit, this.owner.owner.unitStorage);
            this.setAngle(this.angle, false);
            this.computeScreenDimenions();
        }

        /// <summary>
        /// Both center and radius are scaled by the animated chaseScale, so these values change
        /// during zoom animation even when unit geometry does not.
        /// </summary>
        public void computeScreenDimenions()
        {
            this.owner.owner.convertUnitToScreen(
                this.unitCenter.x,
                this.unitCenter.y,
                this.owner.owner.unitStorage,
                this.onscreenCenter);
            this.onscreenCenter.x *= this.owner.owner.chaseScale;
            this.onscreenCenter.y *= this.owner.owner.chaseScale;
            this.owner.owner.convertUnitToScreen(
                this.unitRadius.x,
                this.unitRadius.y,
                this.owner.owner.unitStorage,
                this.onscreenRadius);
            this.onscreenRadius.x *= this.owner.owner.chaseScale;
            this.onscreenRadius.y *= this.owner.owner.chaseScale;
        }

        public void setAngle(double angleInDegrees, bool animate)
        {
            double a, b, c, d;

            this.angle = angleInDegrees;
            if (!animate)
            {
                this.chaseAngle = this.angle;
            }

            /* It is better to use the results of two rotations to determine the value
             * of the "rotatedRadius" vector: one for each item corner for our x-axis and
             * one for each item corner for our y-axis.  Then we choose whichever results
             * in the larger bounding box.
             */

            this.rotatedRadius.rotateDegrees(this.unitRadius.x, this.unitRadius.y, this.angle);
            a = (this.rotatedRadius.x < 0.0d) ? -(this.rotatedRadius.x) : this.rotatedRadius.x;
            b = (this.rotatedRadius.y < 0.0d) ? -(this.rotatedRadius.y) : this.rotatedRadius.y;
            this.rotatedRadius.rotateDegrees(this.unitRadius.x, -(this.unitRadius.y), this.angle);
            c = (this.rotatedRadius.x < 0.0d) ? -(this.rotatedRadius.x) : this.rotatedRadius.x;
            d = (this.rotatedRadius.y < 0.0d) ? -(this.rotatedRadius.y) : this.rotatedRadius.y;
            this.rotatedRadius.x = (a > c) ? a : c;
            this.rotatedRadius.y = (b > d) ? b : d;
        }

        public void setFlipHorz(bool flipHorz, bool animate)
        {
            this.flipHorz = flipHorz;
            if (!animate)
            {
                // A horizontal flip is animated through chaseAngleY and a vertical flip through
                // chaseAngleX, because a horizontal mirror is a turn about the Y axis.
                this.chaseAngleY = flipHorz ? 180.0d : 0.0d;
            }
        }

        public void setFlipVert(bool flipVert, bool animate)
        {
            this.flipVert = flipVert;
            if (!animate)
            {
                this.chaseAngleX = flipVert ? 180.0d : 0.0d;
            }
        }

        public void rotatedAspectRatio(MathVec2 rotatedAspect, double angleInDegrees)
        {
            rotatedAspect.getRotationBounds(this.aspectRatio, 1.0d, angleInDegrees);
        }

        /// <summary>
        /// Replaces unitRadius in place and keeps the center. This does nothing until aspectRatio
        /// is known.
        /// </summary>
        public void fitInBounds(MathVec2 usableRadius, bool rotatedBounds)
        {
            if (this.aspectRatio == 0.0d)
            {
                return;
            }
            this.getFitInBounds(this.unitRadius, usableRadius, rotatedBounds);
            this.setAngle(this.angle, false);
        }

        public void fillBounds(MathVec2 usableRadius, bool rotatedBounds)
        {
            if (this.aspectRatio == 0.0d)
            {
                return;
            }
            this.getFillBounds(this.unitRadius, usableRadius, rotatedBounds);
            this.setAngle(this.angle, false);
        }

        /// <summary>
        /// Reports a preset only if the center matches the margin or page center and the radius
        /// matches the fit or fill result, within a tolerance of 1e-5 to absorb rounding. Margins
        /// are checked before the page, so if both match, the margin preset wins.
        /// </summary>
        public Menus.MenuPictureSize.Values getPictureSize()
        {
            MathVec2 bounding = new MathVec2();
            // roundoff tolerance
            double tolerance = 0.00001d;
            bool sameMargins, samePage;

            this.owner.getMarginCenter(bounding, false);
            sameMargins = this.unitCenter.isSameAs(bounding, tolerance);
            this.owner.getMarginCenter(bounding, true);
            samePage = this.unitCenter.isSameAs(bounding, tolerance);
            if (sameMargins)
            {
                this.owner.getMarginRadius(bounding, false);
                // bounding serves as both input and output, so the margin radius must be fetched
                // again before the fill test.
                this.getFitInBounds(bounding, bounding, true);
                if (this.unitRadius.isSameAs(bounding, tolerance))
                {
                    return (Menus.MenuPictureSize.Values.fitInMargins);
                }
                this.owner.getMarginRadius(bounding, false);
                this.getFillBounds(bounding, bounding, true);
                if (this.unitRadius.isSameAs(bounding, tolerance))
                {
                    return (Menus.MenuPictureSize.Values.fillMargins);
                }
            }
            if (samePage)
            {
                this.owner.getMarginRadius(bounding, true);
                this.getFitInBounds(bounding, bounding, true);
                if (this.unitRadius.isSameAs(bounding, tolerance))
                {
                    return (Menus.MenuPictureSize.Values.fitInPage);
                }
                this.owner.getMarginRadius(bounding, true);
                this.getFillBounds(bounding, bounding, true);
                if (this.unitRadius.isSameAs(bounding, tolerance))
                {
                    return (Menus.MenuPictureSize.Values.fillPage);
                }
            }
            return (Menus.MenuPictureSize.Values.custom);
        }

        public void setPictureSize(Menus.MenuPictureSize.Values pictureSize)
        {
            MathVec2 bounding = new MathVec2();
            bool isFillOp, isPageOp;

            // custom leaves the item as it is. Every other preset recenters the item on the margin
            // or page center before resizing.
            if (pictureSize == Menus.MenuPictureSize.Values.custom)
            {
                return;
            }
            isFillOp = (pictureSize == Menus.MenuPictureSize.Values.fillMargins || pictureSize == Menus.MenuPictureSize.Values.fillPage);
            isPageOp = (pictureSize == Menus.MenuPictureSize.Values.fitInPage || pictureSize == Menus.MenuPictureSize.Values.fillPage);
            this.owner.getMarginRadius(bounding, isPageOp);
            this.owner.getMarginCenter(this.unitCenter, isPageOp);
            if (isFillOp)
            {
                this.fillBounds(bounding, true);
            }
            else
            {
                this.fitInBounds(bounding, true);
            }
        }

        /// <summary>
        /// Sizes the item so one texture pixel equals one viewport pixel. The result depends on
        /// texture dimensions, so it should only be used once the texture is ready.
        /// </summary>
        public void matchScreenDPI(bool setZeroCenter)
        {
            // force the image size to match the DPI of the screen
            this.owner.owner.convertViewportToUnit(
                this.textureWidth / 2.0d,
                this.textureHeight / 2.0d,
                this.owner.owner.unitStorage,
                this.unitRadius
            );
            if (setZeroCenter)
            {
                this.unitCenter.x = 0.0d;
                this.unitCenter.y = 0.0d;
            }
            setAngle(this.angle, false);
        }

        /// <summary>
        /// Snapping is tried per axis on the center first, then the high edge, then the low edge,
        /// and the first one that moves wins. The offset is applied to the center so the whole item
        /// shifts. Edges use rotatedRadius, so rotated items snap by their bounding box. Returns
        /// false when neither axis moves.
        /// </summary>
        public bool snapLocation(double snapRadius)
        {
            double locX, snapX, locY, snapY;

            locX = this.unitCenter.x;
            snapX = this.owner.snapLocX(locX, snapRadius);
            if (snapX == locX)
            {
                locX = this.unitCenter.x + this.rotatedRadius.x;
                snapX = this.owner.snapLocX(locX, snapRadius);
                if (snapX == locX)
                {
                    locX = this.unitCenter.x - this.rotatedRadius.x;
                    snapX = this.owner.snapLocX(locX, snapRadius);
                }
            }

            locY = this.unitCenter.y;
            snapY = this.owner.snapLocY(locY, snapRadius);
            if (snapY == locY)
            {
                locY = this.unitCenter.y + this.rotatedRadius.y;
                snapY = this.owner.snapLocY(locY, snapRadius);
                if (snapY == locY)
                {
                    locY = this.unitCenter.y - this.rotatedRadius.y;
                    snapY = this.owner.snapLocY(locY, snapRadius);
                }
            }

            snapX -= locX;
            snapY -= locY;
            if (snapX == 0.0d && snapY == 0.0d)
            {
                return (false);
            }

            this.unitCenter.x += snapX;
            this.unitCenter.y += snapY;

            return (true);
        }

        /// <summary>
        /// The result is relative to the item center and unrotated by the animated angle. When
        /// useSnapshot is set, a snapshot must exist. The chaseScale division is done before the
        /// unit conversion because onscreen values already include that scale.
        /// </summary>
        public void screenToItem(MathVec2 screenLoc, MathVec2 itemLoc, bool convertToUnits, bool useSnapshot)
        {
            // Convert to a raw, unscaled location (which mostly matters for deltas)
            this.owner.screenToPage(screenLoc, itemLoc, false, useSnapshot);

            // We go from page logic: [0,0 to pageW,pageH] to Item logic: [-width/2,-height/2 to width/2,height/2]
            if (useSnapshot)
            {
                itemLoc.x -= this.snapshot.onscreenCenter.x;
                itemLoc.y -= this.snapshot.onscreenCenter.y;
            }
            else
            {
                itemLoc.x -= this.onscreenCenter.x;
                itemLoc.y -= this.onscreenCenter.y;
            }

            // Undo rotations so that the item faces straight up
            if (this.chaseAngle != 0.0d)
            {
                itemLoc.rotateDegrees(-this.chaseAngle);
            }

            // Scale it into unit-space (scale does not animate here)
            if (convertToUnits)
            {
                itemLoc.x = itemLoc.x / this.owner.owner.chaseScale;
                itemLoc.y = itemLoc.y / this.owner.owner.chaseScale;
                this.owner.owner.convertScreenToUnit(
                    itemLoc.x, 
                    itemLoc.y, 
                    this.owner.owner.unitStorage, 
                    itemLoc
                );
            }
        }

        /// <summary>
        /// With screenCoords set, itemLoc is already in scaled screen space. Otherwise it is in
        /// storage units. The rotation uses chaseAngle so nodes follow the displayed animation.
        /// </summary>
        public void itemToScreen(MathVec2 itemLoc, MathVec2 screenLoc, bool screenCoords)
        {
            // Scale it into screen-space (scale does not animate here)
            if (screenCoords)
            {
                screenLoc.copy(itemLoc);
            }
            else
            {
                this.owner.owner.convertUnitToScreen(
                    itemLoc.x,
                    itemLoc.y,
                    this.owner.owner.unitStorage,
                    screenLoc
                );
                screenLoc.x *= this.owner.owner.chaseScale;
                screenLoc.y *= this.owner.owner.chaseScale;
            }

            // Apply the item's rotation
            if (this.chaseAngle != 0.0d)
            {
                screenLoc.rotateDegrees(this.chaseAngle);
            }

            // We go from Item logic: [-width/2,-height/2 to width/2,height/2] to page logic: [0,0 to pageW,pageH]
            screenLoc.x += this.onscreenCenter.x;
            screenLoc.y += this.onscreenCenter.y;

            // Convert the page location to screen-space
            this.owner.pageToScreen(screenLoc, screenLoc, true);
        }

        /// <summary>
        /// Works in storage units and uses the target angle rather than chaseAngle, unlike
        /// screenToItem.
        /// </summary>
        public void pageToItem(MathVec2 pageLoc, MathVec2 itemLoc, bool useSnapshot)
        {
            // We go from page logic: [0, 0 to pageW, pageH] to Item logic: [-width/2, -height/2 to width/2, height/2]
            if (useSnapshot)
            {
                itemLoc.x = pageLoc.x - this.snapshot.unitCenter.x;
                itemLoc.y = pageLoc.y - this.snapshot.unitCenter.y;

                // Undo rotations so that the item faces upright
                if (this.snapshot.angle != 0.0d)
                {
                    itemLoc.rotateDegrees(-this.snapshot.angle);
                }
            }
            else
            {
                itemLoc.x = pageLoc.x - this.unitCenter.x;
                itemLoc.y = pageLoc.y - this.unitCenter.y;

                // Undo rotations so that the item faces upright
                if (this.angle != 0.0d)
                {
                    itemLoc.rotateDegrees(-this.angle);
                }
            }
        }

        public void itemToPage(MathVec2 itemLoc, MathVec2 pageLoc)
        {
            // The item radius and center values are already in... page units
            if (this.angle != 0.0d)
            {
                // pageLoc may be the same object as itemLoc only in the rotated path if
                // rotateDegrees reads its source first. The center is added after rotation.
                pageLoc.rotateDegrees(itemLoc, this.angle);
            }
            else
            {
                pageLoc.copy(itemLoc);
            }
            pageLoc.x += this.unitCenter.x;
            pageLoc.y += this.unitCenter.y;
        }

        public bool pointInItem(MathVec2 screenLoc)
        {
            // Converts from screen space to item local space (e.g. has width, height)
            MathVec2 itemLoc = new MathVec2();
            // Tests in unrotated item space, so a rotated item is hit-tested by its true outline,
            // not its bounding box. Low edges are inclusive and high edges are exclusive.
            this.screenToItem(screenLoc, itemLoc, false, false);

            // When an axis is flipped and image aspect changes, the radius will become -width/height
            double w, h;
            if (this.onscreenRadius.x < 0.0d) w = -this.onscreenRadius.x; else w = this.onscreenRadius.x;
            if (this.onscreenRadius.y < 0.0d) h = -this.onscreenRadius.y; else h = this.onscreenRadius.y;

            // Return if it is within the image bounds
            if (itemLoc.x < -w || itemLoc.x >= w || itemLoc.y < -h || itemLoc.y >= h)
                return false;
            return true;
        }

        /// <summary>
        /// Direction uses the kNodeDirs bits. expandRadius pushes the node outward away from the
        /// center, keeping the radius's sign when it is negative.
        /// </summary>
        public void getNodeLoc(int direction, MathVec2 nodeLoc, double expandRadius, bool mapToScreen)
        {
            // Compute the node offset from the item center
            if ((direction & 4) != 0)
                nodeLoc.x = -(this.onscreenRadius.x + (this.onscreenRadius.x < 0.0d ? -expandRadius : expandRadius));
            else if ((direction & 8) != 0)
                nodeLoc.x = this.onscreenRadius.x + (this.onscreenRadius.x < 0.0d ? -expandRadius : expandRadius);
            else
                nodeLoc.x = 0;
            if ((direction & 1) != 0)
                nodeLoc.y = -(this.onscreenRadius.y + (this.onscreenRadius.y < 0.0d ? -expandRadius : expandRadius));
            else if ((direction & 2) != 0)
                nodeLoc.y = this.onscreenRadius.y + (this.onscreenRadius.y < 0.0d ? -expandRadius : expandRadius);
            else
                nodeLoc.y = 0;

            // Convert to screen space
            if (mapToScreen)
                this.itemToScreen(nodeLoc, nodeLoc, true);
        }
		
        public void setTexture(int textureIndex)
        {
            // if the texture index is actually being changed, update our state to reflect that
            if (textureIndex != this.textureIndex)
            {
                this.textureIndex = textureIndex;
                this.textureReady = false;
            }
        }

        public bool textureIsReady(bool refresh)
        {
            Rendering.Core.CoreTextures.textureState textureState;
            Rendering.Platform.MyTexture mainTexture;

            /* This function returns true if the OpenGL subsystem has been able to establish
             * a texture for the image file associated with this DocItem.  Until that happens,
             * we return false.  Some textures are not immediately available, and we must wait
             * until the app event loop has had a chance to run a bit before they become
             * available.
             */

            if (this.textureReady || !refresh)
            {
                return (this.textureReady);
            }
            textureState = Rendering.Core.CoreTextures.getState(this.textureIndex);
            // A negative index skips the wait and falls through to the texture lookup.
            if ((this.textureIndex >= 0) &&
                (textureState != Rendering.Core.CoreTextures.textureState.readyToRender) &&
                (textureState != Rendering.Core.CoreTextures.textureState.failed))
            {
                return false;
            }
            mainTexture = Rendering.Core.CoreTextures.getTexture(this.textureIndex);
            if (mainTexture != null)
            {
                this.textureWidth = mainTexture.specWidth;
                this.textureHeight = mainTexture.specHeight;
                this.aspectRatio = (double)this.textureWidth / (double)this.textureHeight;
                this.errorText = "";
            }
            else
            {
                this.textureWidth = 256;
                this.textureHeight = 256;
                this.aspectRatio = 1.0d;
                this.errorText = Rendering.Core.CoreTextures.getStateText(this.textureIndex);
                if (this.errorText.Length == 0)
                {
                    this.errorText = "Failed.";
                }
            }
            this.textureReady = true;
            return (true);
        }

        /// <summary>
        /// This never polls the texture, so it reports false until some textureIsReady(true) call
        /// has completed.
        /// </summary>
        public bool hasFailed()
        {
            if (!this.textureIsReady(false))
            {
                return false;
            }
            return (this.errorText.Length != 0);
        }
		
        /* This function is the "render loop" for this object.  It computes any
         * animation steps inherent in the item, and schedules a re-rendering if
         * needed to match the end target geometries.
         */

        public bool processFrame(double elapsedTime, double elapsedPow80, double elapsedPow90)
        {
            bool visualsChanged = false;
            double target;
            double distPow80 = 1.0d - elapsedPow80;
            double distPow90 = 1.0d - elapsedPow90;
            double deltaPow80, deltaPow90;

            /* First update the onscreen shadow values
             */

            if (this.prevOnscreenCenter.x != this.onscreenCenter.x ||
                this.prevOnscreenCenter.y != this.onscreenCenter.y)
            {
                this.prevOnscreenCenter.copy(this.onscreenCenter);
                visualsChanged = true;
            }
            if (this.prevOnscreenRadius.x != this.onscreenRadius.x ||
                this.prevOnscreenRadius.y != this.onscreenRadius.y)
            {
                this.prevOnscreenRadius.copy(this.onscreenRadius);
                visualsChanged = true;
            }

            /* Next update the flip angles.  Care is taken to make sure we
             * only act as transitions are still visible.  We wait until the
             * deltas have gone down below a minimum threshold before we
             * finally settle on the destination value.
             */

            target = this.flipVert ? 180.0d : 0.0d;
            deltaPow90 = target - this.chaseAngleX;
            if (deltaPow90 != 0.0d)
            {
                if (deltaPow90 < 0.00001d && deltaPow90 > -0.00001d)
                {
                    this.chaseAngleX = target;
                }
                else
                {
                    this.chaseAngleX += deltaPow90 * distPow90;
                }
                visualsChanged = true;
            }

            target = this.flipHorz ? 180.0d : 0.0d;
            deltaPow90 = target - this.chaseAngleY;
            if (deltaPow90 != 0.0d)
            {
                if (deltaPow90 < 0.00001d && deltaPow90 > -0.00001d)
                {
                    this.chaseAngleY = target;
                }
                else
                {
                    this.chaseAngleY += deltaPow90 * distPow90;
                }
                visualsChanged = true;
            }

            /* Next update the positional angle.  Care is taken to make sure we
             * only act as transitions are still visible.  We wait until the
             * deltas have gone down below a minimum threshold before we
             * finally settle on the destination value. 
             */

            deltaPow80 = this.angle - this.chaseAngle;
            if (deltaPow80 != 0.0d)
            {
                if (deltaPow80 < 0.00001d && deltaPow80 > -0.00001d)
                {
                    this.chaseAngle = this.angle;
                }
                else
                {
                    this.chaseAngle += deltaPow80 * distPow80;
                }
                visualsChanged = true;
            }
            return (visualsChanged);
        }
    }
}
