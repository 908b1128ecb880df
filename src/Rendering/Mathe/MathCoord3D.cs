/*
 * Converts between image coordinates in several 360-degree layouts (cubemap, 3x2 equi-angular
 * cubemap atlas, equirectangular, elliptical, fisheye, dual unstitched fisheye, flat and screen
 * views) and directions, given either as longitude/latitude in radians or as xyz vectors. An
 * instance is a mutable working record: the caller sets uvType, the input field (uv, longLat or
 * xyz) and parameters such as fieldOfView or cubeIndex, calls a conversion, and then reads the
 * outputs and inBounds. The conversions call one another: longlat2uv and xyz2uv hand off in both
 * directions, the equi-angular atlas branches recurse with cubeIndex set to one face and then
 * reset it to -1, and uv2uv routes one instance's uv into another's through a shared xyz or
 * longLat. Static helpers hold the shared trigonometry, frame rotations and atlas packing.
 */
using System;
using System.Linq;

namespace Rendering.Mathe
{
    public class MathCoord3D
	{
        // MATHE HELPERS

        public const double kRadianToDegrees = (180.0 / Math.PI);
        public const double kDegreesToRadian = (Math.PI / 180.0);
        public const double kQuarterPI = (Math.PI / 4.0);
        public const double kHalfPI = (Math.PI / 2.0);
        public const double kPI = (Math.PI);
        public const double k2PI = (Math.PI * 2.0);

        /// <summary>
        /// Selects the layout. equiAngularCubemap with cubeIndex -1 means uv covers the whole 3x2
        /// atlas; with a face index it means uv is local to that one face.
        /// </summary>
        public MathUV360 uvType;
        /// <summary>
        /// Read only when uvType is screen, to pick how the scaled screen plane turns into
        /// directions.
        /// </summary>
        public MathView360 screenView;
        /// <summary>
        /// Image coordinate, nominally 0..1 per axis. The converters centre it with value*2-1, so
        /// 0.5 becomes 0 and the edges become ±1.
        /// </summary>
        public MathVec2 uv;
        /// <summary>
        /// Second image coordinate. It receives the other image's sample for unstitched layouts and
        /// scales u and v per axis in screen mode, so the constructor's zeros would collapse every
        /// screen pixel onto the view axis.
        /// </summary>
        public MathVec2 uv2;
        /// <summary>
        /// Longitude in x and latitude in y, in radians. Several methods overwrite it as scratch,
        /// and some rotate it in place for aimed-down layouts.
        /// </summary>
        public MathVec2 longLat;
        public MathVec3 xyz;
        /// <summary>
        /// Face number 0..5, or -1 for none. A non-negative value makes the equi-angular branches
        /// treat uv as local to that face rather than to the 3x2 atlas.
        /// </summary>
        public int cubeIndex;
        public double sphereBounds;
        /// <summary>
        /// Angle covered by a fisheye image, in radians. Latitude spans fieldOfView/2 from image
        /// centre to rim.
        /// </summary>
        public double fieldOfView;
        /// <summary>
        /// Radians added to a half sphere for each unstitched fisheye. Half of it is the cross-fade
        /// band on each side of the equator.
        /// </summary>
        public double stitchingOverlap;
        /// <summary>
        /// Multiplier from radians to uv for flat360: uv = angle * factor + 0.5.
        /// </summary>
        public double flatAngleX;
        public double flatAngleY;
        /// <summary>
        /// Weight of uv against uv2 after an unstitched longlat2uv; 1 means uv alone is the sample.
        /// </summary>
        public double blendRatio;
        public bool blended;
        /// <summary>
        /// Cleared when the input falls outside the layout or the layout has no mapping in that
        /// direction. Each single-instance converter sets it to true first.
        /// </summary>
        public bool inBounds;

        static double kSqrt2 = Math.Sqrt(2);
        /// <summary>
        /// kRadius times kSqrt2 is sin(π/4)·√2, which is 1 up to rounding, so the elliptical
        /// formulas below divide by about one.
        /// </summary>
        static double kRadius = Math.Sin(kQuarterPI);

        /// <summary>
        /// Face at [row][column] of the 3x2 atlas, with row 0 being uv.y 0..0.5 and column 0 being
        /// uv.x 0..1/3. kCube3x2LocX and kCube3x2LocY hold the inverse, the lower-left corner of
        /// each face's cell; for example, face 4 sits at row 1, column 1 and has corner (1/3, 0.5).
        /// </summary>
        static int[][] kCube3x2Index = 
		{
		    new int[] { 3, 5, 2 },
		    new int[] { 1, 4, 0 }
		};

        static double[] kCube3x2LocX = 
		{
		    0.66666666666666666, 0.0, 0.66666666666666666, 0.0, 0.33333333333333333, 0.33333333333333333
		};

        static double[] kCube3x2LocY = 
		{
		    0.5, 0.5, 0.0, 0.0, 0.5, 0.0
		};

        /// <summary>
        /// Fractional part taken toward negative infinity: frac(1.25) = 0.25 and frac(-0.25) =
        /// 0.75, so coordinates wrap instead of going negative.
        /// </summary>
        static double frac(double value)
        {
            return value - Math.Floor(value);
        }

        /// <summary>
        /// Writes a unit direction into xyz. Without aiming down, y is up: lon 0, lat 0 gives
        /// (0,0,1) left-handed and (0,0,-1) right-handed. Aiming down puts the pole on z, with
        /// longitude measured from +y toward +x; lat π/2 gives z = 1, or z = -1 when left-handed.
        /// </summary>
        public static void long_lat_to_xyz(MathVec2 longLat, MathVec3 xyz, bool isAimingDown, bool leftHanded)
        {
            if (isAimingDown)
            {
                xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                xyz.y = Math.Cos(longLat.y) * Math.Cos(longLat.x);
                xyz.z = Math.Sin(leftHanded ? -longLat.y : longLat.y);
            }
            else
            {
                xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                xyz.y = Math.Sin(longLat.y);
                xyz.z = Math.Cos(longLat.y) * (leftHanded ? Math.Cos(longLat.x) : -Math.Cos(longLat.x));
            }
        }

