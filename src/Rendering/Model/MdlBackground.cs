/*
 * Draws a scene background in one of two modes. The first is a 360-degree image, either
 * equirectangular or a cubemap, shown through the background shader. The second is a flat 2D image
 * tiled across the screen. setBackground and setBackground2D build the matching model on first
 * use, load the texture into its material 0, record textureIndex and clear that mode's ready flag.
 * renderBackground draws whichever mode was chosen last. Until backgroundIsReady sees the texture
 * finish loading, it swaps the single group to material 1, a flat black fallback. Each draw pushes
 * the active camera, scales it to the screen radius and pops it afterwards.
 */
using System;
using Rendering.Mathe;
using Rendering.Core;
using Rendering.Shapes;
using Rendering.Platform;

namespace Rendering.Model
{
    public class MdlBackground
    {
        /// <summary>
        /// Texture handle returned by the material; -1 means no image, and backgroundIsReady then
        /// reports ready at once.
        /// </summary>
        public int textureIndex;
        /// <summary>
        /// Multiplies color into the textured material's diffuse on every render, so 0.5 with white
        /// gives 0.5 grey.
        /// </summary>
        public double brightness;
        /// <summary>
        /// Copy of the rotation-times-uv matrix handed to the material on the last 360 render, kept
        /// readable by other code.
        /// </summary>
        public MathMat3 backgroundMatrix;
        public MathQuat rotationQuat;
        public MathMat4 rotationMatrix4;
        /// <summary>
        /// Holds the inverse of rotationQuat, while rotationMatrix4 holds the forward rotation.
        /// </summary>
        public MathMat3 rotationMatrix3;
        private MdlModel modelBackground;
        private MdlModel modelBackground2D;
        /// <summary>
        /// 0 means take the ratio from the texture's width and height on the first textured 2D
        /// render, after which it is cached.
        /// </summary>
        private double aspectRatio2D;
        private double repeatNum2D;
        private uvAxis repeatAxis2D;
        /// <summary>
        /// Cached per mode, so texture state is only polled until the texture has loaded or failed.
        /// </summary>
        private bool modelIsReady;
        private bool modelIsReady2D;
        private bool useBackground2D;
        public float[] color = new float[3];


        /// <summary>
        /// Chooses the axis along which repeatNum2D counts tiles; smaller and larger compare the
        /// image aspect with the screen aspect each frame, and x behaves like the fallback branch.
        /// </summary>
        public enum uvAxis
        {
            x,
            y,
            smaller,
            larger
        }

        public MdlBackground()
        {
            this.textureIndex = -1;
            this.brightness = 1.0;
            this.color[0] = 1.0f;
            this.color[1] = 1.0f;
            this.color[2] = 1.0f;
            this.backgroundMatrix = new MathMat3();
            this.rotationQuat = new MathQuat();
            this.rotationMatrix4 = new MathMat4();
            this.rotationMatrix3 = new MathMat3();
            this.modelBackground = null;
            this.modelBackground2D = null;
            this.aspectRatio2D = 0.0;
            this.repeatNum2D = 1.0;
            this.repeatAxis2D = uvAxis.larger;
            this.modelIsReady = false;
            this.modelIsReady2D = false;
            this.useBackground2D = false;
        }

        private void createModelBackground()
        {
            if (this.modelBackground != null)
            {
                return;
            }
            this.modelBackground = new MdlModel();

            int matIndex = this.modelBackground.addNewMaterial();
            MdlMaterial mat = this.modelBackground.materialArray[matIndex];
            mat.shaderType = CoreShader.shaderRequest.background;
            mat.backgroundType = MathUV360.flat360;
            mat.backgroundStyle = MathView360.natural;
            mat.suppressDepth = true;

            ShapeCore shape = new ShapeRect(1.0, 1.0);
            int groupIndex = this.modelBackground.addShape(shape, 0, -1);
            shape = null;
            this.modelBackground.groupArray[groupIndex].materialIndex = matIndex;

            matIndex = this.modelBackground.addNewMaterial();
            mat = this.modelBackground.materialArray[matIndex];
            mat.materialDiffuse[0] = 0.0f;
            mat.materialDiffuse[1] = 0.0f;
            mat.materialDiffuse[2] = 0.0f;
            mat.suppressLighting = true;
            mat.suppressDepth = true;

            this.modelBackground.setReadyState();
        }

