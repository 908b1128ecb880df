/*
 * Holds a 3x3 matrix of doubles as a flat array of nine and changes it in place. It serves both as
 * a 3D linear transform and as a 2D affine transform in homogeneous coordinates. The entry at row
 * r, column c sits at index c*3 + r, which is how multiplyVector3 and multiplyMatrix read it, so
 * indices 6 and 7 carry the 2D translation. The create* methods and loadIdentity overwrite every
 * entry. translateMatrix, scaleMatrix, rotateMatrix, skewMatrix and multiplyMatrix put the new
 * factor on the right; the pre* methods put it on the left. Quaternion conversion and decompose
 * link the matrix with MathQuat and MathVec3, and after dispose no other method can run.
 */
using System;

namespace Rendering.Mathe {
  public class MathMat3 {
    /// <summary>
    /// Equals pi/180; it converts the degree inputs of rotateMatrix, preRotateMatrix and
    /// createRotateMatrix, so 90 becomes about 1.5708.
    /// </summary>
    private const double kMathDegreesToRadian = 0.01745329251994329510;
    /// <summary>
    /// Starts as identity. It is public, so callers may read or set entries directly, and every
    /// method assumes exactly nine entries.
    /// </summary>
    public double[] matrix = {
      1, 0, 0,
      0, 1, 0,
      0, 0, 1
    };

    public MathMat3() {
    }

    /// <summary>
    /// The field initializer has already given this instance its own array, so copyMatrix only
    /// copies values and the two instances share no storage.
    /// </summary>
    public MathMat3(MathMat3 source) {
      copyMatrix(source);
    }

    /// <summary>
    /// Drops the array reference; any later method on this instance throws NullReferenceException
    /// when it indexes matrix. decompose calls this on its temporary copy.
    /// </summary>
    public void dispose() {
      if (matrix != null) {
        matrix = null;
      }
    }

    public void loadIdentity() {
      // Column 0
      matrix[0] = 1;
      matrix[3] = 0;
      matrix[6] = 0;
      // Column 1
      matrix[1] = 0;
      matrix[4] = 1;
      matrix[7] = 0;
      // Column 2
      matrix[2] = 0;
      matrix[5] = 0;
      matrix[8] = 1;
    }

    /// <summary>
    /// Copies the argument's nine values into this instance's existing array and leaves the
    /// argument unchanged; the argument is the source despite its name.
    /// </summary>
    public void copyMatrix(MathMat3 target) {
      for (var i = 0; i < 9; i++) {
        matrix[i] = target.matrix[i];
      }
    }

    /// <summary>
    /// Swaps the mirrored pairs 1/3, 2/6 and 5/7 across the diagonal; each temporary saves one side
    /// of a pair before it is overwritten, and the diagonal stays.
    /// </summary>
    public void transposeMatrix() {
      var temp = matrix[1];
      var temp2 = matrix[2];
      matrix[1] = matrix[3];
      var temp3 = matrix[5];
      matrix[2] = matrix[6];
      matrix[5] = matrix[7];
      matrix[3] = temp;
      matrix[6] = temp2;
      matrix[7] = temp3;
    }

    /// <summary>
    /// Writes the adjugate of target into this matrix, then scales it by 1/determinant. It writes
    /// this.matrix while still reading target.matrix, so target must be another instance. Example:
    /// target diag(2,4,5) gives diagonal cofactors 20, 10 and 8, a determinant of 2*20=40, and the
    /// result diag(0.5,0.25,0.2).
    /// </summary>
    public bool invertMatrix(MathMat3 target) {
      // Caches the four entries of the lower-right 2x2 block, which several cofactors reuse.
      var cv0 = target.matrix[4];
      var cv1 = target.matrix[8];
      var cv2 = target.matrix[7];
      var cv3 = target.matrix[5];
      /* calculate the cofactors of first row */
      matrix[0] = cv0 * cv1 - cv2 * cv3;
      matrix[3] = -(target.matrix[3] * cv1 - target.matrix[6] * cv3);
      matrix[6] = target.matrix[3] * cv2 - target.matrix[6] * cv0;
      /* calculate the cofactors of second row */
      matrix[1] = -(target.matrix[1] * cv1 - target.matrix[7] * target.matrix[2]);
      matrix[4] = target.matrix[0] * cv1 - target.matrix[6] * target.matrix[2];
      matrix[7] = -(target.matrix[0] * cv2 - target.matrix[6] * target.matrix[1]);
      /* calculate the cofactors of third row */
      matrix[2] = target.matrix[1] * cv3 - cv0 * target.matrix[2];
      matrix[5] = -(target.matrix[0] * cv3 - target.matrix[3] * target.matrix[2]);
      matrix[8] = target.matrix[0] * cv0 - target.matrix[3] * target.matrix[1];
      /* calculate determinant using the first row and the cofactors of the first row */
      var determinant = (target.matrix[0] * matrix[0]) + (target.matrix[1] * matrix[3]) + (target.matrix[2] * matrix[6]);
      // Only an exact zero fails, and then this matrix keeps the unscaled adjugate, not its
      // earlier values. Nearly singular input passes and gives very large entries.
      if (determinant == 0) {
        return false;
      }
      determinant = 1 / determinant;
      for (var i = 0; i < 9; i++) {
        matrix[i] = matrix[i] * determinant;
      }
      return true;
    }

