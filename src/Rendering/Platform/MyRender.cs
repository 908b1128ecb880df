/*
 * Drives an OpenGL ES 3.0 context through OpenTK for a model renderer. It checks the context
 * version and extensions once, uploads model meshes and index lists into GL buffers, draws each
 * group of a model, and keeps color, depth, stencil and mirror settings in static fields.
 * classInit must run first, after a GL context exists; models are then uploaded by
 * prepareModelViaPlatform and drawn by renderModel or renderGroup. Each group draw is a fixed
 * sequence: setupShader activates a program, binds textures and vertex attributes and sets
 * blending; drawGroup issues the draw call; endShader disables the attributes again through the
 * shader remembered in lastSetupShader. Values stored by the setters, such as depthOn and colorOn,
 * are read back by the draw methods to restore GL state after they change it temporarily.
 */
using System;
using Rendering.Core;
using Rendering.Model;

namespace Rendering.Platform
{
    // static implementation (to OpenGL ES requirements)
    public static class MyRender
    {
        /// <summary>
        /// Feature names accepted by getCapability; each maps to one of the glCap flags below,
        /// which stay false until classInit has run determineCapabilities.
        /// </summary>
        public enum MyRenderFeatures
        {
            nonPotTexture,
            nonPotMipmap,
            nonPotMipRepeat,
            canUseMipmap,
            canUseAnisotropic
        }

        // OES Capabilities
        public static bool ext_ARB_uniform_buffer_object;
        /// <summary>
        /// Like the flag above, these are set by a substring search of the extension list during
        /// classInit and are false before it; they are public fields, so any code can overwrite
        /// them.
        /// </summary>
        public static bool ext_NV_uniform_buffer_object;
        public static bool ext_ARB_shader_texture_lod;
        public static bool ext_EXT_shader_texture_lod;
        public static bool ext_OES_standard_derivatives;

        /// <summary>
        /// Set at the start of classInit, before capabilities are read, so a second call returns at
        /// once even if the first call threw.
        /// </summary>
        static bool classIsInitialized = false;
        /// <summary>
        /// Read straight from the driver with no lower bound, unlike the two sizes below, which
        /// determineCapabilities raises to floor values.
        /// </summary>
        static int glMaxVertexVectors;                  // number vectors available (max), typically 256
        /// <summary>
        /// After classInit this is never below 16384, even when the driver reports less.
        /// </summary>
        static int glMaxUBOSize;                        // max size of a uniform buffer (UBO), typically 16 KB
        /// <summary>
        /// Raised to at least 2048 by determineCapabilities; getMaxTextureSize returns this value.
        /// </summary>
        static int glMaxTextureSize;                    // typically 4096
        // capabilities (user can query)
        static bool glCapNonPotTexture;                // true = device supports non-power-of-2 textures
        static bool glCapNonPotMipmap;                 // true = device supports non-power-of-2 textures with mipmap
        static bool glCapNonPotMipRepeat;              // true = device supports non-power-of-2 textures with mipmap and repeat
        static bool glCapCanUseMipmap;                 // true = device supports mipmapping
        static bool glCapAnisotropic;                 // true = device supports anisotropic filtering

        /// <summary>
        /// When true, setupShader swaps the diffuse and emission maps for one shader kind and
        /// scales material alpha, and renderGroup flips which face is culled.
        /// </summary>
        private static bool mirrorModeOn;
        private static float mirrorTranslucence;                    // translucence to use in mirror mode where translucence is forced to 1.0
        /// <summary>
        /// Last color write state requested through setColorMode; renderGroup restores the color
        /// mask to it after a depth-only draw.
        /// </summary>
        private static bool colorOn;
        /// <summary>
        /// Last depth write state from setDepthMode; each temporary DepthMask change in this class
        /// ends by writing this value back, and setupShader combines it with the shader's own depth
        /// suppression.
        /// </summary>
        private static bool depthOn;
        /// <summary>
        /// Stored so renderModel can skip its depth-only pass when depth testing is disabled.
        /// </summary>
        private static CoreRender.CoreDepthTest depthTestMode;
        /// <summary>
        /// Read by setupShader to tell the shader whether stencil creation is in force, and saved
        /// and restored by renderGroup around groups marked addToStencil.
        /// </summary>
        private static CoreRender.CoreStencil stencilMode;
        /// <summary>
        /// Indexed directly by sampler ID, so bindTexture accepts sampler IDs 0 to 8 only; the slot
        /// number is also the texture unit offset from Texture0.
        /// </summary>
        private static MyTexture[] renderTexture = new MyTexture[9]; // texture currently bound, to help avoid redundant binds
        private static CoreShader lastSetupShader;                 // shader chosen by the most recent setupShader, used by endShader

