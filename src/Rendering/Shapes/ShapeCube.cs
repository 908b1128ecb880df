/*
 * Builds box meshes for the shared ShapeCore buffers: vertex positions in locArray, optional
 * texture coordinates in uvArray, optional normals in normalArray, and triangle indices in
 * indiceArray. The main constructor emits up to six independent faces in a fixed order (negX,
 * posX, negY, posY, negZ, posZ). The UV and normal passes walk the same face flags in that same
 * order, so entry k of every array describes vertex k. Two overloads feed it full or
 * origin-centred bounds. A separate constructor makes a minimal eight-corner box with shared
 * vertices and no normals or UVs.
 */
using Rendering.Mathe;

namespace Rendering.Shapes {
  public class ShapeCube : ShapeCore {
    /// <summary>
    /// Each enabled face gets its own four vertices and two triangles, so faces never share
    /// vertices and each can carry its own normal and UV corners. The bounds need not be ordered;
    /// normal signs adapt when a pair is swapped.
    /// </summary>
    public ShapeCube(double negX, double posX, double negY, double posY, double negZ, double posZ, bool addNegX, bool addPosX,
                     bool addNegY, bool addPosY, bool addNegZ, bool addPosZ, bool includeNormals, ShapeCubeUV texCoords) {
      // With no face flags set, the constructor returns before any array is allocated or any count
      // is written.
      int numSquare = (addNegX ? 1 : 0) + (addPosX ? 1 : 0) + (addNegY ? 1 : 0) + (addPosY ? 1 : 0) + (addNegZ ? 1 : 0) + (addPosZ ? 1 : 0);
      if ( numSquare == 0 )
        return;

      // Example: three faces enabled gives 12 vertices, 36 position floats and 18 indices.
      numVertices = numSquare * 4;
      locArray    = new float[numVertices * 3];
      int locIndex = 0;

      // Every face writes its corners so that the index pattern at the end (2,1,0 then 0,3,2)
      // splits it into two triangles; keep the corner order in step with that pattern and with the
      // UV corners below.
      if ( addNegX ) {
        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)negZ;
      }
      if ( addPosX ) {
        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)posZ;
      }
      if ( addNegY ) {
        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)negZ;
      }
      if ( addPosY ) {
        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)posZ;
      }
      if ( addNegZ ) {
        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)negZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)negZ;
      }
      if ( addPosZ ) {
        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)posY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)posX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)posZ;

        locArray[locIndex++] = (float)negX;
        locArray[locIndex++] = (float)negY;
        locArray[locIndex++] = (float)posZ;
      }

      // Any UV mode other than none allocates two floats per vertex; the mode then picks which
      // corner values are written.
      if ( texCoords != ShapeCubeUV.none ) {
        useUV   = true;
        uvArray = new float[numVertices * 2];
      }

      // Every face maps to the whole 0..1 texture square, so the same image repeats on each face;
      // the corner order differs per face to match that face's vertex order.
      if ( texCoords == ShapeCubeUV.same_6_sides ) {
        int uvIndex = 0;
        if ( addNegX ) {
          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 1.0f;
        }
        if ( addPosX ) {
          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.0f;
        }
        if ( addNegY ) {
          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 1.0f;
        }
        if ( addPosY ) {
          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 1.0f;
        }
        if ( addNegZ ) {
          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 1.0f;
        }
        if ( addPosZ ) {
          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.0f;
        }
      }
      else if ( texCoords == ShapeCubeUV.grid_3x2 ) {
        // The texture is read as three columns (u 0, 0.333, 0.667, 1) and two rows (v 0..0.5,
        // 0.5..1). negX and posX use column 0, negY and posY column 1, negZ and posZ column 2. The
        // neg face of each axis takes the v 0.5..1 row and the pos face the 0..0.5 row. For
        // example, negZ spans u 0.667..1 and v 0.5..1.
        int uvIndex = 0;
        if ( addNegX ) {
          uvArray[uvIndex++] = 0.333f;
          uvArray[uvIndex++] = 0.5f;

          uvArray[uvIndex++] = 0.333f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.5f;
        }
        if ( addPosX ) {
          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 0.333f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 0.333f;
          uvArray[uvIndex++] = 0.5f;

          uvArray[uvIndex++] = 0.0f;
          uvArray[uvIndex++] = 0.5f;
        }
        if ( addNegY ) {
          uvArray[uvIndex++] = 0.333f;
          uvArray[uvIndex++] = 0.5f;

          uvArray[uvIndex++] = 0.333f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.667f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.667f;
          uvArray[uvIndex++] = 0.5f;
        }
        if ( addPosY ) {
          uvArray[uvIndex++] = 0.333f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 0.667f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 0.667f;
          uvArray[uvIndex++] = 0.5f;

          uvArray[uvIndex++] = 0.333f;
          uvArray[uvIndex++] = 0.5f;
        }
        if ( addNegZ ) {
          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.5f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.667f;
          uvArray[uvIndex++] = 1.0f;

          uvArray[uvIndex++] = 0.667f;
          uvArray[uvIndex++] = 0.5f;
        }
        if ( addPosZ ) {
          uvArray[uvIndex++] = 0.667f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.0f;

          uvArray[uvIndex++] = 1.0f;
          uvArray[uvIndex++] = 0.5f;

          uvArray[uvIndex++] = 0.667f;
          uvArray[uvIndex++] = 0.5f;
        }
      }

      // Each face has one flat normal along its own axis, copied to all four of its vertices.
      if ( includeNormals ) {
        useNormal   = true;
        normalArray = new float[numVertices * 3];
        int normIndex = 0;

        if ( addNegX ) {
          // The sign depends only on the order of the other two bounds. For negX, it is -1 when Y
          // and Z are both ordered or both swapped, and +1 when exactly one is swapped. With
          // bounds -1..1 on both, it is -1. With posY=-1 and negY=1 but Z unchanged, it becomes
          // +1, because swapping one axis mirrors the face.
          float normV = ((posY >= negY) == (posZ >= negZ)) ? -1.0f : 1.0f;
          for ( int i = 0; i < 4; i++ ) {
            normalArray[normIndex++] = normV;
            normalArray[normIndex++] = 0.0f;
            normalArray[normIndex++] = 0.0f;
          }
        }
        if ( addPosX ) {
          float normV = ((posY >= negY) == (posZ >= negZ)) ? 1.0f : -1.0f;
          for ( int i = 0; i < 4; i++ ) {
            normalArray[normIndex++] = normV;
            normalArray[normIndex++] = 0.0f;
            normalArray[normIndex++] = 0.0f;
          }
        }
        if ( addNegY ) {
          float normV = ((posX >= negX) == (posZ >= negZ)) ? -1.0f : 1.0f;
          for ( int i = 0; i < 4; i++ ) {
            normalArray[normIndex++] = 0.0f;
            normalArray[normIndex++] = normV;
            normalArray[normIndex++] = 0.0f;
          }
        }
        if ( addPosY ) {
          float normV = ((posX >= negX) == (posZ >= negZ)) ? 1.0f : -1.0f;
          for ( int i = 0; i < 4; i++ ) {
            normalArray[normIndex++] = 0.0f;
            normalArray[normIndex++] = normV;
            normalArray[normIndex++] = 0.0f;
          }
        }
        if ( addNegZ ) {
          float normV = ((posX >= negX) == (posY >= negY)) ? -1.0f : 1.0f;
          for ( int i = 0; i < 4; i++ ) {
            normalArray[normIndex++] = 0.0f;
            normalArray[normIndex++] = 0.0f;
            normalArray[normIndex++] = normV;
          }
        }
        if ( addPosZ ) {
          float normV = ((posX >= negX) == (posY >= negY)) ? 1.0f : -1.0f;
          for ( int i = 0; i < 4; i++ ) {
            normalArray[normIndex++] = 0.0f;
            normalArray[normIndex++] = 0.0f;
            normalArray[normIndex++] = normV;
          }
        }
      }

      // Six indices per face; locI moves to the next face's first vertex, since faces are stored
      // four vertices apiece in emission order.
      indiceArray = new int[numSquare * 2 * 3];
      numIndices  = 0;

      int locI = 0;
      for ( int i = 0; i < numSquare; i++ ) {
        indiceArray[numIndices++] = locI + 2;
        indiceArray[numIndices++] = locI + 1;
        indiceArray[numIndices++] = locI;
        indiceArray[numIndices++] = locI;
        indiceArray[numIndices++] = locI + 3;
        indiceArray[numIndices++] = locI + 2;
        locI += 4;
      }
    }

    /// <summary>
    /// All six faces, with independently given bounds on each axis.
    /// </summary>
    public ShapeCube(double negX, double posX, double negY, double posY, double negZ, double posZ, bool includeNormals, ShapeCubeUV texCoords) :
      this(negX, posX, negY, posY, negZ, posZ, true, true, true, true, true, true, includeNormals, texCoords) { }

    /// <summary>
    /// A box centred on the origin, with each radius as a half-extent; a radius of 2 gives a side
    /// of 4.
    /// </summary>
    public ShapeCube(double radiusX, double radiusY, double radiusZ, bool includeNormals, ShapeCubeUV texCoords) :
      this(-radiusX, radiusX, -radiusY, radiusY, -radiusZ, radiusZ, true, true, true, true, true, true, includeNormals, texCoords) { }

    /// <summary>
    /// Eight shared corners: indices 0-3 lie at +Z and 4-7 at -Z, each group in the order (-x,+y),
    /// (+x,+y), (+x,-y), (-x,-y). Shared corners leave no room for per-face normals or UVs, so
    /// neither is built. The 36 indices form twelve triangles, two per side.
    /// </summary>
    public ShapeCube(double radiusX, double radiusY, double radiusZ) {
      numVertices = 8;
      locArray    = new float[numVertices * 3];

      int locIndex = 0;
      locArray[locIndex++] = (float)(-radiusX);
      locArray[locIndex++] = (float)(radiusY);
      locArray[locIndex++] = (float)(radiusZ);

      locArray[locIndex++] = (float)(radiusX);
      locArray[locIndex++] = (float)(radiusY);
      locArray[locIndex++] = (float)(radiusZ);

      locArray[locIndex++] = (float)(radiusX);
      locArray[locIndex++] = (float)(-radiusY);
      locArray[locIndex++] = (float)(radiusZ);

      locArray[locIndex++] = (float)(-radiusX);
      locArray[locIndex++] = (float)(-radiusY);
      locArray[locIndex++] = (float)(radiusZ);

      locArray[locIndex++] = (float)(-radiusX);
      locArray[locIndex++] = (float)(radiusY);
      locArray[locIndex++] = (float)(-radiusZ);

      locArray[locIndex++] = (float)(radiusX);
      locArray[locIndex++] = (float)(radiusY);
      locArray[locIndex++] = (float)(-radiusZ);

      locArray[locIndex++] = (float)(radiusX);
      locArray[locIndex++] = (float)(-radiusY);
      locArray[locIndex++] = (float)(-radiusZ);

      locArray[locIndex++] = (float)(-radiusX);
      locArray[locIndex++] = (float)(-radiusY);
      locArray[locIndex++] = (float)(-radiusZ);

      indiceArray = new int[36];
      // First pair: the +Z side, corners 0-3.
      indiceArray[numIndices++] = 2;
      indiceArray[numIndices++] = 1;
      indiceArray[numIndices++] = 0;
      indiceArray[numIndices++] = 0;
      indiceArray[numIndices++] = 3;
      indiceArray[numIndices++] = 2;
      // The -Z side, corners 4-7.
      indiceArray[numIndices++] = 4;
      indiceArray[numIndices++] = 5;
      indiceArray[numIndices++] = 6;
      indiceArray[numIndices++] = 6;
      indiceArray[numIndices++] = 7;
      indiceArray[numIndices++] = 4;
      // The +Y side (corners 0, 1, 4, 5), then the -Y side (2, 3, 6, 7).
      indiceArray[numIndices++] = 4;
      indiceArray[numIndices++] = 0;
      indiceArray[numIndices++] = 1;
      indiceArray[numIndices++] = 1;
      indiceArray[numIndices++] = 5;
      indiceArray[numIndices++] = 4;
      indiceArray[numIndices++] = 6;
      indiceArray[numIndices++] = 2;
      indiceArray[numIndices++] = 3;
      indiceArray[numIndices++] = 3;
      indiceArray[numIndices++] = 7;
      indiceArray[numIndices++] = 6;
      // The -X side (corners 0, 3, 4, 7), then the +X side (1, 2, 5, 6).
      indiceArray[numIndices++] = 7;
      indiceArray[numIndices++] = 3;
      indiceArray[numIndices++] = 0;
      indiceArray[numIndices++] = 0;
      indiceArray[numIndices++] = 4;
      indiceArray[numIndices++] = 7;
      indiceArray[numIndices++] = 5;
      indiceArray[numIndices++] = 1;
      indiceArray[numIndices++] = 2;
      indiceArray[numIndices++] = 2;
      indiceArray[numIndices++] = 6;
      indiceArray[numIndices++] = 5;
    }

    /// <summary>
    /// Selects the UV layout for the face-based constructors: none allocates no UVs, same_6_sides
    /// repeats the full square, and grid_3x2 gives each face one cell of a three-by-two atlas.
    /// </summary>
    public enum ShapeCubeUV {
      none,
      same_6_sides,
      grid_3x2,
    }
  }
}
