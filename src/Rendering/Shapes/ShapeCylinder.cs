/*
 * Generates cylinder meshes, full or partial arcs, into the ShapeCore buffers, and extends them
 * with end caps. The constructor always builds the tube around the Z axis, with rings in the XY
 * plane. It lays vertices out column by column around the arc and row by row along the length,
 * indexes quads between neighbouring columns, and then rotates the result onto the requested axis.
 * The append methods build each cap as a separate Z-aligned shape, shape it with taper, scale and
 * offset calls, rotate it the same way and merge it in. They therefore rely on the fields the
 * constructor stored: radius, half length, angles, segment count, flatFaces and uniqueEnds.
 */
using Rendering.Mathe;

namespace Rendering.Shapes {
  public class ShapeCylinder : ShapeCore {
    /// <summary>
    /// Kept after construction so that the append methods can rebuild matching caps and rotate them
    /// the same way.
    /// </summary>
    public ShapeAxis whichAxis;
    public double    lengthFull;
    public double    lengthHalf;
    public double    tubeRadius;
    public double    angleStart;
    public double    angleEnd;
    /// <summary>
    /// Signed sweep in degrees; a negative value runs the columns backwards and inverts normals in
    /// both the tube and the round cap.
    /// </summary>
    public double    angleRange;
    public int       numSegmentsLength;
    public int       numSegmentsTube;
    public bool      flatFaces;
    /// <summary>
    /// When true, the column at the end angle is a separate vertex column instead of wrapping back
    /// to column 0. That extra column is needed for UV seams, flat normals and open arcs.
    /// </summary>
    public bool      uniqueEnds;

