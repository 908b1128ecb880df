/*
 * Holds a bone hierarchy and inverse-kinematics chains for an MdlModel, turns each bone's local
 * rotation, scale and offset into model-space end transforms, and packs them into per-bone float
 * matrices that are either handed to the shader or used to skin the model's meshes on the CPU.
 * Edits that renumber bones first store each bone's new position in its index fields, then rewrite
 * every parent, connect, IK and mesh reference through useNewBoneIndexes, and only then reorder
 * boneArray. End transforms are computed lazily and guarded by each bone's done flag, so the flags
 * must be cleared before motion, physics and IK results are recomputed. Several helpers find bones
 * by fixed names to pose limbs, blink eyelids, prune bones to the shader limit and add root, hips,
 * pelvis and IK bones.
 */
using System;
using System.Linq;

using Rendering.FileIO;
using Rendering.Mathe;
using Rendering.Core;
using Rendering.Platform;

namespace Rendering.Model
{
  /// <summary>
  /// This class holds a skeleton for use by an MdlModel.  Some code assumes
  /// that the animated model is a humanoid.  Doesn't really need to be, some is
  /// more general.
  /// </summary>
  public class MdlSkeleton
  {
    /// <summary>
    /// Calls getNumShaderBones only to fill the static numShaderBones cache, because
    /// deleteLeastUsedBones and sendMatricesToShader read that field directly. Every array starts
    /// null and is built later by addNewBone, addNewIK, copy or fileRead.
    /// </summary>
    public MdlSkeleton()
    {
      MdlSkeleton.getNumShaderBones();
      this.numBones = 0;
      this.boneArray = null;
      this.numIKs = 0;
      this.ikArray = null;
      this.boneMatrix = null;
      this.boneNormalMatrix = null;
      this.motionDuration = 0.0;
      this.motionTime = 0.0;
      this.blinkTimer = 0.0;
      this.blinkRatio = 0.0;
      this.logText = null;
    }


    /// <summary>
    /// Copies a 16-element matrix into the bone's slot of boneMatrix, which starts at its index16
    /// (index times 16), narrowing each element to float. boneMatrix must already be allocated for
    /// numBones bones.
    /// </summary>
    private void setBoneMatrix(
      int boneIndex,
      MathMat4 inMatrix)
    {
      int index, i;

      index = this.boneArray[boneIndex].index16;
      for (i = 0; i < 16; i++)
      {
        this.boneMatrix[index + i] = (float)inMatrix.matrix[i];
      }
    }


    /// <summary>
    /// Multiplies a vector by the bone's 3x3 normal matrix, stored column-major at index9, so
    /// element 3 is row 0 column 1. x and y are held in locals until z is written, which lets
    /// inVector and outVector be the same object, as applyTransformations passes them.
    /// </summary>
    private void applyBoneToNormal(
      int boneIndex,
      MathVec3 inVector,
      MathVec3 outVector)
    {
      int index, i;
      double x, y;

      index = this.boneArray[boneIndex].index9;
      x = this.boneNormalMatrix[index + 0] * inVector.x +
        this.boneNormalMatrix[index + 3] * inVector.y +
        this.boneNormalMatrix[index + 6] * inVector.z;
      y = this.boneNormalMatrix[index + 1] * inVector.x +
        this.boneNormalMatrix[index + 4] * inVector.y +
        this.boneNormalMatrix[index + 7] * inVector.z;
      outVector.z = this.boneNormalMatrix[index + 2] * inVector.x +
        this.boneNormalMatrix[index + 5] * inVector.y +
        this.boneNormalMatrix[index + 8] * inVector.z;
      outVector.x = x;
      outVector.y = y;
    }


    /// <summary>
    /// Builds the inverse transpose of the upper-left 3x3 of the bone's 4x4 matrix, which keeps
    /// normals perpendicular to surfaces under non-uniform scale. Each output entry is a cofactor
    /// divided by the determinant, written column-major at index9.
    /// </summary>
    private bool createNormalMatrix(int boneIndex)
    {
      int bIndex, nIndex;
      float det;

      bIndex = this.boneArray[boneIndex].index16;
      nIndex = this.boneArray[boneIndex].index9;

      // normal matrix is based on linear and scaling, not translation or perspective
      det = this.boneMatrix[bIndex + 0] * (this.boneMatrix[bIndex + 5] * this.boneMatrix[bIndex + 10] -
          this.boneMatrix[bIndex + 9] * this.boneMatrix[bIndex + 6]) -
        this.boneMatrix[bIndex + 1] * (this.boneMatrix[bIndex + 4] * this.boneMatrix[bIndex + 10] -
          this.boneMatrix[bIndex + 6] * this.boneMatrix[bIndex + 8]) +
        this.boneMatrix[bIndex + 2] * (this.boneMatrix[bIndex + 4] * this.boneMatrix[bIndex + 9] -
          this.boneMatrix[bIndex + 5] * this.boneMatrix[bIndex + 8]);
      // Only an exactly zero determinant is rejected; in that case nothing is written and the
      // bone's nine entries keep their earlier values, which are zero if the array was just
      // allocated.
      if (det == 0.0)
      {
        return false;
      }
      // The reciprocal is taken once so the nine entries below are products rather than divisions.
      // Example: for a uniform scale of 2 the determinant is 8, det becomes 0.125, and each
      // diagonal cofactor of 4 yields 0.5.
      det = 1.0f / det;

      this.boneNormalMatrix[nIndex + 0] = det * (this.boneMatrix[bIndex + 5] * this.boneMatrix[bIndex + 10] -
        this.boneMatrix[bIndex + 9] * this.boneMatrix[bIndex + 6]);
      this.boneNormalMatrix[nIndex + 3] = det * -(this.boneMatrix[bIndex + 1] * this.boneMatrix[bIndex + 10] -
        this.boneMatrix[bIndex + 2] * this.boneMatrix[bIndex + 9]);
      this.boneNormalMatrix[nIndex + 6] = det * (this.boneMatrix[bIndex + 1] * this.boneMatrix[bIndex + 6] -
        this.boneMatrix[bIndex + 2] * this.boneMatrix[bIndex + 5]);
      this.boneNormalMatrix[nIndex + 1] = det * -(this.boneMatrix[bIndex + 4] * this.boneMatrix[bIndex + 10] -
        this.boneMatrix[bIndex + 6] * this.boneMatrix[bIndex + 8]);
      this.boneNormalMatrix[nIndex + 4] = det * (this.boneMatrix[bIndex + 0] * this.boneMatrix[bIndex + 10] -
        this.boneMatrix[bIndex + 2] * this.boneMatrix[bIndex + 8]);
      this.boneNormalMatrix[nIndex + 7] = det * -(this.boneMatrix[bIndex + 0] * this.boneMatrix[bIndex + 6] -
        this.boneMatrix[bIndex + 4] * this.boneMatrix[bIndex + 2]);
      this.boneNormalMatrix[nIndex + 2] = det * (this.boneMatrix[bIndex + 4] * this.boneMatrix[bIndex + 9] -
        this.boneMatrix[bIndex + 8] * this.boneMatrix[bIndex + 5]);
      this.boneNormalMatrix[nIndex + 5] = det * -(this.boneMatrix[bIndex + 0] * this.boneMatrix[bIndex + 9] -
        this.boneMatrix[bIndex + 8] * this.boneMatrix[bIndex + 1]);
      this.boneNormalMatrix[nIndex + 8] = det * (this.boneMatrix[bIndex + 0] * this.boneMatrix[bIndex + 5] -
        this.boneMatrix[bIndex + 4] * this.boneMatrix[bIndex + 1]);

      return true;
    }


    /// <summary>
    /// Adds one to the bone and, by recursion, to each ancestor, so a reference to a bone also
    /// counts as use of the whole chain above it. The chain stops at a parentIndex outside
    /// 0..numBones-1; the recursion has no depth limit of its own.
    /// </summary>
    private void increaseUsageCount(int boneIndex)
    {
      this.boneArray[boneIndex].usageCount++;
      if (this.boneArray[boneIndex].parentIndex >= 0 && this.boneArray[boneIndex].parentIndex < this.numBones)
      {
        increaseUsageCount(this.boneArray[boneIndex].parentIndex);
      }
    }


    /// <summary>
    /// Recomputes usageCount from scratch: references from mesh vertex bone indexes, from each bone
    /// to its parent, and from IK bones, targets and links, each propagated up the parent chain.
    /// Negative or too large indexes are ignored.
    /// </summary>
    private void countBoneUsage(MdlModel theModel)
    {
      MdlMesh currentMesh;
      MdlIK theIK;
      MdlIK.ikLink theLink;
      int boneIndex, meshIndex, i, k;

      for (boneIndex = 0; boneIndex < this.numBones; boneIndex++)
      {
        this.boneArray[boneIndex].usageCount = 0;
      }

      for (meshIndex = 0; meshIndex < theModel.numMeshes; meshIndex++)
      {
        currentMesh = theModel.meshArray[meshIndex];
        for (i = 0; i < currentMesh.numBoneIndexes; i++)
        {
          if (currentMesh.boneIndexArray[i] >= 0 && currentMesh.boneIndexArray[i] < this.numBones)
          {
            increaseUsageCount(currentMesh.boneIndexArray[i]);
          }
        }
      }

      // Counting each bone's parent here, and through it that parent's ancestors, gives every bone
      // with a child a nonzero count, so a zero count marks a leaf that no mesh or IK refers to.
      for (boneIndex = 0; boneIndex < this.numBones; boneIndex++)
      {
        if (this.boneArray[boneIndex].parentIndex >= 0 && this.boneArray[boneIndex].parentIndex < this.numBones)
        {
          increaseUsageCount(this.boneArray[boneIndex].parentIndex);
        }
      }

      for (i = 0; i < this.numIKs; i++)
      {
        theIK = this.ikArray[i];
        if (theIK.ikBone >= 0 && theIK.ikBone < this.numBones)
        {
          increaseUsageCount(theIK.ikBone);
        }
        if (theIK.targetBone >= 0 && theIK.targetBone < this.numBones)
        {
          increaseUsageCount(theIK.targetBone);
        }
        for (k = 0; k < theIK.numLinks; k++)
        {
          theLink = theIK.links[k];
          if (theLink.linkBone >= 0 && theLink.linkBone < this.numBones)
          {
            increaseUsageCount(theLink.linkBone);
          }
        }
      }
    }


    /// <summary>
    /// Rewrites every stored bone reference from an old array position to the value in that bone's
    /// index field. It must run while boneArray is still in the old order and after the index
    /// fields hold the new positions, as moveBone and deleteFlaggedBones arrange; a second run
    /// would treat already remapped values as old positions. theModel may be null, and then only
    /// skeleton references are rewritten.
    /// </summary>
    private void useNewBoneIndexes(MdlModel theModel)
    {
      MdlMesh currentMesh;
      int meshIndex;
      MdlIK theIK;
      MdlIK.ikLink theLink;
      int i, k;

      if (theModel != null)
      {
        for (meshIndex = 0; meshIndex < theModel.numMeshes; meshIndex++)
        {
          currentMesh = theModel.meshArray[meshIndex];
          for (i = 0; i < currentMesh.numBoneIndexes; i++)
          {
            if (currentMesh.boneIndexArray[i] >= 0 && currentMesh.boneIndexArray[i] < this.numBones)
            {
              // Example: if bone 3 moves to position 2, a vertex that listed 3 now lists
              // boneArray[3].index, which is 2.
              currentMesh.boneIndexArray[i] = this.boneArray[currentMesh.boneIndexArray[i]].index;
            }
          }
        }
      }

      for (i = 0; i < this.numBones; i++)
      {
        if (this.boneArray[i].parentIndex >= 0 && this.boneArray[i].parentIndex < this.numBones)
        {
          this.boneArray[i].parentIndex = this.boneArray[this.boneArray[i].parentIndex].index;
        }
        if (this.boneArray[i].connectIndex >= 0 && this.boneArray[i].connectIndex < this.numBones)
        {
          this.boneArray[i].connectIndex = this.boneArray[this.boneArray[i].connectIndex].index;
        }
      }

      for (i = 0; i < this.numIKs; i++)
      {
        theIK = this.ikArray[i];
        if (theIK.ikBone >= 0 && theIK.ikBone < this.numBones)
        {
          theIK.ikBone = this.boneArray[theIK.ikBone].index;
        }
        if (theIK.targetBone >= 0 && theIK.targetBone < this.numBones)
        {
          theIK.targetBone = this.boneArray[theIK.targetBone].index;
        }
        for (k = 0; k < theIK.numLinks; k++)
        {
          theLink = theIK.links[k];
          if (theLink.linkBone >= 0 && theLink.linkBone < this.numBones)
          {
            theLink.linkBone = this.boneArray[theLink.linkBone].index;
          }
        }
      }
    }


