/*
 * Stores a 4x4 double matrix in column-major order, with the entry at row r and column c at index
 * c*4+r and the translation in entries 12-14, and does OpenGL-style transform math on it in place.
 * The create... builders overwrite all sixteen entries; createNormalMatrix is the exception and
 * fills a MathMat3 instead. translateMatrix, scaleMatrix, rotateMatrix and skewMatrix multiply
 * onto the current value from the right, while preTranslate and preRotateMatrix multiply from the
 * left, so the order of calls decides which transform acts first on a vector. The inversion and
 * eye-position routines share one set of cofactor formulas, and decompose and mat3FromMat4 share
 * one way of finding signed per-axis scale. project, unProject and unProjectFast move points
 * between object and window coordinates through a viewport array holding x, y, width and height;
 * renderProjectedDepth is the only extra state, written by project and carried by copyMatrix.
 */
using Rendering.Geometry;
using System;

namespace Rendering.Mathe
{
    /// <summary>
    /// Each instance owns its sixteen-entry array; methods that take another MathMat4 only read its
    /// array and write results into this one.
    /// </summary>
    public class MathMat4
    {
        /// <summary>
        /// Multiplying degrees by this gives radians, for example 180 * (PI / 180) = PI; the
        /// degree-based rotate methods use it.
        /// </summary>
        private const double kMathDegreesToRadian = (Math.PI / 180);
        /// <summary>
        /// Column-major layout: entries 0-3 are the first column and 12-14 the translation. A new
        /// instance starts as identity.
        /// </summary>
        public double[] matrix =
        {
            1.0, 0.0, 0.0, 0.0,
            0.0, 1.0, 0.0, 0.0,
            0.0, 0.0, 1.0, 0.0,
            0.0, 0.0, 0.0, 1.0
        };
        /// <summary>
        /// Clip-space z of the most recent project call, taken before the divide by w; project
        /// writes it even when it returns false, and copyMatrix copies it along with the entries.
        /// </summary>
        public double renderProjectedDepth;

        public MathMat4()
        {
            renderProjectedDepth = 0;
        }
        /// <summary>
        /// copyMatrix replaces the zero depth set first with source.renderProjectedDepth, so the
        /// copy matches source in both entries and depth. invertMatrix() uses this constructor to
        /// get a snapshot it can read while writing its own array.
        /// </summary>
        public MathMat4(MathMat4 source)
        {
            renderProjectedDepth = 0;
            copyMatrix(source);
        }
        /// <summary>
        /// Drops the array reference, so any later call that indexes matrix on this instance would
        /// throw a NullReferenceException. decompose calls this on its scratch matrix once the
        /// quaternion has been read out.
        /// </summary>
        public void dispose()
        {
            if (matrix != null)
                matrix = null;
        }

        /// <summary>
        /// Writes all sixteen entries, so it restores identity whatever the matrix held before.
        /// </summary>
        public void loadIdentity()
        {
            matrix[0] = 1.0;
            matrix[5] = 1.0;
            matrix[10] = 1.0;
            matrix[15] = 1.0;

            matrix[1] = 0.0;
            matrix[2] = 0.0;
            matrix[3] = 0.0;
            matrix[4] = 0.0;
            matrix[6] = 0.0;
            matrix[7] = 0.0;
            matrix[8] = 0.0;
            matrix[9] = 0.0;
            matrix[11] = 0.0;
            matrix[12] = 0.0;
            matrix[13] = 0.0;
            matrix[14] = 0.0;
        }

        /// <summary>
        /// Copies from the argument into this instance, whatever the parameter name suggests: all
        /// sixteen entries plus renderProjectedDepth. Passing this instance leaves it unchanged.
        /// </summary>
        public void copyMatrix(MathMat4 target)
        {
            // Both arrays must still be present, so neither instance may have gone through
            // dispose.
            for (int i = 0; i < 16; i++)
            {
                matrix[i] = target.matrix[i];
            }
            renderProjectedDepth = target.renderProjectedDepth;
        }

        /// <summary>
        /// Returns entry 14 of the inverse, the z of the inverse's translation column, without
        /// building the whole inverse. matrix11..14 are the cofactors that invertMatrix places in
        /// entries 0, 4, 8 and 12, and they serve only the determinant, expanded along the first
        /// column (entries 0-3). matrix15 is the cofactor invertMatrix places in entry 14. For a
        /// matrix that only translates by (0,0,-5), matrix15 is 5, det is 1, and the result is 5.
        /// </summary>
        public double getEyeDepth()
        {
            double matrix11 = matrix[5] * matrix[10] * matrix[15] - matrix[5] * matrix[11] * matrix[14] - matrix[9] * matrix[6] * matrix[15] + matrix[9] * matrix[7] * matrix[14] + matrix[13] * matrix[6] * matrix[11] - matrix[13] * matrix[7] * matrix[10];
            double matrix12 = -matrix[4] * matrix[10] * matrix[15] + matrix[4] * matrix[11] * matrix[14] + matrix[8] * matrix[6] * matrix[15] - matrix[8] * matrix[7] * matrix[14] - matrix[12] * matrix[6] * matrix[11] + matrix[12] * matrix[7] * matrix[10];
            double matrix13 = matrix[4] * matrix[9] * matrix[15] - matrix[4] * matrix[11] * matrix[13] - matrix[8] * matrix[5] * matrix[15] + matrix[8] * matrix[7] * matrix[13] + matrix[12] * matrix[5] * matrix[11] - matrix[12] * matrix[7] * matrix[9];
            double matrix14 = -matrix[4] * matrix[9] * matrix[14] + matrix[4] * matrix[10] * matrix[13] + matrix[8] * matrix[5] * matrix[14] - matrix[8] * matrix[6] * matrix[13] - matrix[12] * matrix[5] * matrix[10] + matrix[12] * matrix[6] * matrix[9];
            double matrix15 = -matrix[0] * matrix[5] * matrix[14] + matrix[0] * matrix[6] * matrix[13] + matrix[4] * matrix[1] * matrix[14] - matrix[4] * matrix[2] * matrix[13] - matrix[12] * matrix[1] * matrix[6] + matrix[12] * matrix[2] * matrix[5];

            double det = matrix[0] * matrix11 + matrix[1] * matrix12 + matrix[2] * matrix13 + matrix[3] * matrix14;
            // When the matrix is singular det stays 0, so the result is matrix15 * 0, which is 0
            // for finite input, and no division by zero happens.
            if (det != 0)
                det = 1.0 / det;

            return matrix15 * det;
        }

        /// <summary>
        /// Fills outVector with the inverse's translation column (inverse entries 12, 13, 14),
        /// which for a view matrix is the camera position in world space. matrix14, matrix21 and
        /// matrix22 use the same formulas invertMatrix uses for those three entries; the other
        /// three cofactors exist only for the determinant. A matrix that only translates by (1,2,3)
        /// gives (-1,-2,-3).
        /// </summary>
        public void getEyePosition(MathVec3 outVector)
        {
            double matrix11 = matrix[5] * matrix[10] * matrix[15] - matrix[5] * matrix[11] * matrix[14] - matrix[9] * matrix[6] * matrix[15] + matrix[9] * matrix[7] * matrix[14] + matrix[13] * matrix[6] * matrix[11] - matrix[13] * matrix[7] * matrix[10];
            double matrix12 = -matrix[4] * matrix[10] * matrix[15] + matrix[4] * matrix[11] * matrix[14] + matrix[8] * matrix[6] * matrix[15] - matrix[8] * matrix[7] * matrix[14] - matrix[12] * matrix[6] * matrix[11] + matrix[12] * matrix[7] * matrix[10];
            double matrix13 = matrix[4] * matrix[9] * matrix[15] - matrix[4] * matrix[11] * matrix[13] - matrix[8] * matrix[5] * matrix[15] + matrix[8] * matrix[7] * matrix[13] + matrix[12] * matrix[5] * matrix[11] - matrix[12] * matrix[7] * matrix[9];
            double matrix14 = -matrix[4] * matrix[9] * matrix[14] + matrix[4] * matrix[10] * matrix[13] + matrix[8] * matrix[5] * matrix[14] - matrix[8] * matrix[6] * matrix[13] - matrix[12] * matrix[5] * matrix[10] + matrix[12] * matrix[6] * matrix[9];
            double matrix21 = matrix[0] * matrix[9] * matrix[14] - matrix[0] * matrix[10] * matrix[13] - matrix[8] * matrix[1] * matrix[14] + matrix[8] * matrix[2] * matrix[13] + matrix[12] * matrix[1] * matrix[10] - matrix[12] * matrix[2] * matrix[9];
            double matrix22 = -matrix[0] * matrix[5] * matrix[14] + matrix[0] * matrix[6] * matrix[13] + matrix[4] * matrix[1] * matrix[14] - matrix[4] * matrix[2] * matrix[13] - matrix[12] * matrix[1] * matrix[6] + matrix[12] * matrix[2] * matrix[5];
            double det = matrix[0] * matrix11 + matrix[1] * matrix12 + matrix[2] * matrix13 + matrix[3] * matrix14;
            // With singular input det stays 0, so all three outputs become 0 for finite entries.
            if (det != 0)
                det = 1.0 / det;
            outVector.x = matrix14 * det;
            outVector.y = matrix21 * det;
            outVector.z = matrix22 * det;
        }

        /// <summary>
        /// Transforms the point as an affine point (w = 1, bottom row ignored) through
        /// multiplyVector3, then returns its straight-line distance to eyeLocation using
        /// MathVec3.distance.
        /// </summary>
        public double getDistanceFromEye(MathVec3 eyeLocation, double locX, double locY, double locZ)
        {
            MathVec3 positionVector = new MathVec3(locX, locY, locZ);
            // multiplyVector3 overwrites the vector it is given, so a fresh vector is built from
            // the three coordinates.
            multiplyVector3(positionVector);
            return eyeLocation.distance(positionVector);
        }