    public ShapeCylinder(ShapeAxis axis, double length, double radius, double startAngle, double endAngle,
                         int numLengthSegments, int numTubeSegments, bool createTexCoords, bool flatFaces) {
      whichAxis      = axis;
      lengthFull     = length;
      lengthHalf     = length / 2.0;
      tubeRadius     = radius;
      angleStart     = startAngle;
      angleEnd       = endAngle;
      angleRange     = angleEnd - angleStart;
      numSegmentsLength = numLengthSegments;
      numSegmentsTube   = numTubeSegments;
      useNormal      = true;
      useUV          = createTexCoords;
      this.flatFaces = flatFaces;
      // The -270..90 default sweep gives matching start and end angles, so a plain smooth full
      // tube is the only case that shares its seam.
      uniqueEnds = createTexCoords || flatFaces || !MathUtils.isSameAngle(startAngle, endAngle);

      // Zero length segments leaves the shape with fields set but no vertex or index arrays.
      if ( numLengthSegments == 0 )
        return;

      // Example: 8 tube segments and 2 length segments with uniqueEnds gives 9 columns × 3 rows =
      // 27 vertices. Flat faces doubles this to 54, with the second copy starting at
      // numSegTubeVert.
      int numSegTube = numSegmentsTube + (uniqueEnds ? 1 : 0);
      numVertices = (numSegmentsLength + 1) * numSegTube;
      int numSegTubeVert = numVertices;
      if ( flatFaces )
        numVertices *= 2;
      locArray    = new float[numVertices * 3];
      normalArray = new float[numVertices * 3];
      if ( createTexCoords )
        uvArray = new float[numVertices * 2];

      int locIndex = 0;
      int normIndex = 0;
      int uvIndex = 0;

      // Flat shading stores every position twice. Group 0 holds the normal of the face after the
      // column and group 1 the normal of the face before it, so each quad can use one normal at
      // all four corners.
      int gMax = flatFaces ? 2 : 1;
      for ( int group = 0; group < gMax; group++ ) {
        for ( int i = 0; i < numSegTube; i++ ) {
          // frac is divided by the segment count, not the column count, so an extra unique-end
          // column lands exactly on angleEnd (frac 1).
          double frac  = i / (double)numSegmentsTube;
          double angle = angleRange * frac + angleStart;
          double tubeY = MathUtils.cosDegrees(angle);
          double tubeZ = MathUtils.sinDegrees(angle);
          float locY = (float)(tubeY * tubeRadius);
          float locZ = (float)(tubeZ * tubeRadius);

          float normY;
          float normZ;
          // The normal is taken half a segment ahead (group 0) or behind (group 1). Example with 4
          // segments and a sweep of -270..90: column 0, group 0 gets -270 + 360·1/8 = -225°.
          // Column 1, group 1 gets iVal 1 and so the same -225°, and both corners of that face
          // match.
          if ( flatFaces ) {
            double iVal  = i * 2 + ((group == 0) ? 1 : -1);
            double frac2 = iVal / (double)(numSegmentsTube * 2);
            double angle2 = angleRange * frac2 + angleStart;
            normY = (float)MathUtils.cosDegrees(angle2);
            normZ = (float)MathUtils.sinDegrees(angle2);
          }
          else {
            normY = (float)tubeY;
            normZ = (float)tubeZ;
          }

          // The first UV coordinate follows the position around the arc (0..1) and the second
          // follows the position along the length (0..1).
          float uvV = (float)frac;
          // The vertex index is group·numSegTubeVert + i·(numSegmentsLength+1) + j; the index loop
          // below depends on this column-major order.
          for ( int j = 0; j <= numSegmentsLength; j++ ) {
            double jFrac = j / (double)numSegmentsLength;
            locArray[locIndex++] = locY;
            locArray[locIndex++] = locZ;
            locArray[locIndex++] = (float)(lengthFull * jFrac - lengthHalf);

            normalArray[normIndex++] = normY;
            normalArray[normIndex++] = normZ;
            normalArray[normIndex++] = 0.0f;

            if ( createTexCoords ) {
              uvArray[uvIndex++] = uvV;
              uvArray[uvIndex++] = (float)jFrac;
            }

            // A negative sweep negates the radial X and Y parts of the normal, so those normals
            // point toward the axis.
            if ( angleRange < 0.0 ) {
              normalArray[normIndex - 2] = -normalArray[normIndex - 2];
              normalArray[normIndex - 3] = -normalArray[normIndex - 3];
            }
          }
        }
      }
      numIndices = numSegmentsLength * numSegmentsTube * 2 * 3;
      indiceArray = new int[numIndices];
      numIndices  = 0;
      int locI1 = 0;
      // locI2 starts at the next column. With flat faces it also starts in group 1, so each quad's
      // near edge uses group 0 normals and its far edge uses group 1 normals, both aimed at the
      // face centre.
      int locI2 = numSegmentsLength + 1;
      if ( flatFaces )
        locI2 += numSegTubeVert;
      for ( int i = 0; i < numSegmentsTube; i++ ) {
        // Without unique ends there is no column at angleEnd, so the last quad strip joins back to
        // column 0. Flat faces always set uniqueEnds, which keeps this wrap out of the two-group
        // layout.
        if ( !uniqueEnds && i == numSegmentsTube - 1 )
          locI2 = 0;
        for ( int j = 0; j < numSegmentsLength; j++ ) {
          // Each quad between rows j and j+1 of two neighbouring columns becomes two triangles.
          indiceArray[numIndices++] = locI1;
          indiceArray[numIndices++] = locI2;
          indiceArray[numIndices++] = locI1 + 1;

          indiceArray[numIndices++] = locI2 + 1;
          indiceArray[numIndices++] = locI1 + 1;
          indiceArray[numIndices++] = locI2;

          locI1++;
          locI2++;
        }
        // Each column holds numSegmentsLength+1 rows but only numSegmentsLength quads, so both
        // cursors skip the column's last row.
        locI1++;
        locI2++;
      }

      // The tube was built along Z; x and y axes are reached by one rotate90 call, and the cap
      // methods repeat the same choice.
      if ( whichAxis == ShapeAxis.x )
        rotate90(ShapeDir.posY);
      else if ( whichAxis == ShapeAxis.y )
        rotate90(ShapeDir.negX);
    }

