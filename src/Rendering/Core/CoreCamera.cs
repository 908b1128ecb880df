/*
 * Keeps the matrix state for rendering (a stack of modelview matrices, a projection matrix, the
 * matrices built from them, and a viewport) and maps points between world space and screen space.
 * The location, scale, angle, skew and billboard calls all change the current modelview, which is
 * one slot of a 16-slot stack that push and pop move through. matrixFrustum and matrixOrtho also
 * record the near and far planes that projectDepth and matrixSetFarPlane read. projectPoint caches
 * a depth that projectSize uses, and boundsAreVisible chains the two and leaves its results in the
 * twoD_ fields. The unproject methods read envUnprojectMatrix, so createUnprojectMatrix must run
 * after the last matrix change.
 */
using System;
using Rendering.Mathe;
namespace Rendering.Core
{
    public class CoreCamera
    {
        /// <summary>
        /// Built from the modelview by createNormalMatrix; both transformNormal overloads read it
        /// as it was last built.
        /// </summary>
        public MathMat3 envNormalMatrix;

        /// <summary>
        /// Holds x, y, width and height, in that order, as set by setViewPort; projection, bounds
        /// tests and unprojection all read it.
        /// </summary>
        public double[] envViewport = new double[4];
        /// <summary>
        /// Always refers to one slot of stackModelview, the current top of the stack, and is never
        /// a separate matrix.
        /// </summary>
        public MathMat4 envModelviewMatrix;
        public MathMat4 envProjectionMatrix;
        public MathMat4 envMVPMatrix;
        public MathMat4 envUnprojectMatrix;
        /// <summary>
        /// Eye position and orientation used only by faceTheCamera; the caller must fill them in,
        /// and copyCamera does not copy them.
        /// </summary>
        public MathVec3 cameraLocation = new MathVec3();
        public MathVec3 cameraUpVector = new MathVec3();
        public MathVec3 cameraForwardVector = new MathVec3();

        /// <summary>
        /// Screen position, window depth, pixel radius and visibility from the most recent
        /// boundsAreVisible call.
        /// </summary>
        public double twoD_X;
        public double twoD_Y;
        public double twoD_Z;
        public double twoD_Radius;
        public bool twoD_Visible;

        private const int kStackSize = 16;
        /// <summary>
        /// Index of the current modelview slot; a push needs stackCount + 1 &lt; kStackSize and a
        /// pop needs stackCount &gt; 0.
        /// </summary>
        private int stackCount;
        private MathMat4[] stackModelview = new MathMat4[kStackSize];
        /// <summary>
        /// Scratch vectors that every unproject call and boundsAreVisible reuse, so each call
        /// overwrites what the last one left.
        /// </summary>
        private MathVec3 locNear = new MathVec3();
        private MathVec3 locFar = new MathVec3();
        private MathVec3 projectLoc = new MathVec3();
        private MathMat4 billboardMatrix = new MathMat4();

        private double envNearPlane;
        private double envFarPlane;
        /// <summary>
        /// Depth that projectPoint reads back from the modelview; projectSize divides by it.
        /// </summary>
        private double projectedDepth;

        public CoreCamera()
        {
            for (int m = 0; m < kStackSize; m++)
            {
                stackModelview[m] = new MathMat4();
            }
            // The stack starts at slot 0, with the current modelview pointing at it.
            stackCount = 0;
            envModelviewMatrix = stackModelview[stackCount];

            envProjectionMatrix = new MathMat4();
            envMVPMatrix = new MathMat4();
            envUnprojectMatrix = new MathMat4();
            envNormalMatrix = new MathMat3();
            envNearPlane = envFarPlane = projectedDepth = 0.0;
            twoD_X = twoD_Y = twoD_Z = 0.0;
            twoD_Radius = 0.0;
            twoD_Visible = false;
        }

