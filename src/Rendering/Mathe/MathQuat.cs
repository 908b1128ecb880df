/*
 * Represents a rotation as a quaternion with public fields x, y, z (vector part) and w (scalar
 * part), which default to the identity (0, 0, 0, 1). The create methods overwrite all four fields
 * from an axis and angle, a pair of directions, a billboard basis, a rotation matrix, or Euler or
 * latitude/longitude angles. Other methods turn the stored rotation back into angles, or apply it
 * to a MathVec3. The arithmetic methods write their result into this instance, computing
 * temporaries first, so an operand may be this instance itself. Most rotation results assume unit
 * length, which normalize restores.
 */
using System;
using System.Globalization;

namespace Rendering.Mathe
{
	/// <summary>
	/// 3D- Quaternion Mathe- Klasse
	/// (x,y,z) ist ein Vektor
	/// w ist ein Skalar
	/// </summary>
	public class MathQuat
	{
		/// <summary>
		/// Together with y, z and w these public fields are the whole state. A rotation built by
		/// create stores axis times sin(half angle) here and cos(half angle) in w.
		/// </summary>
		public double x;
		public double y;
		public double z;
		public double w;

		/// <summary>
		/// These hold 180/π and π/180, the same values as MathUtils.kRadianToDegrees and
		/// kDegreesToRadian, written as literals.
		/// </summary>
		private const double kRadianToDegrees = 57.29577951308232;
		private const double kDegreesToRadian = 0.017453292519943295;

        public MathQuat()
		{
			x = y = z = 0.0;
			w = 1.0;
		}

		/// <summary>
		/// Copies all four components from source, so source must not be null.
		/// </summary>
		public MathQuat(MathQuat source)
		{
			x = source.x;
			y = source.y;
			z = source.z;
			w = source.w;
		}

        public string quatToString()
        {
            // Writes the four components with the invariant culture, separated by single spaces,
            // which is the layout quatFromString splits on.
            return x.ToString(CultureInfo.InvariantCulture) + " " +
                y.ToString(CultureInfo.InvariantCulture) + " " +
                z.ToString(CultureInfo.InvariantCulture) + " " +
                w.ToString(CultureInfo.InvariantCulture);
        }

