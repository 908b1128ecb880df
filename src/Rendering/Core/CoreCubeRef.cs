/*
 * Derives six cube-face file names from one base name by putting a side suffix before the
 * extension, and maps between side enum values, array indices and short side identifiers. The
 * constructors that take a name go through createFileNames(string), which fills fileNames in
 * CoreCubeSides order. getCommonName works the other way and recovers the shared prefix of the six
 * names. Index f means the same side in kCubeSuffixes, kIdentifiers, fileNames and CoreCubeSides.
 */
using System;

using System.Runtime.InteropServices;

namespace Rendering.Core {
	//**************************************************************************************************************
	//**************************************************************************************************************
	//**************************************************************************************************************
	//**************************************************************************************************************
	public class CoreCubeRef {
		// Used to determine side of cube Index
		public static string[] kCubeSuffixes = { "-pos-x", "-neg-x", "-pos-y", "-neg-y", "-pos-z", "-neg-z" };
		/// <summary>
		/// Same order as kCubeSuffixes and CoreCubeSides, so a match at index f converts straight
		/// to that side.
		/// </summary>
		public static string[] kIdentifiers = { "posx", "negx", "posy", "negy", "posz", "negz" };
		// Derived variables
		public string filePath;
		/// <summary>
		/// When non-null this has exactly kNumSides entries, indexed by CoreCubeSides.
		/// </summary>
		public string[] fileNames; // Actual filenames (inc neg/pos) forming the cube
		public bool autoArrangeSides; // true if auto arranging - i.e. given with cube file label

		public enum CoreCubeSides {
			posX = 0,
			negX = 1,
			posY = 2,
			negY = 3,
			posZ = 4,
			negZ = 5
		};
		public const int kNumSides = 6;

		public CoreCubeRef () {
			this.filePath = null;
			this.fileNames = null;
			this.autoArrangeSides = false;
		}
	public CoreCubeRef (string fileName) {
			this.filePath = null;
			this.fileNames = null;
			this.autoArrangeSides = false;
			this.createFileNames (fileName);
		}
		public CoreCubeRef (string pathName, string fileName) {
			this.filePath = null;
			this.fileNames = null;
			this.autoArrangeSides = false;
			this.createFileNames (fileName);
			// Set after createFileNames because that call resets filePath to null.
			this.filePath = pathName;
		}
		public static int convertSideToIndex (CoreCubeSides whichSide) {
			return (int)whichSide;
		}
		public static CoreCubeSides convertIndexToSide (int sideIndex) {
			// An out-of-range index falls back to posZ instead of throwing.
			if (sideIndex < 0 || sideIndex >= kNumSides)
				return CoreCubeSides.posZ;
			return (CoreCubeSides)sideIndex;
		}

		/// <summary>
		/// Exact, case-sensitive match against kIdentifiers, e.g. "negy" gives 3; an unknown
		/// identifier gives -1.
		/// </summary>
		public static int convertIdentifierToIndex (string identifier) {
			for (int f = 0; f < kNumSides; f++) {
				if (identifier.Equals (kIdentifiers[f]) == true)
					return f;
			}
			return -1;
		}

		/// <summary>
		/// Strips the text from the last dot onward, lowercases the rest and tests each suffix;
		/// "Sky-NEG-Y.png" becomes "sky-neg-y" and returns 3. A name with no dot is tested whole.
		/// </summary>
		public static int getSideFromFileName (string fileName) {
			int b = fileName.LastIndexOf ('.');
			string c = (b >= 0) ? fileName.Substring (b) : "";
			fileName = fileName.ToLower ().Substring (0, fileName.Length - c.Length);
			for (int e = 0; e < kNumSides; e++) {
				if (fileName.EndsWith (kCubeSuffixes[e]) == true)
					return e;
			}
			return -1; // Not found
		}

		public void dispose () {
			this.filePath = null;
			if (this.fileNames != null) {
				this.fileNames = null;
			}
		}