        /// <summary>
        /// Distance from eyeLocation to this matrix's translation column, which is where the matrix
        /// places the local origin. A translation of (3,4,0) with the eye at the origin gives 5.
        /// </summary>
        public double getDistanceFromEye(MathVec3 eyeLocation)
        {
            double x = eyeLocation.x - matrix[12];
            double y = eyeLocation.y - matrix[13];
            double z = eyeLocation.z - matrix[14];
            return Math.Sqrt(x * x + y * y + z * z);
        }
        /// <summary>
        /// Transposes in place with six swaps and leaves the diagonal alone. The temporaries keep
        /// entries 1, 2, 3, 6, 7 and 11, whose slots are overwritten before their old values move
        /// to the mirrored slot.
        /// </summary>
        public void transposeMatrix()
        {
            double temp = matrix[1];
            double temp2 = matrix[2];
            double temp3 = matrix[3];
            matrix[1] = matrix[4];
            double temp5 = matrix[6];
            double temp6 = matrix[7];
            matrix[2] = matrix[8];
            matrix[6] = matrix[9];
            double temp7 = matrix[11];
            matrix[3] = matrix[12];
            matrix[7] = matrix[13];
            matrix[11] = matrix[14];
            matrix[4] = temp;
            matrix[8] = temp2;
            matrix[12] = temp3;
            matrix[9] = temp5;
            matrix[13] = temp6;
            matrix[14] = temp7;
        }

        /// <summary>
        /// Sets this to the inverse of target by the adjugate method: each entry gets its cofactor,
        /// already in transposed position, and then everything is divided by the determinant.
        /// target must be a different instance, because this array is written while target's
        /// entries are still being read; to invert in place, use the no-argument overload, which
        /// copies first. On a zero determinant the method returns false and this holds the unscaled
        /// cofactors, not its old values.
        /// </summary>
        public bool invertMatrix(MathMat4 target)
        {

            matrix[0] = target.matrix[5] * target.matrix[10] * target.matrix[15] - target.matrix[5] * target.matrix[11] * target.matrix[14] - target.matrix[9] * target.matrix[6] * target.matrix[15] + target.matrix[9] * target.matrix[7] * target.matrix[14] + target.matrix[13] * target.matrix[6] * target.matrix[11] - target.matrix[13] * target.matrix[7] * target.matrix[10];
            matrix[4] = -target.matrix[4] * target.matrix[10] * target.matrix[15] + target.matrix[4] * target.matrix[11] * target.matrix[14] + target.matrix[8] * target.matrix[6] * target.matrix[15] - target.matrix[8] * target.matrix[7] * target.matrix[14] - target.matrix[12] * target.matrix[6] * target.matrix[11] + target.matrix[12] * target.matrix[7] * target.matrix[10];
            matrix[8] = target.matrix[4] * target.matrix[9] * target.matrix[15] - target.matrix[4] * target.matrix[11] * target.matrix[13] - target.matrix[8] * target.matrix[5] * target.matrix[15] + target.matrix[8] * target.matrix[7] * target.matrix[13] + target.matrix[12] * target.matrix[5] * target.matrix[11] - target.matrix[12] * target.matrix[7] * target.matrix[9];
            matrix[12] = -target.matrix[4] * target.matrix[9] * target.matrix[14] + target.matrix[4] * target.matrix[10] * target.matrix[13] + target.matrix[8] * target.matrix[5] * target.matrix[14] - target.matrix[8] * target.matrix[6] * target.matrix[13] - target.matrix[12] * target.matrix[5] * target.matrix[10] + target.matrix[12] * target.matrix[6] * target.matrix[9];
            matrix[1] = -target.matrix[1] * target.matrix[10] * target.matrix[15] + target.matrix[1] * target.matrix[11] * target.matrix[14] + target.matrix[9] * target.matrix[2] * target.matrix[15] - target.matrix[9] * target.matrix[3] * target.matrix[14] - target.matrix[13] * target.matrix[2] * target.matrix[11] + target.matrix[13] * target.matrix[3] * target.matrix[10];
            matrix[5] = target.matrix[0] * target.matrix[10] * target.matrix[15] - target.matrix[0] * target.matrix[11] * target.matrix[14] - target.matrix[8] * target.matrix[2] * target.matrix[15] + target.matrix[8] * target.matrix[3] * target.matrix[14] + target.matrix[12] * target.matrix[2] * target.matrix[11] - target.matrix[12] * target.matrix[3] * target.matrix[10];
            matrix[9] = -target.matrix[0] * target.matrix[9] * target.matrix[15] + target.matrix[0] * target.matrix[11] * target.matrix[13] + target.matrix[8] * target.matrix[1] * target.matrix[15] - target.matrix[8] * target.matrix[3] * target.matrix[13] - target.matrix[12] * target.matrix[1] * target.matrix[11] + target.matrix[12] * target.matrix[3] * target.matrix[9];
            matrix[13] = target.matrix[0] * target.matrix[9] * target.matrix[14] - target.matrix[0] * target.matrix[10] * target.matrix[13] - target.matrix[8] * target.matrix[1] * target.matrix[14] + target.matrix[8] * target.matrix[2] * target.matrix[13] + target.matrix[12] * target.matrix[1] * target.matrix[10] - target.matrix[12] * target.matrix[2] * target.matrix[9];
            matrix[2] = target.matrix[1] * target.matrix[6] * target.matrix[15] - target.matrix[1] * target.matrix[7] * target.matrix[14] - target.matrix[5] * target.matrix[2] * target.matrix[15] + target.matrix[5] * target.matrix[3] * target.matrix[14] + target.matrix[13] * target.matrix[2] * target.matrix[7] - target.matrix[13] * target.matrix[3] * target.matrix[6];
            matrix[6] = -target.matrix[0] * target.matrix[6] * target.matrix[15] + target.matrix[0] * target.matrix[7] * target.matrix[14] + target.matrix[4] * target.matrix[2] * target.matrix[15] - target.matrix[4] * target.matrix[3] * target.matrix[14] - target.matrix[12] * target.matrix[2] * target.matrix[7] + target.matrix[12] * target.matrix[3] * target.matrix[6];
            matrix[10] = target.matrix[0] * target.matrix[5] * target.matrix[15] - target.matrix[0] * target.matrix[7] * target.matrix[13] - target.matrix[4] * target.matrix[1] * target.matrix[15] + target.matrix[4] * target.matrix[3] * target.matrix[13] + target.matrix[12] * target.matrix[1] * target.matrix[7] - target.matrix[12] * target.matrix[3] * target.matrix[5];
            matrix[14] = -target.matrix[0] * target.matrix[5] * target.matrix[14] + target.matrix[0] * target.matrix[6] * target.matrix[13] + target.matrix[4] * target.matrix[1] * target.matrix[14] - target.matrix[4] * target.matrix[2] * target.matrix[13] - target.matrix[12] * target.matrix[1] * target.matrix[6] + target.matrix[12] * target.matrix[2] * target.matrix[5];
            matrix[3] = -target.matrix[1] * target.matrix[6] * target.matrix[11] + target.matrix[1] * target.matrix[7] * target.matrix[10] + target.matrix[5] * target.matrix[2] * target.matrix[11] - target.matrix[5] * target.matrix[3] * target.matrix[10] - target.matrix[9] * target.matrix[2] * target.matrix[7] + target.matrix[9] * target.matrix[3] * target.matrix[6];
            matrix[7] = target.matrix[0] * target.matrix[6] * target.matrix[11] - target.matrix[0] * target.matrix[7] * target.matrix[10] - target.matrix[4] * target.matrix[2] * target.matrix[11] + target.matrix[4] * target.matrix[3] * target.matrix[10] + target.matrix[8] * target.matrix[2] * target.matrix[7] - target.matrix[8] * target.matrix[3] * target.matrix[6];
            matrix[11] = -target.matrix[0] * target.matrix[5] * target.matrix[11] + target.matrix[0] * target.matrix[7] * target.matrix[9] + target.matrix[4] * target.matrix[1] * target.matrix[11] - target.matrix[4] * target.matrix[3] * target.matrix[9] - target.matrix[8] * target.matrix[1] * target.matrix[7] + target.matrix[8] * target.matrix[3] * target.matrix[5];
            matrix[15] = target.matrix[0] * target.matrix[5] * target.matrix[10] - target.matrix[0] * target.matrix[6] * target.matrix[9] - target.matrix[4] * target.matrix[1] * target.matrix[10] + target.matrix[4] * target.matrix[2] * target.matrix[9] + target.matrix[8] * target.matrix[1] * target.matrix[6] - target.matrix[8] * target.matrix[2] * target.matrix[5];

            // Laplace expansion along target's first column (entries 0-3) against the cofactors
            // just stored in entries 0, 4, 8 and 12. A scale(2,2,2) matrix gives det 8, and its
            // cofactor 4 in entry 0 becomes 4/8 = 0.5.
            double det = target.matrix[0] * matrix[0] + target.matrix[1] * matrix[4] + target.matrix[2] * matrix[8] + target.matrix[3] * matrix[12];
            // Only an exact zero is rejected; a nearly singular matrix still inverts and gives
            // very large entries.
            if (det == 0)
                return false;
            det = 1.0 / det;
            // Dividing the adjugate by the determinant completes the inverse.
            for (int i = 0; i < 16; i++)
                matrix[i] *= det;
            return true;
        }