    /// <summary>
    /// Passes a snapshot, so the two-argument form can overwrite this instance while reading the
    /// original values.
    /// </summary>
    public bool invertMatrix() {
      return invertMatrix(new MathMat3(this));
    }

    /// <summary>
    /// Sets this = leftSide * rightSide. Each output entry is written while the inputs are still
    /// being read, so neither argument may be this instance; the one-argument overload handles the
    /// in-place case.
    /// </summary>
    public void multiplyMatrix(MathMat3 leftSide, MathMat3 rightSide) {
      // Column 0
      matrix[0] = (leftSide.matrix[0] * rightSide.matrix[0]) + (leftSide.matrix[3] * rightSide.matrix[1]) + (leftSide.matrix[6] * rightSide.matrix[2]);
      matrix[3] = (leftSide.matrix[0] * rightSide.matrix[3]) + (leftSide.matrix[3] * rightSide.matrix[4]) + (leftSide.matrix[6] * rightSide.matrix[5]);
      matrix[6] = (leftSide.matrix[0] * rightSide.matrix[6]) + (leftSide.matrix[3] * rightSide.matrix[7]) + (leftSide.matrix[6] * rightSide.matrix[8]);
      // Column 1
      matrix[1] = (leftSide.matrix[1] * rightSide.matrix[0]) + (leftSide.matrix[4] * rightSide.matrix[1]) + (leftSide.matrix[7] * rightSide.matrix[2]);
      matrix[4] = (leftSide.matrix[1] * rightSide.matrix[3]) + (leftSide.matrix[4] * rightSide.matrix[4]) + (leftSide.matrix[7] * rightSide.matrix[5]);
      matrix[7] = (leftSide.matrix[1] * rightSide.matrix[6]) + (leftSide.matrix[4] * rightSide.matrix[7]) + (leftSide.matrix[7] * rightSide.matrix[8]);
      // Column 2
      matrix[2] = (leftSide.matrix[2] * rightSide.matrix[0]) + (leftSide.matrix[5] * rightSide.matrix[1]) + (leftSide.matrix[8] * rightSide.matrix[2]);
      matrix[5] = (leftSide.matrix[2] * rightSide.matrix[3]) + (leftSide.matrix[5] * rightSide.matrix[4]) + (leftSide.matrix[8] * rightSide.matrix[5]);
      matrix[8] = (leftSide.matrix[2] * rightSide.matrix[6]) + (leftSide.matrix[5] * rightSide.matrix[7]) + (leftSide.matrix[8] * rightSide.matrix[8]);
    }

    public void multiplyMatrix(MathMat3 withMatrix) {
      // Snapshot of the left operand; the v locals keep the original entries while the output
      // overwrites them.
      var copiedMatrix = new double[9];
      for (var i = 0; i < 9; i++) {
        copiedMatrix[i] = matrix[i];
      }
      var v00 = copiedMatrix[0];
      var v10 = copiedMatrix[3];
      var v20 = copiedMatrix[6];
      var v01 = copiedMatrix[1];
      var v11 = copiedMatrix[4];
      var v21 = copiedMatrix[7];
      var v02 = copiedMatrix[2];
      var v12 = copiedMatrix[5];
      var v22 = copiedMatrix[8];
      // If the right operand is this instance, its entries would change mid-computation; a copy
      // keeps it fixed, so squaring the matrix works.
      if (withMatrix == this) {
        withMatrix = new MathMat3(this);
      }

      // Column 0
      matrix[0] = (v00 * withMatrix.matrix[0]) + (v10 * withMatrix.matrix[1]) + (v20 * withMatrix.matrix[2]);
      matrix[3] = (v00 * withMatrix.matrix[3]) + (v10 * withMatrix.matrix[4]) + (v20 * withMatrix.matrix[5]);
      matrix[6] = (v00 * withMatrix.matrix[6]) + (v10 * withMatrix.matrix[7]) + (v20 * withMatrix.matrix[8]);
      // Column 1
      matrix[1] = (v01 * withMatrix.matrix[0]) + (v11 * withMatrix.matrix[1]) + (v21 * withMatrix.matrix[2]);
      matrix[4] = (v01 * withMatrix.matrix[3]) + (v11 * withMatrix.matrix[4]) + (v21 * withMatrix.matrix[5]);
      matrix[7] = (v01 * withMatrix.matrix[6]) + (v11 * withMatrix.matrix[7]) + (v21 * withMatrix.matrix[8]);
      // Column 2
      matrix[2] = (v02 * withMatrix.matrix[0]) + (v12 * withMatrix.matrix[1]) + (v22 * withMatrix.matrix[2]);
      matrix[5] = (v02 * withMatrix.matrix[3]) + (v12 * withMatrix.matrix[4]) + (v22 * withMatrix.matrix[5]);
      matrix[8] = (v02 * withMatrix.matrix[6]) + (v12 * withMatrix.matrix[7]) + (v22 * withMatrix.matrix[8]);
    }