        public void dispose()
        {
            // The modelview reference is cleared first because it aliases a stack slot that the
            // loop below disposes.
            envModelviewMatrix = null;

            if (stackModelview != null)
            {
                for (int m = 0; m < kStackSize; m++)
                {
                    stackModelview[m].dispose();
                    stackModelview[m] = null;
                }
                stackModelview = null;
            }

            if (envViewport != null)
            {
                envViewport = null;
            }
            if (envProjectionMatrix != null)
            {
                envProjectionMatrix.dispose();
                envProjectionMatrix = null;
            }
            if (envMVPMatrix != null)
            {
                envMVPMatrix.dispose();
                envMVPMatrix = null;
            }
            if (envUnprojectMatrix != null)
            {
                envUnprojectMatrix.dispose();
                envUnprojectMatrix = null;
            }
            if (envNormalMatrix != null)
            {
                envNormalMatrix.dispose();
                envNormalMatrix = null;
            }
            if (billboardMatrix != null)
            {
                billboardMatrix.dispose();
                billboardMatrix = null;
            }
            if (cameraLocation != null)
            {
                cameraLocation = null;
            }
            if (cameraUpVector != null)
            {
                cameraUpVector = null;
            }
            if (cameraForwardVector != null)
            {
                cameraForwardVector = null;
            }
            if (locNear != null)
            {
                locNear = null;
            }
            if (locFar != null)
            {
                locFar = null;
            }
            if (projectLoc != null)
            {
                projectLoc = null;
            }
        }

        /// <summary>
        /// Copies the viewport, the current modelview, the projection, the derived matrices, the
        /// last bounds result and the plane depths into this camera's own storage. The copied
        /// modelview goes into slot 0, so the source's stack depth is not carried over. The camera
        /// vectors are not copied.
        /// </summary>
        public void copyCamera(CoreCamera source)
        {
            envViewport[0] = source.envViewport[0];
            envViewport[1] = source.envViewport[1];
            envViewport[2] = source.envViewport[2];
            envViewport[3] = source.envViewport[3];

            stackCount = 0;
            envModelviewMatrix = stackModelview[stackCount];
            envModelviewMatrix.copyMatrix(source.envModelviewMatrix);
            envProjectionMatrix.copyMatrix(source.envProjectionMatrix);
            envMVPMatrix.copyMatrix(source.envMVPMatrix);
            envUnprojectMatrix.copyMatrix(source.envUnprojectMatrix);
            envNormalMatrix.copyMatrix(source.envNormalMatrix);

            twoD_X = source.twoD_X;
            twoD_Y = source.twoD_Y;
            twoD_Z = source.twoD_Z;
            twoD_Radius = source.twoD_Radius;
            twoD_Visible = source.twoD_Visible;

            envNearPlane = source.envNearPlane;
            envFarPlane = source.envFarPlane;
            projectedDepth = source.projectedDepth;
        }

        public void setViewPort(double x, double y, double width, double height)
        {
            envViewport[0] = x;
            envViewport[1] = y;
            envViewport[2] = width;
            envViewport[3] = height;
        }

        public MathMat4 createMVPMatrix()
        {
            // Projection is the left operand, so points are transformed by the modelview first and
            // then projected.
            envMVPMatrix.multiplyMatrix(envProjectionMatrix, envModelviewMatrix);
            return envMVPMatrix;
        }

        public MathMat3 createNormalMatrix(bool invertNormals)
        {
            // The normal matrix comes from whatever the current modelview holds at this moment and
            // is not updated by later transforms.
            envModelviewMatrix.createNormalMatrix(envNormalMatrix);
            if (invertNormals)
            {
                // Scaling every axis by -1 flips each transformed normal, for example to light
                // inward-facing surfaces.
                envNormalMatrix.scaleMatrix(-1.0, -1.0, -1.0);
            }
            return envNormalMatrix;
        }

        public void transformNormal(MathVec3 outNormal, MathVec3 inNormal, bool normalize)
        {
            envNormalMatrix.multiplyVector3(outNormal, inNormal);
            if (normalize)
            {
                outNormal.normalize();
            }
        }

        public void transformNormal(MathVec3 outNormal, double x, double y, double z, bool normalize)
        {
            // Allocates a temporary vector on each call; the other overload avoids that by taking
            // a vector.
            MathVec3 inVec3 = new MathVec3(x, y, z);
            envNormalMatrix.multiplyVector3(outNormal, inVec3);
            if (normalize)
            {
                outNormal.normalize();
            }
        }

        public void push()
        {
            // The new top starts as a copy of the current matrix, so later transforms change only
            // the copy until pop.
            stackModelview[++stackCount].copyMatrix(envModelviewMatrix);
            envModelviewMatrix = stackModelview[stackCount];
        }

        public void pop()
        {
            // Returns to the slot below without restoring anything; the matrix saved there is
            // unchanged because push only wrote to the slot above it.
            envModelviewMatrix = stackModelview[--stackCount];
        }

