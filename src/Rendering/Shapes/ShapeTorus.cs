using Rendering.Mathe;

namespace Rendering.Shapes {
  /// <summary>
  /// Ring or partial ring in the XY plane around the origin: the tube's centre runs on a circle of
  /// torusRadius, from angleStart to angleEnd in degrees counter-clockwise from +X. Vertices are
  /// stored ring by ring: for each arc step, all tube steps in sequence.
  /// </summary>
  public class ShapeTorus : ShapeCore {
    public double torusRadius;
    public double tubeRadius;
    public double angleStart;
    public double angleEnd;
    public double angleRange;
    public int    numSegmentsArc;
    public int    numSegmentsTube;
    public bool   uniqueEnds;

    public ShapeTorus(double torusRadius, double tubeRadius, int numArcSegments, int numTubeSegments,
                      double startAngle, double endAngle, bool createTexCoords) {
      this.torusRadius = torusRadius;
      this.tubeRadius  = tubeRadius;
      angleStart      = startAngle;
      angleEnd        = endAngle;
      angleRange      = angleEnd - angleStart;
      numSegmentsArc  = numArcSegments;
      numSegmentsTube = numTubeSegments;
      useNormal       = true;
      useUV           = createTexCoords;
      // An open arc needs its own last ring; a closed ring reuses the first one unless UVs must
      // differ at the seam. Around the tube a seam vertex is added only for UVs.
      uniqueEnds = createTexCoords || !MathUtils.isSameAngle(startAngle, endAngle);

      if ( numArcSegments == 0 )
        return;

      // Example: 8 arc segments of an open arc give 9 rings; 6 tube segments without UVs give 6
      // vertices per ring, so 54 vertices and 8*6*6 = 288 indices.
      int numSegArc  = numSegmentsArc + (uniqueEnds ? 1 : 0);
      int numSegTube = numSegmentsTube + (createTexCoords ? 1 : 0);
      numVertices = numSegArc * numSegTube;
      locArray    = new float[numVertices * 3];
      normalArray = new float[numVertices * 3];
      if ( createTexCoords )
        uvArray = new float[numVertices * 2];

      int locIndex = 0;
      int normIndex = 0;
      int uvIndex = 0;
      for ( int i = 0; i < numSegArc; i++ ) {
        double frac  = i / (double)numSegmentsArc;
        double angle = angleRange * frac + angleStart;
        double arcX = MathUtils.cosDegrees(angle);
        double arcY = MathUtils.sinDegrees(angle);
        for ( int j = 0; j < numSegTube; j++ ) {
          double jFrac = j / (double)numSegmentsTube;
          double tubeCos = MathUtils.cosDegrees(360.0 * jFrac);
          double tubeSin = MathUtils.sinDegrees(360.0 * jFrac);
          // The normal leans from the arc's outward direction towards +Z around the tube.
          double normX = tubeCos * arcX;
          double normY = tubeCos * arcY;
          locArray[locIndex++] = (float)(arcX * torusRadius + normX * tubeRadius);
          locArray[locIndex++] = (float)(arcY * torusRadius + normY * tubeRadius);
          locArray[locIndex++] = (float)(tubeSin * tubeRadius);

          normalArray[normIndex++] = (float)normX;
          normalArray[normIndex++] = (float)normY;
          normalArray[normIndex++] = (float)tubeSin;

          if ( createTexCoords ) {
            uvArray[uvIndex++] = (float)frac;
            uvArray[uvIndex++] = (float)jFrac;
          }
        }
      }

      numIndices = numSegmentsArc * numSegmentsTube * 2 * 3;
      indiceArray = new int[numIndices];
      numIndices  = 0;
      // A negative sweep runs the arc the other way, so the corners are swapped to keep the faces
      // wound outward.
      bool reverse = angleRange < 0.0;
      for ( int i = 0; i < numSegmentsArc; i++ ) {
        int ring1 = i * numSegTube;
        // Without a last ring of its own, the final strip joins back to the first ring.
        int ring2 = (!uniqueEnds && i == numSegmentsArc - 1) ? 0 : ring1 + numSegTube;
        for ( int j = 0; j < numSegmentsTube; j++ ) {
          int j2 = (!createTexCoords && j == numSegmentsTube - 1) ? 0 : j + 1;
          indiceArray[numIndices++] = ring1 + j;
          indiceArray[numIndices++] = reverse ? ring1 + j2 : ring2 + j;
          indiceArray[numIndices++] = reverse ? ring2 + j : ring1 + j2;

          indiceArray[numIndices++] = ring2 + j2;
          indiceArray[numIndices++] = reverse ? ring2 + j : ring1 + j2;
          indiceArray[numIndices++] = reverse ? ring1 + j2 : ring2 + j;
        }
      }
    }

    public ShapeTorus(double torusRadius, double tubeRadius, int numArcSegments, int numTubeSegments,
                      double startAngle, double endAngle) :
      this(torusRadius, tubeRadius, numArcSegments, numTubeSegments, startAngle, endAngle, false) { }

    /// <summary>
    /// Torus arc with an optional cap at each end. Only round caps are built: a dome of one tube
    /// radius, made as ShapeCylinder.appendRoundCap does and turned so it points along the arc away
    /// from its end. Any other cap type leaves that end open.
    /// </summary>
    public static ShapeCore newTorusWithEndCaps(double torusRadius, double tubeRadius, int numArcSegments, int numTubeSegments,
                      double startAngle, double endAngle, ShapeCaps capStart, ShapeCaps capEnd, bool createTexCoords = false) {
      ShapeTorus torus = new ShapeTorus(torusRadius, tubeRadius, numArcSegments, numTubeSegments, startAngle, endAngle, createTexCoords);
      if ( capStart == ShapeCaps.roundFull )
        torus.appendRoundCap(torus.angleStart, torus.angleRange < 0.0);
      if ( capEnd == ShapeCaps.roundFull )
        torus.appendRoundCap(torus.angleEnd, torus.angleRange >= 0.0);
      return torus;
    }

    /// <summary>
    /// posDir true points the dome towards increasing angles. The dome is built on a tube of no
    /// length along Z, then its x, y and z are sent to +Z, the arc's outward direction and the arc's
    /// direction of increasing angle, which is a turn, so the winding stays outward.
    /// </summary>
    private void appendRoundCap(double angle, bool posDir) {
      ShapeCylinder cap = new ShapeCylinder(ShapeAxis.z, 0.0, tubeRadius, -270.0, 90.0, 0, numSegmentsTube, useUV, false);
      cap.appendRoundCap(1.0, (numSegmentsTube + 2) / 4, posDir);

      double arcX = MathUtils.cosDegrees(angle);
      double arcY = MathUtils.sinDegrees(angle);
      MathMat4 matrix = new MathMat4();
      matrix.loadIdentity();
      matrix.matrix[0]  = 0.0;   matrix.matrix[1]  = 0.0;   matrix.matrix[2]  = 1.0;
      matrix.matrix[4]  = arcX;  matrix.matrix[5]  = arcY;  matrix.matrix[6]  = 0.0;
      matrix.matrix[8]  = -arcY; matrix.matrix[9]  = arcX;  matrix.matrix[10] = 0.0;
      matrix.matrix[12] = arcX * torusRadius;
      matrix.matrix[13] = arcY * torusRadius;
      cap.applyMatrix(matrix, true);
      merge(cap, true);
    }
  }
}