        /// <summary>
        /// Same two-material layout as the 360 model, but material 0 is a plain unlit, depth- and
        /// alpha-suppressed quad that takes the diffuse 2D texture. Material 1 is black with only
        /// depth suppressed.
        /// </summary>
        private void createModelBackground2D()
        {
            if (this.modelBackground2D != null)
            {
                return;
            }
            this.modelBackground2D = new MdlModel();

            int matIndex = this.modelBackground2D.addNewMaterial();
            MdlMaterial mat = this.modelBackground2D.materialArray[matIndex];
            mat.suppressLighting = true;
            mat.suppressDepth = true;
            mat.suppressAlpha = true;

            ShapeCore shape = new ShapeRect(1.0, 1.0, 1.0);
            int groupIndex = this.modelBackground2D.addShape(shape, 0, -1);
            shape = null;
            this.modelBackground2D.groupArray[groupIndex].materialIndex = matIndex;

            matIndex = this.modelBackground2D.addNewMaterial();
            mat = this.modelBackground2D.materialArray[matIndex];
            mat.materialDiffuse[0] = 0.0f;
            mat.materialDiffuse[1] = 0.0f;
            mat.materialDiffuse[2] = 0.0f;
            mat.suppressDepth = true;

            this.modelBackground2D.setReadyState();
        }

        /// <summary>
        /// Recomputes the uv matrix on every call, because createTranslateMatrix resets it, so
        /// changes to the screen radius or repeat settings take effect immediately.
        /// </summary>
        private void renderBackground2D(CoreRender renderEngine, MathVec2 screenRadius, double alpha)
        {
            this.createModelBackground2D();

            int matIndex = this.backgroundIsReady() ? 0 : 1;
            this.modelBackground2D.groupArray[0].materialIndex = matIndex;
            MdlMaterial mat = this.modelBackground2D.materialArray[matIndex];
            mat.materialAlpha = (float)alpha;

            if (matIndex == 0) // if texture was found
            {
                mat.materialDiffuse[0] = this.color[0] * (float)this.brightness;
                mat.materialDiffuse[1] = this.color[1] * (float)this.brightness;
                mat.materialDiffuse[2] = this.color[2] * (float)this.brightness;
            }

            if (matIndex == 0)
            {
                // create uv matrix
                if (this.aspectRatio2D == 0.0)
                {
                    // No texture means the rect is drawn square with ratio 1.
                    if (this.textureIndex < 0)
                    {
                        this.aspectRatio2D = 1.0;
                    }
                    else
                    {
                        CoreTextures.textureState state = CoreTextures.getState(this.textureIndex);
                        // Width and height are only trusted once loading has finished; a failed or
                        // dimensionless texture falls back to 1.
                        if (state == CoreTextures.textureState.readyToRender || state == CoreTextures.textureState.failed)
                        {
                            this.aspectRatio2D = 1.0;
                            MyTexture tex = CoreTextures.getTexture(this.textureIndex);
                            if (tex != null)
                            {
                                if (tex.specWidth != 0 && tex.specHeight != 0)
                                {
                                    this.aspectRatio2D = (double)(tex.specWidth) / tex.specHeight;
                                }
                            }
                        }
                    }
                }
                // offset and restore center position
                mat.uvMatrix.createTranslateMatrix(0.5, 0.5);

                // Worked example for a 16:9 screen radius (ratio 1.778) and a 2:1 image with axis
                // larger and repeat 1. Since 2 > 1.778, the first branch scales u by 1/2 and then
                // by 1.778 (net 0.889) and v by 1. The image therefore fills the height and is
                // cropped at the sides instead of tiling.
                double screenRatio = screenRadius.x / screenRadius.y;
                double aspectRatio = (this.aspectRatio2D == 0.0) ? 1.0 : this.aspectRatio2D;
                if (this.repeatAxis2D == uvAxis.y || (this.repeatAxis2D == uvAxis.smaller && aspectRatio < screenRatio) || (this.repeatAxis2D == uvAxis.larger && aspectRatio > screenRatio))
                {
                    // scale y to normalize aspect ratio
                    if (this.aspectRatio2D != 0.0 && this.aspectRatio2D != 1.0)
                    {
                        mat.uvMatrix.scaleMatrix(1.0 / this.aspectRatio2D, 1.0);
                    }
                    // scale x and y by screenaspect ratio and the desired repeat count
                    mat.uvMatrix.scaleMatrix((this.repeatNum2D * screenRadius.x / screenRadius.y), this.repeatNum2D);
                }
                else
                {
                    // scale x to de-normalize aspect ratio
                    if (this.aspectRatio2D != 0.0 && this.aspectRatio2D != 1.0)
                    {
                        mat.uvMatrix.scaleMatrix(1.0, this.aspectRatio2D);
                    }
                    // scale x and y by screenaspect ratio
                    mat.uvMatrix.scaleMatrix(this.repeatNum2D, (this.repeatNum2D * screenRadius.y / screenRadius.x));
                }

                // remove offset
                mat.uvMatrix.translateMatrix(-0.5, -0.5);
            }

            // Scaling the camera by the screen radius stretches the unit rect to cover the screen;
            // pop restores the camera for the next draw.
            renderEngine.activeCamera.push();
            renderEngine.activeCamera.setScale(screenRadius.x, screenRadius.y, 1.0);
            modelBackground2D.render(renderEngine, null);
            renderEngine.activeCamera.pop();
        }