    // http://stackoverflow.com/questions/36879518/how-to-get-elapsed-time-frame-independent-variable-movements
    // pow() is a slow operation, so calculate the results for several
    // frame times, based on a typical frame time of 60th of a second.
    // For other values calculate on the fly.
    private double elapsedPow(CoreRender renderEngine,
      double powPer60th)
    {
      // The ratio is scaled by 1000 and truncated, so nearby ratios share a precomputed case:
      // 0.9505 becomes 950 and returns elapsedPow95. A ratio such as 0.85 matches no case and is
      // raised to elapsed60ths directly, giving 0.7225 when two 60ths have elapsed.
      switch ((int)(powPer60th * 1000.0))
      {
        case 999: return renderEngine.elapsedPow999;
        case 995: return renderEngine.elapsedPow995;
        case 990: return renderEngine.elapsedPow99;
        case 985: return renderEngine.elapsedPow985;
        case 980: return renderEngine.elapsedPow98;
        case 970: return renderEngine.elapsedPow97;
        case 960: return renderEngine.elapsedPow96;
        case 950: return renderEngine.elapsedPow95;
        case 940: return renderEngine.elapsedPow94;
        case 900: return renderEngine.elapsedPow90;
        case 800: return renderEngine.elapsedPow80;
        default: return Math.Pow(powPer60th, renderEngine.elapsed60ths);
      }
    }


    /// <summary>
    /// Computes the bone's endRotation, endScale and endLocation in model space from its local
    /// rotation, scale, offset and rest joint, computing the parent first when its done flag is
    /// clear. A bone with a negative parentIndex takes masterBone as its parent, and with no
    /// masterBone it is a root whose end location is its joint plus offset.
    /// </summary>
    private void getFinalBoneTransforms(
      int boneIndex,
      MdlBone masterBone)
    {
      MdlBone theBone, parentBone;

      theBone = this.boneArray[boneIndex];
      // Marking done before the work means later requests for this bone, including those made
      // while computing its children, reuse the stored values instead of recomputing them.
      theBone.done = true;

      parentBone = masterBone;
      if (theBone.parentIndex >= 0)
      {
        parentBone = this.boneArray[theBone.parentIndex];
      }

      if (parentBone == null)
      {
        theBone.endLocation.x = theBone.joint.x + theBone.offset.x;
        theBone.endLocation.y = theBone.joint.y + theBone.offset.y;
        theBone.endLocation.z = theBone.joint.z + theBone.offset.z;
        theBone.endScale.x = theBone.scale.x;
        theBone.endScale.y = theBone.scale.y;
        theBone.endScale.z = theBone.scale.z;
        theBone.endRotation.copy(theBone.rotation);
      }
      else
      {
        if (!parentBone.done)
        {
          getFinalBoneTransforms(theBone.parentIndex, masterBone);
        }

        // Rotation composes parent first, so a child inherits its parent's orientation before
        // applying its own; scale multiplies per axis the same way.
        theBone.endRotation.multiply(parentBone.endRotation, theBone.rotation);

        theBone.endScale.x = theBone.scale.x * parentBone.endScale.x;
        theBone.endScale.y = theBone.scale.y * parentBone.endScale.y;
        theBone.endScale.z = theBone.scale.z * parentBone.endScale.z;

        // The location is the bone's rest offset from its parent's joint plus its own offset,
        // transformed by the parent's end scale and rotation and added to the parent's end
        // location. Example: parent joint (0,1,0) ending at (0,1,0) with scale 2 and no rotation,
        // child joint (0,2,0) with no offset: (0,1,0) scales to (0,2,0), plus (0,1,0) gives
        // (0,3,0).
        theBone.endLocation.x = theBone.joint.x - parentBone.joint.x;
        theBone.endLocation.y = theBone.joint.y - parentBone.joint.y;
        theBone.endLocation.z = theBone.joint.z - parentBone.joint.z;
        theBone.endLocation.x += theBone.offset.x;
        theBone.endLocation.y += theBone.offset.y;
        theBone.endLocation.z += theBone.offset.z;
        // scaleBeforeRotate picks the order of the two steps, which only changes the result for
        // non-uniform scale; the matrix builders in createMatrices and applyTransformations follow
        // the same flag.
        if (theBone.scaleBeforeRotate)
        {
          theBone.endLocation.x *= parentBone.endScale.x;
          theBone.endLocation.y *= parentBone.endScale.y;
          theBone.endLocation.z *= parentBone.endScale.z;
          parentBone.endRotation.rotateVector(theBone.endLocation);
        }
        else
        {
          parentBone.endRotation.rotateVector(theBone.endLocation);
          theBone.endLocation.x *= parentBone.endScale.x;
          theBone.endLocation.y *= parentBone.endScale.y;
          theBone.endLocation.z *= parentBone.endScale.z;
        }
        theBone.endLocation.x += parentBone.endLocation.x;
        theBone.endLocation.y += parentBone.endLocation.y;
        theBone.endLocation.z += parentBone.endLocation.z;
      }
    }


    private void processInvKinematics_MIO()
    {
      MdlIK theIK;
      MdlBone ikBone, targetBone;
      int i;

      if (this.numIKs == 0)
      {
        return;
      }

      for (i = 0; i < this.numIKs; i++)
      {
        theIK = this.ikArray[i];

        ikBone = this.boneArray[theIK.ikBone];
        ikBone.endLocation = ikBone.endLocation;
        ikBone.endRotation = ikBone.endRotation;

        targetBone = this.boneArray[theIK.targetBone];
        targetBone.endLocation = targetBone.endLocation;
      }
    }


    /// <summary>
    /// Get the maximum number of bones allowed in the skeleton, which
    /// the renderer will use for the uniform array for shaders when
    /// any model created by this skeleton is selected for animation.
    /// </summary>
    public static int getNumShaderBones()
    {
      // The count is computed once and cached in the static field, so the uniform buffer size is
      // queried only on the first call, and once any skeleton has been constructed every direct
      // read of numShaderBones sees the cached value.
      if (MdlSkeleton.numShaderBones == 0)
      {
        // the limit is chosen from the maximum uniform buffer size,
        // currently the same for small and large buffers
        if (MyRender.getMaxUBOSize() < 30 * 1024)
        {
          MdlSkeleton.numShaderBones = 104;
        }
        else
        {
          MdlSkeleton.numShaderBones = 104;
        }
      }

      return numShaderBones;
    }


    /// <summary>
    /// Disposes each bone and IK and drops every array, leaving an empty skeleton with zero counts;
    /// motion and blink values are left as they were. The loops run to numBones and numIKs, so
    /// those counts must match the array lengths.
    /// </summary>
    public void dispose()
    {
      int i;

      if (this.boneArray != null)
      {
        for (i = 0; i < this.numBones; i++)
        {
          this.boneArray[i].dispose();
          this.boneArray[i] = null;
        }
        this.boneArray = null;
      }
      this.numBones = 0;

      if (this.ikArray != null)
      {
        for (i = 0; i < this.numIKs; i++)
        {
          this.ikArray[i].dispose();
          this.ikArray[i] = null;
        }
        this.ikArray = null;
      }
      this.numIKs = 0;

      if (this.boneMatrix != null)
      {
        this.boneMatrix = null;
      }
      if (this.boneNormalMatrix != null)
      {
        this.boneNormalMatrix = null;
      }
    }


    /// <summary>
    /// Makes this skeleton a copy of source with new bone and IK objects, filled by MdlBone.copy
    /// after construction with the position, and by the MdlIK copy constructor. Motion duration and
    /// time are copied; blink state and logText are not.
    /// </summary>
    public void copy(MdlSkeleton source)
    {
      int i;

      if (this.boneArray != null)
      {
        for (i = 0; i < this.numBones; i++)
        {
          this.boneArray[i].dispose();
          this.boneArray[i] = null;
        }
        this.boneArray = null;
      }

      if (this.ikArray != null)
      {
        for (i = 0; i < this.numIKs; i++)
        {
          this.ikArray[i].dispose();
          this.ikArray[i] = null;
        }
        this.ikArray = null;
      }
      this.numIKs = 0;

      // The buffers hold 16 and 9 floats per bone, so they are dropped only when the count
      // changes; createMatrices and applyTransformations reallocate them when null.
      if (this.numBones != source.numBones)
      {
        if (this.boneMatrix != null)
        {
          this.boneMatrix = null;
        }
        if (this.boneNormalMatrix != null)
        {
          this.boneNormalMatrix = null;
        }
      }
      this.numBones = source.numBones;

      if (this.numBones != 0)
      {
        this.boneArray = new MdlBone[this.numBones];
        for (i = 0; i < this.numBones; i++)
        {
          this.boneArray[i] = new MdlBone(i);
          this.boneArray[i].copy(source.boneArray[i]);
        }
      }

      this.numIKs = source.numIKs;
      if (this.numIKs != 0)
      {
        this.ikArray = new MdlIK[this.numIKs];
        for (i = 0; i < this.numIKs; i++)
        {
          this.ikArray[i] = new MdlIK(source.ikArray[i]);
        }
      }

      this.motionDuration = source.motionDuration;
      this.motionTime = source.motionTime;
    }


    /// <summary>
    /// Moves one bone to another array position, shifting the bones between by one place. Example:
    /// moving 2 to 5 gives bones 3, 4 and 5 indexes 2, 3 and 4 and bone 2 index 5; then every
    /// reference is remapped through those index fields, and finally the array slots are rotated to
    /// match. Out-of-range or equal indexes return without change.
    /// </summary>
    public void moveBone(
      MdlModel theModel,
      int boneIndex,
      int newIndex)
    {
      MdlBone temp;
      int i;

      if (boneIndex < 0 || boneIndex >= this.numBones)
      {
        return;
      }
      if (newIndex < 0 || newIndex >= this.numBones)
      {
        return;
      }
      if (boneIndex == newIndex)
      {
        return;
      }

      // index9 and index16 move together with index, staying at index times 9 and times 16, since
      // the matrix helpers address each bone's slots through them.
      if (boneIndex < newIndex)
      {
        for (i = boneIndex + 1; i <= newIndex; i++)
        {
          this.boneArray[i].index--;
          this.boneArray[i].index9 -= 9;
          this.boneArray[i].index16 -= 16;
        }
      }
      else
      {
        for (i = boneIndex - 1; i >= newIndex; i--)
        {
          this.boneArray[i].index++;
          this.boneArray[i].index9 += 9;
          this.boneArray[i].index16 += 16;
        }
      }
      this.boneArray[boneIndex].index = newIndex;
      this.boneArray[boneIndex].index9 = newIndex * 9;
      this.boneArray[boneIndex].index16 = newIndex * 16;

      // Remapping must come before the array rotation, because useNewBoneIndexes looks up each old
      // reference as a position in the not yet rotated array.
      useNewBoneIndexes(theModel);

      // The moved bone is held aside while the others shift one slot toward its old position, then
      // it is placed at newIndex.
      temp = this.boneArray[boneIndex];
      if (boneIndex < newIndex)
      {
        for (i = boneIndex + 1; i <= newIndex; i++)
        {
          this.boneArray[i - 1] = this.boneArray[i];
        }
      }
      else
      {
        for (i = boneIndex - 1; i >= newIndex; i--)
        {
          this.boneArray[i + 1] = this.boneArray[i];
        }
      }
      this.boneArray[newIndex] = temp;
    }


