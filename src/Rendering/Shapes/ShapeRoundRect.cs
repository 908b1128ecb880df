using System;

namespace Rendering.Shapes
{
	/// <summary>
	/// This class creates a rectangle with round corners.
	/// 
	/// * Same radius for all the corners of a rectangle
	/// * Different radii for each axis (like an oval)
	/// * Different corner radii for each axis
	/// * Positive or negative radii for accurate surface normals
	/// * Texture coordinates match texCoordSize for x and y exactly no-matter the size of the rectangle.
	/// * Smooth Normals
	/// 
	/// No Texture repeating suppourt.  I'm developing this class to be used for buttons where you wouldn't want to repeat.
	/// Make your own ShapeRectangle class that people can use for backgrounds and walls if you want that.
	/// </summary>
	public class ShapeRoundRect : ShapeCore
	{
		/// <summary>
		/// Create a new rectangle with specific radii on each axis, each corner can have a different radius
		/// making the corners appear to be flatter or having more curve buldge.
		/// 
		/// No Texture repeating suppourt.  I'm developing this class to be used for buttons where you wouldn't want to repeat.
		/// Make your own ShapeRectangle class that people can use for backgrounds and walls if you want that.
		/// </summary>
		/// <param name="radiusX">The horizontal radius of the rectangle (to its center axis)</param>
		/// <param name="radiusY">The vertical radius of the rectangle (to its center axis)</param>
		/// <param name="radiusCornerX">The x radius of the corners, radii are relative to the center axis of the rectangle.  Negative gives strange results.  (abs value is used)</param>
		/// <param name="radiusCornerY">The y radius of the corners, radii are relative to the center axis of the rectangle.  Negative gives strange results.  (abs value is used)</param>
		/// <param name="texCoordSize">Maximum texCoordSize 1 unit length maps to the entire texture on X and Y, can be negative to reverse texture on that axis, 0 creates no texture coordinates</param>
		/// <param name="numCornerSegments">Number of segments used to form the round corners in each quadrant.  So each corner has this number.  Minimum of 1</param>
		/// <param name="createNormals">Smooth normals</param>
		public ShapeRoundRect ( double radiusX, double radiusY, double radiusCornerX, double radiusCornerY, double texCoordSize, int numCornerSegments, bool createNormals )
		{					
			//Sort out the flipping triangles with negative sizes
			bool flipcornersX = radiusCornerX < 0.0f || radiusCornerY < 0.0f;
			// Corner radii are made positive here; any negative corner radius instead switches the
			// corners to concave arcs centered on the outer rectangle corner.
			if ( radiusCornerX < 0.0f ) { radiusCornerX = -radiusCornerX; }
			if ( radiusCornerY < 0.0f ) { radiusCornerY = -radiusCornerY; }

			// A negative overall radius mirrors the finished shape on that axis. Flipping exactly
			// one axis reverses the winding, so flipTriXY tracks that case for the normal
			// direction.
			bool flipX = radiusX < 0.0f;
			bool flipY = radiusY < 0.0f;
			bool flipTriXY = flipX != flipY;
			if ( flipX ) { radiusX = -radiusX; }
			if ( flipY ) { radiusY = -radiusY; }

			//Texture Coordinate Corner Radius
			double texCornerX = ( texCoordSize * radiusCornerX ) / ( radiusX * 2.0f );
			// Corner size in texture units. For example, texCoordSize 1, radiusCornerX 0.25 and
			// radiusX 1 give 1*0.25/2 = 0.125, so the corner covers an eighth of the texture width
			// and the texture spans the whole width whatever the size.
			double texCornerY = ( texCoordSize * radiusCornerY ) / ( radiusY * 2.0f );

			//Setup basic sizes
			numVertices = 4; //4 Center rectangle points.
			// Each corner arc has numCornerSegments+1 points, because the endpoints are not shared
			// between neighbouring corners. numCornerSegments must be at least 1 or the angle step
			// divides by zero.
			int adjustedSegments = numCornerSegments + 1; //Each corner is 1 less than this.  A segment of zero would be a zero area on a corner, useless to have.
			// Layout: four corner runs of adjustedSegments points each, then the four inner
			// rectangle points. With 3 segments that is 4*4+4 = 20 vertices.
			numVertices += adjustedSegments * 4;

			locArray = new float[ numVertices * 3 ];
			if ( texCoordSize != 0.0f )
			{
				useUV = true;
				uvArray = new float[ numVertices * 2 ];
			}

			if ( createNormals )
			{ 
				useNormal = true;
				normalArray = new float[ numVertices * 3 ];
			}

			//Make corners
			int windingArrLoc = adjustedSegments * 3 * 3; //Backwards for ccw winding order, pos and uv modified simultaniously
			int tcArrLoc = adjustedSegments * 3 * 2;
			double currentAngleRad = 0.0;
			// One pass fills slot x of all four corners together, mirroring the top-right point
			// into the other quadrants through its signs.
			for ( int x = 0; x <= numCornerSegments; x++ )
			{
				double cutCornerX, cutCornerY;
				if ( flipcornersX ) //negative inversion corner radius
				{ 
					//Corner Pos
					currentAngleRad = -System.Math.PI / 2.0 + ( -System.Math.PI / 2.0 * x / numCornerSegments );
					cutCornerX = System.Math.Cos( currentAngleRad ) * radiusCornerX + radiusX;
					cutCornerY = System.Math.Sin( currentAngleRad ) * radiusCornerY + radiusY;
				}
				else //Corner Pos
				{ 
					// Convex corners sweep 0 to 90 degrees around the point inset by the corner
					// radius from the outer corner.
					currentAngleRad = System.Math.PI / 2.0 * x / numCornerSegments;
					cutCornerX = System.Math.Cos( currentAngleRad ) * radiusCornerX + radiusX - radiusCornerX;
					cutCornerY = System.Math.Sin( currentAngleRad ) * radiusCornerY + radiusY - radiusCornerY;
				}
				//Corner 0 top right
				windingArrLoc -= adjustedSegments * 3 * 3;
				locArray[ windingArrLoc++ ] = ( float ) cutCornerX;
				locArray[ windingArrLoc++ ] = ( float ) cutCornerY;
				locArray[ windingArrLoc++ ] = 0.0f;
				windingArrLoc += numCornerSegments * 3;
				//Corner  1 top left
				locArray[ windingArrLoc++ ] = ( float ) -cutCornerX;
				locArray[ windingArrLoc++ ] = ( float ) cutCornerY;
				locArray[ windingArrLoc++ ] = 0.0f;
				windingArrLoc += numCornerSegments * 3;
				//Corner 2 bottom left
				locArray[ windingArrLoc++ ] = ( float ) -cutCornerX;
				locArray[ windingArrLoc++ ] = ( float ) -cutCornerY;
				locArray[ windingArrLoc++ ] = 0.0f;
				windingArrLoc += numCornerSegments * 3;
				//Corner 3 bottom right
				locArray[ windingArrLoc++ ] = ( float ) cutCornerX;
				locArray[ windingArrLoc++ ] = ( float ) -cutCornerY;
				locArray[ windingArrLoc++ ] = 0.0f;

				// Texture coordinates follow the same mirroring: the left and bottom corners use
				// the offset itself, and the right and top corners use texCoordSize minus the
				// offset.
				if ( texCoordSize != 0.0f )
				{
					//Uv mapping
					if ( flipcornersX ) 
					{ 
						// For concave corners this offset is negative for most angles, so those
						// points map slightly past the nominal texture edge.
						cutCornerX = -System.Math.Cos( currentAngleRad ) * texCornerX; 
						cutCornerY = -System.Math.Sin( currentAngleRad ) * texCornerY; 
					} 
					else //Corner Pos
					{ 
						cutCornerX = ( 1.0f - System.Math.Cos( currentAngleRad ) ) * texCornerX; 
						cutCornerY = ( 1.0f - System.Math.Sin( currentAngleRad ) ) * texCornerY; 
					}

					//Corner 0 top right
					tcArrLoc -= adjustedSegments * 3 * 2;
					uvArray[ tcArrLoc++ ] = ( float ) ( texCoordSize - cutCornerX );
					uvArray[ tcArrLoc++ ] = ( float ) ( texCoordSize - cutCornerY );
					tcArrLoc += numCornerSegments * 2;
					//Corner  1 top left
					uvArray[ tcArrLoc++ ] = ( float ) cutCornerX;
					uvArray[ tcArrLoc++ ] = ( float ) ( texCoordSize - cutCornerY );
					tcArrLoc += numCornerSegments * 2;
					//Corner 2 bottom left
					uvArray[ tcArrLoc++ ] = ( float ) cutCornerX;
					uvArray[ tcArrLoc++ ] = ( float ) cutCornerY;
					tcArrLoc += numCornerSegments * 2;
					//Corner 3 bottom right
					uvArray[ tcArrLoc++ ] = ( float ) ( texCoordSize - cutCornerX );
					uvArray[ tcArrLoc++ ] = ( float ) cutCornerY;
				}
			}

			//Center
			locArray[ windingArrLoc++ ] = ( float ) ( radiusX - radiusCornerX );
			locArray[ windingArrLoc++ ] = ( float ) ( radiusY - radiusCornerY );
			locArray[ windingArrLoc++ ] = 0.0f;
			locArray[ windingArrLoc++ ] = ( float ) ( radiusCornerX - radiusX );
			locArray[ windingArrLoc++ ] = ( float ) ( radiusY - radiusCornerY );
			locArray[ windingArrLoc++ ] = 0.0f;
			locArray[ windingArrLoc++ ] = ( float ) ( radiusCornerX - radiusX );
			locArray[ windingArrLoc++ ] = ( float ) ( radiusCornerY - radiusY );
			locArray[ windingArrLoc++ ] = 0.0f;
			locArray[ windingArrLoc++ ] = ( float ) ( radiusX - radiusCornerX );
			locArray[ windingArrLoc++ ] = ( float ) ( radiusCornerY - radiusY );
			locArray[ windingArrLoc++ ] = 0.0f;

			if ( texCoordSize != 0.0f )
			{
				uvArray[ tcArrLoc++ ] = ( float ) ( texCoordSize - texCornerX );
				uvArray[ tcArrLoc++ ] = ( float ) ( texCoordSize - texCornerY );
				uvArray[ tcArrLoc++ ] = ( float ) texCornerX;
				uvArray[ tcArrLoc++ ] = ( float ) ( texCoordSize - texCornerY );
				uvArray[ tcArrLoc++ ] = ( float ) texCornerX;
				uvArray[ tcArrLoc++ ] = ( float ) texCornerY;
				uvArray[ tcArrLoc++ ] = ( float ) ( texCoordSize - texCornerX );
				uvArray[ tcArrLoc++ ] = ( float ) texCornerY;
			}

			//Create Smooth Normals
			if ( createNormals )
			{ 
				// All normals point along +Z, or along -Z when exactly one axis was mirrored, so
				// lighting follows the reversed winding.
				float norZ = flipTriXY ? -1.0f : 1.0f;
				int normalArrLoc = 0;
				for ( int x = 0; x < numVertices; x++ )
				{
					normalArray[ normalArrLoc++ ] = 0.0f;
					normalArray[ normalArrLoc++ ] = 0.0f;
					normalArray[ normalArrLoc++ ] = norZ;
				}
			}

			//Flip all the x and/or y absolute values of the vertices to the other positve/negative based on input
			if ( flipX ) { for ( int x = 0; x < windingArrLoc; x += 3 ) { locArray[ x ] = -locArray[ x ]; } }
			if ( flipY ) { for ( int x = 1; x < windingArrLoc; x += 3 ) { locArray[ x ] = -locArray[ x ]; } }

			//Make triangles For drawing Clockwise winding order, counterclockwise winding order if negative x and or y in radii used, or x and y flipped
			bool square00 = radiusCornerX != radiusX;
			bool square90 = radiusCornerY != radiusY;

			int createTrianglesTotal = numCornerSegments * 4;
			createTrianglesTotal += 2; //Center Square
			if ( square00 ) { createTrianglesTotal += 4; } //Fill in Areas of where the corners meet the center square
			if ( square90 ) { createTrianglesTotal += 4; }

			indiceArray = new int[ createTrianglesTotal * 3 ];

			//	Outer ring
			int startOut = adjustedSegments * 4; //Start of center run
			int startIn = 0; //Start of edge run
			for ( int x = 0; x < numCornerSegments; x++ )//TopRight Triangles
			{ 
				indiceArray[ numIndices++ ] = startOut;
				indiceArray[ numIndices++ ] = startIn + x;
				indiceArray[ numIndices++ ] = startIn + x + 1;
			}

			startOut++;
			startIn += adjustedSegments;
			for ( int x = 0; x < numCornerSegments; x++ )//TopLeft Triangles
			{ 
				indiceArray[ numIndices++ ] = startIn + x;
				indiceArray[ numIndices++ ] = startOut;
				indiceArray[ numIndices++ ] = startIn + x + 1;
			}

			startOut++;
			startIn += adjustedSegments;
			for ( int x = 0; x < numCornerSegments; x++ ) //BottomLeft Triangles
			{ 
				indiceArray[ numIndices++ ] = startOut;
				indiceArray[ numIndices++ ] = startIn + x;
				indiceArray[ numIndices++ ] = startIn + x + 1;
			}

			startOut++;
			startIn += adjustedSegments;
			for ( int x = 0; x < numCornerSegments; x++ ) //BottomRight Triangles
			{ 
				indiceArray[ numIndices++ ] = startIn + x;
				indiceArray[ numIndices++ ] = startOut;
				indiceArray[ numIndices++ ] = startIn + x + 1;
			}

			//	Inner Square
			startOut = adjustedSegments * 4;
			indiceArray[ numIndices++ ] = startOut;
			indiceArray[ numIndices++ ] = startOut + 1;
			indiceArray[ numIndices++ ] = startOut + 2;
			indiceArray[ numIndices++ ] = startOut + 2;
			indiceArray[ numIndices++ ] = startOut + 3;
			indiceArray[ numIndices++ ] = startOut;

			//	Middle Square
			if ( square00 )
			{
				//Middle Top
				indiceArray[ numIndices++ ] = adjustedSegments - 1;
				indiceArray[ numIndices++ ] = adjustedSegments * 2 - 1;
				indiceArray[ numIndices++ ] = startOut + 1;
				indiceArray[ numIndices++ ] = startOut + 1;
				indiceArray[ numIndices++ ] = startOut;
				indiceArray[ numIndices++ ] = adjustedSegments - 1;
			} //Middle Bottom
			if ( square90 )
			{
				indiceArray[ numIndices++ ] = adjustedSegments;
				indiceArray[ numIndices++ ] = adjustedSegments * 2;
				indiceArray[ numIndices++ ] = startOut + 2;
				indiceArray[ numIndices++ ] = startOut + 2;
				indiceArray[ numIndices++ ] = startOut + 1;
				indiceArray[ numIndices++ ] = adjustedSegments;
			} //Middle Right
			if ( square00 )
			{
				indiceArray[ numIndices++ ] = adjustedSegments * 3 - 1;
				indiceArray[ numIndices++ ] = adjustedSegments * 4 - 1;
				indiceArray[ numIndices++ ] = startOut + 3;
				indiceArray[ numIndices++ ] = startOut + 3;
				indiceArray[ numIndices++ ] = startOut + 2;
				indiceArray[ numIndices++ ] = adjustedSegments * 3 - 1;
			} //Middle Left
			if ( square90 )
			{
				indiceArray[ numIndices++ ] = adjustedSegments * 3;
				indiceArray[ numIndices++ ] = 0;
				indiceArray[ numIndices++ ] = startOut;
				indiceArray[ numIndices++ ] = startOut;
				indiceArray[ numIndices++ ] = startOut + 3;
				indiceArray[ numIndices++ ] = adjustedSegments * 3;
			}
		}