    /// <summary>
    /// Sets out = M * in. x and y wait in locals, and z is computed before any field of out is
    /// written, so out and in may be the same object, which the one-argument overload relies on.
    /// </summary>
    public void multiplyVector3(MathVec3 outVector, MathVec3 inVector) {
      var x = (matrix[0] * inVector.x) + (matrix[3] * inVector.y) + (matrix[6] * inVector.z);
      var y = (matrix[1] * inVector.x) + (matrix[4] * inVector.y) + (matrix[7] * inVector.z);
      outVector.z = (matrix[2] * inVector.x) + (matrix[5] * inVector.y) + (matrix[8] * inVector.z);
      outVector.x = x;
      outVector.y = y;
    }

    public void multiplyVector3(MathVec3 vector) {
      multiplyVector3(vector, vector);
    }

    public void multiplyVector2(MathVec2 outVector, MathVec2 inVector) {
      // Treats the 2D vector as (x, y, 1): indices 6 and 7 add the translation, and the third row
      // is ignored with no perspective divide. After createTranslateMatrix(3, 4), the point (1, 1)
      // becomes (4, 5).
      var x = (matrix[0] * inVector.x) + (matrix[3] * inVector.y) + matrix[6];
      outVector.y = (matrix[1] * inVector.x) + (matrix[4] * inVector.y) + matrix[7];
      outVector.x = x;
    }

    public void multiplyVector2(MathVec2 vector) {
      multiplyVector2(vector, vector);
    }

    /// <summary>
    /// Sets M = M * T: only indices 6-8 change, gaining originX times column 0 and originY times
    /// column 1, so the offset is taken in the matrix's local frame. On a matrix that scales by 2,
    /// translateMatrix(1, 0) adds 2 to index 6.
    /// </summary>
    public void translateMatrix(double originX, double originY) {
      matrix[6] += (matrix[0] * originX) + (matrix[3] * originY);
      matrix[7] += (matrix[1] * originX) + (matrix[4] * originY);
      matrix[8] += (matrix[2] * originX) + (matrix[5] * originY);
    }

    /// <summary>
    /// Sets M = T * M: adds originX times the row at 2,5,8 to the row at 0,3,6, and originY times
    /// it to the row at 1,4,7. When that row is (0,0,1), only indices 6 and 7 gain the offsets.
    /// </summary>
    public void preTranslate(double originX, double originY) {
      matrix[0] += originX * matrix[2];
      matrix[3] += originX * matrix[5];
      matrix[6] += originX * matrix[8];
      matrix[1] += originY * matrix[2];
      matrix[4] += originY * matrix[5];
      matrix[7] += originY * matrix[8];
    }

    /// <summary>
    /// Sets M = M * diag(x,y,z), which scales each column.
    /// </summary>
    public void scaleMatrix(double xScale, double yScale, double zScale) {
      matrix[0] *= xScale;
      matrix[1] *= xScale;
      matrix[2] *= xScale;
      matrix[3] *= yScale;
      matrix[4] *= yScale;
      matrix[5] *= yScale;
      matrix[6] *= zScale;
      matrix[7] *= zScale;
      matrix[8] *= zScale;
    }

    /// <summary>
    /// Same as the three-argument form with a zScale of 1; the translation column at 6-8 is left
    /// alone.
    /// </summary>
    public void scaleMatrix(double xScale, double yScale) {
      matrix[0] *= xScale;
      matrix[1] *= xScale;
      matrix[2] *= xScale;
      matrix[3] *= yScale;
      matrix[4] *= yScale;
      matrix[5] *= yScale;
    }