    /// <summary>
    /// Appends a bone and returns its position, which is the old numBones: with 3 bones it returns
    /// 3 and leaves numBones at 4. The array grows by exactly one slot per call, copying the
    /// existing references into it.
    /// </summary>
    public int addNewBone(string name)
    {
      int i;

      if (this.boneArray == null)
      {
        this.boneArray = new MdlBone[1];
      }
      else
      {
        MdlBone[] newArray = new MdlBone[this.numBones + 1];
        for (i = 0; i < this.numBones; i++)
        {
          newArray[i] = this.boneArray[i];
          this.boneArray[i] = null;
        }
        this.boneArray = newArray;
        newArray = null;
      }

      this.boneArray[this.numBones] = new MdlBone(this.numBones);
      this.boneArray[this.numBones].name = name;

      // The matrix buffers are sized by numBones, so any existing ones are dropped here and
      // rebuilt at the new size on next use.
      if (this.boneMatrix != null)
      {
        this.boneMatrix = null;
      }
      if (this.boneNormalMatrix != null)
      {
        this.boneNormalMatrix = null;
      }

      return this.numBones++;
    }


    /// <summary>
    /// Adds a bone with a null name; findBoneWithName and the text searches skip bones whose name
    /// is null.
    /// </summary>
    public int addNewBone()
    {
      return addNewBone(null);
    }


    /// <summary>
    /// Inserts a bone at boneIndex by appending it and then moving it with moveBone, which remaps
    /// all mesh and skeleton references. A negative boneIndex, or one at or past the old count,
    /// leaves the bone at the end. Example: with 10 bones and boneIndex 0, the bone is added at 10
    /// and moved to 0, and the old bones 0 to 9 become 1 to 10.
    /// </summary>
    public int addNewBone(
      MdlModel theModel,
      string name,
      int boneIndex)
    {
      int addedIndex = addNewBone(name);
      if (boneIndex < 0 || boneIndex >= addedIndex)
      {
        return addedIndex;
      }

      moveBone(theModel, addedIndex, boneIndex);

      return boneIndex;
    }


    /// <summary>
    /// Appends an IK entry with numberOfLinks links, growing the array by one slot, and returns its
    /// position, the old numIKs. fileRead passes 0 and lets MdlIK.fileRead fill the entry.
    /// </summary>
    public int addNewIK(int numberOfLinks)
    {
      int i;

      if (this.ikArray == null)
      {
        this.ikArray = new MdlIK[1];
      }
      else
      {
        MdlIK[] newArray = new MdlIK[this.numIKs + 1];
        for (i = 0; i < this.numIKs; i++)
        {
          newArray[i] = this.ikArray[i];
          this.ikArray[i] = null;
        }
        this.ikArray = newArray;
        newArray = null;
      }

      this.ikArray[this.numIKs] = new MdlIK(numberOfLinks);

      return this.numIKs++;
    }


    /// <summary>
    /// Get bone after setting its final location and scale.
    /// This assumes that parent bone already has been computed.
    /// To compute all the final values, do this to the root
    /// node in hierarchy, thus need to either start at bone 0
    /// or with a bone that has no parent.
    /// </summary>
    public MdlBone getTransformedBone(int boneIndex, MdlBone masterBone)
    {
      // The parent is computed on demand inside getFinalBoneTransforms, so any bone may be
      // requested first. A bone already marked done is returned with its stored end values even if
      // its inputs changed since.
      if (!this.boneArray[boneIndex].done)
      {
        getFinalBoneTransforms(boneIndex, masterBone);
      }
      return this.boneArray[boneIndex];
    }


    /// <summary>
    /// Same as the overload above with no masterBone, so bones without a parent are treated as
    /// roots.
    /// </summary>
    public MdlBone getTransformedBone(int boneIndex)
    {
      if (!this.boneArray[boneIndex].done)
      {
        getFinalBoneTransforms(boneIndex, null);
      }
      return this.boneArray[boneIndex];
    }


    /// <summary>
    /// Passes the same matrix to each bone's own applyMatrix, in array order.
    /// </summary>
    public void applyMatrix(MathMat4 theMatrix)
    {
      for (int i = 0; i < this.numBones; i++)
      {
        this.boneArray[i].applyMatrix(theMatrix);
      }
    }


    /// <summary>
    /// Builds one quaternion from the angle and axis through MathQuat.create and rotates each
    /// bone's rest joint by it; the bones' rotations, offsets and scales are not touched.
    /// </summary>
    public void rotate(
      double angle,
      double x,
      double y,
      double z)
    {
      MathQuat rot = new MathQuat();

      rot.create(angle, x, y, z);
      for (int i = 0; i < this.numBones; i++)
      {
        rot.rotateVector(this.boneArray[i].joint);
      }
    }


    /// <summary>
    /// Returns the position of the first bone whose name equals name, compared case-sensitively;
    /// bones with null names never match, and defaultIndex comes back when nothing matches. Callers
    /// here pass -1 to test whether a bone exists, or 0 to fall back to the first bone.
    /// </summary>
    public int findBoneWithName(
      string name,
      int defaultIndex)
    {
      int i;

      for (i = 0; i < this.numBones; i++)
      {
        if (this.boneArray[i].name != null && this.boneArray[i].name.Equals(name))
        {
          return i;
        }
      }

      return defaultIndex;
    }


    /// <summary>
    /// Returns the first bone whose name contains both text1 and text2, in either order; a null or
    /// empty text2 reduces this to a search for text1 alone. With matchCase false both sides are
    /// lowered with the current culture first. Example: "arm" and "left" without matchCase match
    /// "Arm Left Elbow".
    /// </summary>
    public int findBoneContainingText(
      string text1,
      string text2,
      int defaultIndex,
      bool matchCase)
    {
      int i;
      string text1Low, text2Low;

      if (text2 == null || text2.Length == 0)
      {
        if (matchCase)
        {
          for (i = 0; i < this.numBones; i++)
          {
            if (this.boneArray[i].name != null &&
              this.boneArray[i].name.Contains(text1))
            {
              return i;
            }
          }
        }
        else
        {
          text1Low = text1.ToLower();
          for (i = 0; i < this.numBones; i++)
          {
            if (this.boneArray[i].name != null &&
              this.boneArray[i].name.ToLower().Contains(text1Low))
            {
              return i;
            }
          }
        }
      }
      else
      {
        if (matchCase)
        {
          for (i = 0; i < this.numBones; i++)
          {
            if (this.boneArray[i].name != null &&
              this.boneArray[i].name.Contains(text1) &&
              this.boneArray[i].name.Contains(text2))
            {
              return i;
            }
          }
        }
        else
        {
          text1Low = text1.ToLower();
          text2Low = text2.ToLower();
          for (i = 0; i < this.numBones; i++)
          {
            if (this.boneArray[i].name != null &&
              this.boneArray[i].name.ToLower().Contains(text1Low) &&
              this.boneArray[i].name.ToLower().Contains(text2Low))
            {
              return i;
            }
          }
        }
      }

      return defaultIndex;
    }


    /// <summary>
    /// Single-text form of the search above, with the same skipping of null names and the same
    /// culture-based lowering when matchCase is false.
    /// </summary>
    public int findBoneContainingText(
      string text,
      int defaultIndex,
      bool matchCase)
    {
      int i;

      if (matchCase)
      {
        for (i = 0; i < this.numBones; i++)
        {
          if (this.boneArray[i].name != null &&
            this.boneArray[i].name.Contains(text))
          {
            return i;
          }
        }
      }
      else
      {
        string textLow = text.ToLower();
        for (i = 0; i < this.numBones; i++)
        {
          if (this.boneArray[i].name != null &&
            this.boneArray[i].name.ToLower().Contains(textLow))
          {
            return i;
          }
        }
      }

      return defaultIndex;
    }


    /// <summary>
    /// Removes every bone with flaggedForDelete set and compacts the array, keeping the survivors
    /// in order. References to a deleted bone are redirected to its nearest unflagged ancestor, or
    /// to position 0 when the chain has none. Example: bones 0 to 4 with 1 and 3 flagged: bone 2
    /// becomes 1, bone 4 becomes 2, and a vertex bound to 3 is rebound to 3's surviving ancestor.
    /// </summary>
    public void deleteFlaggedBones(MdlModel theModel)
    {
      MdlBone theBone;
      int numberDeleted = 0;
      int parentIndex, i;

      // First pass: each surviving bone's index drops by the number of flagged bones before it,
      // which is its final position.
      for (i = 0; i < this.numBones; i++)
      {
        theBone = this.boneArray[i];
        if (theBone.flaggedForDelete)
        {
          numberDeleted++;
        }
        else if (numberDeleted != 0)
        {
          this.boneArray[i].index -= numberDeleted;
          this.boneArray[i].index9 -= numberDeleted * 9;
          this.boneArray[i].index16 -= numberDeleted * 16;
        }
      }
      if (numberDeleted == 0)
      {
        return;
      }
      // Second pass: a flagged bone's index is set to its surviving ancestor's new index, so
      // useNewBoneIndexes sends references to it there. The walk follows parentIndex until it
      // leaves the array or reaches an unflagged bone.
      for (i = 0; i < this.numBones; i++)
      {
        if (this.boneArray[i].flaggedForDelete)
        {
          parentIndex = i;
          while (true)
          {
            parentIndex = this.boneArray[parentIndex].parentIndex;
            if (parentIndex < 0 || parentIndex >= this.numBones)
            {
              break;
            }
            if (!this.boneArray[parentIndex].flaggedForDelete)
            {
              break;
            }
          }
          if (parentIndex >= 0 && parentIndex < this.numBones)
          {
            this.boneArray[i].index = this.boneArray[parentIndex].index;
          }
          else
          {
            this.boneArray[i].index = 0;
          }
        }
      }

      useNewBoneIndexes(theModel);

      // Survivors move down to their new index, which is never above their current slot, so
      // walking upward never overwrites a bone not yet visited; deleted bones are disposed and
      // their slots cleared.
      for (i = 0; i < this.numBones; i++)
      {
        if (this.boneArray[i] != null)
        {
          if (this.boneArray[i].flaggedForDelete)
          {
            this.boneArray[i].dispose();
            this.boneArray[i] = null;
          }
          else if (this.boneArray[i].index != i)
          {
            this.boneArray[this.boneArray[i].index] = this.boneArray[i];
            this.boneArray[i] = null;
          }
        }
      }
      // After compaction the last numberDeleted slots are empty, so copying the first numBones
      // into a new array trims them.
      this.numBones -= numberDeleted;

      MdlBone[] newArray = new MdlBone[this.numBones];

      for (i = 0; i < this.numBones; i++)
      {
        newArray[i] = this.boneArray[i];
      }

      this.boneArray = newArray;
    }


    /// <summary>
    /// Deletes unused bones, those no mesh, child or IK refers to, but only when one of the rules
    /// below matches, then calls itself again whenever a pass removed anything, because removing a
    /// leaf can leave its parent with a zero count. It stops after a pass that removes no bone.
    /// </summary>
    public void deleteDisposableBones(MdlModel theModel)
    {
      MdlBone theBone;
      int numberOfBones;
      int boneIndex, i;

      countBoneUsage(theModel);
      for (boneIndex = 0; boneIndex < this.numBones; boneIndex++)
      {
        theBone = this.boneArray[boneIndex];
        if (theBone.usageCount == 0)
        {
          // An unused bone that some bone names as its connectIndex is flagged.
          for (i = 0; i < this.numBones; i++)
          {
            if (this.boneArray[i].connectIndex == boneIndex)
            {
              theBone.flaggedForDelete = true;
              break;
            }
          }
          if (!theBone.flaggedForDelete)
          {
            // Otherwise only names passing these fixed suffix or exact-name tests are flagged;
            // other unused bones are kept.
            if (theBone.name.EndsWith("先") && !theBone.name.EndsWith("IK先"))
            {
              theBone.flaggedForDelete = true;
            }
            else if (theBone.name.Equals("左目戻") && !theBone.name.Equals("右目戻"))
            {
              theBone.flaggedForDelete = true;
            }
          }
        }
      }
      // The count before deleting tells whether this pass removed any bone and so whether another
      // pass is needed.
      numberOfBones = this.numBones;
      deleteFlaggedBones(theModel);
      if (this.numBones < numberOfBones)
      {
        deleteDisposableBones(theModel);
      }
    }