        static void determineCapabilities()
        {
            Version minOESVersion = new Version(3, 0);           // minimum OpenGL version
            Version OESVersion;

            // Three characters are parsed from the first digit, so the number must be a
            // single-digit "major.minor" (for example "3.2"), possibly after a text prefix. Anything
            // else makes the Version constructor throw before the check below runs.
            string versionText = OpenTK.Graphics.ES30.GL.GetString(OpenTK.Graphics.ES30.StringName.Version);
            // If the version string holds no digit at all, IndexOfAny returns -1 and Substring
            // throws ArgumentOutOfRangeException instead.
            OESVersion = new Version(versionText.Substring(versionText.IndexOfAny("0123456789".ToCharArray()), 3));
            // For example, a string whose number reads "2.0" yields Version 2.0, which is below
            // 3.0, so initialisation stops here with NotSupportedException.
            if (OESVersion < minOESVersion) throw new NotSupportedException($"OpenGL {minOESVersion} is required (you only have {OESVersion}).");

            // get restricting sizes
            glMaxVertexVectors = 0;
            // Each query starts the field at 0 so it has a defined value; the out parameter then
            // overwrites it with the driver's answer.
            OpenTK.Graphics.ES30.GL.GetInteger(OpenTK.Graphics.ES30.GetPName.MaxVertexUniformVectors, out glMaxVertexVectors);
            glMaxUBOSize = 0;
            OpenTK.Graphics.ES30.GL.GetInteger(OpenTK.Graphics.ES30.GetPName.MaxUniformBlockSize, out glMaxUBOSize);
            // The floor applies after the query: a driver reporting 8192 still yields 16384, while
            // one reporting 32768 keeps 32768.
            if (glMaxUBOSize < 16384) glMaxUBOSize = 16384;
            glMaxTextureSize = 0;
            OpenTK.Graphics.ES30.GL.GetInteger(OpenTK.Graphics.ES30.GetPName.MaxTextureSize, out glMaxTextureSize);
            if (glMaxTextureSize < 2048) glMaxTextureSize = 2048;

            // default capabilities to false
            glCapNonPotMipRepeat = glCapNonPotMipmap = glCapNonPotTexture = false;
            // Every capability starts false so that only extensions found below can turn one on,
            // and a repeated run cannot keep earlier results.
            glCapCanUseMipmap = glCapAnisotropic = false;

            // get glsl extensions
            int extN;
            string bigExt = "";
            // Extension names are read one at a time through the indexed query and joined with
            // CRLF into one string, which every check below searches.
            OpenTK.Graphics.ES30.GL.GetInteger(OpenTK.Graphics.ES30.GetPName.NumExtensions, out extN);
            for (int i = 0; i < extN; i++)
            {
                bigExt = bigExt + OpenTK.Graphics.ES30.GL.GetString(OpenTK.Graphics.ES30.StringNameIndexed.Extensions, i) + "\r\n";
            }

            // look for specific extentions
            ext_ARB_uniform_buffer_object = bigExt.Contains("GL_ARB_uniform_buffer_object");
            ext_NV_uniform_buffer_object = bigExt.Contains("GL_NV_uniform_buffer_object");
            ext_ARB_shader_texture_lod = bigExt.Contains("GL_ARB_shader_texture_lod");
            ext_EXT_shader_texture_lod = bigExt.Contains("GL_EXT_shader_texture_lod");
            ext_OES_standard_derivatives = bigExt.Contains("GL_OES_standard_derivatives");

            // check texture options
            if (bigExt.Contains("GL_EXT_texture_filter_anisotropic")) glCapAnisotropic = true;
            // Any one of these six extensions enables mipmapping; because every branch sets the
            // same flag, the else-if chain only stops the search at the first match.
            if (bigExt.Contains("GL_EXT_framebuffer_object")) glCapCanUseMipmap = true;
            else if (bigExt.Contains("GL_OES_fbo_render_mipmap")) glCapCanUseMipmap = true;
            else if (bigExt.Contains("GL_SGIS_generate_mipmap")) glCapCanUseMipmap = true;
            else if (bigExt.Contains("GL_OES_framebuffer_object")) glCapCanUseMipmap = true;
            else if (bigExt.Contains("GL_NV_texture_npot_2D_mipmap")) glCapCanUseMipmap = true;
            else if (bigExt.Contains("GL_ANDROID_generate_mipmap")) glCapCanUseMipmap = true;

            // Here branch order matters, since the first extension found decides which
            // non-power-of-two flags are set. For example, a list holding both GL_IMG_texture_npot
            // and APPLE_texture_2D_limited_npot gets all three flags, while APPLE alone sets only
            // the plain texture flag.
            if (bigExt.Contains("GL_OES_texture_npot")) glCapNonPotMipRepeat = glCapNonPotMipmap = glCapNonPotTexture = true;
            else if (bigExt.Contains("GL_IMG_texture_npot")) glCapNonPotMipRepeat = glCapNonPotMipmap = glCapNonPotTexture = true;
            else if (bigExt.Contains("APPLE_texture_2D_limited_npot")) glCapNonPotTexture = true;
            else if (bigExt.Contains("GL_ARB_texture_non_power_of_two")) glCapNonPotMipRepeat = glCapNonPotMipmap = glCapNonPotTexture = true;
            else if (bigExt.Contains("GL_ARB_texture_rectangle")) glCapNonPotTexture = true;
            // This extension upgrades a texture-only result to mipmap support without adding
            // repeat support, and has no effect unless a branch above set the texture flag.
            if (glCapNonPotTexture && bigExt.Contains("GL_NV_texture_npot_2D_mipmap")) glCapNonPotMipmap = true;

            // other capabilities
            if ((glCapAnisotropic) | (glCapNonPotMipmap)) glCapCanUseMipmap = true;
        }



        // ********************* private methods

