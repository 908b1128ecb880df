/*
 * Models one document page in storage units and maps it to the screen. unitRadius, the margins and
 * angle describe the page, while onscreenCenter and chaseCenter/chaseAngle hold a destination and
 * an eased position that processFrame moves toward it each frame. Conversions go through the
 * owning DocDocument (convertUnitToScreen, convertScreenToUnit, chaseScale), so screenToPage and
 * pageToScreen undo each other's steps in reverse order: offset, rotation, zoom and unit scale.
 * setAngle must run after unitRadius changes so rotatedRadius stays in step, which setPageRadius
 * does. A lazily created snapshot lets callers save and restore geometry, and the snapping and
 * margin-node helpers work in page-centered coordinates.
 */
using System;
using Rendering.Mathe;
using Rendering.Platform;
using Tools.Common;
using OpenTK.Graphics.OpenGL;

namespace App.Doc {
	class DocPage {

		/// <summary>
		/// Bit flag set on every kMarginNodes entry; getNodeLoc masks it away by keeping only the
		/// low four bits.
		/// </summary>
		public const int kNodeMargin = 16;
		/// <summary>
		/// Bit flag tested by getNodeLoc: when set, the coordinate not tied to a margin goes on the
		/// negative side of the page instead of the positive side.
		/// </summary>
		public const int kNodeNegEnd = 32;

		/// <summary>
		/// Node codes for margin handles; getNodeLoc reads the low bits as 4 left margin, 8 right,
		/// 1 bottom, 2 top. Example: 32+16+4 = 52 puts a handle on the left margin line at negative
		/// y beyond the page edge, while 16+4 = 20 puts it at positive y.
		/// </summary>
		public static int[] kMarginNodes = { kNodeNegEnd + kNodeMargin + 4, kNodeNegEnd + kNodeMargin + 8,
			kNodeNegEnd + kNodeMargin + 1, kNodeNegEnd + kNodeMargin + 2,
			kNodeMargin + 4, kNodeMargin + 8, kNodeMargin + 1, kNodeMargin + 2 };
		/// <summary>
		/// Parallel to kMarginNodes by index: entry i names the margin that node i controls, so
		/// both left-margin handles (52 and 20) map to marginL.
		/// </summary>
		public static App.Core.AppCmds.ValuesFloat[] kMarginValues = { App.Core.AppCmds.ValuesFloat.marginL,
			App.Core.AppCmds.ValuesFloat.marginR, App.Core.AppCmds.ValuesFloat.marginB, App.Core.AppCmds.ValuesFloat.marginT,
			App.Core.AppCmds.ValuesFloat.marginL, App.Core.AppCmds.ValuesFloat.marginR, App.Core.AppCmds.ValuesFloat.marginB, App.Core.AppCmds.ValuesFloat.marginT };

		/// <summary>
		/// Equals the length of kMarginNodes and kMarginValues.
		/// </summary>
		public const int kNumMarginNodes = 8;
		
		/// <summary>
		/// Saved copy made by takeSnapshot; null until the first call, and screenToPage with
		/// useSnapshot reads it, so a snapshot must be taken first.
		/// </summary>
		public DocPage snapshot;
		/// <summary>
		/// Supplies unitStorage, chaseScale and the unit/screen conversions that every coordinate
		/// method uses.
		/// </summary>
		public DocDocument owner;
		/// <summary>
		/// processFrame calls this each frame without a null check, so it must be set before frames
		/// run.
		/// </summary>
		public DocItem activeItem;
		public DocItem previousItem;

		public MathVec2 unitRadius;			// page radius in current storage unit system
		public MathVec2 rotatedRadius;	    // AABB dims of rotated page, relative to the location around which rotation occurs

		public MathVec2 onscreenRadius;     // = unitRadius * screenDPI * zoomUser
		public MathVec2 onscreenCenter;		// = current destination of Page origin
		public MathVec2 chaseCenter;		// gradually updates to onscreenCenter

		/// <summary>
		/// Distances inward from each page edge in storage units; getMarginCenter, getMarginRadius,
		/// snapping and node placement read them.
		/// </summary>
		public double unitMarginL;			// page margins
		public double unitMarginR;
		public double unitMarginB;
		public double unitMarginT;

