using System;

namespace Rendering.Shapes
{
	/// <summary>
	/// A Sphere.  Has different hemisphere rendering options and is a full 360 degree sphere by default.
	/// </summary>
	public class ShapeSphere : ShapeCore
	{
		/// <summary>
		/// Create a UV Sphere (like a Globe)
		/// </summary>
		/// <param name="numHorzRings">There will be one less than this number on either half of the sphere</param>
		/// <param name="numVertRings">Number of times the sphere encircles itself in steps of 360 degrees</param>
		/// <param name="includeTexCoords">include the texture coordinates with this sphere</param>
		/// <param name="hemisphere">Create this sphere with either the top, bottom or no sphere, creates one hemisphere</param>
		public ShapeSphere(int numHorzRings, int numVertRings, bool includeTexCoords, ShapeCore.ShapeDir hemisphere)
		{
			// A hemisphere is built as the +Y half and then rotated or mirrored into the requested
			// direction at the end.
			bool fullSphere = hemisphere == ShapeCore.ShapeDir.none;
			// Without texture coordinates, each pole collapses to one vertex and the seam column
			// is dropped. With texture coordinates, both are kept so that u can run from 0 to 1
			// without wrapping.
			bool reduceEdgeCenterPoints = !includeTexCoords;
			bool sharpenUVGradients = !includeTexCoords;

			int numV = sharpenUVGradients ? numVertRings : numVertRings + 1;
			numVertices = (numHorzRings + 1) * numV;
			// Removes the extra pole copies. For example, a full sphere with 8 rings across and no
			// UVs has 9*8 - 7*2 = 58 vertices.
			if ( reduceEdgeCenterPoints ) { numVertices -= ( numV - 1 ) * ( fullSphere ? 2 : 1 ); }
			
			useNormal = true;

			locArray = new float[ numVertices * 3 ];
			normalArray = new float[ numVertices * 3 ];
			if ( includeTexCoords )
			{
				useUV = true;
				uvArray = new float[ numVertices * 2 ];
			}

			int ind = 0;
			int ind2 = 0;
			int indTex = 0;

			// A full sphere sweeps the latitude from -90 to +90 degrees. A hemisphere sweeps from
			// 0 at the equator to +90 at the top.
			double hemiOffset = fullSphere ? Math.PI / 2.0 : 0.0;
			double angleHorz = ( fullSphere ? Math.PI : Math.PI / 2.0 ) / numHorzRings;
			double angleVert = 2.0 * Math.PI / numVertRings;

			for ( int y = 0; y <= numHorzRings; y++ ) //horizontal rings spin
			{
				// A hemisphere has no bottom pole, so ring 0 is an ordinary equator ring. Only the
				// last ring is a pole.
				bool edgeV = y == 0 && fullSphere || y == numHorzRings; //the top and bottom rings are the poles
				if ( edgeV && reduceEdgeCenterPoints )
				{
					locArray[ ind++ ] = normalArray[ ind2++ ] = 0.0f;
					locArray[ ind++ ] = normalArray[ ind2++ ] = y == 0 ? -1.0f : 1.0f;
					locArray[ ind++ ] = normalArray[ ind2++ ] = 0.0f;
					if ( includeTexCoords )
					{
						uvArray[ indTex++ ] = 0.0f;
						uvArray[ indTex++ ] = y == 0 ? 0.0f : 1.0f;
					}
					continue;
				}
				else if ( edgeV )
				{
					//end caps of the sphere
					for ( int x = 0; x < numV; x++ )
					{
						locArray[ ind++ ] = normalArray[ ind2++ ] = 0.0f;
						locArray[ ind++ ] = normalArray[ ind2++ ] = y == 0 ? -1.0f : 1.0f;
						locArray[ ind++ ] = normalArray[ ind2++ ] = 0.0f;
						if ( includeTexCoords )
						{
							uvArray[ indTex++ ] = (float)x / (float)numVertRings;
							uvArray[ indTex++ ] = y == 0 ? 0.0f : 1.0f;
						}
					}
					continue;
				}
				
				//Sphere for each line of rings
				double angleHorzPrc = angleHorz * y - hemiOffset;
				double sinAngleHorzPrc = Math.Sin( angleHorzPrc );
				double cosAngleHorzPrc = Math.Cos( angleHorzPrc );
				//Build Sphere Rings
				for ( int x = 0; x < numV; x++ )
				{
					// The extra seam column reuses angle 0, which puts it at the same position as
					// column 0 but gives it u = 1.
					double angleVertPrc = angleVert * ( x == numVertRings ? 0 : x ); //the seam repeats the first point
					double sinAngleVertPrc = Math.Sin( angleVertPrc );
					double cosAngleVertPrc = Math.Cos( angleVertPrc );

					locArray[ ind++ ] = normalArray[ ind2++ ] = (float)( sinAngleVertPrc * cosAngleHorzPrc );
					locArray[ ind++ ] = normalArray[ ind2++ ] = (float)( sinAngleHorzPrc );
					locArray[ ind++ ] = normalArray[ ind2++ ] = (float)( cosAngleVertPrc * cosAngleHorzPrc );

					if ( includeTexCoords )
					{
						uvArray[ indTex++ ] = (float)x / (float)numVertRings;
						uvArray[ indTex++ ] = (float)y / (float)numHorzRings;
					}
				}
			}

			// The pole bands give one triangle per column instead of two. A full sphere with 4
			// rings and 8 columns needs 3*8*2*3 = 144 indices.
			if ( fullSphere ) { numIndices = ( numHorzRings - 1 ) * numVertRings * 2 * 3; }
			else { numIndices = numHorzRings * numVertRings * 2 * 3 - numVertRings * 3; }
			indiceArray = new int[ numIndices ];
			numIndices = 0;

			//Build Triangles
			int basePoint = 0;
			for ( int tx = 0; tx < numHorzRings; tx++ ) //Horizontal and Vertical Rings
			{
				// The collapsed top pole is a single vertex. The triangles fan from it and advance
				// only along the ring below.
				bool topV = reduceEdgeCenterPoints && tx == 0 && fullSphere; //uvs are reduced, this is a flat uv sphere
				bool bottomV = reduceEdgeCenterPoints && tx == numHorzRings - 1; //uvs are reduced, end cap
				int start = basePoint;
				int idx0 = start + ( topV ? 0 : 1 ); //top
				int idx1 = start + ( topV ? 1 : numV ); //middle points
				int idx2 = idx1 + ( bottomV ? 0 : 1 ); //bottom points

				//Draw a quad from the two points at the top and two points at the bottom
				//In clock-wise order
				for ( int x = 0; x < numVertRings; x++ )
				{
					if ( tx > 0 || !fullSphere )
					{
						indiceArray[ numIndices++ ] = start;
						indiceArray[ numIndices++ ] = idx0;
						indiceArray[ numIndices++ ] = idx2;
					}
					if ( tx < numHorzRings - 1 )
					{
						indiceArray[ numIndices++ ] = start;
						indiceArray[ numIndices++ ] = idx2;
						indiceArray[ numIndices++ ] = idx1;
					}
					if ( !topV )
					{
						start++;
						idx0++;
						// Without a seam column, the last quad of each ring must wrap back to the
						// ring's first vertex. The step back is applied one iteration early
						// because the cursor has already moved past the next point.
						if ( sharpenUVGradients && x == numVertRings - 2 ) { idx0 -= numVertRings; }
					}
					if ( !bottomV )
					{
						idx1++;
						idx2++;
						if ( sharpenUVGradients && x == numVertRings - 2 ) { idx2 -= numVertRings; }
					}
				}
				if ( topV ) { basePoint++; } else { basePoint += numV; }
			}

			// Reflecting with scale turns the triangles inside out, so each mirror is followed by
			// reverseFaces to restore the outward winding.
			if ( !fullSphere && hemisphere != ShapeCore.ShapeDir.posY )
			{
				switch ( hemisphere )
				{
					case ShapeCore.ShapeDir.negX:
						rotate( -90, 0, 0, 1 );
						scale( -1, 1, 1, true );
						reverseFaces( false );
						break;
					case ShapeCore.ShapeDir.posX:
						rotate( -90, 0, 0, 1 );
						break;
					case ShapeCore.ShapeDir.negY:
						scale( 1, -1, 1, true );
						reverseFaces( false );
						break;
					case ShapeCore.ShapeDir.negZ:
						rotate( -90, 1, 0, 0 );
						break;
					case ShapeCore.ShapeDir.posZ:
						rotate( -90, 1, 0, 0 );
						scale( 1, 1, -1, true );
						reverseFaces( false );
						break;
				}
			}
		}