		/// <summary>
		/// Create a new rectangle with specific radii and both radii together and the same radius on each corner.
		/// No Texture repeating suppourt.  I'm developing this class to be used for buttons where you wouldn't want to repeat.
		/// Make your own ShapeRectangle class that people can use for backgrounds and walls if you want that.
		/// 
		/// Positive or negative radii for accurate surface normals!
		/// </summary>
		/// <param name="radiusX">The horizontal radius of the rectangle (to its center axis)</param>
		/// <param name="radiusY">The vertical radius of the rectangle (to its center axis)</param>
		/// <param name="radiusCorner">The radius of the corners, also provides curvature to the corners.  Relative to the center axis of the rectangle.  Negative gives strange results.  (abs value is used)</param>
		/// <param name="texCoordSize">Maximum texCoordSize size 1 maps to the entire texture on X and Y, can be negative to reverse texture, 0 creates no texture coordinates</param>
		/// <param name="numCornerSegments">Number of segments used to form the round corners in each quadrant.  So each corner has this number.  Minimum of 1</param>
		/// <param name="createNormals">Smooth normals</param>
		public ShapeRoundRect ( double radiusX, double radiusY, double radiusCorner, double texCoordSize, int numCornerSegments, bool createNormals ) :
		this( radiusX, radiusY, radiusCorner, radiusCorner, texCoordSize, numCornerSegments, createNormals )
		{ }

		/// <summary>
		/// Create a new rectangle with specific radii and both radii together and the same radius on each corner.
		/// No Texture repeating suppourt.  I'm developing this class to be used for buttons where you wouldn't want to repeat.
		/// Make your own ShapeRectangle class that people can use for backgrounds and walls if you want that.
		/// 
		/// Positive or negative radii for accurate surface normals!
		/// </summary>
		/// <param name="radiusX">The horizontal radius of the rectangle (to its center axis)</param>
		/// <param name="radiusY">The vertical radius of the rectangle (to its center axis)</param>
		/// <param name="radiusCorner">The radius of the corners, also provides curvature to the corners.  Relative to the center axis of the rectangle.  Negative gives strange results.  (abs value is used)</param>
		/// <param name="numCornerSegments">Number of segments used to form the round corners in each quadrant.  So each corner has this number.  Minimum of 1</param>
		/// <param name="createNormals">Smooth normals</param>
		public ShapeRoundRect ( double radiusX, double radiusY, double radiusCorner, int numCornerSegments, bool createNormals ) : 
		this( radiusX, radiusY, radiusCorner, radiusCorner, 0.0f, numCornerSegments, createNormals )
		{ }
	}
}
