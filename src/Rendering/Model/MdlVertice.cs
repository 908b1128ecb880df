/*
 * Holds one mesh vertex as separate vector objects (position, normal, tangent, texture coordinate,
 * four bone indexes and four bone weights) and moves it in and out of an MdlMesh's flat
 * per-attribute arrays. getFromMesh and setInMesh address a vertex by its number, scaled by each
 * attribute's width, and touch the optional attributes only when the mesh reports a nonzero count
 * for them. interpolate writes a vertex lying between this one and another into a caller-supplied
 * output vertex. It merges both vertices' bone influences and keeps the four strongest. dispose
 * nulls every field, so it has to be the last call made on an instance.
 */
using Rendering.Mathe;

namespace Rendering.Model;

public class MdlVertice
{
    public MathVec3 loc;
    public MathVec3 normal;
    public MathVec4 tangent;
    public MathVec2 uv;
    /// <summary>
    /// Bone numbers are kept as vector components and are cast to int whenever they are written to
    /// the mesh or merged in interpolate.
    /// </summary>
    public MathVec4 boneIndex;
    public MathVec4 boneWeight;

    /// <summary>
    /// Every field gets its own vector here so the other methods can write components without null
    /// checks.
    /// </summary>
    public MdlVertice()
    {
        loc = new MathVec3();
        normal = new MathVec3();
        tangent = new MathVec4();
        uv = new MathVec2();
        boneIndex = new MathVec4();
        boneWeight = new MathVec4();
    }

    // adds an bone Usage, by counting number of INdexes.
    // boneIndex: the Index !
    // BoneWeight: to be added bone Weight
    // bonIndexes and bonWeightsshould ALWAYS have exaclty 8 entries.
    // numIndexes: number of INdexes used for bonIndexes / BonWeights until now.
    // returns new count numIndexes for bonIndexes/bonWeights.
    private int addBoneUsage(int boneIndex, double boneWeight, int[] boneIndexes, double[] boneWeights, int numIndexes)
    {
        // Zero weights are dropped, so a bone that only appears with weight 0 never takes a slot;
        // interpolate calls this eight times at most, each adding no more than one entry, so its
        // 8-slot arrays are never overrun.
        if (boneWeight == 0)
        {
            return numIndexes;
        }
        // A bone already listed gets the weight added to its slot and the count stays the same,
        // e.g. bone 2 at 0.3 from this vertex and bone 2 at 0.25 from the other vertex leave one
        // slot holding 0.55.
        for (var a = 0; a < numIndexes; a++)  //first search 
        {
            if (boneIndexes[a] == boneIndex)
            {
                boneWeights[a] += boneWeight;
                return numIndexes;
            }
        }
        //else:
        boneIndexes[numIndexes] = boneIndex;
        boneWeights[numIndexes] = boneWeight;
        numIndexes++;
        return numIndexes;
    }
    
    /// <summary>
    /// After this, copy, getFromMesh, setInMesh, setBoneUsage and interpolate would all dereference
    /// null fields.
    /// </summary>
    public void dispose()
    {
        if (loc != null)
        {
            loc = null;
        }
        if (normal != null)
        {
            normal = null;
        }
        if (tangent != null)
        {
            tangent = null;
        }
        if (uv != null)
        {
            uv = null;
        }
        if (boneIndex != null)
        {
            boneIndex = null;
        }
        if (boneWeight != null)
        {
            boneWeight = null;
        }
    }
    /// <summary>
    /// Pairs each field with the matching field of target through the vectors' own copy methods, so
    /// which side gets written depends on those methods; neither vertex may have been disposed.
    /// </summary>
    public void copy(MdlVertice target)
    {
        loc.copy(target.loc);
        normal.copy(target.normal);
        tangent.copy(target.tangent);
        uv.copy(target.uv);
        boneIndex.copy(target.boneIndex);
        boneWeight.copy(target.boneWeight);
    }