		/// <summary>
		/// Default 0, so the hard-margin snap candidates coincide with the page edges until set.
		/// </summary>
		public double unitHardMarginL;			// page margins for clipping
		public double unitHardMarginR;
		public double unitHardMarginB;
		public double unitHardMarginT;

		public double angle;				// page angle in degrees
		public double chaseAngle;           // animated page angle

		public bool anchorChaseAngle;  // hack to prevent the chaseCenter from flying away w/ abrupt angle changes
		
		/// <summary>
		/// Values seen by the last processFrame call, compared against the current ones so each
		/// change is reported once.
		/// </summary>
		private MathVec2 prevOnscreenCenter;		// see processFrame()
		private MathVec2 prevOnscreenRadius;
		public double prevUnitMarginL;
		public double prevUnitMarginR;
		public double prevUnitMarginB;
		public double prevUnitMarginT;

		/// <summary>
		/// Margins default to 50 hundredths of an inch each, converted to the owner's storage unit.
		/// The prev margin copies start equal so the first frame does not report a margin change,
		/// while prev center and radius start as freshly constructed vectors.
		/// </summary>
		public DocPage(DocDocument owner) {

			this.snapshot = null;
			this.owner = owner;
			this.activeItem = null;
			this.previousItem = null;

			this.unitRadius = new MathVec2();
			this.rotatedRadius = new MathVec2();
			this.onscreenRadius = new MathVec2();
			this.onscreenCenter = new MathVec2();
			this.chaseCenter = new MathVec2();

			this.unitMarginL = DocUnits.convert(50.0, DocUnits.DocUnit.inch100th, owner.unitStorage);
			this.unitMarginR = this.unitMarginL;
			this.unitMarginB = this.unitMarginL;
			this.unitMarginT = this.unitMarginL;

			this.unitHardMarginL = 0.0;
			this.unitHardMarginR = 0.0;
			this.unitHardMarginB = 0.0;
			this.unitHardMarginT = 0.0;

			this.angle = 0.0;
			this.chaseAngle = 0.0;

			this.anchorChaseAngle = false;

			this.prevOnscreenCenter = new MathVec2();
			this.prevOnscreenRadius = new MathVec2();

			this.prevUnitMarginL = this.unitMarginL;
			this.prevUnitMarginR = this.unitMarginR;
			this.prevUnitMarginB = this.unitMarginB;
			this.prevUnitMarginT = this.unitMarginT;

		}

		/// <summary>
		/// Disposes the snapshot page recursively and drops every reference; the vectors become
		/// null, so the page cannot be used afterwards.
		/// </summary>
		public void dispose() {

			if(this.snapshot != null) {
				this.snapshot.dispose();
				this.snapshot = null;
			}
			if(this.unitRadius != null) {
				this.unitRadius = null;
			}
			if(this.rotatedRadius != null) {
				this.rotatedRadius = null;
			}
			if(this.onscreenRadius != null) {
				this.onscreenRadius = null;
			}
			if(this.onscreenCenter != null) {
				this.onscreenCenter = null;
			}
			if(this.chaseCenter != null) {
				this.chaseCenter = null;
			}
			if(this.prevOnscreenCenter != null) {
				this.prevOnscreenCenter = null;
			}
			if(this.prevOnscreenRadius != null) {
				this.prevOnscreenRadius = null;
			}

			this.owner = null;
			this.activeItem = null;
			this.previousItem = null;

		}

