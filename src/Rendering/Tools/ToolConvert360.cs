/*
 * Holds two samplers, a rotation, an output size, a sample count, a progress value and several
 * flags, and copy brings all of them over from another instance.
 */
using Rendering.Mathe;

namespace Rendering.Tools
{
    public class ToolConvert360
    {
        public MathCoord3D sourceSampler = new MathCoord3D();
        public MathCoord3D destSampler = new MathCoord3D();
        public MathQuat rotation = new MathQuat();

        public int destWidth = 1024;
        public int destHeight = 1024;

        public int numSamples = 1;
        public double progress = 0;
        public bool applyRotation = false;
        public bool applyTransparency = false;
        public bool abort = false;
        public bool isConverting = false;

        public ToolConvert360()
        {
        }

        /// <summary>
        /// Assigns each value field from target and calls copy on each of the three object fields
        /// with target's matching field, so this instance keeps its own object references.
        /// </summary>
        public void copy(ToolConvert360 target)
        {
            sourceSampler.copy(target.sourceSampler);
            destSampler.copy(target.destSampler);
            rotation.copy(target.rotation);

            destWidth = target.destWidth;
            destHeight = target.destHeight;

            numSamples = target.numSamples;
            progress = target.progress;
            applyRotation = target.applyRotation;
            applyTransparency = target.applyTransparency;
            abort = target.abort;
            isConverting = target.isConverting;
        }
    }
}
