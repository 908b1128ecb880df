/*
 * Stores one inverse-kinematics chain: an IK bone, a target bone, an iteration count, an angle
 * limit and an ordered list of link bones, each with an optional min/max angle. numLinks is the
 * count in use, and setNumberOfLinks resizes while keeping existing links. fileWrite writes the
 * chain as a tagged scope with one nested scope per link, and fileRead fills links in that same
 * order.
 */
using Rendering.FileIO;

namespace Rendering.Model
{
	public class MdlIK
	{
		/// <summary>
		/// One link of the chain; angleMin and angleMax only count when isAngleLimit is set, and -1
		/// in linkBone means no bone.
		/// </summary>
		public class ikLink
		{
			public int linkBone;
			public bool isAngleLimit;
			public double angleMin;
			public double angleMax;

			public ikLink()
			{
				linkBone = -1;
				isAngleLimit = false;
				angleMin = 0.0;
				angleMax = 0.0;
			}
			public ikLink(ikLink source)
			{
				copy(source);
			}

			public void copy(ikLink source)
			{
				linkBone = source.linkBone;
				isAngleLimit = source.isAngleLimit;
				angleMin = source.angleMin;
				angleMax = source.angleMax;
			}

		}

		/// <summary>
		/// Tags naming fields in the IK scope; kTagStartLink opens the nested scope for one link.
		/// </summary>
		private static int kTagIKBone = FileReader.tagToInt("ib");
		private static int kTagTargetBone = FileReader.tagToInt("tb");
		private static int kTagNumIterations = FileReader.tagToInt("ni");
		private static int kTagLimitAngle = FileReader.tagToInt("la");
		private static int kTagNumLinks = FileReader.tagToInt("nl");
		private static int kTagStartLink = FileReader.tagToInt("l");
		private static int kTagLinkBone = FileReader.tagToInt("lb");
		private static int kTagAngleMin = FileReader.tagToInt("an");
		private static int kTagAngleMax = FileReader.tagToInt("ax");
		
		public int ikBone;
		public int targetBone;
		public int numIterations;
		public double limitAngle;
		public int numLinks;
		public ikLink[] links;

		/// <summary>
		/// Creates numberOfLinks default links up front, so fileRead can fill them by position.
		/// </summary>
		public MdlIK(int numberOfLinks)
		{
			ikBone = -1;
			targetBone = -1;
			numIterations = 0;
			limitAngle = 0.0;
			numLinks = numberOfLinks;
			links = new ikLink[numLinks];
			for (int i = 0; i < numLinks; ++i)
			{
				links[i] = new ikLink();
			}
		}

		public MdlIK(MdlIK source)
		{
			copy(source);
		}

		/// <summary>
		/// Clears link entries and sets the count to zero; the array itself is kept.
		/// </summary>
		public void dispose()
		{
			if (links != null)
			{
				for (int i = 0; i < numLinks; ++i)
				{
					links[i] = null;
				}
				numLinks = 0;
			}
		}

		/// <summary>
		/// Deep copy: each link is a new ikLink built from the source link, so editing either
		/// object's links does not affect the other.
		/// </summary>
		public void copy(MdlIK source)
		{
			if (links != null)
			{
				for (int i = 0; i < numLinks; ++i)
				{
					links[i] = null;
				}
				links = null;
			}
			numLinks = source.numLinks;
			if (numLinks != 0)
			{
				links = new ikLink[numLinks];
				for (int i = 0; i < numLinks; ++i)
				{
					links[i] = new ikLink(source.links[i]);
				}
			}
			ikBone = source.ikBone;
			targetBone = source.targetBone;
			numIterations = source.numIterations;
			limitAngle = source.limitAngle;
		}

		/* Link arrays are expanded as needed */