    public void getFromMesh(MdlMesh theMesh, int indice)
    {
        // indice is a vertex number, not an array offset: for indice 5 position and normal read
        // entries 15 to 17, uv reads 10 and 11, and tangent and bone data read 20 to 23. Position
        // is read unconditionally, so locArray must hold at least 3 * (indice + 1) values.
        var indice2 = indice * 3;
        loc.x = theMesh.locArray[indice2];
        loc.y = theMesh.locArray[(indice2) + 1];
        loc.z = theMesh.locArray[(indice2) + 2];
        // Attributes the mesh lacks leave this vertex's current values in place rather than
        // resetting them.
        if (theMesh.numNormals != 0)
        {
            indice2 = indice * 3;
            normal.x = theMesh.normalArray[indice2];
            normal.y = theMesh.normalArray[(indice2) + 1];
            normal.z = theMesh.normalArray[(indice2) + 2];
        }
        if (theMesh.numTangents != 0)
        {
            indice2 = (int)indice * 4;
            tangent.x = theMesh.tangentArray[indice2];
            tangent.y = theMesh.tangentArray[(indice2) + 1];
            tangent.z = theMesh.tangentArray[(indice2) + 2];
            tangent.w = theMesh.tangentArray[(indice2) + 3];
        }
        if (theMesh.numUVs != 0)
        {
            indice2 = (int)indice * 2;
            uv.x = theMesh.uvArray[indice2];
            uv.y = theMesh.uvArray[(indice2) + 1];
        }
        if (theMesh.numBoneIndexes != 0)
        {
            indice2 = (int)indice * 4;
            boneIndex.x = theMesh.boneIndexArray[indice2];
            boneIndex.y = theMesh.boneIndexArray[(indice2) + 1];
            boneIndex.z = theMesh.boneIndexArray[(indice2) + 2];
            boneIndex.w = theMesh.boneIndexArray[(indice2) + 3];
        }
        if (theMesh.numBoneWeights != 0)
        {
            indice2 = indice * 4;
            boneWeight.x = theMesh.boneWeightArray[indice2];
            boneWeight.y = theMesh.boneWeightArray[(indice2) + 1];
            boneWeight.z = theMesh.boneWeightArray[(indice2) + 2];
            boneWeight.w = theMesh.boneWeightArray[(indice2) + 3];
        }
    }

    /// <summary>
    /// Uses the same strides as getFromMesh, so reading a vertex and writing it back to the same
    /// index round-trips apart from narrowing doubles to float. Bone indexes are truncated by the
    /// int cast, e.g. 2.9 becomes 2.
    /// </summary>
    public void setInMesh(MdlMesh theMesh, int indice)
    {
        var indice2 = indice * 3;
        theMesh.locArray[indice2] = (float)loc.x;
        theMesh.locArray[(indice2) + 1] = (float)loc.y;
        theMesh.locArray[(indice2) + 2] = (float)loc.z;
        if (theMesh.numNormals != 0)
        {
            indice2 = (int)indice * 3;
            theMesh.normalArray[indice2] = (float)normal.x;
            theMesh.normalArray[(indice2) + 1] = (float)normal.y;
            theMesh.normalArray[(indice2) + 2] = (float)normal.z;
        }

        if (theMesh.numTangents != 0)
        {
            indice2 = indice * 4;
            theMesh.tangentArray[indice2] = (float)tangent.x;
            theMesh.tangentArray[(indice2) + 1] = (float)tangent.y;
            theMesh.tangentArray[(indice2) + 2] = (float)tangent.z;
            theMesh.tangentArray[(indice2) + 3] = (float)tangent.w;
        }

        if (theMesh.numUVs != 0)
        {
            indice2 = indice * 2;
            theMesh.uvArray[indice2] = (float)uv.x;
            theMesh.uvArray[(indice2) + 1] = (float)uv.y;
        }
        if (theMesh.numBoneIndexes != 0)
        {
            indice2 = (int)indice * 4;
            theMesh.boneIndexArray[indice2] = (int)boneIndex.x;
            theMesh.boneIndexArray[(indice2) + 1] = (int)boneIndex.y;
            theMesh.boneIndexArray[(indice2) + 2] = (int)boneIndex.z;
            theMesh.boneIndexArray[(indice2) + 3] = (int)boneIndex.w;
        }

        if (theMesh.numBoneWeights != 0)
        {
            indice2 = (int)indice * 4;
            theMesh.boneWeightArray[indice2] = (float)boneWeight.x;
            theMesh.boneWeightArray[(indice2) + 1] = (float)boneWeight.y;
            theMesh.boneWeightArray[(indice2) + 2] = (float)boneWeight.z;
            theMesh.boneWeightArray[(indice2) + 3] = (float)boneWeight.w;
        }
    }