    /// <summary>
    /// Sets M = diag(x,y,1) * M and scales rows 0 and 1, so the translation at 6 and 7 is scaled as
    /// well.
    /// </summary>
    public void preScale(double xScale, double yScale) {
      matrix[0] *= xScale;
      matrix[3] *= xScale;
      matrix[6] *= xScale;
      matrix[1] *= yScale;
      matrix[4] *= yScale;
      matrix[7] *= yScale;
    }

    /// <summary>
    /// Sets M = M * R(q), with v0..v8 laid out as quaternionToMatrix writes them. A non-unit
    /// quaternion yields the rotation scaled by its squared length. Results wait in locals because
    /// each new entry needs the original values.
    /// </summary>
    public void rotateMatrix(MathQuat inQuat) {
      var xx = inQuat.x * inQuat.x;
      var xy = inQuat.x * inQuat.y;
      var xz = inQuat.x * inQuat.z;
      var xw = inQuat.x * inQuat.w;
      var yy = inQuat.y * inQuat.y;
      var yz = inQuat.y * inQuat.z;
      var yw = inQuat.y * inQuat.w;
      var zz = inQuat.z * inQuat.z;
      var zw = inQuat.z * inQuat.w;
      var ww = inQuat.w * inQuat.w;

      var v0 = xx - yy - zz + ww;
      var v3 = 2 * (xy - zw);
      var v6 = 2 * (xz + yw);
      var v1 = 2 * (xy + zw);
      var v4 = -xx + yy - zz + ww;
      var v7 = 2 * (yz - xw);
      var v2 = 2 * (xz - yw);
      var v5 = 2 * (yz + xw);
      var v8 = -xx - yy + zz + ww;

      var m00 = matrix[0] * v0 + matrix[3] * v1 + matrix[6] * v2;
      var m01 = matrix[0] * v3 + matrix[3] * v4 + matrix[6] * v5;
      var m02 = matrix[0] * v6 + matrix[3] * v7 + matrix[6] * v8;
      var m10 = matrix[1] * v0 + matrix[4] * v1 + matrix[7] * v2;
      var m11 = matrix[1] * v3 + matrix[4] * v4 + matrix[7] * v5;
      var m12 = matrix[1] * v6 + matrix[4] * v7 + matrix[7] * v8;
      var m20 = matrix[2] * v0 + matrix[5] * v1 + matrix[8] * v2;
      var m21 = matrix[2] * v3 + matrix[5] * v4 + matrix[8] * v5;
      var m22 = matrix[2] * v6 + matrix[5] * v7 + matrix[8] * v8;

      matrix[0] = m00;
      matrix[1] = m10;
      matrix[2] = m20;
      matrix[3] = m01;
      matrix[4] = m11;
      matrix[5] = m21;
      matrix[6] = m02;
      matrix[7] = m12;
      matrix[8] = m22;
    }

    /// <summary>
    /// The angle is in degrees, and v0..v8 form the axis-angle rotation also built by
    /// createRotateMatrixRadian. The axis is not normalized, so it must have unit length for a pure
    /// rotation. The product is M * R.
    /// </summary>
    public void rotateMatrix(double angle, double axisX, double axisY, double axisZ) {
      angle *= kMathDegreesToRadian;
      var s = Math.Sin(angle);
      var c = Math.Cos(angle);
      var t = 1 - c;
      var bx = t * axisX;
      var by = t * axisY;
      var bz = t * axisZ;
      var qsz = s * axisZ;
      var qsy = s * axisY;
      var qsx = s * axisX;

      var v0 = (bx * axisX) + c;
      var v1 = (bx * axisY) + qsz;
      var v2 = (bx * axisZ) - qsy;
      var v3 = (bx * axisY) - qsz;
      var v4 = (by * axisY) + c;
      var v5 = (by * axisZ) + qsx;
      var v6 = (bx * axisZ) + qsy;
      var v7 = (by * axisZ) - qsx;
      var v8 = (bz * axisZ) + c;

      var m00 = matrix[0] * v0 + matrix[3] * v1 + matrix[6] * v2;
      var m01 = matrix[0] * v3 + matrix[3] * v4 + matrix[6] * v5;
      var m02 = matrix[0] * v6 + matrix[3] * v7 + matrix[6] * v8;
      var m10 = matrix[1] * v0 + matrix[4] * v1 + matrix[7] * v2;
      var m11 = matrix[1] * v3 + matrix[4] * v4 + matrix[7] * v5;
      var m12 = matrix[1] * v6 + matrix[4] * v7 + matrix[7] * v8;
      var m20 = matrix[2] * v0 + matrix[5] * v1 + matrix[8] * v2;
      var m21 = matrix[2] * v3 + matrix[5] * v4 + matrix[8] * v5;
      var m22 = matrix[2] * v6 + matrix[5] * v7 + matrix[8] * v8;

      matrix[0] = m00;
      matrix[1] = m10;
      matrix[2] = m20;
      matrix[3] = m01;
      matrix[4] = m11;
      matrix[5] = m21;
      matrix[6] = m02;
      matrix[7] = m12;
      matrix[8] = m22;
    }