		/// <summary>
		/// Create a UV Sphere (like a Globe)
		/// </summary>
		/// <param name="numHorzRings">There will be one less than this number on either half of the sphere</param>
		/// <param name="numVertRings">Number of times the sphere encircles itself in steps of 360 degrees</param>
		/// <param name="includeTexCoords">include the texture coordinates with this sphere</param>
		public ShapeSphere ( int numHorzRings, int numVertRings, bool includeTexCoords ) : this( numHorzRings, numVertRings, includeTexCoords, ShapeCore.ShapeDir.none )
		{ }

		/// <summary>
		/// Create a UV Sphere (like a Globe)
		/// </summary>
		/// <param name="numHorzRings">There will be one less than this number on either half of the sphere</param>
		/// <param name="numVertRings">Number of times the sphere encircles itself in steps of 360 degrees</param>
		public ShapeSphere ( int numHorzRings, int numVertRings ) : this( numHorzRings, numVertRings, false, ShapeCore.ShapeDir.none )
		{ }

		/// <summary>
		/// Create a UV Sphere (like a Globe)
		/// </summary>
		/// <param name="numHorzRings">Rings, and twice this is the number of vertical sides there exist.  For example, 5 rings = 5 rings * 2 = 10 vertical sides</param>
		public ShapeSphere ( int numHorzRings ) : this( numHorzRings, numHorzRings + numHorzRings, false, ShapeCore.ShapeDir.none )
		{ }


