/*
 * Holds the result of a ray hit test: the distances to where the ray enters and leaves a shape,
 * and optionally the points and surface normals there. Four flags choose which parts exist. The
 * enable methods allocate a point or normal vector only when both its side (entry or exit) and its
 * kind (location or normal) are on, so the flags can be enabled in any order and still end in the
 * same state. Turning on normals also turns on locations, and the code here only ever sets flags,
 * never clears them.
 */
using Rendering.Mathe;

namespace Rendering.Geometry
{

    public class GeoRaySect
    {

        /// <summary>
        /// Distances are stored whenever their side is enabled, whether or not locations or normals
        /// are.
        /// </summary>
        public double distanceToEntry = 0;
        public double distanceToExit = 0;
        /// <summary>
        /// Stays null until both hasEntry and hasLocation are set; the same holds for the other
        /// three vectors with their own side and kind.
        /// </summary>
        public MathVec3 pointOfEntry = null;
        public MathVec3 pointOfExit = null;
        public MathVec3 normalAtEntry = null;
        public MathVec3 normalAtExit = null;
        public bool hasEntry = false;
        public bool hasExit = false;
        public bool hasLocation = false;
        public bool hasNormal = false;

        /// <summary>
        /// Enables parts in the order entry, exit, location, normal. Each enable method fills in
        /// vectors for flags already set, and doNormal alone also turns on location, yet no vectors
        /// are made without doEntry or doExit.
        /// </summary>
        public GeoRaySect(bool doEntry, bool doExit, bool doLocation, bool doNormal)
        {
            if (doEntry)
            {
                enableEntry();
            }

            if (doExit)
            {
                enableExit();
            }

            if (doLocation)
            {
                enableLocation();
            }

            if (doNormal)
            {
                enableNormal();
            }
        }

        /// <summary>
        /// Drops the four vectors but leaves the flags set, so a later copy that reaches them
        /// throws, while calling an enable method again reallocates them because each one checks
        /// for null.
        /// </summary>
        public void dispose()
        {
            if (this.pointOfEntry != null)
            {
                this.pointOfEntry = null;
            }

            if (this.pointOfExit != null)
            {
                this.pointOfExit = null;
            }

            if (this.normalAtEntry != null)
            {
                this.normalAtEntry = null;
            }

            if (this.normalAtExit != null)
            {
                this.normalAtExit = null;
            }
        }

        /// <summary>
        /// With copyFlags, target's flags are added to this instance's flags and never removed.
        /// Values then move only for parts both instances have enabled, so a part missing on either
        /// side keeps this instance's old value.
        /// </summary>
        public void copy(GeoRaySect target, bool copyFlags)
        {
            if (copyFlags)
            {
                if (target.hasEntry)
                {
                    this.enableEntry();
                }

                if (target.hasExit)
                {
                    this.enableExit();
                }

                if (target.hasLocation)
                {
                    this.enableLocation();
                }

                if (target.hasNormal)
                {
                    this.enableNormal();
                }
            }

            if (this.hasEntry && target.hasEntry)
            {
                this.distanceToEntry = target.distanceToEntry;

                if (this.hasLocation && target.hasLocation)
                {
                    this.pointOfEntry.copy(target.pointOfEntry);
                }

                if (this.hasNormal && target.hasNormal)
                {
                    this.normalAtEntry.copy(target.normalAtEntry);
                }
            }

            if (this.hasExit && target.hasExit)
            {
                this.distanceToExit = target.distanceToExit;

                if (this.hasLocation && target.hasLocation)
                {
                    this.pointOfExit.copy(target.pointOfExit);
                }

                if (this.hasNormal && target.hasNormal)
                {
                    this.normalAtExit.copy(target.normalAtExit);
                }
            }
        }

        public void enableEntry()
        {
            this.hasEntry = true;

            if (this.hasLocation && this.pointOfEntry == null)
            {
                this.pointOfEntry = new MathVec3();
            }

            if (this.hasNormal && this.normalAtEntry == null)
            {
                this.normalAtEntry = new MathVec3();
            }
        }

        public void enableExit()
        {
            this.hasExit = true;

            if (this.hasLocation && this.pointOfExit == null)
            {
                this.pointOfExit = new MathVec3();
            }

            if (this.hasNormal && this.normalAtExit == null)
            {
                this.normalAtExit = new MathVec3();
            }
        }

        public void enableLocation()
        {
            this.hasLocation = true;

            if (this.hasEntry && this.pointOfEntry == null)
            {
                this.pointOfEntry = new MathVec3();
            }

            if (this.hasExit && this.pointOfExit == null)
            {
                this.pointOfExit = new MathVec3();
            }
        }

        public void enableNormal()
        {
            // Called first so that location vectors exist whenever normal vectors do.
            this.enableLocation();

            this.hasNormal = true;

            if (this.hasEntry && this.normalAtEntry == null)
            {
                this.normalAtEntry = new MathVec3();
            }

            if (this.hasExit && this.normalAtExit == null)
            {
                this.normalAtExit = new MathVec3();
            }
        }

    }

}