        /// <summary>
        /// Inverts in place by passing a snapshot copy as the source, because the one-argument form
        /// must not read and write the same array.
        /// </summary>
        public bool invertMatrix() { return invertMatrix(new MathMat4(this)); }
        /// <summary>
        /// Sets this to leftSide * rightSide in column-major terms, so for a column vector the
        /// result applies rightSide first and leftSide second. Output entries are written while
        /// both operands are still being read, so this must be neither leftSide nor rightSide;
        /// unProject writes into a freshly created matrix.
        /// </summary>
        public void multiplyMatrix(MathMat4 leftSide, MathMat4 rightSide)
        {

            // Row 0 of leftSide (entries 0, 4, 8, 12) times each column of rightSide; the later
            // lines repeat this for rows 1 to 3.
            matrix[0] = leftSide.matrix[0] * rightSide.matrix[0] + leftSide.matrix[4] * rightSide.matrix[1] + leftSide.matrix[8] * rightSide.matrix[2] + leftSide.matrix[12] * rightSide.matrix[3];
            matrix[4] = leftSide.matrix[0] * rightSide.matrix[4] + leftSide.matrix[4] * rightSide.matrix[5] + leftSide.matrix[8] * rightSide.matrix[6] + leftSide.matrix[12] * rightSide.matrix[7];
            matrix[8] = leftSide.matrix[0] * rightSide.matrix[8] + leftSide.matrix[4] * rightSide.matrix[9] + leftSide.matrix[8] * rightSide.matrix[10] + leftSide.matrix[12] * rightSide.matrix[11];
            matrix[12] = leftSide.matrix[0] * rightSide.matrix[12] + leftSide.matrix[4] * rightSide.matrix[13] + leftSide.matrix[8] * rightSide.matrix[14] + leftSide.matrix[12] * rightSide.matrix[15];
            matrix[1] = leftSide.matrix[1] * rightSide.matrix[0] + leftSide.matrix[5] * rightSide.matrix[1] + leftSide.matrix[9] * rightSide.matrix[2] + leftSide.matrix[13] * rightSide.matrix[3];
            matrix[5] = leftSide.matrix[1] * rightSide.matrix[4] + leftSide.matrix[5] * rightSide.matrix[5] + leftSide.matrix[9] * rightSide.matrix[6] + leftSide.matrix[13] * rightSide.matrix[7];
            matrix[9] = leftSide.matrix[1] * rightSide.matrix[8] + leftSide.matrix[5] * rightSide.matrix[9] + leftSide.matrix[9] * rightSide.matrix[10] + leftSide.matrix[13] * rightSide.matrix[11];
            matrix[13] = leftSide.matrix[1] * rightSide.matrix[12] + leftSide.matrix[5] * rightSide.matrix[13] + leftSide.matrix[9] * rightSide.matrix[14] + leftSide.matrix[13] * rightSide.matrix[15];
            matrix[2] = leftSide.matrix[2] * rightSide.matrix[0] + leftSide.matrix[6] * rightSide.matrix[1] + leftSide.matrix[10] * rightSide.matrix[2] + leftSide.matrix[14] * rightSide.matrix[3];
            matrix[6] = leftSide.matrix[2] * rightSide.matrix[4] + leftSide.matrix[6] * rightSide.matrix[5] + leftSide.matrix[10] * rightSide.matrix[6] + leftSide.matrix[14] * rightSide.matrix[7];
            matrix[10] = leftSide.matrix[2] * rightSide.matrix[8] + leftSide.matrix[6] * rightSide.matrix[9] + leftSide.matrix[10] * rightSide.matrix[10] + leftSide.matrix[14] * rightSide.matrix[11];
            matrix[14] = leftSide.matrix[2] * rightSide.matrix[12] + leftSide.matrix[6] * rightSide.matrix[13] + leftSide.matrix[10] * rightSide.matrix[14] + leftSide.matrix[14] * rightSide.matrix[15];
            matrix[3] = leftSide.matrix[3] * rightSide.matrix[0] + leftSide.matrix[7] * rightSide.matrix[1] + leftSide.matrix[11] * rightSide.matrix[2] + leftSide.matrix[15] * rightSide.matrix[3];
            matrix[7] = leftSide.matrix[3] * rightSide.matrix[4] + leftSide.matrix[7] * rightSide.matrix[5] + leftSide.matrix[11] * rightSide.matrix[6] + leftSide.matrix[15] * rightSide.matrix[7];
            matrix[11] = leftSide.matrix[3] * rightSide.matrix[8] + leftSide.matrix[7] * rightSide.matrix[9] + leftSide.matrix[11] * rightSide.matrix[10] + leftSide.matrix[15] * rightSide.matrix[11];
            matrix[15] = leftSide.matrix[3] * rightSide.matrix[12] + leftSide.matrix[7] * rightSide.matrix[13] + leftSide.matrix[11] * rightSide.matrix[14] + leftSide.matrix[15] * rightSide.matrix[15];
        }

        /// <summary>
        /// Post-multiplies in place, this = this * withMatrix, so withMatrix acts on a vector
        /// before the old contents of this do. Only this matrix is snapshotted, so withMatrix must
        /// be another instance. Example: with this = translate(5,0,0) and withMatrix =
        /// scale(2,2,2), the point (1,0,0) is scaled to (2,0,0) and then moved to (7,0,0).
        /// </summary>
        public void multiplyMatrix(MathMat4 withMatrix)
        {
            // Snapshot of the left operand, needed because the lines below overwrite matrix entry
            // by entry while later rows still need the old values.
            double[] matrix1 = new double[16];
            for (int i = 0; i < 16; i++)
                matrix1[i] = matrix[i];

            matrix[0] = matrix1[0] * withMatrix.matrix[0] + matrix1[4] * withMatrix.matrix[1] + matrix1[8] * withMatrix.matrix[2] + matrix1[12] * withMatrix.matrix[3];
            matrix[4] = matrix1[0] * withMatrix.matrix[4] + matrix1[4] * withMatrix.matrix[5] + matrix1[8] * withMatrix.matrix[6] + matrix1[12] * withMatrix.matrix[7];
            matrix[8] = matrix1[0] * withMatrix.matrix[8] + matrix1[4] * withMatrix.matrix[9] + matrix1[8] * withMatrix.matrix[10] + matrix1[12] * withMatrix.matrix[11];
            matrix[12] = matrix1[0] * withMatrix.matrix[12] + matrix1[4] * withMatrix.matrix[13] + matrix1[8] * withMatrix.matrix[14] + matrix1[12] * withMatrix.matrix[15];
            matrix[1] = matrix1[1] * withMatrix.matrix[0] + matrix1[5] * withMatrix.matrix[1] + matrix1[9] * withMatrix.matrix[2] + matrix1[13] * withMatrix.matrix[3];
            matrix[5] = matrix1[1] * withMatrix.matrix[4] + matrix1[5] * withMatrix.matrix[5] + matrix1[9] * withMatrix.matrix[6] + matrix1[13] * withMatrix.matrix[7];
            matrix[9] = matrix1[1] * withMatrix.matrix[8] + matrix1[5] * withMatrix.matrix[9] + matrix1[9] * withMatrix.matrix[10] + matrix1[13] * withMatrix.matrix[11];
            matrix[13] = matrix1[1] * withMatrix.matrix[12] + matrix1[5] * withMatrix.matrix[13] + matrix1[9] * withMatrix.matrix[14] + matrix1[13] * withMatrix.matrix[15];
            matrix[2] = matrix1[2] * withMatrix.matrix[0] + matrix1[6] * withMatrix.matrix[1] + matrix1[10] * withMatrix.matrix[2] + matrix1[14] * withMatrix.matrix[3];
            matrix[6] = matrix1[2] * withMatrix.matrix[4] + matrix1[6] * withMatrix.matrix[5] + matrix1[10] * withMatrix.matrix[6] + matrix1[14] * withMatrix.matrix[7];
            matrix[10] = matrix1[2] * withMatrix.matrix[8] + matrix1[6] * withMatrix.matrix[9] + matrix1[10] * withMatrix.matrix[10] + matrix1[14] * withMatrix.matrix[11];
            matrix[14] = matrix1[2] * withMatrix.matrix[12] + matrix1[6] * withMatrix.matrix[13] + matrix1[10] * withMatrix.matrix[14] + matrix1[14] * withMatrix.matrix[15];
            matrix[3] = matrix1[3] * withMatrix.matrix[0] + matrix1[7] * withMatrix.matrix[1] + matrix1[11] * withMatrix.matrix[2] + matrix1[15] * withMatrix.matrix[3];
            matrix[7] = matrix1[3] * withMatrix.matrix[4] + matrix1[7] * withMatrix.matrix[5] + matrix1[11] * withMatrix.matrix[6] + matrix1[15] * withMatrix.matrix[7];
            matrix[11] = matrix1[3] * withMatrix.matrix[8] + matrix1[7] * withMatrix.matrix[9] + matrix1[11] * withMatrix.matrix[10] + matrix1[15] * withMatrix.matrix[11];
            matrix[15] = matrix1[3] * withMatrix.matrix[12] + matrix1[7] * withMatrix.matrix[13] + matrix1[11] * withMatrix.matrix[14] + matrix1[15] * withMatrix.matrix[15];
        }

        /// <summary>
        /// Sets outVector = this * inVector with all four components and no divide by w. w is
        /// computed from inVector before any output field is set, and x, y and z wait in locals, so
        /// outVector and inVector may be the same object, which is how the one-argument overload
        /// calls it.
        /// </summary>
        public void multiplyVector4(MathVec4 outVector, MathVec4 inVector)
        {
            double vx = matrix[0] * inVector.x + matrix[4] * inVector.y + matrix[8] * inVector.z + matrix[12] * inVector.w;
            double vy = matrix[1] * inVector.x + matrix[5] * inVector.y + matrix[9] * inVector.z + matrix[13] * inVector.w;
            double vz = matrix[2] * inVector.x + matrix[6] * inVector.y + matrix[10] * inVector.z + matrix[14] * inVector.w;
            outVector.w = matrix[3] * inVector.x + matrix[7] * inVector.y + matrix[11] * inVector.z + matrix[15] * inVector.w;
            outVector.x = vx;
            outVector.y = vy;
            outVector.z = vz;
        }

        /// <summary>
        /// In-place form; it depends on the ordering of writes in the two-argument version.
        /// </summary>
        public void multiplyVector4(MathVec4 vector) { multiplyVector4(vector, vector); }

        /// <summary>
        /// Treats inVector as a point with w = 1: the translation column is added, the bottom row
        /// is ignored and no perspective divide happens. x and y wait in locals and z is computed
        /// from inVector before it is stored, so the in-place overload works. A translation of
        /// (1,2,3) maps (0,0,0) to (1,2,3).
        /// </summary>
        public void multiplyVector3(MathVec3 outVector, MathVec3 inVector)
        {
            double vx = matrix[0] * inVector.x + matrix[4] * inVector.y + matrix[8] * inVector.z + matrix[12];
            double vy = matrix[1] * inVector.x + matrix[5] * inVector.y + matrix[9] * inVector.z + matrix[13];
            outVector.z = matrix[2] * inVector.x + matrix[6] * inVector.y + matrix[10] * inVector.z + matrix[14];
            outVector.x = vx;
            outVector.y = vy;
        }

