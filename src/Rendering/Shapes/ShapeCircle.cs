/*
 * Builds a flat elliptical disc or ring mesh at a constant Z, filling the position, normal, index
 * and texture-coordinate buffers and the vertex and index counters shared with ShapeCore. Each
 * constructor and factory goes through addCircle, which allocates the buffers and resets the
 * counters, then runs a ring or disc builder for the front and, when asked, again for a reversed
 * back side.
 */
using System;

namespace Rendering.Shapes {

	public class ShapeCircle : ShapeCore {

		/// <summary>
		/// Appends a ring as interleaved vertex pairs, outer at even slots and inner at odd slots,
		/// then joins each pair with the next one using two triangles.
		/// </summary>
		private void addCircleWithHole(double centerX, double centerY, double centerZ
			, double circleRadiusX, double circleRadiusY
			, double holeRadiusX, double holeRadiusY
			, int numPoints, bool includeNormals, bool includeTexCoords, bool createFlipSide) {

			int i, numPoints2, indicesOffset;
			int locOffset, normOffset, texOffset;

			// With texture coordinates, one extra seam point is added at angle 0, so numPoints 4
			// gives 5 points and 10 ring vertices.
			numPoints2 = includeTexCoords ? numPoints + 1 : numPoints;

			// Offsets start at the count already written, so the back-side call appends after the
			// front instead of overwriting it.
			indicesOffset = numVertices;
			locOffset = numVertices * 3;
			normOffset = numVertices * 3;
			texOffset = numVertices * 2;

			numVertices += numPoints2 * 2;

			double halfNumPoints = numPoints * 0.5;

			for (i = 0; i < numPoints2; i++) {
				// With numPoints 4, i = 0..3 gives angles 0, π/2, π and 3π/2, and the seam point i
				// = 4 reuses angle 0.
				double angleInRad = (i == numPoints ? 0.0 : (Math.PI * i / halfNumPoints));

				double cosineAngleInRad = Math.Cos(angleInRad);
				double sineAngleInRad = Math.Sin(angleInRad);

				locArray[locOffset++] = (float)(centerX + cosineAngleInRad * circleRadiusX);
				locArray[locOffset++] = (float)(centerY + sineAngleInRad * circleRadiusY);
				locArray[locOffset++] = (float)centerZ;

				locArray[locOffset++] = (float)(centerX + cosineAngleInRad * holeRadiusX);
				locArray[locOffset++] = (float)(centerY + sineAngleInRad * holeRadiusY);
				locArray[locOffset++] = (float)centerZ;
			}

			numPoints *= 2;
			numPoints2 *= 2;

			if (includeNormals) {
				// A negative radius on exactly one axis mirrors the shape and reverses its
				// winding, so the normal sign flips, and the back side flips it again. For
				// example, radiusX -1 on the front gives -1.
				float normalZ = (circleRadiusX < 0 ^ circleRadiusY < 0) ^ createFlipSide ? -1.0f : 1.0f;

				for (i = 0; i < numPoints2; i++) {
					normalArray[normOffset++] = 0.0f;
					normalArray[normOffset++] = 0.0f;
					normalArray[normOffset++] = normalZ;
				}
			}

			if (createFlipSide) {
				// For numPoints 4 without texture coordinates, numPoints2 is now 8, so at i = 6
				// the next pair 8 and 9 wraps to 0 and 1. With texture coordinates it lands on the
				// seam pair instead.
				for (i = 0; i < numPoints; i += 2) { //clockwise
					indiceArray[numIndices++] = indicesOffset + i;
					indiceArray[numIndices++] = indicesOffset + i + 1;
					indiceArray[numIndices++] = indicesOffset + (i + 2) % numPoints2;

					indiceArray[numIndices++] = indicesOffset + (i + 3) % numPoints2;
					indiceArray[numIndices++] = indicesOffset + (i + 2) % numPoints2;
					indiceArray[numIndices++] = indicesOffset + i + 1;
				}
			} else {
				for (i = 0; i < numPoints; i += 2) { //counter-clockwise
					indiceArray[numIndices++] = indicesOffset + (i + 2) % numPoints2;
					indiceArray[numIndices++] = indicesOffset + i + 1;
					indiceArray[numIndices++] = indicesOffset + i;

					indiceArray[numIndices++] = indicesOffset + i + 1;
					indiceArray[numIndices++] = indicesOffset + (i + 2) % numPoints2;
					indiceArray[numIndices++] = indicesOffset + (i + 3) % numPoints2;
				}
			}

			if (includeTexCoords) {
				useUV = true;

				// Planar projection: for a shape centred at the origin, x = radiusX maps to u = 1
				// and x = -radiusX maps to u = 0.
				float projectionX = (float)(0.5 / circleRadiusX);
				float projectionY = (float)(0.5 / circleRadiusY);

				uvArray = new float[numVertices * 2];

				for (i = 0; i < locOffset; i += 3) {
					uvArray[texOffset++] = locArray[i] * projectionX + 0.5f;
					uvArray[texOffset++] = locArray[i + 1] * projectionY + 0.5f;
				}
			}
		}