    /// <summary>
    /// Cuts the skeleton down to numShaderBones bones when it has more, in tiers: accessory-like
    /// names, then skirt and ribbon names, then hair names, each tier scanned from the last bone
    /// backward and stopping as soon as the count fits. Name tests are case-sensitive substring
    /// checks, and names containing "elbow", such as "arm left elbow", are kept out of the "bow"
    /// test.
    /// </summary>
    public void deleteLeastUsedBones(MdlModel theModel)
    {
      MdlBone theBone;
      int keepingBones;
      int i, deleteBone, leastUsage;

      if (this.numBones <= numShaderBones)
      {
        return;
      }

      keepingBones = this.numBones;
      for (i = this.numBones - 1; i >= 0 && keepingBones > numShaderBones; i--)
      {
        if (this.boneArray[i].name.Contains("glasses") ||
          this.boneArray[i].name.Contains("tie") ||
          (this.boneArray[i].name.Contains("bow") && !this.boneArray[i].name.Contains("elbow")) ||
          this.boneArray[i].name.Contains("acc") ||
          this.boneArray[i].name.Contains("pouch"))
        {
          this.boneArray[i].flaggedForDelete = true;
          keepingBones--;
        }
      }

      for (i = this.numBones - 1; i >= 0 && keepingBones > numShaderBones; i--)
      {
        if (this.boneArray[i].name.Contains("skirt") ||
          this.boneArray[i].name.Contains("ribbon") ||
          this.boneArray[i].name.Contains("スカート"))
        {
          this.boneArray[i].flaggedForDelete = true;
          keepingBones--;
        }
      }

      for (i = this.numBones - 1; i >= 0 && keepingBones > numShaderBones; i--)
      {
        if (this.boneArray[i].name.Contains("hair") ||
          this.boneArray[i].name.Contains("ponytail") ||
          this.boneArray[i].name.Contains("twintail") ||
          this.boneArray[i].name.Contains("bangs") ||
          this.boneArray[i].name.Contains("髪"))
        {
          this.boneArray[i].flaggedForDelete = true;
          keepingBones--;
        }
      }

      // If the name tiers were enough, the flagged bones are removed right away without counting
      // usage.
      if (keepingBones <= numShaderBones)
      {
        deleteFlaggedBones(theModel);
        return;
      }

      // Otherwise bones are picked one at a time by lowest usageCount, ties going to the later
      // bone because of the <= test. Roots, names starting with "ik " and bones already flagged
      // are never picked. The counts come from this single countBoneUsage call and are not updated
      // as bones are flagged.
      countBoneUsage(theModel);
      while (keepingBones > numShaderBones)
      {
        deleteBone = 0;
        leastUsage = int.MaxValue;
        for (i = 0; i < this.numBones; i++)
        {
          theBone = this.boneArray[i];
          if (theBone.usageCount <= leastUsage &&
            theBone.parentIndex >= 0 &&
            !theBone.name.StartsWith("ik ") &&
            !theBone.flaggedForDelete)
          {
            deleteBone = i;
            leastUsage = theBone.usageCount;
          }
        }
        this.boneArray[deleteBone].flaggedForDelete = true;
        keepingBones--;
      }

      deleteFlaggedBones(theModel);
    }


    /// <summary>
    /// Read the model for bone names ending with " D" or " EX", then
    /// on finding those, gets the name without the ending, and if a bone is
    /// found with that name and no ending, then all bones previously pointing to
    /// the dupe will now point to the one without that ending.
    /// </summary>
    public void mergeDupeBones(MdlModel theModel)
    {
      // A dupe is reparented to its base bone before being flagged, so deleteFlaggedBones finds
      // the base as the nearest surviving ancestor and redirects every reference to the dupe
      // there. Example: "arm left elbow D" loses two characters to give "arm left elbow"; if that
      // bone exists, vertices bound to the dupe end up bound to it.
      MdlBone theBone;
      int boneIndex, i;
      bool doneOne;

      doneOne = false;
      for (i = 0; i < this.numBones; i++)
      {
        theBone = this.boneArray[i];
        if (theBone.name.EndsWith(" D"))
        {
          boneIndex = findBoneWithName(theBone.name.Substring(0, theBone.name.Length - 2), -1);
        }
        else if (theBone.name.EndsWith(" EX"))
        {
          boneIndex = findBoneWithName(theBone.name.Substring(0, theBone.name.Length - 3), -1);
        }
        else
        {
          boneIndex = -1;
        }
        if (boneIndex >= 0)
        {
          this.boneArray[i].parentIndex = boneIndex;
          this.boneArray[i].flaggedForDelete = true;
          doneOne = true;
        }
      }
      // deleteFlaggedBones is skipped when no dupe matched, since it would change nothing.
      if (doneOne)
      {
        deleteFlaggedBones(theModel);
      }
    }


    /// <summary>
    /// Measures the rest directions of the upper arms, upper legs and forearms from joints with
    /// fixed names, turns them into z-axis angles for the upper limbs and a bend angle for each
    /// forearm, sets those on the bones after a reset, and bakes the result into the meshes and
    /// bones through applyTransformations. A limb whose two joints are not both found is left
    /// unposed. Angles are in degrees; lengthY and lengthZ hold the x and y differences between the
    /// joints.
    /// </summary>
    public void poseForMMD(MdlModel theModel)
    {
      MdlBone theBone, connectBone;
      int boneIndex;
      double angle, cosAngle, sinAngle;
      double length, lengthX, lengthY, lengthZ;
      int leftUpperArm = -1, rightUpperArm = -1, leftUpperLeg = -1, rightUpperLeg = -1;
      int leftLowerArm = -1, rightLowerArm = -1;
      // Base angles for the left side; each right value mirrors its left value about -180, so -37
      // gives -143 and -91 gives -89.
      double leftArmAngle = -37.0, rightArmAngle = -180.0 - leftArmAngle;
      double leftLegAngle = -91.0, rightLegAngle = -180.0 - leftLegAngle;
      double leftBendAngle = 0.0, rightBendAngle = -180.0 - leftBendAngle;

      // left upper arm
      boneIndex = findBoneWithName("arm left elbow", -1);
      connectBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      boneIndex = findBoneWithName("arm left shoulder 2", -1);
      theBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      if (theBone != null && connectBone != null)
      {
        leftUpperArm = theBone.index;

        lengthY = connectBone.joint.x - theBone.joint.x;
        lengthZ = connectBone.joint.y - theBone.joint.y;
        // Example: an elbow straight along +x from the shoulder gives 0 degrees, so the left arm
        // angle stays -37; an elbow 45 degrees above the horizontal gives 45 and an arm angle of
        // -82.
        angle = Math.Atan2(lengthZ, lengthY) * kMathRadianToDegrees;

        leftArmAngle -= angle;
      }

      // right upper arm
      boneIndex = findBoneWithName("arm right elbow", -1);
      connectBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      boneIndex = findBoneWithName("arm right shoulder 2", -1);
      theBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      if (theBone != null && connectBone != null)
      {
        rightUpperArm = theBone.index;

        lengthY = connectBone.joint.x - theBone.joint.x;
        lengthZ = connectBone.joint.y - theBone.joint.y;
        angle = Math.Atan2(lengthZ, lengthY) * kMathRadianToDegrees;

        rightArmAngle -= angle;
      }

      // left upper leg
      boneIndex = findBoneWithName("leg left thigh", -1);
      theBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      boneIndex = findBoneWithName("leg left knee", -1);
      connectBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      if (theBone != null && connectBone != null)
      {
        leftUpperLeg = theBone.index;

        lengthY = connectBone.joint.x - theBone.joint.x;
        lengthZ = connectBone.joint.y - theBone.joint.y;
        angle = Math.Atan2(lengthZ, lengthY) * kMathRadianToDegrees;

        // A leg already pointing within 8 degrees of straight down, an angle from -98 to -82, gets
        // 0 and is not turned; otherwise it is turned by the difference. Example: a thigh-to-knee
        // angle of -70 gives -91 - (-70) = -21.
        if (angle > -82.0 || angle < -98.0)
        {
          leftLegAngle -= angle;
        }
        else
        {
          leftLegAngle = 0.0;
        }
      }

      // right upper leg
      boneIndex = findBoneWithName("leg right thigh", -1);
      theBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      boneIndex = findBoneWithName("leg right knee", -1);
      connectBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      if (theBone != null && connectBone != null)
      {
        rightUpperLeg = theBone.index;

        lengthY = connectBone.joint.x - theBone.joint.x;
        lengthZ = connectBone.joint.y - theBone.joint.y;
        angle = Math.Atan2(lengthZ, lengthY) * kMathRadianToDegrees;

        if (angle > -82.0 || angle < -98.0)
        {
          rightLegAngle -= angle;
        }
        else
        {
          rightLegAngle = 0.0;
        }
      }

      // left lower arm, parent is upper
      boneIndex = findBoneWithName("arm left wrist", -1);
      connectBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      boneIndex = findBoneWithName("arm left elbow", -1);
      theBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      if (theBone != null && connectBone != null)
      {
        lengthY = connectBone.joint.x - theBone.joint.x;
        lengthZ = connectBone.joint.y - theBone.joint.y;
        lengthX = connectBone.joint.z - theBone.joint.z;
        // Turning the forearm vector in the x-y plane by minus its own direction leaves lengthY as
        // its in-plane length, so the second atan2 gives its tilt out of that plane. Example:
        // in-plane length L with a z difference of -L gives 45 degrees and a bend of -45.
        angle = -Math.Atan2(lengthZ, lengthY);
        cosAngle = Math.Cos(angle);
        sinAngle = Math.Sin(angle);
        lengthY = cosAngle * lengthY - sinAngle * lengthZ;
        angle = Math.Atan2(-lengthX, lengthY) * kMathRadianToDegrees;

        leftBendAngle -= angle;
        // Bends within 5 degrees either way are ignored, leaving the lower arm unposed.
        if (leftBendAngle > 5.0 || leftBendAngle < -5.0)
        {
          leftLowerArm = theBone.index;  // translating this to local from global is a waste of time
        }
      }

      // right lower arm, parent is upper
      boneIndex = findBoneWithName("arm right wrist", -1);
      connectBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      boneIndex = findBoneWithName("arm right elbow", -1);
      theBone = (boneIndex < 0 ? null : this.boneArray[boneIndex]);
      if (theBone != null && connectBone != null)
      {
        lengthY = connectBone.joint.x - theBone.joint.x;
        lengthZ = connectBone.joint.y - theBone.joint.y;
        lengthX = connectBone.joint.z - theBone.joint.z;
        // The right side measures against the opposite direction, so lengthY becomes minus the
        // in-plane length, the tilt comes out near plus or minus 180, and the result is brought
        // back above -180 by adding 360.
        angle = Math.PI - Math.Atan2(lengthZ, lengthY);
        cosAngle = Math.Cos(angle);
        sinAngle = Math.Sin(angle);
        lengthY = cosAngle * lengthY - sinAngle * lengthZ;
        angle = Math.Atan2(-lengthX, lengthY) * kMathRadianToDegrees;

        rightBendAngle -= angle;
        if (rightBendAngle < -180.0)
        {
          rightBendAngle += 360.0;
        }
        if (rightBendAngle > 5.0 || rightBendAngle < -5.0)
        {
          rightLowerArm = theBone.index;
        }
      }

      // Every bone's transformation is reset first, so only the angles set below take part in the
      // pose.
      resetTransformations();
      if (leftUpperArm >= 0)
      {
        this.boneArray[leftUpperArm].setAngle(leftArmAngle, 0.0, 0.0, 1.0);
      }
      if (rightUpperArm >= 0)
      {
        this.boneArray[rightUpperArm].setAngle(rightArmAngle, 0.0, 0.0, 1.0);
      }
      if (leftUpperLeg >= 0)
      {
        this.boneArray[leftUpperLeg].setAngle(leftLegAngle, 0.0, 0.0, 1.0);
      }
      if (rightUpperLeg >= 0)
      {
        this.boneArray[rightUpperLeg].setAngle(rightLegAngle, 0.0, 0.0, 1.0);
      }
      if (leftLowerArm >= 0)
      {
        // The forearm bend axis is built from the upper-arm direction, shoulder 2 to elbow, scaled
        // by the reciprocal of its length; a name that is not found falls back to bone 0 here.
        connectBone = this.boneArray[findBoneWithName("arm left elbow", 0)];
        theBone = this.boneArray[findBoneWithName("arm left shoulder 2", 0)];
        lengthY = connectBone.joint.x - theBone.joint.x;
        lengthZ = connectBone.joint.y - theBone.joint.y;
        lengthX = connectBone.joint.z - theBone.joint.z;
        length = 1.0 / Math.Sqrt(lengthY * lengthY + lengthZ * lengthZ + lengthX * lengthX);
        this.boneArray[leftLowerArm].setAngle(leftBendAngle, -lengthZ * length, lengthY * length, -lengthX * length);
      }
      if (rightLowerArm >= 0)
      {
        connectBone = this.boneArray[findBoneWithName("arm right elbow", 0)];
        theBone = this.boneArray[findBoneWithName("arm right shoulder 2", 0)];
        lengthY = connectBone.joint.x - theBone.joint.x;
        lengthZ = connectBone.joint.y - theBone.joint.y;
        lengthX = connectBone.joint.z - theBone.joint.z;
        length = 1.0 / Math.Sqrt(lengthY * lengthY + lengthZ * lengthZ + lengthX * lengthX);
        this.boneArray[rightLowerArm].setAngle(rightBendAngle, lengthZ * length, -lengthY * length, -lengthX * length);
      }

      // Bakes the pose into the mesh vertices and the bones, then resets the bone transformations.
      applyTransformations(theModel);
    }