        public void multiplyVector3(MathVec3 vector) { multiplyVector3(vector, vector); }
        /// <summary>
        /// Post-multiplies by a translation (this = this * T), so the offset is in the matrix's
        /// local axes: only column 3 changes, by the first three columns weighted by the offsets.
        /// After scale(2,2,2), translateMatrix(1,0,0) adds 2 to entry 12.
        /// </summary>
        public void translateMatrix(double originX, double originY, double originZ)
        {
            matrix[12] += matrix[0] * originX + matrix[4] * originY + matrix[8] * originZ;
            matrix[13] += matrix[1] * originX + matrix[5] * originY + matrix[9] * originZ;
            matrix[14] += matrix[2] * originX + matrix[6] * originY + matrix[10] * originZ;
            // Entry 15 changes as well when the bottom row is not (0,0,0,1), as in a projection
            // matrix.
            matrix[15] += matrix[3] * originX + matrix[7] * originY + matrix[11] * originZ;
        }

        /// <summary>
        /// Pre-multiplies by a translation (this = T * this), so the offset is in the outer frame:
        /// each of the first three rows gains the bottom row times its offset. For an affine
        /// matrix, whose bottom row is (0,0,0,1), this only adds the offsets to entries 12-14, so
        /// after scale(2,2,2), preTranslate(1,0,0) adds just 1 to entry 12.
        /// </summary>
        public void preTranslate(double originX, double originY, double originZ)
        {
            matrix[0] += originX * matrix[3];
            matrix[4] += originX * matrix[7];
            matrix[8] += originX * matrix[11];
            matrix[12] += originX * matrix[15];
            matrix[1] += originY * matrix[3];
            matrix[5] += originY * matrix[7];
            matrix[9] += originY * matrix[11];
            matrix[13] += originY * matrix[15];
            matrix[2] += originZ * matrix[3];
            matrix[6] += originZ * matrix[7];
            matrix[10] += originZ * matrix[11];
            matrix[14] += originZ * matrix[15];
        }

        /// <summary>
        /// Post-multiplies by a scale: columns 0, 1 and 2 are multiplied by xScale, yScale and
        /// zScale, and the translation column is untouched, so the scale acts in local space before
        /// any existing translation. A zero factor makes the matrix singular, and invertMatrix then
        /// returns false.
        /// </summary>
        public void scaleMatrix(double xScale, double yScale, double zScale)
        {
            matrix[0] *= xScale;
            matrix[1] *= xScale;
            matrix[2] *= xScale;
            matrix[3] *= xScale;
            matrix[4] *= yScale;
            matrix[5] *= yScale;
            matrix[6] *= yScale;
            matrix[7] *= yScale;
            matrix[8] *= zScale;
            matrix[9] *= zScale;
            matrix[10] *= zScale;
            matrix[11] *= zScale;
        }

        /// <summary>
        /// Post-multiplies by the rotation of inQuat. m11..m33 are row-column entries of a 3x3
        /// rotation built with the same formulas as quaternionToMatrix. The quaternion is not
        /// normalized, so one with squared length n gives that rotation scaled by n. Each temp is
        /// one row of this times one column of R, and all twelve are computed before any entry is
        /// written, since every product reads columns 0-2. Column 3 stays unchanged.
        /// </summary>
        public void rotateMatrix(MathQuat inQuat)
        {
            double x2 = inQuat.x * inQuat.x, y2 = inQuat.y * inQuat.y, z2 = inQuat.z * inQuat.z, w2 = inQuat.w * inQuat.w;
            double m11 = x2 - y2 - z2 + w2;
            double m22 = -x2 + y2 - z2 + w2;
            double m33 = -x2 - y2 + z2 + w2;
            double xy = inQuat.x * inQuat.y;
            double zw = inQuat.z * inQuat.w;
            double m12 = 2 * (xy - zw);
            double m21 = 2 * (xy + zw);
            xy = inQuat.x * inQuat.z;
            zw = inQuat.y * inQuat.w;
            double m13 = 2 * (xy + zw);
            double m31 = 2 * (xy - zw);
            xy = inQuat.y * inQuat.z;
            zw = inQuat.x * inQuat.w;
            double m23 = 2 * (xy - zw);
            double m32 = 2 * (xy + zw);
            double temp1 = matrix[0] * m11 + matrix[4] * m21 + matrix[8] * m31;
            double temp2 = matrix[0] * m12 + matrix[4] * m22 + matrix[8] * m32;
            double temp3 = matrix[0] * m13 + matrix[4] * m23 + matrix[8] * m33;
            double temp4 = matrix[1] * m11 + matrix[5] * m21 + matrix[9] * m31;
            double temp5 = matrix[1] * m12 + matrix[5] * m22 + matrix[9] * m32;
            double temp6 = matrix[1] * m13 + matrix[5] * m23 + matrix[9] * m33;
            double temp7 = matrix[2] * m11 + matrix[6] * m21 + matrix[10] * m31;
            double temp8 = matrix[2] * m12 + matrix[6] * m22 + matrix[10] * m32;
            double temp9 = matrix[2] * m13 + matrix[6] * m23 + matrix[10] * m33;
            double temp10 = matrix[3] * m11 + matrix[7] * m21 + matrix[11] * m31;
            double temp11 = matrix[3] * m12 + matrix[7] * m22 + matrix[11] * m32;
            double temp12 = matrix[3] * m13 + matrix[7] * m23 + matrix[11] * m33;
            matrix[0] = temp1;
            matrix[1] = temp4;
            matrix[2] = temp7;
            matrix[3] = temp10;
            matrix[4] = temp2;
            matrix[5] = temp5;
            matrix[6] = temp8;
            matrix[7] = temp11;
            matrix[8] = temp3;
            matrix[9] = temp6;
            matrix[10] = temp9;
            matrix[11] = temp12;
        }

        /// <summary>
        /// Post-multiplies by a rotation of angle degrees about the given axis, using R = c*I +
        /// (1-c)*a*a^T + s*[a]x. The axis is used as given, so it must have unit length for a pure
        /// rotation. Example: 90 degrees about (0,0,1) gives m21 = 1, m12 = -1, m33 = 1 and m11 =
        /// m22 close to 0 (c comes out near 6e-17, not exactly 0), which turns local x toward y.
        /// </summary>
        public void rotateMatrix(double angle, double axisX, double axisY, double axisZ)
        {
            // The conversion changes only the local copy of the parameter.
            angle *= kMathDegreesToRadian;
            double a = Math.Sin(angle);
            double c = Math.Cos(angle);
            double _c = 1.0 - c;
            double temp1 = _c * axisX;
            double temp2 = _c * axisY;
            double temp3 = _c * axisZ;
            double temp4 = a * axisZ;
            double temp5 = a * axisY;
            double temp6 = a * axisX;
            double m11 = temp1 * axisX + c;
            double m21 = temp1 * axisY + temp4;
            double m31 = temp1 * axisZ - temp5;
            double m12 = temp1 * axisY - temp4;
            double m22 = temp2 * axisY + c;
            double m32 = temp2 * axisZ + temp6;
            double m13 = temp1 * axisZ + temp5;
            double m23 = temp2 * axisZ - temp6;
            double m33 = temp3 * axisZ + c;
            // These are the same row-times-column products as rotateMatrix(MathQuat), and all
            // twelve are computed before any entry of columns 0-2 is written.
            double temp7 = matrix[0] * m11 + matrix[4] * m21 + matrix[8] * m31;
            double temp8 = matrix[0] * m12 + matrix[4] * m22 + matrix[8] * m32;
            double temp9 = matrix[0] * m13 + matrix[4] * m23 + matrix[8] * m33;
            double temp10 = matrix[1] * m11 + matrix[5] * m21 + matrix[9] * m31;
            double temp11 = matrix[1] * m12 + matrix[5] * m22 + matrix[9] * m32;
            double temp12 = matrix[1] * m13 + matrix[5] * m23 + matrix[9] * m33;
            double temp13 = matrix[2] * m11 + matrix[6] * m21 + matrix[10] * m31;
            double temp14 = matrix[2] * m12 + matrix[6] * m22 + matrix[10] * m32;
            double temp15 = matrix[2] * m13 + matrix[6] * m23 + matrix[10] * m33;
            double temp16 = matrix[3] * m11 + matrix[7] * m21 + matrix[11] * m31;
            double temp17 = matrix[3] * m12 + matrix[7] * m22 + matrix[11] * m32;
            double temp18 = matrix[3] * m13 + matrix[7] * m23 + matrix[11] * m33;
            matrix[0] = temp7;
            matrix[1] = temp10;
            matrix[2] = temp13;
            matrix[3] = temp16;
            matrix[4] = temp8;
            matrix[5] = temp11;
            matrix[6] = temp14;
            matrix[7] = temp17;
            matrix[8] = temp9;
            matrix[9] = temp12;
            matrix[10] = temp15;
            matrix[11] = temp18;
        }

        /// <summary>
        /// Pre-multiplies (this = R * this): in each of the four columns the top three entries are
        /// replaced by R times those entries. The translation column therefore rotates too and the
        /// bottom row stays as it was, so the whole transformed result turns about the outer
        /// frame's origin, whereas rotateMatrix turns the local axes.
        /// </summary>
        public void preRotateMatrix(double angle, double axisX, double axisY, double axisZ)
        {
            angle *= kMathDegreesToRadian;
            double a = Math.Sin(angle);
            double c = Math.Cos(angle);
            double _c = 1.0 - c;
            double temp1 = _c * axisX;
            double temp2 = _c * axisY;
            double temp3 = _c * axisZ;
            double temp4 = a * axisZ;
            double temp5 = a * axisY;
            double temp6 = a * axisX;
            double m11 = temp1 * axisX + c;
            double m21 = temp1 * axisY + temp4;
            double m31 = temp1 * axisZ - temp5;
            double m12 = temp1 * axisY - temp4;
            double m22 = temp2 * axisY + c;
            double m32 = temp2 * axisZ + temp6;
            double m13 = temp1 * axisZ + temp5;
            double m23 = temp2 * axisZ - temp6;
            double m33 = temp3 * axisZ + c;
            // temp7, temp11 and temp15 are R applied to column 0, temp8/12/16 to column 1,
            // temp9/13/17 to column 2, and temp10/14/18 to the translation column.
            double temp7 = m11 * matrix[0] + m12 * matrix[1] + m13 * matrix[2];
            double temp8 = m11 * matrix[4] + m12 * matrix[5] + m13 * matrix[6];
            double temp9 = m11 * matrix[8] + m12 * matrix[9] + m13 * matrix[10];
            double temp10 = m11 * matrix[12] + m12 * matrix[13] + m13 * matrix[14];
            double temp11 = m21 * matrix[0] + m22 * matrix[1] + m23 * matrix[2];
            double temp12 = m21 * matrix[4] + m22 * matrix[5] + m23 * matrix[6];
            double temp13 = m21 * matrix[8] + m22 * matrix[9] + m23 * matrix[10];
            double temp14 = m21 * matrix[12] + m22 * matrix[13] + m23 * matrix[14];
            double temp15 = m31 * matrix[0] + m32 * matrix[1] + m33 * matrix[2];
            double temp16 = m31 * matrix[4] + m32 * matrix[5] + m33 * matrix[6];
            double temp17 = m31 * matrix[8] + m32 * matrix[9] + m33 * matrix[10];
            double temp18 = m31 * matrix[12] + m32 * matrix[13] + m33 * matrix[14];
            matrix[0] = temp7;
            matrix[1] = temp11;
            matrix[2] = temp15;
            matrix[4] = temp8;
            matrix[5] = temp12;
            matrix[6] = temp16;
            matrix[8] = temp9;
            matrix[9] = temp13;
            matrix[10] = temp17;
            matrix[12] = temp10;
            matrix[13] = temp14;
            matrix[14] = temp18;
        }

