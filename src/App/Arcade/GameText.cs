/*
 * Builds 3D text as tube meshes: each supported letter is assembled from torus arcs and cylinders
 * measured in one unit, glyphs are placed left to right with spacing and kerning, each line is
 * centred horizontally and the block of lines is centred vertically. setText must run first; it
 * rebuilds modelText, plus a thicker translucent modelGlow when glowing is set, and rewrites
 * fullRadiusX and fullRadiusY. addArcadeTrimmings then reads those extents to frame the text with
 * an arch and coloured bars held in three extra materials. render restyles every material from
 * opacity and dimmed on each call before drawing, and with disconnected set the strokes stop short
 * of each other so joints show small gaps.
 */
using System;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Model;
using Rendering.Shapes;

namespace App.Arcade
{
    /// <summary>
    /// The constructor fixes the colour and the glowing and disconnected modes; every size below is
    /// derived from lineRadius, so changing it rescales strokes, spacing and line height together.
    /// </summary>
    class GameText
    {

        /// <summary>
        /// Stays null until setText; holds the solid text mesh with the text material first, and
        /// after addArcadeTrimmings also the trim groups that use materials 1 to 3.
        /// </summary>
        public MdlModel modelText;
        /// <summary>
        /// Built only when glowing is set: the same text with tubes twice lineRadius and a
        /// translucent laser-shader material with depth suppressed; render draws it after modelText
        /// and skips it when dimmed.
        /// </summary>
        public MdlModel modelGlow;
        /// <summary>
        /// Half the width of the widest line as measured by the latest newTextModel call, including
        /// a tubeRadius margin at each end of a line. When glowing, the glow model is built second,
        /// so this holds its wider margins (2 × lineRadius rather than 0.75 × lineRadius).
        /// </summary>
        public double fullRadiusX;
        /// <summary>
        /// Half the height of the text block: 0.5 for one line plus half of lineSpacing for each
        /// newline, so two lines give 0.5 + 1.0975 / 2 = 1.04875.
        /// </summary>
        public double fullRadiusY;

        /// <summary>
        /// The unit r for glyph geometry: full-height strokes run from -1.5r to 1.5r and most
        /// glyphs have a half-width of r.
        /// </summary>
        public double torusRadius;
        /// <summary>
        /// Stroke tube radius for plain text; setText uses 0.75 and 2.0 times it for the solid and
        /// glow models when glowing. It is also the base for the disconnected gap and the character
        /// spacing.
        /// </summary>
        public double lineRadius;

        /// <summary>
        /// When set, setText builds both models, and the solid text and trim materials get emission
        /// at half their diffuse colour.
        /// </summary>
        public bool glowing;
        /// <summary>
        /// When set, createCharMesh shortens or splits strokes where they would meet so each glyph
        /// shows gaps; render also skips its two-pass path for translucent text.
        /// </summary>
        public bool disconnected;

        /// <summary>
        /// Gap added between neighbouring glyphs in a line, before kerning is subtracted.
        /// </summary>
        private double charSpacing;
        /// <summary>
        /// Vertical distance between the centres of consecutive lines.
        /// </summary>
        private double lineSpacing;

        /// <summary>
        /// Arc density: segment counts are this value per 45 degrees of arc, so a 180-degree arc
        /// gets 24 segments and a 90-degree arc 12.
        /// </summary>
        private int intervalsPer45;
        /// <summary>
        /// Segments around each tube's cross-section.
        /// </summary>
        private int intervalsTube;
        /// <summary>
        /// Segments used for each round end cap.
        /// </summary>
        private int intervalsCap;

        /// <summary>
        /// Diffuse and ambient colour of the text material, applied in newTextModel.
        /// </summary>
        private float colorR;
        private float colorG;
        private float colorB;

        public GameText(float colorR, float colorG, float colorB, bool glowing, bool disconnected)
        {
            this.modelText = null;
            this.modelGlow = null;
            this.fullRadiusX = 0.0;
            this.fullRadiusY = 0.0;
            this.colorR = colorR;
            this.colorG = colorG;
            this.colorB = colorB;
            this.glowing = glowing;
            this.disconnected = disconnected;
            this.lineRadius = 0.065;
            // Sized so glyphs fill a unit height: (0.5 - 0.065) / 1.5 = 0.29, so a 3r stroke
            // centred on 0 reaches ±0.435 and with its tube radius ±0.5, the firstRadiusY that
            // newTextModel starts from.
            this.torusRadius = (0.5 - this.lineRadius) / 1.5;
            // 0.065 × 3.5 = 0.2275.
            this.charSpacing = (this.lineRadius * 3.5);
            // One full glyph height (3r = 0.87) plus one character gap: 1.0975.
            this.lineSpacing = (this.torusRadius * 3.0) + this.charSpacing;
            this.intervalsPer45 = 6;
            this.intervalsTube = 18;
            // 12 segments, the same density as a 90-degree arc.
            this.intervalsCap = this.intervalsPer45 * 2;
        }