		/// <summary>
		/// Appends a triangle fan made of the rim points followed by one centre vertex at relative
		/// index numPoints2, with the same seam handling as the ring builder.
		/// </summary>
		private void addCircleWithoutHole(double centerX, double centerY, double centerZ
			, double circleRadiusX, double circleRadiusY
			, int numPoints, bool includeNormals, bool includeTexCoords, bool createFlipSide) {

			int i, numPoints2, indicesOffset;
			int locOffset, normOffset, texOffset;

			numPoints2 = includeTexCoords ? numPoints + 1 : numPoints;

			indicesOffset = numVertices;
			locOffset = numVertices * 3;
			normOffset = numVertices * 3;
			texOffset = numVertices * 2;

			numVertices += numPoints2 + 1;

			double halfNumPoints = numPoints * 0.5;

			for (i = 0; i < numPoints2; i++) {
				double angleInRad = (i == numPoints ? 0.0 : (Math.PI * i / halfNumPoints));

				locArray[locOffset++] = (float)(centerX + Math.Cos(angleInRad) * circleRadiusX);
				locArray[locOffset++] = (float)(centerY + Math.Sin(angleInRad) * circleRadiusY);
				locArray[locOffset++] = (float)centerZ;
			}

			locArray[locOffset++] = (float)centerX;
			locArray[locOffset++] = (float)centerY;
			locArray[locOffset++] = (float)centerZ;

			if (includeNormals) {
				float normalZ = (circleRadiusX < 0 ^ circleRadiusY < 0) ^ createFlipSide ? -1.0f : 1.0f;

				for (i = 0; i < numPoints2 + 1; i++) {
					normalArray[normOffset++] = 0.0f;
					normalArray[normOffset++] = 0.0f;
					normalArray[normOffset++] = normalZ;
				}
			}

			if (createFlipSide) {
				// One triangle per rim edge. For numPoints 4 without texture coordinates, i = 3
				// joins vertex 3 to 4 % 4 = 0, which closes the fan. With texture coordinates it
				// uses seam vertex 4.
				for (i = 0; i < numPoints; i++) { //clockwise
					indiceArray[numIndices++] = indicesOffset + i;
					indiceArray[numIndices++] = indicesOffset + numPoints2;
					indiceArray[numIndices++] = indicesOffset + (i + 1) % numPoints2;
				}
			} else {
				for (i = 0; i < numPoints; i++) { //counter-clockwise
					indiceArray[numIndices++] = indicesOffset + (i + 1) % numPoints2;
					indiceArray[numIndices++] = indicesOffset + numPoints2;
					indiceArray[numIndices++] = indicesOffset + i;
				}
			}

			if (includeTexCoords) {
				useUV = true;

				float projectionX = (float)(0.5 / circleRadiusX);
				float projectionY = (float)(0.5 / circleRadiusY);

				uvArray = new float[numVertices * 2];

				for (i = 0; i < locOffset; i += 3) {
					uvArray[texOffset++] = locArray[i] * projectionX + 0.5f;
					uvArray[texOffset++] = locArray[i + 1] * projectionY + 0.5f;
				}
			}
		}

