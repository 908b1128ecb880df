/*
 * Builds a pipe junction in the XY plane around (centerX, centerY), with optional arms reaching
 * spanX along ±X and spanY along ±Y. When numPoints is nonzero and the arms form an L, the result
 * is a single quarter torus. Otherwise up to two straight pieces are built, one along X and one
 * along Y: each is a cylinder with optional round caps or, when numPoints is 0, a box. The first
 * piece is transferred into this shape and the second is merged onto it.
 */
namespace Rendering.Shapes {
    ////////////////////////////////////////////////////////////////////////////////
    // ShapePipe

    public class ShapePipe : ShapeCore {

        /// <summary>
        /// Every cap flag is passed as false, so no requested arm gets an end cap; free stub ends
        /// in the straight-piece path are still capped.
        /// </summary>
        public ShapePipe( int numPoints, double pipeRadius,
                double centerX, double centerY, 
                double spanX, double spanY, 
                bool addNegX, bool addNegY, bool addPosX, bool addPosY ) : 
                this( numPoints, pipeRadius, 
                centerX, centerY, spanX, spanY,
                addNegX, addNegY, addPosX, addPosY,
                false, false, false, false ) { }

        public ShapePipe( int numPoints, double pipeRadius,
                double centerX, double centerY, 
                double spanX, double spanY, 
                bool addNegX, bool addNegY, bool addPosX, bool addPosY,
                bool capNegX, bool capNegY, bool capPosX, bool capPosY ) :
                    base() {

            ShapeCore quarterTorus;
            ShapeCore theFirstShape;
            ShapeCylinder theCyl;

            // Integer division gives the round caps a quarter of the points as segments: 16 points
            // give 4, and 8 give 2.
            int numSegments = (numPoints + 2) / 4;
            bool includeEndCaps;

            ShapeCaps capType = ShapeCaps.roundFull;

            double firstEnd, secondEnd;

            // True only for an L shape: exactly one X arm together with exactly one Y arm.
            bool twoAdjacentArms = (!addNegX && addPosX && !addNegY && addPosY) ||
                (!addNegX && addPosX && addNegY && !addPosY) || 
                (addNegX && !addPosX && !addNegY && addPosY) ||
                (addNegX && !addPosX && addNegY && !addPosY);

            // spanX is the torus radius in all four cases, and spanY enters only through the
            // offset to the corner diagonal from the junction, such as (centerX - spanX, centerY -
            // spanY) for the two negative arms; each cap flag selects capType for its end, and 0
            // otherwise.
            if (numPoints != 0 && twoAdjacentArms ) {
                    int numPointsInTorus = 8;
                    if (addNegX && addNegY) {
                        quarterTorus = ShapeTorus.newTorusWithEndCaps(
                                spanX, pipeRadius, 
                                numPointsInTorus, numPoints, 
                                0, 90, capNegY ? capType : 0, capNegX ? capType : 0);
                        quarterTorus.offset( centerX - spanX,
                                centerY - spanY, 0);
                    }
                    else if (addPosX && addNegY) {
                        quarterTorus = ShapeTorus.newTorusWithEndCaps(
                                spanX, pipeRadius, 
                                numPointsInTorus, numPoints, 
                                90, 180, capPosX ? capType : 0, capNegY ? capType : 0);
                        quarterTorus.offset( centerX + spanX, centerY - spanY, 0);

                    }
                    else if (addPosX && addPosY) {
                        quarterTorus = ShapeTorus.newTorusWithEndCaps(
                                spanX, pipeRadius, 
                                numPointsInTorus, numPoints, 
                                180, 270, capPosY ? capType : 0, capPosX ? capType : 0);
                        quarterTorus.offset( centerX + spanX, centerY + spanY, 0);
                    }
                    else {
                        // The only L left is the -X and +Y pair.
                        quarterTorus = ShapeTorus.newTorusWithEndCaps(
                                spanX, pipeRadius, 
                                numPointsInTorus, numPoints, 
                                270, 360, capNegX ? capType : 0, capPosY ? capType : 0);
                        quarterTorus.offset( centerX - spanX, centerY + spanY, 0);
                    }
                    transfer( quarterTorus );
                    quarterTorus = null;
            }
            else {
                // arm1IsTorus is set by any Y arm and arm2IsTorus by any X arm; with neither, both
                // pieces are still built as short stubs crossing at the center.
                bool arm1IsTorus = addNegY || addPosY;
                bool arm2IsTorus = addNegX || addPosX;
                bool noTorus = !arm1IsTorus && !arm2IsTorus;

                // Extra length beyond the pipe radius at a free end: pipeRadius for boxes, and 0
                // for cylinders while capType is not flat.
                double roundExtend = pipeRadius;
                if (numPoints > 0 && capType != ShapeCaps.flat) roundExtend = 0;

                if (arm2IsTorus || noTorus) {
                    // An end is capped when it is free (no arm and no crossing Y piece) or when
                    // its arm is present and its cap flag is set; an armless end that meets the Y
                    // piece stays open.
                    includeEndCaps = 
                        (!addNegX && !arm1IsTorus) || (addNegX && capNegX);
                    bool includeEndCaps2 = 
                        (!addPosX && !arm1IsTorus) || (addPosX && capPosX);

                    // Each end reaches the arm tip, stops at the center when Y arms run both ways,
                    // or stops at the pipe's far side; with centerX 0, spanX 5, radius 1, only -X
                    // and a cylinder, the ends are -5 and 1.
                    if (addNegX) firstEnd = centerX - spanX;
                    else if (!arm1IsTorus) firstEnd = centerX - pipeRadius - roundExtend;
                    else if (addNegY && addPosY) firstEnd = centerX;
                    else firstEnd = centerX - pipeRadius;

                    if (addPosX) secondEnd = centerX + spanX;
                    else if (!arm1IsTorus) secondEnd = centerX + pipeRadius + roundExtend;
                    else if (addNegY && addPosY) secondEnd = centerX;
                    else secondEnd = centerX + pipeRadius;

                    if (numPoints == 0) {
                        theFirstShape = new ShapeCube( firstEnd, secondEnd, 
                            centerY - pipeRadius, centerY + pipeRadius, 
                            -pipeRadius, pipeRadius,
                            includeEndCaps, includeEndCaps2, true, true, true, true, true,
                            ShapeCube.ShapeCubeUV.none );
                    }
                    else {
                        // The cylinder gets the full end-to-end length and is offset to the
                        // midpoint of the ends at centerY; the example above gives length 6 at x =
                        // -2.
                        theCyl = new ShapeCylinder( ShapeAxis.x, 
                                secondEnd - firstEnd, pipeRadius, numPoints );
                        if (includeEndCaps) theCyl.appendRoundCap( 1.0, numSegments, false );
                        if (includeEndCaps2) theCyl.appendRoundCap( 1.0, numSegments, true );

                        theCyl.offset( (firstEnd + secondEnd) * 0.5, centerY, 0 );
                        theFirstShape = theCyl;
                    }
                    transfer( theFirstShape );
                    theFirstShape = null;
                }

                if (arm1IsTorus || noTorus) {
                    includeEndCaps = 
                        (!addNegY && !arm2IsTorus) || (addNegY && capNegY);
                    bool includeEndCaps2 =
                        (!addPosY && !arm2IsTorus) || (addPosY && capPosY);

                    if (addNegY) firstEnd = centerY - spanY;
                    else if (!arm2IsTorus) firstEnd = centerY - pipeRadius - roundExtend;
                    else if (addNegX && addPosX) firstEnd = centerY;
                    else firstEnd = centerY - pipeRadius;

                    if (addPosY) secondEnd = centerY + spanY;
                    else if (!arm2IsTorus) secondEnd = centerY + pipeRadius + roundExtend;
                    else if (addNegX && addPosX) secondEnd = centerY;
                    else secondEnd = centerY + pipeRadius;

                    if (numPoints == 0) {
                        theFirstShape = new ShapeCube( 					
                                centerX - pipeRadius, centerX + pipeRadius, 
                                firstEnd, secondEnd, 
                                -pipeRadius, pipeRadius,
                                true, true, includeEndCaps, includeEndCaps2, true, true, true, ShapeCube.ShapeCubeUV.none );
                    }
                    else {
                        theCyl = new ShapeCylinder( ShapeAxis.y, 
                                secondEnd - firstEnd, pipeRadius, numPoints );
                        if (includeEndCaps) theCyl.appendRoundCap( 1.0, numSegments, false );
                        if (includeEndCaps2) theCyl.appendRoundCap( 1.0, numSegments, true );

                        theCyl.offset( centerX, (firstEnd + secondEnd) * 0.5, 0 );
                        theFirstShape = theCyl;
                    }

                    // A nonzero vertex count means the X piece already exists, so this piece is
                    // merged; otherwise it is transferred in first.
                    if (numVertices != 0) {
                            merge( theFirstShape, true );
                    }
                    else {
                        transfer( theFirstShape );
                    }
                    theFirstShape = null;
                }
            }
        }

    }

}
