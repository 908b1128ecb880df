/*
 * Stores one skeleton bone: its joint pivot, its parent index and two sets of transforms. The
 * local set (offset, scale, rotation) is set directly or filled from motion keys. The end set
 * (endLocation, endScale, endRotation) holds a final placement. createMatrix turns either set into
 * a 4x4 matrix pivoting about the joint. Every transform setter clears done so other code can tell
 * the bone needs reprocessing. fileWrite and fileRead persist only the name, parent index and
 * joint.
 */
using Rendering.Mathe;
using Rendering.FileIO;
using Rendering.Core;

namespace Rendering.Model
{
    public class MdlBone
    {
        // file data
        private static readonly int kTagParent = FileReader.tagToInt("pa");
        /// <summary>
        /// Two-character tags packed into ints once, so fileRead compares integers instead of
        /// strings.
        /// </summary>
        private static readonly int kTagJoint = FileReader.tagToInt("jl");

        public string name;
        public int index;
        /// <summary>
        /// Offsets precomputed from index by the constructor; bone 3 gives 27 and 48.
        /// </summary>
        public int index9;
        public int index16;
        /// <summary>
        /// -1 marks a root bone with no parent.
        /// </summary>
        public int parentIndex;
        public int connectIndex;
        public int usageCount;
        public bool flaggedForDelete;

        public double maxChaseDistance;
        public double chaseRatioPer60th;

        public MathVec3 chaseLocation;
        public MathVec3 joint;
        public MathVec3 offset;
        public MathVec3 scale;
        public MathQuat rotation;
        public MathVec3 endLocation;
        public MathVec3 endScale;
        public MathQuat endRotation;
        public MdlMotion boneMotion;

        public bool scaleBeforeRotate;
        public bool done;

        public MdlBone(int boneIndex)
        {
            this.name = "";
            this.index = boneIndex;
            this.index9 = this.index * 9;
            this.index16 = this.index * 16;
            this.parentIndex = -1;
            this.connectIndex = -1;
            this.usageCount = 0;
            this.flaggedForDelete = false;
            this.maxChaseDistance = 0.0;
            this.chaseRatioPer60th = 0.9;
            this.chaseLocation = new MathVec3();
            this.joint = new MathVec3();
            this.offset = new MathVec3();
            this.scale = new MathVec3(1.0, 1.0, 1.0);
            this.rotation = new MathQuat();
            this.endLocation = new MathVec3();
            this.endScale = new MathVec3(1.0, 1.0, 1.0);
            this.endRotation = new MathQuat();
            this.boneMotion = null;
            this.scaleBeforeRotate = false;
            this.done = false;
        }

        public void dispose()
        {
            this.deleteMotion();
            if (this.joint != null)
            {
                this.joint = null;
            }
            if (this.offset != null)
            {
                this.offset = null;
            }
            if (this.scale != null)
            {
                this.scale = null;
            }
            if (this.rotation != null)
            {
                this.rotation = null;
            }
            if (this.endLocation != null)
            {
                this.endLocation = null;
            }
            if (this.endScale != null)
            {
                this.endScale = null;
            }
            if (this.endRotation != null)
            {
                this.endRotation = null;
            }
        }

        /// <summary>
        /// Copies the bone's data but not index, index9, index16, chase ratio, chase location or
        /// scaleBeforeRotate. The target keeps its own slot. Motion is deep-copied into an existing
        /// or new MdlMotion, or disposed when the source has none.
        /// </summary>
        public void copy(MdlBone source)
        {
            this.name = source.name;
            this.parentIndex = source.parentIndex;
            this.connectIndex = source.connectIndex;
            this.usageCount = source.usageCount;
            this.flaggedForDelete = source.flaggedForDelete;
            this.done = source.done;

            this.maxChaseDistance = source.maxChaseDistance;
            this.joint.copy(source.joint);
            this.offset.copy(source.offset);
            this.scale.copy(source.scale);
            this.rotation.copy(source.rotation);
            this.endLocation.copy(source.endLocation);
            this.endScale.copy(source.endScale);
            this.endRotation.copy(source.endRotation);
            if (source.boneMotion == null)
            {
                if (this.boneMotion != null)
                {
                    this.boneMotion.dispose();
                    this.boneMotion = null;
                }
            }
            else
            {
                if (this.boneMotion == null)
                {
                    this.boneMotion = new MdlMotion();
                }
                this.boneMotion.copy(source.boneMotion);
            }
        }