    // only the z axis
    public void rotateMatrix(double angle) {
      // Sets M = M * Rz: the new column 0 is cos*col0 + sin*col1, and the new column 1 is cos*col1
      // - sin*col0. Indices 6-8 are untouched, so the 2D translation is kept.
      angle *= kMathDegreesToRadian;
      var sinAngle = Math.Sin(angle);
      var cosAngle = Math.Cos(angle);

      var m00 = matrix[0] * cosAngle + matrix[3] * sinAngle;
      var m10 = matrix[0] * -sinAngle + matrix[3] * cosAngle;
      var m01 = matrix[1] * cosAngle + matrix[4] * sinAngle;
      var m11 = matrix[1] * -sinAngle + matrix[4] * cosAngle;
      var m02 = matrix[2] * cosAngle + matrix[5] * sinAngle;
      var m12 = matrix[2] * -sinAngle + matrix[5] * cosAngle;

      matrix[0] = m00;
      matrix[1] = m01;
      matrix[2] = m02;
      matrix[3] = m10;
      matrix[4] = m11;
      matrix[5] = m12;
    }

    /// <summary>
    /// Builds the same R as the four-argument rotateMatrix but forms R * M, so the rotation acts
    /// after the existing transform.
    /// </summary>
    public void preRotateMatrix(double angle, double axisX, double axisY, double axisZ) {
      angle *= kMathDegreesToRadian;
      var s = Math.Sin(angle);
      var c = Math.Cos(angle);
      var t = 1 - c;
      var bx = t * axisX;
      var by = t * axisY;
      var bz = t * axisZ;
      var qsz = s * axisZ;
      var qsy = s * axisY;
      var qsx = s * axisX;

      var v0 = (bx * axisX) + c;
      var v1 = (bx * axisY) + qsz;
      var v2 = (bx * axisZ) - qsy;
      var v3 = (bx * axisY) - qsz;
      var v4 = (by * axisY) + c;
      var v5 = (by * axisZ) + qsx;
      var v6 = (bx * axisZ) + qsy;
      var v7 = (by * axisZ) - qsx;
      var v8 = (bz * axisZ) + c;

      var m00 = v0 * matrix[0] + v3 * matrix[1] + v6 * matrix[2];
      var m10 = v0 * matrix[3] + v3 * matrix[4] + v6 * matrix[5];
      var m20 = v0 * matrix[6] + v3 * matrix[7] + v6 * matrix[8];
      var m01 = v1 * matrix[0] + v4 * matrix[1] + v7 * matrix[2];
      var m11 = v1 * matrix[3] + v4 * matrix[4] + v7 * matrix[5];
      var m21 = v1 * matrix[6] + v4 * matrix[7] + v7 * matrix[8];
      var m02 = v2 * matrix[0] + v5 * matrix[1] + v8 * matrix[2];
      var m12 = v2 * matrix[3] + v5 * matrix[4] + v8 * matrix[5];
      var m22 = v2 * matrix[6] + v5 * matrix[7] + v8 * matrix[8];

      matrix[0] = m00;
      matrix[1] = m01;
      matrix[2] = m02;
      matrix[3] = m10;
      matrix[4] = m11;
      matrix[5] = m12;
      matrix[6] = m20;
      matrix[7] = m21;
      matrix[8] = m22;
    }

    /// <summary>
    /// Sets M = M * K, with K as createSkewMatrix builds it. v saves each old column-0 entry, which
    /// the column-1 update needs after column 0 has changed; each column-0 update reads column 1
    /// before that column changes.
    /// </summary>
    public void skewMatrix(double skewX, double skewY) {
      var v = matrix[0];
      matrix[0] += matrix[3] * skewY;
      matrix[3] += v * skewX;
      v = matrix[1];
      matrix[1] += matrix[4] * skewY;
      matrix[4] += v * skewX;
      v = matrix[2];
      matrix[2] += matrix[5] * skewY;
      matrix[5] += v * skewX;
    }