        // creates a 6 frontfacing pieces of cubemap spheres that can work for goal background images
        public static MdlModel newCubeMapSphere(int numCellsPerSide, MdlMaterial.MdlCullType culling, bool includeNormals, string pathName, string fileName)
        {
            // Parallel arrays: the direction at each position gets the file-name suffix at the
            // same position, so their order must match.
            ShapeCore.ShapeDir[] dirs = { ShapeCore.ShapeDir.posZ, ShapeCore.ShapeDir.posX, ShapeCore.ShapeDir.negZ, ShapeCore.ShapeDir.negX, ShapeCore.ShapeDir.posY, ShapeCore.ShapeDir.negY };
            string[] addNames = { "-pos-z", "-pos-x", "-neg-z", "-neg-x", "-pos-y", "-neg-y" };
            bool includeTextures = true;

            MdlModel model = new MdlModel();
            for (int ctr = 0; ctr < 6; ctr++)
            {
                // Each patch spans 90 by 90 degrees, so the six together cover the full sphere.
                ShapeCore shape = ShapeSphere.newSphereGrid(dirs[ctr], 90.0, 90.0, numCellsPerSide, numCellsPerSide, includeNormals, includeTextures, false);
                int groupIndex = model.addShape(shape, 0, -1);
                int matIndex = model.addNewMaterial();
                model.groupArray[groupIndex].materialIndex = matIndex;
                MdlMaterial mat = model.materialArray[matIndex];
                mat.materialDiffuse[0] = 1.0f;
                mat.materialDiffuse[1] = 1.0f;
                mat.materialDiffuse[2] = 1.0f;
                mat.materialAmbient[0] = mat.materialDiffuse[0];
                mat.materialAmbient[1] = mat.materialDiffuse[1];
                mat.materialAmbient[2] = mat.materialDiffuse[2];
                mat.materialSpecular[0] = 0.25f;
                mat.materialSpecular[1] = 0.25f;
                mat.materialSpecular[2] = 0.25f;
                mat.materialShininess = 12.0f;
                mat.culling = culling;
                mat.textureRepeat = false;
                // Replace inserts the suffix before every '.', so "sky.png" loads "sky-pos-z.png"
                // for the first patch.
                mat.setTexture(MdlMaterial.MdlMapType.diffuse, pathName, fileName.Replace(".", addNames[ctr] + "."));
            }
            model.setReadyState();
            return model;
        }