        /// <summary>
        /// true resets the current modelview slot to identity and false resets the projection; the
        /// other matrix is left alone.
        /// </summary>
        public void reset(bool modelview)
        {
            if (modelview)
            {
                envModelviewMatrix.loadIdentity();
            }
            else
            {
                envProjectionMatrix.loadIdentity();
            }
        }

        public void matrixFrustum(double left, double right, double bottom, double top, double zNear, double zFar)
        {
            // The planes are saved so that matrixSetFarPlane and projectDepth can rebuild depth
            // values later.
            envNearPlane = zNear;
            envFarPlane = zFar;
            envProjectionMatrix.createFrustumMatrix(left, right, bottom, top, zNear, zFar);
        }

        public void matrixOrtho(double left, double right, double bottom, double top, double zNear, double zFar)
        {
            envNearPlane = zNear;
            envFarPlane = zFar;
            envProjectionMatrix.createOrthoMatrix(left, right, bottom, top, zNear, zFar);
        }

        public double matrixGetFarPlane()
        {
            return envFarPlane;
        }

        /// <summary>
        /// Rewrites only the two depth terms of the projection, using the perspective formulas at
        /// column-major indices 10 and 14. With near 1 and new far 3, element 10 becomes
        /// -(3+1)/(3-1) = -2 and element 14 becomes -(2*3*1)/2 = -3. The near plane stays as last
        /// set by matrixFrustum or matrixOrtho.
        /// </summary>
        public void matrixSetFarPlane(double zFar)
        {
            envFarPlane = zFar;
            envProjectionMatrix.matrix[10] = -(envFarPlane + envNearPlane) / (envFarPlane - envNearPlane);
            envProjectionMatrix.matrix[14] = -(2.0 * envFarPlane * envNearPlane) / (envFarPlane - envNearPlane);
        }

        public void setLoc(double x, double y, double z)
        {
            // Like every transform below, this changes only the current stack slot, so push first
            // if the change must be undone.
            envModelviewMatrix.translateMatrix(x, y, z);
        }

        public void setLoc(MathVec3 loc)
        {
            envModelviewMatrix.translateMatrix(loc.x, loc.y, loc.z);
        }

        public void setScale(double x, double y, double z)
        {
            envModelviewMatrix.scaleMatrix(x, y, z);
        }

        public void setScale(double scaleFactor)
        {
            envModelviewMatrix.scaleMatrix(scaleFactor, scaleFactor, scaleFactor);
        }

        public void setScale(MathVec3 scale)
        {
            envModelviewMatrix.scaleMatrix(scale.x, scale.y, scale.z);
        }

        public void setAngle(double angle, double x, double y, double z)
        {
            envModelviewMatrix.rotateMatrix(angle, x, y, z);
        }

        public void setAngle(MathQuat quat)
        {
            envModelviewMatrix.rotateMatrix(quat);
        }

        public void setSkew(double skewX, double skewY)
        {
            envModelviewMatrix.skewMatrix(skewX, skewY);
        }

        public void faceTheCamera(MathVec3 objectLocation)
        {
            // Builds an orientation from the object's position and the camera vectors, then
            // applies it to the current modelview.
            billboardMatrix.createBillboard(objectLocation, cameraLocation, cameraUpVector, cameraForwardVector);
            envModelviewMatrix.multiplyMatrix(billboardMatrix);
        }

        public void multiplyMatrix(MathMat4 theMatrix)
        {
            envModelviewMatrix.multiplyMatrix(theMatrix);
        }

        public double getEyeDepth()
        {
            return (envModelviewMatrix.getEyeDepth());
        }

        public void getEyePosition(MathVec3 eyeLocation)
        {
            envModelviewMatrix.getEyePosition(eyeLocation);
        }

        public double getDistanceFromEye(MathVec3 eyeLocation, double locX, double locY, double locZ)
        {
            return envModelviewMatrix.getDistanceFromEye(eyeLocation, locX, locY, locZ);
        }

        public double getDistanceFromEye(MathVec3 eyeLocation)
        {
            return envModelviewMatrix.getDistanceFromEye(eyeLocation);
        }

