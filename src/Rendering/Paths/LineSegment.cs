/*
 * Represents one 3D line segment with texture coordinates at each end, plus cached values used
 * when joining segments into a path. The calculate methods must run in order: calculateDimensions
 * fills the deltas and length; calculateAngle and calculatePerpendicular read the deltas;
 * calculateJoinAngle reads both segments' angles. indice0/indice1 and indexPrev/indexNext link a
 * segment to its neighbours. The transform and mirror methods move endpoints and UVs, updating
 * only some of the cached values themselves.
 */
using System;
using Rendering.Mathe;
using Rendering.Core;
using Rendering.Shapes;

namespace Rendering.Paths
{
    class LineSegment
    {
        public double p0x;
        public double p0y;
        public double p0z;
        public double p1x;
        public double p1y;
        public double p1z;
        public double p0u;
        public double p0v;
        public double p1u;
        public double p1v;

        /// <summary>
        /// Cached values filled by the calculate methods; setLine and the matrix methods do not
        /// refresh them.
        /// </summary>
        public double deltaX;
        public double deltaY;
        public double deltaZ;
        public double length;
        public double angle;
        public double perpAngle;
        public double joinAngle0;
        public double joinAngle1;
        public int indice0;
        public int indice1;
        /// <summary>
        /// -1 means no neighbouring segment on that side.
        /// </summary>
        public int indexPrev;
        public int indexNext;
        /// <summary>
        /// Toggled by reverseLine and by the x and y mirrors, since each reverses the winding in
        /// the xy plane.
        /// </summary>
        public bool clockwise;

        public LineSegment()
        {
            this.indexPrev = -1;
            this.indexNext = -1;
        }

        public LineSegment(LineSegment source)
        {
            this.duplicate(source);
        }

        public LineSegment(double p0x, double p0y, double p0z, double p1x, double p1y, double p1z, double p0u, double p0v, double p1u, double p1v)
        {
            this.p0x = p0x;
            this.p0y = p0y;
            this.p0z = p0z;
            this.p1x = p1x;
            this.p1y = p1y;
            this.p1z = p1z;
            this.p0u = p0u;
            this.p0v = p0v;
            this.p1u = p1u;
            this.p1v = p1v;
            this.indexPrev = -1;
            this.indexNext = -1;
            this.clockwise = false;
        }

        public LineSegment(double p0x, double p0y, double p0z, double p1x, double p1y, double p1z)
        {
            this.p0x = p0x;
            this.p0y = p0y;
            this.p0z = p0z;
            this.p1x = p1x;
            this.p1y = p1y;
            this.p1z = p1z;
            this.p0u = 0.0;
            this.p0v = 0.0;
            this.p1u = 0.0;
            this.p1v = 0.0;
            this.indexPrev = -1;
            this.indexNext = -1;
            this.clockwise = false;
        }

        /// <summary>
        /// Leaves the links and cached values untouched; rerun the calculate methods after changing
        /// points.
        /// </summary>
        public void setLine(double p0x, double p0y, double p0z, double p1x, double p1y, double p1z, double p0u, double p0v, double p1u, double p1v)
        {
            this.p0x = p0x;
            this.p0y = p0y;
            this.p0z = p0z;
            this.p1x = p1x;
            this.p1y = p1y;
            this.p1z = p1z;
            this.p0u = p0u;
            this.p0v = p0v;
            this.p1u = p1u;
            this.p1v = p1v;
            this.clockwise = false;
        }

        /// <summary>
        /// Keeps the existing UVs, unlike the ten-argument form.
        /// </summary>
        public void setLine(double p0x, double p0y, double p0z, double p1x, double p1y, double p1z)
        {
            this.p0x = p0x;
            this.p0y = p0y;
            this.p0z = p0z;
            this.p1x = p1x;
            this.p1y = p1y;
            this.p1z = p1z;
            this.clockwise = false;
        }

        /// <summary>
        /// Copies from target into this, including links and cached values, despite the parameter
        /// name.
        /// </summary>
        public void duplicate(LineSegment target)
        {
            this.p0x = target.p0x;
            this.p0y = target.p0y;
            this.p0z = target.p0z;
            this.p1x = target.p1x;
            this.p1y = target.p1y;
            this.p1z = target.p1z;
            this.p0u = target.p0u;
            this.p0v = target.p0v;
            this.p1u = target.p1u;
            this.p1v = target.p1v;
            this.deltaX = target.deltaX;
            this.deltaY = target.deltaY;
            this.deltaZ = target.deltaZ;
            this.length = target.length;
            this.angle = target.angle;
            this.perpAngle = target.perpAngle;
            this.joinAngle0 = target.joinAngle0;
            this.joinAngle1 = target.joinAngle1;
            this.indice0 = target.indice0;
            this.indice1 = target.indice1;
            this.indexPrev = target.indexPrev;
            this.indexNext = target.indexNext;
            this.clockwise = target.clockwise;
        }