    public void resetTransformations()
    {
      for (int i = 0; i < this.numBones; i++)
      {
        this.boneArray[i].resetTransformations();
      }
    }


    public void finishBones(bool resetDoneFlags)
    {
      finishBones(null, resetDoneFlags);
    }


    /// <summary>
    /// Computes end transforms for all bones in array order; parents are reached first by
    /// recursion, so a parent stored after its child still works. Without resetDoneFlags, bones
    /// already marked done keep their values, which lets a caller keep results computed earlier.
    /// </summary>
    public void finishBones(MdlBone masterBone, bool resetDoneFlags)
    {
      int i;

      if (resetDoneFlags)
      {
        for (i = 0; i < this.numBones; i++)
        {
          this.boneArray[i].done = false;
        }
      }
      for (i = 0; i < this.numBones; i++)
      {
        getTransformedBone(i, masterBone);
      }
    }


    /// <summary>
    /// Set the array of matrixes after transforming them by the modelView.
    /// If the modelView is null, then concatenate them without modification.
    /// </summary>
    public void createMatrices(MathMat4 modelView)
    {
      // Reads endLocation, endRotation and endScale as they stand, so finishBones, physics or IK
      // must have run first. Each matrix is built in this order: translation to endLocation,
      // rotation and scale in the order scaleBeforeRotate selects, then translation by minus the
      // rest joint. With a modelView, the stored matrix is modelView multiplied by that bone
      // matrix.
      MathMat4 matrix, tempMatrix = null;
      MdlBone bone;
      bool useModelView = modelView != null;
      int i;

      // Allocated lazily at 16 floats per bone; addNewBone, copy with a new count and dispose
      // clear it so it is rebuilt at the current size.
      if (this.boneMatrix == null)
      {
        this.boneMatrix = new float[16 * this.numBones];
      }

      matrix = new MathMat4();
      if (useModelView)
      {
        tempMatrix = new MathMat4();
      }
      for (i = 0; i < this.numBones; i++)
      {
        bone = this.boneArray[i];

        matrix.createTranslateMatrix(bone.endLocation.x, bone.endLocation.y, bone.endLocation.z);
        if (bone.scaleBeforeRotate)
        {
          matrix.rotateMatrix(bone.endRotation);
          matrix.scaleMatrix(bone.endScale.x, bone.endScale.y, bone.endScale.z);
        }
        else
        {
          matrix.scaleMatrix(bone.endScale.x, bone.endScale.y, bone.endScale.z);
          matrix.rotateMatrix(bone.endRotation);
        }
        matrix.translateMatrix(-bone.joint.x, -bone.joint.y, -bone.joint.z);

        if (useModelView)
        {
          tempMatrix.multiplyMatrix(modelView, matrix);

          // Written into the bone's slot through its index, which equals its array position while
          // the index fields are in step with the array.
          setBoneMatrix(bone.index, tempMatrix);
        }
        else
        {
          setBoneMatrix(bone.index, matrix);
        }
      }
    }


    /// <summary>
    /// Hands the packed boneMatrix, the live bone count and the shader limit to
    /// MyShaderProg.setUBO_Bones; createMatrices must have filled the array first.
    /// </summary>
    public void sendMatricesToShader()
    {
      MyShaderProg.setUBO_Bones(this.boneMatrix, this.numBones, numShaderBones);
    }


    /// <summary>
    /// Reads the bone's 16 floats back into outMatrix, so the values carry float precision, not
    /// that of the matrix originally stored.
    /// </summary>
    public void getBoneMatrix(
      int boneIndex,
      MathMat4 outMatrix)
    {
      int index, i;

      index = this.boneArray[boneIndex].index16;
      for (i = 0; i < 16; i++)
      {
        outMatrix.matrix[i] = this.boneMatrix[index + i];
      }
    }


    /// <summary>
    /// Transforms a point by the bone's column-major 4x4 matrix, adding the translation in elements
    /// 12 to 14 and ignoring the bottom row, so no perspective divide is done. As in
    /// applyBoneToNormal, x and y wait in locals so input and output may be the same vector.
    /// </summary>
    public void applyBoneToVector3(
      int boneIndex,
      MathVec3 inVector,
      MathVec3 outVector)
    {
      int index;
      double x, y;

      index = this.boneArray[boneIndex].index16;
      x = this.boneMatrix[index +  0] * inVector.x +
        this.boneMatrix[index +  4] * inVector.y +
        this.boneMatrix[index +  8] * inVector.z +
        this.boneMatrix[index + 12];
      y = this.boneMatrix[index +  1] * inVector.x +
        this.boneMatrix[index +  5] * inVector.y +
        this.boneMatrix[index +  9] * inVector.z +
        this.boneMatrix[index + 13];
      outVector.z = this.boneMatrix[index +  2] * inVector.x +
        this.boneMatrix[index +  6] * inVector.y +
        this.boneMatrix[index + 10] * inVector.z +
        this.boneMatrix[index + 14];
      outVector.x = x;
      outVector.y = y;
    }


    /// <summary>
    /// Bakes the current pose into the model: computes every bone's end transform and matrices,
    /// applies each matrix to its bone, then skins the chosen range of meshes on the CPU with four
    /// weighted bone influences per vertex, writing positions, normals and tangents back in place.
    /// It ends by dropping the normal matrices and resetting all bone transformations.
    /// </summary>
    public void applyTransformations(MdlModel theModel, int meshIndex, int numMeshes)
    {
      MdlBone theBone;
      MathMat4 matrix;
      MdlMesh theMesh;
      MathVec3 tempVec3_1, tempVec3_2, tempVec3_3, tempVec3_4;
      int boneIndex, index, indexBoneBlended, m, i;
      bool doNormals, doTangents;
      double weight;

      matrix = new MathMat4();
      if (this.boneMatrix == null)
      {
        this.boneMatrix = new float[16 * this.numBones];
      }
      if (this.boneNormalMatrix == null)
      {
        this.boneNormalMatrix = new float[9 * this.numBones];
      }

      // Done flags are cleared so every end transform is recomputed from the current rotations
      // rather than reused.
      for (i = 0; i < this.numBones; i++)
      {
        this.boneArray[i].done = false;
      }
      for (i = 0; i < this.numBones; i++)
      {
        theBone = getTransformedBone(i);

        matrix.createTranslateMatrix(theBone.endLocation.x, theBone.endLocation.y, theBone.endLocation.z);
        if (theBone.scaleBeforeRotate)
        {
          matrix.rotateMatrix(theBone.endRotation);
          matrix.scaleMatrix(theBone.endScale.x, theBone.endScale.y, theBone.endScale.z);
        }
        else
        {
          matrix.scaleMatrix(theBone.endScale.x, theBone.endScale.y, theBone.endScale.z);
          matrix.rotateMatrix(theBone.endRotation);
        }
        matrix.translateMatrix(-theBone.joint.x, -theBone.joint.y, -theBone.joint.z);

        setBoneMatrix(theBone.index, matrix);
        createNormalMatrix(theBone.index);
      }

      // Bones are updated only after every matrix exists, so the pass above reads each bone as it
      // was before this call.
      for (i = 0; i < this.numBones; i++)
      {
        theBone = this.boneArray[i];

        getBoneMatrix(theBone.index, matrix);
        theBone.applyMatrix(matrix);
      }

      // The mesh range is clamped: a negative start becomes 0 and a start past the end becomes
      // numMeshes, then a negative or oversized count becomes the rest. Example: with 5 meshes,
      // (3, 10) covers meshes 3 and 4, and (-1, -1) covers all five.
      if (meshIndex < 0)
      {
        meshIndex = 0;
      }
      else if (meshIndex > theModel.numMeshes)
      {
        meshIndex = theModel.numMeshes;
      }
      if (numMeshes < 0 || numMeshes > theModel.numMeshes - meshIndex)
      {
        numMeshes = theModel.numMeshes - meshIndex;
      }

      tempVec3_1 = new MathVec3();
      tempVec3_2 = new MathVec3();
      tempVec3_3 = new MathVec3();
      tempVec3_4 = new MathVec3();
      for (m = meshIndex; m < meshIndex + numMeshes; m++)
      {
        theMesh = theModel.meshArray[m];

        // Meshes without both bone indexes and bone weights are left as they are.
        if (theMesh.numBoneIndexes > 0 && theMesh.numBoneWeights > 0)
        {
          doNormals = theMesh.numNormals >= theMesh.numLocs;

          // Tangents are laid out four floats per vertex, in step with the four bone slots, so 100
          // vertices (300 location floats) need 400 tangent floats; only their first three
          // components are transformed and the fourth is left as is.
          doTangents = doNormals && theMesh.numTangents >= (theMesh.numLocs / 3 * 4);

          indexBoneBlended = 0;
          for (index = 0; index < theMesh.numLocs; index += 3)
          {
            tempVec3_2.x = 0.0;
            tempVec3_2.y = 0.0;
            tempVec3_2.z = 0.0;

            if (doNormals)
            {
              tempVec3_3.x = 0.0;
              tempVec3_3.y = 0.0;
              tempVec3_3.z = 0.0;
            }

            if (doTangents)
            {
              tempVec3_4.x = 0.0;
              tempVec3_4.y = 0.0;
              tempVec3_4.z = 0.0;
            }

            // Each vertex has exactly four bone slots, read at indexBoneBlended; the result is the
            // weighted sum of the four transformed vectors, with weights used as stored and
            // neither the weights nor the blended normals normalized.
            for (i = 0; i < 4; i++)
            {
              boneIndex = theMesh.boneIndexArray[indexBoneBlended + i];
              // Every one of the four slots must hold a valid bone position, even when its weight
              // is zero, since the bone is looked up before the weight is used.
              theBone = this.boneArray[boneIndex];
              weight = theMesh.boneWeightArray[indexBoneBlended + i];

              tempVec3_1.x = theMesh.locArray[index + 0];
              tempVec3_1.y = theMesh.locArray[index + 1];
              tempVec3_1.z = theMesh.locArray[index + 2];
              applyBoneToVector3(theBone.index, tempVec3_1, tempVec3_1);
              tempVec3_2.x += tempVec3_1.x * weight;
              tempVec3_2.y += tempVec3_1.y * weight;
              tempVec3_2.z += tempVec3_1.z * weight;

              if (doNormals)
              {
                tempVec3_1.x = theMesh.normalArray[index + 0];
                tempVec3_1.y = theMesh.normalArray[index + 1];
                tempVec3_1.z = theMesh.normalArray[index + 2];
                applyBoneToNormal(theBone.index, tempVec3_1, tempVec3_1);
                tempVec3_3.x += tempVec3_1.x * weight;
                tempVec3_3.y += tempVec3_1.y * weight;
                tempVec3_3.z += tempVec3_1.z * weight;

                if (doTangents)
                {
                  tempVec3_1.x = theMesh.tangentArray[indexBoneBlended + 0];
                  tempVec3_1.y = theMesh.tangentArray[indexBoneBlended + 1];
                  tempVec3_1.z = theMesh.tangentArray[indexBoneBlended + 2];
                  applyBoneToNormal(theBone.index, tempVec3_1, tempVec3_1);
                  tempVec3_4.x += tempVec3_1.x * weight;
                  tempVec3_4.y += tempVec3_1.y * weight;
                  tempVec3_4.z += tempVec3_1.z * weight;
                }
              }
            }

            theMesh.locArray[index + 0] = (float)tempVec3_2.x;
            theMesh.locArray[index + 1] = (float)tempVec3_2.y;
            theMesh.locArray[index + 2] = (float)tempVec3_2.z;
            if (doNormals)
            {
              theMesh.normalArray[index + 0] = (float)tempVec3_3.x;
              theMesh.normalArray[index + 1] = (float)tempVec3_3.y;
              theMesh.normalArray[index + 2] = (float)tempVec3_3.z;
            }
            if (doTangents)
            {
              theMesh.tangentArray[indexBoneBlended + 0] = (float)tempVec3_4.x;
              theMesh.tangentArray[indexBoneBlended + 1] = (float)tempVec3_4.y;
              theMesh.tangentArray[indexBoneBlended + 2] = (float)tempVec3_4.z;
            }

            indexBoneBlended += 4;
          }
        }
      }

      // The normal matrices only serve this bake, so they are dropped and reallocated on the next
      // call.
      if (this.boneNormalMatrix != null)
      {
        this.boneNormalMatrix = null;
      }

      // Bone transformations are cleared once the pose has been written into the vertices.
      resetTransformations();
    }