        public bool quatFromString(string textData)
        {
            // Splitting on single spaces means a doubled, leading or trailing space adds an empty
            // entry, which makes the count check or a parse fail. A null string throws here.
            string[] buffer = textData.Split(' ');
            if (buffer.Length != 4)
            {
                return false;
            }
            if (!double.TryParse(buffer[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double new_x))
            {
                return false;
            }
            if (!double.TryParse(buffer[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double new_y))
            {
                return false;
            }
            if (!double.TryParse(buffer[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double new_z))
            {
                return false;
            }
            if (!double.TryParse(buffer[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double new_w))
            {
                return false;
            }
            // The fields are assigned only after all four values have parsed, so a false return
            // leaves the quaternion unchanged.
            x = new_x;
            y = new_y;
            z = new_z;
            w = new_w;
            return true;
        }

        public void loadIdentity()
		{ //Load identity quat
			x = y = z = 0.0;
			w = 1.0;
		}

		public bool isIdentity()
		{
			// The comparison is exact, so (0, 0, 0, -1) represents the same rotation but is not
			// reported as the identity.
			return x == 0.0 && y == 0.0 && z == 0.0 && w == 1.0;
		}

		public bool isIdentity(double threshold)
		{
			// The bounds are inclusive: a component equal to plus or minus threshold still passes.
			if (x > threshold || x < -threshold)
			{
				return false;
			}
			if (y > threshold || y < -threshold)
			{
				return false;
			}
			if (z > threshold || z < -threshold)
			{
				return false;
			}
			return true;
		}

		public bool isSameAs(MathQuat target)
		{
			// The comparison is exact per component, so a quaternion and its negation compare
			// unequal even though they represent one rotation.
			return x == target.x && y == target.y && z == target.z && w == target.w;
		}

		public bool isSameAs(MathQuat target, double threshold)
		{
			double diff = x - target.x;
			if (diff > threshold || diff < -threshold)
			{
				return false;
			}
			diff = y - target.y;
			if (diff > threshold || diff < -threshold)
			{
				return false;
			}
			diff = z - target.z;
			if (diff > threshold || diff < -threshold)
			{
				return false;
			}

			return true;
		}

		public void copy(MathQuat target)
		{
			x = target.x;
			y = target.y;
			z = target.z;
			w = target.w;
		}

		public void create(double angle, double axisX, double axisY, double axisZ)
		{ //Makes a quat from an axis and angle of rotation, angle in degrees.  x,y,z should be normalized.
			// The degrees are halved and converted in one step. For create(90, 0, 0, 1) the angle
			// becomes 0.7854 rad and sin is 0.7071, giving (0, 0, 0.7071, 0.7071). An axis that is
			// not unit length gives a quaternion that is not unit length.
			angle *= 0.5 * kDegreesToRadian;
			double sinAngle = Math.Sin(angle);
			x = axisX * sinAngle;
			y = axisY * sinAngle;
			z = axisZ * sinAngle;
			w = Math.Cos(angle);
        }

		public void create(double angle, MathVec3 axis)
		{ //Makes a quat from an axis and angle of rotation, angle in degrees.  x,y,z should be normalized.
            angle *= 0.5 * kDegreesToRadian;
			double sinAngle = Math.Sin(angle);
			x = axis.x * sinAngle;
			y = axis.y * sinAngle;
			z = axis.z * sinAngle;
			w = Math.Cos(angle);
        }

		public void createRadian(double angle, double axisX, double axisY, double axisZ)
		{ //Makes a quat from an axis and angle of rotation, angle in radians.  x,y,z should be normalized.
            // Radians only need the halving.
            angle *= 0.5;
			double sinAngle = Math.Sin(angle);
			x = axisX * sinAngle;
			y = axisY * sinAngle;
			z = axisZ * sinAngle;
			w = Math.Cos(angle);
        }

		public void createRadian(double angle, MathVec3 axis)
		{ //Makes a quat from an axis and angle of rotation, angle in radians.  x,y,z should be normalized.
            angle *= 0.5;
			double sinAngle = Math.Sin(angle);
			x = axis.x * sinAngle;
			y = axis.y * sinAngle;
			z = axis.z * sinAngle;
			w = Math.Cos(angle);
        }

		/// <summary>
		/// Builds the shortest rotation taking vec1's direction onto vec2's by the half-way method:
		/// the cross product is the vector part and w is |a||b| + a·b, which is then normalized.
		/// For (1,0,0) to (0,1,0) this gives cross (0,0,1) and w = 1, which normalizes to (0, 0,
		/// 0.7071, 0.7071), a 90 degree turn about z.
		/// </summary>
		public void createFromVectorDelta(MathVec3 vec1, MathVec3 vec2)
		{
			double length1 = vec1.length();
			double length2 = vec2.length();
			// A zero-length vector has no direction, so the identity is used rather than
			// normalizing an all-zero quaternion.
			if (length1 == 0.0 || length2 == 0.0)
			{ //Zero length vector?!
				loadIdentity();
				return;
			}
			x = vec1.y * vec2.z - vec2.y * vec1.z;
			y = vec1.z * vec2.x - vec2.z * vec1.x;
			z = vec1.x * vec2.y - vec2.x * vec1.y;
			w = Math.Sqrt(length1 * length1 * (length2 * length2)) + vec1.x * vec2.x + vec1.y * vec2.y + vec1.z * vec2.z;
			// All four are exactly zero only when the cross product vanishes and a·b equals
			// -|a||b|, that is when the vectors point in opposite directions. The formula then has
			// no axis, so a 180 degree turn about an axis perpendicular to vec1 is made instead.
			if (w == 0.0 && z == 0.0 && y == 0.0 && x == 0.0)
			{ //Vectors are probably identical..
				if (vec1.x != 0.0 || vec1.y != 0.0)
				{
					// The axis (y, -x, 0) divided by the length of vec1's xy part is unit length
					// and perpendicular to vec1.
					double length12 = 1.0 / Math.Sqrt(vec1.x * vec1.x + vec1.y * vec1.y);
					createRadian(MathUtils.kPI, vec1.y * length12, -vec1.x * length12, 0.0);
				}
				else if (vec1.z != 0.0 || vec1.y != 0.0)
				{
					// This branch is reached only when vec1.x and vec1.y are both zero, so the
					// axis becomes (0, -sign(z), 0), which is perpendicular to vec1.
					double length12 = 1.0 / Math.Sqrt(vec1.z * vec1.z + vec1.y * vec1.y);
					createRadian(MathUtils.kPI, vec1.y * length12, -vec1.z * length12, 0.0);
				}
				else
				{
					createRadian(MathUtils.kPI, 1.0, 0.0, 0.0);
				}
				return;
			}
			normalize();
		}

		public void createFromVectorDeltaPosX(double vecX, double vecY, double vecZ)
		{ //the given vector is supposed to be normalized already...
			// Rotates +X onto the given direction. When y and z are both within 1e-5 of zero, the
			// direction lies on the x axis. A negative x then gets a 180 degree turn about y,
			// which avoids normalizing the near-zero quaternion the formula below would give.
			if (vecY < 1e-5 && vecY > -1e-5 && vecZ < 1e-5 && vecZ > -1e-5)
			{
				if (vecX < 0.0)
				{
					createRadian(MathUtils.kPI, 0.0, 1.0, 0.0);
				}
				else
				{
					loadIdentity();
				}
			}
			else
			{
				double len = Math.Sqrt(vecX * vecX + vecY * vecY + vecZ * vecZ);
				if (len == 0.0)
				{ //Zero length vector
					loadIdentity();
					return;
				}
				// The half-way formula with +X as the first vector: (1,0,0) × v is (0, -vz, vy)
				// and w is |v| + vx. For v = (0,1,0) this gives (0, 0, 1, 1), which normalizes to
				// a 90 degree turn about z.
				x = 0.0;
				y = -vecZ;
				z = vecY;
				w = len + vecX;
                normalize();
			}
		}

		public void createFromVectorDeltaPosY(double vecX, double vecY, double vecZ)
		{ //the given vector is supposed to be normalized already...
			// Same scheme for +Y: (0,1,0) × v is (vz, 0, -vx) and w is |v| + vy. A direction on
			// the negative y axis gets a 180 degree turn about z.
			if (vecX < 1e-5 && vecX > -1e-5 && vecZ < 1e-5 && vecZ > -1e-5)
			{
				if (vecY < 0.0)
				{
					createRadian(MathUtils.kPI, 0.0, 0.0, 1.0);
				}
				else
				{
					loadIdentity();
				}
			}
			else
			{
				double len = Math.Sqrt(vecX * vecX + vecY * vecY + vecZ * vecZ);
				if (len == 0.0)
				{ //Zero length vector
					loadIdentity();
					return;
				}
				x = vecZ;
				y = 0.0;
				z = -vecX;
				w = len + vecY;
                normalize();
			}
		}

		public void createFromVectorDeltaPosZ(double vecX, double vecY, double vecZ)
		{ //the given vector is supposed to be normalized already...
			// Same scheme for +Z: (0,0,1) × v is (-vy, vx, 0) and w is |v| + vz. A direction on
			// the negative z axis gets a 180 degree turn about x.
			if (vecX < 1e-5 && vecX > -1e-5 && vecY < 1e-5 && vecY > -1e-5)
			{
				if (vecZ < 0.0)
				{
					createRadian(MathUtils.kPI, 1.0, 0.0, 0.0);
				}
				else
				{
					loadIdentity();
				}
			}
			else
			{
				double len = Math.Sqrt(vecX * vecX + vecY * vecY + vecZ * vecZ);
				if (len == 0.0)
				{ //Zero length vector
					loadIdentity();
					return;
				}
				x = -vecY;
				y = vecX;
				z = 0.0;
				w = len + vecZ;
                normalize();
			}
		}

		public void createFromVectorDeltaNegZ(double vecX, double vecY, double vecZ)
		{ //the given vector is supposed to be normalized already...
			// For -Z, (0,0,-1) × v is (vy, -vx, 0) and w is |v| - vz. So here a direction on the
			// positive z axis is the opposite case and gets the 180 degree turn about x.
			if (vecX < 1e-5 && vecX > -1e-5 && vecY < 1e-5 && vecY > -1e-5)
			{
				if (vecZ > 0.0)
				{
					createRadian(MathUtils.kPI, 1.0, 0.0, 0.0);
				}
				else
				{
					loadIdentity();
				}
			}
			else
			{
				double len = Math.Sqrt(vecX * vecX + vecY * vecY + vecZ * vecZ);
				if (len == 0.0)
				{ //Zero length vector
					loadIdentity();
					return;
				}
				x = vecY;
				y = -vecX;
				z = 0.0;
				w = len - vecZ;
                normalize();
			}
		}

		/// <summary>
		/// Builds the orientation of an object facing the camera. The unit direction to the camera
		/// is the local z axis, up × direction is the local x axis, and direction × x is the local
		/// y axis. That basis is then converted like a rotation matrix.
		/// </summary>
		public void createBillboard(MathVec3 objectPosition, MathVec3 cameraPosition, MathVec3 upVector, MathVec3 cameraForwardVector)
		{
			double vecX = cameraPosition.x - objectPosition.x;
			double vecY = cameraPosition.y - objectPosition.y;
			double vecZ = cameraPosition.z - objectPosition.z;

			double lengthSquared = vecX * vecX + vecY * vecY + vecZ * vecZ;
			// When the squared distance is under 1e-5 (about 0.0032 apart), the reversed camera
			// forward vector replaces the direction. It is used without normalizing, so it should
			// already be unit length.
			if (lengthSquared < 1e-5)
			{ //we are at the same position...
				vecX = -cameraForwardVector.x;
				vecY = -cameraForwardVector.y;
				vecZ = -cameraForwardVector.z;
			}
			else
			{ //normalize...
				lengthSquared = 1.0 / Math.Sqrt(lengthSquared);
				vecX *= lengthSquared;
				vecY *= lengthSquared;
				vecZ *= lengthSquared;
            }
			// The right axis is upVector × direction. If upVector is parallel to the direction,
			// this is zero and the reciprocal below is infinite, so upVector must not point along
			// the line to the camera.
			double xx = upVector.y * vecZ - vecY * upVector.z;
			double yy = upVector.z * vecX - vecZ * upVector.x;
			double zz = upVector.x * vecY - vecX * upVector.y;
			lengthSquared = 1.0 / Math.Sqrt(xx * xx + yy * yy + zz * zz);
			xx *= lengthSquared;
			yy *= lengthSquared;
			zz *= lengthSquared;
			// yx, zy and xz are the x, y and z components of direction × right, the corrected up
			// axis, which is unit length because both factors are unit and perpendicular.
			double yx = vecY * zz - yy * vecZ;
			double zy = vecZ * xx - zz * vecX;
			double xz = vecX * yy - xx * vecY;
			// fwd is the trace of the basis matrix. The branches make the same largest-diagonal
			// choice as createFromRotationMatrix, so the square root argument stays well above
			// zero.
			double fwd = xx + zy + vecZ;
			if (fwd > 0.0)
			{
				double w2 = Math.Sqrt(1.0 + fwd);
				double rec = 0.5 / w2;
				x = (xz - vecY) * rec;
				y = (vecX - zz) * rec;
				z = (yy - yx) * rec;
				w = w2 * 0.5;
			}
			else if (xx >= zy && xx >= vecZ)
			{
				double w2 = Math.Sqrt(1.0 + xx - zy - vecZ);
				double rec = 0.5 / w2;
				x = 0.5 * w2;
				y = (yy + yx) * rec;
				z = (zz + vecX) * rec;
				w = (xz - vecY) * rec;
			}
			else if (zy > vecZ)
			{
				double w2 = Math.Sqrt(1.0 + zy - xx - vecZ);
				double rec = 0.5 / w2;
				x = (yx + yy) * rec;
				y = 0.5 * w2;
				z = (vecY + xz) * rec;
				w = (vecX - zz) * rec;
			}
			else
			{
				double w2 = Math.Sqrt(1.0 + vecZ - xx - zy);
				double rec = 0.5 / w2;
				x = (vecX + zz) * rec;
				y = (vecY + xz) * rec;
				z = 0.5 * w2;
				w = (yy - yx) * rec;
			}
		}

		public void createFromRotationMatrix(MathMat4 matrix)
		{
		    unchecked
		    {
		        // Entries 0, 5 and 10 of matrix.matrix form the diagonal. With a positive trace, w
		        // comes from the square root: the identity matrix has trace 3, so sqr = 2, w = 1,
		        // the divisor is 0.25, and x, y, z are 0.
		        if (matrix.matrix[0] + matrix.matrix[5] + matrix.matrix[10] > 0.0)
		        {
		            double sqr = Math.Sqrt(matrix.matrix[0] + matrix.matrix[5] + matrix.matrix[10] + 1.0);
		            w = sqr * 0.5;
		            sqr = 0.5 / sqr;
		            x = (matrix.matrix[6] - matrix.matrix[9]) * sqr;
		            y = (matrix.matrix[8] - matrix.matrix[2]) * sqr;
		            z = (matrix.matrix[1] - matrix.matrix[4]) * sqr;
		        }
		        else if (matrix.matrix[0] >= matrix.matrix[5]
		                 && matrix.matrix[0] >= matrix.matrix[10])
		        {
		            // Otherwise the component with the largest diagonal entry is taken from the
		            // square root, so 0.5 / sqr never divides by a small value. The other
		            // components come from sums and differences of off-diagonal pairs.
		            double sqr = Math.Sqrt(1.0 + matrix.matrix[0] - matrix.matrix[5] - matrix.matrix[10]);
		            double half = 0.5 / sqr;
		            x = 0.5 * sqr;
		            y = (matrix.matrix[1] + matrix.matrix[4]) * half;
		            z = (matrix.matrix[2] + matrix.matrix[8]) * half;
		            w = (matrix.matrix[6] - matrix.matrix[9]) * half;
		        }
		        else if (matrix.matrix[5] > matrix.matrix[10])
		        {
		            double sqr = Math.Sqrt(1.0 + matrix.matrix[5] - matrix.matrix[0] - matrix.matrix[10]);
		            double half = 0.5 / sqr;
		            x = (matrix.matrix[4] + matrix.matrix[1]) * half;
		            y = 0.5 * sqr;
		            z = (matrix.matrix[9] + matrix.matrix[6]) * half;
		            w = (matrix.matrix[8] - matrix.matrix[2]) * half;
		        }
		        else
		        {
		            double sqr = Math.Sqrt(1.0 + matrix.matrix[10] - matrix.matrix[0] - matrix.matrix[5]);
		            double half = 0.5 / sqr;
		            x = (matrix.matrix[8] + matrix.matrix[2]) * half;
		            y = (matrix.matrix[9] + matrix.matrix[6]) * half;
		            z = 0.5 * sqr;
		            w = (matrix.matrix[1] - matrix.matrix[4]) * half;
		        }
		    }
		}

		public void createFromEuler(double roll, double pitch, double yaw)
		{ //from DirectX Math Library
			// The angles are in radians and are halved for each factor. The result combines a roll
			// about x, a pitch about y and a yaw about z. For example, yaw π/2 alone gives (0, 0,
			// 0.7071, 0.7071).
			roll *= 0.5;
			pitch *= 0.5;
			yaw *= 0.5;
			double c1 = Math.Cos(yaw);
			double s1 = Math.Sin(yaw);
			double c2 = Math.Cos(pitch);
			double s2 = Math.Sin(pitch);
			double c3 = Math.Cos(roll);
			double s3 = Math.Sin(roll);
			x = c1 * c2 * s3 - s1 * s2 * c3;
			y = c1 * s2 * c3 + s1 * c2 * s3;
			z = s1 * c2 * c3 - c1 * s2 * s3;
			w = c1 * c2 * c3 + s1 * s2 * s3;
		}

		public void createFromLatLong(double latitude, double longitude, double orientation, bool anglesInDegrees)
		{ //from DirectX Math Library
			// Compared with createFromEuler, longitude takes the roll slot and latitude the pitch
			// slot, and the x and y outputs are swapped. So latitude turns about x, longitude
			// about y and orientation about z. The .5f literal is exactly 0.5.
			if (anglesInDegrees)
			{
				latitude *= kDegreesToRadian;
				longitude *= kDegreesToRadian;
				orientation *= kDegreesToRadian;
			}
			latitude *= .5f;
			longitude *= .5f;
			orientation *= .5f;
			double c1 = Math.Cos(orientation);
			double s1 = Math.Sin(orientation);
			double c2 = Math.Cos(latitude);
			double s2 = Math.Sin(latitude);
			double c3 = Math.Cos(longitude);
			double s3 = Math.Sin(longitude);
			y = c1 * c2 * s3 - s1 * s2 * c3;
			x = c1 * s2 * c3 + s1 * c2 * s3;
			z = s1 * c2 * c3 - c1 * s2 * s3;
			w = c1 * c2 * c3 + s1 * s2 * s3;
		}

		public void createFromLatLong(MathVec3 latLongOrient, bool anglesInDegrees)
		{
			// Reads latitude, longitude and orientation from x, y and z, the order
			// getLatLongAngles writes them in.
			createFromLatLong(latLongOrient.x, latLongOrient.y, latLongOrient.z, anglesInDegrees);
		}

		/// <summary>
		/// Inverse of createFromEuler for a unit quaternion: euler.x receives roll, y pitch and z
		/// yaw, all in radians. The identity gives atan2(0, 1) = 0 for each.
		/// </summary>
		public void getEulerAngles(MathVec3 euler)
		{
			double sqx = x * x;
			double sqy = y * y;
			double sqz = z * z;
			double tmp = 2.0 * (w * x + y * z);
			double tmpdbl = 1.0 - 2.0 * (sqx + sqy);
			euler.x = Math.Atan2(tmp, tmpdbl);
			//At this point, we normally would just get the asin of the given value of sp and return the correct euler pitch angle, but because of inherent error in the calculations, the value of sp can be above 1.0 or below -1.0 due to the fact that accuracy is lost the closer to the poles we get, so we need to do an additional sanity check, and only do the asin if the value is not outside the relatively safe range of -1 to 1.
			tmp = 2.0 * (w * y - z * x);
			euler.y = Math.Asin(tmp >= 1.0F ? 1.0 : tmp < -1.0 ? -1.0 : tmp);
			tmp = 2.0 * (w * z + x * y);
			tmpdbl = 1.0 - 2.0 * (sqz + sqy);
			euler.z = Math.Atan2(tmp, tmpdbl);
		}

		/// <summary>
		/// Inverse of createFromLatLong: x receives the latitude from a clamped asin, y the
		/// longitude and z the orientation from atan2. They are converted to degrees only when
		/// anglesInDegrees is set.
		/// </summary>
		public void getLatLongAngles(MathVec3 latLongOrient, bool anglesInDegrees)
		{
			double sqx = x * x;
			double sqy = y * y;
			double sqz = z * z;
			double tmp, tmpdbl;
			tmp = 2.0 * (w * y + x * z);
			tmpdbl = 1.0 - 2.0 * (sqy + sqx);
			latLongOrient.y = Math.Atan2(tmp, tmpdbl);
			tmp = 2.0 * (w * x - z * y);
			latLongOrient.x = Math.Asin(tmp >= 1.0 ? 1.0 : tmp < -1.0 ? -1.0 : tmp);
			tmp = 2.0 * (w * z + y * x);
			tmpdbl = 1.0 - 2.0 * (sqz + sqx);
			latLongOrient.z = Math.Atan2(tmp, tmpdbl);
			if (anglesInDegrees)
			{
				latLongOrient.x *= kRadianToDegrees;
				latLongOrient.y *= kRadianToDegrees;
				latLongOrient.z *= kRadianToDegrees;
			}
		}

		public double length()
		{
			return Math.Sqrt(x * x + y * y + z * z + w * w);
		}

        public double lengthSquared()
        {
            return x * x + y * y + z * z + w * w;
        }

        /// <summary>
        /// Stores target scaled to unit length. A zero target gives a reciprocal of infinity, and 0
        /// times infinity makes every component NaN.
        /// </summary>
        public void normalize(MathQuat target)
		{
			double length = 1.0 / Math.Sqrt(target.x * target.x + target.y * target.y + target.z * target.z + target.w * target.w);
			x = target.x * length;
			y = target.y * length;
			z = target.z * length;
			w = target.w * length;
		}

		public void normalize()
        {
            double length = 1.0 / Math.Sqrt(x * x + y * y + z * z + w * w);
            x *= length;
            y *= length;
            z *= length;
            w *= length;
        }

		public void negate(MathQuat target)
		{
			x = -target.x;
			y = -target.y;
			z = -target.z;
			w = -target.w;
		}

		public void negate()
        {
            x = -x;
            y = -y;
            z = -z;
            w = -w;
        }

		/// <summary>
		/// Negating only the vector part reverses the rotation. For a unit quaternion this equals
		/// inverse without the division.
		/// </summary>
		public void conjugate(MathQuat target)
		{
			x = -target.x;
			y = -target.y;
			z = -target.z;
			w = target.w;
		}

		public void conjugate()
        {
            x = -x;
            y = -y;
            z = -z;
        }

		public void inverse(MathQuat target)
		{
			// The conjugate is divided by the squared length, so non-unit input also inverts: (0,
			// 0, 2, 0) has squared length 4 and becomes (0, 0, -0.5, 0).
			double rec = 1.0 / (target.x * target.x + target.y * target.y + target.z * target.z + target.w * target.w);
			x = -target.x * rec;
			y = -target.y * rec;
			z = -target.z * rec;
			w = target.w * rec;
		}

		public void inverse()
        {
            double rec = 1.0 / (x * x + y * y + z * z + w * w);
            x = -x * rec;
            y = -y * rec;
            z = -z * rec;
            w *= rec;
        }

		/// <summary>
		/// For unit quaternions, a value near ±1 means nearly the same rotation. lerp and slerp use
		/// its sign to choose the shorter path.
		/// </summary>
		public double dot(MathQuat target)
		{
			return x * target.x + y * target.y + z * target.z + w * target.w;
		}

        /// <summary>
        /// Builds the axis-angle quaternion q and stores target * q, the order multiply uses. All
        /// results go to locals before any field is written, so target may be this instance, as the
        /// overload below passes.
        /// </summary>
        public void rotateRadian(double angle, double axisX, double axisY, double axisZ, MathQuat target)
        {
            angle *= 0.5;
            double sinAngle = Math.Sin(angle);
            double xx = axisX * sinAngle;
            double yy = axisY * sinAngle;
            double zz = axisZ * sinAngle;
            double netQuat = Math.Cos(angle);

            double newW = target.w * netQuat - (target.x * xx + target.y * yy + target.z * zz);
            double newX = target.x * netQuat + xx * target.w + target.y * zz - target.z * yy;
            double newY = target.y * netQuat + yy * target.w + target.z * xx - target.x * zz;
            double newZ = target.z * netQuat + zz * target.w + target.x * yy - target.y * xx;

            x = newX;
            y = newY;
            z = newZ;
            w = newW;
        }

        public void rotateRadian(double angle, double axisX, double axisY, double axisZ)
		{ 
			rotateRadian(angle, axisX, axisY, axisZ, this);
		}

		public void rotate(double angle, double axisX, double axisY, double axisZ, MathQuat target)
		{
			// Only the degree conversion happens here; the halving is done in rotateRadian.
			rotateRadian(angle * kDegreesToRadian, axisX, axisY, axisZ, target);
		}

        public void rotate(double angle, double axisX, double axisY, double axisZ)
        {
            rotateRadian(angle * kDegreesToRadian, axisX, axisY, axisZ, this);
        }

        /// <summary>
        /// Same as rotateRadian with the factors swapped: stores q * target, which differs from
        /// target * q unless the vector parts are parallel.
        /// </summary>
        public void preRotateRadian(double angle, double axisX, double axisY, double axisZ, MathQuat target)
        {
            angle *= 0.5;
            double sinAngle = Math.Sin(angle);
            double xx = axisX * sinAngle;
            double yy = axisY * sinAngle;
            double zz = axisZ * sinAngle;
            double cosAngle = Math.Cos(angle);
            double newX = xx * target.w + target.x * cosAngle + yy * target.z - target.y * zz;
            double newY = yy * target.w + target.y * cosAngle + zz * target.x - target.z * xx;
            double newZ = zz * target.w + target.z * cosAngle + xx * target.y - target.x * yy;
            double newW = cosAngle * target.w - (xx * target.x + yy * target.y + zz * target.z);
            x = newX;
            y = newY;
            z = newZ;
            w = newW;
        }

        public void preRotateRadian(double angle, double axisX, double axisY, double axisZ)
		{
			preRotateRadian(angle, axisX, axisY, axisZ, this);
		}

		/// <summary>
		/// Computes v' = v + w·t + (q × t) with t = 2(q × v), where q is the vector part; this
		/// matches the full rotation only for a unit quaternion. For q = (0,0,0.7071,0.7071) and v
		/// = (1,0,0): t = (0,1.4142,0), v + w·t = (1,1,0), q × t = (-1,0,0), so the result is
		/// (0,1,0).
		/// </summary>
		public void rotateVector(MathVec3 vec, MathVec3 result)
		{ //An optimized version of: resultVec = [quat]([quat[.inverse()]])
			double cx = y * vec.z - vec.y * z;
			double cy = z * vec.x - vec.z * x;
			double cz = x * vec.y - vec.x * y;
			cx += cx;
			cy += cy;
			cz += cz;
			result.x = vec.x + w * cx;
			result.y = vec.y + w * cy;
			result.z = vec.z + w * cz;
			result.x += y * cz - cy * z;
			result.y += z * cx - cz * x;
			result.z += x * cy - cx * y;
		}

		public void rotateVector(MathVec3 vec)
		{
			// Each vec component is read before the matching result component is overwritten, and
			// the later corrections use only the saved cross product, so rotating in place gives
			// the same result.
			rotateVector(vec, vec);
		}

		public void concatenate(MathQuat leftSide, MathQuat rightSide)
		{ //Order: R = rightSide * leftSide
			// x, y, z go to locals, and w's expression reads only operand fields not yet changed,
			// so this instance may be an operand.
			double tempX = rightSide.x * leftSide.w + leftSide.x * rightSide.w + rightSide.y * leftSide.z - leftSide.y * rightSide.z;
			double tempY = rightSide.y * leftSide.w + leftSide.y * rightSide.w + rightSide.z * leftSide.x - leftSide.z * rightSide.x;
			double tempZ = rightSide.z * leftSide.w + leftSide.z * rightSide.w + rightSide.x * leftSide.y - leftSide.x * rightSide.y;
			w = rightSide.w * leftSide.w - (rightSide.x * leftSide.x + rightSide.y * leftSide.y + rightSide.z * leftSide.z);
			x = tempX;
			y = tempY;
			z = tempZ;
		}

		public void concatenate(MathQuat withQuat)
		{
			// With this as leftSide the result is withQuat * this, whereas multiply(withQuat)
			// gives this * withQuat.
			concatenate(this, withQuat);
		}

		public void multiply(MathQuat leftSide, MathQuat rightSide)
		{ //Order: R = leftSide * rightSide
			double tempX = leftSide.x * rightSide.w + rightSide.x * leftSide.w + leftSide.y * rightSide.z - rightSide.y * leftSide.z;
			double tempY = leftSide.y * rightSide.w + rightSide.y * leftSide.w + leftSide.z * rightSide.x - rightSide.z * leftSide.x;
			double tempZ = leftSide.z * rightSide.w + rightSide.z * leftSide.w + leftSide.x * rightSide.y - rightSide.x * leftSide.y;
			w = leftSide.w * rightSide.w - (leftSide.x * rightSide.x + leftSide.y * rightSide.y + leftSide.z * rightSide.z);
			x = tempX;
			y = tempY;
			z = tempZ;

		}

		public void multiply(MathQuat withQuat)
		{
			multiply(this, withQuat);
		}

		public void divide(MathQuat leftSide, MathQuat rightSide)
		{
			// leftSide is multiplied by the inverse of rightSide, the conjugate over its squared
			// length. Dividing a unit quaternion by itself therefore gives the identity, while a
			// zero rightSide makes every component non-finite.
			double rsRec = 1.0 / (rightSide.x * rightSide.x + rightSide.y * rightSide.y + rightSide.z * rightSide.z + rightSide.w * rightSide.w);
			double rsnx = -rightSide.x * rsRec;
			double rsny = -rightSide.y * rsRec;
			double rsnz = -rightSide.z * rsRec;
			double rsnw = rightSide.w * rsRec;
			double tempX = leftSide.x * rsnw + rsnx * leftSide.w + (leftSide.y * rsnz - leftSide.z * rsny);
			double tempY = leftSide.y * rsnw + rsny * leftSide.w + (leftSide.z * rsnx - leftSide.x * rsnz);
			double tempZ = leftSide.z * rsnw + rsnz * leftSide.w + (leftSide.x * rsny - leftSide.y * rsnx);
			w = leftSide.w * rightSide.w * rsRec - (leftSide.x * rsnx + leftSide.y * rsny + leftSide.z * rsnz);
			x = tempX;
			y = tempY;
			z = tempZ;
		}

		public void divide(MathQuat byQuat)
		{
			divide(this, byQuat);
		}

		public void lerp(MathQuat quat1, MathQuat quat2, double amount)
		{ //linear interpolation
			// A negative dot flips quat2's sign, since q and -q are one rotation, and the blend is
			// renormalized. From the identity to (0,0,0.7071,0.7071) at amount 0.5, the blend is
			// (0,0,0.3536,0.8536), which normalizes to (0,0,0.3827,0.9239), a 45 degree turn about
			// z.
			double b = 1.0f - amount;
			if (quat1.x * quat2.x + quat1.y * quat2.y + quat1.z * quat2.z + quat1.w * quat2.w >= 0f)
			{
				x = b * quat1.x + amount * quat2.x;
				y = b * quat1.y + amount * quat2.y;
				z = b * quat1.z + amount * quat2.z;
				w = b * quat1.w + amount * quat2.w;
			}
			else
			{
				x = b * quat1.x - amount * quat2.x;
				y = b * quat1.y - amount * quat2.y;
				z = b * quat1.z - amount * quat2.z;
				w = b * quat1.w - amount * quat2.w;
			}
			double distance = 1.0 / Math.Sqrt(x * x + y * y + z * z + w * w);
			x *= distance;
			y *= distance;
			z *= distance;
			w *= distance;
		}

		public void slerp(MathQuat quat1, MathQuat quat2, double amount)
		{ //spherical linear interpolation
			double scaleq1, scaleq2;
			// The weights are sin((1 - t)θ)/sinθ and sin(tθ)/sinθ, with θ = acos of the absolute
			// dot, and a negative dot negates quat2's weight. In the lerp example θ = π/4, both
			// weights are 0.5412, and the result is again (0,0,0.3827,0.9239).
			double quotient = quat1.x * quat2.x + quat1.y * quat2.y + quat1.z * quat2.z + quat1.w * quat2.w;
			if (quotient < 0f)
			{
				// Above 0.999999, sinθ is near zero, so linear weights are used instead of
				// dividing by it. Unlike lerp, this result is not renormalized.
				if ((quotient = -quotient) > 0.999999)
				{
					scaleq1 = 1.0 - amount;
					scaleq2 = -amount;
				}
				else
				{
					double theta = Math.Acos(quotient);
					double rec = Math.Sin(theta);
					scaleq1 = Math.Sin((1.0 - amount) * theta) / rec;
					scaleq2 = -Math.Sin(amount * theta) / rec;
				}
			}
			else
			{
				if (quotient > 0.999999)
				{
					scaleq1 = 1.0 - amount;
					scaleq2 = amount;
				}
				else
				{
					double theta = Math.Acos(quotient);
					double rec = Math.Sin(theta);
					scaleq1 = Math.Sin((1.0 - amount) * theta) / rec;
					scaleq2 = Math.Sin(amount * theta) / rec;
				}
			}
			x = scaleq1 * quat1.x + scaleq2 * quat2.x;
			y = scaleq1 * quat1.y + scaleq2 * quat2.y;
			z = scaleq1 * quat1.z + scaleq2 * quat2.z;
			w = scaleq1 * quat1.w + scaleq2 * quat2.w;
		}

	}
}