        /// <summary>
        /// Post-multiplies by the matrix createSkewMatrix builds: column 0 gains column 1 times
        /// skewY, and column 1 gains the old column 0 times skewX. temp0 and temp1 keep each row's
        /// old column-0 value, because that entry is overwritten one line before the column-1
        /// update that needs it. From identity, skewMatrix(0.5, 0) sets entry 4 to 0.5, so x gains
        /// 0.5*y.
        /// </summary>
        public void skewMatrix(double skewX, double skewY)
        {
            double temp0, temp1;
            temp0 = matrix[0];
            matrix[0] += matrix[4] * skewY;
            matrix[4] += temp0 * skewX;
            temp1 = matrix[1];
            matrix[1] += matrix[5] * skewY;
            matrix[5] += temp1 * skewX;
            temp0 = matrix[2];
            matrix[2] += matrix[6] * skewY;
            matrix[6] += temp0 * skewX;
            temp1 = matrix[3];
            matrix[3] += matrix[7] * skewY;
            matrix[7] += temp1 * skewX;
        }

        /// <summary>
        /// Overwrites the whole matrix with the rotation of inQuat and zero translation. The
        /// diagonal uses terms like x²-y²-z²+w², which equal 1-2(y²+z²) only for a unit quaternion;
        /// otherwise the 3x3 block is the rotation scaled by the squared length. Example: (0, 0,
        /// 0.7071, 0.7071) gives entry 1 = 1, entry 4 = -1 and entry 10 = 1, a 90 degree turn about
        /// z.
        /// </summary>
        public void quaternionToMatrix(MathQuat inQuat)
        {
            double xx = inQuat.x * inQuat.x, yy = inQuat.y * inQuat.y, zz = inQuat.z * inQuat.z, ww = inQuat.w * inQuat.w;
            matrix[0] = xx - yy - zz + ww;
            matrix[5] = -xx + yy - zz + ww;
            matrix[10] = -xx - yy + zz + ww;
            double xy = inQuat.x * inQuat.y;
            double zw = inQuat.z * inQuat.w;
            matrix[4] = 2 * (xy - zw);
            matrix[1] = 2 * (xy + zw);
            xy = inQuat.x * inQuat.z;
            zw = inQuat.y * inQuat.w;
            matrix[8] = 2 * (xy + zw);
            matrix[2] = 2 * (xy - zw);
            xy = inQuat.y * inQuat.z;
            zw = inQuat.x * inQuat.w;
            matrix[9] = 2 * (xy - zw);
            matrix[6] = 2 * (xy + zw);
            // Clears the translation and the bottom row except entry 15, so the result is a pure
            // rotation matrix.
            matrix[3] = matrix[7] = matrix[11] = matrix[12] = matrix[13] = matrix[14] = 0.0;
            matrix[15] = 1.0;
        }

        /// <summary>
        /// Builds a rotation about pivot instead of the origin, T(pivot) * R * T(-pivot), so the
        /// translation ends up as pivot - R*pivot. Example: pivot (1,0,0) with a 90 degree turn
        /// about z gives translation (1,-1,0), and the pivot maps onto itself.
        /// </summary>
        public void quaternionToMatrix(MathQuat inQuat, MathVec3 pivot)
        {
            // Leaves zero translation and a bottom row of (0,0,0,1), which makes the two calls
            // below simply add pivot and -R*pivot to entries 12-14.
            quaternionToMatrix(inQuat);
            preTranslate(pivot.x, pivot.y, pivot.z);
            translateMatrix(-pivot.x, -pivot.y, -pivot.z);
        }

        /// <summary>
        /// Writes the unit quaternion of the rotation held in the upper 3x3 block. That block must
        /// be pure rotation without scale; decompose removes the scale before calling this. The
        /// branch chosen makes s the largest of the four components, so the other components are
        /// never divided by a small s. Identity gives trace 3, s = 2, invS = 0.25 and the
        /// quaternion (0,0,0,1). A 180 degree turn about x (diagonal 1,-1,-1) has trace -1, takes
        /// the second branch with s = 2, and gives (1,0,0,0).
        /// </summary>
        public void quaternionFromMatrix(MathQuat outQuat)
        {
            double s, invS;

            // For a unit rotation the trace equals 4w² - 1, so trace > 0 means |w| > 0.5.
            double trace = matrix[0] + matrix[5] + matrix[10];

            if (trace > 0)
            {
                // s = 2w and invS = 1/(4w), which turns each off-diagonal difference (for example
                // m6 - m9 = 4xw) into one component.
                s = Math.Sqrt(1 + trace);
                invS = 0.5 / s;

                outQuat.x = (matrix[6] - matrix[9]) * invS;
                outQuat.y = (matrix[8] - matrix[2]) * invS;
                outQuat.z = (matrix[1] - matrix[4]) * invS;
                outQuat.w = 0.5 * s;
            }
            else if (matrix[0] >= matrix[5] && matrix[0] >= matrix[10])
            {
                // x is the largest component here; 1 + m0 - m5 - m10 equals 4x² for a unit
                // rotation.
                s = Math.Sqrt(1.0 + matrix[0] - matrix[5] - matrix[10]);
                invS = 0.5 / s;

                outQuat.x = 0.5 * s;
                outQuat.y = (matrix[1] + matrix[4]) * invS;
                outQuat.z = (matrix[2] + matrix[8]) * invS;
                outQuat.w = (matrix[6] - matrix[9]) * invS;
            }
            else if (matrix[5] > matrix[10])
            {
                // y is the largest component; because this test is strict, a tie between entries 5
                // and 10 falls to the z branch.
                s = Math.Sqrt(1.0 + matrix[5] - matrix[0] - matrix[10]);
                invS = 0.5 / s;

                outQuat.x = (matrix[4] + matrix[1]) * invS;
                outQuat.y = 0.5 * s;
                outQuat.z = (matrix[9] + matrix[6]) * invS;
                outQuat.w = (matrix[8] - matrix[2]) * invS;
            }
            else
            {
                // z is the largest component; this branch is also reached when entry 5 equals
                // entry 10 and neither is below entry 0... that is, when neither passes the
                // earlier tests.
                s = Math.Sqrt(1.0 + matrix[10] - matrix[0] - matrix[5]);
                invS = 0.5 / s;

                outQuat.x = (matrix[8] + matrix[2]) * invS;
                outQuat.y = (matrix[9] + matrix[6]) * invS;
                outQuat.z = 0.5 * s;
                outQuat.w = (matrix[1] - matrix[4]) * invS;
            }
        }

        /// <summary>
        /// Splits an affine matrix into translation, signed scale per axis, and rotation, assuming
        /// there is no skew. A negative determinant of the upper 3x3 block marks a reflection, which
        /// is given to the x scale; the y and z signs come from the product of all four entries of
        /// their column, which is +1 with a normal bottom row of zeros. Returns false and sets an
        /// identity rotation if any
        /// axis has zero length.
        /// </summary>
        public bool decompose(MathVec3 scale, MathQuat rotation, MathVec3 translation)
        {

            // Translation comes straight from column 3 and is written before the zero-scale check,
            // so it is filled even when the method returns false.
            translation.x = matrix[12];
            translation.y = matrix[13];
            translation.z = matrix[14];

            // For y and z, Math.Sign returns 0 for a zero product, and 0 is not negative, so any
            // zero entry in a column makes that axis count as positive.
            double sx = ((matrix[0] * (matrix[5] * matrix[10] - matrix[9] * matrix[6]) - matrix[1] * (matrix[4] * matrix[10] - matrix[6] * matrix[8]) + matrix[2] * (matrix[4] * matrix[9] - matrix[5] * matrix[8])) < 0) ? -1 : 1;
            // Example: for scale(-2,3,4) the 3x3 determinant is -24, so sx = -1, while sy and sz
            // stay 1 because entries 7 and 11 are 0.
            double sy = (Math.Sign(matrix[4] * matrix[5] * matrix[6] * matrix[7]) < 0) ? -1 : 1;
            double sz = (Math.Sign(matrix[8] * matrix[9] * matrix[10] * matrix[11]) < 0) ? -1 : 1;

            // Each scale is the column length with its sign; in the example, scale becomes (-2, 3,
            // 4). Like translation, these values are written before the check below.
            scale.x = sx * Math.Sqrt(matrix[0] * matrix[0] + matrix[1] * matrix[1] + matrix[2] * matrix[2]);
            scale.y = sy * Math.Sqrt(matrix[4] * matrix[4] + matrix[5] * matrix[5] + matrix[6] * matrix[6]);
            scale.z = sz * Math.Sqrt(matrix[8] * matrix[8] + matrix[9] * matrix[9] + matrix[10] * matrix[10]);

            // A zero-length column would make the divisions below infinite or NaN, so the method
            // stops; scale and translation keep the values just written.
            if (scale.x == 0 || scale.y == 0 || scale.z == 0)
            {
                rotation.loadIdentity();
                return false;
            }

            // Scratch matrix that holds only the rotation: columns 0-2 divided by their signed
            // scale, and translation and bottom row reset, so quaternionFromMatrix sees a pure
            // rotation. In the example, entry 0 becomes -2 / -2 = 1 and the result is the identity
            // quaternion.
            MathMat4 mat = new MathMat4();
            mat.matrix[0] = matrix[0] / scale.x;
            mat.matrix[1] = matrix[1] / scale.x;
            mat.matrix[2] = matrix[2] / scale.x;
            mat.matrix[3] = 0;
            mat.matrix[4] = matrix[4] / scale.y;
            mat.matrix[5] = matrix[5] / scale.y;
            mat.matrix[6] = matrix[6] / scale.y;
            mat.matrix[7] = 0;
            mat.matrix[8] = matrix[8] / scale.z;
            mat.matrix[9] = matrix[9] / scale.z;
            mat.matrix[10] = matrix[10] / scale.z;
            mat.matrix[11] = 0;
            mat.matrix[12] = 0;
            mat.matrix[13] = 0;
            mat.matrix[14] = 0;
            mat.matrix[15] = 1;

            mat.quaternionFromMatrix(rotation);
            // The scratch matrix is not used after this point, so its array is dropped.
            mat.dispose();

            return true;
        }