		/// <summary>
		/// Copies geometry from the argument into this page; the argument is the source.
		/// onscreenRadius is not copied but recomputed from the copied unitRadius and the owner's
		/// current chaseScale. Chase values come along only when copyChaseValues is true, otherwise
		/// the animation continues from where it is; activeItem, previousItem and the prev fields
		/// are untouched.
		/// </summary>
		public void copy(DocPage target, bool copyChaseValues) {

			this.unitRadius.copy(target.unitRadius);
			this.rotatedRadius.copy(target.rotatedRadius);
			this.onscreenCenter.copy(target.onscreenCenter);
			this.unitMarginL = target.unitMarginL;
			this.unitMarginR = target.unitMarginR;
			this.unitMarginB = target.unitMarginB;
			this.unitMarginT = target.unitMarginT;

			this.unitHardMarginL = target.unitHardMarginL;
			this.unitHardMarginR = target.unitHardMarginR;
			this.unitHardMarginB = target.unitHardMarginB;
			this.unitHardMarginT = target.unitHardMarginT;

			this.angle = target.angle;

			if(copyChaseValues == true) {
				this.chaseCenter.copy(target.chaseCenter);
				this.chaseAngle = target.chaseAngle;
			}

			this.computeScreenRadius();

		}

		/// <summary>
		/// Reuses one snapshot page across calls and always includes the chase values.
		/// </summary>
		public void takeSnapshot() {
			if(this.snapshot == null) {
				this.snapshot = new DocPage(this.owner);
			}
			this.snapshot.copy(this, true);
		}
		/// <summary>
		/// Does nothing if takeSnapshot was never called.
		/// </summary>
		public void restoreSnapshot(bool restoreChaseValues) {
			if(this.snapshot != null) {
				this.copy(this.snapshot, restoreChaseValues);
			}
		}

		/// <summary>
		/// unitRadius must be set before setAngle, which rebuilds rotatedRadius from it; passing
		/// animate false also snaps chaseAngle to angle.
		/// </summary>
		public void setPageRadius(double radiusX, double radiusY, DocUnits.DocUnit unit) {

			this.unitRadius.x = DocUnits.convert(radiusX, unit, this.owner.unitStorage);
			this.unitRadius.y = DocUnits.convert(radiusY, unit, this.owner.unitStorage);
			this.setAngle(this.angle, false);

			this.computeScreenRadius();

		}

		/// <summary>
		/// Offset of the area inside the margins from the page center. Example: left 50, right 30
		/// gives x = (50 - 30) / 2 = 10, since the area runs from -r + 50 to r - 30.
		/// </summary>
		public void getMarginCenter(MathVec2 marginCenter, bool hardMargins) {

			if(hardMargins) {
				marginCenter.x = (this.unitHardMarginL - this.unitHardMarginR) / 2.0;
				marginCenter.y = (this.unitHardMarginB - this.unitHardMarginT) / 2.0;
				return;
			}

			marginCenter.x = (this.unitMarginL - this.unitMarginR) / 2.0;
			marginCenter.y = (this.unitMarginB - this.unitMarginT) / 2.0;

		}

		/// <summary>
		/// Half-size of the area inside the margins. Example: radius x 425, left 50, right 30 gives
		/// 425 - 40 = 385, half of the 770-unit width left over.
		/// </summary>
		public void getMarginRadius(MathVec2 marginRadius, bool hardMargins) {

			if(hardMargins) {
				marginRadius.x = this.unitRadius.x - (this.unitHardMarginL + this.unitHardMarginR) / 2.0;
				marginRadius.y = this.unitRadius.y - (this.unitHardMarginB + this.unitHardMarginT) / 2.0;
				return;
			}

			marginRadius.x = this.unitRadius.x - (this.unitMarginL + this.unitMarginR) / 2.0;
			marginRadius.y = this.unitRadius.y - (this.unitMarginB + this.unitMarginT) / 2.0;

		}


		// Convert unit sized page to onscreen sized page, then resize per current zoom amount.
		// Everything that depends upon page size should subsequently use onscreen size.

		public void computeScreenRadius() {
			// onscreenRadius goes stale when chaseScale or unitRadius changes, until this runs
			// again.
			this.owner.convertUnitToScreen(this.unitRadius.x,
				this.unitRadius.y, this.owner.unitStorage, this.onscreenRadius);
			this.onscreenRadius.x *= this.owner.chaseScale;
			this.onscreenRadius.y *= this.owner.chaseScale;
		}

		// Sets page angle and computes the AABB dims of the rotated page,
		// relative to the current angle at which rotation occurs.  This
		// lets us avoid constantly resizing in realtime onscreen (but
		// might be an unnecessary optimization at this point)