    public void applyTransformations(MdlModel theModel)
    {
      applyTransformations(theModel, -1, -1);
    }


    /// <summary>
    /// Clears done on every bone so the next getTransformedBone or finishBones call recomputes each
    /// end transform.
    /// </summary>
    public void resetDoneFlags()
    {
      for (int i = 0; i < this.numBones; i++)
      {
        this.boneArray[i].done = false;
      }
    }


    /// <summary>
    /// Clears each bone's motion data and zeroes the duration and time, after which processMotion
    /// treats the skeleton as having no motion.
    /// </summary>
    public void deleteMotion()
    {
      for (int i = 0; i < this.numBones; i++)
      {
        this.boneArray[i].deleteMotion();
      }
      this.motionDuration = 0.0;
      this.motionTime = 0.0;
    }


    /// <summary>
    /// Advances motionTime by elapsedTime, which may be negative to play backward, then has each
    /// bone update from that time. Returns true only when playback advanced from a motionTime of
    /// exactly zero.
    /// </summary>
    public bool processMotion(
      double elapsedTime,
      bool looping,
      bool resetStaticBones)
    {
      bool playMotion, startMotion = false;
      double movingTime;

      playMotion = true;
      if (this.motionDuration == 0.0)
      {
        // if there are no frames in motion, the bones will not move either way, but reset if needed

        playMotion = false;
      }
      else if (elapsedTime > 0.0 && this.motionTime >= this.motionDuration && !looping)
      {
        // A non-looping motion at its end is held there while time moves forward, and one at zero
        // is held while time moves backward.
        playMotion = false;
      }
      else if (elapsedTime < 0.0 && this.motionTime <= 0.0 && !looping)
      {
        playMotion = false;
      }

      if (playMotion)
      {
        if (this.motionTime == 0.0)
        {
          startMotion = true;
        }

        this.motionTime += elapsedTime;
        // Looping wraps by one duration; otherwise the time is clamped. Example: duration 2.0 at
        // 1.9 with 0.3 elapsed reaches 2.2, which becomes 0.2 when looping and 2.0 when not.
        if (this.motionTime > this.motionDuration)
        {
          if (looping)
          {
            this.motionTime -= this.motionDuration;
          }
          else
          {
            this.motionTime = this.motionDuration;
          }
        }
        else if (this.motionTime < 0.0)
        {
          if (looping)
          {
            this.motionTime += this.motionDuration;
          }
          else
          {
            this.motionTime = 0.0;
          }
        }
      }

      // Bones receive the duration only while the motion plays; a zero movingTime tells them it is
      // stopped, and resetStaticBones is passed through for them to use.
      movingTime = playMotion ? this.motionDuration : 0.0;

      for (int i = 0; i < this.numBones; i++)
      {
        this.boneArray[i].processMotion(this.motionTime, movingTime, looping, resetStaticBones);
      }

      return startMotion;
    }


    /// <summary>
    /// Makes each bone with a nonzero maxChaseDistance trail its computed position: its
    /// chaseLocation moves part of the way toward endLocation on each call and then replaces
    /// endLocation. Bones with a zero maxChaseDistance are not touched.
    /// </summary>
    public void processPhysics(CoreRender renderEngine)
    {
      MdlBone theBone;
      double reach, ratio;
      double xDist, yDist, zDist, xDist2, yDist2, zDist2;

      if (renderEngine == null)
      {
        return;
      }

      for (int i = 0; i < this.numBones; i++)
      {
        theBone = this.boneArray[i];
        if (theBone.maxChaseDistance != 0.0)
        {
          // The bone's end transform is computed first if nothing has computed it since the done
          // flags were last cleared.
          if (!this.boneArray[i].done)
          {
            getFinalBoneTransforms(i, null);
          }

          // reach is the fraction of the gap closed this call: with a ratio of 0.85 and two 60ths
          // elapsed, 0.85 squared is 0.7225 and reach is 0.2775, so a 10-unit gap shrinks to
          // 7.225. Raising the ratio to elapsed60ths keeps the closing rate per 60th the same for
          // any frame time.
          reach = 1.0 - elapsedPow(renderEngine, theBone.chaseRatioPer60th);

          xDist = theBone.endLocation.x - theBone.chaseLocation.x;
          yDist = theBone.endLocation.y - theBone.chaseLocation.y;
          zDist = theBone.endLocation.z - theBone.chaseLocation.z;
          theBone.chaseLocation.x += xDist * reach;
          theBone.chaseLocation.y += yDist * reach;
          theBone.chaseLocation.z += zDist * reach;

          xDist2 = theBone.chaseLocation.x - theBone.endLocation.x;
          yDist2 = theBone.chaseLocation.y - theBone.endLocation.y;
          zDist2 = theBone.chaseLocation.z - theBone.endLocation.z;

          ratio = Math.Sqrt(xDist2 * xDist2 + yDist2 * yDist2 + zDist2 * zDist2);
          // The trailing point is then kept within maxChaseDistance of endLocation by scaling its
          // offset along the same direction; a 7.225 gap with a limit of 5 becomes exactly 5.
          if (ratio > theBone.maxChaseDistance)
          {
            ratio = theBone.maxChaseDistance / ratio;
            theBone.chaseLocation.x = theBone.endLocation.x + xDist2 * ratio;
            theBone.chaseLocation.y = theBone.endLocation.y + yDist2 * ratio;
            theBone.chaseLocation.z = theBone.endLocation.z + zDist2 * ratio;
          }
          theBone.endLocation.x = theBone.chaseLocation.x;
          theBone.endLocation.y = theBone.chaseLocation.y;
          theBone.endLocation.z = theBone.chaseLocation.z;
        }
      }
    }


    /// <summary>
    /// Solves each IK chain by cyclic coordinate descent: link by link, it rotates the link so the
    /// targetBone's end location swings toward the ikBone's, stopping after numIterations passes or
    /// once the two are within epsilon. ikBone is the goal and targetBone is the end of the chain
    /// that moves. New local rotations go into the link bones, and done flags are cleared so
    /// getTransformedBone recomputes them.
    /// </summary>
    public void processInvKinematics()
    {
      MathVec3 t, newEffector, targetVec;
      MathQuat axis, invParent, parentRotation;
      MdlIK theIK;
      MdlBone theBone, targetBone, parentBone;
      MdlBone ikBone;
      int linkIndex, numIterations, numLinks, iteration;
      int currentBone;
      double epsilon;
      int i, j;

      if (this.numIKs == 0)
      {
        return;
      }

      t = new MathVec3();
      newEffector = new MathVec3();
      targetVec = new MathVec3();

      axis = new MathQuat();
      invParent = new MathQuat();

      for (i = 0; i < this.numIKs; i++)
      {
        theIK = this.ikArray[i];

        targetBone = this.boneArray[theIK.targetBone];
        // The target bone must have a parent in range, since the rest distance between their
        // joints sets the tolerance.
        parentBone = this.boneArray[targetBone.parentIndex];
        ikBone = getTransformedBone(theIK.ikBone);
        targetBone = getTransformedBone(theIK.targetBone);

        numIterations = theIK.numIterations;
        numLinks = theIK.numLinks;

        // close enough when within a tenth of the target bone's length
        t.subtract(targetBone.joint, parentBone.joint);
        // Example: a target bone 0.4 from its parent at rest gives an epsilon of 0.04.
        epsilon = t.length() * 0.1;

        for (iteration = 0; iteration < numIterations; iteration++)
        {
          t.subtract(targetBone.endLocation, ikBone.endLocation);
          if (epsilon > t.length())
          {
            break;
          }

          currentBone = 0;
          while (currentBone < numLinks)
          {
            linkIndex = theIK.links[currentBone].linkBone;
            theBone = this.boneArray[linkIndex];
            // parentBone here holds the link bone itself, with its end transform refreshed; both
            // vectors below start from that link's end location.
            parentBone = getTransformedBone(linkIndex);
            targetBone = getTransformedBone(theIK.targetBone);

            // get in local space of the link
            targetVec.subtract(targetBone.endLocation, parentBone.endLocation);
            newEffector.subtract(ikBone.endLocation, parentBone.endLocation);

            t.cross(targetVec, newEffector);

            double targetLen = targetVec.length();
            double newEffectorLen = newEffector.length();
            double tLen = t.length();

            // The cross product length divided by both lengths is the sine of the angle between
            // the vectors, capped at 1 against rounding; under 1e-6 the vectors already line up,
            // or one has zero length, and the link is skipped.
            double angle = ((newEffectorLen != 0.0) && (targetLen != 0.0)) ? ((tLen / newEffectorLen) / targetLen) : 0.0;
            if (angle > 1.0)
            {
              angle = 1.0;
            }
            else if (angle < 1E-6)
            {
              currentBone++;
              continue;
            }

            // restrict how far a link can move per iteration
            double limitRadian = (currentBone + 1) * theIK.limitAngle * 4.0;
            angle = Math.Asin(angle);
            // Asin alone only reaches 90 degrees, so when the vectors point more than 90 degrees
            // apart the supplement is used.
            if (targetVec.dot(newEffector) < 0.0)
            {
              angle = Math.PI - angle;
            }
            if (angle > limitRadian)
            {
              angle = limitRadian;
            }
            // Scaling the cross product by sin(angle/2)/tLen gives the vector part of a unit
            // quaternion for that angle about the normalized axis; tLen is nonzero here because
            // the ratio passed the 1e-6 test.
            t.multiply(Math.Sin(angle / 2) / tLen);
            axis.x = t.x;
            axis.y = t.y;
            axis.z = t.z;
            axis.w = Math.Cos(angle / 2);

            // The model-space turn is brought into the link's local space: the inverse of its
            // parent's end rotation, times the turn, times the link's current end rotation.
            parentRotation = getTransformedBone(theBone.parentIndex).endRotation;
            invParent.inverse(parentRotation);
            invParent.multiply(axis);
            invParent.multiply(parentBone.endRotation);
            // For the two knee names the local rotation keeps its w, and so its angle, but its
            // axis is forced onto +x.
            if (theBone.name.Equals("leg right knee") || theBone.name.Equals("leg left knee"))
            {
              //knee only swings back and forth
              double w = (invParent.w > 1.0) ? 1.0 : invParent.w;
              invParent.x = Math.Sqrt(1.0 - w * w);
              invParent.y = 0.0;
              invParent.z = 0.0;
              invParent.w = w;
              axis.inverse(parentBone.endRotation);
              axis.multiply(invParent, axis);
              axis.multiply(parentRotation, axis);
            }
            // Storing a normalized copy keeps the bone's rotation a unit quaternion as these
            // products build up over iterations.
            theBone.rotation.normalize(invParent);

            // Only the target and the links up to this one are marked for recomputation, which the
            // next link's getTransformedBone calls rely on.
            this.boneArray[theIK.targetBone].done = false;
            for (j = 0; j <= currentBone; j++)
            {
              this.boneArray[theIK.links[j].linkBone].done = false;
            }

            currentBone++;
          }
        }
      }
    }