        public bool projectPoint(double locX, double locY, double locZ, MathVec3 locScreen)
        {
            // Uses the current modelview, the projection and the viewport. The modelview also
            // records the depth, which is copied next so that projectSize can use it.
            bool success = envModelviewMatrix.project(locX, locY, locZ, envProjectionMatrix, envViewport, locScreen);
            projectedDepth = envModelviewMatrix.renderProjectedDepth;
            return success;
        }

        /// <summary>
        /// Converts a distance in front of the near plane into a window depth from 0 to 1, using
        /// the projection's depth terms. With near 1 and far 3 (elements 10 = -2 and 14 = -3), a
        /// depth of 1 becomes 2, then (-2*-2 - 3)/2 = 0.5, and (1 + 0.5)*0.5 = 0.75. Zero returns 0
        /// straight away.
        /// </summary>
        public double projectDepth(double depth)
        {
            if (depth == 0.0)
            {
                return 0.0;
            }

            depth += envNearPlane;
            depth = (envProjectionMatrix.matrix[10] * -depth + envProjectionMatrix.matrix[14]) / depth;

            return (1.0 + depth) * 0.5;
        }

        /// <summary>
        /// Turns a world-space size into pixels at the depth of the last projectPoint call. With
        /// element 0 = 1, size 2, depth 4 and a viewport width of 800: 1*2/4*0.5*800 = 200. A zero
        /// size or a zero depth returns 0, which also avoids dividing by zero.
        /// </summary>
        public double projectSize(double size)
        {
            if (size == 0.0 || projectedDepth == 0.0)
            {
                return 0.0;
            }
            return (envProjectionMatrix.matrix[0] * size / projectedDepth * 0.5 * envViewport[2]);
        }