		/// <summary>
		/// Form a 1x1 quad grid that bulges out in all directions to form a sphere from such that each of the six faces
		/// has a unique winding order, texture coordinates and normals that are adjucent to eachother.
		/// </summary>
		/// <param name="direction">One of the six directions this face can go in.  It is built facing posZ and then rotated into place</param>
		/// <param name="numCellsHorz">Amount of quads</param>
		/// <param name="numCellsVert">Amount of quads</param>
		/// <param name="includeNormals">Include Normals automatically in this mesh</param>
		/// <param name="includeTexCoords">Include the texture coordinates of this mesh</param>
		static public ShapeCore newSphereGrid_BULDGE ( ShapeCore.ShapeDir direction, int numCellsHorz, int numCellsVert,
			bool includeNormals, bool includeTexCoords )
		{
			//Take a piece of cloth, the length is one unit to support all six faces.
			//pull the edge in that direction, the outside becomes a circle as everything else becomes the x and y pos
			//the inside is a buldge or a square

			double w = 1f;
			double w2 = w+w;
			double w3 = 1.0f;

			ShapeCore newShape = new ShapeCore();
			// A grid of numCellsHorz by numCellsVert quads has one more vertex than cells on each
			// axis.
			newShape.numVertices = ( numCellsVert + 1 ) * ( numCellsHorz + 1 );
			newShape.locArray = new float[ newShape.numVertices * 3 ];
			if ( includeNormals )
			{
				newShape.normalArray = new float[ newShape.numVertices * 3 ];
				newShape.useNormal = true;
			}
			if ( includeTexCoords )
			{
				newShape.uvArray = new float[ newShape.numVertices * 2 ];
				newShape.useUV = true;
			}

			int ndx = 0, ndx2 = 0;
			for ( int y = 0; y <= numCellsVert; ++y )
			{
				double wy = y / (double)numCellsVert * w2 - w;
				float uvv = (float)(y / (double)numCellsVert);
				for ( int x = 0; x <= numCellsHorz; ++x )
				{
					double wx = x / (double)numCellsHorz * w2 - w;
					// Normalizes the grid point (wx, wy, 1) on the cube face to unit length. The
					// corner (1, 1, 1) becomes about (0.577, 0.577, 0.577).
					double iz = 1.0f / Math.Sqrt(wx*wx+wy*wy+w3);

					newShape.locArray[ ndx++ ] = (float)(wx * iz);
					newShape.locArray[ ndx++ ] = (float)(wy * iz);
					newShape.locArray[ ndx++ ] = (float)(w * iz); //negative or positive, this also determines winding order
					if ( includeNormals )
					{
						// On a unit sphere centered at the origin, the position is the outward
						// normal.
						newShape.normalArray[ ndx - 3 ] = newShape.locArray[ ndx - 3 ]; //normal == to position, no flip
						newShape.normalArray[ ndx - 2 ] = newShape.locArray[ ndx - 2 ];
						newShape.normalArray[ ndx - 1 ] = newShape.locArray[ ndx - 1 ];
					}
					if ( includeTexCoords )
					{
						newShape.uvArray[ ndx2++ ] = (float)( x / (double)numCellsHorz );
						newShape.uvArray[ ndx2++ ] = uvv;
					}
				}
			}
			
			// -ve z makes inside out sphere
			newShape.indiceArray = new int[ numCellsHorz * numCellsVert * 2 * 3 ];
			
			int halfCellsVert = numCellsVert / 2;
			int halfCellsHorz = numCellsHorz / 2;

			int ndx_first = 0, ndx_second = numCellsHorz + 1;
			for ( int yVert = 0; yVert < numCellsVert; ++yVert )
			{
				bool tbHalf = yVert < halfCellsVert;
				for ( int xHorz = 0; xHorz < numCellsHorz; ++xHorz )
				{
					// The diagonal direction flips in each quadrant, so the diagonals run outward
					// from the center in all four directions. This keeps the split symmetric,
					// since the cells near the corners are stretched the most.
					if ( tbHalf == ( xHorz < halfCellsHorz ) )
					{
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second + 1;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second;

						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second + 1;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first + 1;
					}
					else
					{
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first + 1;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first;

						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first + 1;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second + 1;
					}

					ndx_second++;
					ndx_first++;
				}

				ndx_second++;
				ndx_first++;
			}

			//Rotate the shape to it's proper location
			switch ( direction )
			{
				// The grid is built facing +Z, and these turns move it to the requested face, so
				// all six faces share one construction.
				case ShapeCore.ShapeDir.negX: newShape.rotate90( ShapeCore.ShapeDir.negY ); break;
				case ShapeCore.ShapeDir.posX: newShape.rotate90( ShapeCore.ShapeDir.posY ); break;
				case ShapeCore.ShapeDir.negY: newShape.rotate90( ShapeCore.ShapeDir.posX ); break;
				case ShapeCore.ShapeDir.posY: newShape.rotate90( ShapeCore.ShapeDir.negX ); break;
				case ShapeCore.ShapeDir.negZ: newShape.rotate180( ShapeCore.ShapeAxis.y ); break;
				default: break;
			}

			return newShape;
		}