    public void setBoneUsage(MdlMesh theMesh)
    {
        theMesh.setBoneIndex(0);
        // Steps through the bone arrays four entries at a time up to numBoneIndexes and writes
        // this vertex's four indexes and weights into every group, so all vertices covered end up
        // with identical bone data.
        for (var a = 0; a < theMesh.numBoneIndexes; a += 4)
        {
            theMesh.boneIndexArray[a] = (int)boneIndex.x;
            theMesh.boneIndexArray[(a) + 1] = (int)boneIndex.y;
            theMesh.boneIndexArray[(a) + 2] = (int)boneIndex.z;
            theMesh.boneIndexArray[(a) + 3] = (int)boneIndex.w;

            theMesh.boneWeightArray[a] = (float)boneWeight.x;
            theMesh.boneWeightArray[(a) + 1] = (float)boneWeight.y;
            theMesh.boneWeightArray[(a) + 2] = (float)boneWeight.z;
            theMesh.boneWeightArray[(a) + 3] = (float)boneWeight.w;
        }
    }

    // double theRatio: defines the ratio/weight to which the vetice of which this is called will contribute to the
    // outVetice.
    // we use theRatio for the location, uv.
    // boneRatio: better use this for Bones.
    public void interpolate(MdlVertice outVertice, MdlVertice inVertice, double ratio, double boneRatio)
    {
        // A ratio of 0 reproduces this vertex and 1 reproduces inVertice, e.g. loc.x of 2 and 6
        // with ratio 0.25 gives (6 - 2) * 0.25 + 2 = 3.
        var normalizedWeight = 1 - ratio;
        var ratio2 = ratio;
        outVertice.loc.x = ((inVertice.loc.x - loc.x) * ratio) + loc.x;
        outVertice.loc.y = ((inVertice.loc.y - loc.y) * ratio) + loc.y;
        outVertice.loc.z = ((inVertice.loc.z - loc.z) * ratio) + loc.z;
        outVertice.uv.x = ((inVertice.uv.x - uv.x) * ratio) + uv.x;
        outVertice.uv.y = ((inVertice.uv.y - uv.y) * ratio) + uv.y;
        // Normals are a weighted sum of both vertices followed by normalize, since a weighted sum
        // of two directions is generally shorter than either.
        outVertice.normal.x = normal.x * normalizedWeight;
        outVertice.normal.y = normal.y * normalizedWeight;
        outVertice.normal.z = normal.z * normalizedWeight;
        outVertice.normal.x += inVertice.normal.x * ratio2;
        outVertice.normal.y += inVertice.normal.y * ratio2;
        outVertice.normal.z += inVertice.normal.z * ratio2;
        outVertice.normal.normalize();
        outVertice.tangent.x = tangent.x * normalizedWeight;
        outVertice.tangent.y = tangent.y * normalizedWeight;
        outVertice.tangent.z = tangent.z * normalizedWeight;
        // w is zeroed so it takes no part in normalize and is then taken from this vertex alone,
        // never blended with inVertice.
        outVertice.tangent.w = 0;
        outVertice.tangent.x += inVertice.tangent.x * ratio2;
        outVertice.tangent.y += inVertice.tangent.y * ratio2;
        outVertice.tangent.z += inVertice.tangent.z * ratio2;
        outVertice.tangent.normalize();
        outVertice.tangent.w = tangent.w;

        //bone stuff.....
        normalizedWeight = 1 - boneRatio;
        // Bone weights use boneRatio instead of ratio, so skinning can shift between the two
        // vertices at a different rate than position does.
        ratio2 = boneRatio;
        var boneIndexes = new int[8];
        var boneWeights = new double[8];
        var numBones = 0;
        double totalWeights;
        // Slots beyond numBones stay at index 0 with weight 0, and those fill the output when
        // fewer than four bones survive the merge.
        for (var i = 0; i < 8; i++)
        {
            boneIndexes[i] = 0;
            boneWeights[i] = 0.0;
        }

        //now add for each bone:
        numBones = addBoneUsage((int)boneIndex.x, boneWeight.x * normalizedWeight, boneIndexes, boneWeights, numBones);
        // Each of the eight influences is scaled by its side's share before merging, so the merged
        // weights add up to (1 - boneRatio) times this vertex's weight sum plus boneRatio times
        // the other's.
        numBones = addBoneUsage((int)boneIndex.y, boneWeight.y * normalizedWeight, boneIndexes, boneWeights, numBones);
        numBones = addBoneUsage((int)boneIndex.z, boneWeight.z * normalizedWeight, boneIndexes, boneWeights, numBones);
        numBones = addBoneUsage((int)boneIndex.w, boneWeight.w * normalizedWeight, boneIndexes, boneWeights, numBones);
        numBones = addBoneUsage((int)inVertice.boneIndex.x, inVertice.boneWeight.x * ratio2, boneIndexes, boneWeights, numBones);
        numBones = addBoneUsage((int)inVertice.boneIndex.y, inVertice.boneWeight.y * ratio2, boneIndexes, boneWeights, numBones);
        numBones = addBoneUsage((int)inVertice.boneIndex.z, inVertice.boneWeight.z * ratio2, boneIndexes, boneWeights, numBones);
        numBones = addBoneUsage((int)inVertice.boneIndex.w, inVertice.boneWeight.w * ratio2, boneIndexes, boneWeights, numBones);


        //now sort bones
        int a, b;
        double dummy;
        int dummy2;
        // Exchange sort into descending weight order; the index is swapped together with its
        // weight so the pairs stay matched.
        for (a = 0; a < numBones; a++)
        {
            for (b = a + 1; b < numBones; b++)
            {
                if (boneWeights[b] > boneWeights[a])
                {
                    dummy = boneWeights[a];
                    boneWeights[a] = boneWeights[b];
                    boneWeights[b] = dummy;

                    dummy2 = boneIndexes[a];
                    boneIndexes[a] = boneIndexes[b];
                    boneIndexes[b] = dummy2;
                }
            }
        }

        // now out bones, remember we always have EXACTLY 4 bones, so we need to adjust weights
        outVertice.boneIndex.x = boneIndexes[0];
        // Only the four heaviest entries are kept; a fifth to eighth bone is dropped and its
        // weight is lost before renormalizing.
        outVertice.boneIndex.y = boneIndexes[1];
        outVertice.boneIndex.z = boneIndexes[2];
        outVertice.boneIndex.w = boneIndexes[3];

        outVertice.boneWeight.x = boneWeights[0];
        outVertice.boneWeight.y = boneWeights[1];
        outVertice.boneWeight.z = boneWeights[2];
        outVertice.boneWeight.w = boneWeights[3];

        //now sum up, then adjust
        totalWeights = outVertice.boneWeight.x + outVertice.boneWeight.y + outVertice.boneWeight.z + outVertice.boneWeight.w;
        // Rescales the four kept weights to sum to 1, e.g. 0.4, 0.3, 0.2 and 0.05 (total 0.95)
        // become about 0.421, 0.316, 0.211 and 0.053.
        outVertice.boneWeight.x /= totalWeights;
        outVertice.boneWeight.y /= totalWeights;
        outVertice.boneWeight.z /= totalWeights;
        outVertice.boneWeight.w /= totalWeights;
    }

    /// <summary>
    /// Uses the same ratio for the attributes and the bone weights.
    /// </summary>
    public void interpolate(MdlVertice outVertice, MdlVertice inVertice, double ratio)
    {
        interpolate(outVertice, inVertice, ratio, ratio);
    }
}