		public void setNumberOfLinks(int numberOfLinks)
		{
			if (numberOfLinks == numLinks)
			{
				return;
			}
			// When shrinking, the extra links are dropped first, so the copy below keeps only the
			// first numberOfLinks.
			if (numberOfLinks < numLinks)
			{
				for (int i = numberOfLinks; i < numLinks; ++i)
				{
					links[i] = null;
				}
				numLinks = numberOfLinks;
			}
			ikLink[] linkSource;
			linkSource = null;
			if (numberOfLinks != 0)
			{
				linkSource = new ikLink[numberOfLinks];
			}
			// Existing links move into the new array as they are; growing from 2 to 4 keeps 2 and
			// the loop below adds 2 default links.
			for (int i = 0; i < numLinks; ++i)
			{
				linkSource[i] = links[i];
				links[i] = null;
			}
			for (int i = numLinks; i < numberOfLinks; ++i)
			{
				linkSource[i] = new ikLink();
			}
			if (numLinks != 0)
			{
				links = null;
			}
			links = linkSource;
			numLinks = numberOfLinks;
		}

		public void fileWrite(FileWriter fileWriter, int startTag)
		{
			fileWriter.writeTag(startTag, '[');
			fileWriter.writeTagWithInt(kTagIKBone, ikBone, ' ');
			fileWriter.writeTagWithInt(kTagTargetBone, targetBone, ' ');
			fileWriter.writeTagWithInt(kTagNumIterations, numIterations, ' ');
			fileWriter.writeTagWithDouble(kTagLimitAngle, limitAngle, ' ', 9);
			fileWriter.writeTagWithInt(kTagNumLinks, numLinks, ' ');
			for (int i = 0; i < numLinks; ++i)
			{
				fileWriter.writeTag(kTagStartLink, '[');
				fileWriter.writeTagWithInt(kTagLinkBone, links[i].linkBone, ' ');
				// Angle bounds are written only when limited; fileRead sets isAngleLimit when it
				// reads either bound.
				if (links[i].isAngleLimit)
				{
					fileWriter.writeTagWithDouble(kTagAngleMin, links[i].angleMin, ' ');
					fileWriter.writeTagWithDouble(kTagAngleMax, links[i].angleMax, ' ');
				}
				fileWriter.writeEndTag(); // kTagStartLink
			}
			fileWriter.writeEndTag(); // startTag
		}

		public void fileRead(FileReader dataReader)
		{
			// Counts link scopes read so far; each kTagStartLink moves on to the next link in
			// order.
			int ikLinkIndex = -1;
			while (dataReader.readNextTag() && dataReader.readTag != FileReader.kIntEndTag)
			{
				if (dataReader.readTag == kTagIKBone)
				{
					ikBone = dataReader.readDataAsInt(ikBone);
				}
				else if (dataReader.readTag == kTagTargetBone)
				{
					targetBone = dataReader.readDataAsInt(targetBone);
				}
				else if (dataReader.readTag == kTagNumIterations)
				{
					numIterations = dataReader.readDataAsInt(numIterations);
				}
				else if (dataReader.readTag == kTagLimitAngle)
				{
					limitAngle = dataReader.readDataAsDouble(limitAngle);
				}
				else if (dataReader.readTag == kTagNumLinks)
				{
					int holderNumLinks = dataReader.readDataAsInt(numLinks);
					// Non-positive counts are ignored and the current links are kept.
					if (holderNumLinks > 0)
					{
						setNumberOfLinks(holderNumLinks);
					}
				}
				else if (dataReader.readTag == kTagStartLink)
				{
					// Link scopes beyond the current count are skipped, so the link count tag must
					// come before the links to size the array.
					if ((++ikLinkIndex) >= numLinks)
					{
						dataReader.skipScopeOfTag();
						continue;
					}
					while (dataReader.readNextTag() && dataReader.readTag != FileReader.kIntEndTag)
					{
						if (dataReader.readTag == kTagLinkBone)
						{
							links[ikLinkIndex].linkBone = dataReader.readDataAsInt(links[ikLinkIndex].linkBone);
						}
						else if (dataReader.readTag == kTagAngleMin)
						{
							links[ikLinkIndex].angleMin = dataReader.readDataAsDouble(links[ikLinkIndex].angleMin);
							links[ikLinkIndex].isAngleLimit = true;
						}
						else if (dataReader.readTag == kTagAngleMax)
						{
							links[ikLinkIndex].angleMax = dataReader.readDataAsDouble(links[ikLinkIndex].angleMax);
							links[ikLinkIndex].isAngleLimit = true;
						}
						else
						{
							dataReader.skipScopeOfTag();
						}
					}
				}

				else // skip unrecognized data fields-may be empty
				{
					dataReader.skipScopeOfTag();
				}
			}
			return;
		}
	}
}