		/// <summary>
		/// Create a Spherical Grid from Section of a projected sphere.
		/// </summary>
		/// <param name="direction">The location of the positive z value in ThreeJS</param>
		/// <param name="numCellsVert">Amount of quads</param>
		/// <param name="numCellsHorz">Amount of quads</param>
		/// <param name="angleVert">Default 90.  If your generating a 15 degree cone map to a 90 degree cone by making this the actual angle</param>
		/// <param name="angleHorz">Default 90.  ""</param>
		/// <param name="mapToOne">Map to one by multiplying it by the new scale, center adjusted.  ( (CA+1)/2 )/ sin(mA/2)</param>
		/// <param name="includeNormals">Include Normals automatically in this mesh</param>
		/// <param name="includeTexCoords">Include the texture coordinates of this mesh (the uv axis)</param>
		static public ShapeCore newSphereGrid ( ShapeCore.ShapeDir direction, double angleHorz, double angleVert, int numCellsHorz, int numCellsVert,
			bool includeNormals, bool includeTexCoords, bool mapToOne )
		{
			//Create a sphere mapped grid that points in the direction of our axis.

			angleVert *= Math.PI / 180.0;
			angleHorz *= Math.PI / 180.0;
			double angleVertHalf = angleVert / 2;
			double angleHorzHalf = angleHorz / 2;

			ShapeCore newShape = new ShapeCore();
			newShape.numVertices = ( numCellsVert + 1 ) * ( numCellsHorz + 1 );
			newShape.locArray = new float[ newShape.numVertices * 3 ];
			if ( includeNormals )
			{
				newShape.normalArray = new float[ newShape.numVertices * 3 ];
				newShape.useNormal = true;
			}
			if ( includeTexCoords )
			{
				newShape.uvArray = new float[ newShape.numVertices * 2 ];
				newShape.useUV = true;
			}

			int ndx = 0, ndx2 = 0;
			for ( int y = 0; y <= numCellsVert; ++y )
			{
				double angY = angleVert * y / numCellsVert - angleVertHalf;//first gradient, the line of the arch
				double cosY = Math.Cos( angY ); //project onto the arch or the inside of the cone edge
				double sinY = Math.Sin( angY );
				float uvv = (float)( (double)y/(double)numCellsVert );
				for ( int x = 0; x <= numCellsHorz; ++x )
				{
					double angX = angleHorz * x / numCellsHorz - angleHorzHalf;//second gradient, the rotation around the arch
					double cosX = Math.Cos( angX );

					double xX = Math.Sin( angX ) * cosY;
					double yY = cosX * sinY;
					double zZ = cosX * cosY;

					// Project all into a unit sphere by dividing by the length of the vector
					double iZ = 1.0f / Math.Sqrt( xX*xX + yY*yY + zZ*zZ ); //sphereized projected Z

					//Positions
					newShape.locArray[ ndx++ ] = (float)(xX * iZ);
					newShape.locArray[ ndx++ ] = (float)(yY * iZ);
					newShape.locArray[ ndx++ ] = (float)(zZ * iZ);
					if ( includeNormals )
					{
						newShape.normalArray[ ndx - 3 ] = newShape.locArray[ ndx - 3 ]; //normal == to position, no flip
						newShape.normalArray[ ndx - 2 ] = newShape.locArray[ ndx - 2 ];
						newShape.normalArray[ ndx - 1 ] = newShape.locArray[ ndx - 1 ];
					}
					if ( includeTexCoords )
					{
						newShape.uvArray[ ndx2++ ] = (float)( x/(double)numCellsHorz );
						newShape.uvArray[ ndx2++ ] = uvv;
					}
				}
			}
			// -ve z makes inside out sphere, this can also be accomplished at the end
			newShape.indiceArray = new int[ numCellsHorz * numCellsVert * 2 * 3 ];
			int halfCellsVert = numCellsVert / 2;
			int halfCellsHorz = numCellsHorz / 2;
			int ndx_first = 0, ndx_second = numCellsHorz + 1;
			for ( int yVert = 0; yVert < numCellsVert; ++yVert )
			{
				bool tbHalf = yVert < halfCellsVert;
				for ( int xHorz = 0; xHorz < numCellsHorz; ++xHorz )
				{
					if ( tbHalf == ( xHorz < halfCellsHorz ) ) 
					{
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second + 1;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second;

						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second + 1;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first + 1;
					}
					else
					{
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first + 1;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first;

						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_first + 1;
						newShape.indiceArray[ newShape.numIndices++ ] = ndx_second + 1;
					}

					ndx_second++;
					ndx_first++;
				}

				ndx_second++;
				ndx_first++;
			}

			if ( mapToOne ) //adjust for different sizes, projected distance
			{
				// Adjusting the image into a unit image after centering
				double centerOldWidth = Math.Cos( angleHorzHalf ) * Math.Cos( angleVertHalf ); //distance if equal projection
				double centerBothSides = 1;
				double centerDistanceAdjusted = ( centerOldWidth + centerBothSides ) / 2; //distance + move to center projection plane +z
				newShape.offset( 0, 0, -centerDistanceAdjusted ); //distance to move into point.

				//scale the new shape by the smaller half angle
				newShape.scale( 1.0f / Math.Sin(( angleVert < angleHorz ? angleVert : angleHorz ) / 2) );
			}

			//Rotate the shape to it's proper location
			switch ( direction )
			{
				case ShapeCore.ShapeDir.negX: newShape.rotate90( ShapeCore.ShapeDir.negY ); break;
				case ShapeCore.ShapeDir.posX: newShape.rotate90( ShapeCore.ShapeDir.posY ); break;
				case ShapeCore.ShapeDir.negY: newShape.rotate90( ShapeCore.ShapeDir.posX ); break;
				case ShapeCore.ShapeDir.posY: newShape.rotate90( ShapeCore.ShapeDir.negX ); break;
				case ShapeCore.ShapeDir.negZ: newShape.rotate180( ShapeCore.ShapeAxis.y ); break;
				default: break;
			}
			return newShape;
		}