        /// <summary>
        /// Returns both the local and end transforms to identity: zero offset and location, unit
        /// scale, identity rotations.
        /// </summary>
        public void resetTransformations()
        {
            this.offset.x = 0.0;
            this.offset.y = 0.0;
            this.offset.z = 0.0;
            this.scale.x = 1.0;
            this.scale.y = 1.0;
            this.scale.z = 1.0;
            this.rotation.loadIdentity();
            this.endLocation.x = 0.0;
            this.endLocation.y = 0.0;
            this.endLocation.z = 0.0;
            this.endScale.x = 1.0;
            this.endScale.y = 1.0;
            this.endScale.z = 1.0;
            this.endRotation.loadIdentity();
            this.done = false;
        }

        public void setOffset(double x, double y, double z)
        {
            this.offset.x = x;
            this.offset.y = y;
            this.offset.z = z;
            this.done = false;
        }

        public void addOffset(double x, double y, double z)
        {
            this.offset.x += x;
            this.offset.y += y;
            this.offset.z += z;
            this.done = false;
        }

        public void setScale(double scaleXYZ)
        {
            this.scale.x = scaleXYZ;
            this.scale.y = scaleXYZ;
            this.scale.z = scaleXYZ;
            this.done = false;
        }

        public void setScale(double x, double y, double z)
        {
            this.scale.x = x;
            this.scale.y = y;
            this.scale.z = z;
            this.done = false;
        }

        /// <summary>
        /// Multiplies rather than adds: scale 1.5 followed by addScale(2) gives 3.
        /// </summary>
        public void addScale(double scaleXYZ)
        {
            this.scale.x *= scaleXYZ;
            this.scale.y *= scaleXYZ;
            this.scale.z *= scaleXYZ;
            this.done = false;
        }

        public void addScale(double x, double y, double z)
        {
            this.scale.x *= x;
            this.scale.y *= y;
            this.scale.z *= z;
            this.done = false;
        }

        /// <summary>
        /// create replaces the rotation, whereas addAngle's rotate composes onto the current one.
        /// </summary>
        public void setAngle(double angle, double x, double y, double z)
        {
            this.rotation.create(angle, x, y, z);
            this.done = false;
        }

        public void addAngle(double angle, double x, double y, double z)
        {
            this.rotation.rotate(angle, x, y, z);
            this.done = false;
        }

        /// <summary>
        /// Applies the end placement in reverse order: inverse end rotation, then the given uniform
        /// scale, then minus endLocation. Content drawn afterwards is expressed relative to the
        /// bone end.
        /// </summary>
        public void applyToModelview(MathMat4 modelview, double scale)
        {
            MathQuat invertRotation = new MathQuat(endRotation);
            invertRotation.inverse();
            modelview.rotateMatrix(invertRotation);
            modelview.scaleMatrix(scale, scale, scale);
            modelview.translateMatrix(-this.endLocation.x, -this.endLocation.y, -this.endLocation.z);
        }

        /// <summary>
        /// Both forms move to a point, rotate and scale, then translate by minus the joint, so the
        /// bone pivots about its joint. With joint (1,0,0), zero offset and any rotation, the joint
        /// itself maps back to (1,0,0). The final form translates to endLocation as an absolute
        /// position; the local form translates to joint plus offset.
        /// </summary>
        public void createMatrix(MathMat4 matrix, bool getFinalTransform)
        {
            if (getFinalTransform)
            {
                matrix.createTranslateMatrix(this.endLocation.x, this.endLocation.y, this.endLocation.z);
                // When scaleBeforeRotate is true, scale is appended after rotation, so in the
                // product it sits nearer the vertex than the rotation does.
                if (this.scaleBeforeRotate)
                {
                    matrix.rotateMatrix(this.endRotation);
                    // Scaling is skipped when all three factors are exactly 1, saving a matrix
                    // multiply.
                    if (this.endScale.x != 1.0 || this.endScale.y != 1.0 || this.endScale.z != 1.0)
                    {
                        matrix.scaleMatrix(this.endScale.x, this.endScale.y, this.endScale.z);
                    }
                }
                else
                {
                    if (this.endScale.x != 1.0 || this.endScale.y != 1.0 || this.endScale.z != 1.0)
                    {
                        matrix.scaleMatrix(this.endScale.x, this.endScale.y, this.endScale.z);
                    }
                    matrix.rotateMatrix(this.endRotation);
                }
                matrix.translateMatrix(-this.joint.x, -this.joint.y, -this.joint.z);
            }
            else
            {
                matrix.createTranslateMatrix(this.joint.x + this.offset.x, this.joint.y + this.offset.y, this.joint.z + this.offset.z);
                if (this.scaleBeforeRotate)
                {
                    matrix.rotateMatrix(this.rotation);
                    if (this.scale.x != 1.0 || this.scale.y != 1.0 || this.scale.z != 1.0)
                    {
                        matrix.scaleMatrix(this.scale.x, this.scale.y, this.scale.z);
                    }
                }
                else
                {
                    if (this.scale.x != 1.0 || this.scale.y != 1.0 || this.scale.z != 1.0)
                    {
                        matrix.scaleMatrix(this.scale.x, this.scale.y, this.scale.z);
                    }
                    matrix.rotateMatrix(this.rotation);
                }
                matrix.translateMatrix(-this.joint.x, -this.joint.y, -this.joint.z);
            }
        }