        /// <summary>
        /// Divides the cached deltas by the cached length, so calculateDimensions must run first.
        /// For deltas (3,4,0) and length 5, the result is (0.6,0.8,0). A zero-length segment gives
        /// a zero vector instead of dividing by zero.
        /// </summary>
        public void normalize(Double[] normal)
        {
            if (this.length == 0.0)
            {
                normal[0] = normal[1] = normal[2] = 0.0;
                return;
            }
            double rev_length = (1.0 / this.length);
            normal[0] = this.deltaX * rev_length;
            normal[1] = this.deltaY * rev_length;
            normal[2] = this.deltaZ * rev_length;
            return;
        }

        public void calculateDimensions()
        {
            this.deltaX = this.p1x - this.p0x;
            this.deltaY = this.p1y - this.p0y;
            this.deltaZ = this.p1z - this.p0z;
            this.length = Math.Sqrt(this.deltaX * this.deltaX + this.deltaY * this.deltaY + this.deltaZ * this.deltaZ);
            return;
        }

        /// <summary>
        /// Heading in the xy plane, in the range -pi to pi; deltas (0,1) give pi/2.
        /// </summary>
        public void calculateAngle()
        {
            this.angle = Math.Atan2(this.deltaY, this.deltaX);
            return;
        }

        public void calculatePerpendicular()
        {
            // Equals angle minus pi/2. For deltas (1,0) it gives atan2(-1,0) = -pi/2, the
            // direction turned clockwise from the segment.
            this.perpAngle = Math.Atan2(-this.deltaX, this.deltaY);
            return;
        }

        /// <summary>
        /// Turn from this segment to the next, wrapped into -pi..pi. Example: 170 degrees followed
        /// by -170 degrees differs by -340, wrapped to +20. The next segment stores the negated
        /// value as its joinAngle0. With no next segment the end turn is 0.
        /// </summary>
        public void calculateJoinAngle(LineSegment nextLine)
        {
            if (nextLine != null)
            {
                this.joinAngle1 = nextLine.angle - this.angle;
                if (this.joinAngle1 > Math.PI)
                {
                    this.joinAngle1 -= (2.0 * Math.PI);
                }
                else if (this.joinAngle1 < -Math.PI)
                {
                    this.joinAngle1 += (2.0 * Math.PI);
                }
                nextLine.joinAngle0 = -this.joinAngle1;
                return;
            }
            else
            {
                this.joinAngle1 = 0.0;
                return;
            }
        }

        public void applyMatrix(MathMat4 matrix)
        {
            double tempx = this.p0x;
            double tempy = this.p0y;
            double tempz = this.p0z;
            // Column-major 4x4 with the translation in elements 12 to 14. It is applied as a point
            // without the w row, and UVs are not changed.
            this.p0x = (matrix.matrix[0] * tempx) + (matrix.matrix[4] * tempy) + (matrix.matrix[8] * tempz) + (matrix.matrix[12]);
            this.p0y = (matrix.matrix[1] * tempx) + (matrix.matrix[5] * tempy) + (matrix.matrix[9] * tempz) + (matrix.matrix[13]);
            this.p0z = (matrix.matrix[2] * tempx) + (matrix.matrix[6] * tempy) + (matrix.matrix[10] * tempz) + (matrix.matrix[14]);
            tempx = this.p1x;
            tempy = this.p1y;
            tempz = this.p1z;
            this.p1x = (matrix.matrix[0] * tempx) + (matrix.matrix[4] * tempy) + (matrix.matrix[8] * tempz) + (matrix.matrix[12]);
            this.p1y = (matrix.matrix[1] * tempx) + (matrix.matrix[5] * tempy) + (matrix.matrix[9] * tempz) + (matrix.matrix[13]);
            this.p1z = (matrix.matrix[2] * tempx) + (matrix.matrix[6] * tempy) + (matrix.matrix[10] * tempz) + (matrix.matrix[14]);
            return;
        }