    /// <summary>
    /// Row 1 becomes row 2 minus row 1: shift down by half, negate, shift back. For an affine
    /// matrix this flips y about 0.5, so a result y of 0.25 becomes 0.75.
    /// </summary>
    public void preInvertY() {
      matrix[1] -= 0.5 * matrix[2];
      matrix[4] -= 0.5 * matrix[5];
      matrix[7] -= 0.5 * matrix[8];
      matrix[1] = -matrix[1];
      matrix[4] = -matrix[4];
      matrix[7] = -matrix[7];
      matrix[1] += 0.5 * matrix[2];
      matrix[4] += 0.5 * matrix[5];
      matrix[7] += 0.5 * matrix[8];
    }

    /// <summary>
    /// Expects a pure rotation. The branch picks the largest of the trace and the diagonal entries,
    /// which keeps the square-root argument large and the divisor away from zero. Identity gives
    /// trace 3, temp 2, w=1 and x=y=z=0. quaternionToMatrix on the result rebuilds the matrix; q
    /// and -q give the same matrix.
    /// </summary>
    public void quaternionFromMatrix(MathQuat outQuat) {
      // Algorithm in Ken Shoemake's article in 1987 SIGGRAPH course notes
      // article "Quaternion Calculus and Fast Animation".

      var m00 = matrix[0];
      var m01 = matrix[1];
      var m02 = matrix[2];
      var m10 = matrix[3];
      var m11 = matrix[4];
      var m12 = matrix[5];
      var m20 = matrix[6];
      var m21 = matrix[7];
      var m22 = matrix[8];

      double temp;
      var trace = m00 + m11 + m22;
      if (trace > 0) {
        temp = Math.Sqrt(1 + trace);
        var denom = 0.5 / temp;
        outQuat.x = (m12 - m21) * denom;
        outQuat.y = (m20 - m02) * denom;
        outQuat.z = (m01 - m10) * denom;
        outQuat.w = temp * 0.5;
      } else if (m00 >= m11 && m00 >= m22) {
        temp = Math.Sqrt(1 + m00 - m11 - m22);
        var denom = 0.5 / temp;
        outQuat.x = 0.5 * temp;
        outQuat.y = (m01 + m10) * denom;
        outQuat.z = (m02 + m20) * denom;
        outQuat.w = (m12 - m21) * denom;
      } else if (m11 > m22) {
        temp = Math.Sqrt(1 + m11 - m00 - m22);
        var denom = 0.5 / temp;
        outQuat.x = (m10 + m01) * denom;
        outQuat.y = 0.5 * temp;
        outQuat.z = (m21 + m12) * denom;
        outQuat.w = (m20 - m02) * denom;
      } else {
        temp = Math.Sqrt(1 + m22 - m00 - m11);
        var denom = 0.5 / temp;
        outQuat.x = (m20 + m02) * denom;
        outQuat.y = (m21 + m12) * denom;
        outQuat.z = 0.5 * temp;
        outQuat.w = (m01 - m10) * denom;
      }
    }

    /// <summary>
    /// Overwrites all nine entries; the quaternion is not normalized, so only a unit quaternion
    /// gives a pure rotation.
    /// </summary>
    public void quaternionToMatrix(MathQuat inQuat) {
      var xx = inQuat.x * inQuat.x;
      var xy = inQuat.x * inQuat.y;
      var xz = inQuat.x * inQuat.z;
      var xw = inQuat.x * inQuat.w;
      var yy = inQuat.y * inQuat.y;
      var yz = inQuat.y * inQuat.z;
      var yw = inQuat.y * inQuat.w;
      var zz = inQuat.z * inQuat.z;
      var zw = inQuat.z * inQuat.w;
      var ww = inQuat.w * inQuat.w;

      matrix[0] = xx - yy - zz + ww;
      matrix[4] = -xx + yy - zz + ww;
      matrix[8] = -xx - yy + zz + ww;
      matrix[1] = 2 * (xy + zw);
      matrix[3] = 2 * (xy - zw);
      matrix[6] = 2 * (xz + yw);
      matrix[2] = 2 * (xz - yw);
      matrix[5] = 2 * (yz + xw);
      matrix[7] = 2 * (yz - xw);
    }