		/// <summary>
		/// Reuses this object's array when it already has one, overwriting its six entries; it
		/// allocates only when this side has none.
		/// </summary>
		public void copy (CoreCubeRef target) {
			this.autoArrangeSides = target.autoArrangeSides;
			this.filePath = target.filePath;
			if (target.fileNames == null) {
				if (this.fileNames != null)
					this.fileNames = null;
			} else {
				if (this.fileNames == null)
					this.fileNames = new string[kNumSides];
				for (int b = 0; b < kNumSides; b++)
					this.fileNames[b] = target.fileNames[b];
			}
		}
		/// <summary>
		/// Leaves an allocated array of six null names and clears filePath.
		/// </summary>
		public void createFileNames () {
			this.filePath = null;
			if (this.fileNames == null) {
				this.fileNames = new string[kNumSides];
			}
			for (int b = 0; b < kNumSides; b++) {
				this.fileNames[b] = null;
			}
		}

		/// <summary>
		/// The extension is taken from the last dot, so "sky.png" yields "sky-pos-x.png" …
		/// "sky-neg-z.png", and "sky" with no dot yields "sky-pos-x" and so on.
		/// </summary>
		public void createFileNames (string fileName) {
			int b = fileName.LastIndexOf ('.');
			string c = (b >= 0) ? fileName.Substring (b) : "";
			string d = fileName.Substring (0, fileName.Length - c.Length);
			this.filePath = null;
			if (this.fileNames == null)
				this.fileNames = new string[kNumSides];
			// Each entry is the base, then the side suffix, then the original extension.
			for (int e = 0; e < kNumSides; e++)
				this.fileNames[e] = d + kCubeSuffixes[e] + c;
		}

		/// <summary>
		/// Returns the extension including its dot, or "" when there are no names or no dot;
		/// fileIndex must be 0 to 5.
		/// </summary>
		public string getFIleNameExtension (int fileIndex) {
			if (this.fileNames == null) {
				return "";
			}
			int b = this.fileNames[fileIndex].LastIndexOf ('.');
			if (b < 0) {
				return "";
			}
			return this.fileNames[fileIndex].Substring (b);
		}

		/// <summary>
		/// b advances while every name has the same character as fileNames[0] at that position. For
		/// "sky-pos-x.png" and "sky-neg-x.png" it stops at 4, giving "sky-". omitSeparator drops
		/// one trailing space, '-' or '_' to give "sky". retainExtension then appends
		/// fileNames[0]'s extension, giving "sky.png".
		/// </summary>
		public string getCommonName (bool omitSeparator, bool retainExtension) {
			if (this.fileNames == null) {
				return "";
			}
			int b = -1;
			bool flag = true;
			while (flag) {
				b++;
				// Ends the scan at the end of the first name, or below at the end of any other
				// name, so indexing never runs past a shorter name.
				if (b == this.fileNames[0].Length) {
					flag = false;
				} else {
					for (int i = 1; i < kNumSides; i++) {
						if (b == this.fileNames[i].Length) {
							flag = false;
							break;
						}
						if (this.fileNames[i][b] != this.fileNames[0][b]) {
							flag = false;
							break;
						}
					}
				}
			}
			int j = this.fileNames[0].LastIndexOf ('.');
			string text = (j >= 0) ? this.fileNames[0].Substring (j) : "";
			// No common prefix at all: the result is just the extension or "".
			if (b == 0) {
				if (retainExtension) {
					return text;
				}
				return "";
			} else {
				if (omitSeparator) {
					char c = this.fileNames[0][b - 1];
					switch (c) {
						case ' ':
						case '-':
						case '_':
							b--;
							break;
					}
				}
				if (retainExtension) {
					return this.fileNames[0].Substring (0, b) + text;
				}
				return this.fileNames[0].Substring (0, b);
			}
		}
	}
}