		/// <summary>
		/// Sizes and allocates every buffer for one or both sides before any builder runs, because
		/// the builders write through the shared counters.
		/// </summary>
		private void addCircle(double centerX, double centerY, double centerZ
			, double circleRadiusX, double circleRadiusY
			, double holeRadiusX, double holeRadiusY
			, int numPoints, bool includeNormals, bool includeTexCoords, bool createBothSides) {

			// Either hole radius being nonzero selects a ring, so a zero hole radius yields a
			// solid disc.
			bool useHole = holeRadiusX != 0.0 || holeRadiusY != 0.0;

			int numPoints2 = (includeTexCoords ? numPoints + 1 : numPoints);

			// For example, numPoints 4 with texture coordinates gives 10 vertices and 24 indices
			// for a ring, or 6 vertices and 12 indices for a disc. Both sides doubles each count.
			if (useHole) {
				numVertices = numPoints2 * 2;
				numIndices = numPoints * 2 * 3;
			} else {
				numVertices = numPoints2 + 1;
				numIndices = numPoints * 3;
			}

			if (createBothSides) {
				numVertices *= 2;
				numIndices *= 2;
			}

			locArray = new float[numVertices * 3];

			if (includeNormals) {
				useNormal = true;
				normalArray = new float[locArray.Length];
			}

			// The counts were only needed for sizing. They restart at zero because each builder
			// appends at numVertices and numIndices.
			numVertices = 0;
			indiceArray = new int[numIndices];
			numIndices = 0;

			if (useHole) {
				addCircleWithHole(centerX, centerY, centerZ, circleRadiusX, circleRadiusY, holeRadiusX, holeRadiusY
					, numPoints, includeNormals, includeTexCoords, false);

				if (createBothSides) {
					addCircleWithHole(centerX, centerY, centerZ, circleRadiusX, circleRadiusY, holeRadiusX, holeRadiusY
						, numPoints, includeNormals, includeTexCoords, true);
				}
			} else {
				addCircleWithoutHole(centerX, centerY, centerZ, circleRadiusX, circleRadiusY
					, numPoints, includeNormals, includeTexCoords, false);

				if (createBothSides) {
					addCircleWithoutHole(centerX, centerY, centerZ, circleRadiusX, circleRadiusY
						, numPoints, includeNormals, includeTexCoords, true);
				}
			}
		}

		private ShapeCircle() { }

		public ShapeCircle(double centerX, double centerY, double centerZ
			, double circleRadiusX, double circleRadiusY
			, int numPoints, bool includeNormals, bool includeTexCoords) {

			addCircle(centerX, centerY, centerZ, circleRadiusX, circleRadiusY, 0, 0, numPoints, includeNormals, includeTexCoords, false);
		}

		/// <summary>
		/// The shorter constructors centre the shape at the origin, and the ones without flags
		/// leave out normals and texture coordinates.
		/// </summary>
		public ShapeCircle(double circleRadiusX, double circleRadiusY
			, int numPoints, bool includeNormals, bool includeTexCoords)
			: this(0, 0, 0, circleRadiusX, circleRadiusY, numPoints, includeNormals, includeTexCoords) {
		}

		public ShapeCircle(double circleRadius
			, int numPoints, bool includeNormals, bool includeTexCoords)
			: this(0, 0, 0, circleRadius, circleRadius, numPoints, includeNormals, includeTexCoords) {
		}

		public ShapeCircle(double circleRadiusX, double circleRadiusY, int numPoints)
			: this(0, 0, 0, circleRadiusX, circleRadiusY, numPoints, false, false) {
		}

		public ShapeCircle(double circleRadius, int numPoints)
			: this(0, 0, 0, circleRadius, circleRadius, numPoints, false, false) {
		}

		/// <summary>
		/// Builds a one-sided ring at the origin with equal radii on both axes.
		/// </summary>
		public static ShapeCircle newCircleWithHole(double circleRadius, double holeRadius, int numPoints, bool includeNormals, bool includeTexCoords) {
			ShapeCircle circle = new ShapeCircle();
			circle.addCircle(0, 0, 0, circleRadius, circleRadius, holeRadius, holeRadius, numPoints, includeNormals, includeTexCoords, false);
			return circle;
		}

		public static ShapeCircle newCircleWithHole(double circleRadius, double holeRadius, int numPoints) {
			ShapeCircle circle = new ShapeCircle();
			circle.addCircle(0, 0, 0, circleRadius, circleRadius, holeRadius, holeRadius, numPoints, false, false, false);
			return circle;
		}
	}
}