    /// <summary>
    /// Overwrites all nine entries from radian angles, with no degree conversion; three zero angles
    /// give identity.
    /// </summary>
    public void eulerToMatrix(double phi, double theta, double psi) {
      // phi = roll = x-axis
      // theta = pitch = y-axis
      // psi = yaw = z-axis

      matrix[0] = Math.Cos(theta) * Math.Cos(psi);
      matrix[1] = -Math.Cos(phi) * Math.Sin(psi) + Math.Sin(phi) * Math.Sin(theta) * Math.Cos(psi);
      matrix[2] = Math.Sin(phi) * Math.Sin(psi) + Math.Cos(phi) * Math.Sin(theta) * Math.Cos(psi);
      matrix[3] = Math.Cos(theta) * Math.Sin(psi);
      matrix[4] = Math.Cos(phi) * Math.Cos(psi) + Math.Sin(phi) * Math.Sin(theta) * Math.Sin(psi);
      matrix[5] = -Math.Sin(phi) * Math.Cos(psi) + Math.Cos(phi) * Math.Sin(theta) * Math.Sin(psi);
      matrix[6] = -Math.Sin(theta);
      matrix[7] = Math.Sin(phi) * Math.Cos(theta);
      matrix[8] = Math.Cos(phi) * Math.Cos(theta);
    }

    /// <summary>
    /// Splits the matrix into a signed per-column scale and a rotation, assuming it is a rotation
    /// times a diagonal scale. If a column has zero length, scale is still written, rotation
    /// becomes identity and the method returns false.
    /// </summary>
    public bool decompose(MathVec3 scale, MathQuat rotation) {

      // The sign comes from the product of a column's three entries. Any zero entry makes it
      // positive, so the column (-2,0,0) gets a scale of 2. A NaN entry makes Math.Sign throw
      // ArithmeticException.
      var xSign = Math.Sign(matrix[0] * matrix[1] * matrix[2]) < 0 ? -1 : 1;
      var ySign = Math.Sign(matrix[3] * matrix[4] * matrix[5]) < 0 ? -1 : 1;
      var zSign = Math.Sign(matrix[6] * matrix[7] * matrix[8]) < 0 ? -1 : 1;
      // Scale can be negative, from rotation part too
      scale.x = xSign * Math.Sqrt(matrix[0] * matrix[0] + matrix[1] * matrix[1] + matrix[2] * matrix[2]);
      scale.y = ySign * Math.Sqrt(matrix[3] * matrix[3] + matrix[4] * matrix[4] + matrix[5] * matrix[5]);
      scale.z = zSign * Math.Sqrt(matrix[6] * matrix[6] + matrix[7] * matrix[7] + matrix[8] * matrix[8]);

      // Scale can't be 0
      if (scale.x == 0.0 || scale.y == 0.0 || scale.z == 0.0) {
        rotation.loadIdentity();
        return false;
      }
      // Divides each column by its signed scale, so the copy holds unit columns before the
      // quaternion is extracted.
      var copy = new MathMat3();
      copy.matrix[0] = matrix[0] / scale.x;
      copy.matrix[1] = matrix[1] / scale.x;
      copy.matrix[2] = matrix[2] / scale.x;
      copy.matrix[3] = matrix[3] / scale.y;
      copy.matrix[4] = matrix[4] / scale.y;
      copy.matrix[5] = matrix[5] / scale.y;
      copy.matrix[6] = matrix[6] / scale.z;
      copy.matrix[7] = matrix[7] / scale.z;
      copy.matrix[8] = matrix[8] / scale.z;
      copy.quaternionFromMatrix(rotation);
      copy.dispose();
      return true;
    }

    /// <summary>
    /// Writes all nine entries, index 3 twice: identity, with originX and originY at indices 6 and
    /// 7.
    /// </summary>
    public void createTranslateMatrix(double originX, double originY) {
      matrix[6] = originX;
      matrix[7] = originY;
      matrix[0] = 1;
      matrix[3] = 0;
      matrix[4] = 1;
      matrix[8] = 1;
      matrix[1] = 0;
      matrix[2] = 0;
      matrix[3] = 0;
      matrix[5] = 0;
    }

    public void createScaleMatrix(double xScale, double yScale, double zScale) {
      matrix[0] = xScale;
      matrix[4] = yScale;
      matrix[8] = zScale;
      matrix[1] = 0;
      matrix[2] = 0;
      matrix[3] = 0;
      matrix[5] = 0;
      matrix[6] = 0;
      matrix[7] = 0;
    }

    /// <summary>
    /// 2D form: index 8 stays 1, so translation and homogeneous w pass through unchanged.
    /// </summary>
    public void createScaleMatrix(double xScale, double yScale) {
      matrix[0] = xScale;
      matrix[4] = yScale;
      matrix[8] = 1;
      matrix[1] = 0;
      matrix[2] = 0;
      matrix[3] = 0;
      matrix[5] = 0;
      matrix[6] = 0;
      matrix[7] = 0;
    }

