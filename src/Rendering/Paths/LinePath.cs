using System;
using Rendering.Mathe;
using Rendering.Shapes;

namespace Rendering.Paths
{
	//===================================
	// LinePath
	//===================================
	class LinePath
	{
		// Boolean:	Value is true if path requires UV mapping.
		public bool hasUV;

		// LineSegment Array:	Stores the line array.
		private LineSegment[] lineArray;

		// Int:	The number of lines.
		private int numLines;

		// Int:	The capacity of the line array.
		private int arraySize;

		// Double:	The length of all the lines in the path.
		private double length;

		// Boolean:	Set to false when the line at index is changed.
		private bool didPrevNext = false;

		// Boolean:	Set to false when any line is changed.
		private bool didLength = false;

		// Boolean:	Set to false when any line is changed.
		private bool didAngles = false;

		// Boolean:	Set to false when any line is changed.
		private bool didPerpendiculars = false;

		// Boolean:	Set to false when any line is changed.
		private bool didJoinAngles = false;

		public LinePath()
		{
			lineArray = null;
			numLines = 0;
			arraySize = 0;
			length = 0.0;
			hasUV = false;
			didPrevNext = didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}
		public LinePath(LinePath source)
		{
			createPathFromPath(source);
		}

		//---------------------------------------------------
		// findIntersection
		//---------------------------------------------------
		// PURPOSE
		//     Finds the intersection of two lines
		// SCOPE
		//     Public Utility.
		// INPUT
		//     a1x, a2x, b1x, b2x, a1y, a2y, b1y, b2y:  double array:  Coordinates of two lines.
		//     result:  MathVec2:  Intersection.
		//
		// OUTPUT
		//     Boolean:  Returns true if goes intersect.
		//---------------------------------------------------
		public static bool findIntersection(double a1x, double a1y, double a2x, double a2y, double b1x, double b1y, double b2x, double b2y, MathVec2 result)
		{
			// Calculate Intersection of two lines, seee the followind link.
			//	http://mathworld.wolfram.com/Line-LineIntersection.html
			double a = a2y - a1y;
			double b = a1x - a2x;
			double c = a * a1x + b * a1y;

			double e = b2y - b1y;
			double f = b1x - b2x;
			double g = e * b1x + f * b1y;

			double m = a * f - e * b;

			// Return false if the lines are parallel.
			if (m < 0.000001 && m > -0.000001)
			{
				return false;
			}

			// Return the intersection.
			result.x = (f * c - b * g) / m;
			result.y = (a * g - e * c) / m;
			return true;
		}