    /// <summary>
    /// Drives the eyelid bones from a timer that counts down eight times as fast as elapsedTime.
    /// While the timer is above 1 the eyes stay open; from 1 down to -1 the ratio rises to 1 at
    /// zero and falls back, so one blink takes 2/8 of a unit of elapsedTime; below -1 a new random
    /// wait is drawn.
    /// </summary>
    public void processBlinking(double elapsedTime)
    {
      int boneIndex, lowerIndex;

      this.blinkTimer -= elapsedTime * 8.0;
      if (this.blinkTimer < -1.0)
      {
        // wait up to 40 seconds for a blink
        this.blinkTimer = MyRandom.classRandomDouble() * 40.0 + 1.0;
      }
      this.blinkRatio = this.blinkTimer;
      if (this.blinkRatio > 1.0)
      {
        this.blinkRatio = 1.0;
      }
      else if (this.blinkRatio < 0.0)
      {
        // The absolute value mirrors the closing half into the opening half. Example: a timer of
        // 0.25 or of -0.25 gives a ratio of 0.75 after the inversion below.
        this.blinkRatio = -this.blinkRatio;
      }
      // the ratio is 0.0 when the eyes are open, 1.0 when fully closed
      this.blinkRatio = 1.0 - this.blinkRatio;

      boneIndex = findBoneWithName("head eyelid left upper", -1);
      lowerIndex = findBoneWithName("head eyelid left lower", -1);
      if (boneIndex >= 0)
      {
        // With both eyelids present the upper turns 30 degrees and the lower -10 at full close; an
        // upper eyelid alone turns 40. Without an upper eyelid nothing is set on that side, even
        // if a lower one exists.
        if (lowerIndex >= 0)
        {
          this.boneArray[boneIndex].setAngle(30.0 * this.blinkRatio, 1.0, 0.0, 0.0);
          this.boneArray[lowerIndex].setAngle(-10.0 * this.blinkRatio, 1.0, 0.0, 0.0);
          }
        else
        {
          this.boneArray[boneIndex].setAngle(40.0 * this.blinkRatio, 1.0, 0.0, 0.0);
        }
      }
      boneIndex = findBoneWithName("head eyelid right upper", -1);
      lowerIndex = findBoneWithName("head eyelid right lower", -1);
      if (boneIndex >= 0)
      {
        if (lowerIndex >= 0)
        {
          this.boneArray[boneIndex].setAngle(30.0 * this.blinkRatio, 1.0, 0.0, 0.0);
          this.boneArray[lowerIndex].setAngle(-10.0 * this.blinkRatio, 1.0, 0.0, 0.0);
          return;
        }
        else
        {
          this.boneArray[boneIndex].setAngle(40.0 * this.blinkRatio, 1.0, 0.0, 0.0);
        }
      }
    }


    /// <summary>
    /// Adds goal bones and IK chains for both legs and feet from fixed bone names, and does nothing
    /// if an "ik left leg" bone already exists. Each goal bone is appended at the end of the array,
    /// so no existing position shifts and no references need remapping.
    /// </summary>
    public void addInverseKinematics()
    {
      int newBone, sourceBone;

      newBone = findBoneWithName("ik left leg", -1);
      if (newBone >= 0)
      {
        return;
      }

      MdlBone theBone;
      MdlIK theIK = null;
      int newIK;
      int bone1Index;
      int bone2Index;

      if (newBone < 0)
      {
        sourceBone = findBoneWithName("leg left ankle", -1);
        bone1Index = findBoneWithName("leg left knee", -1);
        bone2Index = findBoneWithName("leg left thigh", -1);
        if (sourceBone >= 0 && bone1Index >= 0 && bone2Index >= 0)
        {
          // The leg goal is a new root placed on the ankle joint; its chain is knee then thigh,
          // solved up to 40 times with limitAngle 2.0. The knee link gets an angle range from -pi
          // to -0.5 degrees, stored in radians.
          newBone = addNewBone("ik left leg");

          theBone = this.boneArray[newBone];
          theBone.parentIndex = -1;
          theBone.joint.x = this.boneArray[sourceBone].joint.x;
          theBone.joint.y = this.boneArray[sourceBone].joint.y;
          theBone.joint.z = this.boneArray[sourceBone].joint.z;

          newIK = addNewIK(2);
          theIK = this.ikArray[newIK];
          theIK.ikBone = newBone;
          theIK.targetBone = sourceBone;
          theIK.numIterations = 40;
          theIK.limitAngle = 2.0;

          theIK.links[0].linkBone = bone1Index;
          theIK.links[0].isAngleLimit = true;
          theIK.links[0].angleMin = -Math.PI;
          theIK.links[0].angleMax = -0.5 / kMathRadianToDegrees;

          theIK.links[1].linkBone = bone2Index;
          theIK.links[1].isAngleLimit = false;
        }
      }

      newBone = findBoneWithName("ik left toes", -1);
      if (newBone < 0)
      {
        sourceBone = findBoneWithName("leg left ankle", -1);
        bone1Index = findBoneWithName("leg left toes", -1);
        if (sourceBone >= 0)
        {
          // The toe goal is parented to the leg goal when that exists, -1 otherwise, and placed on
          // the toe joint if there is one; its single link is the ankle, and it targets the toes,
          // or the ankle when the toes are missing.
          newBone = addNewBone("ik left toes");

          theBone = this.boneArray[newBone];
          theBone.parentIndex = findBoneWithName("ik left leg", -1);
          if (bone1Index >= 0)
          {
            theBone.joint.x = this.boneArray[bone1Index].joint.x;
            theBone.joint.y = this.boneArray[bone1Index].joint.y;
            theBone.joint.z = this.boneArray[bone1Index].joint.z;
          }

          newIK = addNewIK(1);
          theIK = this.ikArray[newIK];
          theIK.ikBone = newBone;
          theIK.targetBone = (bone1Index >= 0) ? bone1Index : sourceBone;
          theIK.numIterations = 3;
          theIK.limitAngle = 4.0;

          theIK.links[0].linkBone = sourceBone;
          theIK.links[0].isAngleLimit = false;
        }
      }

      newBone = findBoneWithName("ik right leg", -1);
      if (newBone < 0)
      {
        sourceBone = findBoneWithName("leg right ankle", -1);
        bone1Index = findBoneWithName("leg right knee", -1);
        bone2Index = findBoneWithName("leg right thigh", -1);
        if (sourceBone >= 0 && bone1Index >= 0 && bone2Index >= 0)
        {
          newBone = addNewBone("ik right leg");

          theBone = this.boneArray[newBone];
          theBone.parentIndex = -1;
          theBone.joint.x = this.boneArray[sourceBone].joint.x;
          theBone.joint.y = this.boneArray[sourceBone].joint.y;
          theBone.joint.z = this.boneArray[sourceBone].joint.z;

          newIK = addNewIK(2);
          theIK = this.ikArray[newIK];
          theIK.ikBone = newBone;
          theIK.targetBone = sourceBone;
          theIK.numIterations = 40;
          theIK.limitAngle = 2.0;

          theIK.links[0].linkBone = bone1Index;
          theIK.links[0].isAngleLimit = true;
          theIK.links[0].angleMin = -Math.PI;
          theIK.links[0].angleMax = -0.5 / kMathRadianToDegrees;

          theIK.links[1].linkBone = bone2Index;
          theIK.links[1].isAngleLimit = false;
        }
      }

      newBone = findBoneWithName("ik right toes", -1);
      if (newBone < 0)
      {
        sourceBone = findBoneWithName("leg right ankle", -1);
        bone1Index = findBoneWithName("leg right toes", -1);
        if (sourceBone >= 0)
        {
          newBone = addNewBone("ik right toes");

          theBone = this.boneArray[newBone];
          theBone.parentIndex = findBoneWithName("ik right leg", -1);
          if (bone1Index >= 0)
          {
            theBone.joint.x = this.boneArray[bone1Index].joint.x;
            theBone.joint.y = this.boneArray[bone1Index].joint.y;
            theBone.joint.z = this.boneArray[bone1Index].joint.z;
          }

          newIK = addNewIK(1);
          theIK = this.ikArray[newIK];
          theIK.ikBone = newBone;
          theIK.targetBone = (bone1Index >= 0) ? bone1Index : sourceBone;
          theIK.numIterations = 3;
          theIK.limitAngle = 4.0;

          theIK.links[0].linkBone = sourceBone;
          theIK.links[0].isAngleLimit = false;
        }
      }
    }


    /// <summary>
    /// Makes sure the skeleton starts with "root ground" at position 0, then has "root hips" and
    /// "pelvis" bones, inserting missing ones through addNewBone so that mesh and skeleton
    /// references are remapped. Each insertion shifts later bones, so positions found before an
    /// insertion are looked up again or adjusted after it.
    /// </summary>
    public void addBasicBones(MdlModel theModel)
    {
      MdlBone theBone;
      int rootIndex, hipsIndex, lowerSpineIndex, pelvisIndex;

      if (this.numBones == 0)
      {
        return;
      }

      rootIndex = findBoneWithName("root ground", -1);
      if (rootIndex < 0)
      {
        // Inserted at 0, so the former first bone moves to 1 and becomes the root's child; the new
        // root sits at the origin.
        rootIndex = addNewBone(theModel, "root ground", 0);

        theBone = this.boneArray[rootIndex];
        theBone.parentIndex = -1;
        theBone.joint.x = 0.0;
        theBone.joint.y = 0.0;
        theBone.joint.z = 0.0;

        this.boneArray[rootIndex + 1].parentIndex = rootIndex;
      }
      else if (rootIndex != 0)
      {
        // An existing root elsewhere is moved to 0 only when bone 0 is its child.
        if (this.boneArray[0].parentIndex == rootIndex)
        {
          moveBone(theModel, rootIndex, 0);
          rootIndex = 0;
        }
      }

      hipsIndex = findBoneWithName("root hips", -1);
      lowerSpineIndex = findBoneWithName("spine lower", -1);
      // Without hips and without a lower spine there is nothing to place a pelvis from, so the
      // method stops here.
      if (hipsIndex < 0 && lowerSpineIndex < 0)
      {
        return;
      }

      if (hipsIndex < 0)
      {
        // Hips go in at 1, under bone 0, a little below the lower spine: y is 0.99 times the
        // spine's y, and x and z come from the root. The bone that followed at 2 becomes the hips'
        // child.
        hipsIndex = addNewBone(theModel, "root hips", 1);
        // Looked up again because the insertion at 1 moved the lower spine one position later.
        lowerSpineIndex = findBoneWithName("spine lower", -1);

        theBone = this.boneArray[hipsIndex];
        theBone.parentIndex = 0;
        theBone.joint.x = this.boneArray[rootIndex].joint.x;
        theBone.joint.y = this.boneArray[lowerSpineIndex].joint.y * 0.99;
        theBone.joint.z = this.boneArray[rootIndex].joint.z;

        this.boneArray[hipsIndex + 1].parentIndex = hipsIndex;
      }

      pelvisIndex = findBoneWithName("pelvis", -1);
      if (pelvisIndex < 0)
      {
        int bIndex;
        if (lowerSpineIndex >= 0)
        {
          // The pelvis takes the lower spine's slot and the spine shifts up one, which the
          // post-increment matches: with the spine at 5, the pelvis goes to 5 and lowerSpineIndex
          // becomes 6. Its z mirrors the spine about the hips: hips z 0 and spine z 0.1 give -0.1.
          pelvisIndex = addNewBone(theModel, "pelvis", lowerSpineIndex++);

          theBone = this.boneArray[pelvisIndex];
          theBone.parentIndex = hipsIndex;
          theBone.joint.x = this.boneArray[lowerSpineIndex].joint.x;
          theBone.joint.y = this.boneArray[lowerSpineIndex].joint.y * 0.96;
          theBone.joint.z = this.boneArray[hipsIndex].joint.z -
            (this.boneArray[lowerSpineIndex].joint.z - this.boneArray[hipsIndex].joint.z);
        }
        else
        {
          // Without a lower spine the pelvis goes right after the hips, at 0.97 of their height.
          pelvisIndex = addNewBone(theModel, "pelvis", hipsIndex + 1);

          theBone = this.boneArray[pelvisIndex];
          theBone.parentIndex = hipsIndex;
          theBone.joint.x = this.boneArray[hipsIndex].joint.x;
          theBone.joint.y = this.boneArray[hipsIndex].joint.y * 0.97;
          theBone.joint.z = this.boneArray[hipsIndex].joint.z;
        }

        // Both thighs, where found, are reparented to the new pelvis.
        bIndex = findBoneWithName("leg left thigh", -1);
        if (pelvisIndex >= 0 && bIndex >= 0)
        {
          this.boneArray[bIndex].parentIndex = pelvisIndex;
        }

        bIndex = findBoneWithName("leg right thigh", -1);
        if (pelvisIndex >= 0 && bIndex >= 0)
        {
          this.boneArray[bIndex].parentIndex = pelvisIndex;
        }
      }
    }