        static CoreShader setupShader(CoreRender renderEngine, MdlSkeleton theSkeleton, MdlModel theModel, MdlGroup theGroup, CoreRender.CoreRenderMode renderMode, bool threePassDepth)
        {
            // Returns null, drawing nothing, for a disabled group, a fully transparent material,
            // or a shader that cannot be made ready; renderGroup treats null as skip, and
            // endShader repeats the first two checks so the pair stays matched.
            if (theGroup.disabled) return (null);
            MdlMesh theMesh = theModel.meshArray[theGroup.meshIndex];
            MdlMaterial theMaterial = theModel.materialArray[theGroup.materialIndex];
            if (theMaterial.materialAlpha == 0f) return (null);

            // set up shader (.shaderShadow, if it exists, must be (and is) used in shadow rendering mode)
            CoreShader theShader;
            // In shadow mode the material's separate shadow shader is created on first use and
            // kept on the material, and makeReady is told it is the shadow variant; otherwise the
            // material's main shader is used and must already exist.
            if (renderMode == CoreRender.CoreRenderMode.shadow)
            {
                if (theMaterial.shaderShadow == null) theMaterial.shaderShadow = new CoreShader();
                theShader = theMaterial.shaderShadow;
                theShader.makeReady(renderEngine, theSkeleton, theModel, theGroup, true);
            }
            else
            {
                theShader = theMaterial.shader;
                theShader.makeReady(renderEngine, theSkeleton, theModel, theGroup, false);
            }
            // The program is deactivated here as well, so no earlier program stays active when the
            // caller skips this group.
            if (theShader.useShader == CoreShader.shaders.none)		// shader could not be made ready
            {
                MyShaderProg.deactivate();
                return (null);
            }
            // use this shader's program
            MyShaderProg theShaderProg = theShader.shaderProgram;
            // Activated before the sampler and attribute lookups below, all of which query this
            // same program.
            theShaderProg.activate();

            // bind textures
            if ((mirrorModeOn) && (theShader.useShader == CoreShader.shaders.diffuse_diffuse_normal_spec))
            { // if the emission is solid, not diffuse
              // swap emission and diffuse textures (keep other textures as is)
                bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.diffuse), CoreTextures.getTexture(theShader.textureIndexEmission));
                bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.emission), CoreTextures.getTexture(theShader.textureIndexDiffuse));
            }
            else
            { // normal textures
                bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.diffuse), CoreTextures.getTexture(theShader.textureIndexDiffuse));
                bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.emission), CoreTextures.getTexture(theShader.textureIndexEmission));
            }
            // The remaining five maps are bound the same way in both modes; bindTexture unbinds
            // each unit's earlier texture first, and a sampler ID of -1 skips that map.
            bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.normals), CoreTextures.getTexture(theShader.textureIndexNormals));
            bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.specular), CoreTextures.getTexture(theShader.textureIndexSpecular));
            bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.shininess), CoreTextures.getTexture(theShader.textureIndexShininess));
            bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.background3D), CoreTextures.getTexture(theShader.textureIndexBack3D));
            bindTexture(theShaderProg.getSamplerID(MyShaderProg.textureTypes.background2D), CoreTextures.getTexture(theShader.textureIndexBack2D));

            // set vertex location pointer
            int theLoc;
            // Positions are attached only when the mesh owns a position buffer; a location of -1
            // means the linked program has no such attribute, so nothing is bound.
            if (theMesh.locBufferID != 0)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.position);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.locBufferID);
                    // Dynamic arrays are re-uploaded on every draw. The count is in floats, so the
                    // byte size is four times it: 300 floats, which is 100 vertices of 3
                    // components, write 1200 bytes at the start of the buffer.
                    if ((theMesh.dynamicLocs) & (theMesh.numLocs != 0)) OpenTK.Graphics.ES30.GL.BufferSubData(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)0, (System.IntPtr)(theMesh.numLocs * 4), theMesh.locArray);   // update
                    // Stride 0 and offset 0 mean tightly packed 3-float positions starting at the
                    // beginning of the currently bound array buffer.
                    OpenTK.Graphics.ES30.GL.VertexAttribPointer(theLoc, 3, OpenTK.Graphics.ES30.VertexAttribPointerType.Float, false, 0, 0);
                    OpenTK.Graphics.ES30.GL.EnableVertexAttribArray(theLoc);
                }
            }

            // if using normals, set normal pointer
            if (theShader.useNormals)
            {
                // Normals and texture coordinates are gated by the shader's flags, while tangents
                // and bones are gated by the program's flags; all of them skip the buffer-ID test
                // that positions use.
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.normal);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.normalBufferID);
                    if ((theMesh.dynamicNormals) & (theMesh.numNormals != 0)) OpenTK.Graphics.ES30.GL.BufferSubData(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)0, (System.IntPtr)(theMesh.numNormals * 4), theMesh.normalArray);      // update
                    OpenTK.Graphics.ES30.GL.VertexAttribPointer(theLoc, 3, OpenTK.Graphics.ES30.VertexAttribPointerType.Float, false, 0, 0);
                    OpenTK.Graphics.ES30.GL.EnableVertexAttribArray(theLoc);
                }
            }

            // if using tangents, set tangent pointer
            if (theShaderProg.useTangents)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.tangent);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.tangentBufferID);
                    if ((theMesh.dynamicTangents) & (theMesh.numTangents != 0)) OpenTK.Graphics.ES30.GL.BufferSubData(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)0, (System.IntPtr)(theMesh.numTangents * 4), theMesh.tangentArray);        // update
                    // Tangents carry four components per vertex, unlike the three of positions and
                    // normals.
                    OpenTK.Graphics.ES30.GL.VertexAttribPointer(theLoc, 4, OpenTK.Graphics.ES30.VertexAttribPointerType.Float, false, 0, 0);
                    OpenTK.Graphics.ES30.GL.EnableVertexAttribArray(theLoc);
                }
            }

            // if using texcoords, set uv pointer
            if (theShader.useTexCoords)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.texcoord);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.uvBufferID);
                    if ((theMesh.dynamicUVs) & (theMesh.numUVs != 0)) OpenTK.Graphics.ES30.GL.BufferSubData(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)0, (System.IntPtr)(theMesh.numUVs * 4), theMesh.uvArray);            // update
                    // Texture coordinates are two floats per vertex.
                    OpenTK.Graphics.ES30.GL.VertexAttribPointer(theLoc, 2, OpenTK.Graphics.ES30.VertexAttribPointerType.Float, false, 0, 0);
                    OpenTK.Graphics.ES30.GL.EnableVertexAttribArray(theLoc);
                }
            }
            // else if using uvs, ignore

            // if using bone weights
            if (theShaderProg.useBones)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.boneIndex);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.boneIndexBufferID);
                    // The integer pointer call hands bone indices to the shader as ints rather
                    // than converting them to floats; four indices and four weights are read per
                    // vertex.
                    OpenTK.Graphics.ES30.GL.VertexAttribIPointer(theLoc, 4, OpenTK.Graphics.ES30.VertexAttribIntegerType.Int, 0, System.IntPtr.Zero);	// integer
                    OpenTK.Graphics.ES30.GL.EnableVertexAttribArray(theLoc);
                }
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.boneWeight);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.boneWeightBufferID);
                    OpenTK.Graphics.ES30.GL.VertexAttribPointer(theLoc, 4, OpenTK.Graphics.ES30.VertexAttribPointerType.Float, false, 0, 0);		// floating point
                    OpenTK.Graphics.ES30.GL.EnableVertexAttribArray(theLoc);
                }
            }
            else if (theMesh.boneIndexBufferID != 0)
            { // no weights - set index's alone (1 weight = no weighting)
                // A program without bone support still gets one integer index per vertex from the
                // start of the bone index buffer, whenever the mesh has such a buffer.
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.boneIndex);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.boneIndexBufferID);
                    OpenTK.Graphics.ES30.GL.VertexAttribIPointer(theLoc, 1, OpenTK.Graphics.ES30.VertexAttribIntegerType.Int, 0, System.IntPtr.Zero);	// integer
                    OpenTK.Graphics.ES30.GL.EnableVertexAttribArray(theLoc);
                }
            }
            else if (theMesh.boneWeightBufferID != 0)
            { // no index's - set weights alone (make "0" weight = total influence of bone)
                // Weights alone are attached only when the mesh has no bone index buffer, again as
                // four floats per vertex.
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.boneWeight);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.boneWeightBufferID);
                    OpenTK.Graphics.ES30.GL.VertexAttribPointer(theLoc, 4, OpenTK.Graphics.ES30.VertexAttribPointerType.Float, false, 0, 0);		// floating point
                    OpenTK.Graphics.ES30.GL.EnableVertexAttribArray(theLoc);
                }
            }

            // set index buffer pointer (upon render)
            if (((theGroup.wireframeBufferID != 0) & (theShader.useIndices) & ((renderMode == CoreRender.CoreRenderMode.wireframe) | (theGroup.indiceBufferID == 0))))
                OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, theGroup.wireframeBufferID);
            else if (theShader.useIndices) OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, theGroup.indiceBufferID);

            // set remaining (dynamic) script variables (send translucence of 1 if doing mirror)
            float matTranslucence = 1.0f;
            // In mirror mode the material's alpha is scaled by mirrorTranslucence only while
            // setUniforms runs and is put back right after: alpha 0.8 with translucence 0.5 sends
            // 0.4, then the material holds 0.8 again.
            if (mirrorModeOn)
            {
                matTranslucence = theMaterial.materialAlpha;
                theMaterial.materialAlpha = theMaterial.materialAlpha * mirrorTranslucence;
            }
            // The stencil flag reflects the mode in force at this moment; renderGroup switches to
            // creation mode for addToStencil groups only after this call returns.
            theShader.setUniforms(renderEngine, theSkeleton, theModel, theGroup, stencilMode == CoreRender.CoreStencil.creation, mirrorModeOn);
            if (mirrorModeOn) theMaterial.materialAlpha = matTranslucence;
            // Set after setUniforms so it overrides whatever alpha threshold that call wrote;
            // renderGroup requests this only for its depth-only pass.
            if (threePassDepth) theShader.shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.alphaMin, 0.8f);

            // set blending if needed
            if (theMaterial.suppressAlpha)
            {
                // Materials with suppressAlpha draw without blending and with the alpha threshold
                // at -1, which replaces the 0.8 set just above, even in a depth-only pass.
                OpenTK.Graphics.ES30.GL.Disable(OpenTK.Graphics.ES30.EnableCap.Blend);
                theShader.shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.alphaMin, -1);
            }
            else if ((theShader.useBlending) || (mirrorModeOn && mirrorTranslucence != 1.0f))
            {
                // Blending is also forced on in mirror mode whenever the mirror translucence is
                // not 1. Premultiplied shaders use One as the source factor because their color
                // already includes alpha.
                OpenTK.Graphics.ES30.GL.Enable(OpenTK.Graphics.ES30.EnableCap.Blend);
                if (theShader.premultiplied) OpenTK.Graphics.ES30.GL.BlendFunc(OpenTK.Graphics.ES30.BlendingFactorSrc.One, OpenTK.Graphics.ES30.BlendingFactorDest.OneMinusSrcAlpha);
                else OpenTK.Graphics.ES30.GL.BlendFunc(OpenTK.Graphics.ES30.BlendingFactorSrc.SrcAlpha, OpenTK.Graphics.ES30.BlendingFactorDest.OneMinusSrcAlpha);
            }
            else OpenTK.Graphics.ES30.GL.Disable(OpenTK.Graphics.ES30.EnableCap.Blend);

            // set depth mask mode
            OpenTK.Graphics.ES30.GL.DepthMask((!theShader.suppressDepth) && depthOn);
            // Remembered so endShader disables the attributes of the program actually used, which
            // in shadow mode is the material's shadow shader rather than its main one.
            lastSetupShader = theShader;

            return (theShader);
        }

        /// <summary>
        /// Undoes the vertex attribute enables made by setupShader for the same group. It must only
        /// follow a setupShader call that returned a shader, because it reads lastSetupShader
        /// instead of looking the shader up again.
        /// </summary>
        static void endShader(CoreRender renderEngine, MdlModel theModel, MdlGroup theGroup) // renderEngine may be null
        {
            // Same early returns as setupShader, so a group that set nothing up also tears nothing
            // down.
            if (theGroup.disabled) return;
            MdlMesh theMesh = theModel.meshArray[theGroup.meshIndex];
            int theMatIdx = theGroup.materialIndex;
            MdlMaterial theMaterial = theModel.materialArray[theMatIdx];
            if (theMaterial.materialAlpha == 0f) return;

            // set up shader
            CoreShader theShader = lastSetupShader;
            if (theShader.useShader == CoreShader.shaders.none)
            { // shader could not be made ready
                MyShaderProg.deactivate();
                return;
            }

            // end vertex pointers
            MyShaderProg theShaderProg = theShader.shaderProgram;
            int theLoc;
            // Each attribute is disabled under the same condition that enabled it in setupShader,
            // and a location of -1 is skipped.
            if (theMesh.locBufferID != 0)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.position);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.DisableVertexAttribArray(theLoc);
                }
            }

            // if using normals, end normal pointer
            if (theShader.useNormals)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.normal);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.DisableVertexAttribArray(theLoc);
                }
            }

            // if using tangents, end tangent pointer
            if (theShaderProg.useTangents)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.tangent);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.DisableVertexAttribArray(theLoc);
                }
            }

            // if using texcoords end uv pointer
            if (theShader.useTexCoords)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.texcoord);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.DisableVertexAttribArray(theLoc);
                }
            }
            // else if using uvs, ignore

            // if using bone indexs/weights
            if (theShaderProg.useBones)
            {
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.boneIndex);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.DisableVertexAttribArray(theLoc);
                }
                theLoc = theShaderProg.getAttributeLocation(MyShaderProg.attrTypes.boneWeight);
                if (theLoc != -1)
                {
                    OpenTK.Graphics.ES30.GL.DisableVertexAttribArray(theLoc);
                }
            }
        }

        /// <summary>
        /// Issues one draw call for a group whose buffers setupShader has already bound. The
        /// element type must match how prepareModelViaPlatform stored the indices: 32-bit ints when
        /// rangeIs32Bit is set, 16-bit shorts otherwise. Shaders that use no indices draw
        /// numIndices vertices as triangles, starting at startIndice.
        /// </summary>
        static void drawGroup(MdlGroup theGroup, CoreShader theShader, bool rangeIs32Bit, bool doWireframe)
        {
            if (doWireframe)
            {
                // Wireframe index lists are drawn as lines, each two indices making one segment.
                if (rangeIs32Bit) OpenTK.Graphics.ES30.GL.DrawElements(OpenTK.Graphics.ES30.PrimitiveType.Lines, theGroup.wireframeNumIndices, OpenTK.Graphics.ES30.DrawElementsType.UnsignedInt, System.IntPtr.Zero);
                else OpenTK.Graphics.ES30.GL.DrawElements(OpenTK.Graphics.ES30.PrimitiveType.Lines, theGroup.wireframeNumIndices, OpenTK.Graphics.ES30.DrawElementsType.UnsignedShort, System.IntPtr.Zero);
            }
            else if (theShader.useIndices)
            {
                // Offset zero means the whole bound element buffer is read from its start.
                if (rangeIs32Bit) OpenTK.Graphics.ES30.GL.DrawElements(OpenTK.Graphics.ES30.PrimitiveType.Triangles, theGroup.numIndices, OpenTK.Graphics.ES30.DrawElementsType.UnsignedInt, System.IntPtr.Zero);
                else OpenTK.Graphics.ES30.GL.DrawElements(OpenTK.Graphics.ES30.PrimitiveType.Triangles, theGroup.numIndices, OpenTK.Graphics.ES30.DrawElementsType.UnsignedShort, System.IntPtr.Zero);
            }
            else OpenTK.Graphics.ES30.GL.DrawArrays(OpenTK.Graphics.ES30.PrimitiveType.Triangles, theGroup.startIndice, theGroup.numIndices);
        }

        // ********************** Public methods

        public static void classInit()		// call before using class - must be called after GL context is loaded
        {
            // initialize only once
            if (classIsInitialized) return;
            classIsInitialized = true;

            // Throws NotSupportedException for contexts older than 3.0, before any GL state below
            // is touched.
            determineCapabilities();

            // One vertex array object is created and left bound for the rest of the program, so
            // every attribute pointer set by setupShader is recorded in it.
            OpenTK.Graphics.ES30.GL.BindVertexArray(OpenTK.Graphics.ES30.GL.GenVertexArray());
            OpenTK.Graphics.ES30.GL.ClearColor(0f, 0f, 0f, 1.0f);
            OpenTK.Graphics.ES30.GL.Enable(OpenTK.Graphics.ES30.EnableCap.DepthTest);
            // LEQUAL here matches the closerOrEqual value stored in depthTestMode below; change
            // both together.
            OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Lequal);
            OpenTK.Graphics.ES30.GL.ClearDepth(1.0f);
            // These defaults must agree with the GL state just set, because later methods restore
            // GL masks from these fields.
            colorOn = depthOn = true;
            mirrorModeOn = false;
            mirrorTranslucence = 1.0f;
            depthTestMode = CoreRender.CoreDepthTest.closerOrEqual;
            stencilMode = CoreRender.CoreStencil.disabled;

            // The shader layer is initialised last, after the capability fields are filled in.
            CoreShader.classInit();
        }

        /// <summary>
        /// These getters report the limits read at classInit; before it they return 0.
        /// </summary>
        public static int getMaxVertexVectors() { return glMaxVertexVectors; }      // -- max size of vertex array
        public static int getMaxUBOSize() { return glMaxUBOSize; }
        public static int getMaxTextureSize() { return glMaxTextureSize; }          // -- max texture size in any dimension (min 2048)
        /// <summary>
        /// Always false for this platform.
        /// </summary>
        public static bool gl2NeedsPrecision() { return false; }                     // does a GL2 system need precision

        /// <summary>
        /// Values outside the five listed features fall through to false.
        /// </summary>
        public static bool getCapability(MyRenderFeatures capability)
        {
            switch (capability)
            {
                case MyRenderFeatures.nonPotTexture: return glCapNonPotTexture;
                case MyRenderFeatures.nonPotMipmap: return glCapNonPotMipmap;
                case MyRenderFeatures.nonPotMipRepeat: return glCapNonPotMipRepeat;
                case MyRenderFeatures.canUseMipmap: return glCapCanUseMipmap;
                case MyRenderFeatures.canUseAnisotropic: return glCapAnisotropic;
            }
            return (false);
        }

        /// <summary>
        /// Expects x, y, width and height in elements 0 to 3; each is truncated toward zero, so
        /// 10.9 becomes 10.
        /// </summary>
        public static void setViewPort(double[] viewPort)
        {
            OpenTK.Graphics.ES30.GL.Viewport((int)viewPort[0], (int)viewPort[1], (int)viewPort[2], (int)viewPort[3]);
        }

        public static void clearScreen(float[] colorRGBA, bool clearDepthAlso)
        {
            // A null color keeps the previous clear color, since GL keeps the clear color between
            // calls.
            if (colorRGBA != null) OpenTK.Graphics.ES30.GL.ClearColor(colorRGBA[0], colorRGBA[1], colorRGBA[2], colorRGBA[3]);
            if (clearDepthAlso)
            {
                OpenTK.Graphics.ES30.GL.DepthMask(true);         // needed to clear depth mask to do clear
                OpenTK.Graphics.ES30.GL.Clear(OpenTK.Graphics.ES30.ClearBufferMask.DepthBufferBit | OpenTK.Graphics.ES30.ClearBufferMask.ColorBufferBit);
                // Restores the depth write state chosen through setDepthMode. The depth clear
                // value is whichever one classInit or setDepthTestMode set last, 1.0 unless
                // resetNear has run.
                OpenTK.Graphics.ES30.GL.DepthMask(depthOn);
            }
            else OpenTK.Graphics.ES30.GL.Clear(OpenTK.Graphics.ES30.ClearBufferMask.ColorBufferBit);
        }

        /// <summary>
        /// Switches the active unit to the sampler's slot, unbinds whatever this class last bound
        /// there, binds the new texture and records it; passing null just empties the slot.
        /// </summary>
        public static void bindTexture(int samplerID, MyTexture theTexture)
        {
            // A sampler ID of -1 means the program has no such sampler, so neither the unit nor
            // the record changes.
            if (samplerID == -1) return;
            OpenTK.Graphics.ES30.GL.ActiveTexture(OpenTK.Graphics.ES30.TextureUnit.Texture0 + samplerID);
            if (renderTexture[samplerID] != null) renderTexture[samplerID].textureUnbind();
            if (theTexture != null) theTexture.textureBind();
            renderTexture[samplerID] = theTexture;
        }

        /// <summary>
        /// Uploads a model's index and vertex arrays into GL buffers, creating each buffer at most
        /// once, then frees the CPU copies unless the model keeps its data.
        /// </summary>
        public static void prepareModelViaPlatform(MdlModel theModel)
        {
            // Runs only for a model in readyToPrepare; this method itself does not change that
            // state.
            if (theModel.getState() != MdlModel.MdlState.readyToPrepare) return;

            // set indice range type (all groups must use the same mesh), and prepare indices and wireframe arrays
            for (int m = 0; m < theModel.numMeshes; m++)
            {
                // Every mesh's index range is set before any group buffer is made, because each
                // group's element width is chosen from its mesh's rangeIs32Bit.
                theModel.meshArray[m].setIndiceRange();
            }
            for (int g = 0; g < theModel.numGroups; g++)
            {
                MdlGroup theGroup = theModel.groupArray[g];
                MdlMesh theMesh = theModel.meshArray[theGroup.meshIndex];
                // A group gets a triangle index buffer only when it has none yet, has a nonzero
                // count and still holds its index array.
                if (((theGroup.indiceBufferID == 0) & (theGroup.numIndices != 0)) & (theGroup.indiceArray != null))
                {
                    if (theMesh.rangeIs32Bit)
                    { // 32-bit int
                        theGroup.indiceBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                        OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, theGroup.indiceBufferID);
                        OpenTK.Graphics.ES30.GL.BufferData<int>(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, (System.IntPtr)(theGroup.numIndices * 4), theGroup.indiceArray, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                    }
                    else
                    { // 16-bit short
                        // The cast keeps only the low 16 bits of each index, so this path relies
                        // on rangeIs32Bit being set for any mesh with an index above 65535. Each
                        // index takes two bytes, so 1000 indices upload 2000 bytes.
                        ushort[] temp = new ushort[theGroup.numIndices];
                        for (int i = 0; i < theGroup.numIndices; i++) temp[i] = (ushort)theGroup.indiceArray[i];
                        theGroup.indiceBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                        OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, theGroup.indiceBufferID);
                        OpenTK.Graphics.ES30.GL.BufferData<ushort>(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, (System.IntPtr)((System.Int32)2 * theGroup.numIndices), temp, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                        temp = null;
                    }
                    // Wireframe indices are generated only right after the triangle buffer is
                    // first built, so the block below can upload them in the same pass.
                    if (theModel.wireframeEnabled) theGroup.createWireframeIndices();
                }
                // Wireframe indices are uploaded under the same once-only rule and in the same
                // width as the group's triangle indices.
                if (((theGroup.wireframeBufferID == 0) & (theGroup.wireframeNumIndices != 0)) & (theGroup.wireframeIndices != null))
                {
                    if (theMesh.rangeIs32Bit)
                    { // 32-bit int
                        theGroup.wireframeBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                        OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, theGroup.wireframeBufferID);
                        OpenTK.Graphics.ES30.GL.BufferData<int>(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, (System.IntPtr)(theGroup.wireframeNumIndices * 4), theGroup.wireframeIndices, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                    }
                    else
                    { // 16-bit int
                        ushort[] temp = new ushort[theGroup.wireframeNumIndices];
                        for (int i = 0; i < theGroup.wireframeNumIndices; i++) temp[i] = (ushort)theGroup.wireframeIndices[i];
                        theGroup.wireframeBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                        OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, theGroup.wireframeBufferID);
                        OpenTK.Graphics.ES30.GL.BufferData<ushort>(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, (System.IntPtr)((System.Int32)2 * theGroup.wireframeNumIndices), temp, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                        temp = null;
                    }
                }
            }

            // prepare mesh locs, normals, tangents, uv, and bone arrays
            for (int m = 0; m < theModel.numMeshes; m++)
            {
                MdlMesh theMesh = theModel.meshArray[m];
                // Vertex buffers are created once per mesh. Counts are in array elements, so each
                // buffer takes four bytes per element; bone indices are uploaded as ints and
                // everything else as floats.
                if (((theMesh.locBufferID == 0) & (theMesh.numLocs != 0)))
                {
                    theMesh.locBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.locBufferID);
                    OpenTK.Graphics.ES30.GL.BufferData<float>(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)(theMesh.numLocs * 4), theMesh.locArray, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                }
                if (((theMesh.normalBufferID == 0) & (theMesh.numNormals != 0)))
                {
                    theMesh.normalBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.normalBufferID);
                    OpenTK.Graphics.ES30.GL.BufferData<float>(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)(theMesh.numNormals * 4), theMesh.normalArray, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                }
                if (((theMesh.tangentBufferID == 0) & (theMesh.numTangents != 0)))
                {
                    theMesh.tangentBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.tangentBufferID);
                    OpenTK.Graphics.ES30.GL.BufferData<float>(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)(theMesh.numTangents * 4), theMesh.tangentArray, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                }
                if (((theMesh.uvBufferID == 0) & (theMesh.numUVs != 0)))
                {
                    theMesh.uvBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.uvBufferID);
                    OpenTK.Graphics.ES30.GL.BufferData<float>(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)(theMesh.numUVs * 4), theMesh.uvArray, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                }
                if (((theMesh.boneIndexBufferID == 0) & (theMesh.numBoneIndexes != 0)))
                {
                    theMesh.boneIndexBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.boneIndexBufferID);
                    OpenTK.Graphics.ES30.GL.BufferData<int>(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)(theMesh.numBoneIndexes * 4), theMesh.boneIndexArray, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                }
                if (((theMesh.boneWeightBufferID == 0) & (theMesh.numBoneWeights != 0)))
                {
                    theMesh.boneWeightBufferID = OpenTK.Graphics.ES30.GL.GenBuffer();
                    OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, theMesh.boneWeightBufferID);
                    OpenTK.Graphics.ES30.GL.BufferData<float>(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, (System.IntPtr)(theMesh.numBoneWeights * 4), theMesh.boneWeightArray, OpenTK.Graphics.ES30.BufferUsageHint.StaticDraw);
                }
            }

            // if doesn't keep data, kill arrays
            if (!theModel.keepData)
            {
                // Index arrays are dropped for every group; the GL buffers remain, and numIndices
                // is kept for drawing.
                for (int g = 0; g < theModel.numGroups; g++)
                {
                    MdlGroup theGroup = theModel.groupArray[g];
                    if (theGroup.indiceArray != null) theGroup.indiceArray = null;
                    if (theGroup.wireframeIndices != null) theGroup.wireframeIndices = null;
                }
                for (int m = 0; m < theModel.numMeshes; m++)
                {
                    MdlMesh theMesh = theModel.meshArray[m];
                    // Dynamic arrays are kept because setupShader re-uploads them on every draw.
                    // Zeroing the count also stops a later prepare from rebuilding a buffer from
                    // the dropped array.
                    if (((!theMesh.dynamicLocs) & (theMesh.numLocs != 0)))
                    {
                        theMesh.locArray = null;
                        theMesh.numLocs = 0;
                    }
                    if (((!theMesh.dynamicNormals) & (theMesh.numNormals != 0)))
                    {
                        theMesh.normalArray = null;
                        theMesh.numNormals = 0;
                    }
                    if (((!theMesh.dynamicTangents) & (theMesh.numTangents != 0)))
                    {
                        theMesh.tangentArray = null;
                        theMesh.numTangents = 0;
                    }
                    if (((!theMesh.dynamicUVs) & (theMesh.numUVs != 0)))
                    {
                        theMesh.uvArray = null;
                        theMesh.numUVs = 0;
                    }
                    // Bone and smoothing data are dropped in every case, since no dynamic flag
                    // covers them.
                    if (theMesh.numBoneIndexes != 0)
                    {
                        theMesh.boneIndexArray = null;
                        theMesh.numBoneIndexes = 0;
                    }
                    if (theMesh.numBoneWeights != 0)
                    {
                        theMesh.boneWeightArray = null;
                        theMesh.numBoneWeights = 0;
                    }
                    if (theMesh.numSmooths != 0)
                    {
                        theMesh.smoothArray = null;
                        theMesh.numSmooths = 0;
                    }
                }
            }
        }

        // release buffers if possible
        public static void disposeWireframeBuffer(MdlGroup theGroup)
        {
            // Zeroing the ID makes a repeated call do nothing and lets prepareModelViaPlatform
            // build the buffer again, though only while wireframeIndices are still held.
            if (theGroup.wireframeBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theGroup.wireframeBufferID);
                theGroup.wireframeBufferID = 0;
            }
        }
        /// <summary>
        /// Frees the triangle and wireframe index buffers of one group; the CPU-side arrays and
        /// counts are untouched.
        /// </summary>
        public static void disposeGroupBuffers(MdlGroup theGroup)
        {
            if (theGroup.indiceBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theGroup.indiceBufferID);
                theGroup.indiceBufferID = 0;
            }
            if (theGroup.wireframeBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theGroup.wireframeBufferID);
                theGroup.wireframeBufferID = 0;
            }
        }
        /// <summary>
        /// Deletes each vertex buffer the mesh has and zeroes its ID; throughout this class a
        /// buffer ID of 0 means no buffer.
        /// </summary>
        public static void disposeMeshBuffers(MdlMesh theMesh)
        {
            if (theMesh.locBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theMesh.locBufferID);
                theMesh.locBufferID = 0;
            }
            if (theMesh.uvBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theMesh.uvBufferID);
                theMesh.uvBufferID = 0;
            }
            if (theMesh.normalBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theMesh.normalBufferID);
                theMesh.normalBufferID = 0;
            }
            if (theMesh.tangentBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theMesh.tangentBufferID);
                theMesh.tangentBufferID = 0;
            }
            if (theMesh.boneIndexBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theMesh.boneIndexBufferID);
                theMesh.boneIndexBufferID = 0;
            }
            if (theMesh.boneWeightBufferID != 0)
            {
                OpenTK.Graphics.ES30.GL.DeleteBuffer(theMesh.boneWeightBufferID);
                theMesh.boneWeightBufferID = 0;
            }
        }
        /// <summary>
        /// Releases every mesh's vertex buffers and every group's index buffers; the model's arrays
        /// and state are left as they are.
        /// </summary>
        public static void disposeModelBuffers(MdlModel theModel)
        {
            // release all possible model OpenGL buffers
            for (int m = 0; m < theModel.numMeshes; m++)
            {
                disposeMeshBuffers(theModel.meshArray[m]);
            }
            for (int g = 0; g < theModel.numGroups; g++)
            {
                disposeGroupBuffers(theModel.groupArray[g]);
            }
        }

        /// <summary>
        /// Draws one group, preparing the model first if needed. A group index of 99999 or more
        /// selects a depth-only pass on the index minus 99999, so 100002 means group 3; renderModel
        /// uses this encoding for its extra pass, which is skipped when depth writes are off.
        /// </summary>
        public static void renderGroup(CoreRender renderEngine, MdlSkeleton skeleton, MdlModel theModel, int groupIndex, CoreRender.CoreRenderMode renderMode /* renderEngine may be null */)
        {
            bool doInvertedDepth = false;
            if (groupIndex >= 99999)
            {
                groupIndex -= 99999;
                if (!depthOn) return;
                doInvertedDepth = true;
            }

            // prepareForRender may finish preparation now; if the model is still not ready, the
            // group is skipped without an error.
            if (theModel.getState() != MdlModel.MdlState.readyToRender)
            {
                theModel.prepareForRender();
                if (theModel.getState() != MdlModel.MdlState.readyToRender) return;			// not ready
            }

            // get group drawing parameters
            MdlGroup theGroup = theModel.groupArray[groupIndex];
            MdlMaterial theMat = theGroup.materialIndex >= 0 ? theModel.materialArray[theGroup.materialIndex] : null;
            // Groups whose material waits for textures are skipped until those textures have
            // loaded.
            if ((theMat != null) && (theMat.waitForTextures) && (theMat.isWaitingForTextures())) return;
            MdlMesh theMesh = theModel.meshArray[theGroup.meshIndex];

            // set up the shader
            CoreShader theShader = setupShader(renderEngine, skeleton, theModel, theGroup, renderMode, doInvertedDepth);
            // A null shader means setupShader bound nothing, so endShader is not needed.
            if (theShader == null) return;

            // This must stay the same test that setupShader uses to pick the wireframe buffer as
            // the element buffer, so the line draw reads wireframe indices: a wireframe buffer
            // exists, the shader uses indices, and either wireframe mode is on or the group has no
            // triangle index buffer.
            bool doWire = ((theGroup.wireframeBufferID != 0) && (theShader.useIndices) && (renderMode == CoreRender.CoreRenderMode.wireframe || theGroup.indiceBufferID == 0));

            // draw group's indices
            // skip if none
            if (theGroup.indiceBufferID == 0 && !doWire)
            {
                // A group with neither index buffer is not drawn at all, even with a shader that
                // could draw without indices, but its attributes are still disabled.
                endShader(renderEngine, theModel, theGroup);
                return;
            }
            if (doInvertedDepth)
            {
                // The depth-only pass writes no color and writes depth only if depthOn;
                // setupShader has already set the alpha threshold to 0.8 for it.
                OpenTK.Graphics.ES30.GL.ColorMask(false, false, false, false);
                OpenTK.Graphics.ES30.GL.DepthMask(depthOn);
            }
            CoreRender.CoreStencil currentStencil = stencilMode;
            // Saved first so the caller's stencil mode comes back after this group has written
            // into the stencil.
            if (theGroup.addToStencil) setStencilMode(CoreRender.CoreStencil.creation);

            // set culling
            if (doWire || doInvertedDepth) OpenTK.Graphics.ES30.GL.Disable(OpenTK.Graphics.ES30.EnableCap.CullFace);
            else if (theMat != null)
            {
                // Wireframe and depth-only draws run with culling off; otherwise the material's
                // cull type decides.
                if (theMat.culling == MdlMaterial.MdlCullType.noCull) OpenTK.Graphics.ES30.GL.Disable(OpenTK.Graphics.ES30.EnableCap.CullFace);
                else if (theMat.culling == MdlMaterial.MdlCullType.translucent)
                {
                    // Translucent groups are drawn twice: first with front faces culled so the
                    // inner faces appear, then the shared draw below draws the outer faces with
                    // back culling.
                    OpenTK.Graphics.ES30.GL.Enable(OpenTK.Graphics.ES30.EnableCap.CullFace);
                    OpenTK.Graphics.ES30.GL.CullFace(OpenTK.Graphics.ES30.CullFaceMode.Front);
                    drawGroup(theGroup, theShader, theMesh.rangeIs32Bit, doWire);
                    OpenTK.Graphics.ES30.GL.CullFace(OpenTK.Graphics.ES30.CullFaceMode.Back);
                }
                else if (theMat.culling == MdlMaterial.MdlCullType.transInvert)
                {
                    // The inverted form draws the outer faces first and the inner faces in the
                    // shared draw below.
                    OpenTK.Graphics.ES30.GL.Enable(OpenTK.Graphics.ES30.EnableCap.CullFace);
                    OpenTK.Graphics.ES30.GL.CullFace(OpenTK.Graphics.ES30.CullFaceMode.Back);
                    drawGroup(theGroup, theShader, theMesh.rangeIs32Bit, doWire);
                    OpenTK.Graphics.ES30.GL.CullFace(OpenTK.Graphics.ES30.CullFaceMode.Front);
                }
                else
                {
                    OpenTK.Graphics.ES30.GL.Enable(OpenTK.Graphics.ES30.EnableCap.CullFace);
                    // Mirroring reverses winding, so the culled side flips: cullFront with mirror
                    // on culls back faces, and any other type with mirror on culls front faces.
                    if (theMat.culling == MdlMaterial.MdlCullType.cullFront ^ mirrorModeOn) OpenTK.Graphics.ES30.GL.CullFace(OpenTK.Graphics.ES30.CullFaceMode.Front);
                    else OpenTK.Graphics.ES30.GL.CullFace(OpenTK.Graphics.ES30.CullFaceMode.Back);
                }
            }
            else
            { // no material - just use default cull
                OpenTK.Graphics.ES30.GL.Enable(OpenTK.Graphics.ES30.EnableCap.CullFace);
                // Without a material, back faces are culled, or front faces in mirror mode.
                if (mirrorModeOn) OpenTK.Graphics.ES30.GL.CullFace(OpenTK.Graphics.ES30.CullFaceMode.Front);
                else OpenTK.Graphics.ES30.GL.CullFace(OpenTK.Graphics.ES30.CullFaceMode.Back);
            }

            drawGroup(theGroup, theShader, theMesh.rangeIs32Bit, doWire);


            // end elements
            OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ElementArrayBuffer, 0);
            // Element and array buffer bindings are both cleared after the draw.
            OpenTK.Graphics.ES30.GL.BindBuffer(OpenTK.Graphics.ES30.BufferTarget.ArrayBuffer, 0);

            endShader(renderEngine, theModel, theGroup);
            // Color writes return to the setColorMode state; depth writes were already left at
            // depthOn.
            if (doInvertedDepth) OpenTK.Graphics.ES30.GL.ColorMask(colorOn, colorOn, colorOn, colorOn);
            if (theGroup.addToStencil) setStencilMode(currentStencil);
        }

        /// <summary>
        /// Draws all groups of a model in up to three passes, then deactivates the shader program;
        /// a model still waiting for any texture is skipped entirely.
        /// </summary>
        public static void renderModel(CoreRender renderEngine, MdlSkeleton skeleton, MdlModel theModel, CoreRender.CoreRenderMode renderMode )
        {
            if (theModel.getState() != MdlModel.MdlState.readyToRender)
            {
                theModel.prepareForRender();
                if (theModel.getState() != MdlModel.MdlState.readyToRender) return;			// not ready
            }
            if (theModel.isWaitingForTextures()) return;

            // render groups
            bool depthGroups = false;
            bool wantExtra = false;
            // First pass: every group whose material does not suppress depth. Suppressing groups
            // are deferred, and one that is translucent-culled, fully opaque, diffuse-textured and
            // drawn with depth testing on also requests the extra pass.
            for (int g = 0; g < theModel.numGroups; g++)
            {
                MdlGroup theGroup = theModel.groupArray[g];
                MdlMaterial theMat = theModel.materialArray[theGroup.materialIndex];
                if (!theMat.suppressDepth) renderGroup(renderEngine, skeleton, theModel, g, renderMode);
                else
                {
                    depthGroups = true;
                    if (((theMat.culling == MdlMaterial.MdlCullType.translucent) & (theMat.materialAlpha == 1) & (theMat.getTexture(MdlMaterial.MdlMapType.diffuse) >= 0)) & (depthTestMode != CoreRender.CoreDepthTest.disabled)) wantExtra = true;
                }
            }

            // render extra
            if (wantExtra)
            {
                // Extra pass: those same groups are drawn depth-only through the 99999 offset,
                // laying down depth before their color draw below.
                for (int g = 0; g < theModel.numGroups; g++)
                {
                    MdlGroup theGroup = theModel.groupArray[g];
                    MdlMaterial theMat = theModel.materialArray[theGroup.materialIndex];
                    if (theMat.suppressDepth && ((theMat.culling == MdlMaterial.MdlCullType.translucent) & (theMat.materialAlpha == 1) & (theMat.getTexture(MdlMaterial.MdlMapType.diffuse) >= 0)) &
                            ((depthTestMode != CoreRender.CoreDepthTest.disabled))) renderGroup(renderEngine, skeleton, theModel, g + 99999, renderMode);
                }
            }

            // render depth sensitive groups
            if (depthGroups)
            {
                // Last pass: all depth-suppressing groups in model order, after every other group;
                // their depth writes then follow the shader's own suppressDepth flag in
                // setupShader.
                for (int g = 0; g < theModel.numGroups; g++)
                {
                    MdlGroup theGroup = theModel.groupArray[g];
                    if (theModel.materialArray[theGroup.materialIndex].suppressDepth) renderGroup(renderEngine, skeleton, theModel, g, renderMode);
                }
            }

            // end any vertex arrays and shader program
            MyShaderProg.deactivate();
        }

        /// <summary>
        /// Takes effect on the next draw; a translucence of 1 leaves blending to the shader, while
        /// any other value forces blending on in setupShader and scales material alpha.
        /// </summary>
        public static void setMirrorMode(bool enableMirrorMode, double translucence)
        {
            mirrorModeOn = enableMirrorMode;
            mirrorTranslucence = (float)translucence;
        }

        /// <summary>
        /// Stores and applies the color write mask; renderGroup restores this value after a
        /// depth-only draw.
        /// </summary>
        public static void setColorMode(bool enableColor)
        {
            colorOn = enableColor;
            OpenTK.Graphics.ES30.GL.ColorMask(colorOn, colorOn, colorOn, colorOn);
        }
        /// <summary>
        /// The stored value is what clearScreen, setDepthTestMode and renderGroup write back after
        /// changing depth writes temporarily.
        /// </summary>
        public static void setDepthMode(bool enableDepth)
        {
            depthOn = enableDepth;
            OpenTK.Graphics.ES30.GL.DepthMask(depthOn);
        }
        /// <summary>
        /// Disabled turns off the test but leaves depth writes as they are. The reset modes clear
        /// the depth buffer to far (1.0) or near (0) without changing the comparison, and that
        /// clear value stays in place for later clearScreen calls.
        /// </summary>
        public static void setDepthTestMode(CoreRender.CoreDepthTest mode)
        {
            depthTestMode = mode;
            if (depthTestMode == CoreRender.CoreDepthTest.disabled) OpenTK.Graphics.ES30.GL.Disable(OpenTK.Graphics.ES30.EnableCap.DepthTest);
            else
            {
                OpenTK.Graphics.ES30.GL.Enable(OpenTK.Graphics.ES30.EnableCap.DepthTest);
                switch (depthTestMode)
                {
                    case CoreRender.CoreDepthTest.reset:            // reset everything
                        OpenTK.Graphics.ES30.GL.DepthMask(true);			// must be set first
                        OpenTK.Graphics.ES30.GL.ClearDepth(1.0f);
                        OpenTK.Graphics.ES30.GL.Clear(OpenTK.Graphics.ES30.ClearBufferMask.DepthBufferBit);
                        OpenTK.Graphics.ES30.GL.DepthMask(depthOn);
                        break;
                    case CoreRender.CoreDepthTest.resetNear:            // reset everything
                        OpenTK.Graphics.ES30.GL.DepthMask(true);			// must be set first
                        OpenTK.Graphics.ES30.GL.ClearDepth(0f);
                        OpenTK.Graphics.ES30.GL.Clear(OpenTK.Graphics.ES30.ClearBufferMask.DepthBufferBit);
                        OpenTK.Graphics.ES30.GL.DepthMask(depthOn);
                        break;
                    case CoreRender.CoreDepthTest.closerOrEqual: OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Lequal); break;
                    case CoreRender.CoreDepthTest.closer: OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Less); break;
                    case CoreRender.CoreDepthTest.furtherOrEqual: OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Gequal); break;
                    case CoreRender.CoreDepthTest.further: OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Greater); break;
                    case CoreRender.CoreDepthTest.equal: OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Equal); break;
                    case CoreRender.CoreDepthTest.notEqual: OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Notequal); break;
                    case CoreRender.CoreDepthTest.always: OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Always); break;
                    case CoreRender.CoreDepthTest.never: OpenTK.Graphics.ES30.GL.DepthFunc(OpenTK.Graphics.ES30.DepthFunction.Never); break;
                }
            }
        }

        /// <summary>
        /// Enables the stencil test for every mode except disabled. The two reset modes clear the
        /// stencil buffer but keep the earlier stencil function and operations.
        /// </summary>
        public static void setStencilMode(CoreRender.CoreStencil mode)
        {
            stencilMode = mode;
            if (stencilMode == CoreRender.CoreStencil.disabled) OpenTK.Graphics.ES30.GL.Disable(OpenTK.Graphics.ES30.EnableCap.StencilTest);
            else
            {
                OpenTK.Graphics.ES30.GL.Enable(OpenTK.Graphics.ES30.EnableCap.StencilTest);
                switch (stencilMode)
                {
                    case CoreRender.CoreStencil.reset:                      // clear stencil to 0, and erase all stencil drawing
                        OpenTK.Graphics.ES30.GL.ClearStencil(0);
                        OpenTK.Graphics.ES30.GL.StencilMask(255);			// all bits
                        OpenTK.Graphics.ES30.GL.Clear(OpenTK.Graphics.ES30.ClearBufferMask.StencilBufferBit);
                        break;
                    case CoreRender.CoreStencil.resetFull:                  // clear stencil to 1, and erase all stencil drawing
                        OpenTK.Graphics.ES30.GL.ClearStencil(1);
                        OpenTK.Graphics.ES30.GL.StencilMask(255);			// all bits
                        OpenTK.Graphics.ES30.GL.Clear(OpenTK.Graphics.ES30.ClearBufferMask.StencilBufferBit);
                        // Restores the clear value to 0 once the buffer has been filled with 1.
                        OpenTK.Graphics.ES30.GL.ClearStencil(0);
                        break;
                    case CoreRender.CoreStencil.creation:           // write 1s to area beneath pixels (current state of stencil)
                        OpenTK.Graphics.ES30.GL.StencilMask(255);
                        // Every fragment passes the stencil test; Replace in the third slot writes
                        // the reference value only where the depth test also passes, and other
                        // fragments keep the old value.
                        OpenTK.Graphics.ES30.GL.StencilFunc(OpenTK.Graphics.ES30.StencilFunction.Always, 1, 255);
                        OpenTK.Graphics.ES30.GL.StencilOp(OpenTK.Graphics.ES30.StencilOp.Keep, OpenTK.Graphics.ES30.StencilOp.Keep, OpenTK.Graphics.ES30.StencilOp.Replace);
                        break;
                    case CoreRender.CoreStencil.removal:            // write 0s to area beneath pixels
                        OpenTK.Graphics.ES30.GL.StencilMask(255);
                        OpenTK.Graphics.ES30.GL.StencilFunc(OpenTK.Graphics.ES30.StencilFunction.Always, 0, 255);
                        OpenTK.Graphics.ES30.GL.StencilOp(OpenTK.Graphics.ES30.StencilOp.Keep, OpenTK.Graphics.ES30.StencilOp.Keep, OpenTK.Graphics.ES30.StencilOp.Replace);
                        break;
                    case CoreRender.CoreStencil.renderInside:           // render where stencil is 1
                        // A write mask of 0 freezes the stencil, so this mode and the next only
                        // test it.
                        OpenTK.Graphics.ES30.GL.StencilMask(0);
                        OpenTK.Graphics.ES30.GL.StencilFunc(OpenTK.Graphics.ES30.StencilFunction.Equal, 1, 255);
                        break;
                    case CoreRender.CoreStencil.renderOutside:          // render where stencil is 0
                        OpenTK.Graphics.ES30.GL.StencilMask(0);
                        OpenTK.Graphics.ES30.GL.StencilFunc(OpenTK.Graphics.ES30.StencilFunction.Equal, 0, 255);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads one pending GL error code and discards it, which clears that error flag; nothing
        /// is reported or thrown.
        /// </summary>
        public static void errorCheck()
        {
            OpenTK.Graphics.ES30.GL.GetError();
        }
    }
}