        /// <summary>
        /// Merges the strokes of one glyph, centred on the origin, into theShape and returns its
        /// half-width; newTextModel moves the shape into place. Upper and lower case share a glyph.
        /// A character with no branch, such as a space, adds no geometry but still returns
        /// torusRadius, so it takes the width of a normal glyph. Pieces overlap where strokes join,
        /// and free ends, plus the cut ends in disconnected mode, get round caps.
        /// </summary>
        private double createCharMesh(ShapeCore theShape, char theChar, double tubeRadius)
        {
            ShapeCore tempShape;
            ShapeCylinder tempCylinder;
            // Half-width handed back to the caller; I, the apostrophe, M and W set their own.
            double widthChar = this.torusRadius;
            bool debug = false;
            // Length of the gap cut into strokes in disconnected mode; it has nothing to do with
            // the glowing flag or the glow model.
            double glow;
            double angleOffset;
            double angleTotal;
            double angleCap;
            double angleStart;
            int startInterval;
            int totalInterval;
            int capInterval;

            glow = 0.0;
            if (this.disconnected)
            {
                // 2.2 × 0.065 = 0.143 between stroke centre lines, a little more than twice
                // lineRadius (0.13), so capped ends of plain-thickness strokes stop just short of
                // the stroke they would join.
                glow = this.lineRadius * 2.2;
            }
            // Half the gap: a bar shortened by glow and moved by glow / 2 keeps one end in place
            // and pulls the other back by the whole gap.
            angleOffset = glow / 2.0;

            angleTotal = 0.0;
            angleCap = 0.0;
            angleStart = 0.0;
            if (this.disconnected)
            {
                // End angles in degrees used to stop curves short of a joint in disconnected mode:
                // angleTotal for K, Q and X, angleCap for R, and angleStart for B, M and W.
                angleTotal = 45.0;
                angleCap = 50.0;
                angleStart = 55.0;
            }
            // Turned into segment counts at intervalsPer45 per 45 degrees and rounded: 6 × 45 / 45
            // + 0.5 gives 6, while 6 × 50 / 45 + 0.5 and 6 × 55 / 45 + 0.5 both truncate to 7.
            // When not disconnected all three are 0, so arcs keep their full counts and angles.
            totalInterval = (int)(this.intervalsPer45 * angleTotal / 45.0 + 0.5);
            capInterval = (int)(this.intervalsPer45 * angleCap / 45.0 + 0.5);
            startInterval = (int)(this.intervalsPer45 * angleStart / 45.0 + 0.5);

            // A: a half ring of radius r across the top, centred r/2 up, two legs from -1.5r to
            // 0.5r at x = ±r meeting its ends, and a crossbar at y = 0.
            if (theChar == 'A' || theChar == 'a')
            {
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 0.0, 180.0, debug);
                tempShape.offset(0.0, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(-this.torusRadius, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempCylinder, true);
                // The crossbar is 2r - 2 × glow long, so in disconnected mode each end stops 0.143
                // short of a leg and both ends are capped; otherwise it spans leg to leg.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 2.0 - glow * 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                }
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'B' || theChar == 'b')
            {
                // B: two right-facing bowls of radius 0.75r shifted r/4 right, so their outer edge
                // is at x = r; the upper one spans y from 0 to 1.5r.
                tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -90.0, 90.0, debug);
                tempShape.offset(this.torusRadius / 4.0, this.torusRadius * 0.75, 0.0);
                theShape.merge(tempShape, true);
                // Top bar of length 1.25r - glow centred at -0.375r + glow / 2: it runs from the
                // bowl's end at x = r/4 back to -r + glow, reaching the stem at x = -r when glow
                // is 0 and stopping 0.143 short of it otherwise.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * -0.375 + angleOffset, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                // The middle bar, shared by both bowls, gets a cap at its stem end only in
                // disconnected mode.
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                }
                tempCylinder.offset(this.torusRadius * -0.375 + angleOffset, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                // The stem runs the full height at x = -r; its second cap is added only when
                // disconnected.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                }
                tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                // In disconnected mode the lower bowl ends at 90 - 55 = 35 degrees instead of 90,
                // with 24 - 7 = 17 segments and a round cap at that end, leaving a gap below the
                // middle bar.
                if (this.disconnected)
                {
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4 - startInterval, this.intervalsTube, -90.0, 90.0 - angleStart, ShapeCore.ShapeCaps.none, ShapeCore.ShapeCaps.roundFull, debug);
                }
                else
                {
                    tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4 - startInterval, this.intervalsTube, -90.0, 90.0 - angleStart, debug);
                }
                // Centred 0.75r below the origin, so this bowl spans y from -1.5r to 0.
                tempShape.offset(this.torusRadius / 4.0, this.torusRadius * -0.75, 0.0);
                theShape.merge(tempShape, true);
                // Bottom bar at y = -1.5r, built like the top bar.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * -0.375 + angleOffset, this.torusRadius * -1.5, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'C' || theChar == 'c')
            {
                // C: the left half of a ring of radius 1.5r, shifted r/2 right so its leftmost
                // point is at x = -r and its ends are at (r/2, ±1.5r).
                tempShape = new ShapeTorus(this.torusRadius * 1.5, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 90.0, 270.0, debug);
                tempShape.offset(this.torusRadius / 2.0, 0.0, 0.0);
                theShape.merge(tempShape, true);
                // Spurs of length r/2 from x = r/2 to r continue the ring's ends and are capped at
                // their free ends.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius * 0.75, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius * 0.75, this.torusRadius * -1.5, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'D' || theChar == 'd')
            {
                // Picks where to cut the D's gap. The spurs are only r/2 long, so if glow were
                // more than r/2 shortening them by glow would give a negative length; in that case
                // the stem is shortened by glow at each end instead and the spurs keep their full
                // length.
                if (this.torusRadius / 2.0 < glow)
                {
                    // Right half of a ring of radius 1.5r, shifted r/2 left so its rightmost point
                    // is at x = r.
                    tempShape = new ShapeTorus(this.torusRadius * 1.5, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -90.0, 90.0, debug);
                    tempShape.offset(this.torusRadius / -2.0, 0.0, 0.0);
                    theShape.merge(tempShape, true);
                    tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                    tempCylinder.offset(this.torusRadius * -0.75, this.torusRadius * 1.5, 0.0);
                    theShape.merge(tempCylinder, true);
                    tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                    tempCylinder.offset(this.torusRadius * -0.75, this.torusRadius * -1.5, 0.0);
                    theShape.merge(tempCylinder, true);
                    // The stem loses glow at each end, so it stops short of the spurs at ±1.5r and
                    // is capped at both ends when disconnected.
                    tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0 - glow * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                    if (this.disconnected)
                    {
                        tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                        tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                    }
                    tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                    theShape.merge(tempCylinder, true);
                }
                else
                {
                    tempShape = new ShapeTorus(this.torusRadius * 1.5, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -90.0, 90.0, debug);
                    tempShape.offset(this.torusRadius / -2.0, 0.0, 0.0);
                    theShape.merge(tempShape, true);
                    // Spurs shortened by glow and moved by glow / 2: they run from -r + glow to
                    // -r/2, so the end at the ring stays put and the stem end pulls back.
                    tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                    tempCylinder.offset(this.torusRadius * -0.75 + angleOffset, this.torusRadius * 1.5, 0.0);
                    theShape.merge(tempCylinder, true);
                    tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                    tempCylinder.offset(this.torusRadius * -0.75 + angleOffset, this.torusRadius * -1.5, 0.0);
                    theShape.merge(tempCylinder, true);
                    // The stem keeps the full height on this path.
                    tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                    if (this.disconnected)
                    {
                        tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                        tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                    }
                    tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                    theShape.merge(tempCylinder, true);
                }
            }
            else if (theChar == 'E' || theChar == 'e')
            {
                // E: the same left half ring and top and bottom spurs as C.
                tempShape = new ShapeTorus(this.torusRadius * 1.5, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 90.0, 270.0, debug);
                tempShape.offset(this.torusRadius / 2.0, 0.0, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius * 0.75, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius * 0.75, this.torusRadius * -1.5, 0.0);
                theShape.merge(tempCylinder, true);
                // Middle bar from -r + glow to r/2: length 1.5r - glow centred at -r/4 + glow / 2.
                // Its free right end is always capped; the end at the ring gets a cap only when
                // disconnected.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.5 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                }
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius / -4.0 + angleOffset, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'F' || theChar == 'f')
            {
                // F: only the upper-left quarter of C's ring, 90 to 180 degrees with 12 segments,
                // ending at (-r, 0).
                tempShape = new ShapeTorus(this.torusRadius * 1.5, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, 90.0, 180.0, debug);
                tempShape.offset(this.torusRadius / 2.0, 0.0, 0.0);
                theShape.merge(tempShape, true);
                // Stem from -1.5r up to the quarter ring's end at y = 0, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 1.5, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(-this.torusRadius, this.torusRadius * -0.75, 0.0);
                theShape.merge(tempCylinder, true);
                // Top spur and middle bar are built as in E.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius * 0.75, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.5 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                }
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius / -4.0 + angleOffset, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'G' || theChar == 'g')
            {
                // G: the upper-left quarter of a ring of radius r centred r/2 up, from (0, 1.5r)
                // to (-r, 0.5r).
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, 90.0, 180.0, debug);
                tempShape.offset(0.0, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempShape, true);
                // Top bar from x = 0 to r × (kSinCos45 - 0.25); the hook starts at its right end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * (MathUtils.kSinCos45 - 0.25), tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.offset(this.torusRadius * (MathUtils.kSinCos45 / 2.0 - 0.125), this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                // A 45-degree hook of radius 0.75r whose 90-degree end meets the top bar at y =
                // 1.5r; its other end gets a round cap.
                tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45, this.intervalsTube, 45.0, 90.0, ShapeCore.ShapeCaps.roundFull, ShapeCore.ShapeCaps.none, debug);
                tempShape.offset(this.torusRadius * (MathUtils.kSinCos45 - 0.25), this.torusRadius * 0.75, 0.0);
                theShape.merge(tempShape, true);
                // Left side of length r at x = -r, joining the two quarter rings at y = ±0.5r.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                // Lower-left quarter ring, from (-r, -0.5r) down to (0, -1.5r).
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, -180.0, -90.0, debug);
                tempShape.offset(0.0, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempShape, true);
                // Bottom bar from x = 0 to r/2.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.offset(this.torusRadius / 4.0, this.torusRadius * -1.5, 0.0);
                theShape.merge(tempCylinder, true);
                // Two quarter rings of radius r/2 turn the stroke up the right side: the first
                // from (r/2, -1.5r) to (r, -r), the second from (r, -r/2) to (r/2, 0), joined by
                // the short upright after them.
                tempShape = new ShapeTorus(this.torusRadius / 2.0, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, -90.0, 0.0, debug);
                tempShape.offset(this.torusRadius / 2.0, -this.torusRadius, 0.0);
                theShape.merge(tempShape, true);
                tempShape = new ShapeTorus(this.torusRadius / 2.0, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, 0.0, 90.0, debug);
                tempShape.offset(this.torusRadius / 2.0, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.offset(this.torusRadius, this.torusRadius * -0.75, 0.0);
                theShape.merge(tempCylinder, true);
                // Inner spur from x = r/4 to r/2 at y = 0, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 4.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * 0.375, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'H' || theChar == 'h')
            {
                // H: two capped full-height stems at x = ±r.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                // Crossbar of 2r - 2 × glow, as in A.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 2.0 - glow * 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                }
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'I' || theChar == 'i')
            {
                // I: one capped full-height stem on the centre line.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                theShape.merge(tempCylinder, true);
                widthChar = 0.0;
            }
            else if (theChar == 'J' || theChar == 'j')
            {
                // J: the lower half of a ring of radius r centred r/2 down, from (-r, -r/2) to (r,
                // -r/2).
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -180.0, 0.0, debug);
                tempShape.offset(0.0, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempShape, true);
                // Short left tip from -r/2 to -r/4, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 4.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(-this.torusRadius, this.torusRadius * -0.375, 0.0);
                theShape.merge(tempCylinder, true);
                // Right stem from -r/2 to 1.5r, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'K' || theChar == 'k')
            {
                // K: a capped full-height stem at x = -r.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                // Arm from the stem to the centre, length r - glow centred at -r/2 + glow / 2, so
                // it runs from -r + glow to 0 and only leaves the stem when disconnected.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                }
                tempCylinder.offset(this.torusRadius * -0.5 + angleOffset, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                // Lower diagonal: a ring of radius r centred at (0, -r), running from (r, -r) at 0
                // degrees towards the centre. When disconnected it ends at 45 degrees with 12 - 6
                // = 6 segments and a cap, short of the upper arc's end at (0, 0).
                if (this.disconnected)
                {
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius, tubeRadius, this.intervalsPer45 * 2 - totalInterval, this.intervalsTube, 0.0, 90.0 - angleTotal, ShapeCore.ShapeCaps.none, ShapeCore.ShapeCaps.roundFull, debug);
                }
                else
                {
                    tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 2 - totalInterval, this.intervalsTube, 0.0, 90.0 - angleTotal, debug);
                }
                tempShape.offset(0.0, -this.torusRadius, 0.0);
                theShape.merge(tempShape, true);
                // Lower leg from -1.5r to -r at x = r, meeting the arc's 0-degree end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius, this.torusRadius * -1.25, 0.0);
                theShape.merge(tempCylinder, true);
                // Upper diagonal: a quarter ring centred at (0, r) from (0, 0) at -90 degrees to
                // (r, r), whole in both modes.
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, -90.0, 0.0, debug);
                tempShape.offset(0.0, this.torusRadius, 0.0);
                theShape.merge(tempShape, true);
                // Upper leg from r to 1.5r, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius, this.torusRadius * 1.25, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'L' || theChar == 'l')
            {
                // L: lower-left quarter ring from (-r, -r/2) to (0, -1.5r).
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, -180.0, -90.0, debug);
                tempShape.offset(0.0, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempShape, true);
                // Stem from -r/2 to 1.5r, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(-this.torusRadius, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempCylinder, true);
                // Foot from x = 0 to r at y = -1.5r, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius / 2.0, this.torusRadius * -1.5, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'M' || theChar == 'm')
            {
                // M: two arches of radius 0.75r centred at (±0.75r, 0.75r), spanning x from -1.5r
                // to 1.5r and meeting above the centre stem.
                tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 0.0, 180.0, debug);
                tempShape.offset(this.torusRadius * -0.75, this.torusRadius * 0.75, 0.0);
                theShape.merge(tempShape, true);
                // When disconnected the right arch stops at 180 - 55 = 125 degrees with 24 - 7 =
                // 17 segments and a cap, leaving a gap at the centre.
                if (this.disconnected)
                {
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4 - startInterval, this.intervalsTube, 0.0, 180.0 - angleStart, ShapeCore.ShapeCaps.none, ShapeCore.ShapeCaps.roundFull, debug);
                }
                else
                {
                    tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4 - startInterval, this.intervalsTube, 0.0, 180.0 - angleStart, debug);
                }
                tempShape.offset(this.torusRadius * 0.75, this.torusRadius * 0.75, 0.0);
                theShape.merge(tempShape, true);
                // Centre stem from -r/2 to 0.75r, ending where the arches meet.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 1.25, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(0.0, this.torusRadius / 8.0, 0.0);
                theShape.merge(tempCylinder, true);
                // Outer stems from -1.5r to 0.75r at x = ±1.5r.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.25, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * 1.5, this.torusRadius * -0.375, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.25, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * -1.5, this.torusRadius * -0.375, 0.0);
                theShape.merge(tempCylinder, true);
                // Half-width 1.5r, so newTextModel reserves 0.87 for this glyph instead of the
                // usual 0.58.
                widthChar = this.torusRadius * 1.5;
            }
            else if (theChar == 'N' || theChar == 'n')
            {
                // N: an arch and legs like A's, without the crossbar.
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 0.0, 180.0, debug);
                tempShape.offset(0.0, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(-this.torusRadius, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'O' || theChar == 'o')
            {
                // O: upper and lower half rings of radius r centred r/2 above and below the
                // origin, joined by uncapped sides of length r at x = ±r.
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 0.0, 180.0, debug);
                tempShape.offset(0.0, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempShape, true);
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -180.0, 0.0, debug);
                tempShape.offset(0.0, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.offset(this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'P' || theChar == 'p')
            {
                // P: the upper half of B, with its bowl, top and middle bars and stem, and the
                // same disconnected cuts.
                tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -90.0, 90.0, debug);
                tempShape.offset(this.torusRadius / 4.0, this.torusRadius * 0.75, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * -0.375 + angleOffset, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                }
                tempCylinder.offset(this.torusRadius * -0.375 + angleOffset, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                }
                tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'Q' || theChar == 'q')
            {
                // Q: an O whose lower ring is split in disconnected mode, plus a diagonal tail
                // across its lower right.
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 0.0, 180.0, debug);
                tempShape.offset(0.0, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempShape, true);
                if (this.disconnected)
                {
                    // The two pieces run from -180 to -75 degrees and from -15 to 0 degrees, each
                    // capped at its cut end, leaving the stretch around -45 degrees, where the
                    // tail crosses, open.
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius, tubeRadius, this.intervalsPer45 * 4 - totalInterval, this.intervalsTube, -180.0, -30.0 - angleTotal, ShapeCore.ShapeCaps.none, ShapeCore.ShapeCaps.roundFull, debug);
                    tempShape.offset(0.0, this.torusRadius / -2.0, 0.0);
                    theShape.merge(tempShape, true);
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius, tubeRadius, this.intervalsPer45 * 4 - totalInterval, this.intervalsTube, -60.0 + angleTotal, 0.0, ShapeCore.ShapeCaps.roundFull, ShapeCore.ShapeCaps.none, debug);
                    tempShape.offset(0.0, this.torusRadius / -2.0, 0.0);
                    theShape.merge(tempShape, true);
                }
                else
                {
                    tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -180.0, 0.0, debug);
                    tempShape.offset(0.0, this.torusRadius / -2.0, 0.0);
                    theShape.merge(tempShape, true);
                }
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.offset(this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                // The tail is rotated 45 degrees about z while still at the origin, then moved to
                // (offsetX, offsetY); it is twice lineLength long and capped at both ends.
                double offsetX = this.torusRadius * MathUtils.kSinCos45;
                double offsetY = this.torusRadius * -(MathUtils.kSinCos45 + 0.5);
                double lineLength = MathUtils.length(this.torusRadius, this.torusRadius) - MathUtils.length(offsetX, offsetX);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, lineLength * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.rotate(45.0, 0.0, 0.0, 1.0);
                tempCylinder.offset(offsetX, offsetY, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'R' || theChar == 'r')
            {
                // R: P's bowl, bars and stem plus a curved leg.
                tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -90.0, 90.0, debug);
                tempShape.offset(this.torusRadius / 4.0, this.torusRadius * 0.75, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * -0.375 + angleOffset, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25 - glow, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                }
                tempCylinder.offset(this.torusRadius * -0.375 + angleOffset, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                }
                tempCylinder.offset(-this.torusRadius, 0.0, 0.0);
                theShape.merge(tempCylinder, true);
                // Leg: a ring of radius r centred at (0, -r) from 0 degrees towards the middle
                // bar. When disconnected it stops at 90 - 50 = 40 degrees with 12 - 7 = 5 segments
                // and a cap; otherwise it runs the full 90 degrees to (0, 0).
                if (this.disconnected)
                {
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius, tubeRadius, this.intervalsPer45 * 2 - capInterval, this.intervalsTube, 0.0, 90.0 - angleCap, ShapeCore.ShapeCaps.none, ShapeCore.ShapeCaps.roundFull, debug);
                }
                else
                {
                    tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 2 - capInterval, this.intervalsTube, 0.0, 90.0 - angleCap, debug);
                }
                tempShape.offset(0.0, -this.torusRadius, 0.0);
                theShape.merge(tempShape, true);
                // Leg from -1.5r to -r at x = r, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius, this.torusRadius * -1.25, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'S' || theChar == 's')
            {
                // S: an upper bowl opening right (radius 0.75r, centred at (-r/4, 0.75r)) and a
                // lower bowl opening left, centred at (r/4, -0.75r).
                tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 90.0, 270.0, debug);
                tempShape.offset(this.torusRadius / -4.0, this.torusRadius * 0.75, 0.0);
                theShape.merge(tempShape, true);
                tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -90.0, 90.0, debug);
                tempShape.offset(this.torusRadius / 4.0, this.torusRadius * -0.75, 0.0);
                theShape.merge(tempShape, true);
                // Centre piece from -r/4 to r/4 at y = 0, linking the upper bowl's lower end to
                // the lower bowl's upper end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius / 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                theShape.merge(tempCylinder, true);
                // Top bar from -r/4 to r, capped at its free end; the bottom bar mirrors it from
                // -r to r/4.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius * 0.375, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 1.25, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * -0.375, this.torusRadius * -1.5, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'T' || theChar == 't')
            {
                // T: stem 3r - glow long. When disconnected it is capped at both ends and moved
                // down glow / 2, so it spans -1.5r to 1.5r - glow and stops short of the crossbar;
                // otherwise glow is 0 and it runs the full height into the crossbar.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 3.0 - glow, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                    tempCylinder.offset(0.0, -angleOffset, 0.0);
                }
                theShape.merge(tempCylinder, true);
                // Crossbar from -r to r along the top, capped at both ends.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(0.0, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'U' || theChar == 'u')
            {
                // U: lower half ring centred r/2 down plus stems from -r/2 to 1.5r at x = ±r.
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -180.0, 0.0, debug);
                tempShape.offset(0.0, this.torusRadius / -2.0, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(-this.torusRadius, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius, this.torusRadius / 2.0, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'V' || theChar == 'v')
            {
                // The V is two slanted strokes that meet in a small arc of radius lineRadius at
                // the bottom. The angle points from the bottom-arc centre to the top corner, and
                // offsetX and offsetY give where each stroke has to reach. With the constructor's
                // values, lengthV is about 0.853 and rotateV about 15.4 degrees. MathUtils.kRadianToDegrees
                // converts radians to degrees.
                double angle = Math.Atan2(this.torusRadius - this.lineRadius, (this.torusRadius * 3.0) - this.lineRadius);
                double angleX = Math.Cos(angle);
                double angleY = 1.0 - Math.Sin(angle);
                double offsetX = this.torusRadius - this.lineRadius * angleX;
                double offsetY = (this.torusRadius * 3.0) - this.lineRadius * angleY;
                double lengthV = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                double rotateV = Math.Atan2(offsetX, offsetY) * MathUtils.kRadianToDegrees;
                // Each stroke is built on the y axis, moved up by half its length and sideways by
                // lineRadius so its base sits on the small arc's circle, rotated about the origin,
                // then dropped so that origin lands on the arc's centre at -1.5r + lineRadius.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, lengthV, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.lineRadius * -1.0, lengthV / 2.0, 0.0);
                tempCylinder.rotate(rotateV, 0.0, 0.0, 1.0);
                tempCylinder.offset(0.0, this.torusRadius * -1.5 + this.lineRadius, 0.0);
                theShape.merge(tempCylinder, true);
                // The right stroke mirrors the left with +lineRadius and -rotateV.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, lengthV, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.lineRadius * 1.0, lengthV / 2.0, 0.0);
                tempCylinder.rotate(-rotateV, 0.0, 0.0, 1.0);
                tempCylinder.offset(0.0, this.torusRadius * -1.5 + this.lineRadius, 0.0);
                theShape.merge(tempCylinder, true);
                // Segments for the bottom arc at intervalsPer45 per 45 degrees: with rotateV about
                // 15.45, 6 × (180 - 30.9) / 45 + 0.5 is about 20.4, truncated to 20.
                int countV = (int)(this.intervalsPer45 * (180.0 - rotateV * 2.0) / 45.0 + 0.5);
                // The arc runs from -180 + rotateV to -rotateV, joining the two strokes' bases;
                // its lowest point is at -1.5r, the baseline the other glyphs share.
                tempShape = new ShapeTorus(this.lineRadius, tubeRadius, countV, this.intervalsTube, -180.0 + rotateV, -rotateV, debug);
                tempShape.offset(0.0, this.torusRadius * -1.5 + this.lineRadius, 0.0);
                theShape.merge(tempShape, true);
            }
            else if (theChar == 'W' || theChar == 'w')
            {
                // W: M turned over: two lower half rings of radius 0.75r centred at (±0.75r,
                // -0.75r).
                tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -180.0, 0.0, debug);
                tempShape.offset(this.torusRadius * -0.75, this.torusRadius * -0.75, 0.0);
                theShape.merge(tempShape, true);
                // When disconnected the right bowl starts at -180 + 55 = -125 degrees, capped
                // there, leaving a gap at the centre.
                if (this.disconnected)
                {
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4 - startInterval, this.intervalsTube, -180.0 + angleStart, 0.0, ShapeCore.ShapeCaps.roundFull, ShapeCore.ShapeCaps.none, debug);
                }
                else
                {
                    tempShape = new ShapeTorus(this.torusRadius * 0.75, tubeRadius, this.intervalsPer45 * 4 - startInterval, this.intervalsTube, -180.0 + angleStart, 0.0, debug);
                }
                tempShape.offset(this.torusRadius * 0.75, this.torusRadius * -0.75, 0.0);
                theShape.merge(tempShape, true);
                // Centre stem from -0.75r to r/2, capped at its free end.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 1.25, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(0.0, this.torusRadius * -0.125, 0.0);
                theShape.merge(tempCylinder, true);
                // Outer stems from -0.75r to 1.5r at x = ±1.5r.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.25, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius * 1.5, this.torusRadius * 0.375, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 2.25, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius * -1.5, this.torusRadius * 0.375, 0.0);
                theShape.merge(tempCylinder, true);
                // Same half-width as M.
                widthChar = this.torusRadius * 1.5;
            }
            else if (theChar == 'X' || theChar == 'x')
            {
                // X: two strokes, each made of two quarter rings of radius r centred at (0, r) and
                // (0, -r), crossing at the origin. This first stroke runs from the upper-left leg
                // through the origin to the lower-right leg.
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, -180.0, -90.0, debug);
                tempShape.offset(0.0, this.torusRadius, 0.0);
                theShape.merge(tempShape, true);
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 0.0, 90.0, debug);
                tempShape.offset(0.0, -this.torusRadius, 0.0);
                theShape.merge(tempShape, true);
                // Legs from r to 1.5r on the left and from -1.5r to -r on the right finish the
                // first stroke.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(-this.torusRadius, this.torusRadius * 1.25, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius, this.torusRadius * -1.25, 0.0);
                theShape.merge(tempCylinder, true);
                // Second stroke, from upper right to lower left. When disconnected both of its
                // arcs start 45 degrees away from the crossing with caps there, so it is broken
                // where it passes the first stroke.
                if (this.disconnected)
                {
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius, tubeRadius, this.intervalsPer45 * 2 - totalInterval, this.intervalsTube, -90.0 + angleTotal, 0.0, ShapeCore.ShapeCaps.roundFull, ShapeCore.ShapeCaps.none, debug);
                    tempShape.offset(0.0, this.torusRadius, 0.0);
                    theShape.merge(tempShape, true);
                    tempShape = ShapeTorus.newTorusWithEndCaps(this.torusRadius, tubeRadius, this.intervalsPer45 * 4 - totalInterval, this.intervalsTube, 90.0 + angleTotal, 180.0, ShapeCore.ShapeCaps.roundFull, ShapeCore.ShapeCaps.none, debug);
                    tempShape.offset(0.0, this.torusRadius * -1.0, 0.0);
                    theShape.merge(tempShape, true);
                }
                else
                {
                    tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 2 - totalInterval, this.intervalsTube, -90.0 + angleTotal, 0.0, debug);
                    tempShape.offset(0.0, this.torusRadius, 0.0);
                    theShape.merge(tempShape, true);
                    tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4 - totalInterval, this.intervalsTube, 90.0 + angleTotal, 180.0, debug);
                    tempShape.offset(0.0, this.torusRadius * -1.0, 0.0);
                    theShape.merge(tempShape, true);
                }
                // Legs for the second stroke, at the upper right and lower left.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius, this.torusRadius * 1.25, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(this.torusRadius * -1.0, this.torusRadius * -1.25, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'Y' || theChar == 'y')
            {
                // Y: lower half ring of radius r centred at (0, r), from (-r, r) through (0, 0) to
                // (r, r), with arms from r to 1.5r at x = ±r.
                tempShape = new ShapeTorus(this.torusRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, -180.0, 0.0, debug);
                tempShape.offset(0.0, this.torusRadius, 0.0);
                theShape.merge(tempShape, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(-this.torusRadius, this.torusRadius * 1.25, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 2.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(this.torusRadius, this.torusRadius * 1.25, 0.0);
                theShape.merge(tempCylinder, true);
                // Tail of 1.5r - glow moved down glow / 2: it runs from -1.5r up to -glow, meeting
                // the ring at (0, 0) when glow is 0 and stopping short of it otherwise.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius * 1.5 - glow, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                if (this.disconnected)
                {
                    tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                }
                tempCylinder.offset(0.0, this.torusRadius * -0.75 - angleOffset, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == 'Z' || theChar == 'z')
            {
                // radiusZ sizes the rounded corners and offsetZ is the length of the diagonal,
                // both as fixed fractions of torusRadius.
                double radiusZ = this.torusRadius * 0.35333333;
                double offsetZ = this.torusRadius * 2.536227;
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, offsetZ, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                // The diagonal is rotated -45 degrees about z and stays centred on the origin.
                tempCylinder.rotate(-45.0, 0.0, 0.0, 1.0);
                // Top-right corner arc of 135 degrees (3 × intervalsPer45 = 18 segments), centred
                // so its 90-degree end is at (r - radiusZ, 1.5r), where the top bar ends.
                tempShape = new ShapeTorus(radiusZ, tubeRadius, this.intervalsPer45 * 3, this.intervalsTube, -45.0, 90.0, debug);
                tempShape.offset(this.torusRadius - radiusZ, this.torusRadius * 1.5 - radiusZ, 0.0);
                // copySimilarVertices runs between each corner arc and the diagonal while they are
                // still separate shapes, with a 0.001 tolerance; the diagonal is merged only after
                // both arcs have used it.
                tempShape.copySimilarVertices(tempCylinder, 0.001, false, false);
                theShape.merge(tempShape, true);
                // Bottom-left corner arc, the point mirror of the first, ending at (-r + radiusZ,
                // -1.5r).
                tempShape = new ShapeTorus(radiusZ, tubeRadius, this.intervalsPer45 * 3, this.intervalsTube, 135.0, 270.0, debug);
                tempShape.offset(-this.torusRadius + radiusZ, this.torusRadius * -1.5 + radiusZ, 0.0);
                tempShape.copySimilarVertices(tempCylinder, 0.001, false, false);
                theShape.merge(tempShape, true);
                theShape.merge(tempCylinder, true);
                // Top bar from -r to r - radiusZ, capped at its free end; the bottom bar mirrors
                // it from -r + radiusZ to r.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 2.0 - radiusZ, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.offset(radiusZ / -2.0, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, this.torusRadius * 2.0 - radiusZ, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(radiusZ / 2.0, this.torusRadius * -1.5, 0.0);
                theShape.merge(tempCylinder, true);
            }
            else if (theChar == '\'')
            {
                // Apostrophe: a stub of length r/4 capped at both ends and tapered by taperEnds,
                // centred at y = 1.5r.
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.y, this.torusRadius / 4.0, tubeRadius, -90.0, 270.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.taperEnds(0.8, 1.0, true);
                tempCylinder.offset(0.0, this.torusRadius * 1.5, 0.0);
                theShape.merge(tempCylinder, true);
                // Zero half-width, so it sits within the spacing between its neighbours.
                widthChar = 0.0;
            }
            // Returns the half-width; newTextModel adds it once before and once after placing the
            // glyph.
            return widthChar;
        }
        /// <summary>
        /// Returns how far the next glyph is pulled left for the pair (previous, next), in model
        /// units, matching either case. A pair with no rule, including a first glyph (previous is
        /// the null character) or one after a newline, returns 0.
        /// </summary>
        private double getKerning(char char1, char char2)
        {
            double extraKerning = 0.0;
            // handle kerning between two characters, some characters have a tail, overlap tails to maintain character widths
            if (char1 == 'K' || char1 == 'k')
            {
                if (char2 == 'E' || char2 == 'e')
                {
                    // K then E overlaps by 0.025.
                    extraKerning = 0.025;
                }
            }
            else if (char1 == 'L' || char1 == 'l')
            {
                // After L, T and Y pull in 0.25, more than charSpacing's 0.2275, so their
                // half-width boxes overlap L's by 0.0225.
                if (char2 == 'T' || char2 == 't' || char2 == 'Y' || char2 == 'y')
                {
                    extraKerning = 0.25;
                }
                else if (char2 == 'C' || char2 == 'c' || char2 == 'E' || char2 == 'e' || char2 == 'J' || char2 == 'j' || char2 == 'V' || char2 == 'v')
                {
                    // C, E, J and V after L pull in 0.1.
                    extraKerning = 0.1;
                }
                else if (char2 == 'G' || char2 == 'g' || char2 == 'J' || char2 == 'j' || char2 == 'O' || char2 == 'o' || char2 == 'Q' || char2 == 'q' || char2 == 'U' || char2 == 'u')
                {
                    extraKerning = 0.05;
                }
            }
            // A separate chain for T and the apostrophe as the first character; char1 matches at
            // most one letter, so it never overrides a K or L result.
            if (char1 == 'T' || char1 == 't')
            {
                if (char2 == 'A' || char2 == 'a')
                {
                    extraKerning = 0.05;
                }
                else if (char2 == 'J' || char2 == 'j')
                {
                    extraKerning = 0.2;
                }
            }
            else if (char1 == '\'')
            {
                if (char2 == 'S' || char2 == 's')
                {
                    extraKerning = 0.05;
                }
            }
            return extraKerning;
        }

        /// <summary>
        /// Lays out theText as one model: each glyph gets its own ShapeCore, placed in x by the
        /// running charOffsetX and in y by the line offset, then added to the current line's group.
        /// Each line ends by shifting its group left by half its width so lines centre on x = 0; at
        /// the end the whole model is moved up so the block centres on y = 0. Resets and rewrites
        /// fullRadiusX and fullRadiusY; tubeRadius sets stroke thickness and the margin at each
        /// line end.
        /// </summary>
        private MdlModel newTextModel(string theText, double tubeRadius, bool glow)
        {
            // Group of the current line, -1 before the line's first glyph; it is passed back to
            // addShape so a line's glyphs share one group.
            int theGroup = -1;
            MathMat4 tempMatrix = new MathMat4();
            MdlModel modelText = new MdlModel();
            // Half-height of a single line: glyph strokes reach ±0.5.
            double firstRadiusY = 0.5;
            this.fullRadiusX = 0.0;
            this.fullRadiusY = firstRadiusY;
            // The text's only material; each line's group gets it when the line is finished.
            int theMaterial = modelText.addNewMaterial();
            MdlMaterial materialText = modelText.materialArray[theMaterial];
            materialText.materialDiffuse[0] = this.colorR;
            materialText.materialDiffuse[1] = this.colorG;
            materialText.materialDiffuse[2] = this.colorB;
            materialText.materialAmbient[0] = materialText.materialDiffuse[0];
            materialText.materialAmbient[1] = materialText.materialDiffuse[1];
            materialText.materialAmbient[2] = materialText.materialDiffuse[2];
            materialText.materialSpecular[0] = 0.35f;
            materialText.materialSpecular[1] = 0.35f;
            materialText.materialSpecular[2] = 0.35f;
            materialText.materialShininess = 32.0f;
            // Glow model material: alpha 0.75, the laser shader and depth suppression.
            if (glow)
            {
                materialText.materialAlpha = 0.75f;
                materialText.shaderType = CoreShader.shaderRequest.laser;
                materialText.suppressDepth = true;
            }
            else
            {
                // Solid text of a glowing instance gets emission at half its diffuse colour;
                // render recomputes emission on each call.
                if (this.glowing)
                {
                    materialText.materialEmission[0] = materialText.materialDiffuse[0] * 0.5f;
                    materialText.materialEmission[1] = materialText.materialDiffuse[1] * 0.5f;
                    materialText.materialEmission[2] = materialText.materialDiffuse[2] * 0.5f;
                }
            }
            // The null character has no kerning rule, so the first glyph is not kerned.
            char lastChar = '\0';
            double charOffsetX = 0.0;
            double charOffsetY = 0.0;
            int lenText = theText.Length;
            for (int i = 0; i < lenText; i++)
            {
                char theChar = theText[i];
                // A newline closes the current line and starts the next one lineSpacing lower.
                if (theChar == '\n')
                {
                    // new line
                    charOffsetX += tubeRadius;
                    // charOffsetX now includes the right margin, so half of it is the line's
                    // half-width and the group is moved left by that much to centre the line. An
                    // empty line has no group and only updates the extents.
                    if (theGroup >= 0)
                    {
                        modelText.groupArray[theGroup].materialIndex = theMaterial;
                        tempMatrix.createTranslateMatrix(charOffsetX / -2.0, 0.0, 0.0);
                        modelText.meshArray[modelText.groupArray[theGroup].meshIndex].applyMatrix(tempMatrix, false);
                    }
                    // fullRadiusX keeps the widest line seen so far.
                    if (charOffsetX / 2.0 > this.fullRadiusX)
                    {
                        this.fullRadiusX = charOffsetX / 2.0;
                    }
                    // The block grows by one lineSpacing, so its half-height grows by half of
                    // that.
                    this.fullRadiusY = this.fullRadiusY + this.lineSpacing / 2.0;
                    charOffsetX = 0.0;
                    charOffsetY -= this.lineSpacing;
                    // The next glyph starts a new group.
                    theGroup = -1;
                }
                else
                {
                    // Each glyph is built in its own shape centred on the origin, then moved into
                    // place.
                    ShapeCore theShape = new ShapeCore();
                    double charWidth = createCharMesh(theShape, theChar, tubeRadius);
                    // A line's first glyph gets a tubeRadius margin instead of charSpacing, so for
                    // a glyph whose strokes reach its half-width the left stroke edge lands on x =
                    // 0 before centring.
                    if (charOffsetX == 0.0)
                    {
                        charOffsetX += tubeRadius;
                    }
                    else
                    {
                        charOffsetX += this.charSpacing;
                    }
                    // Kerning is subtracted before the glyph's half-width is added, so it moves
                    // this glyph and everything after it left.
                    charOffsetX -= getKerning(lastChar, theChar);
                    charOffsetX += charWidth;
                    theShape.offset(charOffsetX, charOffsetY, 0.0);
                    charOffsetX += charWidth;
                    // Adds the placed glyph to the current line's group; theGroup is -1 for a
                    // line's first glyph.
                    theGroup = modelText.addShape(theShape, 0, theGroup);
                }
                lastChar = theChar;
            }
            // Closes the last line as a newline would, adding its right margin first. After a
            // trailing newline there is no open group, but the empty last line still counts in
            // fullRadiusY.
            if (theGroup >= 0)
            {
                // last char
                modelText.groupArray[theGroup].materialIndex = theMaterial;
                charOffsetX += tubeRadius;
                tempMatrix.createTranslateMatrix(charOffsetX / -2.0, 0.0, 0.0);
                modelText.meshArray[modelText.groupArray[theGroup].meshIndex].applyMatrix(tempMatrix, false);
            }
            if (charOffsetX / 2.0 > this.fullRadiusX)
            {
                this.fullRadiusX = charOffsetX / 2.0;
            }
            tempMatrix.dispose();
            tempMatrix = null;
            // Runs only after every line has been centred through its own group.
            modelText.mergeCompatibleGroups(true);
            // Moves the block up by the half-height gained from extra lines, centring it on y = 0:
            // with two lines fullRadiusY is 1.04875, so lines at 0 and -1.0975 move to ±0.54875.
            if (this.fullRadiusY != firstRadiusY)
            {
                modelText.offset(0.0, this.fullRadiusY - firstRadiusY, 0.0, null);
            }
            modelText.setReadyState();
            return modelText;
        }

        /// <summary>
        /// Adds an arcade-style frame to theModel in three groups using materials 1, 2 and 3: an
        /// arch over the text with bars reaching out on each side, shorter side bars below them,
        /// and one full-width bar underneath. Sizes come from fullRadiusX and fullRadiusY, so the
        /// frame follows the latest setText, and its rows are evenly spaced by arcadeDotHeight.
        /// </summary>
        private void addArcadeTrimToModel(MdlModel theModel, double tubeRadius)
        {
            if (theModel == null)
            {
                return;
            }
            // With 4 buckets the frame has five rows, each one arcadeDotHeight apart: the arch
            // row, the bars beside it, two side rows and the bottom bar.
            int arcadeBucketCount = 4;
            int arcadeGroup;

            // Worked example for one line (fullRadiusY 0.5): the inset starts at 0.5 - 0.13 = 0.37
            // and the total at -0.37, so arcadeDotHeight is 0.74 / 2 = 0.37; widening both by one
            // dot gives 0.74 and -0.74, and arcadeBucketSpace is 1.48.
            double arcadeInsetHeight = this.fullRadiusY - this.lineRadius * 2.0;
            double arcadeTotalHeight = -arcadeInsetHeight;
            // Dividing by bucketCount - 2 makes arcadeBucketSpace exactly bucketCount dots, so
            // arcadeBucketSpace × i / bucketCount steps down one dot per i.
            double arcadeDotHeight = (arcadeInsetHeight - arcadeTotalHeight) / (arcadeBucketCount - 2);
            arcadeInsetHeight = arcadeInsetHeight + arcadeDotHeight;
            arcadeTotalHeight = arcadeTotalHeight - arcadeDotHeight;
            double arcadeBucketSpace = arcadeInsetHeight - arcadeTotalHeight;
            // Radius of the wide arch: 8r = 2.32; only its top 90 degrees are drawn.
            double arcadeDotRadius = this.torusRadius * 8.0;
            // The frame's inner edge sits r outside the widest line's half-width, and its outer
            // edge 4r (1.16) further out.
            double arcadeInnerWidth = this.fullRadiusX + this.torusRadius;
            double arcadeOutterWidth = arcadeInnerWidth + this.torusRadius * 4.0;
            double arcadeTotalWidth = arcadeOutterWidth - arcadeInnerWidth;
            double arcadeBarLength = arcadeTotalWidth / 2.0;
            // The S-bends' outer x: half a dot beyond arcadeInnerWidth.
            double arcadeBarOffsetX = this.fullRadiusX + this.torusRadius + arcadeDotHeight / 2.0;
            // Side bar length from arcadeBarOffsetX to the outer edge: 4r minus half a dot, 1.16 -
            // 0.185 = 0.975 in the one-line example.
            double arcadeFillWidth = arcadeOutterWidth - arcadeBarOffsetX;
            double arcadeFillOffset = arcadeFillWidth / 2.0;
            ShapeCore arcadeShape = new ShapeCore();
            ShapeCore tempShape;
            ShapeCylinder tempCylinder;
            bool debug = false;

            // inner torus
            tempShape = new ShapeTorus(arcadeDotRadius, tubeRadius, this.intervalsPer45 * 4, this.intervalsTube, 45.0, 135.0, debug);
            // Places the arch's centre below the top row so that only its upper part rises above
            // the text.
            tempShape.offset(0.0, arcadeInsetHeight + arcadeDotHeight * (1.0 - MathUtils.kSinCos45) - arcadeDotRadius * MathUtils.kSinCos45, 0.0);
            arcadeShape.merge(tempShape, true);
            // left + right dot
            double offsetDot = (arcadeDotRadius + arcadeDotHeight) * MathUtils.kSinCos45;
            // Two small arcs of radius arcadeDotHeight, centred one dot above the top row at x =
            // ∓offsetDot, so their -90-degree ends sit on that row; the left one spans -90 to -45
            // degrees and the right one mirrors it.
            tempShape = new ShapeTorus(arcadeDotHeight, tubeRadius, this.intervalsPer45, this.intervalsTube, -90.0, -45.0, debug);
            tempShape.offset((arcadeDotRadius + arcadeDotHeight) * -MathUtils.kSinCos45, arcadeInsetHeight + arcadeDotHeight, 0.0);
            arcadeShape.merge(tempShape, true);
            tempShape = new ShapeTorus(arcadeDotHeight, tubeRadius, this.intervalsPer45, this.intervalsTube, -135.0, -90.0, debug);
            tempShape.offset((arcadeDotRadius + arcadeDotHeight) * MathUtils.kSinCos45, arcadeInsetHeight + arcadeDotHeight, 0.0);
            arcadeShape.merge(tempShape, true);
            // left and right bars
            tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, arcadeFillWidth, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
            tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
            // Bars one dot below the top row, from ±arcadeBarOffsetX out to ±arcadeOutterWidth,
            // capped at the outer end.
            tempCylinder.offset(-arcadeBarOffsetX - arcadeFillOffset, arcadeInsetHeight - arcadeDotHeight, 0.0);
            arcadeShape.merge(tempCylinder, true);
            tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, arcadeFillWidth, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
            tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
            tempCylinder.offset(arcadeBarOffsetX + arcadeFillOffset, arcadeInsetHeight - arcadeDotHeight, 0.0);
            arcadeShape.merge(tempCylinder, true);
            // lines into center
            double lenLineBit = arcadeBarOffsetX - arcadeDotHeight - offsetDot;
            // On each side, two quarter arcs of radius half a dot form an S-bend from the top row
            // down one dot to the bar's inner end at ±arcadeBarOffsetX.
            tempShape = new ShapeTorus(arcadeDotHeight / 2.0, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, -90.0, 0.0, debug);
            tempShape.offset(-arcadeBarOffsetX, arcadeInsetHeight - arcadeDotHeight / 2.0, 0.0);
            arcadeShape.merge(tempShape, true);
            tempShape = new ShapeTorus(arcadeDotHeight / 2.0, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, 90.0, 180.0, debug);
            tempShape.offset(-arcadeBarOffsetX + arcadeDotHeight, arcadeInsetHeight - arcadeDotHeight / 2.0, 0.0);
            arcadeShape.merge(tempShape, true);
            // Straight piece on the top row from the dot arc at offsetDot to the S-bend at
            // arcadeBarOffsetX - arcadeDotHeight; lenLineBit is that distance.
            tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, lenLineBit, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
            tempCylinder.offset(lenLineBit / -2.0 - offsetDot, arcadeInsetHeight, 0.0);
            arcadeShape.merge(tempCylinder, true);
            tempShape = new ShapeTorus(arcadeDotHeight / 2.0, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, -180.0, -90.0, debug);
            tempShape.offset(arcadeBarOffsetX, arcadeInsetHeight - arcadeDotHeight / 2.0, 0.0);
            arcadeShape.merge(tempShape, true);
            tempShape = new ShapeTorus(arcadeDotHeight / 2.0, tubeRadius, this.intervalsPer45 * 2, this.intervalsTube, 0.0, 90.0, debug);
            tempShape.offset(arcadeBarOffsetX - arcadeDotHeight, arcadeInsetHeight - arcadeDotHeight / 2.0, 0.0);
            arcadeShape.merge(tempShape, true);
            tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, lenLineBit, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
            tempCylinder.offset(lenLineBit / 2.0 + offsetDot, arcadeInsetHeight, 0.0);
            arcadeShape.merge(tempCylinder, true);

            // addShape takes over arcadeShape's arrays and leaves it empty, so each group holds
            // only the pieces merged since the previous addShape.
            arcadeGroup = theModel.addShape(arcadeShape, 0, -1);
            // The indices 1 to 3 are written directly, so they must be the three materials
            // addArcadeTrimmings adds after the text material.
            theModel.groupArray[arcadeGroup].materialIndex = 1;

            // i = 0 and 1 would fall on the top row and the bars already built, and i =
            // bucketCount on the bottom bar, so the loop only covers 2 and 3.
            for (int i = 2; i < arcadeBucketCount; i++)
            {
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, arcadeTotalWidth, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                // Side bars span arcadeInnerWidth to arcadeOutterWidth; in the one-line example
                // they sit at y = 0.74 - 1.48 × 2 / 4 = 0 and 0.74 - 1.48 × 3 / 4 = -0.37.
                tempCylinder.offset(-arcadeInnerWidth - arcadeBarLength, arcadeInsetHeight - arcadeBucketSpace * (i) / arcadeBucketCount, 0.0);
                arcadeShape.merge(tempCylinder, true);
                tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, arcadeTotalWidth, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
                tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
                tempCylinder.offset(arcadeInnerWidth + arcadeBarLength, arcadeInsetHeight - arcadeBucketSpace * (i) / arcadeBucketCount, 0.0);
                arcadeShape.merge(tempCylinder, true);
            }
            arcadeGroup = theModel.addShape(arcadeShape, 0, -1);
            theModel.groupArray[arcadeGroup].materialIndex = 2;

            // Bottom bar across the full width, from -arcadeOutterWidth to arcadeOutterWidth, at
            // arcadeTotalHeight (-0.74 for one line).
            tempCylinder = new ShapeCylinder(ShapeCore.ShapeAxis.x, arcadeOutterWidth * 2.0, tubeRadius, -180.0, 180.0, 1, this.intervalsTube, debug);
            tempCylinder.appendRoundCap(1.0, this.intervalsCap, false);
            tempCylinder.appendRoundCap(1.0, this.intervalsCap, true);
            tempCylinder.offset(0.0, arcadeTotalHeight, 0.0);
            arcadeShape.merge(tempCylinder, true);

            arcadeGroup = theModel.addShape(arcadeShape, 0, -1);
            theModel.groupArray[arcadeGroup].materialIndex = 3;
        }

        /// <summary>
        /// Only clears the two model references.
        /// </summary>
        public void dispose()
        {
            if (this.modelText != null)
            {
                this.modelText = null;
            }
            if (this.modelGlow != null)
            {
                this.modelGlow = null;
            }

        }

        /// <summary>
        /// Rebuilds from scratch: both models are dropped and built again, so any arcade trim has
        /// to be added again after each call.
        /// </summary>
        public void setText(string theText)
        {
            if (this.modelText != null)
            {
                this.modelText = null;
            }
            if (this.modelGlow != null)
            {
                this.modelGlow = null;
            }
            if (this.glowing == true)
            {
                // Glowing text uses thinner solid tubes (0.75 × lineRadius = 0.04875) inside
                // thicker glow tubes (2 × lineRadius = 0.13). The glow model is built second, so
                // fullRadiusX ends up with its wider margins.
                this.modelText = this.newTextModel(theText, this.lineRadius * 0.75, false);
                this.modelGlow = this.newTextModel(theText, this.lineRadius * 2.0, true);
            }
            else
            {
                this.modelText = this.newTextModel(theText, this.lineRadius, false);
            }
        }

        public void processFrame(CoreRender renderEngine)
        {
        }

        /// <summary>
        /// Draws modelText, then modelGlow unless dimmed. Alpha, multiplier and emission of the
        /// text materials are rewritten on each call from opacity and dimmed, so values set
        /// elsewhere on those fields do not survive a render.
        /// </summary>
        public void render(CoreRender renderEngine, float opacity, bool dimmed)
        {
            if (this.modelText == null)
            {
                return;
            }
            // Covers every material, the trim ones included, so the trim follows the same dimming
            // and emission rules.
            for (int i = 0; i < this.modelText.numMaterials; i++)
            {
                MdlMaterial material = this.modelText.materialArray[i];
                // Dimmed: alpha 0.6 × opacity, materialMultiplier 0.25 and no emission; with
                // opacity 1 the alpha is 0.6.
                if (dimmed == true)
                {
                    material.materialAlpha = 0.6f * opacity;
                    material.materialMultiplier = 0.25f;
                    material.materialEmission[0] = 0.0f;
                    material.materialEmission[1] = 0.0f;
                    material.materialEmission[2] = 0.0f;
                }
                else
                {
                    // Normal: alpha equals opacity and materialMultiplier is 1, with emission at
                    // half the diffuse colour when glowing and none otherwise.
                    material.materialAlpha = opacity;
                    material.materialMultiplier = 1.0f;
                    if (this.glowing == true)
                    {
                        material.materialEmission[0] = material.materialDiffuse[0] * 0.5f;
                        material.materialEmission[1] = material.materialDiffuse[1] * 0.5f;
                        material.materialEmission[2] = material.materialDiffuse[2] * 0.5f;
                    }
                    else
                    {
                        material.materialEmission[0] = 0.0f;
                        material.materialEmission[1] = 0.0f;
                        material.materialEmission[2] = 0.0f;
                    }
                }
            }
            // Connected text whose first material is translucent is drawn in two passes, first
            // with colour mode off and then on; disconnected or fully opaque text takes one pass.
            // Dimmed connected text with opacity 1 has alpha 0.6 and so takes the two-pass path.
            if (this.disconnected == false && this.modelText.materialArray[0].materialAlpha != 1.0f)
            {
                renderEngine.setColorMode(false);
                this.modelText.render(renderEngine);
                renderEngine.setColorMode(true);
                this.modelText.render(renderEngine);
            }
            else
            {
                this.modelText.render(renderEngine);
            }
            // The glow model is skipped while dimmed.
            if (this.modelGlow != null && dimmed == false)
            {
                for (int i = 0; i < this.modelGlow.numMaterials; i++)
                {
                    // This scales the glow material's 0.75 alpha by opacity on every frame.
                    this.modelGlow.materialArray[i].materialAlpha = 0.75f * opacity;
                }
                this.modelGlow.render(renderEngine);
            }
        }

        /// <summary>
        /// Needs setText to have run, since modelText, and modelGlow when glowing, are read without
        /// null checks. Adds three materials to each model, each starting from material 0 with new
        /// diffuse and ambient colours, then builds the trim geometry that uses them.
        /// addArcadeTrimToModel writes indices 1 to 3 directly, so each model must hold only its
        /// text material beforehand.
        /// </summary>
        public void addArcadeTrimmings()
        {
            MdlMaterial material;
            int newMaterial;

            newMaterial = this.modelText.addNewMaterial();
            material = this.modelText.materialArray[newMaterial];
            // Starting from material 0 carries over the text material's other settings, so only
            // the colours change.
            material.copyMaterial(this.modelText.materialArray[0]);
            material.materialDiffuse[0] = 0.1f;
            material.materialDiffuse[1] = 0.6f;
            material.materialDiffuse[2] = 1.0f;
            material.materialAmbient[0] = material.materialDiffuse[0];
            material.materialAmbient[1] = material.materialDiffuse[1];
            material.materialAmbient[2] = material.materialDiffuse[2];
            // Emission at half diffuse, the same rule render applies to glowing text.
            if (this.glowing == true)
            {
                material.materialEmission[0] = material.materialDiffuse[0] * 0.5f;
                material.materialEmission[1] = material.materialDiffuse[1] * 0.5f;
                material.materialEmission[2] = material.materialDiffuse[2] * 0.5f;
            }

            newMaterial = this.modelText.addNewMaterial();
            material = this.modelText.materialArray[newMaterial];
            material.copyMaterial(this.modelText.materialArray[0]);
            material.materialDiffuse[0] = 0.3f;
            material.materialDiffuse[1] = 1.0f;
            material.materialDiffuse[2] = 0.1f;
            material.materialAmbient[0] = material.materialDiffuse[0];
            material.materialAmbient[1] = material.materialDiffuse[1];
            material.materialAmbient[2] = material.materialDiffuse[2];
            if (this.glowing == true)
            {
                material.materialEmission[0] = material.materialDiffuse[0] * 0.5f;
                material.materialEmission[1] = material.materialDiffuse[1] * 0.5f;
                material.materialEmission[2] = material.materialDiffuse[2] * 0.5f;
            }

            newMaterial = this.modelText.addNewMaterial();
            material = this.modelText.materialArray[newMaterial];
            material.copyMaterial(this.modelText.materialArray[0]);
            material.materialDiffuse[0] = 0.6f;
            material.materialDiffuse[1] = 0.1f;
            material.materialDiffuse[2] = 1.0f;
            material.materialAmbient[0] = material.materialDiffuse[0];
            material.materialAmbient[1] = material.materialDiffuse[1];
            material.materialAmbient[2] = material.materialDiffuse[2];
            if (this.glowing == true)
            {
                material.materialEmission[0] = material.materialDiffuse[0] * 0.5f;
                material.materialEmission[1] = material.materialDiffuse[1] * 0.5f;
                material.materialEmission[2] = material.materialDiffuse[2] * 0.5f;
            }
            // The trim tube thickness matches the solid text: 0.75 × lineRadius when glowing,
            // lineRadius otherwise.
            this.addArcadeTrimToModel(this.modelText, this.glowing == true ? this.lineRadius * 0.75 : this.lineRadius);
            if (this.glowing == true)
            {
                // The glow model's trim materials get new colours but are not given emission here.
                newMaterial = this.modelGlow.addNewMaterial();
                material = this.modelGlow.materialArray[newMaterial];
                material.copyMaterial(this.modelGlow.materialArray[0]);
                material.materialDiffuse[0] = 0.1f;
                material.materialDiffuse[1] = 0.6f;
                material.materialDiffuse[2] = 1.0f;
                material.materialAmbient[0] = material.materialDiffuse[0];
                material.materialAmbient[1] = material.materialDiffuse[1];
                material.materialAmbient[2] = material.materialDiffuse[2];

                newMaterial = this.modelGlow.addNewMaterial();
                material = this.modelGlow.materialArray[newMaterial];
                material.copyMaterial(this.modelGlow.materialArray[0]);
                material.materialDiffuse[0] = 0.3f;
                material.materialDiffuse[1] = 1.0f;
                material.materialDiffuse[2] = 0.1f;
                material.materialAmbient[0] = material.materialDiffuse[0];
                material.materialAmbient[1] = material.materialDiffuse[1];
                material.materialAmbient[2] = material.materialDiffuse[2];

                newMaterial = this.modelGlow.addNewMaterial();
                material = this.modelGlow.materialArray[newMaterial];
                material.copyMaterial(this.modelGlow.materialArray[0]);
                material.materialDiffuse[0] = 0.6f;
                material.materialDiffuse[1] = 0.1f;
                material.materialDiffuse[2] = 1.0f;
                material.materialAmbient[0] = material.materialDiffuse[0];
                material.materialAmbient[1] = material.materialDiffuse[1];
                material.materialAmbient[2] = material.materialDiffuse[2];
                // The glow trim uses the glow model's 2 × lineRadius tubes at the same positions,
                // since both calls read the same fullRadiusX and fullRadiusY.
                this.addArcadeTrimToModel(this.modelGlow, this.lineRadius * 2.0);
            }
        }

    }
}