        /// <summary>
        /// Releases the matrices and both models; rotationQuat is only dropped, as it has no
        /// dispose call here.
        /// </summary>
        public void dispose()
        {
            if (this.backgroundMatrix != null)
            {
                this.backgroundMatrix.dispose();
                this.backgroundMatrix = null;
            }
            if (this.rotationQuat != null)
            {
                this.rotationQuat = null;
            }
            if (this.rotationMatrix4 != null)
            {
                this.rotationMatrix4.dispose();
                this.rotationMatrix4 = null;
            }
            if (this.rotationMatrix3 != null)
            {
                this.rotationMatrix3.dispose();
                this.rotationMatrix3 = null;
            }
            if (this.modelBackground != null)
            {
                this.modelBackground.dispose();
                this.modelBackground = null;
            }
            if (this.modelBackground2D != null)
            {
                this.modelBackground2D.dispose();
                this.modelBackground2D = null;
            }
        }

        /// <summary>
        /// Publishes this instance through a single static on CoreShader, so setting another
        /// background as reflection replaces it.
        /// </summary>
        public void setAsReflection()
        {
            CoreShader.activeBackground = this;
        }

        /// <summary>
        /// Reuses material 0 of the 360 model for either kind of image. It also switches rendering
        /// back to the 360 mode and clears the ready flag so loading is checked again for the new
        /// texture.
        /// </summary>
        public void setBackground(string pathName, string fileName, bool equirectangular)
        {
            this.createModelBackground();
            MdlMaterial mat = this.modelBackground.materialArray[0];
            MdlMaterial.MdlMapType mapType;
            if (equirectangular)
            {
                mapType = MdlMaterial.MdlMapType.background2D;
                mat.setTexture(mapType, pathName, fileName, true);
                mat.backgroundType = MathUV360.equirectangular;
                mat.backgroundStyle = MathView360.natural;
            }
            // cubemap
            else
            {
                mapType = MdlMaterial.MdlMapType.background3D;
                //flip to account for left handed coordinates
                mat.setCubemap(mapType, pathName, fileName, true);
                mat.backgroundType = MathUV360.cubemap;
                mat.backgroundStyle = MathView360.natural;
            }
            this.textureIndex = mat.getTexture(mapType);
            this.useBackground2D = false;
            this.modelIsReady = false;
        }

        public void setBackground(string pathName, string fileName)
        {
            this.setBackground(pathName, fileName, false);
        }

        public void setBackground2D(string pathName, string fileName, double aspectRatio, double repeatNum, uvAxis repeatAxis)
        {
            this.createModelBackground2D();
            this.aspectRatio2D = aspectRatio;
            this.repeatAxis2D = repeatAxis;
            this.repeatNum2D = (repeatNum == 0.0) ? 1.0 : repeatNum;

            MdlMaterial mat = this.modelBackground2D.materialArray[0];
            // Wrapping is only needed when UVs can leave 0..1. With axis larger and one repeat,
            // the traced scales stay at or below 1 on both axes, so the image is cropped rather
            // than tiled.
            mat.textureRepeat = (this.repeatNum2D > 1.0 || this.repeatAxis2D != uvAxis.larger);
            mat.setTexture(MdlMaterial.MdlMapType.diffuse, pathName, fileName, true);
            this.textureIndex = mat.getTexture(MdlMaterial.MdlMapType.diffuse);
            this.useBackground2D = true;
            this.modelIsReady2D = false;
        }