        /// <summary>
        /// Copies matrix3 entries 0-2, 3-5 and 6-8 into the top three rows of columns 0, 1 and 2,
        /// and resets the translation and bottom row, giving an affine matrix with zero
        /// translation. mat3FromMat4 and createNormalMatrix use the same index mapping.
        /// </summary>
        public void mat3ToMat4(MathMat3 matrix3)
        {
            matrix[0] = matrix3.matrix[0];
            matrix[1] = matrix3.matrix[1];
            matrix[2] = matrix3.matrix[2];
            matrix[3] = 0;
            matrix[4] = matrix3.matrix[3];
            matrix[5] = matrix3.matrix[4];
            matrix[6] = matrix3.matrix[5];
            matrix[7] = 0;
            matrix[8] = matrix3.matrix[6];
            matrix[9] = matrix3.matrix[7];
            matrix[10] = matrix3.matrix[8];
            matrix[11] = 0;
            matrix[12] = 0;
            matrix[13] = 0;
            matrix[14] = 0;
            matrix[15] = 1;
        }

        /// <summary>
        /// Extracts the 3x3 block with its scale removed into matrix3, using the same signed scales
        /// as decompose but producing neither a translation nor a quaternion. If any column has
        /// zero length it calls loadIdentity on matrix3 and returns false. Dividing column 0 by a
        /// negative sx flips it back, so a scale(-2,3,4) matrix yields identity in matrix3.
        /// </summary>
        public bool mat3FromMat4(MathMat3 matrix3)
        {
            double sx = ((matrix[0] * (matrix[5] * matrix[10] - matrix[9] * matrix[6]) - matrix[1] * (matrix[4] * matrix[10] - matrix[6] * matrix[8]) + matrix[2] * (matrix[4] * matrix[9] - matrix[5] * matrix[8])) < 0) ? -1 : 1;
            double sy = (Math.Sign(matrix[4] * matrix[5] * matrix[6] * matrix[7]) < 0) ? -1 : 1;
            double sz = (Math.Sign(matrix[8] * matrix[9] * matrix[10] * matrix[11]) < 0) ? -1 : 1;

            // From here sx, sy and sz hold the signed column lengths; the sign flags are
            // multiplied in rather than kept separately.
            sx *= Math.Sqrt(matrix[0] * matrix[0] + matrix[1] * matrix[1] + matrix[2] * matrix[2]);
            sy *= Math.Sqrt(matrix[4] * matrix[4] + matrix[5] * matrix[5] + matrix[6] * matrix[6]);
            sz *= Math.Sqrt(matrix[8] * matrix[8] + matrix[9] * matrix[9] + matrix[10] * matrix[10]);

            // The test uses the signed lengths, and only an exact zero fails.
            if (sx == 0 || sy == 0 || sz == 0)
            {
                matrix3.loadIdentity();
                return false;
            }

            matrix3.matrix[0] = matrix[0] / sx;
            matrix3.matrix[1] = matrix[1] / sx;
            matrix3.matrix[2] = matrix[2] / sx;
            matrix3.matrix[3] = matrix[4] / sy;
            matrix3.matrix[4] = matrix[5] / sy;
            matrix3.matrix[5] = matrix[6] / sy;
            matrix3.matrix[6] = matrix[8] / sz;
            matrix3.matrix[7] = matrix[9] / sz;
            matrix3.matrix[8] = matrix[10] / sz;

            return true;
        }

        /// <summary>
        /// Overwrites every entry: identity with (originX, originY, originZ) in column 3.
        /// </summary>
        public void createTranslateMatrix(double originX, double originY, double originZ)
        {
            matrix[12] = originX;
            matrix[13] = originY;
            matrix[14] = originZ;
            // Chained assignment that sets all four diagonal entries to 1.0.
            matrix[0] = matrix[5] = matrix[10] = matrix[15] = 1.0;
            matrix[1] = matrix[2] = matrix[3] = matrix[4] = matrix[6] = matrix[7] = matrix[8] = matrix[9] = matrix[11] = 0.0;
        }

        /// <summary>
        /// Overwrites every entry: diagonal (xScale, yScale, zScale, 1) with zeros elsewhere,
        /// including the translation.
        /// </summary>
        public void createScaleMatrix(double xScale, double yScale, double zScale)
        {
            matrix[0] = xScale;
            matrix[5] = yScale;
            matrix[10] = zScale;
            matrix[15] = 1.0;
            matrix[1] = matrix[2] = matrix[3] = matrix[4] = matrix[6] = matrix[7] = matrix[8] = matrix[9] = matrix[11] = matrix[12] = matrix[13] = matrix[14] = 0.0;
        }

        /// <summary>
        /// Rotation by angle radians about the given axis, using the same axis-angle formula as
        /// rotateMatrix but written straight into the entries; the axis must already have unit
        /// length. Translation and bottom row are reset, so this replaces the matrix instead of
        /// composing onto it. Example: PI/2 about (1,0,0) puts 1 in entry 6 and -1 in entry 9,
        /// which turns y toward z.
        /// </summary>
        public void createRotateMatrixRadian(double angle, double axisX, double axisY, double axisZ)
        {
            double a = Math.Sin(angle);
            double c = Math.Cos(angle);
            double _c = 1.0 - c;
            double temp1 = _c * axisX;
            double temp2 = _c * axisY;
            double temp3 = _c * axisZ;
            double temp4 = a * axisZ;
            double temp5 = a * axisY;
            double temp6 = a * axisX;
            matrix[0] = temp1 * axisX + c;
            matrix[1] = temp1 * axisY + temp4;
            matrix[2] = temp1 * axisZ - temp5;
            matrix[3] = 0.0;
            matrix[4] = temp1 * axisY - temp4;
            matrix[5] = temp2 * axisY + c;
            matrix[6] = temp2 * axisZ + temp6;
            matrix[7] = 0.0;
            matrix[8] = temp1 * axisZ + temp5;
            matrix[9] = temp2 * axisZ - temp6;
            matrix[10] = temp3 * axisZ + c;
            matrix[11] = 0.0;
            matrix[12] = 0.0;
            matrix[13] = 0.0;
            matrix[14] = 0.0;
            matrix[15] = 1.0;
        }

        /// <summary>
        /// Degree form of createRotateMatrixRadian: 180 becomes PI before the call.
        /// </summary>
        public void createRotateMatrix(double angle, double axisX, double axisY, double axisZ)
        {
            createRotateMatrixRadian(angle * kMathDegreesToRadian,
             axisX, axisY, axisZ);
        }

        /// <summary>
        /// Overwrites with identity plus skewY in entry 1 (row 1 of column 0) and skewX in entry 4
        /// (row 0 of column 1), so x' = x + skewX*y and y' = y + skewY*x.
        /// </summary>
        public void createSkewMatrix(double skewX, double skewY)
        {
            matrix[0] = 1.0;
            matrix[1] = skewY;
            matrix[2] = 0.0;
            matrix[3] = 0.0;

            matrix[4] = skewX;
            matrix[5] = 1.0;
            matrix[6] = 0.0;
            matrix[7] = 0.0;

            matrix[8] = 0.0;
            matrix[9] = 0.0;
            matrix[10] = 1.0;
            matrix[11] = 0.0;

            matrix[12] = 0.0;
            matrix[13] = 0.0;
            matrix[14] = 0.0;
            matrix[15] = 1.0;
        }

        /// <summary>
        /// Perspective frustum in the OpenGL convention: eye-space z = -zNear maps to NDC z = -1, z
        /// = -zFar maps to +1, and entry 11 = -1 makes clip w equal to -z. Example: zNear 1 and
        /// zFar 3 give entry 10 = -2 and entry 14 = -3, so a point at z = -3 gets clip z 3 and w 3,
        /// which is NDC 1. Equal left/right, bottom/top or near/far divide by zero, which in double
        /// arithmetic gives infinity or NaN instead of an exception.
        /// </summary>
        public void createFrustumMatrix(double left, double right, double bottom,
        double top, double zNear, double zFar)
        {
            // For a symmetric frustum (left = -right) the numerator of entry 8 is zero, so the
            // off-centre shift vanishes.
            matrix[0] = 2 * zNear / (right - left);
            matrix[1] = 0;
            matrix[2] = 0;
            matrix[3] = 0;

            matrix[4] = 0;
            matrix[5] = 2 * zNear / (top - bottom);
            matrix[6] = 0;
            matrix[7] = 0;

            matrix[8] = (right + left) / (right - left);
            matrix[9] = (top + bottom) / (top - bottom);
            matrix[10] = -(zFar + zNear) / (zFar - zNear);
            matrix[11] = -1;

            matrix[12] = 0;
            matrix[13] = 0;
            matrix[14] = -2 * zFar * zNear / (zFar - zNear);
            matrix[15] = 0;
        }