        public bool locationInBounds(double screenX, double screenY, double margin)
        {
            // The viewport is shrunk by the margin on every side, and the right and bottom limits
            // are exclusive. With a viewport of 0,0,100,100 and a margin of 10, x must be in [10,
            // 90).
            if (screenX < envViewport[0] + margin || screenX >= envViewport[0] + envViewport[2] - margin ||
                screenY < envViewport[1] + margin || screenY >= envViewport[1] + envViewport[3] - margin)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Projects the centre, records it in the twoD_ fields, and then rejects it in three
        /// stages: a window depth outside [0,1], a depth nearer than minDistFromCamera, or a circle
        /// of the projected radius lying entirely outside the viewport. twoD_Radius is updated only
        /// when the first two tests pass and keeps its old value otherwise.
        /// </summary>
        public bool boundsAreVisible(double locX, double locY, double locZ, double radius, double minDistFromCamera)
        {
            projectPoint(locX, locY, locZ, projectLoc);
            twoD_X = projectLoc.x;
            twoD_Y = projectLoc.y;
            twoD_Z = projectLoc.z;

            if (twoD_Z < 0.0 || twoD_Z > 1.0)
            {
                twoD_Visible = false;
            }
            else if (twoD_Z < projectDepth(minDistFromCamera))
            {
                twoD_Visible = false;
            }
            else
            {
                twoD_Visible = true;
                twoD_Radius = projectSize(radius);

                if (twoD_X + twoD_Radius < envViewport[0] || twoD_X - twoD_Radius > envViewport[0] + envViewport[2] ||
                    twoD_Y + twoD_Radius < envViewport[1] || twoD_Y - twoD_Radius > envViewport[1] + envViewport[3])
                {
                    twoD_Visible = false;
                }
            }

            return twoD_Visible;
        }

        /// <summary>
        /// Sums (x2-x1)(y2+y1) over the three edges, which gives the signed area's sign. For (0,0),
        /// (0,1), (1,0) the sum is 0 + 1 + 0 = 1, so the result is true, which is clockwise when y
        /// points up. A zero area, meaning collinear points, also returns true.
        /// </summary>
        public static bool isClockwise(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double area = (x2 - x1) * (y2 + y1) + (x3 - x2) * (y3 + y2) + (x1 - x3) * (y1 + y3);
            if (area < 0.0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Projects all three vertices to screen coordinates and applies the same sign test as
        /// isClockwise. As a side effect, projectedDepth is left at the third vertex's depth for
        /// later projectSize calls.
        /// </summary>
        public bool lookingAtBack(double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3)
        {
            MathVec3 locScreen = new MathVec3();
            projectPoint(x1, y1, z1, locScreen);
            x1 = locScreen.x;
            y1 = locScreen.y;
            projectPoint(x2, y2, z2, locScreen);
            x2 = locScreen.x;
            y2 = locScreen.y;
            projectPoint(x3, y3, z3, locScreen);
            x3 = locScreen.x;
            y3 = locScreen.y;

            double area = (x2 - x1) * (y2 + y1) + (x3 - x2) * (y3 + y2) + (x1 - x3) * (y1 + y3);
            if (area < 0.0)
            {
                return false;
            }
            return true;
        }

        public void createUnprojectMatrix()
        {
            // Rebuilds envMVPMatrix as well, so the cached MVP always matches the last unproject
            // matrix built here.
            envMVPMatrix.multiplyMatrix(envProjectionMatrix, envModelviewMatrix);
            envUnprojectMatrix.invertMatrix(envMVPMatrix);
        }

        /// <summary>
        /// Writes the inverse into the caller's matrix, but still overwrites this camera's
        /// envMVPMatrix.
        /// </summary>
        public void createUnprojectMatrix(MathMat4 unprojectMatrix)
        {
            envMVPMatrix.multiplyMatrix(envProjectionMatrix, envModelviewMatrix);
            unprojectMatrix.invertMatrix(envMVPMatrix);
        }

        /// <summary>
        /// Unprojects the screen point at window depths 0 and 1 to get the ends of its ray, then
        /// interpolates along the ray to the plane z = worldZ. If near z is 0, far z is -10 and
        /// worldZ is -5, the factor is 0.5 and x and y lie halfway between the two ends. Returns
        /// false if either unprojection fails.
        /// </summary>
        public bool unprojectPoint(double screenX, double screenY, double worldZ, MathVec3 loc3D)
        {
            if (!envUnprojectMatrix.unProjectFast(screenX, screenY, 0.0, envViewport, locNear))
            {
                return false;
            }
            if (!envUnprojectMatrix.unProjectFast(screenX, screenY, 1.0, envViewport, locFar))
            {
                return false;
            }

            double factor = (worldZ - locNear.z) / (locFar.z - locNear.z);
            loc3D.x = (locFar.x - locNear.x) * factor + locNear.x;
            loc3D.y = (locFar.y - locNear.y) * factor + locNear.y;
            loc3D.z = worldZ;
            return true;
        }

        public bool unprojectPoint(double screenX, double screenY, double worldZ, MathVec3 loc3D, MathMat4 unprojectMatrix)
        {
            if (!unprojectMatrix.unProjectFast(screenX, screenY, 0.0, envViewport, locNear))
            {
                return false;
            }
            if (!unprojectMatrix.unProjectFast(screenX, screenY, 1.0, envViewport, locFar))
            {
                return false;
            }

            double factor = (worldZ - locNear.z) / (locFar.z - locNear.z);
            loc3D.x = (locFar.x - locNear.x) * factor + locNear.x;
            loc3D.y = (locFar.y - locNear.y) * factor + locNear.y;
            loc3D.z = worldZ;
            return true;
        }

        /// <summary>
        /// dir3D first receives the far point and is then turned in place into the unit vector from
        /// the near point to the far point.
        /// </summary>
        public bool unprojectDirection(double screenX, double screenY, MathVec3 dir3D)
        {
            if (!envUnprojectMatrix.unProjectFast(screenX, screenY, 0.0, envViewport, locNear))
            {
                return false;
            }
            if (!envUnprojectMatrix.unProjectFast(screenX, screenY, 1.0, envViewport, dir3D))
            {
                return false;
            }

            dir3D.x -= locNear.x;
            dir3D.y -= locNear.y;
            dir3D.z -= locNear.z;
            dir3D.normalize();
            return true;
        }

        /// <summary>
        /// Keeps only the x and y of the ray and scales them to unit length within the xy plane.
        /// </summary>
        public bool unprojectDirection2D(double screenX, double screenY, MathVec2 dir2D)
        {
            if (!envUnprojectMatrix.unProjectFast(screenX, screenY, 0.0, envViewport, locNear))
            {
                return false;
            }
            if (!envUnprojectMatrix.unProjectFast(screenX, screenY, 1.0, envViewport, locFar))
            {
                return false;
            }

            dir2D.x = locFar.x - locNear.x;
            dir2D.y = locFar.y - locNear.y;
            double temp = 1.0 / Math.Sqrt(dir2D.x * dir2D.x + dir2D.y * dir2D.y);
            dir2D.x *= temp;
            dir2D.y *= temp;
            return true;
        }
    }
}