        /// <summary>
        /// Transforms the joint position in place, moving the pivot used by later createMatrix
        /// calls.
        /// </summary>
        public void applyMatrix(MathMat4 theMatrix)
        {
            theMatrix.multiplyVector3(this.joint);
        }

        public void rotate(MathQuat rotation)
        {
            rotation.rotateVector(this.joint, this.joint);
        }

        public void deleteMotion()
        {
            if (this.boneMotion != null)
            {
                this.boneMotion.dispose();
                this.boneMotion = null;
            }
        }

        /// <summary>
        /// Leaves an empty motion ready for new keys, reusing the existing object when there is
        /// one.
        /// </summary>
        public void resetMotion()
        {
            if (this.boneMotion == null)
            {
                this.boneMotion = new MdlMotion();
            }
            else
            {
                this.boneMotion.reset();
            }
        }

        /// <summary>
        /// Keys drive the bone only when there is a nonzero duration and at least one key. The
        /// offset comes from the interpolated location, the rotation from the interpolated
        /// quaternion, and the scale is forced back to 1. Otherwise resetStaticBone returns the
        /// bone to rest. done is cleared in every case.
        /// </summary>
        public void processMotion(double theTime, double fullDuration, bool looping, bool resetStaticBone)
        {
            if (fullDuration != 0.0 && this.boneMotion != null && this.boneMotion.numKeys > 0)
            {
                this.boneMotion.processMotion(theTime, fullDuration, looping);
                this.offset.x = this.boneMotion.interLoc.x;
                this.offset.y = this.boneMotion.interLoc.y;
                this.offset.z = this.boneMotion.interLoc.z;
                this.scale.x = 1.0;
                this.scale.y = 1.0;
                this.scale.z = 1.0;
                this.rotation.copy(this.boneMotion.interQuat);
            }
            else if (resetStaticBone)
            {
                this.offset.x = 0.0;
                this.offset.y = 0.0;
                this.offset.z = 0.0;
                this.scale.x = 1.0;
                this.scale.y = 1.0;
                this.scale.z = 1.0;
                this.rotation.loadIdentity();
            }
            this.done = false;
        }

        #region file methods

        public void fileWrite(FileWriter fileWriter, int startTag)
        {
            // Writes the name quoted so spaces survive, then the parent and joint tags, closing
            // the scope with an end tag.
            fileWriter.writeTagWithString(startTag, "\"" + this.name + "\"", '[');
            fileWriter.writeTagWithInt(MdlBone.kTagParent, this.parentIndex, ' ');
            fileWriter.writeTagWithVector3(MdlBone.kTagJoint, this.joint, ' ', 9);
            fileWriter.writeEndTag();
        }

        public void fileRead(FileReader dataReader)
        {
            // The name comes from data already read with the bone's start tag; child tags follow
            // until the end tag.
            this.name = dataReader.readData;
            while (dataReader.readNextTag())
            {
                if (dataReader.readTag == FileReader.kIntEndTag)
                {
                    break;
                }
                else if (dataReader.readTag == MdlBone.kTagParent)
                {
                    // The current parentIndex is passed as the second argument to readDataAsInt.
                    this.parentIndex = dataReader.readDataAsInt(this.parentIndex);
                }
                else if (dataReader.readTag == MdlBone.kTagJoint)
                {
                    dataReader.readDataAsVector3(this.joint);
                }
                else dataReader.skipScopeOfTag();
            }
        }

        #endregion
    }

}