    /// <summary>
    /// Radians; the axis must have unit length. Column c holds the image of basis vector c.
    /// </summary>
    public void createRotateMatrixRadian(double angle, double axisX, double axisY, double axisZ) {
      var s = Math.Sin(angle);
      var c = Math.Cos(angle);
      var t = 1 - c;
      var bx = t * axisX;
      var by = t * axisY;
      var bz = t * axisZ;
      var qsz = s * axisZ;
      var qsy = s * axisY;
      var qsx = s * axisX;

      matrix[0] = (bx * axisX) + c;
      matrix[1] = (bx * axisY) + qsz;
      matrix[2] = (bx * axisZ) - qsy;
      matrix[3] = (bx * axisY) - qsz;
      matrix[4] = (by * axisY) + c;
      matrix[5] = (by * axisZ) + qsx;
      matrix[6] = (bx * axisZ) + qsy;
      matrix[7] = (by * axisZ) - qsx;
      matrix[8] = (bz * axisZ) + c;
    }

    /// <summary>
    /// The 2D rotation keeps index 8 at 1 and clears the translation. At pi/2, multiplyVector2 maps
    /// (1, 0) to (0, 1).
    /// </summary>
    public void createRotateMatrixRadian(double angle) {
      var sinAngle = Math.Sin(angle);
      var cosAngle = Math.Cos(angle);

      matrix[0] = cosAngle;
      matrix[1] = sinAngle;
      matrix[2] = 0;
      matrix[3] = -sinAngle;
      matrix[4] = cosAngle;
      matrix[5] = 0;
      matrix[6] = 0;
      matrix[7] = 0;
      matrix[8] = 1;
    }

    public void createRotateMatrix(double angle, double axisX, double axisY, double axisZ) {
      // Converts degrees to radians, then builds the same matrix.
      createRotateMatrixRadian(angle * kMathDegreesToRadian, axisX, axisY, axisZ);
    }

    public void createRotateMatrix(double angle) {
      createRotateMatrixRadian(angle * kMathDegreesToRadian);
    }

    /// <summary>
    /// Gives x' = x + skewX*y and y' = skewY*x + y; the translation is cleared.
    /// </summary>
    public void createSkewMatrix(double skewX, double skewY) {
      matrix[0] = 1;
      matrix[1] = skewY;
      matrix[2] = 0;
      matrix[3] = skewX;
      matrix[4] = 1;
      matrix[5] = 0;
      matrix[6] = 0;
      matrix[7] = 0;
      matrix[8] = 1;
    }

    /// <summary>
    /// Writes the new X, Y and Z basis vectors into the columns at 0-2, 3-5 and 6-8; Z points from
    /// the object toward the camera.
    /// </summary>
    public void createBillboard(MathVec3 objectLocation, MathVec3 cameraLocation, MathVec3 upVector, MathVec3 cameraForwardVector) {
      // Column 2
      var vzx = cameraLocation.x - objectLocation.x;
      var vzy = cameraLocation.y - objectLocation.y;
      var vzz = cameraLocation.z - objectLocation.z;
      var ls = vzx * vzx + vzy * vzy + vzz * vzz;
      /* Handle the special case where the new Z is zero. */
      if (ls < 1e-5) {
        vzx = -cameraForwardVector.x;
        vzy = -cameraForwardVector.y;
        vzz = -cameraForwardVector.z;
      } else {
        /* Normalize the new Z vector. */
        ls = 1 / Math.Sqrt(ls);
        vzx *= ls;
        vzy *= ls;
        vzz *= ls;
      }

      /* Compute the new X unit basis vector as the cross product with the up vector. */
      var vxx = upVector.y * vzz - vzy * upVector.z;
      var vxy = upVector.z * vzx - vzz * upVector.x;
      var vxz = upVector.x * vzy - vzx * upVector.y;
      ls = 1 / Math.Sqrt(vxx * vxx + vxy * vxy + vxz * vxz);
      vxx *= ls;
      vxy *= ls;
      vxz *= ls;

      /* Compute the new Y basis vector as the cross product of the new Z and X. */
      var vyx = vzy * vxz - vxy * vzz;
      var vyy = vzz * vxx - vxz * vzx;
      var vyz = vzx * vxy - vxx * vzy;

      matrix[0] = vxx;
      matrix[1] = vxy;
      matrix[2] = vxz;
      matrix[3] = vyx;
      matrix[4] = vyy;
      matrix[5] = vyz;
      matrix[6] = vzx;
      matrix[7] = vzy;
      matrix[8] = vzz;
    }
  }
}