        /// <summary>
        /// Inverse of long_lat_to_xyz for the same flags. Atan2 ignores scale, so only the latitude
        /// needs the length, which lets non-unit vectors in; a zero vector divides by zero and
        /// gives a NaN latitude. Example, y-up and left-handed: (1,0,1) gives lon = atan2(1,1) =
        /// π/4 and lat = 0.
        /// </summary>
        public static void xyz_to_long_lat(MathVec3 xyz, MathVec2 longLat, bool aimDown, bool leftHanded)
        {
            var length = Math.Sqrt(xyz.x * xyz.x + xyz.y * xyz.y + xyz.z * xyz.z);
            if (aimDown)
            {
                longLat.x = Math.Atan2(xyz.x, xyz.y);
                longLat.y = Math.Asin((leftHanded ? -xyz.z : xyz.z) / length);
            }
            else
            {
                longLat.x = Math.Atan2(xyz.x, leftHanded ? xyz.z : -xyz.z);
                longLat.y = Math.Asin(xyz.y / length);
            }
        }

        /// <summary>
        /// Grid falloff value: frac(angle*gridFrac)*2-1 is 0 at the middle of a cell and has
        /// magnitude 1 at its edges, gridPow reshapes the falloff, and the two axes combine as a
        /// Euclidean length. Example with gridPow 2: lon*gridFrac = 2.5 gives 0, and lat*gridFrac =
        /// 3.25 gives |0.5-1| = 0.5, squared to 0.25, so the result is 0.25.
        /// </summary>
        public static double long_lat_to_grid(MathVec2 longLat, double gridFrac, double gridPow)
        {
            var dy = Math.Pow(Math.Abs(frac(longLat.x * gridFrac) * 2.0 - 1.0), gridPow);
            var dx = Math.Pow(Math.Abs(frac(longLat.y * gridFrac) * 2.0 - 1.0), gridPow);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Same falloff as long_lat_to_grid, but over three Atan2 angles taken in the y-z, x-z and
        /// x-y planes. For positive gridPow each term stays within 0..1, so the result is at most
        /// √3.
        /// </summary>
        public static double xyz_to_grid(MathVec3 xyz, double gridFrac, double gridPow)
        {
            var dz = Math.Pow(Math.Abs(frac(Math.Atan2(xyz.y, xyz.z) * gridFrac) * 2.0 - 1.0), gridPow);
            var dx = Math.Pow(Math.Abs(frac(Math.Atan2(xyz.x, xyz.z) * gridFrac) * 2.0 - 1.0), gridPow);
            var dy = Math.Pow(Math.Abs(frac(Math.Atan2(xyz.x, xyz.y) * gridFrac) * 2.0 - 1.0), gridPow);
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Re-expresses longLat in place: the input is read as a y-up direction, and the output has
        /// its pole on z. Example: lon 0, lat π/2 gives x = 0, y = 1, z ≈ 0, so the new lon is
        /// atan2(0,-1) = π and the new lat is 0. rotateLongLatDown reads x, -y and z back as the
        /// original angles, so it undoes this call.
        /// </summary>
        public static void rotateLongLatUp(MathVec2 longlat)
        {
            var x = Math.Cos(longlat.y) * Math.Sin(longlat.x);
            var z = Math.Cos(longlat.y) * Math.Cos(longlat.x);
            var y = Math.Sin(longlat.y);
            longlat.x = Math.Atan2(x, -y);
            longlat.y = Math.Asin(z);
        }

        /// <summary>
        /// Inverse of rotateLongLatUp. Tracing the example back, lon π, lat 0 gives x ≈ 0, z = -1,
        /// y = 0, so lat = asin(1) = π/2; longitude at the pole comes out arbitrary (π/2 here).
        /// </summary>
        public static void rotateLongLatDown(MathVec2 longlat)
        {
            var x = Math.Cos(longlat.y) * Math.Sin(longlat.x);
            var z = Math.Cos(longlat.y) * Math.Cos(longlat.x);
            var y = Math.Sin(longlat.y);
            longlat.x = Math.Atan2(x, y);
            longlat.y = Math.Asin(-z);
        }

        /// <summary>
        /// Quarter turn about x, done in place: left-handed maps (y,z) to (z,-y) and right-handed
        /// maps it to (-z,y), so left-handed (0,1,0) becomes (0,0,-1). temp keeps the old y because
        /// y is overwritten before z is set.
        /// </summary>
        public static void rotateVectorUp(MathVec3 xyz, bool leftHanded)
        {
            var temp = xyz.y;
            if (leftHanded)
            {
                xyz.y = xyz.z;
                xyz.z = -temp;
            }
            else
            {
                xyz.y = -xyz.z;
                xyz.z = temp;
            }
        }

        /// <summary>
        /// Exact inverse of rotateVectorUp for the same handedness: left-handed (0,0,-1) returns to
        /// (0,1,0).
        /// </summary>
        public static void rotateVectorDown(MathVec3 xyz, bool leftHanded)
        {
            var temp = xyz.y;
            if (leftHanded)
            {
                xyz.y = -xyz.z;
                xyz.z = temp;
            }
            else
            {
                xyz.y = xyz.z;
                xyz.z = -temp;
            }
        }

        /// <summary>
        /// The raw components have squared length 1 - sin²h·sin²v, which is below one whenever both
        /// sines are non-zero, hence the normalize. Example: both angles at π/4 give (0.5,0.5,0.5),
        /// which normalizes to about (0.577,0.577,0.577). With angleHorz 0 the vector is (0, sin v,
        /// cos v).
        /// </summary>
        public static void getSphereGridVector(double angleHorz, double angleVert, MathVec3 vector)
        {
            var cosal = Math.Cos(angleHorz);
            var sinal = Math.Sin(angleHorz);
            var cosbe = Math.Cos(angleVert);
            var sinbe = Math.Sin(angleVert);
            vector.x = sinal * cosbe;
            vector.y = cosal * sinbe;
            vector.z = cosal * cosbe;
            vector.normalize();
        }

        /// <summary>
        /// Shoelace sum equal to minus twice the signed area, so it is positive for clockwise order
        /// when y points up. Example (0,0),(0,1),(1,0): the terms 0, 1·1 and -1·0 sum to 1, giving
        /// true. Collinear or repeated points sum to 0 and also return true; with y pointing down
        /// the sense reverses.
        /// </summary>
        public static bool isClockwise(MathVec2 p1, MathVec2 p2, MathVec2 p3)
        {
            return (p2.x - p1.x) * (p2.y + p1.y) + (p3.x - p2.x) * (p3.y + p2.y) + (p1.x - p3.x) * (p1.y + p3.y) >= 0;
        }

        /// <summary>
        /// Places face-local uv (0..1) into the face's cell of the 3x2 atlas. Faces 2 and 3 turn a
        /// quarter one way and face 5 the other, then the coordinate shrinks to a third by a half
        /// and shifts to the cell corner. Example: face 4 at (0.6,0.55) becomes (0.533,0.775).
        /// cubeIndex must be 0..5 because it indexes the corner tables.
        /// </summary>
        public static void mapCubeTo3x2(MathVec2 uv, int cubeIndex)
        {
            if (cubeIndex == 2 || cubeIndex == 3)
            {
                var tempX = uv.x;
                uv.x = 1.0 - uv.y;
                uv.y = tempX;
            }
            else if (cubeIndex == 5)
            {
                var tempX = uv.x;
                uv.x = uv.y;
                uv.y = 1.0 - tempX;
            }
            uv.x = uv.x / 3.0 + kCube3x2LocX[cubeIndex];
            uv.y = uv.y / 2.0 + kCube3x2LocY[cubeIndex];
        }

        /// <summary>
        /// Splits an atlas coordinate into a face number and a face-local uv, rewriting uv in
        /// place. Example: (0.5,0.75) scales to (1.5,1.5), which is column 1, row 1, face 4 with
        /// local uv (0.5,0.5). Inputs wrap through frac first, so uv.x = 1.0 lands in column 0,
        /// like 0.0.
        /// </summary>
        public static int mapCubeFrom3x2(MathVec2 uv)
        {
            uv.x = frac(uv.x) * 3.0;
            uv.y = frac(uv.y) * 2.0;

            // Truncation picks the cell; the remainders left in uv are the position inside it.
            var temp_x = (int)(uv.x);
            var temp_y = (int)(uv.y);
            uv.x -= temp_x;
            uv.y -= temp_y;
            var cubeIndex = kCube3x2Index[temp_y][temp_x];
            // Reverses the quarter turns that mapCubeTo3x2 applies to these faces, so the two
            // methods round-trip.
            if (cubeIndex == 2 || cubeIndex == 3)
            {
                var tempX = uv.x;
                uv.x = uv.y;
                uv.y = 1.0 - tempX;
            }
            else if (cubeIndex == 5)
            {
                var tempX = uv.x;
                uv.x = 1.0 - uv.y;
                uv.y = tempX;
            }
            return cubeIndex;
        }

        const double kDivAtan1 = 1.2732395447351628;

        /// <summary>
        /// Dividing by the largest magnitude pushes the dominant component to ±1 and the vector
        /// onto the cube surface; each component is then warped by the scaled arctangent. A zero
        /// vector makes m zero and every component NaN.
        /// </summary>
        public static void dirToEAC(MathVec3 xyz)
        {
            var m = Math.Max(Math.Abs(xyz.x), Math.Max(Math.Abs(xyz.y), Math.Abs(xyz.z)));
            xyz.x = Math.Atan(xyz.x / m) * kDivAtan1;
            xyz.y = Math.Atan(xyz.y / m) * kDivAtan1;
            xyz.z = Math.Atan(xyz.z / m) * kDivAtan1;
        }

        /// <summary>
        /// Applies tan(c·π/4) to each component, the same warp uv2longlat and uv2xyz use for
        /// equi-angular faces: 0 stays 0, ±1 stays ±1 and 0.5 becomes about 0.414. The result is
        /// not normalized.
        /// </summary>
        public static void dirFromEAC(MathVec3 xyz)
        {
            xyz.x = Math.Tan(xyz.x * kQuarterPI);
            xyz.y = Math.Tan(xyz.y * kQuarterPI);
            xyz.z = Math.Tan(xyz.z * kQuarterPI);
        }

        /// <summary>
        /// Defaults: no layout, and cubeIndex -1, so equi-angular conversions work on the whole
        /// atlas. The full-circle fieldOfView of 2π makes fisheye latitude span -π/2..π/2.
        /// </summary>
        public MathCoord3D()
        {
            uvType = MathUV360.none;
            screenView = MathView360.natural;
            uv = new MathVec2();
            uv2 = new MathVec2();
            longLat = new MathVec2();
            xyz = new MathVec3();
            cubeIndex = -1;
            sphereBounds = 0;
            fieldOfView = k2PI;
            stitchingOverlap = 0;
            flatAngleX = 0.0;
            flatAngleY = 0.0;
            blendRatio = 0.0;
            blended = false;
            inBounds = false;
        }

        /// <summary>
        /// Copies every field from the argument into this instance. The vector fields keep their
        /// own objects and are filled through their copy methods, so outside references to this.uv
        /// and the others stay attached to this instance.
        /// </summary>
        public void copy(MathCoord3D target)
        {
            this.uvType = target.uvType;
            this.screenView = target.screenView;
            this.uv.copy(target.uv);
            this.uv2.copy(target.uv2);
            this.longLat.copy(target.longLat);
            this.xyz.copy(target.xyz);
            this.cubeIndex = target.cubeIndex;
            this.sphereBounds = target.sphereBounds;
            this.fieldOfView = target.fieldOfView;
            this.stitchingOverlap = target.stitchingOverlap;
            this.flatAngleX = target.flatAngleX;
            this.flatAngleY = target.flatAngleY;
            this.blendRatio = target.blendRatio;
            this.blended = target.blended;
            this.inBounds = target.inBounds;
        }

        // UV => LONGLAT/XYZ

        public void uv2longlat() 
        {
            // Reads uv (plus cubeIndex and fieldOfView) and writes longLat in the y-up,
            // left-handed convention of xyz_to_long_lat. Cube branches also leave their direction
            // in xyz.
            inBounds = true;
            var u = uv.x * 2.0 - 1.0;
            var v = uv.y * 2.0 - 1.0;

            var operationUVType = uvType;
            // A face index means uv is already local to one face, so the per-face branch runs. The
            // atlas branch below sets cubeIndex for exactly that recursive call.
            if (operationUVType == MathUV360.equiAngularCubemap && cubeIndex >= 0)
            {
                operationUVType = MathUV360.cubemap;
            }

            switch (operationUVType)
            {
                case MathUV360.cubemap:
                    // image should look like this...
                    // +z = right, -z = left
                    // +y = up, -y = down
                    // +x = back, -x = front
                    // --------------------------
                    //         +-------+
                    //         |       |
                    //         |   -y  |
                    //         |       |
                    //         +-------+
                    // +-------+-------+-------+-------+
                    // |       |       |       |       |
                    // |   +x  |   +z  |   -x  |   -z  |
                    // |       |       |       |       |
                    // +-------+-------+-------+-------+
                    //         +-------+
                    //         |       |
                    //         |   +y  |
                    //         |       |
                    //         +-------+

                    switch (cubeIndex)
                    {
                        // Each face fixes its dominant axis at ±1 and places u and v on the other
                        // two axes. Face 4 at uv (0.5,0.5) is (0,0,1), which gives lon 0 and lat
                        // 0; the centre of face 0 is (1,0,0), which gives lon π/2. These faces
                        // match uv2xyz with leftHanded true.
                        case 0:
                            xyz.x = 1.0;
                            xyz.y = v;
                            xyz.z = -u;
                            break;
                        case 1:
                            xyz.x = -1.0;
                            xyz.y = v;
                            xyz.z = u;
                            break;
                        case 2:
                            xyz.x = u;
                            xyz.y = 1.0;
                            xyz.z = -v;
                            break;
                        case 3:
                            xyz.x = u;
                            xyz.y = -1.0;
                            xyz.z = v;
                            break;
                        case 4:
                            xyz.x = u;
                            xyz.y = v;
                            xyz.z = 1.0;
                            break;
                        case 5:
                            xyz.x = -u;
                            xyz.y = v;
                            xyz.z = -1.0;
                            break;
                        // Face numbers other than 0..5, including the reset value -1, return with
                        // xyz and longLat unchanged.
                        default:
                            inBounds = false;
                            return;
                    }

                    // Tests uvType rather than operationUVType, so the tan warp applies on the
                    // recursive per-face call of an equi-angular atlas. The face edges stay at ±1
                    // while u = 0.5 moves to about 0.414.
                    if (uvType == MathUV360.equiAngularCubemap)
                    {
                        xyz.x = Math.Tan(xyz.x * kQuarterPI);
                        xyz.y = Math.Tan(xyz.y * kQuarterPI);
                        xyz.z = Math.Tan(xyz.z * kQuarterPI);
                    }

                    // xyz lies on the cube, not on the unit sphere, so latitude needs the length;
                    // Atan2 for longitude ignores scale.
                    var length = Math.Sqrt(xyz.x * xyz.x + xyz.y * xyz.y + xyz.z * xyz.z);
                    longLat.x = Math.Atan2(xyz.x, xyz.z);
                    longLat.y = Math.Asin(xyz.y / length);
                    break;
                case MathUV360.equiAngularCubemap:
                    {
                        // Saves the atlas coordinate, decodes face and local uv, converts through
                        // the per-face branch, then restores uv and resets cubeIndex to -1. Only
                        // longLat, xyz and inBounds differ afterwards.
                        var tempX = uv.x;
                        var tempY = uv.y;
                        cubeIndex = mapCubeFrom3x2(uv);
                        uv2longlat();
                        cubeIndex = -1;
                        uv.x = tempX;
                        uv.y = tempY;
                    }
                    break;
                case MathUV360.equirectangular:
                    // u from -1 to 1 spans longitude -π..π, and v spans -π/2..π/2; uv (0.75,0.5)
                    // gives lon π/2, lat 0. Nothing here checks for uv outside 0..1.
                    longLat.x = u * kPI;
                    longLat.y = v * kHalfPI;
                    break;
                case MathUV360.elliptical:
                    {
                        // Mollweide inverse at unit scale: innerTheta is asin(v), longitude
                        // stretches u by 1/cos(innerTheta), and latitude solves 2θ+sin2θ =
                        // π·sin(lat). Example u = 0.9, v = 0.5: innerTheta is π/6 and lon =
                        // π·0.9/0.866 ≈ 3.26 > π, so the point lies outside the ellipse and the
                        // method returns flagged.
                        var innerTheta = Math.Asin(v / (kRadius * kSqrt2));
                        longLat.x = kPI * u / (kRadius * kSqrt2 * Math.Cos(innerTheta));
                        longLat.y = Math.Asin((2.0 * innerTheta + Math.Sin(2.0 * innerTheta)) / kPI);
                        if (longLat.x > kPI || longLat.x < -kPI)
                        {
                            inBounds = false;
                            return;
                        }
                    }
                    break;
                case MathUV360.fisheye:
                    {
                        // Longitude is the angle from +v toward +u. Latitude runs linearly from
                        // -fieldOfView/4 at the centre to +fieldOfView/4 at the rim, so with 2π
                        // the centre is one pole and the rim the other. Points beyond the circle
                        // take the rim latitude at longitude 0 and are flagged.
                        var inRadius = Math.Sqrt(u * u + v * v);
                        if (inRadius > 1.0)
                        {
                            longLat.x = 0;
                            longLat.y = fieldOfView / 4.0;
                            inBounds = false;
                        }
                        else
                        {
                            longLat.x = Math.Atan2(u, v);
                            longLat.y = (inRadius - 0.5) * (fieldOfView / 2.0);
                        }
                        // The fisheye angles have their pole on z; rotating them up puts them in
                        // the same y-up frame as the other layouts. The out-of-circle case is
                        // rotated as well.
                        rotateLongLatUp(longLat);
                    }
                    break;
                // These layouts have no uv-to-longLat path here: longLat and xyz keep their
                // earlier values, and inBounds reports false.
                case MathUV360.unstitchedHorz:
                    inBounds = false;
                    break;
                case MathUV360.unstitchedVert:
                    inBounds = false;
                    break;
                case MathUV360.flat360:
                    inBounds = false;
                    break;
                case MathUV360.screen:
                        // Screen views are defined as directions, so this goes through uv2xyz,
                        // which resets inBounds itself, and reads angles back in the matching
                        // y-up, left-handed convention.
                        uv2xyz(true);
                        xyz_to_long_lat(xyz, longLat, false, true);
                    break;
                default:
                    // unknow projection...
                    inBounds = false;
                    break;
            }
        }

        /// <summary>
        /// Like uv2longlat, but it writes a direction into xyz, with leftHanded flipping the sign
        /// of z; several branches also leave longLat set. Equirectangular, elliptical, fisheye,
        /// tiny planet and globe give unit vectors, while cube faces and the natural screen view
        /// give unnormalized ones.
        /// </summary>
        public void uv2xyz(bool leftHanded)
        {
            inBounds = true;
            var u = uv.x * 2.0 - 1.0;
            var v = uv.y * 2.0 - 1.0;
            double inRadius;

            var operationUVType = uvType;
            if (operationUVType == MathUV360.equiAngularCubemap && cubeIndex >= 0)
            {
                operationUVType = MathUV360.cubemap;
            }

            switch (operationUVType)
            {
                case MathUV360.cubemap:
                    // image layout
                    // +z = right, -z = left
                    // +y = up, -y = down
                    // +x = back, -x = front
                    // --------------------------
                    //         +-------+
                    //         |       |
                    //         |   -y  |
                    //         |       |
                    //         +-------+
                    // +-------+-------+-------+-------+
                    // |       |       |       |       |
                    // |   +x  |   +z  |   -x  |   -z  |
                    // |       |       |       |       |
                    // +-------+-------+-------+-------+
                    //         +-------+
                    //         |       |
                    //         |   +y  |
                    //         |       |
                    //         +-------+

                    switch (cubeIndex)
                    {
                        // leftHanded true reproduces the faces of uv2longlat. false negates z, so
                        // face 4 then points to -z.
                        case 0:
                            xyz.x = 1.0;
                            xyz.y = v;
                            xyz.z = leftHanded ? -u : u;
                            break;
                        case 1:
                            xyz.x = -1.0;
                            xyz.y = v;
                            xyz.z = leftHanded ? u : -u;
                            break;
                        case 2:
                            xyz.x = u;
                            xyz.y = 1.0;
                            xyz.z = leftHanded ? -v : v;
                            break;
                        case 3:
                            xyz.x = u;
                            xyz.y = -1.0;
                            xyz.z = leftHanded ? v : -v;
                            break;
                        case 4:
                            xyz.x = u;
                            xyz.y = v;
                            xyz.z = leftHanded ? 1.0 : -1.0;
                            break;
                        case 5:
                            xyz.x = -u;
                            xyz.y = v;
                            xyz.z = leftHanded ? -1.0 : 1.0;
                            break;
                        default:
                            inBounds = false;
                            return;
                    }
                    break;
                case MathUV360.equiAngularCubemap:
                    {
                        // The recursive call runs the plain per-face branch, which has no tan
                        // step, so the equi-angular warp is applied here after uv and cubeIndex
                        // are restored.
                        var tempX = uv.x;
                        var tempY = uv.y;
                        cubeIndex = mapCubeFrom3x2(uv);
                        uv2xyz(leftHanded);
                        cubeIndex = -1;
                        uv.x = tempX;
                        uv.y = tempY;
                        xyz.x = Math.Tan(xyz.x * kQuarterPI);
                        xyz.y = Math.Tan(xyz.y * kQuarterPI);
                        xyz.z = Math.Tan(xyz.z * kQuarterPI);
                    }
                    break;
                case MathUV360.equirectangular:
                    // Same angles as uv2longlat, followed by the y-up conversion of
                    // long_lat_to_xyz.
                    longLat.x = u * kPI;
                    longLat.y = v * kHalfPI;
                    xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                    xyz.y = Math.Sin(longLat.y);
                    xyz.z = Math.Cos(longLat.y) * (leftHanded ? Math.Cos(longLat.x) : -Math.Cos(longLat.x));
                    break;
                case MathUV360.elliptical:
                    {
                        var innerTheta = Math.Asin(v / (kRadius * kSqrt2));
                        longLat.x = kPI * u / (kRadius * kSqrt2 * Math.Cos(innerTheta));
                        longLat.y = Math.Asin((2.0 * innerTheta + Math.Sin(2.0 * innerTheta)) / kPI);
                        // An overshooting longitude is clamped to ±π and a vector is still
                        // produced, so callers get the ellipse edge together with inBounds false.
                        if (longLat.x > kPI)
                        {
                            longLat.x = kPI;
                            inBounds = false;
                        }
                        else if (longLat.x < -kPI)
                        {
                            longLat.x = -kPI;
                            inBounds = false;
                        }
                        xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                        xyz.y = Math.Sin(longLat.y);
                        xyz.z = Math.Cos(longLat.y) * (leftHanded ? Math.Cos(longLat.x) : -Math.Cos(longLat.x));
                    }
                    break;
                case MathUV360.fisheye:
                    // Same angles as uv2longlat, but longLat stays unrotated and xyz is built in
                    // the aimed-down convention. With fieldOfView 2π, the image centre (lat -π/2)
                    // becomes z = +1 left-handed and z = -1 right-handed.
                    inRadius = Math.Sqrt(u * u + v * v);
                    if (inRadius > 1.0)
                    {
                        longLat.x = 0;
                        longLat.y = fieldOfView / 4.0;
                        inBounds = false;
                    }
                    else
                    {
                        longLat.x = Math.Atan2(u, v);
                        longLat.y = (inRadius - 0.5) * (fieldOfView / 2.0);
                    }

                    xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                    xyz.y = Math.Cos(longLat.y) * Math.Cos(longLat.x);
                    xyz.z = Math.Sin(leftHanded ? -longLat.y : longLat.y);

                    break;
                case MathUV360.unstitchedHorz:
                    inBounds = false;
                    break;
                case MathUV360.unstitchedVert:
                    inBounds = false;
                    break;
                case MathUV360.flat360:
                    inBounds = false;
                    break;
                case MathUV360.screen:
                    {
                        // uv2 scales the centred coordinate per axis and so sets how far each
                        // screen axis reaches.
                        u *= uv2.x;
                        v *= uv2.y;

                        switch (screenView)
                        {

                            case MathView360.natural:
                                // Perspective ray through a plane at distance 3: with uv2 at 1,
                                // the edge u = 1 is atan(1/3) ≈ 18.4 degrees off axis. The vector
                                // is not normalized.
                                xyz.x = u;
                                xyz.y = v;
                                xyz.z = leftHanded ? 3.0 : -3.0;
                                break;
                            case MathView360.tinyPlanet:
                                {
                                    // Inverse stereographic projection onto the unit sphere: the
                                    // centre maps to z = +1 left-handed, the circle u²+v² = 1 maps
                                    // to z = 0, and far points approach the opposite pole.
                                    var lengthSquared = u * u + v * v;
                                    xyz.x = 2.0 * u / (lengthSquared + 1.0);
                                    xyz.y = 2.0 * v / (lengthSquared + 1.0);
                                    xyz.z = (leftHanded ? 1.0 - lengthSquared : lengthSquared - 1.0) / (lengthSquared + 1.0);
                                }
                                break;
                            case MathView360.fisheye:
                                // Same as the fisheye layout with a fixed full-sphere span:
                                // latitude runs from -π/2 at the centre to π/2 at the rim, and
                                // outside points snap to the rim pole.
                                inRadius = Math.Sqrt(u * u + v * v);
                                if (inRadius > 1.0)
                                {
                                    longLat.x = 0;
                                    longLat.y = kHalfPI;
                                    inBounds = false;
                                }
                                else
                                {
                                    longLat.x = Math.Atan2(u, v);
                                    longLat.y = (inRadius - 0.5) * kPI;
                                }
                                xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                                xyz.y = Math.Cos(longLat.y) * Math.Cos(longLat.x);
                                xyz.z = Math.Sin(leftHanded ? -longLat.y : longLat.y);
                                break;
                            case MathView360.globe:
                                {
                                    // Orthographic hemisphere: u and v become x and y, and z fills
                                    // up to unit length, so (0.6,0) gives (0.6,0,±0.8). A radius
                                    // over 1 is clamped, which puts the point on the rim with z =
                                    // 0.
                                    inRadius = Math.Sqrt(u * u + v * v);
                                    var inTheta = Math.Atan2(v, u);
                                    if (inRadius > 1.0)
                                    {
                                        inRadius = 1.0;
                                        inBounds = false;
                                    }

                                    xyz.x = inRadius * Math.Cos(inTheta);
                                    xyz.y = inRadius * Math.Sin(inTheta);
                                    xyz.z = leftHanded ? Math.Sqrt(1.0 - inRadius * inRadius) : -Math.Sqrt(1.0 - inRadius * inRadius);
                                }
                                break;
                            case MathView360.elliptical:
                                {
                                    // v is clamped first so that Asin stays defined. The extra
                                    // factor 2 in the longitude halves the span of the elliptical
                                    // layout, so u = 1, v = 0 gives lon π/2 rather than π.
                                    if (v > 1.0)
                                    {
                                        v = 1.0;
                                        inBounds = false;
                                    }
                                    else if (v < -1.0)
                                    {
                                        v = -1.0;
                                        inBounds = false;
                                    }
                                    var innerTheta = Math.Asin(v / (kRadius * kSqrt2));
                                    longLat.x = kPI * u / (2.0 * kRadius * kSqrt2 * Math.Cos(innerTheta));
                                    longLat.y = Math.Asin((2.0 * innerTheta + Math.Sin(2.0 * innerTheta)) / kPI);
                                    if (longLat.x > kPI)
                                    {
                                        longLat.x = kPI;
                                        inBounds = false;
                                    }
                                    else if (longLat.x < -kPI)
                                    {
                                        longLat.x = -kPI;
                                        inBounds = false;
                                    }
                                    xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                                    xyz.y = Math.Sin(longLat.y);
                                    xyz.z = Math.Cos(longLat.y) * (leftHanded ? Math.Cos(longLat.x) : -Math.Cos(longLat.x));
                                }
                                break;
                            case MathView360.equirectangular:
                                {
                                    // u = ±1 reaches longitude ±π/2. An out-of-range v is flagged
                                    // but not clamped, so latitude keeps going past the poles.
                                    if (v > 1.0 || v < -1.0)
                                    {
                                        inBounds = false;
                                    }
                                    longLat.x = u * kHalfPI;
                                    longLat.y = v * kHalfPI;
                                    xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                                    xyz.y = Math.Sin(longLat.y);
                                    xyz.z = Math.Cos(longLat.y) * (leftHanded ? Math.Cos(longLat.x) : -Math.Cos(longLat.x));
                                }
                                break;
                            default:
                                inBounds = false;
                                break;
                        }

                        break;
                    }
                default:
                    inBounds = false;
                    break;
            }
        }

        // LONGLAT => UV/XYZ

        public void longlat2uv(bool isAimingDown)
        {
            // Reads longLat and writes uv. isAimingDown says longLat has its pole on z, as fisheye
            // layouts use, rather than the y-up frame. Several branches rotate longLat in place
            // into their own frame, so the field is changed on return.
            inBounds = true;

            switch (uvType)
            {
                case MathUV360.cubemap:
                case MathUV360.equiAngularCubemap:
                    // Rebuilds a left-handed direction in the given frame and lets xyz2uv choose
                    // the face. For equiAngularCubemap with cubeIndex -1, that yields atlas
                    // coordinates.
                    if (isAimingDown)
                    {
                        xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                        xyz.y = Math.Cos(longLat.y) * Math.Cos(longLat.x);
                        xyz.z = Math.Sin(-longLat.y);
                    }
                    else
                    {
                        xyz.x = Math.Cos(longLat.y) * Math.Sin(longLat.x);
                        xyz.y = Math.Sin(longLat.y);
                        xyz.z = Math.Cos(longLat.y) * Math.Cos(longLat.x);
                    }
                    xyz2uv(true);
                    break;
                case MathUV360.equirectangular:
                    {
                        if (isAimingDown)
                        {
                            // Inverse of the equirectangular mapping in uv2longlat: lon π/2, lat 0
                            // gives (0.75, 0.5).
                            rotateLongLatUp(longLat);
                        }
                        uv.x = (longLat.x) / k2PI + 0.5;
                        uv.y = (longLat.y) / kPI + 0.5;
                    }
                    break;
                case MathUV360.elliptical:
                    // No longLat-to-uv mapping exists for this layout here, so uv is left as it
                    // was.
                    inBounds = false;
                    break;
                case MathUV360.fisheye:
                    {
                        if (!isAimingDown)
                        {
                            // Turns y-up angles into the fisheye's pole-on-z frame, the inverse of
                            // the rotateLongLatUp step in uv2longlat.
                            rotateLongLatDown(longLat);
                        }

                        // Radius computed back from latitude: with fieldOfView 2π, lat -π/2 gives
                        // 0 (the centre) and π/2 gives 1 (the rim). Radii over 1 clamp to the rim
                        // and are flagged; uv then follows from the sin/cos split that uv2longlat
                        // reads with Atan2(u, v).
                        var inRadius = (longLat.y * 2.0 + kPI) / fieldOfView;
                        if (inRadius > 1.0)
                        {
                            inRadius = 1.0;
                            inBounds = false;
                        }

                        uv.x = (Math.Sin(longLat.x) * inRadius + 1.0) / 2.0;
                        uv.y = (Math.Cos(longLat.x) * inRadius + 1.0) / 2.0;
                    }
                    break;
                case MathUV360.unstitchedHorz:
                case MathUV360.unstitchedVert:
                    {
                        if (!isAimingDown)
                        {
                            rotateLongLatDown(longLat);
                        }
                        // Two fisheye images each cover a half sphere plus stitchingOverlap.
                        // Within ±overlap/2 of the equator both are sampled, and blendRatio (the
                        // weight of uv) falls linearly from 1 to 0; below the band only uv is
                        // used, above it only uv2. Example with overlap 0.2: lat 0.05 gives
                        // blendRatio 1-(0.5+1)/2 = 0.25.
                        var maxTheta = kHalfPI + stitchingOverlap;
                        var blendTheta = stitchingOverlap / 2.0;

                        // With zero overlap the band is empty, so a latitude of exactly 0 goes to
                        // the second image.
                        blended = (longLat.y < blendTheta && longLat.y > -blendTheta);
                        if (blended)
                        {
                            blendRatio = 1.0 - ((longLat.y / blendTheta) + 1.0) / 2.0;
                        }
                        else
                        {
                            blendRatio = (longLat.y < 0) ? 1.0 : 0.0;
                        }
                        if (blendRatio != 0.0)
                        {
                            // First image: radius is 0 at lat -π/2 and grows toward the rim. Horz
                            // packs it into uv.x 0..0.5 and Vert into uv.y 0.5..1.
                            var inRadius = (longLat.y + kHalfPI) / maxTheta;
                            if (uvType == MathUV360.unstitchedHorz)
                            {
                                uv.x = (Math.Sin(longLat.x) * inRadius + 1.0) / 4.0;
                                uv.y = (Math.Cos(longLat.x) * inRadius + 1.0) / 2.0;
                            }
                            else
                            {
                                uv.x = (Math.Sin(longLat.x) * inRadius + 1.0) / 2.0;
                                uv.y = (Math.Cos(longLat.x) * inRadius + 1.0) / 4.0 + 0.5;
                            }
                        }
                        if (blendRatio != 1.0)
                        {
                            // Second image: the radius is negative and is 0 at lat +π/2, which
                            // mirrors x; negating it again for y keeps y unmirrored. Its cell is
                            // uv.x 0.5..1 for Horz or uv.y 0..0.5 for Vert.
                            var inRadius = (longLat.y - kHalfPI) / maxTheta;
                            if (uvType == MathUV360.unstitchedHorz)
                            {
                                uv2.x = (Math.Sin(longLat.x) * inRadius + 1.0) / 4.0 + 0.5;
                                uv2.y = (Math.Cos(longLat.x) * -inRadius + 1.0) / 2.0;
                            }
                            else
                            {
                                uv2.x = (Math.Sin(longLat.x) * inRadius + 1.0) / 2.0;
                                uv2.y = (Math.Cos(longLat.x) * -inRadius + 1.0) / 4.0;
                            }

                            // Outside the band only the second image applies. Moving its
                            // coordinate into uv with blendRatio 1 keeps uv as the whole answer
                            // whenever blended is false.
                            if (!blended)
                            {
                                uv.x = uv2.x;
                                uv.y = uv2.y;
                                blendRatio = 1.0;
                            }
                        }
                    }
                    break;
                case MathUV360.flat360:
                    {
                        if (isAimingDown)
                        {
                            rotateLongLatUp(longLat);
                        }
                        // Example: factor 0.5 and lon 0.4 give 0.7, while lon 1.2 gives 1.1, which
                        // clamps to 1 and is flagged. With the constructor's zero factors, every
                        // direction maps to the centre.
                        uv.x = longLat.x * flatAngleX + 0.5;
                        uv.y = longLat.y * flatAngleY + 0.5;
                        if (uv.x < 0)
                        {
                            uv.x = 0;
                            inBounds = false;
                        }
                        else if (uv.x > 1)
                        {
                            uv.x = 1;
                            inBounds = false;
                        }
                        if (uv.y < 0)
                        {
                            uv.y = 0;
                            inBounds = false;
                        }
                        else if (uv.y > 1)
                        {
                            uv.y = 1;
                            inBounds = false;
                        }
                    }
                    break;
                case MathUV360.screen:
                    // Screen views go through a left-handed direction and xyz2uv.
                    long_lat_to_xyz(longLat, xyz, isAimingDown, true);
                    xyz2uv(true);
                    break;
                default:
                    // unknow projection...
                    inBounds = false;
                    break;
            }
        }

        /// <summary>
        /// Reads xyz and writes uv, plus cubeIndex for cube faces. The cube and angle branches
        /// accept vectors of any length; the screen branch depends on length.
        /// </summary>
        public void xyz2uv(bool leftHanded)
        {
            inBounds = true;

            var operationUVType = uvType;
            if (operationUVType == MathUV360.equiAngularCubemap && cubeIndex >= 0)
            {
                operationUVType = MathUV360.cubemap;
            }

            switch (operationUVType)
            {
                case MathUV360.cubemap:
                    {
                        // image layout
                        // +z = right, -z = left
                        // +y = up, -y = down
                        // +x = back, -x = front
                        // --------------------------
                        //         +-------+
                        //         |       |
                        //         |   -y  |
                        //         |       |
                        //         +-------+
                        // +-------+-------+-------+-------+
                        // |       |       |       |       |
                        // |   +x  |   +z  |   -x  |   -z  |
                        // |       |       |       |       |
                        // +-------+-------+-------+-------+
                        //         +-------+
                        //         |       |
                        //         |   +y  |
                        //         |       |
                        //         +-------+

                        var IxyzZ = leftHanded ? xyz.z : -xyz.z;
                        // z is flipped for right-handed input, so the face tests below always work
                        // in the left-handed layout that uv2xyz(true) produces.
                        var absX = xyz.x < 0 ? -xyz.x : xyz.x;
                        var absY = xyz.y < 0 ? -xyz.y : xyz.y;
                        var absZ = IxyzZ < 0 ? -IxyzZ : IxyzZ;

                        // The largest magnitude picks the face, and because of >=, ties go to x
                        // before y before z. Dividing by it projects onto that face: left-handed
                        // (0.2,0.1,1) picks face 4 with (0.2,0.1), which becomes (0.6,0.55) after
                        // the final shift. A zero vector lands on face 0 and divides by zero.
                        if (absX >= absY && absX >= absZ)
                        {
                            if (xyz.x < 0)
                            {
                                // These sign choices invert the faces of uv2xyz: face 0 stores z
                                // as -u, so u comes back as -z.
                                uv.x = IxyzZ;
                                uv.y = xyz.y;
                                cubeIndex = 1;
                            }
                            else
                            {
                                uv.x = -IxyzZ;
                                uv.y = xyz.y;
                                cubeIndex = 0;
                            }
                            uv.x /= absX;
                            uv.y /= absX;
                        }
                        else if (absY >= absX && absY >= absZ)
                        {
                            if (xyz.y < 0)
                            {
                                uv.x = xyz.x;
                                uv.y = IxyzZ;
                                cubeIndex = 3;
                            }
                            else
                            {
                                uv.x = xyz.x;
                                uv.y = -IxyzZ;
                                cubeIndex = 2;
                            }
                            uv.x /= absY;
                            uv.y /= absY;
                        }
                        else
                        {
                            if (IxyzZ < 0)
                            {
                                uv.x = -xyz.x;
                                uv.y = xyz.y;
                                cubeIndex = 5;
                            }
                            else
                            {
                                uv.x = xyz.x;
                                uv.y = xyz.y;
                                cubeIndex = 4;
                            }
                            uv.x /= absZ;
                            uv.y /= absZ;
                        }

                        // Equi-angular faces take a scaled arctangent before the shift, the
                        // counterpart of the tan step in uv2longlat and uv2xyz. Plain faces just
                        // shift -1..1 to 0..1.
                        if (uvType == MathUV360.equiAngularCubemap)
                        {
                            uv.x = (Math.Atan(uv.x) * kDivAtan1 + 1.0) / 2.0;
                            uv.y = (Math.Atan(uv.y) * kDivAtan1 + 1.0) / 2.0;
                        }
                        else
                        {
                            uv.x = (uv.x + 1.0) / 2.0;
                            uv.y = (uv.y + 1.0) / 2.0;
                        }
                    }
                    break;
                case MathUV360.equiAngularCubemap:
                    {
                        // Any face index forces the per-face branch. The recursive call overwrites
                        // it with the real face, which mapCubeTo3x2 uses to place uv in the atlas
                        // before the reset to -1.
                        cubeIndex = 4;
                        xyz2uv(leftHanded);
                        mapCubeTo3x2(uv, cubeIndex);
                        cubeIndex = -1;
                    }
                    break;
                case MathUV360.fisheye:
                case MathUV360.unstitchedHorz:
                case MathUV360.unstitchedVert:
                    {
                        // Fisheye layouts take angles with the pole on z, and passing true stops
                        // longlat2uv from rotating them; longlat2uv resets inBounds itself.
                        var length = Math.Sqrt(xyz.x * xyz.x + xyz.y * xyz.y + xyz.z * xyz.z);
                        longLat.x = Math.Atan2(xyz.x, xyz.y);
                        longLat.y = Math.Asin((leftHanded ? -xyz.z : xyz.z) / length);
                        longlat2uv(true);
                    }
                    break;
                case MathUV360.equirectangular:
                case MathUV360.elliptical:
                case MathUV360.flat360:
                    {
                        // The remaining spherical layouts use the y-up frame and pass false, so no
                        // rotation happens. Elliptical ends with inBounds false there.
                        var length = Math.Sqrt(xyz.x * xyz.x + xyz.y * xyz.y + xyz.z * xyz.z);
                        longLat.x = Math.Atan2(xyz.x, leftHanded ? xyz.z : -xyz.z);
                        longLat.y = Math.Asin(xyz.y / length);
                        longlat2uv(false);
                    }
                    break;
                case MathUV360.screen:
                    {
                        // Scales x and y by 9 over the squared length: for (0.5,0.5,3) that factor
                        // is 9/9.5 ≈ 0.947, giving uv ≈ (0.474,0.474). The result is clamped into
                        // 0..1, and out-of-range values are flagged.
                        var z = 9 / xyz.lengthSquared();
                        uv.x = xyz.x * z;
                        uv.y = xyz.y * z;
                        if (uv.x < 0)
                        {
                            uv.x = 0;
                            inBounds = false;
                        }
                        else if (uv.x > 1)
                        {
                            uv.x = 1;
                            inBounds = false;
                        }
                        if (uv.y < 0)
                        {
                            uv.y = 0;
                            inBounds = false;
                        }
                        else if (uv.y > 1)
                        {
                            uv.y = 1;
                            inBounds = false;
                        }
                    }
                    break;
                default:
                    // unknow projection...
                    inBounds = false;
                    break;
            }
        }

        // UV <-> UV

        public void uv2uv(MathCoord3D source)
        {
            // Converts source's uv into this instance's uv in this instance's layout, through a
            // shared direction or longLat. source is modified too: its conversion fields and
            // inBounds are rewritten.
            source.inBounds = true;

            switch (source.uvType)
            {
                case MathUV360.cubemap:
                case MathUV360.equiAngularCubemap:
                case MathUV360.screen:
                    // Both sides use left-handed vectors, so the direction carries over unchanged.
                    // In this branch source.inBounds is not merged into this instance's flag.
                    source.uv2xyz(true);
                    xyz.x = source.xyz.x;
                    xyz.y = source.xyz.y;
                    xyz.z = source.xyz.z;
                    xyz2uv(true);
                    break;
                case MathUV360.fisheye:
                    {
                        var u = source.uv.x * 2.0 - 1.0;
                        var v = source.uv.y * 2.0 - 1.0;
                        var inRadius = Math.Sqrt(u * u + v * v);
                        // As in uv2longlat, the outside-circle case clears inBounds.
                        if (inRadius > 1.0)
                        {
                            // The fisheye angles stay in their pole-on-z frame, without the
                            // rotateLongLatUp step of uv2longlat, and longlat2uv(true) reads them
                            // in that same frame. source.fieldOfView sets the input's latitude
                            // span, and this instance's fieldOfView sets the output's.
                            longLat.x = 0;
                            longLat.y = source.fieldOfView / 4.0;
                            source.inBounds = false;
                        }
                        else
                        {
                            longLat.x = Math.Atan2(u, v);
                            longLat.y = (inRadius - 0.5) * (source.fieldOfView / 2.0);
                        }
                        longlat2uv(true);
                        // longlat2uv sets inBounds to true first, so the source's flag can only be
                        // merged after it returns.
                        if (!source.inBounds)
                        {
                            inBounds = false;
                        }
                    }
                    break;
                case MathUV360.unstitchedHorz:
                case MathUV360.unstitchedVert:
                    // Both sides are flagged and this instance's uv is left unchanged.
                    source.inBounds = false;
                    inBounds = false;
                    break;
                case MathUV360.equirectangular:
                case MathUV360.elliptical:
                    // Equirectangular and elliptical sources go through y-up longLat.
                    // source.inBounds keeps its own result and is not merged into this instance's.
                    source.uv2longlat();
                    longLat.x = source.longLat.x;
                    longLat.y = source.longLat.y;
                    longlat2uv(false);
                    break;
                case MathUV360.flat360:
                    source.inBounds = false;
                    inBounds = false;
                    break;
                default:
                    // unknow projection...
                    source.inBounds = false;
                    inBounds = false;
                    break;
            }
        }

        /// <summary>
        /// Converts source's uv through a rotation: source.uv2xyz(false) builds a right-handed
        /// direction, source.xyz and this.xyz are passed to rotation.rotateVector, and
        /// xyz2uv(false) projects this.xyz with the same handedness. source's flag is merged after
        /// xyz2uv because that call resets this instance's inBounds.
        /// </summary>
        public void uv2uv(MathCoord3D source, MathQuat rotation)
        {
            source.uv2xyz(false);
            rotation.rotateVector(source.xyz, xyz);
            xyz2uv(false);
            if (!source.inBounds)
            {
                inBounds = false;
            }
        }
    }
}