    /// <summary>
    /// Adds a "pelvis" bone under "root hips", or under bone 0 at the lower spine's slot when there
    /// are no hips, reparents the thighs to it, and moves every vertex bound to the hips onto the
    /// pelvis. With tweakExistingPelvis true and a pelvis already present, only the vertex move is
    /// done.
    /// </summary>
    public void addPelvisBone(
      MdlModel theModel,
      bool tweakExistingPelvis)
    {
      MdlBone theBone;
      MdlMesh theMesh;
      int bIndex;
      int hipsIndex, lowerSpineIndex, pelvisIndex;
      int meshIndex, vertIndex;

      if (this.numBones == 0)
      {
        return;
      }

      pelvisIndex = findBoneWithName("pelvis", -1);
      if (pelvisIndex >= 0 && !tweakExistingPelvis)
      {
        return;
      }

      hipsIndex = findBoneWithName("root hips", -1);
      lowerSpineIndex = findBoneWithName("spine lower", -1);
      if (pelvisIndex < 0)
      {
        if (hipsIndex >= 0 || lowerSpineIndex >= 0)
        {
          if (hipsIndex >= 0)
          {
            // Inserted after the hips, so hipsIndex stays valid; the spine path takes the spine's
            // slot with the same post-increment as in addBasicBones.
            pelvisIndex = addNewBone(theModel, "pelvis", hipsIndex + 1);
          }
          else
          {
            pelvisIndex = addNewBone(theModel, "pelvis", lowerSpineIndex++);
          }

          theBone = this.boneArray[pelvisIndex];
          theBone.parentIndex = (hipsIndex >= 0) ? hipsIndex : 0;
          if (hipsIndex >= 0)
          {
            theBone.joint.x = this.boneArray[hipsIndex].joint.x;
            theBone.joint.y = this.boneArray[hipsIndex].joint.y * 0.97;
            theBone.joint.z = this.boneArray[hipsIndex].joint.z;
          }
          else
          {
            theBone.joint.x = this.boneArray[lowerSpineIndex].joint.x;
            theBone.joint.y = this.boneArray[lowerSpineIndex].joint.y * 0.96;
            theBone.joint.z = this.boneArray[lowerSpineIndex].joint.z;
          }

          bIndex = findBoneWithName("leg left thigh", -1);
          if (bIndex >= 0)
          {
            this.boneArray[bIndex].parentIndex = pelvisIndex;
          }

          bIndex = findBoneWithName("leg right thigh", -1);
          if (bIndex >= 0)
          {
            this.boneArray[bIndex].parentIndex = pelvisIndex;
          }
        }
      }

      // theModel must be non-null here; the remap uses the pelvis position as it stands after any
      // insertion.
      if (hipsIndex >= 0)
      {
        for (meshIndex = 0; meshIndex < theModel.numMeshes; meshIndex++)
        {
          theMesh = theModel.meshArray[meshIndex];
          for (vertIndex = 0; vertIndex < theMesh.numBoneIndexes; vertIndex++)
          {
            if (theMesh.boneIndexArray[vertIndex] == hipsIndex)
            {
              theMesh.boneIndexArray[vertIndex] = pelvisIndex;
            }
          }
        }
      }
    }

    #region file IO

    /// <summary>
    /// Writes the skeleton as one tagged scope: the counts first, the IK count only when nonzero,
    /// then each bone and each IK as its own scope in array order, then the end tag. Array order
    /// matters because parent, IK and mesh references are positions.
    /// </summary>
    public void fileWrite(
      FileWriter fileWriter,
      int startTag)
    {
      fileWriter.writeTag(startTag, '[');
      fileWriter.writeTagWithInt(kTagNumBones, this.numBones, ' ');
      if (this.numIKs != 0)
      {
        fileWriter.writeTagWithInt(kTagNumIKs, this.numIKs, ' ');
      }
      fileWriter.theFile.appendNewLine();

      for (int i = 0; i < this.numBones; i++)
      {
        this.boneArray[i].fileWrite(fileWriter, kTagStartBone);
        fileWriter.theFile.appendNewLine();
      }

      for (int i = 0; i < this.numIKs; i++)
      {
        this.ikArray[i].fileWrite(fileWriter, kTagStartIK);
        fileWriter.theFile.appendNewLine();
      }

      fileWriter.writeEndTag();
    }


    /// <summary>
    /// Reads until the end tag or until no tag is left, appending bones and IKs in file order, so
    /// their positions match the order written only when this skeleton starts empty. The count tags
    /// are not needed because the arrays grow per entry; unknown tags are skipped with their whole
    /// scope.
    /// </summary>
    public void fileRead(FileReader dataReader)
    {
      int boneIndex, ikIndex;

      while (dataReader.readNextTag() && dataReader.readTag != FileReader.kIntEndTag)
      {
        if (dataReader.readTag == kTagNumBones || dataReader.readTag == kTagNumIKs)
        {
          // these are here for documentation, the dataReader doesn't do anything with them
        }
        else if (dataReader.readTag == kTagStartBone)
        {
          boneIndex = addNewBone();
          this.boneArray[boneIndex].fileRead(dataReader);
        }
        else if (dataReader.readTag == kTagStartIK)
        {
          ikIndex = addNewIK(0);
          this.ikArray[ikIndex].fileRead(dataReader);
        }
        else
        {
          dataReader.skipScopeOfTag();
        }
      }
    }

    #endregion file IO

    /// <summary>
    /// Rebuilds logText from empty: the bone count, one line per bone with its parent's position
    /// and name, then each IK with its bone, target and link bones. Positions outside the array
    /// print their number with "null" as the name. Lines end with CR LF and the text ends with a
    /// line holding a single period.
    /// </summary>
    public void createLogText()
    {
      MdlBone theBone;
      MdlIK theIK;
      MdlIK.ikLink theLink;
      string output;
      int i, j;

      this.logText = "";
      output = "\r\n" + this.numBones.ToString() + " bones\r\n\r\n";
      this.logText += output;
      for (i = 0; i < this.numBones; i++)
      {
        theBone = this.boneArray[i];
        MdlBone parentBone = null;
        if (theBone.parentIndex >= 0 && theBone.parentIndex < this.numBones)
        {
          parentBone = this.boneArray[theBone.parentIndex];
        }
        output = i.ToString() + ": "+ theBone.name + " - parent " + theBone.parentIndex.ToString() + ": " +
          (parentBone == null ? "null" : parentBone.name) + "\r\n";
        this.logText += output;
      }

      output = "\r\n" + this.numIKs.ToString() + " Inverse Kinematics\r\n\r\n";
      this.logText += output;
      for (i = 0; i < this.numIKs; i++)
      {
        theIK = this.ikArray[i];
        MdlBone theBone1 = null;
        MdlBone theBone2 = null;
        if (theIK.ikBone >= 0 && theIK.ikBone < this.numBones)
        {
          theBone1 = this.boneArray[theIK.ikBone];
        }
        if (theIK.targetBone >= 0 && theIK.targetBone < this.numBones)
        {
          theBone2 = this.boneArray[theIK.targetBone];
        }
        output = i.ToString() + ": bone " + theIK.ikBone.ToString() + ": " + (theBone1 == null ? "null" : theBone1.name) +
          " - target " + theIK.targetBone.ToString() + ": " + (theBone2 == null ? "null" : theBone2.name) + "\r\n";
        this.logText += output;
        output = "      " + theIK.numLinks.ToString() + " links\r\n";
        this.logText += output;
        for (j = 0; j < theIK.numLinks; j++)
        {
          theLink = theIK.links[j];
          theBone1 = null;
          if (theLink.linkBone >= 0 && theLink.linkBone < this.numBones)
          {
            theBone1 = this.boneArray[theLink.linkBone];
          }
          output = "      bone " + theLink.linkBone.ToString() + ": " +
            (theBone1 == null ? "null" : theBone1.name) + "\r\n";
          this.logText += output;
        }
      }

      this.logText += "\r\n.\r\n";
    }


    /// <summary>
    /// Count of bones in use; it equals boneArray's length after each add, delete or copy, and is 0
    /// when boneArray is null.
    /// </summary>
    public int numBones;
    /// <summary>
    /// Bones in position order; each bone's index field equals its position except while a move or
    /// delete is under way, and parent, connect, IK and mesh references all hold positions in this
    /// array.
    /// </summary>
    public MdlBone[] boneArray;
    public int numIKs;
    public MdlIK[] ikArray;
    /// <summary>
    /// Per-bone 4x4 matrices packed as floats, 16 per bone at index16, column-major with the
    /// translation in elements 12 to 14; null until first needed.
    /// </summary>
    public float[] boneMatrix;
    /// <summary>
    /// Length of the loaded motion; zero means no motion, and processMotion then leaves motionTime
    /// alone.
    /// </summary>
    public double motionDuration;
    /// <summary>
    /// Current playback position, advanced, wrapped or clamped by processMotion.
    /// </summary>
    public double motionTime;
    public string logText;

    /// <summary>
    /// Degrees per radian, 180 divided by pi.
    /// </summary>
    private const double kMathRadianToDegrees = 57.29577951308232;

    /// <summary>
    /// Per-bone 3x3 normal matrices, 9 floats at index9, column-major; allocated during
    /// applyTransformations and dropped at its end.
    /// </summary>
    private float[] boneNormalMatrix;
    /// <summary>
    /// Counts down to drive blinking; values above 1 keep the eyes open.
    /// </summary>
    private double blinkTimer;
    private double blinkRatio;

    public static bool kShaderNormalMatrixes = false;

    // tags used for FileWriter writing skeletons
    private static int kTagNumBones = FileReader.tagToInt("nb");
    /// <summary>
    /// All four tags come from FileReader.tagToInt so fileWrite and fileRead agree; inside a
    /// skeleton scope fileRead acts on the bone and IK tags, ignores the count tags and skips any
    /// others.
    /// </summary>
    private static int kTagNumIKs = FileReader.tagToInt("ni");
    private static int kTagStartBone = FileReader.tagToInt("b");
    private static int kTagStartIK = FileReader.tagToInt("i");

    // the maximum number of bones sent to the shaders' uniform array
    private static int numShaderBones = 0;
  }
}