    public ShapeCylinder(ShapeAxis axis, double length, double radius, double startAngle, double endAngle,
                         int numLengthSegments, int numTubeSegments, bool createTexCoords) :
      this(axis, length, radius, startAngle, endAngle, numLengthSegments, numTubeSegments, createTexCoords, false) { }

    /// <summary>
    /// The -270..90 sweep covers a full 360° turn and starts at -270°, where the cosine is 0 and
    /// the sine is 1, so the first column sits at (0, radius).
    /// </summary>
    public ShapeCylinder(ShapeAxis axis, double length, double radius,
                         int numLengthSegments, int numTubeSegments, bool createTexCoords, bool flatFaces) :
      this(axis, length, radius, -270.0, 90.0, numLengthSegments, numTubeSegments, createTexCoords, flatFaces) { }

    public ShapeCylinder(ShapeAxis axis, double length, double radius,
                         int numLengthSegments, int numTubeSegments, bool createTexCoords) :
      this(axis, length, radius, -270.0, 90.0, numLengthSegments, numTubeSegments, createTexCoords, false) { }

    /// <summary>
    /// A single length segment: each column has just its two end vertices.
    /// </summary>
    public ShapeCylinder(ShapeAxis axis, double length, double radius, int numTubeSegments, bool createTexCoords) :
      this(axis, length, radius, -270.0, 90.0, 1, numTubeSegments, createTexCoords, false) { }

    public ShapeCylinder(ShapeAxis axis, double length, double radius, int numTubeSegments) :
      this(axis, length, radius, -270.0, 90.0, 1, numTubeSegments, false, false) { }

    /// <summary>
    /// Builds a cone-shaped cap from a separate unit-length Z cylinder with numSegmentsToCenter
    /// rings. One end is tapered to a point, and the cap is then stretched to capScale × radius and
    /// moved onto the chosen end. A capScale of 0 gives a flat disc, with flat faces disabled for
    /// it.
    /// </summary>
    public void appendEndCap(double capScale, int numSegmentsToCenter, bool posEnd) {
      double endLength = tubeRadius * capScale;

      ShapeCylinder cylinder = new ShapeCylinder(
        ShapeAxis.z, 1.0, tubeRadius, angleStart, angleEnd, numSegmentsToCenter, numSegmentsTube, useUV, flatFaces && endLength != 0);

      // Shifts the cap's UVs by one unit in the second coordinate, up for the positive end and
      // down for the negative end, so the cap's range sits next to the tube's 0..1.
      cylinder.offsetUV(0.0, posEnd ? 1.0 : -1.0);
      if ( posEnd ) {
        // Full radius at the end that touches the tube, zero at the tip.
        cylinder.taper(ShapeAxis.z, -cylinder.lengthHalf, cylinder.lengthHalf, 1.0, 0.0);
        cylinder.scale(1.0, 1.0, endLength, false);
        cylinder.createNormals(flatFaces ? 1.0f : -1.0f);
        // After scaling, the cap spans ±endLength/2, so this offset puts its base at +lengthHalf.
        // Example: radius 2, capScale 0.5 and length 10 give endLength 1, a base at z 5 and a tip
        // at z 6.
        cylinder.offset(0.0, 0.0, endLength / 2.0 + lengthHalf);
      }
      else {
        cylinder.taper(ShapeAxis.z, -cylinder.lengthHalf, cylinder.lengthHalf, 0.0, 1.0);
        cylinder.scale(1.0, 1.0, endLength, false);
        cylinder.createNormals(flatFaces ? 1.0f : -1.0f);
        cylinder.offset(0.0, 0.0, -(endLength / 2.0 + lengthHalf));
      }

      // The host shape was already rotated in its constructor, so the Z-built cap must get the
      // same rotation before merging.
      if ( whichAxis == ShapeAxis.x )
        cylinder.rotate90(ShapeDir.posY);
      else if ( whichAxis == ShapeAxis.y )
        cylinder.rotate90(ShapeDir.negX);

      merge(cylinder, true);
    }