		public void setAngle(double angleInDegrees, bool animate) {

			// Without animation chaseAngle jumps directly; with it, processFrame eases chaseAngle
			// toward angle.
			this.angle = angleInDegrees;

			if(animate == false) {
				this.chaseAngle = this.angle;
			}

			// rotatedRadius holds a rotated corner temporarily. Only two corners are needed
			// because the other two are their negatives and have the same absolute coordinates.
			this.rotatedRadius.rotateDegrees(this.unitRadius.x,
				this.unitRadius.y, angleInDegrees);

			double a = (this.rotatedRadius.x < 0.0 ? -this.rotatedRadius.x : this.rotatedRadius.x);
			double b = (this.rotatedRadius.y < 0.0 ? -this.rotatedRadius.y : this.rotatedRadius.y);

			this.rotatedRadius.rotateDegrees(this.unitRadius.x,
				-this.unitRadius.y, angleInDegrees);

			double c = (this.rotatedRadius.x < 0.0 ? -this.rotatedRadius.x : this.rotatedRadius.x);
			double e = (this.rotatedRadius.y < 0.0 ? -this.rotatedRadius.y : this.rotatedRadius.y);

			// Half-extents are the larger absolute x and y of the two corners. Example: radius (4,
			// 3) at 90 degrees turns both corners into points with |x| = 3 and |y| = 4, giving (3,
			// 4).
			this.rotatedRadius.x = (a > c ? a : c);
			this.rotatedRadius.y = (b > e ? b : e);

		}

		// "Fit" resize operation

		public double computeFitInBounds(MathVec2 usableRadius, bool rotatedBounds) {

			// Returns the scale that makes the page fit entirely inside usableRadius, the smaller
			// of the two axis ratios. Example: usable (400, 300) and radius (425, 275) give 0.941
			// and 1.091, so 0.941. rotatedRadius is used only when asked for and the page is
			// rotated; a zero radius returns 1.0 instead of dividing by zero.
			double a, b;

			if(rotatedBounds && this.angle != 0.0) {
				if(this.rotatedRadius.x == 0.0 || this.rotatedRadius.y == 0.0) {
					return 1.0;
				}
				a = usableRadius.x / this.rotatedRadius.x;
				b = usableRadius.y / this.rotatedRadius.y;
			} else {
				if(this.unitRadius.x == 0.0 || this.unitRadius.y == 0.0) {
					return 1.0;
				}
				a = usableRadius.x / this.unitRadius.x;
				b = usableRadius.y / this.unitRadius.y;
			}

			return (a < b ? a : b);

		}

		// "Fill" resize operation

		public double computeFillBounds(MathVec2 usableRadius, bool rotatedBounds) {

			// Same ratios as computeFitInBounds, but the larger one is returned so the page covers
			// the bounds on both axes; the example there yields 1.091.
			double a, b;

			if(rotatedBounds && this.angle != 0.0) {
				if(this.rotatedRadius.x == 0.0 || this.rotatedRadius.y == 0.0) {
					return 1.0;
				}
				a = usableRadius.x / this.rotatedRadius.x;
				b = usableRadius.y / this.rotatedRadius.y;
			} else {
				if(this.unitRadius.x == 0.0 || this.unitRadius.y == 0.0) {
					return 1.0;
				}
				a = usableRadius.x / this.unitRadius.x;
				b = usableRadius.y / this.unitRadius.y;
			}

			return (a > b ? a : b);

		}

		// Operations to convert user locations into page coordinates