        public void setBackground2D(string pathName, string fileName)
        {
            // Aspect 0 defers the ratio to the loaded texture; one repeat along the larger axis
            // fits the image once.
            this.setBackground2D(pathName, fileName, 0.0, 1.0, uvAxis.larger);
        }

        /// <summary>
        /// A null rotation resets to identity. The inverse goes into the 3x3 matrix that
        /// renderBackground passes to the shader, and the forward rotation goes into the 4x4
        /// matrix.
        /// </summary>
        public void setBackgroundRotation(MathQuat rotation)
        {
            if (rotation == null)
            {
                this.rotationQuat.loadIdentity();
            }
            else
            {
                this.rotationQuat.copy(rotation);
            }
            MathQuat rotInverse = new MathQuat();
            rotInverse.inverse(rotationQuat);
            this.rotationMatrix3.quaternionToMatrix(rotInverse);
            this.rotationMatrix4.quaternionToMatrix(this.rotationQuat);
        }

        public bool backgroundIsReady()
        {
            // Checks only the flag of the mode in use, so switching modes does not reuse the other
            // mode's readiness.
            bool returnValue = this.useBackground2D ? this.modelIsReady2D : this.modelIsReady;
            if (!returnValue)
            {
                MdlModel model = this.useBackground2D ? this.modelBackground2D : this.modelBackground;
                // No model yet means no setBackground call has happened, so this reports not
                // ready.
                if (model == null)
                {
                    return returnValue;
                }
                if (this.textureIndex >= 0)
                {
                    CoreTextures.textureState state = CoreTextures.getState(this.textureIndex);
                    // A failed load counts as ready, so rendering stops waiting and uses material
                    // 0.
                    if (state == CoreTextures.textureState.readyToRender || state == CoreTextures.textureState.failed)
                    {
                        if (this.useBackground2D)
                        {
                            this.modelIsReady2D = true;
                        }
                        else
                        {
                            this.modelIsReady = true;
                        }
                        returnValue = true;
                    }
                }
                else
                {
                    // This case is not cached, so it is re-evaluated on every call.
                    returnValue = true; // there is no image, so it is ready to render
                }
            }
            return returnValue;
        }

        /// <summary>
        /// In 2D mode this hands off at once, and usableRadius and uvMatrix are not used on that
        /// path.
        /// </summary>
        public void renderBackground(CoreRender renderEngine, double alpha, MathVec2 screenRadius, MathVec2 usableRadius, MathMat3 uvMatrix)
        {
            if (this.useBackground2D)
            {
                this.renderBackground2D(renderEngine, screenRadius, alpha);
                return;
            }
            this.createModelBackground();

            int matIndex = this.backgroundIsReady() ? 0 : 1;
            this.modelBackground.groupArray[0].materialIndex = matIndex;
            MdlMaterial mat = this.modelBackground.materialArray[matIndex];
            mat.materialAlpha = (float)alpha;

            if (matIndex == 0) // if texture was found
            {
                mat.materialDiffuse[0] = this.color[0] * (float)this.brightness;
                mat.materialDiffuse[1] = this.color[1] * (float)this.brightness;
                mat.materialDiffuse[2] = this.color[2] * (float)this.brightness;
            }

            // The uv scale follows the screen radius, and the rotation inverse is optionally
            // multiplied by the caller's uvMatrix before the shader reads it.
            mat.uvMatrix.createScaleMatrix(screenRadius.x, screenRadius.y);
            mat.backgroundMatrix.copyMatrix(this.rotationMatrix3);
            if (uvMatrix != null)
            {
                mat.backgroundMatrix.multiplyMatrix(uvMatrix);
            }
            this.backgroundMatrix.copyMatrix(mat.backgroundMatrix);
            CoreCamera camera = renderEngine.activeCamera;
            camera.push();
            camera.setScale(screenRadius.x, screenRadius.y, 1.0);
            this.modelBackground.render(renderEngine, null);
            camera.pop();
        }

    }
}