    /// <summary>
    /// Like appendEndCap with a single segment, except that the normals are edited by hand instead
    /// of regenerated. Rim vertices keep their radial tube normals and tip vertices point straight
    /// along the axis.
    /// </summary>
    public void appendSmoothCap(double capScale, bool posEnd) {
      double endLength = tubeRadius * capScale;

      ShapeCylinder cylinder = new ShapeCylinder(
        ShapeAxis.z, 1.0, tubeRadius, angleStart, angleEnd, 1, numSegmentsTube, useUV, flatFaces && endLength != 0);

      cylinder.offsetUV(0.0, posEnd ? 1.0 : -1.0);
      if ( posEnd ) {
        cylinder.taper(ShapeAxis.z, -cylinder.lengthHalf, cylinder.lengthHalf, 1.0, 0.0);
        cylinder.scale(1.0, 1.0, endLength, false);
        // With one length segment each column alternates row 0 and row 1, so odd vertices are the
        // rows at +Z, which the taper collapsed to the tip.
        for ( int i = 1; i < cylinder.numVertices; i += 2 ) {
          int normI = i * 3;
          cylinder.normalArray[normI] = 0.0f;
          cylinder.normalArray[normI + 1] = 0.0f;
          cylinder.normalArray[normI + 2] = 1.0f;
        }

        cylinder.offset(0.0, 0.0, endLength / 2.0 + lengthHalf);
      }
      else {
        cylinder.taper(ShapeAxis.z, -cylinder.lengthHalf, cylinder.lengthHalf, 0.0, 1.0);
        cylinder.scale(1.0, 1.0, endLength, false);
        // At the negative end the tip is row 0, so the even vertices get the -Z normal.
        for ( int i = 0; i < cylinder.numVertices; i += 2 ) {
          int normI = i * 3;
          cylinder.normalArray[normI] = 0.0f;
          cylinder.normalArray[normI + 1] = 0.0f;
          cylinder.normalArray[normI + 2] = -1.0f;
        }
        cylinder.offset(0.0, 0.0, -(endLength / 2.0 + lengthHalf));
      }

      if ( whichAxis == ShapeAxis.x )
        cylinder.rotate90(ShapeDir.posY);
      else if ( whichAxis == ShapeAxis.y )
        cylinder.rotate90(ShapeDir.negX);

      merge(cylinder, true);
    }