        /// <summary>
        /// Orthographic projection in the OpenGL convention: maps [left,right], [bottom,top] and
        /// eye z in [-zNear,-zFar] to [-1,1], with w staying 1. Example: left 0 and right 800 give
        /// entry 0 = 0.0025 and entry 12 = -1, so x = 800 maps to 1.
        /// </summary>
        public void createOrthoMatrix(double left, double right, double bottom,
        double top, double zNear, double zFar)
        {
            matrix[0] = 2.0 / (right - left);
            matrix[1] = 0.0;
            matrix[2] = 0.0;
            matrix[3] = 0.0;

            matrix[4] = 0.0;
            matrix[5] = 2.0 / (top - bottom);
            matrix[6] = 0.0;
            matrix[7] = 0.0;

            matrix[8] = 0.0;
            matrix[9] = 0.0;
            // With zNear 1 and zFar 3, entry 10 is -1 and entry 14 is -2, so eye z = -1 maps to -1
            // and eye z = -3 maps to 1.
            matrix[10] = -2.0 / (zFar - zNear);
            matrix[11] = 0.0;

            matrix[12] = -(right + left) / (right - left);
            matrix[13] = -(top + bottom) / (top - bottom);
            matrix[14] = -(zFar + zNear) / (zFar - zNear);
            matrix[15] = 1;
        }


        /// <summary>
        /// Maps an object-space point to window coordinates: first through this matrix as
        /// model-view, then through projection, then the divide by w, then the viewport. viewport
        /// holds x, y, width and height. Returns false only when the point lies at eye-space z = 0.
        /// </summary>
        public bool project(double locX, double locY, double locZ, MathMat4 projection, double[] viewport, MathVec3 locScreen)
        {
            // Full four-component model-view transform; v3w multiplies the projection's
            // translation column below.
            double v3x = matrix[0] * locX + matrix[4] * locY + matrix[8] * locZ + matrix[12];
            double v3y = matrix[1] * locX + matrix[5] * locY + matrix[9] * locZ + matrix[13];
            double v3z = matrix[2] * locX + matrix[6] * locY + matrix[10] * locZ + matrix[14];
            double v3w = matrix[3] * locX + matrix[7] * locY + matrix[11] * locZ + matrix[15];

            locX = projection.matrix[0] * v3x + projection.matrix[4] * v3y + projection.matrix[8] * v3z + projection.matrix[12] * v3w;
            locY = projection.matrix[1] * v3x + projection.matrix[5] * v3y + projection.matrix[9] * v3z + projection.matrix[13] * v3w;
            locZ = projection.matrix[2] * v3x + projection.matrix[6] * v3y + projection.matrix[10] * v3z + projection.matrix[14] * v3w;
            // The projection's bottom row is not read. Clip w is taken as minus the eye-space z,
            // which is what the bottom row (0,0,-1,0) of a createFrustumMatrix result gives.
            double locW = -v3z;

            // Example with createFrustumMatrix near 1 and far 3 and a point at eye z = -1: clip z
            // -1 is stored here, w is 1, NDC z is -1 and window z is 0.
            renderProjectedDepth = locZ;

            // Only exact zero is rejected; a point behind the eye (positive eye z) gives a
            // negative w and still projects, with its coordinates flipped by the divide.
            if (locW == 0)
                return false;

            locW = 1.0 / locW;
            locX *= locW;
            locY *= locW;
            locZ *= locW;

            // NDC to pixels: with viewport (0,0,800,600), NDC x 0 lands on 400 and NDC y 1 on 600.
            // Depth maps from -1..1 to 0..1.
            locScreen.x = (locX * 0.5 + 0.5) * viewport[2] + viewport[0];
            locScreen.y = (locY * 0.5 + 0.5) * viewport[3] + viewport[1];
            locScreen.z = (locZ + 1) * 0.5;
            return true;

        }

        /// <summary>
        /// Inverse of project when this already holds the inverse of projection times model-view,
        /// the matrix unProject builds and inverts on each call, so no inversion happens here.
        /// Window x and y go back to NDC through the viewport, winz goes from 0..1 to -1..1, and
        /// the point is divided by the resulting w. Returns false when w comes out as exactly 0.
        /// </summary>
        public bool unProjectFast(double winx, double winy, double winz, double[] viewport, MathVec3 objectCoordinate)
        {
            MathVec4 v = new MathVec4();

            // Pixel to NDC: with viewport (0,0,800,600), winx 400 gives 0 and winx 800 gives 1.
            v.x = (winx - viewport[0]) / viewport[2] * 2.0 - 1.0;
            v.y = (winy - viewport[1]) / viewport[3] * 2.0 - 1.0;
            // Depth back to NDC: winz 0 gives -1, the near plane for a createFrustumMatrix
            // projection, and winz 1 gives +1, the far plane.
            v.z = 2.0 * winz - 1.0;
            v.w = 1.0;

            // In-place transform through the one-argument multiplyVector4.
            multiplyVector4(v);
            if (v.w == 0)
                return false;

            // Perspective divide; when w comes out as 1, as for an affine inverse, the point is
            // left unchanged.
            v.w = 1.0 / v.w;
            objectCoordinate.x = v.x * v.w;
            objectCoordinate.y = v.y * v.w;
            objectCoordinate.z = v.z * v.w;

            return true;
        }

        /// <summary>
        /// Full unprojection: builds projection * this, inverts it, and reverses the viewport and
        /// depth mappings. Returns false if the product is singular or the transformed w is 0. With
        /// a createFrustumMatrix projection, winz 0 and winz 1 for the same pixel give the points
        /// on the near and far planes.
        /// </summary>
        public bool unProject(double winx, double winy, double winz, MathMat4 projection, double[] viewport, MathVec3 objectCoordinate)
        {
            MathMat4 modelProjection = new MathMat4();
            // projection is on the left, so the product applies this matrix first, the same order
            // project uses.
            modelProjection.multiplyMatrix(projection, this);
            // The no-argument invertMatrix copies first, so modelProjection can invert itself; a
            // singular product ends the call here.
            if (!modelProjection.invertMatrix())
                return false;

            MathVec4 v = new MathVec4();

            v.x = (winx - viewport[0]) / viewport[2] * 2.0 - 1.0;
            v.y = (winy - viewport[1]) / viewport[3] * 2.0 - 1.0;
            v.z = 2.0 * winz - 1.0;
            v.w = 1.0;

            modelProjection.multiplyVector4(v);
            if (v.w == 0)
                return false;

            v.w = 1.0 / v.w;
            objectCoordinate.x = v.x * v.w;
            objectCoordinate.y = v.y * v.w;
            objectCoordinate.z = v.z * v.w;

            return true;
        }

        /// <summary>
        /// Fills normalMatrix with the inverse-transpose of the upper 3x3 block, which keeps
        /// normals perpendicular to surfaces under non-uniform scale. Each entry is the cofactor of
        /// the element that mat3ToMat4 maps the same index to, divided by the determinant. Returns
        /// false and leaves normalMatrix untouched when the determinant is exactly 0. Example:
        /// scale(2,4,1) gives det 8 and a diagonal of 0.5, 0.25 and 1.
        /// </summary>
        public bool createNormalMatrix(MathMat3 normalMatrix)
        {
            // Determinant of the upper 3x3 only, expanded along its first column; the translation
            // and bottom row play no part.
            double det = matrix[0] * (matrix[5] * matrix[10] - matrix[9] * matrix[6]) -
            matrix[1] * (matrix[4] * matrix[10] - matrix[6] * matrix[8]) +
            matrix[2] * (matrix[4] * matrix[9] - matrix[5] * matrix[8]);

            if (det == 0)
                return false;

            det = 1.0 / det;
            normalMatrix.matrix[0] = (matrix[5] * matrix[10] - matrix[9] * matrix[6]) * det;
            normalMatrix.matrix[3] = -(matrix[1] * matrix[10] - matrix[2] * matrix[9]) * det;
            normalMatrix.matrix[6] = (matrix[1] * matrix[6] - matrix[2] * matrix[5]) * det;
            normalMatrix.matrix[1] = -(matrix[4] * matrix[10] - matrix[6] * matrix[8]) * det;
            normalMatrix.matrix[4] = (matrix[0] * matrix[10] - matrix[2] * matrix[8]) * det;
            normalMatrix.matrix[7] = -(matrix[0] * matrix[6] - matrix[4] * matrix[2]) * det;
            normalMatrix.matrix[2] = (matrix[4] * matrix[9] - matrix[8] * matrix[5]) * det;
            normalMatrix.matrix[5] = -(matrix[0] * matrix[9] - matrix[8] * matrix[1]) * det;
            normalMatrix.matrix[8] = (matrix[0] * matrix[5] - matrix[4] * matrix[1]) * det;

            return true;
        }

        /// <summary>
        /// View matrix from eye, target and up vector: az points from target toward the eye, ax and
        /// ay complete the basis from the up vector, and the three fill the rows of the 3x3 block
        /// so world directions map onto camera axes. Example: an eye at (0,0,5) looking at the
        /// origin gives az = (0,0,1) and entry 14 = -5.
        /// </summary>
        public void createLookAtMatrix(MathVec3 cameraLocation, MathVec3 cameraTarget, MathVec3 cameraUpVector)
        {
            MathVec3 az = new MathVec3(cameraLocation);
            az.subtract(cameraTarget);
            az.normalize();

            MathVec3 ax = new MathVec3(cameraUpVector);
            ax.cross(az);
            ax.normalize();

            // ay is not normalized: az and ax are unit vectors, and the cross product of two
            // perpendicular unit vectors already has unit length.
            MathVec3 ay = new MathVec3(az);
            ay.cross(ax);

            matrix[0] = ax.x;
            matrix[1] = ay.x;
            matrix[2] = az.x;
            matrix[3] = 0;
            matrix[4] = ax.y;
            matrix[5] = ay.y;
            matrix[6] = az.y;
            matrix[7] = 0;
            matrix[8] = ax.z;
            matrix[9] = ay.z;
            matrix[10] = az.z;
            matrix[11] = 0;
            // Each axis dotted with the eye gives the eye's coordinate along that axis; negating
            // these moves the eye to the origin of view space.
            matrix[12] = -ax.dot(cameraLocation);
            matrix[13] = -ay.dot(cameraLocation);
            matrix[14] = -az.dot(cameraLocation);
            matrix[15] = 1;
        }