		public void screenToPage(MathVec2 screenLoc,
			MathVec2 pageLoc, bool convertToUnits, bool useSnapshot) {

			// The snapshot center measures against where the page was when the snapshot was taken;
			// otherwise the animated chaseCenter is used so hits match what is drawn.
			if(useSnapshot == true) {
				pageLoc.x = screenLoc.x - this.snapshot.onscreenCenter.x;
				pageLoc.y = screenLoc.y - this.snapshot.onscreenCenter.y;
			} else {
				pageLoc.x = screenLoc.x - this.chaseCenter.x;
				pageLoc.y = screenLoc.y - this.chaseCenter.y;
			}

			// Rotating by the negative angle undoes pageToScreen's rotation; both use angle, not
			// the animated chaseAngle.
			if(this.angle != 0.0) {
				pageLoc.rotateDegrees(-this.angle);
			}

			// Zoom is removed before the unit conversion, reversing pageToScreen's order.
			if(convertToUnits == true) {
				pageLoc.x /= this.owner.chaseScale;
				pageLoc.y /= this.owner.chaseScale;
				this.owner.convertScreenToUnit(pageLoc.x, pageLoc.y,
					this.owner.unitStorage, pageLoc);
			}

		}

		public void pageToScreen(MathVec2 pageLoc,
			MathVec2 screenLoc, bool screenCoords) {

			// With screenCoords true the input is already at screen scale (as getNodeLoc
			// produces), so only rotation and offset are applied.
			if(screenCoords == true) {
				screenLoc.copy(pageLoc);
			} else {
				this.owner.convertUnitToScreen(pageLoc.x, pageLoc.y,
					this.owner.unitStorage, screenLoc);
				screenLoc.x *= this.owner.chaseScale;
				screenLoc.y *= this.owner.chaseScale;
			}
			if(this.angle != 0.0) {
				screenLoc.rotateDegrees(this.angle);
			}
			screenLoc.x += this.chaseCenter.x;
			screenLoc.y += this.chaseCenter.y;

		}

		// Snap coordinates to page and margins

		public double snapLocX(double locX, double snapRadius) {

			// Tests each candidate line in turn. A candidate wins if it lies within the current
			// bestSnap, which then shrinks to its distance, so the closest candidate within
			// snapRadius wins and ties go to the later one. Candidates are both page edges, both
			// hard margins, both margins, the hard-margin center, the page center 0 and the margin
			// center; if none is close enough, locX returns unchanged. Example: radius 425, left
			// margin 50, snapRadius 10, locX -372: the edges and the zero hard margin at -425
			// miss, while the margin at -375 is 3 away, so -375 is returned.
			double bestX = locX;
			double bestSnap = snapRadius;
			double deltaX = locX + this.unitRadius.x;

			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = -this.unitRadius.x;
				bestSnap = deltaX < 0.0 ? -deltaX : deltaX;
			}

			deltaX = locX - this.unitRadius.x;
			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = this.unitRadius.x;
				bestSnap = deltaX < 0.0 ? -deltaX : deltaX;
			}