		//---------------------------------------------------
		// dispose
		//---------------------------------------------------
		// PURPOSE
		//     Resets all properties to their default values.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void dispose()
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop] = null;
			}

			numLines = 0;
			lineArray = null;
			arraySize = 0;
			length = 0.0;
			hasUV = false;
			didPrevNext = didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// setTouched
		//---------------------------------------------------
		// PURPOSE
		//     Sets the Path as touched so that dirty references are recalculated. If a line is changed outside the path, this will need to be called to recalculate the path.
		// NOTE
		//     This is automatically called when Paths or LineSegments within the path are altered in anyway.
		//     In most use cases there will be no reason to call this manually.
		//     You would need to call this when after you've edited a line or lines without going trough one of the functions that automatically updated the path.
		// EXAMPLE
		//		// You would call this to recalculate the path after editing a line and that edit changes a prev or next path property.
		//		path.getLine(0).p0x = -20;
		//		path.setTouched();
		//
		//		Otherwise recalculation will be made over reading incorrect prev/next properties.
		//		path.getLine(0).p0x = -20;
		//
		//		path.calculateLength();
		//		for (int loop = 0; loop < path.getNumberOfLines(); loop++)
		//		{
		//			var line = path.getLine(loop);
		//			Console.WriteLine( "Line[" + loop + "].perpAngle   = " + line.perpAngle );
		//		}
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void setTouched()
		{
			didPrevNext = didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// getNumberOfLines
		//---------------------------------------------------
		// PURPOSE
		//     Gets the number of lines in the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     Int:  Number Of containing LineSegments.
		//---------------------------------------------------
		public int getNumberOfLines()
		{
			return numLines;
		}

		//---------------------------------------------------
		// setCapacity
		//---------------------------------------------------
		// PURPOSE
		//     Sets the array capacity of the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     newArraySize:  Int:  The maximum array size.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void setCapacity(int newArraySize)
		{
			if (newArraySize == arraySize)
			{
				return;
			}

			// Remove any lines first.
			if (newArraySize < numLines)
			{
				for (int loop = newArraySize; loop < numLines; loop++)
				{
					lineArray[loop] = null;
				}

				numLines = newArraySize;
				setTouched();
			}

			// Allocate new array.
			LineSegment[] newArray = null;

			// A capacity of zero leaves the array null.
			if (newArraySize != 0)
			{
				newArray = new LineSegment[newArraySize];
			}

			// Transfer existing array.
			for (int loop = 0; loop < numLines; loop++)
			{
				newArray[loop] = lineArray[loop];
				lineArray[loop] = null;
			}

			// Clear new array.
			for (int loop = numLines; loop < newArraySize; loop++)
			{
				newArray[loop] = null;
			}

			if (arraySize != 0)
			{
				lineArray = null;
			}

			// Copy new array.
			lineArray = newArray;
			arraySize = newArraySize;
		}

		//---------------------------------------------------
		// expandCapacity
		//---------------------------------------------------
		// PURPOSE
		//     Increases the line capacity of the path if required.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     numberOfLines:  Int:  The number of the lines to add additional capacity for.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void expandCapacity(int numberOfLines)
		{
			// Capacity grows to exactly the needed size with no headroom, so repeated single
			// inserts reallocate each time.
			if (numLines + numberOfLines > arraySize)
			{
				setCapacity(numLines + numberOfLines);
			}
		}

		//---------------------------------------------------
		// getLine
		//---------------------------------------------------
		// PURPOSE
		//     Returns the line at the index.
		// EXAMPLE
		//		// Prints the first line in the path.
		//		Console.WriteLine( path.getLine(0).ToString() );
		// SCOPE
		//     Public Utility.
		// INPUT
		//     index:  Int:  The index to fetch.
		//
		// OUTPUT
		//     LineSegment:  The line.
		//---------------------------------------------------
		public LineSegment getLine(int index)
		{
			return lineArray[index];
		}

		//---------------------------------------------------
		// getLength
		//---------------------------------------------------
		// PURPOSE
		//     Returns the total pixel length of the path.
		// EXAMPLE
		//		// Prints the total pixel length of the path.
		//		Console.WriteLine( path.getLength() );
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     Double:  Pixel length.
		//---------------------------------------------------
		public double getLength()
		{
			if (didLength == false)
			{
				calculateLength();
			}

			return length;
		}

		//---------------------------------------------------
		// swap
		//---------------------------------------------------
		// PURPOSE
		//     Swaps the path content of this path and the target path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     target:  LinePath:  The target.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void swap(LinePath target)
		{
			// Every field is exchanged, including the cache flags, so each path's flags still
			// describe the lines it now holds.
			var tArray = target.lineArray;
			target.lineArray = lineArray;
			lineArray = tArray;

			int tNumLines = target.numLines;
			target.numLines = numLines;
			numLines = tNumLines;

			int tArraySize = target.arraySize;
			target.arraySize = arraySize;
			arraySize = tArraySize;

			double tLength = target.length;
			target.length = length;
			length = tLength;

			bool tHasUV = target.hasUV;
			target.hasUV = hasUV;
			hasUV = tHasUV;

			tHasUV = target.didPrevNext;
			target.didPrevNext = didPrevNext;
			didPrevNext = tHasUV;

			tHasUV = target.didLength;
			target.didLength = didLength;
			didLength = tHasUV;

			tHasUV = target.didAngles;
			target.didAngles = didAngles;
			didAngles = tHasUV;

			tHasUV = target.didPerpendiculars;
			target.didPerpendiculars = didPerpendiculars;
			didPerpendiculars = tHasUV;

			tHasUV = target.didJoinAngles;
			target.didJoinAngles = didJoinAngles;
			didJoinAngles = tHasUV;
		}

		//---------------------------------------------------
		// removeAll
		//---------------------------------------------------
		// PURPOSE
		//     Removes all lines from the path, but keeps array capacity.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void removeAll()
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop] = null;
			}

			numLines = 0;
			setTouched();
		}

		//---------------------------------------------------
		// removeLines
		//---------------------------------------------------
		// PURPOSE
		//     Removes all lines from the given range from the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     startIndex:  Int:  The start of the range.
		//     numToRemove:  Int:  The number of lines to remove, starting from start index.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void removeLines(int startIndex, int numToRemove)
		{
			if (startIndex < 0 || startIndex >= numLines || numToRemove < 1)
			{
				return;
			}

			// A range running past the end is trimmed to the last line.
			if (startIndex + numToRemove > numLines)
			{
				numToRemove = numLines - startIndex;
			}

			if (startIndex < numLines)
			{
				for (int loop = startIndex; loop < numLines - numToRemove; loop++)
				{
					lineArray[loop] = lineArray[loop + numToRemove];
				}
			}

			for (int loop = numLines - numToRemove; loop < numLines; loop++)
			{
				lineArray[loop] = null;
			}

			numLines -= numToRemove;
			setTouched();
		}

		//---------------------------------------------------
		// removeEmptyLines
		//---------------------------------------------------
		// PURPOSE
		//     Remove any zero length lines from the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void removeEmptyLines()
		{
			int StartIndex = -1;
			int NumToRemove = 0;
			for (int i = 0; i < numLines; i++)
			{
				// Exact equality is used, so a very short line of non-zero length is kept.
				if (	lineArray[i].p0x == lineArray[i].p1x &&
						lineArray[i].p0y == lineArray[i].p1y &&
						lineArray[i].p0z == lineArray[i].p1z)
				{
					if (NumToRemove == 0)
					{
						StartIndex = i;
					}

					NumToRemove++;
				}
				else if (NumToRemove != 0)
				{
					removeLines(StartIndex, NumToRemove);
					// After a run is removed, the later lines shift down, so the index moves back
					// by the run length. For example, removing two lines at 3 and 4 puts the
					// current line at 3 again.
					i -= NumToRemove;
					NumToRemove = 0;
				}
			}

			// A run of empty lines at the end of the array is removed after the loop.
			if (NumToRemove != 0)
			{
				removeLines(StartIndex, NumToRemove);
			}
		}

		//---------------------------------------------------
		// insertLine
		//---------------------------------------------------
		// PURPOSE
		//     Inserts a line to the path at the given index.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     index:  Int:  The index to insert at.
		//     theLine:  LineSegment:  The line to insert into path.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void insertLine(int index, LineSegment theLine)
		{
			if (arraySize < numLines + 1)
			{
				setCapacity(numLines + 1);
			}

			// Writing into the new last slot first makes appending work without the shift loop.
			lineArray[numLines] = theLine;

			if (index < numLines)
			{
				// Lines are shifted up from the end, so none is overwritten before it moves.
				for (int loop = numLines; loop > index; loop--)
				{
					lineArray[loop] = lineArray[loop - 1];
				}

				lineArray[index] = theLine;
			}

			numLines++;
			setTouched();
		}

		//---------------------------------------------------
		// insertNewLine
		//---------------------------------------------------
		// PURPOSE
		//     Inserts a new line to the path at the given index.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     index:  Int:  The index to insert at.
		//
		// OUTPUT
		//     LineSegment:  The new inserted line.
		//---------------------------------------------------
		public LineSegment insertNewLine(int index)
		{
			LineSegment NewLine = new LineSegment();
			insertLine(index, NewLine);
			return NewLine;
		}

		//---------------------------------------------------
		// addLineToEnd
		//---------------------------------------------------
		// PURPOSE
		//     Adds a line to the end of the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     theLine:  LineSegment:  The line to insert to the end of the path.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void addLineToEnd(LineSegment theLine)
		{
			insertLine(numLines, theLine);
		}

		//---------------------------------------------------
		// addNewLineToEnd
		//---------------------------------------------------
		// PURPOSE
		//     Adds a new line to the end of the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     LineSegment:  The new inserted line.
		//---------------------------------------------------
		public LineSegment addNewLineToEnd()
		{
			LineSegment NewLine = new LineSegment();
			insertLine(numLines, NewLine);
			return NewLine;
		}

		//---------------------------------------------------
		// addLineToStart
		//---------------------------------------------------
		// PURPOSE
		//     Adds a line to the start of the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     theLine:  LineSegment:  The line to insert to the start of the path.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void addLineToStart(LineSegment theLine)
		{
			insertLine(0, theLine);
		}

		//---------------------------------------------------
		// addNewLineToStart
		//---------------------------------------------------
		// PURPOSE
		//     Adds a new line to the start of the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     LineSegment:  The new inserted line.
		//---------------------------------------------------
		public LineSegment addNewLineToStart()
		{
			LineSegment NewLine = new LineSegment();
			insertLine(0, NewLine);
			return NewLine;
		}

		//---------------------------------------------------
		// insertSegments
		//---------------------------------------------------
		// PURPOSE
		//     Inserts new subdivision lines into any lines that are longer than the given max segment length.
		//
		//		Inserting segments is usefull if you are going to apply morph animations to a polygon, since it interpolates between the previous and new mesh.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     maxSegmentLength:  Double:  Max length of segments before it's divided into multiple lines.
		//     maxSplits:  Int:  Max number of splits per line.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void insertSegments(double maxSegmentLength, int maxSplits)
		{
			// At least two splits are needed for a split to change anything, and a non-positive
			// length cannot be divided by.
			if (maxSegmentLength <= 0.0 || maxSplits < 2)
			{
				return;
			}

			calculateLength();
			bool DoingInsert = false;
			int newNumSplits, numSplitsToAdd, index;
			double startMod, endMod;
			LineSegment line, newLine;

			// Go trough all lines and apply the needed inserts.
			for (int i = 0; i < numLines; i++)
			{
				line = lineArray[i];

				if (line.length > maxSegmentLength)
				{
					// Adding just under one and truncating rounds up. For example, length 25 with
					// a maximum of 10 gives 2.5 → 3 splits, limited to maxSplits.
					newNumSplits = (int) (line.length / maxSegmentLength + 0.9999999999999999);

					if (newNumSplits > maxSplits)
					{
						newNumSplits = maxSplits;
					}

					numSplitsToAdd = newNumSplits - 1;

					expandCapacity(numSplitsToAdd);
					DoingInsert = true;

					// The removed line is still held in line, so its points remain readable while
					// the pieces are inserted.
					removeLines(i, 1);

					// Insert all the new split lines.
					index = i;
					for (int loop = 0; loop < newNumSplits; loop++)
					{
						startMod = (double)loop / (double)newNumSplits;
						endMod = (double)(loop + 1) / (double)newNumSplits;
						// The pieces are equal fractions of the original line, so the first starts
						// at p0 and the last ends at p1. UVs are not carried over.
						newLine = new LineSegment(	line.p0x + line.deltaX * startMod,
													line.p0y + line.deltaY * startMod,
													line.p0z + line.deltaZ * startMod,
													line.p0x + line.deltaX * endMod,
													line.p0y + line.deltaY * endMod,
													line.p0z + line.deltaZ * endMod);
						insertLine(index, newLine);
						index++;
					}

					line = null;
					// Skip the inserted pieces so they are not split again.
					i += numSplitsToAdd;
				}
			}

			if (DoingInsert == true)
			{
				setTouched();
			}
		}

		//---------------------------------------------------
		// splitLongSegments
		//---------------------------------------------------
		// PURPOSE
		//     Splits line segments that are longer than the given length.
		// INPUT
		//     splitLength:  Target length.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void splitLongSegments(double splitLength)
		{
			if (splitLength <= 0.0)
			{
				return;
			}

			calculateLength();
			double maxLength = splitLength * 2.0;
			
			int targetSplit, numToAdd;
			bool DoingInsert = false;

			// Go trough all lines and apply the needed inserts.
			for (int i = 0; i < numLines; i++)
			{
				var line = lineArray[i];

				// A line is split only when longer than twice the split length. For example, with
				// splitLength 10, a length of 22 gives 2 pieces, 30 gives 3 and 40 gives 4.
				if (line.length > maxLength)
				{
					// Define how many subsegments to use.
					if (line.length < splitLength * 2.5)
					{
						targetSplit = 2;
					}
					else if (line.length > splitLength * 3.5)
					{
						targetSplit = 4;
					}
					else
					{
						targetSplit = 3;
					}

					numToAdd = targetSplit - 1;
					expandCapacity(numToAdd);
					DoingInsert = true;

					// Remove base segment.
					removeLines(i, 1);

					// Insert the new segments.
					LineSegment newLine;
					if (targetSplit == 2)
					{
						newLine = new LineSegment(	line.p0x, line.p0y, line.p0z,
													line.p0x + line.deltaX * 0.5,
													line.p0y + line.deltaY * 0.5,
													line.p0z + line.deltaZ * 0.5);
						insertLine(i, newLine);

						newLine = new LineSegment(	lineArray[i].p1x, lineArray[i].p1y, lineArray[i].p1z,
													line.p1x, line.p1y, line.p1z);
						insertLine(i + 1, newLine);

					}
					else if (targetSplit == 3)
					{
						// Create the end segments at the split length and join them with a middle segment.
						double newEnd = splitLength / line.length;
						double newStart = (line.length - splitLength) / line.length;

						newLine = new LineSegment(	line.p0x, line.p0y, line.p0z,
													line.p0x + line.deltaX * newEnd,
													line.p0y + line.deltaY * newEnd,
													line.p0z + line.deltaZ * newEnd);
						insertLine(i, newLine);

						newLine = new LineSegment(	line.p0x + line.deltaX * newStart,
													line.p0y + line.deltaY * newStart,
													line.p0z + line.deltaZ * newStart,
													line.p1x, line.p1y, line.p1z);
						insertLine(i + 1, newLine);

						// The middle piece joins the end of the first piece to the start of the
						// last piece.
						newLine = new LineSegment(	lineArray[i].p1x, lineArray[i].p1y, lineArray[i].p1z,
													lineArray[i + 1].p0x, lineArray[i + 1].p0y, lineArray[i + 1].p0z);
						insertLine(i + 1, newLine);
					}
					else
					{
						// Create the end segments at the split length and join them with two middle segments meeting at the center.
						double newEnd = splitLength / line.length;
						double newStart = (line.length - splitLength) / line.length;

						newLine = new LineSegment(	line.p0x, line.p0y, line.p0z,
													line.p0x + line.deltaX * newEnd,
													line.p0y + line.deltaY * newEnd,
													line.p0z + line.deltaZ * newEnd);
						insertLine(i, newLine);

						newLine = new LineSegment(	line.p0x + line.deltaX * newStart,
													line.p0y + line.deltaY * newStart,
													line.p0z + line.deltaZ * newStart,
													line.p1x, line.p1y, line.p1z);
						insertLine(i + 1, newLine);

						newLine = new LineSegment(	lineArray[i].p1x, lineArray[i].p1y, lineArray[i].p1z,
													line.p0x + line.deltaX * 0.5,
													line.p0y + line.deltaY * 0.5,
													line.p0z + line.deltaZ * 0.5);
						insertLine(i + 1, newLine);

						newLine = new LineSegment(	lineArray[i + 1].p1x, lineArray[i + 1].p1y, lineArray[i + 1].p1z,
													lineArray[i + 2].p0x, lineArray[i + 2].p0y, lineArray[i + 2].p0z);
						insertLine(i + 2, newLine);
					}

					line = null;
					// The loop index moves past all the pieces of this line.
					i += numToAdd; // Skip all new subsegments.
				}
			}

			if (DoingInsert == true)
			{
				setTouched();
			}
		}

		//---------------------------------------------------
		// mapShape
		//---------------------------------------------------
		// PURPOSE
		//     Maps the vertices of the shape torwards the target path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     theShape:  Model:  The shape to interpolate.
		//     targetPath:  Path:  Target to interpolate torwards.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void mapShape(ShapeCore theShape, LinePath targetPath)
		{
			int uvLoop = 0;
			int locLoop = 0;

			// Each vertex is matched by float equality against the endpoints of this path's lines,
			// and UVs must match too when the path has them. On a match the vertex moves to the
			// same endpoint of the target's line at the same index, so the target needs at least
			// as many lines.
			for (int i = 0; i < theShape.numVertices; i++)
			{
				for (int pathLoop = 0; pathLoop < numLines; pathLoop++)
				{
					var currentLine = lineArray[pathLoop];
					bool canMap;

					// Check if it's point 1.
					canMap = true;
					if (	theShape.locArray[locLoop + 0] != (float)currentLine.p0x ||
							theShape.locArray[locLoop + 1] != (float)currentLine.p0y ||
							theShape.locArray[locLoop + 2] != (float)currentLine.p0z)
					{
						canMap = false;
					}
					else if (hasUV && (theShape.uvArray[uvLoop + 0] != (float)currentLine.p0u || theShape.uvArray[uvLoop + 1] != (float)currentLine.p0v))
					{
						canMap = false;
					}

					// It's point 1, so move it.
					if (canMap == true)
					{
						theShape.locArray[locLoop + 0] = (float)targetPath.lineArray[pathLoop].p0x;
						theShape.locArray[locLoop + 1] = (float)targetPath.lineArray[pathLoop].p0y;
						theShape.locArray[locLoop + 2] = (float)targetPath.lineArray[pathLoop].p0z;

						if (hasUV)
						{
							theShape.uvArray[uvLoop + 0] = (float)targetPath.lineArray[pathLoop].p0u;
							theShape.uvArray[uvLoop + 1] = (float)targetPath.lineArray[pathLoop].p0v;
						}

						break;
					}

					// Check if it's point2.
					canMap = true;
					if (	theShape.locArray[locLoop + 0] != (float)currentLine.p1x ||
							theShape.locArray[locLoop + 1] != (float)currentLine.p1y ||
							theShape.locArray[locLoop + 2] != (float)currentLine.p1z)
					{
						canMap = false;
					}
					else if (hasUV && (theShape.uvArray[uvLoop + 0] != (float)currentLine.p1u || theShape.uvArray[uvLoop + 1] != (float)currentLine.p1v))
					{
						canMap = false;
					}

					// It's point 2, so move it.
					if (canMap == true)
					{
						theShape.locArray[locLoop + 0] = (float)targetPath.lineArray[pathLoop].p1x;
						theShape.locArray[locLoop + 1] = (float)targetPath.lineArray[pathLoop].p1y;
						theShape.locArray[locLoop + 2] = (float)targetPath.lineArray[pathLoop].p1z;

						if (hasUV)
						{
							theShape.uvArray[uvLoop + 0] = (float)targetPath.lineArray[pathLoop].p1u;
							theShape.uvArray[uvLoop + 1] = (float)targetPath.lineArray[pathLoop].p1v;
						}

						break;
					}
				}

				// Strides are fixed at two floats per UV and three per location.
				uvLoop += 2;
				locLoop += 3;
			}
		}

		//---------------------------------------------------
		// calculatePrevNextIndexes
		//---------------------------------------------------
		// PURPOSE
		//     Updates PrevIndexVals and NextIndex for all the lines in the path.
		// SCOPE
		//     Public.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void calculatePrevNextIndexes()
		{
			if (didPrevNext == true)
			{
				return;
			}

			didPrevNext = true;
			int FreeLineStart = 0;
			// FreeLineEnd always stays one ahead of i, and FreeLineStart holds the first line of
			// the current subpath.
			int FreeLineEnd = 1;

			for (int i = 0; i < numLines; i++)
			{
				// Lines are linked only in array order. Line i links to line i+1 when its end
				// equals that line's start. Otherwise it can close back to the start of its
				// current subpath, or it is left open.
				var line = lineArray[i];

				// For a four-line rectangle, lines 0→1, 1→2 and 2→3 link forward, and line 3 ends
				// where line 0 starts, so it closes the loop.
				if (FreeLineEnd < numLines && line.p1x == lineArray[FreeLineEnd].p0x && line.p1y == lineArray[FreeLineEnd].p0y && line.p1z == lineArray[FreeLineEnd].p0z)
				{
					lineArray[i].indexNext = FreeLineEnd;
					lineArray[FreeLineEnd].indexPrev = i;
				}
				else if (line.p1x == lineArray[FreeLineStart].p0x && line.p1y == lineArray[FreeLineStart].p0y && line.p1z == lineArray[FreeLineStart].p0z)
				{
					lineArray[i].indexNext = FreeLineStart;
					lineArray[FreeLineStart].indexPrev = i;

					// After a closed or open end, the next array line becomes the start of a new
					// subpath.
					FreeLineStart = FreeLineEnd;
				}
				else
				{
					lineArray[i].indexNext = -1;
					// An open subpath marks its first line as having no previous line.
					lineArray[FreeLineStart].indexPrev = -1;

					FreeLineStart = FreeLineEnd;
				}

				FreeLineEnd++;
			}
		}

		//---------------------------------------------------
		// calculateLength
		//---------------------------------------------------
		// PURPOSE
		//     Caches the length of each line, and the total length of the path.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void calculateLength()
		{
			if (didLength == true)
			{
				return;
			}

			didLength = true;
			length = 0.0;

			for (int i = 0; i < numLines; i++)
			{
				lineArray[i].calculateDimensions();
				length += lineArray[i].length;
			}
		}

		//---------------------------------------------------
		// calculateAngles
		//---------------------------------------------------
		// PURPOSE
		//     Caches the angles of path.
		// NOTE
		//     Calls calculateLength since it is required.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void calculateAngles()
		{
			if (didAngles == true)
			{
				return;
			}

			didAngles = true;
			calculateLength();
			for (int i = 0; i < numLines; i++)
			{
				lineArray[i].calculateAngle();
			}
		}

		//---------------------------------------------------
		// calculatePerpendiculars
		//---------------------------------------------------
		// PURPOSE
		//     Caches the perpendicular angles of path.
		// NOTE
		//     Calls calculateLength since it is required.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void calculatePerpendiculars()
		{
			if (didPerpendiculars == true)
			{
				return;
			}

			didPerpendiculars = true;
			calculateLength();

			for (int i = 0; i < numLines; i++)
			{
				lineArray[i].calculatePerpendicular();
			}
		}

		//---------------------------------------------------
		// calculateJoinAngles
		//---------------------------------------------------
		// PURPOSE
		//     Caches the join angles of path.
		// NOTE
		//     Calls calculatePrevNextIndexes and calculateAngles since it is required.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void calculateJoinAngles()
		{
			if (didJoinAngles == true)
			{
				return;
			}

			didJoinAngles = true;
			calculatePrevNextIndexes();
			// Join angles need indexNext from calculatePrevNextIndexes and each line's angle from
			// calculateAngles, so both run first. The flag is set before the loop, so a call made
			// during the loop returns at once.
			calculateAngles();

			int lastSubPathIndex = 0;
			double angleSums = 0.0;

			for (int i = 0; i < numLines; i++)
			{
				int nextIndex = lineArray[i].indexNext;
				// An open end (indexNext -1) is measured against the first line of its own
				// subpath, so every line gets a join angle.
				lineArray[i].calculateJoinAngle(lineArray[nextIndex < 0 ? lastSubPathIndex : nextIndex]);
				angleSums += lineArray[i].joinAngle1;

				// A subpath ends when it wraps back to its first line (closed) or has no next line
				// (open). Its lines are then given one shared winding.
				if (nextIndex == lastSubPathIndex || nextIndex < 0)
				{
					// End of subpath detected.
					bool wantsClockwise = angleSums < 0.0;
					for (int loop = lastSubPathIndex; loop <= i; loop++)
					{
						lineArray[loop].clockwise = wantsClockwise;
					}

					// The next subpath starts on the line after this one, and its angle sum starts
					// again from zero.
					lastSubPathIndex = i + 1;
					angleSums = 0.0;
				}
			}
		}

		//---------------------------------------------------
		// applyMatrix
		//---------------------------------------------------
		// PURPOSE
		//     Applies the given matrix trasformation to the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     matrix:  MathMat4:  The matrix to use.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void applyMatrix(MathMat4 matrix)
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].applyMatrix(matrix);
			}

			didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// apply2DMatrix
		//---------------------------------------------------
		// PURPOSE
		//     Applies the given matrix trasformation to the 2D path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     matrix:  MathMat3:  The matrix to use.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void apply2DMatrix(MathMat3 matrix)
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].apply2DMatrix(matrix);
			}

			didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// applyUVMatrix
		//---------------------------------------------------
		// PURPOSE
		//     Applies the given matrix trasformation to the path UV.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     matrix:  MathMat3:  The matrix to use.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void applyUVMatrix(MathMat3 matrix)
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].applyUVMatrix(matrix);
			}
		}

		//---------------------------------------------------
		// inversePathX
		//---------------------------------------------------
		// PURPOSE
		//     Inverts all line segments on the World X axis.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     inverseUV:  Bool:  Invert UV values too.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void inversePathX(bool inverseUV)
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].inverseLineX(inverseUV);
			}

			// The mirrored points keep the same lengths, so only the angle caches are marked
			// stale.
			didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// inversePathY
		//---------------------------------------------------
		// PURPOSE
		//     Inverts all line segments on the World Y axis.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     inverseUV:  Bool:  Invert UV values too.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void inversePathY(bool inverseUV)
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].inverseLineY(inverseUV);
			}

			didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// inversePathZ
		//---------------------------------------------------
		// PURPOSE
		//     Inverts all line segments on the World Z axis.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void inversePathZ()
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].inverseLineZ();
			}
		}

		//---------------------------------------------------
		// reversePath
		//---------------------------------------------------
		// PURPOSE
		//     Reverses the clockwise direction of the path, by reversing the order of the line segments, and the point direction of each line segment.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     <none>
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void reversePath()
		{
			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].reverseLine();
			}

			// Each line is reversed first and then the order is swapped, so the lines still
			// connect end to start.
			for (int loop = 0; loop < numLines / 2; loop++)
			{
				LineSegment currentTemp = lineArray[loop];
				lineArray[loop] = lineArray[numLines - loop - 1];
				lineArray[numLines - loop - 1] = currentTemp;
			}

			setTouched();
		}

		//---------------------------------------------------
		// offset
		//---------------------------------------------------
		// PURPOSE
		//     Offsets the position of each line in the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     offsetX, offsetY, offsetZ:  Double:  The amount to offset by.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void offset(double offsetX, double offsetY, double offsetZ)
		{
			for (int i = 0; i < numLines; i++)
			{
				lineArray[i].p0x += offsetX;
				lineArray[i].p0y += offsetY;
				lineArray[i].p0z += offsetZ;

				lineArray[i].p1x += offsetX;
				lineArray[i].p1y += offsetY;
				lineArray[i].p1z += offsetZ;
			}
		}

		//---------------------------------------------------
		// offsetUV
		//---------------------------------------------------
		// PURPOSE
		//     Offsets the UV of each line in the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     offsetU, offsetV:  Double:  The amount to offset by.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void offsetUV(double offsetU, double offsetV)
		{
			for (int i = 0; i < numLines; i++)
			{
				lineArray[i].p0u += offsetU;
				lineArray[i].p0v += offsetV;

				lineArray[i].p1u += offsetU;
				lineArray[i].p1v += offsetV;
			}
		}

		//---------------------------------------------------
		// scale
		//---------------------------------------------------
		// PURPOSE
		//     Scales the path on the (X and Y axis).
		// SCOPE
		//     Public Utility.
		// INPUT
		//     scaleX, scaleY:  Double:  The amount to scale by.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void scale(double scaleX, double scaleY)
		{
			if (scaleX == 1.0 && scaleY == 1.0)
			{
				return;
			}

			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].p0x *= scaleX;
				lineArray[loop].p0y *= scaleY;
				lineArray[loop].p1x *= scaleX;
				lineArray[loop].p1y *= scaleY;
			}

			// Scaling changes the lengths and angles, so every geometry cache except prev/next is
			// marked stale.
			didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// scale
		//---------------------------------------------------
		// PURPOSE
		//     Scales the path on the (X, Y and Z axis).
		// SCOPE
		//     Public Utility.
		// INPUT
		//     scaleX, scaleY, scaleZ:  Double:  The amount to scale by.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void scale(double scaleX, double scaleY, double scaleZ)
		{
			if (scaleX == 1.0 && scaleY == 1.0 && scaleZ == 1.0)
			{
				return;
			}

			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].p0x *= scaleX;
				lineArray[loop].p0y *= scaleY;
				lineArray[loop].p0z *= scaleZ;
				lineArray[loop].p1x *= scaleX;
				lineArray[loop].p1y *= scaleY;
				lineArray[loop].p1z *= scaleZ;
			}

			didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// scaleUV
		//---------------------------------------------------
		// PURPOSE
		//     Scales the UV of each line in the path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     scaleU, scaleV:  Double:  The amount to scale by.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void scaleUV(double scaleU, double scaleV)
		{
			if (scaleU == 1.0 && scaleV == 1.0)
			{
				return;
			}

			for (int loop = 0; loop < numLines; loop++)
			{
				lineArray[loop].p0u *= scaleU;
				lineArray[loop].p0v *= scaleV;
				lineArray[loop].p1u *= scaleU;
				lineArray[loop].p1v *= scaleV;
			}
		}

		//---------------------------------------------------
		// rotate
		//---------------------------------------------------
		// PURPOSE
		//     Rotates the path to the given 3D angle.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     angle:  Double:   The angle in radians.
		//     x, y, z:  Double:  The rotation axis.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void rotate(double angle, double x, double y, double z)
		{
			MathMat4 rotateMat = new MathMat4();
			rotateMat.createRotateMatrixRadian(angle, x, y, z);
			applyMatrix(rotateMat);
			rotateMat = null;
		}

		//---------------------------------------------------
		// rotate2D
		//---------------------------------------------------
		// PURPOSE
		//     Rotates the path by the given angle.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     angle:  Double:  The angle to rotate by.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void rotate2D(double angle)
		{
			MathMat3 RotateMat = new MathMat3();
			RotateMat.createRotateMatrixRadian(angle);
			apply2DMatrix(RotateMat);
			RotateMat = null;
		}

		//---------------------------------------------------
		// rotateUV
		//---------------------------------------------------
		// PURPOSE
		//     Rotates the UV of the path by the given angle.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     angle:  Double:  The angle to rotate by.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void rotateUV(double angle)
		{
			MathMat3 RotateMat = new MathMat3();
			RotateMat.createRotateMatrixRadian(angle);
			applyUVMatrix(RotateMat);
			RotateMat = null;
		}

		//---------------------------------------------------
		// rotate90
		//---------------------------------------------------
		// PURPOSE
		//     Rotates the path 90 degress to the defined axis.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     whichAxis: ShapeDir:  The axis to rotate around.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void rotate90(ShapeCore.ShapeDir whichAxis)
		{
			int loop;
			double tp;

			if (whichAxis == ShapeCore.ShapeDir.posX)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					tp = lineArray[loop].p0y;
					lineArray[loop].p0y = lineArray[loop].p0z;
					lineArray[loop].p0z = -tp;

					tp = lineArray[loop].p1y;
					lineArray[loop].p1y = lineArray[loop].p1z;
					lineArray[loop].p1z = -tp;
				}
			}
			else if (whichAxis == ShapeCore.ShapeDir.negX)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					tp = lineArray[loop].p0y;
					lineArray[loop].p0y = -lineArray[loop].p0z;
					lineArray[loop].p0z = tp;

					tp = lineArray[loop].p1y;
					lineArray[loop].p1y = -lineArray[loop].p1z;
					lineArray[loop].p1z = tp;
				}
			}
			else if (whichAxis == ShapeCore.ShapeDir.posY)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					tp = lineArray[loop].p0x;
					lineArray[loop].p0x = lineArray[loop].p0z;
					lineArray[loop].p0z = -tp;

					tp = lineArray[loop].p1x;
					lineArray[loop].p1x = lineArray[loop].p1z;
					lineArray[loop].p1z = -tp;
				}
			}
			else if (whichAxis == ShapeCore.ShapeDir.negY)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					tp = lineArray[loop].p0x;
					lineArray[loop].p0x = -lineArray[loop].p0z;
					lineArray[loop].p0z = tp;

					tp = lineArray[loop].p1x;
					lineArray[loop].p1x = -lineArray[loop].p1z;
					lineArray[loop].p1z = tp;
				}
			}
			else if (whichAxis == ShapeCore.ShapeDir.posZ)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					tp = lineArray[loop].p0x;
					lineArray[loop].p0x = -lineArray[loop].p0y;
					lineArray[loop].p0y = tp;

					tp = lineArray[loop].p1x;
					lineArray[loop].p1x = -lineArray[loop].p1y;
					lineArray[loop].p1y = tp;
				}
			}
			else if (whichAxis == ShapeCore.ShapeDir.negZ)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					tp = lineArray[loop].p0x;
					lineArray[loop].p0x = lineArray[loop].p0y;
					lineArray[loop].p0y = -tp;

					tp = lineArray[loop].p1x;
					lineArray[loop].p1x = lineArray[loop].p1y;
					lineArray[loop].p1y = -tp;
				}
			}
			else
			{
				return;
			}

			// For an axis value not listed here, the method returns without changing anything.
			didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// rotate180
		//---------------------------------------------------
		// PURPOSE
		//     Rotates the path 180 degress to the defined axis.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     whichAxis: ShapeAxis:  The axis to rotate around.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void rotate180(ShapeCore.ShapeAxis whichAxis)
		{
			int loop;

			if (whichAxis == ShapeCore.ShapeAxis.x)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					lineArray[loop].p0y = -lineArray[loop].p0y;
					lineArray[loop].p0z = -lineArray[loop].p0z;
					lineArray[loop].p1y = -lineArray[loop].p1y;
					lineArray[loop].p1z = -lineArray[loop].p1z;
				}
			}
			else if (whichAxis == ShapeCore.ShapeAxis.y)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					lineArray[loop].p0x = -lineArray[loop].p0x;
					lineArray[loop].p0z = -lineArray[loop].p0z;
					lineArray[loop].p1x = -lineArray[loop].p1x;
					lineArray[loop].p1z = -lineArray[loop].p1z;
				}
			}
			else if (whichAxis == ShapeCore.ShapeAxis.z)
			{
				for (loop = 0; loop < numLines; loop++)
				{
					lineArray[loop].p0x = -lineArray[loop].p0x;
					lineArray[loop].p0y = -lineArray[loop].p0y;
					lineArray[loop].p1x = -lineArray[loop].p1x;
					lineArray[loop].p1y = -lineArray[loop].p1y;
				}
			}
			else
			{
				return;
			}

			didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// expand
		//---------------------------------------------------
		// PURPOSE
		//     Expands the path on the normal of the each point. This effectively makes the shape parallel growing outwards.
		// SCOPE
		//     Public Utility.
		// INPUT
		//		distance:  Double:  The distance by which to expand each point on its normal.
		//     uvDistanceX, uvDistanceY:  Double:  Same as above for UV.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void expand(double distance, double uvDistanceX, double uvDistanceY)
		{
			// Expanding reads perpAngle, clockwise and indexNext/indexPrev, so both caches must be
			// up to date first.
			calculateJoinAngles();
			calculatePerpendiculars();

			// Expand the lines on their normals.
			for (int i = 0; i < numLines; i++)
			{
				LineSegment line = lineArray[i];
				double angle = line.perpAngle;
				line.p0x += Math.Cos(angle) * distance;
				line.p0y += Math.Sin(angle) * distance;
				line.p1x += Math.Cos(angle) * distance;
				line.p1y += Math.Sin(angle) * distance;

				// Apply UV offset;
				if (line.clockwise)
				{
					angle = angle + Math.PI;
				}

				line.p0u += Math.Cos(angle) * uvDistanceX;
				line.p0v += Math.Sin(angle) * uvDistanceY;
				line.p1u += Math.Cos(angle) * uvDistanceX;
				line.p1v += Math.Sin(angle) * uvDistanceY;
			}

			// Calculate the intersections for the lines, to fillout the corner holes.
			MathVec2 resultVec2 = new MathVec2();
			for (int i = 0; i < numLines; i++)
			{
				LineSegment line = lineArray[i];

				if (line.indexNext >= 0)
				{
					LineSegment nextLine = lineArray[line.indexNext];

					// The ends are extended or trimmed to the intersection with the next line, so
					// the offset lines meet at the corners instead of leaving gaps or overlaps.
					// Parallel neighbours keep their offset end point.
					if (findIntersection(	line.p0x, line.p0y, line.p1x, line.p1y,
											nextLine.p0x, nextLine.p0y, nextLine.p1x, nextLine.p1y, resultVec2))
					{
						line.p1x = resultVec2.x;
						line.p1y = resultVec2.y;
					}

					if (findIntersection(	line.p0u, line.p0v, line.p1u, line.p1v,
											nextLine.p0u, nextLine.p0v, nextLine.p1u, nextLine.p1v, resultVec2))
					{
						line.p1u = resultVec2.x;
						line.p1v = resultVec2.y;
					}
				}
			}

			// Fixes any holes.
			for (int i = 0; i < numLines; i++)
			{
				LineSegment line = lineArray[i];

				// Each start point is copied from the previous line's adjusted end, so joined
				// lines share an exact point after expanding. Lines with no previous line keep
				// their own offset start.
				if (line.indexPrev >= 0)
				{
					LineSegment prevLine = lineArray[line.indexPrev];
					line.p0x = prevLine.p1x;
					line.p0y = prevLine.p1y;
					line.p0u = prevLine.p1u;
					line.p0v = prevLine.p1v;
				}
			}

			// Points have moved, so all cached geometry is marked stale. The prev/next links are
			// kept because the connectivity has not changed.
			didLength = didAngles = didPerpendiculars = didJoinAngles = false;
		}

		//---------------------------------------------------
		// createPathFromPath
		//---------------------------------------------------
		// PURPOSE
		//     Makes a copy of the source path.
		// SCOPE
		//     Public.
		// INPUT
		//     target:  LinePath:  Source to make copy of.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void createPathFromPath(LinePath target)
		{
			// All current lines are released before copying, so a path keeps nothing of its old
			// contents.
			dispose();

			if (target.numLines == 0)
			{
				return;
			}

			numLines = target.numLines;
			arraySize = numLines;
			lineArray = new LineSegment[arraySize];
			for (int i = 0; i < numLines; i++)
			{
				// Each line is copied into a new LineSegment, so editing the copy does not change
				// the source path.
				lineArray[i] = new LineSegment(target.lineArray[i]);
			}

			length = target.length;
			hasUV = target.hasUV;
			// The cache flags are copied with the lines, so cached values are not recomputed for
			// the copy.
			didPrevNext = target.didPrevNext;
			didLength = target.didLength;
			didAngles = target.didAngles;
			didPerpendiculars = target.didPerpendiculars;
			didJoinAngles = target.didJoinAngles;
		}

		//---------------------------------------------------
		// createPathFromBezierPath
		//---------------------------------------------------
		// PURPOSE
		//     Creates a path from the given bezier path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     target:  BezierPath:  The bezier path to create this path from.
		//     numIntervals:  Int:  The number of straight line intervals to create.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void createPathFromBezierPath(BezierPath target, int numIntervals)
		{
			dispose();
			if (target.getNumberOfCurves() == 0)
			{
				return;
			}

			// Capacity is reserved up front, since exactly numIntervals lines are appended.
			setCapacity(numIntervals);

			// Get the location of the first point.
			MathVec2 theVec2 = new MathVec2();
			target.getLocation(0.0, theVec2);
			double prevX = theVec2.x;
			double prevY = theVec2.y;

			double targetLength = target.getLength();

			for (int i = 1; i <= numIntervals; i++)
			{
				// The last sample uses the full length exactly, so the path ends on the curve's
				// end point despite rounding in the division.
				target.getLocation(i == numIntervals ? targetLength : targetLength * i / numIntervals, theVec2);
				LineSegment newLine = new LineSegment(	prevX, prevY, 0.0,
														theVec2.x, theVec2.y, 0.0);
				addLineToEnd(newLine);

				prevX = theVec2.x;
				prevY = theVec2.y;
			}
		}

		//---------------------------------------------------
		// createPathFromMesh
		//---------------------------------------------------
		// PURPOSE
		//     Creates a path from the given mesh.
		// SCOPE
		//     Public
		// INPUT
		//     locArray:  Float Array:  The vertex locations (x, y, z).
		//     uvArray:  Float Array:  The vertex UVs (u, v), or null.
		//     indiceArray:  Int Array:  The triangle indices.
		//     numIndices:  Int:  The number of indices.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void createPathFromMesh(float[] locArray, float[] uvArray, int[] indiceArray, int numIndices)
		{
			dispose();

			// An empty UV array counts as no UVs.
			hasUV = (uvArray != null && uvArray.Length != 0);

			// Create the appropriate set of lines to represent this triangle. We need to create a path where the lines have all the prev and next referneces to make it manageable.
			setCapacity(numIndices);
			int iLoop = 0;
			int iLoop2, iLoop3;
			// indiceArray is read three at a time, so numIndices is expected to be a multiple of
			// three.
			while (iLoop < numIndices)
			{
				// Get the 3 indexes.
				int ix2, ix3, ix4;
				ix2 = indiceArray[iLoop];
				ix3 = indiceArray[iLoop+1];
				ix4 = indiceArray[iLoop+2];
				int loc2 = ix2 * 3;
				int loc3 = ix3 * 3;
				int loc4 = ix4 * 3;

				// Get the 3 points.
				float x1 = locArray[loc2 + 0];
				float y1 = locArray[loc2 + 1];
				float z1 = locArray[loc2 + 2];
				float x2 = locArray[loc3 + 0];
				float y2 = locArray[loc3 + 1];
				float z2 = locArray[loc3 + 2];
				float x3 = locArray[loc4 + 0];
				float y3 = locArray[loc4 + 1];
				float z3 = locArray[loc4 + 2];

				// Make sure these lines do not exist.
				bool canCreate1 = true;
				bool canCreate2 = true;
				bool canCreate3 = true;
				// An edge is dropped when any triangle holds the same edge in reverse direction.
				// With consistently wound triangles, a shared inner edge is reversed in its
				// neighbour and is dropped from both, so only the outline edges stay. Matching is
				// done by position, not by vertex index.
				for (iLoop2 = 0; iLoop2 < numIndices; iLoop2 += 3)
				{
					int iOffset = indiceArray[iLoop2] * 3;
					int iOffset2 = indiceArray[iLoop2+1] * 3;
					int iOffset3 = indiceArray[iLoop2+2] * 3;

					// Check if this line already exists.
					if (locArray[iOffset2] == x1 && locArray[iOffset2 + 1] == y1 && locArray[iOffset2 + 2] == z1
						&& locArray[iOffset] == x2 && locArray[iOffset + 1] == y2 && locArray[iOffset + 2] == z2)
					{
						canCreate1 = false;
					}
					else if (locArray[iOffset3] == x1 && locArray[iOffset3 + 1] == y1 && locArray[iOffset3 + 2] == z1
						&& locArray[iOffset2] == x2 && locArray[iOffset2 + 1] == y2 && locArray[iOffset2 + 2] == z2)
					{
						canCreate1 = false;
					}
					else if (locArray[iOffset] == x1 && locArray[iOffset + 1] == y1 && locArray[iOffset + 2] == z1
						&& locArray[iOffset3] == x2 && locArray[iOffset3 + 1] == y2 && locArray[iOffset3 + 2] == z2)
					{
						canCreate1 = false;
					}

					// Check if this line already exists.
					if (locArray[iOffset2] == x2 && locArray[iOffset2 + 1] == y2 && locArray[iOffset2 + 2] == z2
						&& locArray[iOffset] == x3 && locArray[iOffset + 1] == y3 && locArray[iOffset + 2] == z3)
					{
						canCreate2 = false;
					}
					else if (locArray[iOffset3] == x2 && locArray[iOffset3 + 1] == y2 && locArray[iOffset3 + 2] == z2
						&& locArray[iOffset2] == x3 && locArray[iOffset2 + 1] == y3 && locArray[iOffset2 + 2] == z3)
					{
						canCreate2 = false;
					}
					else if (locArray[iOffset] == x2 && locArray[iOffset + 1] == y2 && locArray[iOffset + 2] == z2
						&& locArray[iOffset3] == x3 && locArray[iOffset3 + 1] == y3 && locArray[iOffset3 + 2] == z3)
					{
						canCreate2 = false;
					}

					// Check if this line already exists.
					if (locArray[iOffset2] == x3 && locArray[iOffset2 + 1] == y3 && locArray[iOffset2 + 2] == z3
						&& locArray[iOffset] == x1 && locArray[iOffset + 1] == y1 && locArray[iOffset + 2] == z1)
					{
						canCreate3 = false;
					}
					else if (locArray[iOffset3] == x3 && locArray[iOffset3 + 1] == y3 && locArray[iOffset3 + 2] == z3
						&& locArray[iOffset2] == x1 && locArray[iOffset2 + 1] == y1 && locArray[iOffset2 + 2] == z1)
					{
						canCreate3 = false;
					}
					else if (locArray[iOffset] == x3 && locArray[iOffset + 1] == y3 && locArray[iOffset + 2] == z3
						&& locArray[iOffset3] == x1 && locArray[iOffset3 + 1] == y1 && locArray[iOffset3 + 2] == z1)
					{
						canCreate3 = false;
					}
				}

				// Add the finished line.
				if (canCreate1 == true)
				{
					var newLine = addNewLineToEnd();
					newLine.p0x = x1;
					newLine.p0y = y1;
					newLine.p0z = z1;
					newLine.p1x = x2;
					newLine.p1y = y2;
					newLine.p1z = z2;
					newLine.indice0 = ix2;
					newLine.indice1 = ix3;

					if (hasUV)
					{
						// UVs are read from uvArray with a stride of two per vertex index, and
						// locations with a stride of three.
						newLine.p0u = uvArray[ix2 * 2 + 0];
						newLine.p0v = uvArray[ix2 * 2 + 1];
						newLine.p1u = uvArray[ix3 * 2 + 0];
						newLine.p1v = uvArray[ix3 * 2 + 1];
					}
				}

				// Add the finished line.
				if (canCreate2 == true)
				{
					var newLine = addNewLineToEnd();
					newLine.p0x = x2;
					newLine.p0y = y2;
					newLine.p0z = z2;
					newLine.p1x = x3;
					newLine.p1y = y3;
					newLine.p1z = z3;
					newLine.indice0 = ix3;
					newLine.indice1 = ix4;

					if (hasUV)
					{
						newLine.p0u = uvArray[ix3 * 2 + 0];
						newLine.p0v = uvArray[ix3 * 2 + 1];
						newLine.p1u = uvArray[ix4 * 2 + 0];
						newLine.p1v = uvArray[ix4 * 2 + 1];
					}
				}

				// Add the finished line.
				if (canCreate3 == true)
				{
					var newLine = addNewLineToEnd();
					newLine.p0x = x3;
					newLine.p0y = y3;
					newLine.p0z = z3;
					newLine.p1x = x1;
					newLine.p1y = y1;
					newLine.p1z = z1;
					newLine.indice0 = ix4;
					newLine.indice1 = ix2;

					if (hasUV)
					{
						newLine.p0u = uvArray[ix4 * 2 + 0];
						newLine.p0v = uvArray[ix4 * 2 + 1];
						newLine.p1u = uvArray[ix2 * 2 + 0];
						newLine.p1v = uvArray[ix2 * 2 + 1];
					}
				}

				// Next
				iLoop += 3;
			}

			// Collapse the array capacity to free unused capacity.
			setCapacity(numLines);

			// Sort it so lines come in next to the lines they are joined to.
			iLoop = 0;
			// This reorders the lines so that the line starting where line iLoop ends is moved to
			// iLoop + 1, shifting the lines between them down one place. indexPrev and indexNext
			// are given provisional values from array order.
			while (iLoop < numLines)
			{
				lineArray[iLoop].indexPrev = iLoop - 1;
				lineArray[iLoop].indexNext = iLoop + 1;
				double nextX = lineArray[iLoop].p1x;
				double nextY = lineArray[iLoop].p1y;
				double nextZ = lineArray[iLoop].p1z;

				// Find and move it connected lines.
				iLoop2 = iLoop + 1;
				while (iLoop2 < numLines)
				{
					if (	lineArray[iLoop2].p0x == nextX &&
							lineArray[iLoop2].p0y == nextY &&
							lineArray[iLoop2].p0z == nextZ)
					{
						// Copy the value at index i2 to a temp.
						LineSegment currentTemp = lineArray[iLoop2];

						// Shift all values after index i2 to destination positions.
						for (iLoop3 = iLoop2; iLoop3 >= iLoop + 2; iLoop3--)
						{
							lineArray[iLoop3] = lineArray[iLoop3 - 1];
						}

						// Move the value from temp to below the selected line
						lineArray[iLoop + 1] = currentTemp;
						currentTemp = null;
						break;
					}

					iLoop2++;
				}

				iLoop++;
			}
		}

		//---------------------------------------------------
		// createPathFromShape
		//---------------------------------------------------
		// PURPOSE
		//     Creates a path from the given shape mesh.
		// SCOPE
		//     Public.
		// INPUT
		//     theShape:  Shape:  Shape to copy mesh from to build path.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void createPathFromShape(ShapeCore theShape)
		{
			createPathFromMesh(theShape.locArray, theShape.uvArray, theShape.indiceArray, theShape.numIndices);
		}

		//---------------------------------------------------
		// createPathOfRectangle
		//---------------------------------------------------
		// PURPOSE
		//     Creates a rectangle(4 lines) path of the given width and height.
		//
		//        <-- 2 -->
		//		/\	0-----1
		//		|	|		|
		//		1	|		|
		//		|	|		|
		//		|	|		|
		//		\/	+-------3
		//
		// SCOPE
		//     Public.
		// INPUT
		//     radiusX:  Double:  The X radius (X / 2) of the rectangle.
		//     radiusY:  Double:  The Y radius (Y / 2) of the rectangle.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void createPathOfRectangle(double radiusX, double radiusY)
		{
			// The rectangle is centred on the origin, and its UVs span the full 0..1 square.
			dispose();
			hasUV = true;
			setCapacity(4);

			// Create UV Mapped Rectangle.
			addLineToEnd(new LineSegment(-radiusX, -radiusY, 0.0, radiusX, -radiusY, 0.0, 0.0, 0.0, 1.0, 0.0));	// Top
			addLineToEnd(new LineSegment(radiusX, -radiusY, 0.0, radiusX, radiusY, 0.0, 1.0, 0.0, 1.0, 1.0));	// Right
			addLineToEnd(new LineSegment(radiusX, radiusY, 0.0, -radiusX, radiusY, 0.0, 1.0, 1.0, 0.0, 1.0));	// Bottom
			addLineToEnd(new LineSegment(-radiusX, radiusY, 0.0, -radiusX, -radiusY, 0.0, 0.0, 1.0, 0.0, 0.0));	// Left
		}

		//---------------------------------------------------
		// createPathOfOval
		//---------------------------------------------------
		// PURPOSE
		//     Creates an oval path with the given X and Y radius.
		//
		// SCOPE
		//     Public.
		// INPUT
		//     radiusX:  Double:  The X radius (X / 2) of the oval.
		//     radiusY:  Double:  The Y radius (Y / 2) of the oval.
		//		numIntervals:  Int:  The number of lines to subdivide 360 degrees into. The higher you number the smoother the oval will be.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void createPathOfOval(double radiusX, double radiusY, int numIntervals)
		{
			dispose();
			hasUV = true;
			setCapacity(numIntervals);

			// The angle for line i is 2π·i/n. For example, n = 4 gives 0, π/2, π and 3π/2. UVs map
			// the unit circle into the 0..1 square.
			var halfNumIntervals = numIntervals * 0.5;
			for (int i = 0; i < numIntervals; i++)
			{
				var angle = Math.PI * i / halfNumIntervals;
				var unitX = Math.Cos(angle);
				var unitY = Math.Sin(angle);

				addLineToEnd(new LineSegment(	unitX * radiusX, unitY * radiusY, 0.0, 0.0, 0.0, 0.0,
												unitX * 0.5 + 0.5, unitY * 0.5 + 0.5, 0.0, 0.0));
			}

			// End points are filled in afterwards from the next line's start, with the last line
			// wrapping to the first, so the oval is closed.
			for (int i = 0; i < numLines; i++)
			{
				int next = (i == numLines - 1 ? 0 : i + 1);
				lineArray[i].p1x = lineArray[next].p0x;
				lineArray[i].p1y = lineArray[next].p0y;
				lineArray[i].p1u = lineArray[next].p0u;
				lineArray[i].p1v = lineArray[next].p0v;
			}
		}

		//---------------------------------------------------
		// createPathOfRoundRect
		//---------------------------------------------------
		// PURPOSE
		//     Creates an rounded rect path with the given X and Y radius.
		//
		// SCOPE
		//     Public.
		// INPUT
		//     radiusX:  Double:  The X radius (X / 2) of the rect.
		//     radiusY:  Double:  The Y radius (Y / 2) of the rect.
		//     radiusCornerX, radiusCornerY:  Double:  The corner radius. Negative values place the corner arcs outside the rect corners.
		//		numCornerIntervals:  Int:  The number of lines for each corner. The higher you number the smoother the corners will be.
		//
		// OUTPUT
		//     <none>
		//---------------------------------------------------
		public void createPathOfRoundRect(	double radiusX, double radiusY,
											double radiusCornerX, double radiusCornerY, int numCornerIntervals)
		{
			dispose();

			// Check if InnerCircle should be placed outside the square instead of inside, and fix any contained non zero range issues.
			bool InnerCircleOutside = radiusCornerX < 0.0 || radiusCornerY < 0.0;
			if (radiusCornerX < 0.0)
			{
				radiusCornerX = -radiusCornerX;
			}

			if (radiusCornerY < 0.0)
			{
				radiusCornerY = -radiusCornerY;
			}

			// Check if rect or line has is going to be on negative axis, and fix it.
			bool rectOnNegX, rectOnNegY;
			if (radiusX < 0.0)
			{
				radiusX = -radiusX;
				rectOnNegX = true;
			}
			else
			{
				rectOnNegX = false;
			}

			if (radiusY < 0.0)
			{
				radiusY = -radiusY;
				rectOnNegY = true;
			}
			else
			{
				rectOnNegY = false;
			}

			// Create UV and size varibles.
			double uvCornerX = (radiusCornerX / (radiusX * 2.0));
			double uvCornerY = (radiusCornerY / (radiusY * 2.0));

			hasUV = true;
			// The layout is four sides plus numCornerIntervals lines per corner. Every slot is
			// filled in advance so the lines can be written by index.
			setCapacity((numCornerIntervals * 4) + 4);

			// Fill the array with new lines, so each line can be set by index.
			for (int i = 0; i < arraySize; i++)
			{
				addNewLineToEnd();
			}

			int lineIndex;

			// Calculate rectangular lines.
			lineIndex = numCornerIntervals;
			lineArray[lineIndex].setLine(	(radiusX - radiusCornerX), (radiusY), 0.0,
											(radiusCornerX - radiusX), (radiusY), 0.0,
											(1.0 - uvCornerX), 1.0, uvCornerX, 1.0);

			lineIndex += numCornerIntervals + 1;
			lineArray[lineIndex].setLine(	-(radiusX), (radiusY - radiusCornerY), 0.0,
											-(radiusX), (radiusCornerY - radiusY), 0.0,
											0.0, (1.0 - uvCornerY), 0.0, uvCornerY);

			lineIndex += numCornerIntervals + 1;
			lineArray[lineIndex].setLine(	(radiusCornerX - radiusX), -(radiusY), 0.0,
											(radiusX - radiusCornerX), -(radiusY), 0.0,
											uvCornerX, 0.0, (1.0 - uvCornerX), 0.0);

			lineIndex += numCornerIntervals + 1;
			lineArray[lineIndex].setLine(	(radiusX), (radiusCornerY - radiusY), 0.0,
											(radiusX), (radiusY - radiusCornerY), 0.0,
											1.0, uvCornerY, 1.0, (1.0 - uvCornerY));

			// Calculate rounded connecting lines.
			double previousX = lineArray[lineIndex].p1x;
			double previousY = lineArray[lineIndex].p1y;
			double previousU = lineArray[lineIndex].p1u;
			double previousV = lineArray[lineIndex].p1v;

			for (int loop = 1; loop <= numCornerIntervals; loop++)
			{
				double angle;
				double tX, tY, tU, tV;
				if (loop == numCornerIntervals)
				{
					// The last line should match perfectly, so we overwrite the calculated end point to match the start point of the next line.
					tX = lineArray[numCornerIntervals].p0x;
					tY = lineArray[numCornerIntervals].p0y;
					tU = lineArray[numCornerIntervals].p0u;
					tV = lineArray[numCornerIntervals].p0v;
				}
				else if (InnerCircleOutside)
				{
					// Draws the lines on the corners instead of the inside of the corners of the square.
					angle = -Math.PI * 0.5 - Math.PI * 0.5 * loop / numCornerIntervals;

					tX = Math.Cos(angle) * radiusCornerX + radiusX;
					tY = Math.Sin(angle) * radiusCornerY + radiusY;
					tU = 1.0 - -Math.Cos(angle) * uvCornerX;
					tV = 1.0 - -Math.Sin(angle) * uvCornerY;
				}
				else
				{
					angle = Math.PI * 0.5 * loop / numCornerIntervals;

					tX = Math.Cos(angle) * radiusCornerX + radiusX - radiusCornerX;
					tY = Math.Sin(angle) * radiusCornerY + radiusY - radiusCornerY;
					tU = 1.0 - (1.0 - Math.Cos(angle)) * uvCornerX;
					tV = 1.0 - (1.0 - Math.Sin(angle)) * uvCornerY;
				}

				// Top Right lines.
				lineIndex = loop - 1;
				lineArray[lineIndex].setLine(	previousX, previousY, 0.0,
												tX, tY, 0.0,
												previousU, previousV, tU, tV);

				// Top Left Lines.
				lineIndex = ((numCornerIntervals + 1) * 2) - loop - 1;
				lineArray[lineIndex].setLine(	-tX, tY, 0.0,
												-previousX, previousY, 0.0,
												(1.0 - tU), tV, (1.0 - previousU), previousV);

				// Bottom Left Lines.
				lineIndex = ((numCornerIntervals + 1) * 2) + loop - 1;
				lineArray[lineIndex].setLine(	-previousX, -previousY, 0.0,
												-tX, -tY, 0.0,
												(1.0 - previousU), (1.0 - previousV), (1.0 - tU), (1.0 - tV));

				// Bottom Right Lines.
				lineIndex = ((numCornerIntervals + 1) * 4) - loop - 1;
				lineArray[lineIndex].setLine(	tX, -tY, 0.0,
												previousX, -previousY, 0.0,
												tU, (1.0 - tV), previousU, (1.0 - previousV));

				previousX = tX;
				previousY = tY;
				previousU = tU;
				previousV = tV;
			}

			if (rectOnNegX)
			{
				for (int loop = 0; loop < numLines; loop++)
				{
					lineArray[loop].p0x = -lineArray[loop].p0x;
					lineArray[loop].p1x = -lineArray[loop].p1x;
				}
			}

			if (rectOnNegY)
			{
				for (int loop = 0; loop < numLines; loop++)
				{
					lineArray[loop].p0y = -lineArray[loop].p0y;
					lineArray[loop].p1y = -lineArray[loop].p1y;
				}
			}

			// If a corner radius equals the rect radius, a straight side will be a zero length line. If this is the case, then remove those zero length sections.
			if (radiusCornerX == radiusX || radiusCornerY == radiusY)
			{
				removeEmptyLines();
			}
		}

		//---------------------------------------------------
		// newMeshJoiningPath
		//---------------------------------------------------
		// PURPOSE
		//     Creates a mesh path joining this path and the target path.
		//
		// NOTE
		//     Do not call this if this path has an insert or remove.
		//
		// SCOPE
		//     Public.
		// INPUT
		//     target:  LinePath:  Path you want to connect to this one.
		//
		// OUTPUT
		//     Shape:  Joined path.
		//---------------------------------------------------
		public ShapeCore newMeshJoiningPath(LinePath target)
		{
			// Do not create path if nothing can be created.
			if (target.numLines < numLines || numLines == 0)
			{
				return new ShapeCore();
			}

			// Check if we should be creating triangles between the endpoints.
			bool doStartTriangle = true;
			// If both paths share their first start point, that vertex is emitted once, and the
			// triangle it would close is skipped. The same applies to the shared last end point.
			if (lineArray[0].p0x == target.lineArray[0].p0x && lineArray[0].p0y == target.lineArray[0].p0y && lineArray[0].p0z == target.lineArray[0].p0z)
			{
				doStartTriangle = false;
			}

			bool doEndTriangle = true;
			if (lineArray[numLines - 1].p1x == target.lineArray[target.numLines - 1].p1x && lineArray[numLines - 1].p1y == target.lineArray[target.numLines - 1].p1y && lineArray[numLines - 1].p1z == target.lineArray[target.numLines - 1].p1z)
			{
				doEndTriangle = false;
			}

			// Start Triangle does not exist if we only have 1 line and it has matching lines.
			if (doStartTriangle == false && doEndTriangle == false && numLines == 1)
			{
				return new ShapeCore();
			}

			// Every line in both paths is converted into a triangle object. One point is shared between both paths. 1 point to the other path, and 1 to the connected line of this path.
			int numTrianglesPerTwoLines = numLines * 2;
			if (doStartTriangle == false)
			{
				numTrianglesPerTwoLines--;
			}

			if (doEndTriangle == false)
			{
				numTrianglesPerTwoLines--;
			}

			// Setup varibales.
			ShapeCore newMesh = new ShapeCore();

			// Number of points is the number of lines * 4.
			newMesh.numVertices = numLines * 4;
			if (doStartTriangle == false)
			{
				newMesh.numVertices--;
			}

			if (doEndTriangle == false)
			{
				newMesh.numVertices--;
			}

			newMesh.locArray = new float[newMesh.numVertices * 3];
			if (hasUV)
			{
				newMesh.useUV = hasUV;
				newMesh.uvArray = new float[newMesh.numVertices * 2];
			}

			newMesh.numIndices = 0;
			newMesh.indiceArray = new int[(numTrianglesPerTwoLines * 3)];

			// Make points.
			int currentIndex = 0;
			int arrayIndex = 0;
			int uvIndex = 0;
			// Vertices are emitted per line in this order: this.p0, target.p0, this.p1, target.p1.
			// A target point is omitted where the endpoint is shared. Neighbouring lines do not
			// share vertices.
			for (int loop = 0; loop < numLines; loop++)
			{
				bool containsStart = (loop == 0 && doStartTriangle == false) == false;
				bool containsEnd = (loop == (numLines - 1) && doEndTriangle == false) == false;

				newMesh.locArray[arrayIndex + 0] = (float)lineArray[loop].p0x;
				newMesh.locArray[arrayIndex + 1] = (float)lineArray[loop].p0y;
				newMesh.locArray[arrayIndex + 2] = (float)lineArray[loop].p0z;
				arrayIndex += 3;

				if (containsStart)
				{
					newMesh.locArray[arrayIndex + 0] = (float)target.lineArray[loop].p0x;
					newMesh.locArray[arrayIndex + 1] = (float)target.lineArray[loop].p0y;
					newMesh.locArray[arrayIndex + 2] = (float)target.lineArray[loop].p0z;
					arrayIndex += 3;
				}

				newMesh.locArray[arrayIndex + 0] = (float)lineArray[loop].p1x;
				newMesh.locArray[arrayIndex + 1] = (float)lineArray[loop].p1y;
				newMesh.locArray[arrayIndex + 2] = (float)lineArray[loop].p1z;
				arrayIndex += 3;

				if (containsEnd)
				{
					newMesh.locArray[arrayIndex + 0] = (float)target.lineArray[loop].p1x;
					newMesh.locArray[arrayIndex + 1] = (float)target.lineArray[loop].p1y;
					newMesh.locArray[arrayIndex + 2] = (float)target.lineArray[loop].p1z;
					arrayIndex += 3;
				}

				// UV
				if (hasUV)
				{
					newMesh.uvArray[uvIndex + 0] = (float)lineArray[loop].p0u;
					newMesh.uvArray[uvIndex + 1] = (float)lineArray[loop].p0v;
					uvIndex += 2;

					if (containsStart)
					{
						newMesh.uvArray[uvIndex + 0] = (float)target.lineArray[loop].p0u;
						newMesh.uvArray[uvIndex + 1] = (float)target.lineArray[loop].p0v;
						uvIndex += 2;
					}

					newMesh.uvArray[uvIndex + 0] = (float)lineArray[loop].p1u;
					newMesh.uvArray[uvIndex + 1] = (float)lineArray[loop].p1v;
					uvIndex += 2;

					if (containsEnd)
					{
						newMesh.uvArray[uvIndex + 0] = (float)target.lineArray[loop].p1u;
						newMesh.uvArray[uvIndex + 1] = (float)target.lineArray[loop].p1v;
						uvIndex += 2;
					}
				}

				// Create Triangles.
				int index1 = currentIndex;
				// index1 is this line's p0 and index2 is its p1. The target points follow each of
				// them at +1 when present.
				currentIndex += containsStart ? 2 : 1;

				int index2 = currentIndex;
				currentIndex += containsEnd ? 2 : 1;

				if (containsStart)
				{
					newMesh.indiceArray[newMesh.numIndices++] = index2;
					newMesh.indiceArray[newMesh.numIndices++] = index1;
					newMesh.indiceArray[newMesh.numIndices++] = index1 + 1;
				}

				if (containsEnd)
				{
					// Without a target start, the second triangle fans from the shared start
					// vertex at index1.
					newMesh.indiceArray[newMesh.numIndices++] = containsStart ? (index1 + 1) : index1;
					newMesh.indiceArray[newMesh.numIndices++] = index2 + 1;
					newMesh.indiceArray[newMesh.numIndices++] = index2;
				}
			}

			return newMesh;
		}

		//---------------------------------------------------
		// newMeshOfFill
		//---------------------------------------------------
		// PURPOSE
		//          Creates a filled mesh(triangle fan), using the ceter point given.
		// NOTE
		//     Do not call this if this path has an insert or remove.
		// SCOPE
		//     Public.
		// INPUT
		//     centerX, centerY, centerZ, centerU, centerV:  Float:  Values to use for center point of mesh fan.
		//
		// OUTPUT
		//     Shape:  Mesh.
		//---------------------------------------------------
		public ShapeCore newMeshOfFill(float centerX, float centerY, float centerZ, float centerU, float centerV)
		{
			// Do not create path if nothing can be created.
			if (numLines == 0)
			{
				return new ShapeCore();
			}

			// Every line in the path is converted into a triangle object. One point is shared the center point.
			int numDesiredTriangles = numLines;

			// Setup varibales.
			ShapeCore newMesh = new ShapeCore();

			// Number of points is the number of lines * 3.
			newMesh.numVertices = numLines * 3;
			// uvArray is allocated only when the path has UVs. Otherwise the mesh carries none.
			newMesh.locArray = new float[newMesh.numVertices * 3];
			newMesh.uvArray = null;
			if (hasUV)
			{
				newMesh.useUV = hasUV;
				newMesh.uvArray = new float[newMesh.numVertices * 2];
			}

			newMesh.numIndices = 0;
			newMesh.indiceArray = new int[(numDesiredTriangles * 3)];

			// Make points and triangles.
			int loopLoc = 0;
			int loopUV = 0;
			for (int loop = 0; loop < numLines; loop++)
			{
				newMesh.locArray[loopLoc++] = (float)lineArray[loop].p0x;
				newMesh.locArray[loopLoc++] = (float)lineArray[loop].p0y;
				newMesh.locArray[loopLoc++] = (float)lineArray[loop].p0z;
				newMesh.locArray[loopLoc++] = (float)lineArray[loop].p1x;
				newMesh.locArray[loopLoc++] = (float)lineArray[loop].p1y;
				newMesh.locArray[loopLoc++] = (float)lineArray[loop].p1z;
				newMesh.locArray[loopLoc++] = centerX;
				newMesh.locArray[loopLoc++] = centerY;
				newMesh.locArray[loopLoc++] = centerZ;

				if (hasUV)
				{
					newMesh.uvArray[loopUV++] = (float)lineArray[loop].p0u;
					newMesh.uvArray[loopUV++] = (float)lineArray[loop].p0v;
					newMesh.uvArray[loopUV++] = (float)lineArray[loop].p1u;
					newMesh.uvArray[loopUV++] = (float)lineArray[loop].p1v;
					newMesh.uvArray[loopUV++] = centerU;
					newMesh.uvArray[loopUV++] = centerV;
				}

				newMesh.indiceArray[newMesh.numIndices] = newMesh.numIndices;
				newMesh.numIndices++;
				newMesh.indiceArray[newMesh.numIndices] = newMesh.numIndices;
				newMesh.numIndices++;
				newMesh.indiceArray[newMesh.numIndices] = newMesh.numIndices;
				newMesh.numIndices++;
			}

			return newMesh;
		}

		//---------------------------------------------------
		// newMeshOfStroke
		//---------------------------------------------------
		// PURPOSE
		//     Turns this line path into a mesh path(only makes a painted stroke).
		//		Note the clockwise of the line path can change this behavoir.
		// NOTES
		//		Positive distance extends all lines torwards clockwise of the line direction. Negative extends counter clockwise.
		//		If the path is clockwise, the distance is negated so the stroke expands outwards.
		//
		// SCOPE
		//     Public Utility.
		// INPUT
		//     distance:  Double:  Defines the stroke distance from the path.
		//     uvDistanceX, uvDistanceY:  Double:  Same as above for UV.
		//		keepStrokedPath:  Boolean:  Value is true if you want this path to be replaced with the stroked outline path.
		//
		// OUTPUT
		//     Shape:  The Stroked mesh converted from this path.
		//---------------------------------------------------
		public ShapeCore newMeshOfStroke(double distance, double uvDistanceX, double uvDistanceY, bool keepStrokedPath)
		{
			// Do not create path if nothing can be created.
			if (numLines == 0)
			{
				return new ShapeCore();
			}

			// Calculate angles.
			calculateJoinAngles();
			calculatePerpendiculars();

			// Get clockwise of this path.
			bool isPathClockwise = false;
			if (numLines != 0 && lineArray[0].clockwise == true)
			{
				isPathClockwise = true;
			}

			// Clockwise will expand the outline path, so we always fix it to expand outwards.
			if (isPathClockwise)
			{
				distance = -distance;
			}

			// The points for line2 will be expand distance away from the original line point, line2 is used to connect points.
			LinePath Line2 = new LinePath(this);
			Line2.expand(distance, uvDistanceX, uvDistanceY);

			// Draw the triangles. The pen direction is used to create counter clockwise triangles, or clockwise triangles. This fixes open/closed clockwise outlines.
			ShapeCore newShape;
			// The order of the two joined paths is chosen so the triangle winding stays the same
			// for both stroke directions and both path windings.
			if ((distance < 0.0) != isPathClockwise)
			{
				newShape = Line2.newMeshJoiningPath(this);
			}
			else
			{
				newShape = newMeshJoiningPath(Line2);
			}

			// If the outside stroke path should be kept then copy it, else free it now.
			if (keepStrokedPath)
			{
				// Swapping gives this path the expanded outline. The original lines then sit in
				// Line2 and are dropped by dispose.
				swap(Line2);
			}

			Line2.dispose();
			Line2 = null;
			return newShape;
		}

		//---------------------------------------------------
		// newMeshOfPathStroke
		//---------------------------------------------------
		// PURPOSE
		//     Turns this line path into a mesh path(only makes a painted stroke) using the pen path.
		// SCOPE
		//     Public Utility.
		// INPUT
		//     penPath:  Path:  The path to use as the stroke pen.
		//     uvDistanceX, uvDistanceY:  Double:  UV distance of the pen.
		//		mapUVToEnd:  Boolean:  Value is true if the UV offset should be mapped from the end of the pen path.
		//
		// OUTPUT
		//     Shape:  The Stroked mesh converted from this path.
		//---------------------------------------------------
		public ShapeCore newMeshOfPathStroke(LinePath penPath, double uvDistanceX, double uvDistanceY, bool mapUVToEnd)
		{
			// Do not create path if nothing can be created.
			if (numLines == 0)
			{
				return new ShapeCore();
			}

			// Calculate angles.
			calculateJoinAngles();
			calculatePerpendiculars();
			// Pen copies carry the UV flag of this path, so the joined meshes get UVs only when
			// this path has them.
			penPath.hasUV = hasUV;

			// Create empty mesh.
			ShapeCore newShape = new ShapeCore();

			// For each line we get the path around the point and the path onward.
			for (int loop = 0; loop < numLines; loop++)
			{
				var currentLine = lineArray[loop];
				double angle = currentLine.perpAngle;

				var path1 = new LinePath(penPath);
				// The pen is rotated to the line's normal and placed at both ends of the line. The
				// two copies are joined into the stroke quad for that line.
				path1.rotate2D(angle);

				var path2 = new LinePath(path1);

				if (currentLine.clockwise)
				{
					angle = angle + Math.PI;
				}

				double uOffset = Math.Cos(angle) * uvDistanceX;
				double vOffset = Math.Sin(angle) * uvDistanceY;

				// Offset UV of path1 for the first line.
				for (int subLoop = 0; subLoop < path1.numLines; subLoop++)
				{
					path1.lineArray[subLoop].p0u = path1.lineArray[subLoop].p1u = currentLine.p0u;
					path1.lineArray[subLoop].p0v = path1.lineArray[subLoop].p1v = currentLine.p0v;

					// The pen's UV is spread along its lines from the line's endpoint UV, running
					// from 0 to the full offset. With mapUVToEnd the ramp runs the other way. For
					// example, a two-line pen uses fractions 0, 0.5 and 1.
					double mod = subLoop / (double)path1.numLines;

					if (mapUVToEnd)
					{
						mod = 1.0 - mod;
					}

					path1.lineArray[subLoop].p0u += uOffset * mod;
					path1.lineArray[subLoop].p0v += vOffset * mod;

					mod = (subLoop + 1) / (double)path1.numLines;

					if (mapUVToEnd)
					{
						mod = 1.0 - mod;
					}

					path1.lineArray[subLoop].p1u += uOffset * mod;
					path1.lineArray[subLoop].p1v += vOffset * mod;
				}

				// Offset UV of path2 for the second line.
				for (int subLoop = 0; subLoop < path2.numLines; subLoop++)
				{
					path2.lineArray[subLoop].p0u = path2.lineArray[subLoop].p1u = currentLine.p1u;
					path2.lineArray[subLoop].p0v = path2.lineArray[subLoop].p1v = currentLine.p1v;

					double mod = subLoop / (double)path2.numLines;

					if (mapUVToEnd)
					{
						mod = 1.0 - mod;
					}

					path2.lineArray[subLoop].p0u += uOffset * mod;
					path2.lineArray[subLoop].p0v += vOffset * mod;

					mod = (subLoop + 1) / (double)path2.numLines;

					if (mapUVToEnd)
					{
						mod = 1.0 - mod;
					}

					path2.lineArray[subLoop].p1u += uOffset * mod;
					path2.lineArray[subLoop].p1v += vOffset * mod;
				}

				// Draw main quad.
				path1.offset(currentLine.p0x, currentLine.p0y, currentLine.p0z);
				path2.offset(currentLine.p1x, currentLine.p1y, currentLine.p1z);
				ShapeCore newMesh = path1.newMeshJoiningPath(path2);
				newShape.merge(newMesh, true);
				newMesh = null;

				// Draw corner joint arc.
				if (currentLine.indexNext >= 0 && currentLine.joinAngle1 > 0.0)
				{
					var nextLine = lineArray[currentLine.indexNext];

					// This gives about one arc step per π/24 (7.5°), rounded, with at least one
					// step. For example, a join angle of π/2 gives 12.5, truncated to 12 steps.
					int amountOfJoins = (int)((currentLine.joinAngle1 * 24.0) / Math.PI + 0.5);

					if (amountOfJoins == 0)
					{
						amountOfJoins = 1;
					}

					for (int subLoop = 1; subLoop <= amountOfJoins; subLoop++)
					{
						// Set Angle.
						if (subLoop == amountOfJoins)
						{
							angle = nextLine.perpAngle;
						}
						else
						{
							angle = currentLine.perpAngle + currentLine.joinAngle1 * subLoop / amountOfJoins;
						}

						// Create path
						path1.dispose();
						// The previous pen position becomes the start of this arc segment, so
						// consecutive steps share an edge.
						path1 = path2;
						path2 = null;
						path2 = new LinePath(penPath);
						path2.rotate2D(angle);

						if (nextLine.clockwise)
						{
							angle = angle + Math.PI;
						}

						uOffset = Math.Cos(angle) * uvDistanceX;
						vOffset = Math.Sin(angle) * uvDistanceY;

						// Offset UV of path2 for next line.
						for (int pathLoop = 0; pathLoop < path2.numLines; pathLoop++)
						{
							path2.lineArray[pathLoop].p0u = path2.lineArray[pathLoop].p1u = nextLine.p0u;
							path2.lineArray[pathLoop].p0v = path2.lineArray[pathLoop].p1v = nextLine.p0v;

							double mod = pathLoop / (double)path2.numLines;

							if (mapUVToEnd)
							{
								mod = 1.0 - mod;
							}

							path2.lineArray[pathLoop].p0u += uOffset * mod;
							path2.lineArray[pathLoop].p0v += vOffset * mod;

							mod = (pathLoop + 1) / (double)path2.numLines;

							if (mapUVToEnd)
							{
								mod = 1.0 - mod;
							}

							path2.lineArray[pathLoop].p1u += uOffset * mod;
							path2.lineArray[pathLoop].p1v += vOffset * mod;
						}

						// Draw joint quad.
						path2.offset(nextLine.p0x, nextLine.p0y, nextLine.p0z);
						newMesh = path1.newMeshJoiningPath(path2);
						newShape.merge(newMesh, true);
						newMesh = null;
					}
				}

				// Free memory.
				path1.dispose();
				path1 = null;
				path2.dispose();
				path2 = null;
			}

			return newShape;
		}

		//---------------------------------------------------
		// newMeshOfExtrude
		//---------------------------------------------------
		// PURPOSE
		//     Turns this line path into a mesh path(only makes a extrusion stroke).
		//
		// SCOPE
		//     Public Utility.
		// INPUT
		//     extrudeDistance:  Double:  Defines absolute extrude distance.
		//     scaleX, scaleY:  Double:  Defines what scale to apply to the extruded path.
		//     uvDistanceX, uvDistanceY:  Double:  UV expand distance of the extruded path.
		//
		// OUTPUT
		//     Shape:  The Stroked mesh converted from this path.
		//---------------------------------------------------
		public ShapeCore newMeshOfExtrude(double extrudeDistance, double scaleX, double scaleY, double uvDistanceX, double uvDistanceY)
		{
			// Do not create path if nothing can be created.
			if (numLines == 0)
			{
				return new ShapeCore();
			}

			// Calculate angles.
			calculateJoinAngles();
			calculatePerpendiculars();

			// Copy this to a new path
			LinePath path2 = new LinePath(this);
			if (hasUV)
			{
				// With a zero distance, expand only moves the UVs. The outline's positions are
				// kept before scaling.
				path2.expand(0.0, uvDistanceX, uvDistanceY);
			}
			path2.scale(scaleX, scaleY);
			// The extruded copy is pushed to negative Z and joined to this path line by line to
			// form the side walls.
			path2.offset(0.0, 0.0, -extrudeDistance);

			// Create triangles.
			ShapeCore newShape = newMeshJoiningPath(path2);

			// Free memory.
			path2.dispose();
			path2 = null;

			// Return new shape.
			return newShape;
		}

		//---------------------------------------------------
		// newMeshOfBevel
		//---------------------------------------------------
		// PURPOSE
		//     Turns this line path into a mesh path(only makes a extrusion stroke plus expander).
		//
		// SCOPE
		//     Public Utility.
		// INPUT
		//     extrudeDistance:  Double:  Defines absolute extrude distance.
		//     expandDistance:  Double:  Defines absolute amount to expand path on normal at the edge.
		//     uvDistanceX, uvDistanceY:  Double:  Same as above for UV.
		//		doubleSided: Boolean: True if mesh should be made of two joined extrusions, with the expansion at the middle.
		//
		// OUTPUT
		//     Shape:  The Stroked mesh converted from this path.
		//---------------------------------------------------
		public ShapeCore newMeshOfBevel(double extrudeDistance, double expandDistance, double uvDistanceX, double uvDistanceY, bool doubleSided)
		{
			// Do not create path if nothing can be created.
			if (numLines == 0)
			{
				return new ShapeCore();
			}

			// Calculate angles.
			calculateJoinAngles();
			calculatePerpendiculars(); // This is required or outlines will look messed up!

			// Copy this to a new path
			LinePath path2 = new LinePath(this);
			// In double-sided mode the far end is not expanded. The expansion is placed on the
			// middle ring at half depth instead.
			path2.expand(doubleSided ? 0.0 : expandDistance, uvDistanceX, uvDistanceY);
			path2.offset(0.0, 0.0, -extrudeDistance);

			// Create triangles using this path as base.
			ShapeCore newShape;

			// Create second extrusion and join the triangles to it.
			if (doubleSided)
			{
				LinePath path3 = new LinePath(this);
				// The middle ring gets half the UV distance, so the UV spread is shared between
				// the two halves.
				path3.expand(expandDistance, uvDistanceX * 0.5, uvDistanceY * 0.5);
				path3.offset(0.0, 0.0, extrudeDistance * -0.5);

				// The near-to-middle and middle-to-far joins are merged into one mesh.
				newShape = newMeshJoiningPath(path3);
				var newShape2 = path3.newMeshJoiningPath(path2);
				newShape.merge(newShape2, true);
				newShape2 = null;

				// Free memory.
				path3.dispose();
				path3 = null;
			}
			else
			{
				newShape = newMeshJoiningPath(path2);
			}

			// Keep existing UV.
			newShape.useUV = hasUV;

			// Free memory.
			path2.dispose();
			path2 = null;

			// Return new shape.
			return newShape;
		}
	}
}