		/// <summary>
		/// Create a Cubed Sphere with Six even sides.
		/// </summary>
		/// <param name="numCellsPerSide">Number of cells on each of the six sides of the cube projected into a unit Cube</param>
		/// <param name="includeNormals">Include normals in this mesh</param>
		/// <param name="includeTexCoords">Include the texture coordinates in this mesh</param>
		static public ShapeCore new6SidedSphere ( int numCellsPerSide, bool includeNormals, bool includeTexCoords )
		{
			//90-90 squared grid projection
			ShapeCore newshape = newSphereGrid( ShapeCore.ShapeDir.posZ, 90, 90,
				numCellsPerSide, numCellsPerSide, includeNormals, includeTexCoords, false );

			//The other 5 sides
			ShapeCore mesh2 = newSphereGrid( ShapeCore.ShapeDir.posX, 90, 90,
				numCellsPerSide, numCellsPerSide, includeNormals, includeTexCoords, false );
			newshape.merge( mesh2, true );


			mesh2 = newSphereGrid( ShapeCore.ShapeDir.negZ, 90, 90,
				numCellsPerSide, numCellsPerSide, includeNormals, includeTexCoords, false );
			newshape.merge( mesh2, true );

			mesh2 = newSphereGrid( ShapeCore.ShapeDir.negX, 90, 90,
				numCellsPerSide, numCellsPerSide, includeNormals, includeTexCoords, false );
			newshape.merge( mesh2, true );

			mesh2 = newSphereGrid( ShapeCore.ShapeDir.posY, 90, 90,
				numCellsPerSide, numCellsPerSide, includeNormals, includeTexCoords, false );
			newshape.merge( mesh2, true );

			mesh2 = newSphereGrid( ShapeCore.ShapeDir.negY, 90, 90,
				numCellsPerSide, numCellsPerSide, includeNormals, includeTexCoords, false );
			newshape.merge( mesh2, true );

			return newshape;
		}
	}
}