			double testLoc = -this.unitRadius.x + this.unitHardMarginL;
			deltaX = locX - testLoc;
			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = testLoc;
				bestSnap = deltaX < 0.0 ? -deltaX : deltaX;
			}

			testLoc = this.unitRadius.x - this.unitHardMarginR;
			deltaX = locX - testLoc;
			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = testLoc;
				bestSnap = deltaX < 0.0 ? -deltaX : deltaX;
			}

			testLoc = -this.unitRadius.x + this.unitMarginL;
			deltaX = locX - testLoc;
			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = testLoc;
				bestSnap = deltaX < 0.0 ? -deltaX : deltaX;
			}

			testLoc = this.unitRadius.x - this.unitMarginR;
			deltaX = locX - testLoc;
			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = testLoc;
				bestSnap = deltaX < 0.0 ? -deltaX : deltaX;
			}

			testLoc = (this.unitHardMarginL - this.unitHardMarginR) / 2.0;
			deltaX = locX - testLoc;
			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = testLoc;
				bestSnap = deltaX < 0.0 ? -deltaX : deltaX;
			}

			deltaX = locX;
			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = 0.0;
				bestSnap = deltaX < 0.0 ? -deltaX : deltaX;
			}

			// The last candidate needs no bestSnap update because nothing is tested after it.
			testLoc = (this.unitMarginL - this.unitMarginR) / 2.0;
			deltaX = locX - testLoc;
			if(deltaX <= bestSnap && deltaX >= -bestSnap) {
				bestX = testLoc;
			}

			return bestX;

		}

		/// <summary>
		/// Same search as snapLocX on the vertical axis, using the bottom and top margins.
		/// </summary>
		public double snapLocY(double locY, double snapRadius) {

			double bestY = locY;	// chosen snap location
			double bestSnap = snapRadius;	// how far away from best option?
			double deltaY = locY + this.unitRadius.y;

			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = -this.unitRadius.y;
				bestSnap = deltaY < 0.0 ? -deltaY : deltaY;
			}

			deltaY = locY - this.unitRadius.y;
			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = this.unitRadius.y;
				bestSnap = deltaY < 0.0 ? -deltaY : deltaY;
			}

			double testLoc = -this.unitRadius.y + this.unitHardMarginB;
			deltaY = locY - testLoc;
			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = testLoc;
				bestSnap = deltaY < 0.0 ? -deltaY : deltaY;
			}

			testLoc = this.unitRadius.y - this.unitHardMarginT;
			deltaY = locY - testLoc;
			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = testLoc;
				bestSnap = deltaY < 0.0 ? -deltaY : deltaY;
			}

			testLoc = -this.unitRadius.y + this.unitMarginB;
			deltaY = locY - testLoc;
			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = testLoc;
				bestSnap = deltaY < 0.0 ? -deltaY : deltaY;
			}

			testLoc = this.unitRadius.y - this.unitMarginT;
			deltaY = locY - testLoc;
			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = testLoc;
				bestSnap = deltaY < 0.0 ? -deltaY : deltaY;
			}

			testLoc = (this.unitHardMarginB - this.unitHardMarginT) / 2.0;
			deltaY = locY - testLoc;
			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = testLoc;
				bestSnap = deltaY < 0.0 ? -deltaY : deltaY;
			}

			deltaY = locY;
			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = 0.0;
				bestSnap = deltaY < 0.0 ? -deltaY : deltaY;
			}

			testLoc = (this.unitMarginB - this.unitMarginT) / 2.0;
			deltaY = locY - testLoc;
			if(deltaY <= bestSnap && deltaY >= -bestSnap) {
				bestY = testLoc;
			}

			return bestY;

		}

		/// <summary>
		/// Works in screen-scale page coordinates without unit conversion, so it compares against
		/// onscreenRadius; the left and bottom edges count as inside, the right and top edges do
		/// not.
		/// </summary>
		public bool pointInPage(MathVec2 screenLoc) {
			MathVec2 pageLoc = new MathVec2();
			this.screenToPage(screenLoc, pageLoc, false, false);
			if(pageLoc.x < -this.onscreenRadius.x || pageLoc.x >= this.onscreenRadius.x
				|| pageLoc.y < -this.onscreenRadius.y || pageLoc.y >= this.onscreenRadius.y) {
				return false;
			}
			return true;
		}

		// Locations for margin controller nodes

		public void getNodeLoc(int whichNode, MathVec2 nodeLoc,
			double expandRadius, bool mapToScreen) {

			// The low four bits pick margin lines; kNodeNegEnd chooses the sign of the other
			// coordinate.
			int node = whichNode & 0x0f;
			double negEnd = ((whichNode & DocPage.kNodeNegEnd) != 0 ? -1.0 : 1.0);

			// A margin is converted to screen scale by its fraction of the radius. Example:
			// unitRadius.x 425, left margin 50, onscreenRadius.x 408 gives -408 + 48 = -360.
			if((node & 4) != 0) {
				nodeLoc.x = -this.onscreenRadius.x +
					this.unitMarginL / this.unitRadius.x * this.onscreenRadius.x;
			} else if((node & 8) != 0) {
				nodeLoc.x = this.onscreenRadius.x -
					this.unitMarginR / this.unitRadius.x * this.onscreenRadius.x;
			} else {
				// An axis without a margin bit puts the node expandRadius beyond the page edge.
				nodeLoc.x = (this.onscreenRadius.x + expandRadius) * negEnd;
			}

			if((node & 1) != 0) {
				nodeLoc.y = -this.onscreenRadius.y +
					this.unitMarginB / this.unitRadius.y * this.onscreenRadius.y;
			} else if((node & 2) != 0) {
				nodeLoc.y = this.onscreenRadius.y -
					this.unitMarginT / this.unitRadius.y * this.onscreenRadius.y;
			} else {
				nodeLoc.y = (this.onscreenRadius.y + expandRadius) * negEnd;
			}

			// Passing screenCoords true skips unit conversion because nodeLoc is already at screen
			// scale; source and destination may be the same vector.
			if(mapToScreen == true) {
				this.pageToScreen(nodeLoc, nodeLoc, true);
			}

		}

		/// <summary>
		/// Returns true when any watched value changed or any animation moved this frame, including
		/// anything the active item reports.
		/// </summary>
		public bool processFrame(double elapsedTime, double elapsedPow80, double elapsedPow90) {

			bool somethingChanged = false;

			// These values change in response to user input

			if(this.prevOnscreenCenter.x != this.onscreenCenter.x ||
				this.prevOnscreenCenter.y != this.onscreenCenter.y) {
				this.prevOnscreenCenter.copy(this.onscreenCenter);
				somethingChanged = true;
			}

			if(this.prevOnscreenRadius.x != this.onscreenRadius.x ||
				this.prevOnscreenRadius.y != this.onscreenRadius.y) {
				this.prevOnscreenRadius.copy(this.onscreenRadius);
				somethingChanged = true;
			}

			// The prev margin fields only detect changes; margins are not animated.
			if(this.prevUnitMarginL != this.unitMarginL ||
				this.prevUnitMarginR != this.unitMarginR ||
				this.prevUnitMarginB != this.unitMarginB ||
				this.prevUnitMarginT != this.unitMarginT) {

				this.prevUnitMarginL = this.unitMarginL;
				this.prevUnitMarginR = this.unitMarginR;
				this.prevUnitMarginB = this.unitMarginB;
				this.prevUnitMarginT = this.unitMarginT;

				somethingChanged = true;

			}

			// Place these values into the chase position, in a manner
			// that results in them following the destination in a decelerated
			// fashion

			double r = 1.0 - elapsedPow90;
			// Each frame the chase position moves the fraction r of the remaining distance.
			// Example: elapsedPow90 0.8 gives r = 0.2, so a 100-pixel gap closes by 20, then 16,
			// and so on; a gap under 0.00001 is closed exactly so the easing stops.
			double d = this.onscreenCenter.x - this.chaseCenter.x;
			if(d != 0.0) {
				if(d < 0.00001 && d > -0.00001) {
					this.chaseCenter.x = this.onscreenCenter.x;
				} else {
					this.chaseCenter.x += d * r;
				}
				somethingChanged = true;
			}

			d = this.onscreenCenter.y - this.chaseCenter.y;
			if(d != 0.0) {
				if(d < 0.00001 && d > -0.00001) {
					this.chaseCenter.y = this.onscreenCenter.y;
				} else {
					this.chaseCenter.y += d * r;
				}
				somethingChanged = true;
			}

			// The angle eases with elapsedPow80 instead of elapsedPow90.
			r = 1.0 - elapsedPow80;
			d = this.angle - this.chaseAngle; // this.angle normally 0.0
			if(d != 0.0) {
				double cha;
				if(d < 0.00001 && d > -0.00001) {
					cha = this.angle;
				} else {
					cha = this.chaseAngle + d * r;
				}

				// Rotates onscreenCenter about the origin by this frame's angle step and shifts
				// chaseCenter by the same displacement, so both move together.
				if(this.anchorChaseAngle == true) {
					MathVec2 test = new MathVec2(this.onscreenCenter);
					test.rotateDegrees(cha - this.chaseAngle);
					this.chaseCenter.x += test.x - this.onscreenCenter.x;
					this.chaseCenter.y += test.y - this.onscreenCenter.y;
					this.onscreenCenter.x = test.x;
					this.onscreenCenter.y = test.y;
				}

				this.chaseAngle = cha;
				somethingChanged = true;
			}

			// allows items to do their own housekeeping

			if(this.activeItem.processFrame(elapsedTime, elapsedPow80, elapsedPow90) == true) {
				somethingChanged = true;
			}

			return somethingChanged;

		}

	}

}