        /// <summary>
        /// Reflects across the plane n·p + distance = 0 for a unit normal n: the 3x3 block is I -
        /// 2nn^T and the translation is -2·distance·n. Example: normal (0,1,0) with distance -2,
        /// the plane y = 2, gives entry 5 = -1 and entry 13 = 4, so y = 0 maps to y = 4 and y = 2
        /// stays where it is.
        /// </summary>
        public void createReflection(GeoPlane thePlane)
        {
            // The normal is used as stored; a normal that is not unit length scales the reflection
            // terms.
            double a = thePlane.normal.x, b = thePlane.normal.y, c = thePlane.normal.z;
            double temp1 = -2 * a, temp2 = -2 * b, temp3 = -2 * c;

            matrix[0] = temp1 * a + 1;
            matrix[1] = temp2 * a;
            matrix[2] = temp3 * a;
            matrix[3] = 0;
            matrix[4] = temp1 * b;
            matrix[5] = temp2 * b + 1;
            matrix[6] = temp3 * b;
            matrix[7] = 0;
            matrix[8] = temp1 * c;
            matrix[9] = temp2 * c;
            matrix[10] = temp3 * c + 1;
            matrix[11] = 0;
            matrix[12] = temp1 * thePlane.distance;
            matrix[13] = temp2 * thePlane.distance;
            matrix[14] = temp3 * thePlane.distance;
            matrix[15] = 1;
        }


        /// <summary>
        /// Flattening matrix that moves points along light onto thePlane. light is treated as a
        /// direction with w = 0, so the bottom row is (0,0,0,side) and the divide by w comes later.
        /// Example: plane y = 0 and light (1,1,0) give side 1, and the point (0,1,0) maps to
        /// (-1,0,0), pushed along the light until it meets the plane.
        /// </summary>
        public void createShadow(MathVec3 light, GeoPlane thePlane)
        {
            // side is the plane normal dotted with light. It fills the diagonal and entry 15, so a
            // light parallel to the plane makes it 0 and gives every transformed point w = 0.
            double side = thePlane.normal.x * light.x + thePlane.normal.y * light.y +
            thePlane.normal.z * light.z;
            double a = -thePlane.normal.x, b = -thePlane.normal.y, c = -thePlane.normal.z;
            double d = -thePlane.distance;

            matrix[0] = a * light.x + side;
            matrix[1] = a * light.y;
            matrix[2] = a * light.z;
            matrix[3] = 0;

            matrix[4] = b * light.x;
            matrix[5] = b * light.y + side;
            matrix[6] = b * light.z;
            matrix[7] = 0;

            matrix[8] = c * light.x;
            matrix[9] = c * light.y;
            matrix[10] = c * light.z + side;
            matrix[11] = 0;

            matrix[12] = d * light.x;
            matrix[13] = d * light.y;
            matrix[14] = d * light.z;
            matrix[15] = side;
        }

        /// <summary>
        /// Object-to-world matrix: X, Y, Z and position are stored as columns, whereas
        /// createLookAtMatrix stores its axes as rows. Z is forward itself, X comes from
        /// forward.cross(up), and Y from the two-argument cross of X and forward; all three are
        /// normalized at the end.
        /// </summary>
        public void createWorld(MathVec3 position, MathVec3 forward, MathVec3 up)
        {
            MathVec3 X = new MathVec3(forward);
            X.cross(up);
            // Y is computed from X before X is normalized; Y's own normalize below removes the
            // difference in length.
            MathVec3 Y = new MathVec3(X);
            Y.cross(X, forward);
            MathVec3 Z = new MathVec3(forward);
            X.normalize();
            Y.normalize();
            Z.normalize();
            matrix[0] = X.x;
            matrix[1] = X.y;
            matrix[2] = X.z;
            matrix[3] = 0;
            matrix[4] = Y.x;
            matrix[5] = Y.y;
            matrix[6] = Y.z;
            matrix[7] = 0;
            matrix[8] = Z.x;
            matrix[9] = Z.y;
            matrix[10] = Z.z;
            matrix[11] = 0;
            matrix[12] = position.x;
            matrix[13] = position.y;
            matrix[14] = position.z;
            matrix[15] = 1;
        }

        /// <summary>
        /// Spherical billboard: Z points from the object toward the camera, X = upVector × Z, Y = Z
        /// × X, and the three are stored as columns. The translation is left at zero, so
        /// objectLocation only affects the direction and no position is stored.
        /// </summary>
        public void createBillboard(MathVec3 objectLocation, MathVec3 cameraLocation, MathVec3 upVector, MathVec3 cameraForwardVector)
        {
            double Zx = cameraLocation.x - objectLocation.x, Zy = cameraLocation.y - objectLocation.y, Zz = cameraLocation.z - objectLocation.z;
            double length = Zx * Zx + Zy * Zy + Zz * Zz;
            // The threshold is on squared length, about 0.0032 units of distance. Below it, minus
            // cameraForwardVector becomes Z and is used without normalizing.
            if (length < 0.00001)
            {
                Zx = -cameraForwardVector.x;
                Zy = -cameraForwardVector.y;
                Zz = -cameraForwardVector.z;
            }
            else
            {
                length = 1 / Math.Sqrt(length);
                Zx *= length;
                Zy *= length;
                Zz *= length;
            }

            // X = upVector × Z written out; with up (0,1,0) and Z (0,0,1) it gives (1,0,0).
            double Xx = upVector.y * Zz - Zy * upVector.z;
            double Xy = upVector.z * Zx - Zz * upVector.x;
            double Xz = upVector.x * Zy - Zx * upVector.y;
            // If upVector is parallel to Z the cross product has zero length, 1/sqrt(0) is
            // infinity, and the entries become infinite or NaN.
            length = 1 / Math.Sqrt(Xx * Xx + Xy * Xy + Xz * Xz);

            Xx *= length;
            Xy *= length;
            Xz *= length;

            // Y needs no normalizing, because Z and X are unit vectors and perpendicular.
            double Yx = Zy * Xz - Xy * Zz;
            double Yy = Zz * Xx - Xz * Zx;
            double Yz = Zx * Xy - Xx * Zy;

            matrix[0] = Xx;
            matrix[1] = Xy;
            matrix[2] = Xz;
            matrix[3] = 0;
            matrix[4] = Yx;
            matrix[5] = Yy;
            matrix[6] = Yz;
            matrix[7] = 0;
            matrix[8] = Zx;
            matrix[9] = Zy;
            matrix[10] = Zz;
            matrix[11] = 0;
            matrix[12] = 0;
            matrix[13] = 0;
            matrix[14] = 0;
            matrix[15] = 1;
        }

        /// <summary>
        /// Cylindrical billboard that turns the object only about rotateAxis, which is stored
        /// unchanged as the Y column and therefore must be unit length. X comes from
        /// rotateAxis.cross(targetDirection), Z from that result crossed with rotateAxis, and the
        /// translation is objectLocation.
        /// </summary>
        public void createConstrainedBillboard(MathVec3 objectLocation, MathVec3 cameraLocation, MathVec3 rotateAxis, MathVec3 cameraForwardVector, MathVec3 objectForwardVector)
        {
            MathVec3 targetDirection = new MathVec3(cameraLocation);
            targetDirection.subtract(objectLocation);

            // Squared distance; below 0.0001 (a distance of 0.01) the camera counts as sitting on
            // the object, and the direction comes from cameraForwardVector through invert, or from
            // MathVec3.negZ when none is given.
            double distance = targetDirection.lengthSquared();
            if (distance < 0.0001)
            {
                if (cameraForwardVector != null)
                {
                    targetDirection.invert(cameraForwardVector);
                }
                else
                {
                    targetDirection.copy(MathVec3.negZ);
                }
            }
            else
            {
                // Dividing by the length gives a unit direction.
                targetDirection.divide(Math.Sqrt(distance));
            }

            // When |dot| is above 0.9982547, the direction counts as too close to rotateAxis for
            // the cross product below to give a usable X. The fallbacks try objectForwardVector
            // first, then negZ, or posX when the axis is itself close to negZ.
            double dot = Math.Abs(rotateAxis.dot(targetDirection));
            if (dot > 0.9982547)
            {
                if (objectForwardVector != null)
                {
                    targetDirection.copy(objectForwardVector);
                    dot = Math.Abs(rotateAxis.dot(targetDirection));
                }
                // Reached when no objectForwardVector is given, or when it is also close to the
                // axis; dot is then recomputed against negZ by hand.
                if (dot > 0.9982547)
                {
                    MathVec3 negativeZ = MathVec3.negZ;
                    dot = rotateAxis.x * negativeZ.x + rotateAxis.y * negativeZ.y + rotateAxis.z * negativeZ.z;
                    // If rotateAxis is itself close to negZ, posX is used instead, so the chosen
                    // direction is far from the axis.
                    targetDirection.copy((Math.Abs(dot) > 0.9982547) ? MathVec3.posX : MathVec3.negZ);
                }
            }
            // constrainedAlongAxis is perpendicular to both rotateAxis and the view direction;
            // crossing it back with rotateAxis gives the Z column, the direction toward the camera
            // flattened onto the plane normal to the axis.
            MathVec3 constrainedAlongAxis = new MathVec3(rotateAxis);
            constrainedAlongAxis.cross(targetDirection);
            constrainedAlongAxis.normalize();
            MathVec3 normal = new MathVec3(constrainedAlongAxis);
            normal.cross(rotateAxis);
            normal.normalize();
            // Columns in order: X, rotateAxis as given for Y, then the flattened direction for Z;
            // a rotateAxis that is not unit length leaves a scaled Y column.
            matrix[0] = constrainedAlongAxis.x;
            matrix[1] = constrainedAlongAxis.y;
            matrix[2] = constrainedAlongAxis.z;
            matrix[3] = 0;
            matrix[4] = rotateAxis.x;
            matrix[5] = rotateAxis.y;
            matrix[6] = rotateAxis.z;
            matrix[7] = 0;
            matrix[8] = normal.x;
            matrix[9] = normal.y;
            matrix[10] = normal.z;
            matrix[11] = 0;
            // Unlike createBillboard, this method writes the object position into the translation.
            matrix[12] = objectLocation.x;
            matrix[13] = objectLocation.y;
            matrix[14] = objectLocation.z;
            matrix[15] = 1;
        }
    }
}