    /// <summary>
    /// Builds a quarter-circle profile swept around the tube's arc, a dome, directly into a new
    /// ShapeCore. Ring i sits at 90·i/numSegmentsToCenter degrees from the rim toward the pole. The
    /// dome is built at +Z, then scaled by capScale, mirrored for the negative end, moved onto the
    /// tube end, rotated and merged.
    /// </summary>
    public void appendRoundCap(double capScale, int numSegmentsToCenter, bool posEnd) {
      // With unique ends the pole ring is stored as a full ring of coincident points. Otherwise
      // rings stop short of 90° and a single pole vertex is added at the end of the array.
      bool hasCenter = uniqueEnds;
      int numSegRad = numSegmentsToCenter + (hasCenter ? 1 : 0);
      int numSegTub = numSegmentsTube    + (uniqueEnds ? 1 : 0);

      ShapeCore core = new ShapeCore();
      core.numVertices = numSegTub * numSegRad;
      int numSegTubVert = core.numVertices;
      // Flat shading needs four copies of every position, one per corner of the quad it serves.
      // Example: 8 tube segments, 3 rings to centre and no unique ends give 3×8 = 24 ring vertices
      // plus 1 pole = 25.
      if ( flatFaces )
        core.numVertices *= 4;
      else if ( !hasCenter )
        core.numVertices++;

      core.useNormal = true;
      core.useUV     = useUV;
      core.locArray  = new float[core.numVertices * 3];
      core.normalArray = new float[core.numVertices * 3];
      if ( core.useUV )
        core.uvArray = new float[core.numVertices * 2];

      int locIndex = 0;
      int normIndex = 0;
      int uvIndex = 0;
      // Groups 0/1 take the ring normal half a step toward the pole and groups 2/3 half a step
      // back. Groups 0/2 take the tube normal half a step ahead and groups 1/3 half a step behind.
      // Each quad then reads its four corners from the four groups, all aimed at the quad centre.
      int gMax = flatFaces ? 4 : 1;
      for ( int group = 0; group < gMax; group++ ) {
        for ( int i = 0; i < numSegRad; i++ ) {
          double cirFrac  = i / (double)numSegmentsToCenter;
          double cirAngle = 90.0 * cirFrac;
          double cirCos = MathUtils.cosDegrees(cirAngle);
          double cirSin = MathUtils.sinDegrees(cirAngle);

          float uvV = (float)(posEnd ? cirFrac : 1.0 - cirFrac);

          double normCirCos = 0.0;
          double normCirSin = 0.0;
          if ( flatFaces) {
            double cirVal  = i * 2 + ((group == 0 || group == 1) ? 1 : -1);
            double cirFrac2 = cirVal / (double)(numSegmentsToCenter * 2);
            double cirAngle2 = 90.0 * cirFrac2;
            normCirCos = MathUtils.cosDegrees(cirAngle2);
            normCirSin = MathUtils.sinDegrees(cirAngle2);
          }

          for ( int j = 0; j < numSegTub; j++ ) {
            double tubFrac  = j / (double)numSegmentsTube;
            double tubAngle = angleRange * tubFrac + angleStart;
            double tubCos = MathUtils.cosDegrees(tubAngle);
            double tubSin = MathUtils.sinDegrees(tubAngle);

            // A point on the unit sphere scaled by the tube radius: ring 0 matches the tube's rim,
            // and the last ring reaches z = radius.
            double locX = cirCos * tubCos;
            double locY = cirCos * tubSin;
            double locZ = cirSin;
            core.locArray[locIndex++] = (float)(locX * tubeRadius);
            core.locArray[locIndex++] = (float)(locY * tubeRadius);
            core.locArray[locIndex++] = (float)(locZ * tubeRadius);

            if ( flatFaces ) {
              double normTubAngle;
              {
                double tubVal  = j * 2;
                switch ( group ) {
                  case 0:
                  case 2:
                    tubVal += 1;
                    break;

                  default:
                    tubVal += -1;
                    break;
                }

                double tubFrac2 = tubVal / (double)(numSegmentsTube * 2);
                normTubAngle = angleRange * tubFrac2 + angleStart;
              }

              double normTubCos = MathUtils.cosDegrees(normTubAngle);
              double normTubSin = MathUtils.sinDegrees(normTubAngle);

              core.normalArray[normIndex++] = (float)(normCirCos * normTubCos);
              core.normalArray[normIndex++] = (float)(normCirCos * normTubSin);
              core.normalArray[normIndex++] = (float)normCirSin;
            }
            else {
              // On a sphere the smooth normal is the unit position itself.
              core.normalArray[normIndex++] = (float)locX;
              core.normalArray[normIndex++] = (float)locY;
              core.normalArray[normIndex++] = (float)locZ;
            }

            if ( angleRange < 0.0 ) {
              core.normalArray[normIndex - 1] = -core.normalArray[normIndex - 1];
              core.normalArray[normIndex - 2] = -core.normalArray[normIndex - 2];
              core.normalArray[normIndex - 3] = -core.normalArray[normIndex - 3];
            }

            if ( core.useUV ) {
              core.uvArray[uvIndex++] = (float)tubFrac;
              core.uvArray[uvIndex++] = uvV;
            }
          }
        }
      }
      // The pole vertex gets no UV entry; its slot keeps whatever value the new array starts with.
      if ( !hasCenter ) {
        core.locArray[locIndex++]    = 0.0f;
        core.locArray[locIndex++]    = 0.0f;
        core.locArray[locIndex++]    = (float)tubeRadius;
        core.normalArray[normIndex++] = 0.0f;
        core.normalArray[normIndex++] = 0.0f;
        core.normalArray[normIndex++] = (angleRange < 0.0) ? -1.0f : 1.0f;
      }

      // Every band has two triangles per segment except the band touching the pole, which has one,
      // hence N·3 fewer indices.
      core.numIndices  = numSegmentsToCenter * numSegmentsTube * 2 * 3;
      core.numIndices -= numSegmentsTube * 3;
      core.indiceArray   = new int[core.numIndices];
      core.numIndices    = 0;
      int locI1 = 0;
      int locI2 = numSegTub;
      int locJ1 = 1;
      // With flat faces, the neighbouring-column corner comes from group 1 (one group ahead) and
      // the next-ring corner from group 2 (two groups ahead); adding both reaches group 3.
      if ( flatFaces ) {
        locI2 += numSegTubVert * 2;
        locJ1 += numSegTubVert;
      }
      for ( int i = 0; i < numSegmentsToCenter; i++ ) {
        // Only without stored pole rings does the last band fan into the single pole vertex at
        // numVertices-1.
        bool lastGroup = (!hasCenter && i == numSegmentsToCenter - 1);
        for ( int j = 0; j < numSegmentsTube; j++ ) {
          int locJ2 = locJ1;
          // An offset of -j takes the last segment back to column 0 of the same ring. Example:
          // with 8 segments, j = 7 gives an offset of -7.
          if ( !uniqueEnds && j == numSegmentsTube - 1 )
            locJ2 = -j;

          core.indiceArray[core.numIndices++] = locI1 + locJ2;
          if ( lastGroup )
            core.indiceArray[core.numIndices++] = core.numVertices - 1;
          else
            core.indiceArray[core.numIndices++] = locI2 + locJ2;
          core.indiceArray[core.numIndices++] = locI1;

          // The pole band gets only the first triangle; its second would collapse onto the pole.
          if ( i < numSegmentsToCenter - 1 ) {
            core.indiceArray[core.numIndices++] = locI2;
            core.indiceArray[core.numIndices++] = locI1;
            core.indiceArray[core.numIndices++] = locI2 + locJ2;
          }

          locI1++;
          locI2++;
        }
        if ( uniqueEnds ) {
          locI1++;
          locI2++;
        }
      }

      // A capScale of 1 keeps the hemisphere round, and any other value stretches it along the
      // axis.
      if ( posEnd ) {
        if ( capScale != 1.0 )
          core.scale(1.0, 1.0, capScale, true);
        core.offset(0.0, 0.0, lengthHalf);
      }
      else {
        // The negative end is a mirror image made with a negative Z scale. Faces are reversed
        // before that scale is applied.
        core.reverseFaces(false, false);
        core.scale(1.0, 1.0, -capScale, true);
        core.offset(0.0, 0.0, -lengthHalf);
      }

      if ( whichAxis == ShapeAxis.x )
        core.rotate90(ShapeDir.posY);
      else if ( whichAxis == ShapeAxis.y )
        core.rotate90(ShapeDir.negX);

      // Moves the cap's second UV coordinate by one unit, up or down, matching the other cap
      // methods.
      core.offsetUV(0.0, posEnd ? 1.0 : -1.0);
      // With a negative capScale the normals are regenerated.
      if ( capScale < 0.0 )
        core.createNormals(flatFaces ? 1.0f : -1.0f);
      merge(core, true);
    }

    /// <summary>
    /// Scales the cross-section linearly along the shape's axis, from negScale at one end to
    /// posScale at the other. It uses whichAxis because the tube was already rotated onto that
    /// axis. Normals are regenerated only on request.
    /// </summary>
    public void taperEnds(double negScale, double posScale, bool newNormals) {
      taper(whichAxis, -lengthHalf, lengthHalf, negScale, posScale);
      if ( newNormals )
        createNormals(flatFaces ? 1.0f : 0.25f);
    }
  }
}