        public void apply2DMatrix(MathMat3 matrix)
        {
            double tempx = this.p0x;
            double tempy = this.p0y;
            // Column-major 3x3 on x and y only; z is left unchanged.
            this.p0x = (matrix.matrix[0] * tempx) + (matrix.matrix[3] * tempy) + (matrix.matrix[6]);
            this.p0y = (matrix.matrix[1] * tempx) + (matrix.matrix[4] * tempy) + (matrix.matrix[7]);
            tempx = this.p1x;
            tempy = this.p1y;
            this.p1x = (matrix.matrix[0] * tempx) + (matrix.matrix[3] * tempy) + (matrix.matrix[6]);
            this.p1y = (matrix.matrix[1] * tempx) + (matrix.matrix[4] * tempy) + (matrix.matrix[7]);
            return;
        }

        public void applyUVMatrix(MathMat3 matrix)
        {
            double tempu = this.p0u;
            double tempv = this.p0v;
            this.p0u = (matrix.matrix[0] * tempu) + (matrix.matrix[3] * tempv) + (matrix.matrix[6]);
            this.p0v = (matrix.matrix[1] * tempu) + (matrix.matrix[4] * tempv) + (matrix.matrix[7]);
            tempu = this.p1u;
            tempv = this.p1v;
            this.p1u = (matrix.matrix[0] * tempu) + (matrix.matrix[3] * tempv) + (matrix.matrix[6]);
            this.p1v = (matrix.matrix[1] * tempu) + (matrix.matrix[4] * tempv) + (matrix.matrix[7]);
            return;
        }

        /// <summary>
        /// Swaps the ends so the segment runs backwards, keeping the cached data consistent. Deltas
        /// are negated, angle is turned by pi, the two join angles swap and change sign, and the
        /// links swap sides. Example: angle pi/2 becomes -pi/2, and 0 becomes pi.
        /// </summary>
        public void reverseLine()
        {
            double tempXYZUV = this.p0x;
            this.p0x = this.p1x;
            this.p1x = tempXYZUV;
            tempXYZUV = this.p0y;
            this.p0y = this.p1y;
            this.p1y = tempXYZUV;
            tempXYZUV = this.p0z;
            this.p0z = this.p1z;
            this.p1z = tempXYZUV;
            tempXYZUV = this.p0u;
            this.p0u = this.p1u;
            this.p1u = tempXYZUV;
            tempXYZUV = this.p0v;
            this.p0v = this.p1v;
            this.p1v = tempXYZUV;
            this.deltaX = -this.deltaX;
            this.deltaY = -this.deltaY;
            this.deltaZ = -this.deltaZ;
            // Subtracting for positive angles and adding otherwise keeps the result within
            // -pi..pi.
            if (this.angle > 0.0)
            {
                this.angle -= Math.PI;
            }
            else
            {
                this.angle += Math.PI;
            }
            tempXYZUV = this.joinAngle0;
            this.joinAngle0 = -this.joinAngle1;
            this.joinAngle1 = -tempXYZUV;
            int indiceTemp = this.indice0;
            this.indice0 = this.indice1;
            indice1 = indiceTemp;
            indiceTemp = this.indexPrev;
            this.indexPrev = this.indexNext;
            this.indexNext = indiceTemp;
            this.clockwise = !this.clockwise;
            return;
        }

        /// <summary>
        /// Mirrors across the y axis by negating x. When asked, U is flipped as 1-u, so 0.2 becomes
        /// 0.8.
        /// </summary>
        public void inverseLineX(bool inverseUV)
        {
            this.p0x = -this.p0x;
            this.p1x = -this.p1x;
            if (inverseUV)
            {
                this.p0u = 1.0 - this.p0u;
                this.p1u = 1.0 - this.p1u;
            }
            this.deltaX = -this.deltaX;
            this.clockwise = !this.clockwise;
            return;
        }

        public void inverseLineY(bool flipUV)
        {
            this.p0y = -this.p0y;
            this.p1y = -this.p1y;
            if (flipUV)
            {
                this.p0v = 1.0 - this.p0v;
                this.p1v = 1.0 - this.p1v;
            }
            this.deltaY = -this.deltaY;
            this.clockwise = !this.clockwise;
            return;
        }

        /// <summary>
        /// Unlike the x and y mirrors, this does not toggle clockwise, since z does not affect
        /// winding in the xy plane.
        /// </summary>
        public void inverseLineZ()
        {
            this.p0z = -this.p0z;
            this.p1z = -this.p1z;
            this.deltaZ = -this.deltaZ;
            return;
        }

        public void inverseLineU()
        {
            this.p0u = 1.0 - this.p0u;
            this.p1u = 1.0 - this.p1u;
            return;
        }

        public void inverseLineV()
        {
            this.p0v = 1.0 - this.p0v;
            this.p1v = 1.0 - this.p1v;
            return;
        }
    }
}
