/*
 * Selects, builds and feeds the GPU shader programs used to draw one mesh group with one material.
 * A static table, filled once by classInit, maps each entry of the shaders enum to a MyShaderProg
 * built from a vertex source and a fragment source, plus flags that say which uniforms that
 * program takes. Each CoreShader instance holds the choice for a single group. makeReady compares
 * the mesh buffers, the material's reflect and refract values and the texture ready counts against
 * what it saw on the previous call; when any of them changed, it clears the choice so that
 * chooseShader picks again through a long decision tree that falls back to the generic programs.
 * setUniforms then uses the chosen program's flags to push matrices, lighting products, background
 * values and effect parameters to it.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Rendering.Core;
using Rendering.Mathe;
using Rendering.Platform;
using Rendering.Model;

namespace Rendering.Core {
   /// <summary>
   /// Holds the shader choice and its inputs for one mesh group. The texture index fields and most
   /// of the use flags are outputs of chooseShader that setUniforms reads back later, and -1 in a
   /// texture index means no map. The corner, feather, stroke, blur and pixel fields are never set
   /// here apart from the constructor's zeros. A caller fills them in, and setUniforms only
   /// forwards them to programs that declare the matching flag.
   /// </summary>
   public class CoreShader {
      /// <summary>
      /// These are the values a material can request through shaderType. chooseShader honours a
      /// request only when the mesh and the loaded textures supply what that program needs. For
      /// example, blur needs a diffuse texture, explosion needs texture coordinates, and smoke
      /// needs both texture coordinates and specular lighting. If those conditions are not met, the
      /// request is ignored and the material goes through the ordinary lit or unlit selection, so
      /// an unmet request never leaves a group without a shader.
      /// </summary>
      public enum shaderRequest {
         normal = 0, background, frontAndBackMap, twoUV, rounded, roundedStroke, blur, blurRounded, blurRoundStroke, pixels,
         specOnly, alphaOnly, normalRatio, uiRadialFade, expansion, translucent, laser, plasmaNoLight, plasma, plasmaSolid,
         drippingRain, explosion, fireball, greenFire, noiseWave, smoke, smokeSolid
      };
      
      /// <summary>
      /// Each member is an index into shaderList, and num_shaders must stay last because it sizes
      /// that array and bounds the creation loop. none is 0 and its slot stays null. A member added
      /// before num_shaders automatically gets an empty MyShaderProg from createShaders, but it
      /// only becomes usable once createShaders also calls makeShader for it and sets its flags.
      /// </summary>
      public enum shaders {
         none = 0, genericShaderNoLights, genericShaderLighting,
               color, rounded, roundedStroke, texture, blur, blurAlpha, blurRounded, blurRoundStroke, texturePixels, color_texture,
               backCube, backEACube, backFlat360, backEquirect, backFisheye, backStitchedHorz, backStitchedVert, backLongLat,
               noMaps, noMaps_specOnly, noMaps_noSpec, 
               diffuse, diffuse_emission, diffuse_noSpec, diffuse_noSpec_noNormalize, diffuse_spec, diffuse_spec_vecColor, diffuse_normal, diffuse_normal_noSpec,
               diffuse_normal_spec, diffuse_normal_spec_shine, diffuse_emission_normal_spec, diffuse_emission_normal_spec_shine, diffuse_diffuse_normal_spec,
               normal, normal_spec, normal_spec_shine,
               alpha_normal, alpha_normal_spec,
               reflect_noMaps, reflect_diffuse, reflect_diffuse_spec, reflect_diffuse_normal, reflect_diffuse_normal_ratio, reflect_diffuse_normal_spec, reflect_diffuse_normal_spec_shine,
               reflect_normal, reflect_normal_spec, reflect_normal_spec_shine, 
               refract_noMaps, refract_diffuse, refract_diffuse_spec, refract_diffuse_normal, refract_diffuse_normal_spec, refract_diffuse_normal_spec_shine, refract_normal, refract_normal_spec, refract_normal_spec_shine,
               plasma_noLight, plasma_noMaps, plasma_solid, plasma_reflect, plasma_reflect_diffuse, plasma_reflect_normal,
               smoke, smoke_solid, noiseWave, drippingRain,
               translucent,
               laser, laser_texture,
               explosion, fireball, greenFire,
               ui_radialFade, scale_texture,
               expand_noMaps, expand_reflect_noMaps,
               bones_color, bones_texture, bones_color_texture, bones_noMaps, bones_diffuse, bones_diffuse_spec,
               bones_diffuse_normal, bones_diffuse_normal_spec, bones_diffuse_normal_spec_shine, bones_normal, bones_2uv_diffuse_spec, bones_2uv_diffuse_normal_spec, bones_reflect_noMaps,
               bones_reflect_diffuse, bones_reflect_diffuse_spec, bones_reflect_diffuse_normal, bones_reflect_diffuse_normal_spec, bones_reflect_diffuse_normal_spec_shine,
               bones_reflect_normal, bones_reflect_normal_spec, bones_reflect_plasma, bones_reflect_plasma_normal,
               bones_refract_noMaps, bones_refract_diffuse, bones_refract_diffuse_spec, bones_refract_diffuse_normal, bones_refract_diffuse_normal_spec,
               bones_refract_normal, bones_refract_normal_spec,
               one_bone_noMaps, one_bone_noMaps_noLight, one_bone_diffuse, one_bone_diffuse_noLight, one_bone_laser,
               bones_plasma_solid, bones_drippingRain, bones_laser,
                     num_shaders
      }

      /// <summary>
      /// Guards classInit so that the table is built only once for the life of the process, however
      /// many renderers call it.
      /// </summary>
      private static bool classIsInitialized = false;
      /// <summary>
      /// This background is shared by every instance. chooseShader falls back to its textureIndex
      /// when a material has no background map of its own. setUniforms sends its backgroundMatrix,
      /// color and brightness to reflecting and refracting programs whenever useActiveBackground is
      /// set.
      /// </summary>
      public static MdlBackground activeBackground = new MdlBackground();
      /// <summary>
      /// Holds one program per shaders member. Slot 0 (none) is null, and the two generic slots
      /// hold the shared built-in programs instead of fresh ones.
      /// </summary>
      private static MyShaderProg[] shaderList = new MyShaderProg[(int)shaders.num_shaders];
      /// <summary>
      /// This is scratch space for per-light RGB products, three floats per light, with room for
      /// eight lights. It is static, so every instance writes into the same array. setUniforms
      /// fills it with the diffuse products, uploads them, then overwrites it with the specular
      /// products, so its contents are only meaningful right after each fill.
      /// </summary>
      private static float[] lightShaderProduct = new float[8 * 3];
      /// <summary>
      /// These are static single-colour scratch buffers that setUniforms rebuilds on every call.
      /// Ambient may also absorb the material emission. Emission is only filled when the chosen
      /// program takes emission as its own uniform.
      /// </summary>
      private static float[] lightShaderAmbient = new float[3];
      private static float[] lightShaderEmission = new float[3];

      /// <summary>
      /// The current choice. none means a new selection is needed, and makeReady reacts to it by
      /// calling chooseShader.
      /// </summary>
      public shaders useShader;
      /// <summary>
      /// After every assignment through compileShader, setNullShader or dispose, this always equals
      /// shaderList[useShader]. That makes it null whenever useShader is none.
      /// </summary>
      public MyShaderProg shaderProgram;
      /// <summary>
      /// Background maps. chooseShader fills Back3D from the material or from the shared
      /// background, and makeReady compares both against the material's current maps to detect a
      /// change.
      /// </summary>
      public int textureIndexBack3D;
      public int textureIndexBack2D;
      /// <summary>
      /// These are surface maps that have actually loaded. Each one is dropped to -1 when the mesh
      /// has no UVs, when CoreTextures returns no texture for it, or, for specular and shininess,
      /// when specular lighting is off.
      /// </summary>
      public int textureIndexDiffuse;
      public int textureIndexEmission;
      public int textureIndexSpecular;
      public int textureIndexShininess;
      public int textureIndexNormals;
      /// <summary>
      /// useBones needs a skeleton with bones plus both a bone index buffer and a bone weight
      /// buffer on the mesh. useOneBone covers the case of an index buffer with no weights. The two
      /// are never both true.
      /// </summary>
      public bool useBones;
      public bool useOneBone;
      /// <summary>
      /// Set when the mesh vertices are not sequential. It is set here for the drawing code and is
      /// not read elsewhere in this class.
      /// </summary>
      public bool useIndices;
      public bool useNormals;
      public bool useTexCoords;
      /// <summary>
      /// Lighting needs normals, so shadow mode, a mesh with no normal buffer, suppressLighting and
      /// background materials all turn it off. Specular additionally needs a non-zero shininess.
      /// </summary>
      public bool useLighting;
      public bool useSpecular;
      /// <summary>
      /// This is set for refraction, dripping rain and the specOnly request. setUniforms then skips
      /// the ambient and diffuse products and sends only the specular terms. When specular lighting
      /// is off, it sends a light count of 0.
      /// </summary>
      public bool useOnlySpecular;
      /// <summary>
      /// Recomputed by makeReady on every call from nonAlphaBlending and the material alpha, so any
      /// value chooseShader leaves here only lasts until the next makeReady.
      /// </summary>
      public bool useBlending;
      /// <summary>
      /// Copied from the material on each selection. makeReady may turn the material's own flag on
      /// when it finds alpha in the diffuse texture, and that takes effect at the next selection.
      /// </summary>
      public bool suppressDepth;
      /// <summary>
      /// When true, setUniforms multiplies materialAlpha into the colour multiplier. A diffuse
      /// texture with alpha replaces this with the texture's own premultiplied state.
      /// </summary>
      public bool premultiplied;
      public float cornerRadiusX1, cornerRadiusY1;
      public float cornerRadiusX2, cornerRadiusY2;
      public float featherSize1, featherSize2;
      public float strokeSize1, strokeSize2;
      public float blurRadiusX, blurRadiusY;
      public float pixelFactorX, pixelFactorY;

      /// <summary>
      /// Folder prefixes passed to makeShader. The two roots end in a backslash and the subfolder
      /// names are appended directly, so kPathRegular is the fragment root followed by "regular".
      /// The file name is always passed as a separate argument.
      /// </summary>
      private const string kPathVertex = "shaders_vertex\\";
      private const string kPathVertexBones = kPathVertex + "bones";
      private const string kPathVertexCustom = kPathVertex + "custom";
      private const string kPathVertexRegular = kPathVertex + "regular";
      private const string kPathFragment = "shaders_fragment\\";
      private const string kPathAlpha = kPathFragment + "alpha";
      private const string kPathCustom = kPathFragment + "custom";
      private const string kPathNoLight = kPathFragment + "no_lighting";
      private const string kPathBackground = kPathFragment + "background";
      private const string kPathPlasma = kPathFragment + "plasma";
      private const string kPathReflectCube = kPathFragment + "reflect_cube";
      private const string kPathRefract = kPathFragment + "refract";
      private const string kPathRegular = kPathFragment + "regular";

      /// <summary>
      /// Chooses where the cube matrix comes from. When true, setUniforms uses
      /// activeBackground.backgroundMatrix, and when false it uses the material's own
      /// backgroundMatrix. chooseShader sets it from whether the material has a background map.
      /// </summary>
      private bool useActiveBackground;
      /// <summary>
      /// Marks that blending is needed for reasons other than material alpha, such as a texture
      /// with alpha or an effect shader. It survives makeReady's recomputation of useBlending,
      /// which ORs it with the alpha test.
      /// </summary>
      private bool nonAlphaBlending;
      /// <summary>
      /// Only whether these values are zero matters. makeReady reselects when the material's
      /// reflect or refractive index crosses between zero and non-zero, not when it changes between
      /// two non-zero values.
      /// </summary>
      private float previousReflect;
      private float previousRefract;
      /// <summary>
      /// These hold the CoreTextures ready counts seen at the last detected change for each map. A
      /// different count means the texture was reloaded or finished loading, and that forces a new
      /// selection.
      /// </summary>
      private int previousReadyCountBack3D, previousReadyCountBack2D;
      private int previousReadyCountDiffuse, previousReadyCountEmission;
      private int previousReadyCountSpecular, previousReadyCountShininess;
      private int previousReadyCountNormals;
      /// <summary>
      /// These record whether bones, texture coordinates and normals were present last time, so
      /// that makeReady can reselect when the mesh gains or loses one of them.
      /// </summary>
      private bool previousBones, previousTexCoords, previousNormals;

      /// <summary>
      /// Starts with no shader, so the first makeReady call always runs chooseShader. Slot 0 of
      /// shaderList is null, which makes shaderProgram null here whether or not classInit has run.
      /// Every texture index starts at -1 and every comparison value starts at zero or false.
      /// </summary>
      public CoreShader() {
         useShader = shaders.none;
         shaderProgram = shaderList[shaderInt(useShader)];
         textureIndexBack3D = -1;
         textureIndexBack2D = -1;
         textureIndexDiffuse = -1;
         textureIndexEmission = -1;
         textureIndexSpecular = -1;
         textureIndexShininess = -1;
         textureIndexNormals = -1;
         useBones = false;
         useOneBone = false;
         useIndices = false;
         useNormals = false;
         useTexCoords = false;
         useLighting = false;
         useSpecular = false;
         useOnlySpecular = false;
         useBlending = false;
         nonAlphaBlending = false;
         suppressDepth = false;
         premultiplied = true;

         // Starts out using the shared background. chooseShader overwrites this on every selection
         // that gets past the zero-alpha return.
         useActiveBackground = true;
         nonAlphaBlending = false;

         cornerRadiusX1 = 0.0f;
         cornerRadiusY1 = 0.0f;
         cornerRadiusX2 = 0.0f;
         cornerRadiusY2 = 0.0f;
         featherSize1 = 0.0f;
         featherSize2 = 0.0f;
         strokeSize1 = 0.0f;
         strokeSize2 = 0.0f;
         blurRadiusX = 0.0f;
         blurRadiusY = 0.0f;
         pixelFactorX = 0.0f;
         pixelFactorY = 0.0f;

         // Because these start at zero and false, the first makeReady on a mesh with UVs or
         // normals already differs from them and clears the shader. That changes nothing, since
         // the shader is still none at that point.
         previousReflect = 0.0f;
         previousRefract = 0.0f;
         previousReadyCountBack3D = 0;
         previousReadyCountBack2D = 0;
         previousReadyCountDiffuse = 0;
         previousReadyCountEmission = 0;
         previousReadyCountSpecular = 0;
         previousReadyCountShininess = 0;
         previousReadyCountNormals = 0;
         previousTexCoords = false;
         previousNormals = false;
         previousBones = false;
      }

      /// <summary>
      /// Converts an enum member to its table slot. For example, shaders.none gives 0 and
      /// shaders.num_shaders gives the table length.
      /// </summary>
      public static int shaderInt(shaders theShader) {
         return (int)theShader;
      }

      #region Static Methods

      /// <summary>
      /// Fills every table slot once. Each entry pairs a vertex folder and file with a fragment
      /// folder and file, then sets the flags that setUniforms checks (useColor4, useUVMatrix,
      /// useCubeMatrix, useTangents, useRefract, useTiming, useBones, useBlur, useRoundCorners).
      /// compileShader calls compileAndLink on a program each time it is selected. Several entries
      /// reuse the same fragment file with a different vertex file, such as the bones variants of
      /// the diffuse and reflect shaders.
      /// </summary>
      private static void createShaders() {
         int i;
         string bgVert, bgFragCube;

         // The "None" shader is no shader.
         shaderList[shaderInt(shaders.none)] = null;

         // Many shaders are standard classes.
         for (i = 1; i < shaderInt(shaders.num_shaders); i++) {
            // Every slot from 1 upward first gets its own empty program. The two generic slots are
            // overwritten right after, so this loop has to run before those assignments.
            shaderList[i] = new MyShaderProg();
         }

         // The generic shaders are shared built-in shaders.
         shaderList[shaderInt(shaders.genericShaderNoLights)] = MyShaderProg.genericShaderNoLights;
         // These shared built-in programs are the last-resort fallbacks in chooseShader. Once a
         // group ends up on one of them, makeReady returns immediately on every later call.
         shaderList[shaderInt(shaders.genericShaderLighting)] = MyShaderProg.genericShaderLighting;

         MyShaderProg color = shaderList[shaderInt(shaders.color)];
         // This is the flat-colour program. useColor4 makes setUniforms send the diffuse colour
         // scaled by matMult together with the material alpha.
         color.makeShader(kPathVertexRegular, "plain.vgl.txt", kPathNoLight, "no_light-color.fgl.txt");
         color.useColor4 = true;

         MyShaderProg rounded = shaderList[shaderInt(shaders.rounded)];
         // The rounded rectangle programs use the texcoord vertex source. useRoundCorners makes
         // setUniforms send both corner radius pairs and the feather sizes. The stroke variant
         // also receives strokeSize because it is matched by enum.
         rounded.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathNoLight, "no_light-round-rect.fgl.txt");
         rounded.useColor4 = true;
         rounded.useRoundCorners = true;

         MyShaderProg roundedStroke = shaderList[shaderInt(shaders.roundedStroke)];
         roundedStroke.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathNoLight, "no_light-round-rect-frame.fgl.txt");
         roundedStroke.useColor4 = true;
         roundedStroke.useRoundCorners = true;

         MyShaderProg texture = shaderList[shaderInt(shaders.texture)];
         texture.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathNoLight, "no_light-texture.fgl.txt");

         MyShaderProg blur = shaderList[shaderInt(shaders.blur)];
         // The blur programs take a UV matrix and, through useBlur, the blur radius pair. The
         // alpha, rounded and stroke variants use the vertex source that outputs both transformed
         // and raw coordinates.
         blur.makeShader(kPathVertexRegular, "texcoord-matrix.vgl.txt", kPathNoLight, "no_light-blur.fgl.txt");
         blur.useUVMatrix = true;
         blur.useColor4 = true;
         blur.useBlur = true;

         MyShaderProg blurAlpha = shaderList[shaderInt(shaders.blurAlpha)];
         blurAlpha.makeShader(kPathVertexRegular, "texcoord-matrix-and-raw.vgl.txt", kPathNoLight, "no_light-blur-alpha.fgl.txt");
         blurAlpha.useUVMatrix = true;
         blurAlpha.useColor4 = true;
         blurAlpha.useBlur = true;

         MyShaderProg blurRounded = shaderList[shaderInt(shaders.blurRounded)];
         blurRounded.makeShader(kPathVertexRegular, "texcoord-matrix-and-raw.vgl.txt", kPathNoLight, "no_light-blur-rounded.fgl.txt");
         blurRounded.useUVMatrix = true;
         blurRounded.useColor4 = true;
         blurRounded.useBlur = true;
         blurRounded.useRoundCorners = true;

         MyShaderProg blurRoundStroke = shaderList[shaderInt(shaders.blurRoundStroke)];
         blurRoundStroke.makeShader(kPathVertexRegular, "texcoord-matrix-and-raw.vgl.txt", kPathNoLight, "no_light-blur-round-frame.fgl.txt");
         blurRoundStroke.useUVMatrix = true;
         blurRoundStroke.useColor4 = true;
         blurRoundStroke.useBlur = true;
         blurRoundStroke.useRoundCorners = true;

         MyShaderProg texturePixels = shaderList[shaderInt(shaders.texturePixels)];
         // Pixel texture program. setUniforms sends it pixelFactorX and pixelFactorY through the
         // reflect and refract uniform slots and skips the alpha uniforms for it.
         texturePixels.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathNoLight, "no_light-pixel-texture.fgl.txt");

         MyShaderProg color_texture = shaderList[shaderInt(shaders.color_texture)];
         color_texture.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathNoLight, "no_light-color-texture.fgl.txt");
         color_texture.useColor4 = true;

         // Every background program shares one vertex source. Each fragment name comes from
         // replacing "cube" in the cube file name, so the equi-angular variant loads
         // "eac-effect.fgl.txt" and the long-lat variant loads "long-lat-effect.fgl.txt".
         bgVert = "background.vgl.txt";
         bgFragCube = "cube-effect.fgl.txt";

         // All eight background programs take the same three flags, so setUniforms sends them the
         // UV matrix, the cube matrix and the colour in addition to the background style values it
         // sends by enum.
         MyShaderProg backCube = shaderList[shaderInt(shaders.backCube)];
         backCube.makeShader(kPathVertexRegular, bgVert, kPathBackground, bgFragCube);
         backCube.useUVMatrix = true;
         backCube.useCubeMatrix = true;
         backCube.useColor4 = true;

         MyShaderProg backEACube = shaderList[shaderInt(shaders.backEACube)];
         backEACube.makeShader(kPathVertexRegular, bgVert, kPathBackground, bgFragCube.Replace("cube", "eac"));
         backEACube.useUVMatrix = true;
         backEACube.useCubeMatrix = true;
         backEACube.useColor4 = true;

         MyShaderProg backFlat360 = shaderList[shaderInt(shaders.backFlat360)];
         backFlat360.makeShader(kPathVertexRegular, bgVert, kPathBackground, bgFragCube.Replace("cube", "2d-360"));
         backFlat360.useUVMatrix = true;
         backFlat360.useCubeMatrix = true;
         backFlat360.useColor4 = true;

         MyShaderProg backEquirect = shaderList[shaderInt(shaders.backEquirect)];
         backEquirect.makeShader(kPathVertexRegular, bgVert, kPathBackground, bgFragCube.Replace("cube", "equirect"));
         backEquirect.useUVMatrix = true;
         backEquirect.useCubeMatrix = true;
         backEquirect.useColor4 = true;

         MyShaderProg backFisheye = shaderList[shaderInt(shaders.backFisheye)];
         backFisheye.makeShader(kPathVertexRegular, bgVert, kPathBackground, bgFragCube.Replace("cube", "fisheye"));
         backFisheye.useUVMatrix = true;
         backFisheye.useCubeMatrix = true;
         backFisheye.useColor4 = true;

         MyShaderProg backStitchedHorz = shaderList[shaderInt(shaders.backStitchedHorz)];
         backStitchedHorz.makeShader(kPathVertexRegular, bgVert, kPathBackground, bgFragCube.Replace("cube", "stitched-horz"));
         backStitchedHorz.useUVMatrix = true;
         backStitchedHorz.useCubeMatrix = true;
         backStitchedHorz.useColor4 = true;

         MyShaderProg backStitchedVert = shaderList[shaderInt(shaders.backStitchedVert)];
         backStitchedVert.makeShader(kPathVertexRegular, bgVert, kPathBackground, bgFragCube.Replace("cube", "stitched-vert"));
         backStitchedVert.useUVMatrix = true;
         backStitchedVert.useCubeMatrix = true;
         backStitchedVert.useColor4 = true;

         MyShaderProg backLongLat = shaderList[shaderInt(shaders.backLongLat)];
         backLongLat.makeShader(kPathVertexRegular, bgVert, kPathBackground, bgFragCube.Replace("cube", "long-lat"));
         backLongLat.useUVMatrix = true;
         backLongLat.useCubeMatrix = true;
         backLongLat.useColor4 = true;

         // The map-free lit programs set no flags, so they only receive matrices, lighting and
         // alpha from setUniforms.
         shaderList[shaderInt(shaders.noMaps)].makeShader(kPathVertexRegular, "vertex-normal.vgl.txt", kPathRegular, "no_maps.fgl.txt");

         shaderList[shaderInt(shaders.noMaps_specOnly)].makeShader(kPathVertexRegular, "vertex-normal.vgl.txt", kPathRegular, "no_maps-spec_only.fgl.txt");

         shaderList[shaderInt(shaders.noMaps_noSpec)].makeShader(kPathVertexRegular, "vertex-normal.vgl.txt", kPathRegular, "no_maps-no_spec.fgl.txt");

         MyShaderProg diffuse = shaderList[shaderInt(shaders.diffuse)];
         // Lit diffuse programs take the normal and texcoord vertex source and a UV matrix for
         // their texture coordinates.
         diffuse.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathRegular, "diffuse.fgl.txt");
         diffuse.useUVMatrix = true;

         MyShaderProg diffuse_emission = shaderList[shaderInt(shaders.diffuse_emission)];
         diffuse_emission.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathRegular, "diffuse-emission.fgl.txt");
         diffuse_emission.useUVMatrix = true;

         MyShaderProg diffuse_noSpec = shaderList[shaderInt(shaders.diffuse_noSpec)];
         diffuse_noSpec.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathRegular, "diffuse-no_spec.fgl.txt");
         diffuse_noSpec.useUVMatrix = true;

         MyShaderProg diffuse_noSpec_noNormalize = shaderList[shaderInt(shaders.diffuse_noSpec_noNormalize)];
         diffuse_noSpec_noNormalize.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathRegular, "diffuse-no_spec-no_normalize.fgl.txt");
         diffuse_noSpec_noNormalize.useUVMatrix = true;

         MyShaderProg diffuse_spec = shaderList[shaderInt(shaders.diffuse_spec)];
         diffuse_spec.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathRegular, "diffuse-spec.fgl.txt");
         diffuse_spec.useUVMatrix = true;

         MyShaderProg diffuse_spec_vecColor = shaderList[shaderInt(shaders.diffuse_spec_vecColor)];
         // This variant uses its own vertex source. chooseShader picks it when the mesh has a bone
         // weight buffer but useBones is false.
         diffuse_spec_vecColor.makeShader(kPathVertexRegular, "vec_color-vertex-normal-uv.vgl.txt", kPathRegular, "diffuse-spec-vec_color.fgl.txt");
         diffuse_spec_vecColor.useUVMatrix = true;

         MyShaderProg diffuse_normal = shaderList[shaderInt(shaders.diffuse_normal)];
         // Normal-mapped programs use the tangent vertex source and set useTangents, which matches
         // chooseShader only reading a normal map when the mesh has a tangent buffer.
         diffuse_normal.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-normal.fgl.txt");
         diffuse_normal.useTangents = true;
         diffuse_normal.useUVMatrix = true;

         MyShaderProg diffuse_normal_noSpec = shaderList[shaderInt(shaders.diffuse_normal_noSpec)];
         diffuse_normal_noSpec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-normal-no_spec.fgl.txt");
         diffuse_normal_noSpec.useTangents = true;
         diffuse_normal_noSpec.useUVMatrix = true;

         MyShaderProg diffuse_normal_spec = shaderList[shaderInt(shaders.diffuse_normal_spec)];
         diffuse_normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-normal-spec.fgl.txt");
         diffuse_normal_spec.useTangents = true;
         diffuse_normal_spec.useUVMatrix = true;

         MyShaderProg diffuse_normal_spec_shine = shaderList[shaderInt(shaders.diffuse_normal_spec_shine)];
         diffuse_normal_spec_shine.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-normal-spec-shine.fgl.txt");
         diffuse_normal_spec_shine.useTangents = true;
         diffuse_normal_spec_shine.useUVMatrix = true;

         MyShaderProg diffuse_emission_normal_spec = shaderList[shaderInt(shaders.diffuse_emission_normal_spec)];
         diffuse_emission_normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-emission-normal-spec.fgl.txt");
         diffuse_emission_normal_spec.useTangents = true;
         diffuse_emission_normal_spec.useUVMatrix = true;

         MyShaderProg diffuse_emission_normal_spec_shine = shaderList[shaderInt(shaders.diffuse_emission_normal_spec_shine)];
         diffuse_emission_normal_spec_shine.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-emission-normal-spec-shine.fgl.txt");
         diffuse_emission_normal_spec_shine.useTangents = true;
         diffuse_emission_normal_spec_shine.useUVMatrix = true;

         MyShaderProg diffuse_diffuse_normal_spec = shaderList[shaderInt(shaders.diffuse_diffuse_normal_spec)];
         diffuse_diffuse_normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-diffuse-normal-spec.fgl.txt");
         diffuse_diffuse_normal_spec.useTangents = true;
         diffuse_diffuse_normal_spec.useUVMatrix = true;

         MyShaderProg normal = shaderList[shaderInt(shaders.normal)];
         normal.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "normal.fgl.txt");
         normal.useTangents = true;
         normal.useUVMatrix = true;

         MyShaderProg normal_spec = shaderList[shaderInt(shaders.normal_spec)];
         normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "normal-spec.fgl.txt");
         normal_spec.useTangents = true;
         normal_spec.useUVMatrix = true;

         MyShaderProg normal_spec_shine = shaderList[shaderInt(shaders.normal_spec_shine)];
         normal_spec_shine.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "normal-spec-shine.fgl.txt");
         normal_spec_shine.useTangents = true;
         normal_spec_shine.useUVMatrix = true;

         MyShaderProg alpha_normal = shaderList[shaderInt(shaders.alpha_normal)];
         // These two come from the alpha fragment folder and are only chosen for the alphaOnly
         // request when a normal map is present.
         alpha_normal.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathAlpha, "alpha-normal.fgl.txt");
         alpha_normal.useTangents = true;
         alpha_normal.useUVMatrix = true;

         MyShaderProg alpha_normal_spec = shaderList[shaderInt(shaders.alpha_normal_spec)];
         alpha_normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathAlpha, "alpha-normal-spec.fgl.txt");
         alpha_normal_spec.useTangents = true;
         alpha_normal_spec.useUVMatrix = true;

         MyShaderProg reflect_noMaps = shaderList[shaderInt(shaders.reflect_noMaps)];
         // Reflecting programs set useCubeMatrix. With a non-zero materialReflect, setUniforms
         // then sends the cube matrix, the background colour, the reflect amount and the
         // brightness products.
         reflect_noMaps.makeShader(kPathVertexRegular, "vertex-normal.vgl.txt", kPathReflectCube, "reflect-no_maps.fgl.txt");
         reflect_noMaps.useCubeMatrix = true;

         MyShaderProg reflect_diffuse = shaderList[shaderInt(shaders.reflect_diffuse)];
         reflect_diffuse.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse.fgl.txt");
         reflect_diffuse.useUVMatrix = true;
         reflect_diffuse.useCubeMatrix = true;

         MyShaderProg reflect_diffuse_spec = shaderList[shaderInt(shaders.reflect_diffuse_spec)];
         reflect_diffuse_spec.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-spec.fgl.txt");
         reflect_diffuse_spec.useUVMatrix = true;
         reflect_diffuse_spec.useCubeMatrix = true;

         MyShaderProg reflect_diffuse_normal = shaderList[shaderInt(shaders.reflect_diffuse_normal)];
         reflect_diffuse_normal.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-normal.fgl.txt");
         reflect_diffuse_normal.useTangents = true;
         reflect_diffuse_normal.useUVMatrix = true;
         reflect_diffuse_normal.useCubeMatrix = true;

         MyShaderProg reflect_diffuse_normal_ratio = shaderList[shaderInt(shaders.reflect_diffuse_normal_ratio)];
         reflect_diffuse_normal_ratio.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-normal-ratio.fgl.txt");
         reflect_diffuse_normal_ratio.useTangents = true;
         reflect_diffuse_normal_ratio.useUVMatrix = true;
         reflect_diffuse_normal_ratio.useCubeMatrix = true;

         MyShaderProg reflect_diffuse_normal_spec = shaderList[shaderInt(shaders.reflect_diffuse_normal_spec)];
         reflect_diffuse_normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-normal-spec.fgl.txt");
         reflect_diffuse_normal_spec.useTangents = true;
         reflect_diffuse_normal_spec.useUVMatrix = true;
         reflect_diffuse_normal_spec.useCubeMatrix = true;

         MyShaderProg reflect_diffuse_normal_spec_shine = shaderList[shaderInt(shaders.reflect_diffuse_normal_spec_shine)];
         reflect_diffuse_normal_spec_shine.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-normal-spec-shine.fgl.txt");
         reflect_diffuse_normal_spec_shine.useTangents = true;
         reflect_diffuse_normal_spec_shine.useUVMatrix = true;
         reflect_diffuse_normal_spec_shine.useCubeMatrix = true;

         MyShaderProg reflect_normal = shaderList[shaderInt(shaders.reflect_normal)];
         reflect_normal.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-normal.fgl.txt");
         reflect_normal.useTangents = true;
         reflect_normal.useUVMatrix = true;
         reflect_normal.useCubeMatrix = true;

         MyShaderProg reflect_normal_spec = shaderList[shaderInt(shaders.reflect_normal_spec)];
         reflect_normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-normal-spec.fgl.txt");
         reflect_normal_spec.useTangents = true;
         reflect_normal_spec.useUVMatrix = true;
         reflect_normal_spec.useCubeMatrix = true;

         MyShaderProg reflect_normal_spec_shine = shaderList[shaderInt(shaders.reflect_normal_spec_shine)];
         reflect_normal_spec_shine.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-normal-spec-shine.fgl.txt");
         reflect_normal_spec_shine.useTangents = true;
         reflect_normal_spec_shine.useUVMatrix = true;
         reflect_normal_spec_shine.useCubeMatrix = true;

         MyShaderProg refract_noMaps = shaderList[shaderInt(shaders.refract_noMaps)];
         // Refracting programs add useRefract. setUniforms then sends the reciprocal of the
         // refractive index, the reflect amount, the background brightness times alpha, and the
         // raw diffuse colour.
         refract_noMaps.makeShader(kPathVertexRegular, "vertex-normal.vgl.txt", kPathRefract, "refract-no_maps.fgl.txt");
         refract_noMaps.useCubeMatrix = true;
         refract_noMaps.useRefract = true;

         MyShaderProg refract_diffuse = shaderList[shaderInt(shaders.refract_diffuse)];
         refract_diffuse.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathRefract, "refract-diffuse.fgl.txt");
         refract_diffuse.useUVMatrix = true;
         refract_diffuse.useCubeMatrix = true;
         refract_diffuse.useRefract = true;

         MyShaderProg refract_diffuse_spec = shaderList[shaderInt(shaders.refract_diffuse_spec)];
         refract_diffuse_spec.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathRefract, "refract-diffuse-spec.fgl.txt");
         refract_diffuse_spec.useUVMatrix = true;
         refract_diffuse_spec.useCubeMatrix = true;
         refract_diffuse_spec.useRefract = true;

         MyShaderProg refract_diffuse_normal = shaderList[shaderInt(shaders.refract_diffuse_normal)];
         refract_diffuse_normal.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-diffuse-normal.fgl.txt");
         refract_diffuse_normal.useTangents = true;
         refract_diffuse_normal.useUVMatrix = true;
         refract_diffuse_normal.useCubeMatrix = true;
         refract_diffuse_normal.useRefract = true;

         MyShaderProg refract_diffuse_normal_spec = shaderList[shaderInt(shaders.refract_diffuse_normal_spec)];
         refract_diffuse_normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-diffuse-normal-spec.fgl.txt");
         refract_diffuse_normal_spec.useTangents = true;
         refract_diffuse_normal_spec.useUVMatrix = true;
         refract_diffuse_normal_spec.useCubeMatrix = true;
         refract_diffuse_normal_spec.useRefract = true;

         MyShaderProg refract_diffuse_normal_spec_shine = shaderList[shaderInt(shaders.refract_diffuse_normal_spec_shine)];
         refract_diffuse_normal_spec_shine.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-diffuse-normal-spec-shine.fgl.txt");
         refract_diffuse_normal_spec_shine.useTangents = true;
         refract_diffuse_normal_spec_shine.useUVMatrix = true;
         refract_diffuse_normal_spec_shine.useCubeMatrix = true;
         refract_diffuse_normal_spec_shine.useRefract = true;

         MyShaderProg refract_normal = shaderList[shaderInt(shaders.refract_normal)];
         refract_normal.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-normal.fgl.txt");
         refract_normal.useTangents = true;
         refract_normal.useUVMatrix = true;
         refract_normal.useCubeMatrix = true;
         refract_normal.useRefract = true;

         MyShaderProg refract_normal_spec = shaderList[shaderInt(shaders.refract_normal_spec)];
         refract_normal_spec.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-normal-spec.fgl.txt");
         refract_normal_spec.useTangents = true;
         refract_normal_spec.useUVMatrix = true;
         refract_normal_spec.useCubeMatrix = true;
         refract_normal_spec.useRefract = true;

         MyShaderProg refract_normal_spec_shine = shaderList[shaderInt(shaders.refract_normal_spec_shine)];
         refract_normal_spec_shine.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-normal-spec-shine.fgl.txt");
         refract_normal_spec_shine.useTangents = true;
         refract_normal_spec_shine.useUVMatrix = true;
         refract_normal_spec_shine.useCubeMatrix = true;
         refract_normal_spec_shine.useRefract = true;

         MyShaderProg plasma_noLight = shaderList[shaderInt(shaders.plasma_noLight)];
         // Plasma programs set useTiming, so setUniforms sends the unscaled clock time. The
         // lightless variant also takes a colour through useColor4.
         plasma_noLight.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathPlasma, "plasma-no_light.fgl.txt");
         plasma_noLight.useTiming = true;
         plasma_noLight.useColor4 = true;

         MyShaderProg plasma_noMaps = shaderList[shaderInt(shaders.plasma_noMaps)];
         plasma_noMaps.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathPlasma, "plasma-no_maps.fgl.txt");
         plasma_noMaps.useUVMatrix = true;
         plasma_noMaps.useTiming = true;

         MyShaderProg plasma_solid = shaderList[shaderInt(shaders.plasma_solid)];
         plasma_solid.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathPlasma, "plasma-solid.fgl.txt");
         plasma_solid.useUVMatrix = true;
         plasma_solid.useTiming = true;

         MyShaderProg plasma_reflect = shaderList[shaderInt(shaders.plasma_reflect)];
         // The reflecting plasma variants receive one combined brightness times alpha times
         // reflect value instead of separate reflect and brightness values.
         plasma_reflect.makeShader(kPathVertexRegular, "reflect-vertex-normal-texcoord.vgl.txt", kPathPlasma, "plasma-reflect.fgl.txt");
         plasma_reflect.useUVMatrix = true;
         plasma_reflect.useCubeMatrix = true;
         plasma_reflect.useTiming = true;

         MyShaderProg plasma_reflect_diffuse = shaderList[shaderInt(shaders.plasma_reflect_diffuse)];
         plasma_reflect_diffuse.makeShader(kPathVertexRegular, "reflect-vertex-normal-texcoord.vgl.txt", kPathPlasma, "plasma-reflect-diffuse.fgl.txt");
         plasma_reflect_diffuse.useUVMatrix = true;
         plasma_reflect_diffuse.useCubeMatrix = true;
         plasma_reflect_diffuse.useTiming = true;

         MyShaderProg plasma_reflect_normal = shaderList[shaderInt(shaders.plasma_reflect_normal)];
         plasma_reflect_normal.makeShader(kPathVertexRegular, "vertex-normal-tangent-texcoord.vgl.txt", kPathPlasma, "plasma-reflect-normal.fgl.txt");
         plasma_reflect_normal.useTangents = true;
         plasma_reflect_normal.useUVMatrix = true;
         plasma_reflect_normal.useCubeMatrix = true;
         plasma_reflect_normal.useTiming = true;

         MyShaderProg smoke = shaderList[shaderInt(shaders.smoke)];
         // Smoke programs are timed, and setUniforms scales their clock by 0.16.
         smoke.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathCustom, "smoke.fgl.txt");
         smoke.useUVMatrix = true;
         smoke.useTiming = true;

         MyShaderProg smoke_solid = shaderList[shaderInt(shaders.smoke_solid)];
         smoke_solid.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathCustom, "smoke-solid.fgl.txt");
         smoke_solid.useUVMatrix = true;
         smoke_solid.useTiming = true;

         MyShaderProg noiseWave = shaderList[shaderInt(shaders.noiseWave)];
         noiseWave.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathCustom, "noise-wave.fgl.txt");
         noiseWave.useUVMatrix = true;
         noiseWave.useTiming = true;

         MyShaderProg drippingRain = shaderList[shaderInt(shaders.drippingRain)];
         // Dripping rain is timed and also refracting and cube-mapped, so it receives the
         // refraction uniforms as well. Its clock is scaled by 0.2.
         drippingRain.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathCustom, "dripping-rain.fgl.txt");
         drippingRain.useUVMatrix = true;
         drippingRain.useCubeMatrix = true;
         drippingRain.useRefract = true;
         drippingRain.useTiming = true;

         MyShaderProg translucent = shaderList[shaderInt(shaders.translucent)];
         translucent.makeShader(kPathVertexRegular, "vertex-normal-texcoord.vgl.txt", kPathCustom, "translucent-diffuse.fgl.txt");
         translucent.useUVMatrix = true;

         MyShaderProg laser = shaderList[shaderInt(shaders.laser)];
         // Laser programs use the normal-only vertex sources. setUniforms gives the two non-bone
         // laser programs the normal matrix but not the modelview matrix.
         laser.makeShader(kPathVertexRegular, "normal.vgl.txt", kPathCustom, "laser.fgl.txt");
         laser.useColor4 = true;

         MyShaderProg laser_texture = shaderList[shaderInt(shaders.laser_texture)];
         laser_texture.makeShader(kPathVertexRegular, "normal-texcoord.vgl.txt", kPathCustom, "laser-texture.fgl.txt");
         laser_texture.useUVMatrix = true;

         MyShaderProg explosion = shaderList[shaderInt(shaders.explosion)];
         explosion.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathCustom, "explosion.fgl.txt");
         explosion.useTiming = true;

         MyShaderProg fireball = shaderList[shaderInt(shaders.fireball)];
         fireball.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathCustom, "fireball.fgl.txt");
         fireball.useTiming = true;

         MyShaderProg greenFire = shaderList[shaderInt(shaders.greenFire)];
         greenFire.makeShader(kPathVertexRegular, "texcoord.vgl.txt", kPathCustom, "green-fire.fgl.txt");
         greenFire.useTiming = true;

         MyShaderProg ui_radialFade = shaderList[shaderInt(shaders.ui_radialFade)];
         // This is the only program that takes both its vertex and fragment sources from the
         // custom folders.
         ui_radialFade.makeShader(kPathVertexCustom, "ui-radial-fade.vgl.txt", kPathCustom, "ui-radial-fade.fgl.txt");
         ui_radialFade.useUVMatrix = true;

         MyShaderProg scale_texture = shaderList[shaderInt(shaders.scale_texture)];
         // This pairs the tinted texture fragment with a UV-matrix vertex source. makeReady swaps
         // a texture or color_texture choice to it when the material's UV matrix diagonal is not
         // 1.
         scale_texture.makeShader(kPathVertexRegular, "texcoord-matrix.vgl.txt", kPathNoLight, "no_light-color-texture.fgl.txt");
         scale_texture.useUVMatrix = true;
         scale_texture.useColor4 = true;

         // The expand programs use custom vertex sources. setUniforms sends the model's
         // shaderParameter1 to them as the expand amount.
         shaderList[shaderInt(shaders.expand_noMaps)].makeShader(kPathVertexCustom, "expand-vertex-normal.vgl.txt", kPathCustom, "translucent-no_maps.fgl.txt");

         MyShaderProg expand_reflect_noMaps = shaderList[shaderInt(shaders.expand_reflect_noMaps)];
         expand_reflect_noMaps.makeShader(kPathVertexCustom, "expand-reflect-vertex-normal.vgl.txt", kPathReflectCube, "reflect-no_maps.fgl.txt");
         expand_reflect_noMaps.useCubeMatrix = true;

         MyShaderProg bones_color = shaderList[shaderInt(shaders.bones_color)];
         // Programs with useBones take the skeleton's matrices, which setUniforms asks the
         // skeleton to send itself, together with the environment projection matrix.
         bones_color.makeShader(kPathVertexBones, "bones-plain.vgl.txt", kPathNoLight, "no_light-color.fgl.txt");
         bones_color.useBones = true;
         bones_color.useColor4 = true;

         MyShaderProg bones_texture = shaderList[shaderInt(shaders.bones_texture)];
         bones_texture.makeShader(kPathVertexBones, "bones-texcoord.vgl.txt", kPathNoLight, "no_light-texture.fgl.txt");
         bones_texture.useBones = true;

         MyShaderProg bones_color_texture = shaderList[shaderInt(shaders.bones_color_texture)];
         bones_color_texture.makeShader(kPathVertexBones, "bones-texcoord.vgl.txt", kPathNoLight, "no_light-color-texture.fgl.txt");
         bones_color_texture.useBones = true;
         bones_color_texture.useColor4 = true;

         MyShaderProg bones_noMaps = shaderList[shaderInt(shaders.bones_noMaps)];
         bones_noMaps.makeShader(kPathVertexBones, "bones-vertex-normal.vgl.txt", kPathRegular, "no_maps.fgl.txt");
         bones_noMaps.useBones = true;

         MyShaderProg bones_diffuse = shaderList[shaderInt(shaders.bones_diffuse)];
         bones_diffuse.makeShader(kPathVertexBones, "bones-vertex-normal-texcoord.vgl.txt", kPathRegular, "diffuse.fgl.txt");
         bones_diffuse.useBones = true;
         bones_diffuse.useUVMatrix = true;

         MyShaderProg bones_diffuse_spec = shaderList[shaderInt(shaders.bones_diffuse_spec)];
         bones_diffuse_spec.makeShader(kPathVertexBones, "bones-vertex-normal-texcoord.vgl.txt", kPathRegular, "diffuse-spec.fgl.txt");
         bones_diffuse_spec.useBones = true;
         bones_diffuse_spec.useUVMatrix = true;

         MyShaderProg bones_diffuse_normal = shaderList[shaderInt(shaders.bones_diffuse_normal)];
         bones_diffuse_normal.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-normal.fgl.txt");
         bones_diffuse_normal.useBones = true;
         bones_diffuse_normal.useTangents = true;
         bones_diffuse_normal.useUVMatrix = true;

         MyShaderProg bones_diffuse_normal_spec = shaderList[shaderInt(shaders.bones_diffuse_normal_spec)];
         bones_diffuse_normal_spec.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-normal-spec.fgl.txt");
         bones_diffuse_normal_spec.useBones = true;
         bones_diffuse_normal_spec.useTangents = true;
         bones_diffuse_normal_spec.useUVMatrix = true;

         MyShaderProg bones_diffuse_normal_spec_shine = shaderList[shaderInt(shaders.bones_diffuse_normal_spec_shine)];
         bones_diffuse_normal_spec_shine.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "diffuse-normal-spec-shine.fgl.txt");
         bones_diffuse_normal_spec_shine.useBones = true;
         bones_diffuse_normal_spec_shine.useTangents = true;
         bones_diffuse_normal_spec_shine.useUVMatrix = true;

         MyShaderProg bones_normal = shaderList[shaderInt(shaders.bones_normal)];
         bones_normal.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "normal.fgl.txt");
         bones_normal.useBones = true;
         bones_normal.useTangents = true;
         bones_normal.useUVMatrix = true;

         MyShaderProg bones_2uv_diffuse_spec = shaderList[shaderInt(shaders.bones_2uv_diffuse_spec)];
         // The two-UV variants are only chosen for the twoUV request on a boned mesh.
         bones_2uv_diffuse_spec.makeShader(kPathVertexBones, "2uv-bones-vertex-normal-texcoord.vgl.txt", kPathRegular, "2uv-diffuse-spec.fgl.txt");
         bones_2uv_diffuse_spec.useBones = true;
         bones_2uv_diffuse_spec.useUVMatrix = true;

         MyShaderProg bones_2uv_diffuse_normal_spec = shaderList[shaderInt(shaders.bones_2uv_diffuse_normal_spec)];
         bones_2uv_diffuse_normal_spec.makeShader(kPathVertexBones, "2uv-bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRegular, "2uv-diffuse-normal-spec.fgl.txt");
         bones_2uv_diffuse_normal_spec.useBones = true;
         bones_2uv_diffuse_normal_spec.useTangents = true;
         bones_2uv_diffuse_normal_spec.useUVMatrix = true;

         MyShaderProg bones_reflect_noMaps = shaderList[shaderInt(shaders.bones_reflect_noMaps)];
         bones_reflect_noMaps.makeShader(kPathVertexBones, "bones-vertex-normal.vgl.txt", kPathReflectCube, "reflect-no_maps.fgl.txt");
         bones_reflect_noMaps.useBones = true;
         bones_reflect_noMaps.useCubeMatrix = true;

         MyShaderProg bones_reflect_diffuse = shaderList[shaderInt(shaders.bones_reflect_diffuse)];
         bones_reflect_diffuse.makeShader(kPathVertexBones, "bones-vertex-normal-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse.fgl.txt");
         bones_reflect_diffuse.useBones = true;
         bones_reflect_diffuse.useUVMatrix = true;
         bones_reflect_diffuse.useCubeMatrix = true;

         MyShaderProg bones_reflect_diffuse_spec = shaderList[shaderInt(shaders.bones_reflect_diffuse_spec)];
         bones_reflect_diffuse_spec.makeShader(kPathVertexBones, "bones-vertex-normal-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-spec.fgl.txt");
         bones_reflect_diffuse_spec.useBones = true;
         bones_reflect_diffuse_spec.useUVMatrix = true;
         bones_reflect_diffuse_spec.useCubeMatrix = true;

         MyShaderProg bones_reflect_diffuse_normal = shaderList[shaderInt(shaders.bones_reflect_diffuse_normal)];
         bones_reflect_diffuse_normal.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-normal.fgl.txt");
         bones_reflect_diffuse_normal.useBones = true;
         bones_reflect_diffuse_normal.useTangents = true;
         bones_reflect_diffuse_normal.useUVMatrix = true;
         bones_reflect_diffuse_normal.useCubeMatrix = true;

         MyShaderProg bones_reflect_diffuse_normal_spec = shaderList[shaderInt(shaders.bones_reflect_diffuse_normal_spec)];
         bones_reflect_diffuse_normal_spec.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-normal-spec.fgl.txt");
         bones_reflect_diffuse_normal_spec.useBones = true;
         bones_reflect_diffuse_normal_spec.useTangents = true;
         bones_reflect_diffuse_normal_spec.useUVMatrix = true;
         bones_reflect_diffuse_normal_spec.useCubeMatrix = true;

         MyShaderProg bones_reflect_diffuse_normal_spec_shine = shaderList[shaderInt(shaders.bones_reflect_diffuse_normal_spec_shine)];
         bones_reflect_diffuse_normal_spec_shine.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-diffuse-normal-spec-shine.fgl.txt");
         bones_reflect_diffuse_normal_spec_shine.useBones = true;
         bones_reflect_diffuse_normal_spec_shine.useTangents = true;
         bones_reflect_diffuse_normal_spec_shine.useUVMatrix = true;
         bones_reflect_diffuse_normal_spec_shine.useCubeMatrix = true;

         MyShaderProg bones_reflect_normal = shaderList[shaderInt(shaders.bones_reflect_normal)];
         bones_reflect_normal.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-normal.fgl.txt");
         bones_reflect_normal.useBones = true;
         bones_reflect_normal.useTangents = true;
         bones_reflect_normal.useUVMatrix = true;
         bones_reflect_normal.useCubeMatrix = true;

         MyShaderProg bones_reflect_normal_spec = shaderList[shaderInt(shaders.bones_reflect_normal_spec)];
         bones_reflect_normal_spec.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathReflectCube, "reflect-normal-spec.fgl.txt");
         bones_reflect_normal_spec.useBones = true;
         bones_reflect_normal_spec.useTangents = true;
         bones_reflect_normal_spec.useUVMatrix = true;
         bones_reflect_normal_spec.useCubeMatrix = true;

         MyShaderProg bones_reflect_plasma = shaderList[shaderInt(shaders.bones_reflect_plasma)];
         bones_reflect_plasma.makeShader(kPathVertexBones, "bones-reflect-vertex-normal-texcoord.vgl.txt", kPathPlasma, "plasma-reflect.fgl.txt");
         bones_reflect_plasma.useBones = true;
         bones_reflect_plasma.useUVMatrix = true;
         bones_reflect_plasma.useCubeMatrix = true;
         bones_reflect_plasma.useTiming = true;

         MyShaderProg bones_reflect_plasma_normal = shaderList[shaderInt(shaders.bones_reflect_plasma_normal)];
         bones_reflect_plasma_normal.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathPlasma, "plasma-reflect-normal.fgl.txt");
         bones_reflect_plasma_normal.useBones = true;
         bones_reflect_plasma_normal.useTangents = true;
         bones_reflect_plasma_normal.useUVMatrix = true;
         bones_reflect_plasma_normal.useCubeMatrix = true;
         bones_reflect_plasma_normal.useTiming = true;

         MyShaderProg bones_refract_noMaps = shaderList[shaderInt(shaders.bones_refract_noMaps)];
         bones_refract_noMaps.makeShader(kPathVertexBones, "bones-vertex-normal.vgl.txt", kPathRefract, "refract-no_maps.fgl.txt");
         bones_refract_noMaps.useBones = true;
         bones_refract_noMaps.useCubeMatrix = true;
         bones_refract_noMaps.useRefract = true;

         MyShaderProg bones_refract_diffuse = shaderList[shaderInt(shaders.bones_refract_diffuse)];
         bones_refract_diffuse.makeShader(kPathVertexBones, "bones-vertex-normal-texcoord.vgl.txt", kPathRefract, "refract-diffuse.fgl.txt");
         bones_refract_diffuse.useBones = true;
         bones_refract_diffuse.useUVMatrix = true;
         bones_refract_diffuse.useCubeMatrix = true;
         bones_refract_diffuse.useRefract = true;

         MyShaderProg bones_refract_diffuse_spec = shaderList[shaderInt(shaders.bones_refract_diffuse_spec)];
         bones_refract_diffuse_spec.makeShader(kPathVertexBones, "bones-vertex-normal-texcoord.vgl.txt", kPathRefract, "refract-diffuse-spec.fgl.txt");
         bones_refract_diffuse_spec.useBones = true;
         bones_refract_diffuse_spec.useUVMatrix = true;
         bones_refract_diffuse_spec.useCubeMatrix = true;
         bones_refract_diffuse_spec.useRefract = true;

         MyShaderProg bones_refract_diffuse_normal = shaderList[shaderInt(shaders.bones_refract_diffuse_normal)];
         bones_refract_diffuse_normal.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-diffuse-normal.fgl.txt");
         bones_refract_diffuse_normal.useBones = true;
         bones_refract_diffuse_normal.useTangents = true;
         bones_refract_diffuse_normal.useUVMatrix = true;
         bones_refract_diffuse_normal.useCubeMatrix = true;
         bones_refract_diffuse_normal.useRefract = true;

         MyShaderProg bones_refract_diffuse_normal_spec = shaderList[shaderInt(shaders.bones_refract_diffuse_normal_spec)];
         bones_refract_diffuse_normal_spec.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-diffuse-normal-spec.fgl.txt");
         bones_refract_diffuse_normal_spec.useBones = true;
         bones_refract_diffuse_normal_spec.useTangents = true;
         bones_refract_diffuse_normal_spec.useUVMatrix = true;
         bones_refract_diffuse_normal_spec.useCubeMatrix = true;
         bones_refract_diffuse_normal_spec.useRefract = true;

         MyShaderProg bones_refract_normal = shaderList[shaderInt(shaders.bones_refract_normal)];
         bones_refract_normal.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-normal.fgl.txt");
         bones_refract_normal.useBones = true;
         bones_refract_normal.useTangents = true;
         bones_refract_normal.useUVMatrix = true;
         bones_refract_normal.useCubeMatrix = true;
         bones_refract_normal.useRefract = true;

         MyShaderProg bones_refract_normal_spec = shaderList[shaderInt(shaders.bones_refract_normal_spec)];
         bones_refract_normal_spec.makeShader(kPathVertexBones, "bones-vertex-normal-tangent-texcoord.vgl.txt", kPathRefract, "refract-normal-spec.fgl.txt");
         bones_refract_normal_spec.useBones = true;
         bones_refract_normal_spec.useTangents = true;
         bones_refract_normal_spec.useUVMatrix = true;
         bones_refract_normal_spec.useCubeMatrix = true;
         bones_refract_normal_spec.useRefract = true;

         // The one-bone programs set no useBones flag. setUniforms recognises them by enum and
         // sends a boneMatrix array built from the skeleton.
         shaderList[shaderInt(shaders.one_bone_noMaps)].makeShader(kPathVertexBones, "one-bone-vertex-normal.vgl.txt", kPathRegular, "no_maps.fgl.txt");

         shaderList[shaderInt(shaders.one_bone_noMaps_noLight)].makeShader(kPathVertexBones, "one-bone-plain.vgl.txt", kPathNoLight, "no_light-color.fgl.txt");

         shaderList[shaderInt(shaders.one_bone_diffuse)].makeShader(kPathVertexBones, "one-bone-vertex-normal-texcoord.vgl.txt", kPathRegular, "diffuse.fgl.txt");

         shaderList[shaderInt(shaders.one_bone_diffuse_noLight)].makeShader(kPathVertexBones, "one-bone-texcoord.vgl.txt", kPathNoLight, "no_light-texture.fgl.txt");

         MyShaderProg one_bone_laser = shaderList[shaderInt(shaders.one_bone_laser)];
         one_bone_laser.makeShader(kPathVertexBones, "one-bone-normal.vgl.txt", kPathCustom, "laser.fgl.txt");
         one_bone_laser.useColor4 = true;

         MyShaderProg bones_plasma_solid = shaderList[shaderInt(shaders.bones_plasma_solid)];
         bones_plasma_solid.makeShader(kPathVertexBones, "bones-vertex-normal-texcoord.vgl.txt", kPathPlasma, "plasma-solid.fgl.txt");
         bones_plasma_solid.useUVMatrix = true;
         bones_plasma_solid.useBones = true;
         bones_plasma_solid.useTiming = true;

         MyShaderProg bones_drippingRain = shaderList[shaderInt(shaders.bones_drippingRain)];
         bones_drippingRain.makeShader(kPathVertexBones, "bones-vertex-normal-texcoord.vgl.txt", kPathCustom, "dripping-rain.fgl.txt");
         bones_drippingRain.useUVMatrix = true;
         bones_drippingRain.useBones = true;
         bones_drippingRain.useCubeMatrix = true;
         bones_drippingRain.useRefract = true;
         bones_drippingRain.useTiming = true;

         MyShaderProg bones_laser = shaderList[shaderInt(shaders.bones_laser)];
         bones_laser.makeShader(kPathVertexBones, "bones-normal.vgl.txt", kPathCustom, "laser.fgl.txt");
         bones_laser.useBones = true;
         bones_laser.useColor4 = true;
      }

      /// <summary>
      /// Builds the table once. The flag is set before any work, so a repeated or reentrant call
      /// returns straight away. MyShaderProg.classInit runs first, before createShaders reads
      /// MyShaderProg.genericShaderNoLights and genericShaderLighting into the table.
      /// </summary>
      public static void classInit() {
         if (classIsInitialized) {
            return;
         }
         classIsInitialized = true;
         MyShaderProg.classInit();
         createShaders();
      }

      #endregion Static Methods

      #region Private Methods

      /// <summary>
      /// Maps the material's MathUV360 background type to one of the background programs. If the
      /// type matches none of these, useShader is left as chooseShader had it, which is none. The
      /// group then goes on to the unlit colour or texture choice further down chooseShader.
      /// </summary>
      private void setBackgroundShader(MdlMaterial theMat) {
         if (theMat.backgroundType == MathUV360.flat360) {
            useShader = shaders.backFlat360;
         }
         else if (theMat.backgroundType == MathUV360.equirectangular) {
            useShader = shaders.backEquirect;
         }
         else if (theMat.backgroundType == MathUV360.fisheye) {
            useShader = shaders.backFisheye;
         }
         else if (theMat.backgroundType == MathUV360.unstitchedHorz) {
            useShader = shaders.backStitchedHorz;
         }
         else if (theMat.backgroundType == MathUV360.unstitchedVert) {
            useShader = shaders.backStitchedVert;
         }
         else if (theMat.backgroundType == MathUV360.equiAngularCubemap) {
            useShader = shaders.backEACube;
         }
         else if (theMat.backgroundType == MathUV360.cubemap) {
            useShader = shaders.backCube;
         }
         else if (theMat.backgroundType == MathUV360.longLat) {
            // Long-lat is the only type that changes more than the shader. It forces blending,
            // stops using the shared background, and clears both background indices.
            useShader = shaders.backLongLat;
            useBlending = true;
            nonAlphaBlending = true;
            useActiveBackground = false;
            textureIndexBack2D = -1;
            textureIndexBack3D = -1;
         }
      }

      /// <summary>
      /// Re-reads the program for useShader and asks it to compile and link. For none,
      /// shaderProgram becomes null and nothing is compiled. Callers test programID afterwards to
      /// see whether the build worked.
      /// </summary>
      private void compileShader() {
         shaderProgram = shaderList[shaderInt(useShader)];
         if (useShader == shaders.none) {
            return;
         }
         shaderProgram.compileAndLink();
      }

      /// <summary>
      /// Picks a program for one group in three stages, compiling after each stage. First it clears
      /// all state, derives capability flags from the mesh buffers and the material, and collects
      /// only the textures that are actually loaded. Next it tries the special requests, refraction
      /// and background. Finally it runs the standard tree, split into unlit and lit. A program
      /// whose programID is Int32.MaxValue is treated as unusable, and the last fallback is one of
      /// the two generic programs with every texture dropped.
      /// </summary>
      private void chooseShader(CoreRender renderEngine, MdlSkeleton skeleton, MdlModel theModel, MdlGroup theGroup, bool shadowMode) {
         MdlMesh theMesh = theModel.meshArray[theGroup.meshIndex];
         MdlMaterial theMat = theModel.materialArray[theGroup.materialIndex];

         // Every selection starts from scratch, so no index or flag from the previous choice leaks
         // into this one.
         setNullShader();
         textureIndexBack3D = -1;
         textureIndexBack2D = -1;
         textureIndexDiffuse = -1;
         textureIndexEmission = -1;
         textureIndexSpecular = -1;
         textureIndexShininess = -1;
         textureIndexNormals = -1;

         useIndices = !theMesh.sequentialVertices;
         // For example, a skeleton with 20 bones on a mesh with a bone index buffer but no weight
         // buffer gives useBones false and useOneBone true. Without a skeleton, or with zero
         // bones, both are false whatever buffers the mesh has.
         useBones = skeleton != null && skeleton.numBones != 0 && theMesh.boneIndexBufferID != 0 && theMesh.boneWeightBufferID != 0;
         useOneBone = !useBones && skeleton != null && skeleton.numBones != 0 && theMesh.boneIndexBufferID != 0;
         // Shadow mode drops normals, which in turn turns off lighting and specular, so shadow
         // passes get the unlit programs.
         useNormals = !shadowMode && theMesh.normalBufferID != 0;
         useTexCoords = theMesh.uvBufferID != 0;
         useLighting = useNormals && !theMat.suppressLighting && !(theMat.shaderType == shaderRequest.background);
         useSpecular = useLighting && !(theMat.materialShininess == 0.0f);
         useOnlySpecular = false;
         // Only an alpha of exactly 1.0 avoids blending here. Later steps can still turn blending
         // on for textures with alpha or for effects.
         useBlending = !(theMat.materialAlpha == 1.0f);
         nonAlphaBlending = false;
         suppressDepth = theMat.suppressDepth;
         premultiplied = true;

         // A fully transparent material returns with useShader still none and every texture index
         // at -1. Since the choice stays none, the next makeReady call runs this method again.
         if (theMat.materialAlpha == 0.0f) {
            return;
         }

         // When the material has neither background map, the shared background's texture index
         // (which can itself be -1) is used and the cube matrix will come from the shared
         // background. Otherwise the material's own matrix is used.
         textureIndexBack3D = theMat.getTexture(MdlMaterial.MdlMapType.background3D);
         textureIndexBack2D = theMat.getTexture(MdlMaterial.MdlMapType.background2D);
         if (textureIndexBack3D < 0 && textureIndexBack2D < 0) {
            textureIndexBack3D = activeBackground.textureIndex;
            useActiveBackground = true;
         }
         else {
            useActiveBackground = false;
         }

         bool reflectOfBack = true;
         if (textureIndexBack3D >= 0) {
            reflectOfBack = true;
         }
         else if (textureIndexBack2D >= 0) {
            reflectOfBack = true;
         }
         else if (activeBackground.textureIndex >= 0) {
            reflectOfBack = true;
         }

         // Every surface map depends on texture coordinates. An index whose texture CoreTextures
         // cannot return is treated as absent, so a map that is still loading picks a simpler
         // shader until makeReady sees its ready count change.
         if (useTexCoords) {
            textureIndexDiffuse = theMat.getTexture(MdlMaterial.MdlMapType.diffuse);
            if (textureIndexDiffuse >= 0 && CoreTextures.getTexture(textureIndexDiffuse) == null) {
               textureIndexDiffuse = -1;
            }
            // A diffuse texture with alpha forces blending and takes its premultiplied state from
            // the texture. For example, an unpremultiplied texture makes setUniforms leave
            // materialAlpha out of matMult.
            if (textureIndexDiffuse >= 0 && CoreTextures.textureHasAlpha(textureIndexDiffuse)) {
               useBlending = true;
               nonAlphaBlending = true;
               premultiplied = CoreTextures.textureIsPremultiplied(textureIndexDiffuse);
            }

            textureIndexEmission = theMat.getTexture(MdlMaterial.MdlMapType.emission);
            if (textureIndexEmission >= 0 && CoreTextures.getTexture(textureIndexEmission) == null) {
               textureIndexEmission = -1;
            }
            // Normal maps are only read when the mesh carries tangents, which the normal-mapped
            // vertex sources need.
            if (theMesh.tangentBufferID != 0) {
               textureIndexNormals = theMat.getTexture(MdlMaterial.MdlMapType.normals);
               if (textureIndexNormals >= 0 && CoreTextures.getTexture(textureIndexNormals) == null) {
                  textureIndexNormals = -1;
               }
            }
            // Specular and shininess maps are only looked up when specular lighting is on, so a
            // shininess of 0 leaves both at -1.
            if (useSpecular) {
               textureIndexSpecular = theMat.getTexture(MdlMaterial.MdlMapType.specular);
               if (textureIndexSpecular >= 0 && CoreTextures.getTexture(textureIndexSpecular) == null) {
                  textureIndexSpecular = -1;
               }
               textureIndexShininess = theMat.getTexture(MdlMaterial.MdlMapType.shininess);
               if (textureIndexShininess >= 0 && CoreTextures.getTexture(textureIndexShininess) == null) {
                  textureIndexShininess = -1;
               }
            }
         }

         // This is the chain of special requests. The first branch whose request and preconditions
         // both hold wins. Branches that draw without lighting also clear the lighting flags. If
         // none match, useShader stays none and the standard tree below makes the choice.
         shaderRequest theShader = theMat.shaderType;

         // With both a diffuse and an emission map, the alpha variant is used and forced to blend.
         // With the diffuse map alone, plain blur keeps whatever blending was decided earlier.
         if (theShader == shaderRequest.blur && textureIndexDiffuse >= 0) {
            if (textureIndexEmission >= 0) {
               useShader = shaders.blurAlpha;
               useBlending = true;
               nonAlphaBlending = true;
            }
            else {
               useShader = shaders.blur;
            }
            useNormals = false;
            useLighting = false;
            useSpecular = false;
         }
         else if ((theShader == shaderRequest.blurRounded || theShader == shaderRequest.blurRoundStroke) && textureIndexDiffuse >= 0) {
            useShader = (theShader == shaderRequest.blurRounded ? shaders.blurRounded : shaders.blurRoundStroke);
            useBlending = true;
            nonAlphaBlending = true;
            useNormals = false;
            useLighting = false;
            useSpecular = false;
         }
         else if (theShader == shaderRequest.pixels && textureIndexDiffuse >= 0 && textureIndexEmission >= 0) {
            useShader = shaders.texturePixels;
            useNormals = false;
            useLighting = false;
            useSpecular = false;
            useBlending = false;
            nonAlphaBlending = false;
         }
         else if (theShader == shaderRequest.laser && useNormals) {
            if (useBones) {
               useShader = shaders.bones_laser;
            }
            else if (useOneBone) {
               useShader = shaders.one_bone_laser;
            }
            else if (textureIndexDiffuse >= 0) {
               useShader = shaders.laser_texture;
            }
            else {
               useShader = shaders.laser;
            }
            useLighting = false;
            useSpecular = false;
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.explosion && useTexCoords) {
            useShader = shaders.explosion;
            useNormals = false;
            useLighting = false;
            useSpecular = false;
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.fireball && useTexCoords) {
            useShader = shaders.fireball;
            useNormals = false;
            useLighting = false;
            useSpecular = false;
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.greenFire && useTexCoords) {
            useShader = shaders.greenFire;
            useNormals = false;
            useLighting = false;
            useSpecular = false;
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.plasmaNoLight && useTexCoords) {
            useShader = shaders.plasma_noLight;
            useNormals = false;
            useLighting = false;
            useSpecular = false;
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.uiRadialFade && textureIndexDiffuse >= 0) {
            useShader = shaders.ui_radialFade;
            useNormals = false;
            useLighting = false;
            useSpecular = false;
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.plasmaSolid && useTexCoords && useSpecular) {
            if (useBones) {
               useShader = shaders.bones_plasma_solid;
            }
            else {
               useShader = shaders.plasma_solid;
            }
         }
         else if (theShader == shaderRequest.plasma && useTexCoords && useSpecular) {
            // A reflecting plasma prefers the normal-mapped variant, then the boned one, then
            // diffuse, then plain. Without reflection, plasma_noMaps is used, and that one has no
            // bones variant.
            if (theMat.materialReflect != 0.0f && reflectOfBack) {
               if (textureIndexNormals >= 0) {
                  if (useBones) {
                     useShader = shaders.bones_reflect_plasma_normal;
                  }
                  else {
                     useShader = shaders.plasma_reflect_normal;
                  }
               }
               else if (useBones) {
                  useShader = shaders.bones_reflect_plasma;
               }
               else if (textureIndexDiffuse >= 0) {
                  useShader = shaders.plasma_reflect_diffuse;
               }
               else {
                  useShader = shaders.plasma_reflect;
               }
            }
            else {
               useShader = shaders.plasma_noMaps;
            }
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.drippingRain && useTexCoords && useSpecular && theMat.materialReflect != 0.0f && reflectOfBack) {
            useOnlySpecular = true;
            if (useBones) {
               useShader = shaders.bones_drippingRain;
            }
            else {
               useShader = shaders.drippingRain;
            }
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.smoke && useTexCoords && useSpecular) {
            useShader = shaders.smoke;
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.smokeSolid && useTexCoords && useSpecular) {
            useShader = shaders.smoke_solid;
            useBlending = true;
            nonAlphaBlending = true;
         }
         else if (theShader == shaderRequest.noiseWave && useTexCoords && useSpecular) {
            useShader = shaders.noiseWave;
         }
         else if (theShader == shaderRequest.expansion && useSpecular) {
            if (theMat.materialReflect != 0.0f && reflectOfBack) {
               useShader = shaders.expand_reflect_noMaps;
            }
            else {
               useShader = shaders.expand_noMaps;
            }
         }
         else if (theMat.materialRefractiveIndex != 0.0f && reflectOfBack) {
            if (textureIndexDiffuse >= 0 && !CoreTextures.textureHasAlpha(textureIndexDiffuse)) {
               textureIndexDiffuse = -1;
            }
            useOnlySpecular = true;
            if (useTexCoords && textureIndexDiffuse >= 0) {
               if (textureIndexNormals >= 0) {
                  if (textureIndexSpecular >= 0 && textureIndexShininess >= 0) {
                     useShader = shaders.refract_diffuse_normal_spec_shine;
                  }
                  else if (textureIndexSpecular >= 0) {
                     if (useBones) {
                        useShader = shaders.bones_refract_diffuse_normal_spec;
                     }
                     else {
                        useShader = shaders.refract_diffuse_normal_spec;
                     }
                  }
                  else if (useBones) {
                     useShader = shaders.bones_refract_diffuse_normal;
                  }
                  else {
                     useShader = shaders.refract_diffuse_normal;
                  }
               }
               else if (textureIndexSpecular >= 0) {
                  if (useBones) {
                     useShader = shaders.bones_refract_diffuse_spec;
                  }
                  else {
                     useShader = shaders.refract_diffuse_spec;
                  }
               }
               else if (useBones) {
                  useShader = shaders.bones_refract_diffuse;
               }
               else {
                  useShader = shaders.refract_diffuse;
               }
            }
            else if (useTexCoords && textureIndexNormals >= 0) {
               if (textureIndexSpecular >= 0 && textureIndexShininess >= 0) {
                  useShader = shaders.refract_normal_spec_shine;
               }
               else if (textureIndexSpecular >= 0) {
                  if (useBones) {
                     useShader = shaders.bones_refract_normal_spec;
                  }
                  else {
                     useShader = shaders.refract_normal_spec;
                  }
               }
               else if (useBones) {
                  useShader = shaders.bones_refract_normal;
               }
               else {
                  useShader = shaders.refract_normal;
               }
            }
            else {
               if (useBones) {
                  useShader = shaders.bones_refract_noMaps;
               }
               else {
                  useShader = shaders.refract_noMaps;
               }
               // With no map in use, texture coordinates are turned off, and the index clearing
               // after compilation then drops any emission, specular or shininess index that is
               // still set.
               useTexCoords = false;
            }
         }
         else if (theMat.shaderType == shaderRequest.background) {
            setBackgroundShader(theMat);
            useNormals = false;
            useLighting = false;
            useSpecular = false;
         }

         // If the special choice failed to build, the shader is cleared and selection carries on
         // into the standard tree below instead of returning.
         compileShader();
         if (useShader != shaders.none && shaderProgram.programID == Int32.MaxValue) {
            setNullShader();
         }

         // A successful special choice returns here. Texture indices are cleared when UVs are off,
         // so setUniforms does not send alphaMin for a texture that the shader cannot sample.
         if (useShader != shaders.none) {
            if (!useTexCoords) {
               textureIndexDiffuse = -1;
               textureIndexEmission = -1;
               textureIndexSpecular = -1;
               textureIndexShininess = -1;
               textureIndexNormals = -1;
            }
            compileShader();
            return;
         }

         // This is the unlit tree, reached with lighting off because of shadow mode, no normals,
         // suppressLighting or a background material. Every map except diffuse is dropped, so the
         // result is a colour, a texture, a tinted texture or a rounded rectangle.
         if (!useLighting) {
            useNormals = false;
            textureIndexBack3D = -1;
            textureIndexBack2D = -1;
            textureIndexEmission = -1;
            textureIndexSpecular = -1;
            textureIndexShininess = -1;
            textureIndexNormals = -1;
            if (textureIndexDiffuse >= 0) {
               // A diffuse colour other than pure white needs the tinted program. For example, (1,
               // 0.5, 0.5) picks color_texture, while (1, 1, 1) picks plain texture. The tinted
               // branch has no one-bone variant.
               if (theMat.materialDiffuse[0] != 1.0f || theMat.materialDiffuse[1] != 1.0f || theMat.materialDiffuse[2] != 1.0f) {
                  if (useBones) {
                     useShader = shaders.bones_color_texture;
                  }
                  else {
                     useShader = shaders.color_texture;
                  }
               }
               else if (useBones) {
                  useShader = shaders.bones_texture;
               }
               else if (useOneBone) {
                  useShader = shaders.one_bone_diffuse_noLight;
               }
               else {
                  useShader = shaders.texture;
               }
            }
            else {
               // The rounded requests are only honoured here, meaning unlit and with no diffuse
               // texture. Both of them force blending.
               if (theShader == shaderRequest.rounded) {
                  useShader = shaders.rounded;
                  useBlending = true;
                  nonAlphaBlending = true;
               }
               else if (theShader == shaderRequest.roundedStroke) {
                  useShader = shaders.roundedStroke;
                  useBlending = true;
                  nonAlphaBlending = true;
               }
               else {
                  useTexCoords = false;
                  if (useBones) {
                     useShader = shaders.bones_color;
                  }
                  else if (useOneBone) {
                     useShader = shaders.one_bone_noMaps_noLight;
                  }
                  else {
                     useShader = shaders.color;
                  }
               }
            }
            // If the unlit choice fails to build, the generic unlit program is used without
            // texture coordinates or a diffuse map.
            compileShader();
            if (useShader == shaders.none || shaderProgram.programID == Int32.MaxValue) {
               useShader = shaders.genericShaderNoLights;
               useTexCoords = false;
               textureIndexDiffuse = -1;
               compileShader();
            }
            return;
         } // if (!useLighting)

         // This is the lit tree with a diffuse map. It nests on normal map, then specular map,
         // then reflection, shininess map, emission map and request. Reflection takes priority
         // whenever specular is on, the material reflects and a background exists.
         if (textureIndexDiffuse >= 0) {
            if (textureIndexNormals >= 0) {
               if (textureIndexSpecular >= 0) {
                  if (useSpecular && theMat.materialReflect != 0.0f && reflectOfBack) {
                     if (textureIndexShininess >= 0) {
                        if (useBones) {
                           useShader = shaders.bones_reflect_diffuse_normal_spec_shine;
                        }
                        else {
                           useShader = shaders.reflect_diffuse_normal_spec_shine;
                        }
                     }
                     else if (useBones) {
                        useShader = shaders.bones_reflect_diffuse_normal_spec;
                     }
                     else {
                        useShader = shaders.reflect_diffuse_normal_spec;
                     }
                  }
                  else if (textureIndexShininess >= 0) {
                     // The emission-with-shine program has no bones variant, so an emission map
                     // takes priority over bones here.
                     if (textureIndexEmission >= 0) {
                        useShader = shaders.diffuse_emission_normal_spec_shine;
                     }
                     else if (useBones) {
                        useShader = shaders.bones_diffuse_normal_spec_shine;
                     }
                     else {
                        useShader = shaders.diffuse_normal_spec_shine;
                     }
                  }
                  else if (theShader == shaderRequest.alphaOnly) {
                     useShader = shaders.alpha_normal_spec;
                  }
                  else if (textureIndexEmission >= 0) {
                     // frontAndBackMap is only honoured with a normal map, a specular map and an
                     // emission map all present and no shininess map.
                     if (theShader == shaderRequest.frontAndBackMap) {
                        useShader = shaders.diffuse_diffuse_normal_spec;
                     }
                     else {
                        useShader = shaders.diffuse_emission_normal_spec;
                     }
                  }
                  else if (useBones) {
                     if (theShader == shaderRequest.twoUV) {
                        useShader = shaders.bones_2uv_diffuse_normal_spec;
                     }
                     else {
                        useShader = shaders.bones_diffuse_normal_spec;
                     }
                  }
                  else {
                     useShader = shaders.diffuse_normal_spec;
                  }
               }
               else if (useSpecular) {
                  if (theMat.materialReflect != 0.0f && reflectOfBack) {
                     if (theShader == shaderRequest.normalRatio) {
                        useShader = shaders.reflect_diffuse_normal_ratio;
                     }
                     else if (useBones) {
                        useShader = shaders.bones_reflect_diffuse_normal;
                     }
                     else {
                        useShader = shaders.reflect_diffuse_normal;
                     }
                  }
                  else if (theShader == shaderRequest.alphaOnly) {
                     useShader = shaders.alpha_normal;
                  }
                  else if (useBones) {
                     useShader = shaders.bones_diffuse_normal;
                  }
                  else {
                     useShader = shaders.diffuse_normal;
                  }
               }
               else {
                  // A normal map without specular lighting always ends on this one program, with
                  // no bones or reflection variants.
                  useShader = shaders.diffuse_normal_noSpec;
               }
            }
            else if (textureIndexSpecular >= 0) {
               if (useSpecular && theMat.materialReflect != 0.0f && reflectOfBack) {
                  if (useBones) {
                     useShader = shaders.bones_reflect_diffuse_spec;
                  }
                  else {
                     useShader = shaders.reflect_diffuse_spec;
                  }
               }
               else if (useBones) {
                  if (theShader == shaderRequest.twoUV) {
                     useShader = shaders.bones_2uv_diffuse_spec;
                  }
                  else {
                     useShader = shaders.bones_diffuse_spec;
                  }
               }
               else if (theMesh.boneWeightBufferID != 0) {
                  useShader = shaders.diffuse_spec_vecColor;
               }
               else {
                  useShader = shaders.diffuse_spec;
               }
            }
            else if (useSpecular && theMat.materialReflect != 0.0f && reflectOfBack) {
               if (useBones) {
                  useShader = shaders.bones_reflect_diffuse;
               }
               else {
                  useShader = shaders.reflect_diffuse;
               }
            }
            else if (useSpecular && theShader == shaderRequest.translucent) {
               useShader = shaders.translucent;
               useBlending = true;
               nonAlphaBlending = true;
            }
            else if (useSpecular && useBones) {
               useShader = shaders.bones_diffuse;
            }
            else if (useSpecular && useOneBone) {
               useShader = shaders.one_bone_diffuse;
            }
            else if (useSpecular) {
               if (textureIndexEmission >= 0) {
                  useShader = shaders.diffuse_emission;
               }
               else {
                  useShader = shaders.diffuse;
               }
            }
            else if (theMat.suppressInvertNormals) {
               useShader = shaders.diffuse_noSpec_noNormalize;
            }
            else {
               useShader = shaders.diffuse_noSpec;
            }
         }
         else if (theMat.materialReflect != 0.0f && reflectOfBack) {
            if (textureIndexNormals >= 0) {
               if (textureIndexSpecular >= 0) {
                  if (textureIndexShininess >= 0) {
                     useShader = shaders.reflect_normal_spec_shine;
                  }
                  else if (useBones) {
                     useShader = shaders.bones_reflect_normal_spec;
                  }
                  else {
                     useShader = shaders.reflect_normal_spec;
                  }
               }
               else if (useBones) {
                  useShader = shaders.bones_reflect_normal;
               }
               else {
                  useShader = shaders.reflect_normal;
               }
            }
            else if (useBones) {
               useTexCoords = false;
               useShader = shaders.bones_reflect_noMaps;
            }
            else {
               useTexCoords = false;
               useShader = shaders.reflect_noMaps;
            }
         }
         else if (textureIndexNormals >= 0 && useSpecular) {
            if (textureIndexShininess >= 0 && textureIndexSpecular >= 0) {
               useShader = shaders.normal_spec_shine;
            }
            else if (textureIndexSpecular >= 0) {
               useShader = shaders.normal_spec;
            }
            else if (useBones) {
               useShader = shaders.bones_normal;
            }
            else {
               useShader = shaders.normal;
            }
         }
         else {
            useTexCoords = false;
            if (useSpecular) {
               if (theShader == shaderRequest.specOnly) {
                  useOnlySpecular = true;
                  useBlending = true;    // Prevent use of FASTEST shaders (and shaders that don't create any change)
                  nonAlphaBlending = true;
                  useShader = shaders.noMaps_specOnly;
               }
               else if (useBones) {
                  useShader = shaders.bones_noMaps;
               }
               else if (useOneBone) {
                  useShader = shaders.one_bone_noMaps;
               }
               else {
                  useShader = shaders.noMaps;
               }
            }
            else {
               useShader = shaders.noMaps_noSpec;
            }
         }

         // This is the last resort. If the lit choice fails to build, the generic lit program is
         // used when lighting and normals are both on, and the generic unlit one otherwise. All
         // maps are dropped in both cases.
         compileShader();
         if (useShader == shaders.none || shaderProgram.programID == Int32.MaxValue) {
            if (useLighting && useNormals) {
               useShader = shaders.genericShaderLighting;
               useSpecular = true;
            }
            else {
               useShader = shaders.genericShaderNoLights;
               useLighting = false;
               useNormals = false;
            }
            useTexCoords = false;
            textureIndexBack3D = -1;
            textureIndexBack2D = -1;
            textureIndexDiffuse = -1;
            textureIndexEmission = -1;
            textureIndexNormals = -1;
            textureIndexSpecular = -1;
            textureIndexShininess = -1;
            compileShader();
         }
      }

      #endregion Private Methods

      #region Public Methods

      /// <summary>
      /// Only clears the choice. The program itself belongs to the shared static table and is left
      /// untouched.
      /// </summary>
      public void dispose() {
         useShader = shaders.none;
         shaderProgram = shaderList[shaderInt(useShader)];
      }

      // Something may have changed in a texture.
      public void setNullShader() {
         // Clearing the choice makes the next makeReady run chooseShader. setUniforms reads
         // shaderProgram's flags, so it needs a makeReady call after this.
         useShader = shaders.none;
         shaderProgram = shaderList[shaderInt(useShader)];
      }

      /// <summary>
      /// Call this before setUniforms for each draw. It detects changes that could alter the right
      /// program and clears the choice when it finds one. Then it either reselects through
      /// chooseShader or refreshes the existing program when its background changed. A generic
      /// fallback is never re-evaluated.
      /// </summary>
      public void makeReady(CoreRender renderEngine, MdlSkeleton skeleton, MdlModel theModel, MdlGroup theGroup, bool shadowMode) {
         if (useShader == shaders.genericShaderNoLights || useShader == shaders.genericShaderLighting) {
            return;
         }

         int val;
         MdlMesh theMesh = theModel.meshArray[theGroup.meshIndex];
         MdlMaterial theMat = theModel.materialArray[theGroup.materialIndex];

         // useBones holds the value left by the last chooseShader. For example, the first
         // selection for a boned mesh sets it true while previousBones is still false, so the next
         // call clears the shader once more and reselects with the recorded value in place.
         if (useBones != previousBones) {
            setNullShader();
         }
         previousBones = useBones;

         // Gaining or losing a UV or normal buffer forces a new selection, because both decide
         // which vertex source fits.
         if ((theMesh.uvBufferID != 0) != previousTexCoords) {
            setNullShader();
         }
         previousTexCoords = (theMesh.uvBufferID != 0);

         if ((theMesh.normalBufferID != 0) != previousNormals) {
            setNullShader();
         }
         previousNormals = (theMesh.normalBufferID != 0);

         // For example, an alpha of 0.5 blends whatever was chosen, and an alpha of 1.0 blends
         // only when the chosen path set nonAlphaBlending.
         useBlending = nonAlphaBlending || !(theMat.materialAlpha == 1.0f);

         // For example, moving reflect from 0.3 to 0.6 keeps the shader, while moving it from 0.3
         // to 0 forces a reselect because the reflect programs no longer apply. Refraction is
         // handled the same way.
         if ((theMat.materialReflect == 0.0f) != (previousReflect == 0.0f)) {
            setNullShader();
         }
         previousReflect = theMat.materialReflect;

         if ((theMat.materialRefractiveIndex == 0.0f) != (previousRefract == 0.0f)) {
            setNullShader();
         }
         previousRefract = theMat.materialRefractiveIndex;

         // Used to set the shader.
         val = theMat.getTexture(MdlMaterial.MdlMapType.background3D);
         // A background map triggers reselection when its ready count moved, or when the index
         // recorded by chooseShader differs from the material's map. The stored count is only
         // updated when a change is detected.
         if (val >= 0) {
            int rCount = CoreTextures.getReadyCount(val);
            if (rCount != previousReadyCountBack3D || textureIndexBack3D != val) {
               setNullShader();
               previousReadyCountBack3D = rCount;
            }
         }

         val = theMat.getTexture(MdlMaterial.MdlMapType.background2D);
         if (val >= 0) {
            int rCount = CoreTextures.getReadyCount(val);
            if (rCount != previousReadyCountBack2D || textureIndexBack2D != val) {
               setNullShader();
               previousReadyCountBack2D = rCount;
            }
         }

         // Used to set the shader.
         val = theMat.getTexture(MdlMaterial.MdlMapType.diffuse);
         // The same check is made for the diffuse map. A diffuse change is also the only point
         // where the texture's alpha can update the material.
         if (val >= 0) {
            int rCount = CoreTextures.getReadyCount(val);
            if (rCount != previousReadyCountDiffuse || textureIndexDiffuse != val) {
               setNullShader();
               previousReadyCountDiffuse = rCount;
               // Where translucent material is not explicitly flagged, set dynamically based on alpha values of lowest mipmap texels.
               // If translucency is detected, the culling status gets updated, which only happens a few times, and then (if necessary) the model has to be sorted each time before rendering.
               if (theMat.checkTextureForAlpha && CoreTextures.getState(val) == CoreTextures.textureState.readyToRender) {
                  // theMat belongs to the model's material array, so switching it to translucent
                  // culling and suppressed depth affects every group drawn with this material. The
                  // check is cleared once the texture is ready, whatever the result.
                  if (CoreTextures.textureHasAlpha(val)) {
                     theMat.culling = MdlMaterial.MdlCullType.translucent;
                     theMat.suppressDepth = true;
                  }
                  theMat.checkTextureForAlpha = false;  // Check once.
               }
            }
         }

         // Used to set the shader.
         val = theMat.getTexture(MdlMaterial.MdlMapType.emission);
         if (val >= 0) {
            int rCount = CoreTextures.getReadyCount(val);
            if (rCount != previousReadyCountEmission || textureIndexEmission != val) {
               setNullShader();
               previousReadyCountEmission = rCount;
            }
         }

         // Used to set the shader.
         val = theMat.getTexture(MdlMaterial.MdlMapType.specular);
         if (val >= 0) {
            int rCount = CoreTextures.getReadyCount(val);
            if (rCount != previousReadyCountSpecular || textureIndexSpecular != val) {
               setNullShader();
               previousReadyCountSpecular = rCount;
            }
         }

         // Used to set the shader.
         val = theMat.getTexture(MdlMaterial.MdlMapType.shininess);
         if (val >= 0) {
            int rCount = CoreTextures.getReadyCount(val);
            if (rCount != previousReadyCountShininess || textureIndexShininess != val) {
               setNullShader();
               previousReadyCountShininess = rCount;
            }
         }

         // Used to set the shader.
         val = theMat.getTexture(MdlMaterial.MdlMapType.normals);
         if (val >= 0) {
            int rCount = CoreTextures.getReadyCount(val);
            if (rCount != previousReadyCountNormals || textureIndexNormals != val) {
               setNullShader();
               previousReadyCountNormals = rCount;
            }
         }

         // The texture family is rechecked on every call, without a full reselect. Elements 0 and
         // 4 are the diagonal scale terms of the 3x3 UV matrix, so a matrix with element 0 equal
         // to 2 moves the choice to scale_texture.
         if (useShader == shaders.texture || useShader == shaders.color_texture || useShader == shaders.scale_texture) {
            if (theMat.uvMatrix.matrix[0] != 1 || theMat.uvMatrix.matrix[4] != 1) {
               useShader = shaders.scale_texture;  // "texcoord-matrix.vgl.txt", kPathNoLight, "no_light-color-texture.fgl.txt"
            }
            else if (theMat.materialDiffuse[0] != 1.0f || theMat.materialDiffuse[1] != 1.0f || theMat.materialDiffuse[2] != 1.0f) {
               useShader = shaders.color_texture;  // "texcoord.vgl.txt", kPathNoLight, "no_light-color-texture.fgl.txt"
            }
            else {
               useShader = shaders.texture;  // "texcoord.vgl.txt", kPathNoLight, "no_light-texture.fgl.txt"
            }
            shaderProgram = shaderList[shaderInt(useShader)];
            compileShader();
         }

         // A cleared choice is rebuilt here. Otherwise the current program is recompiled only when
         // it reports that the background changed.
         if (useShader == shaders.none) {
            chooseShader(renderEngine, skeleton, theModel, theGroup, shadowMode);
         }
         else {
            if (shaderProgram != null && shaderProgram.backgroundChanged) {
               compileShader();
            }
         }
      }

      /// <summary>
      /// Sends every uniform the chosen program needs, using its flags plus checks on specific enum
      /// members. makeReady must have run first so that shaderProgram is set. The camera and lights
      /// come from the render engine, and theSkeleton must be non-null for bone and one-bone
      /// programs.
      /// </summary>
      public void setUniforms(CoreRender renderEngine, MdlSkeleton theSkeleton, MdlModel theModel, MdlGroup theGroup, bool forStencil, bool mirrorMode) {
         CoreCamera theCam = renderEngine.activeCamera;
         CoreLighting theLights = renderEngine.activeLights;
         MdlMaterial theMat = theModel.materialArray[theGroup.materialIndex];
         // For example, a multiplier of 1 with an alpha of 0.5 and premultiplied set gives a
         // matMult of 0.5, so a diffuse red of 0.8 goes out as 0.4. Without premultiplied it would
         // go out as 0.8.
         float matMult = theMat.materialMultiplier;
         if (premultiplied) {
            matMult *= theMat.materialAlpha;
         }

         // Bone programs hand matrix upload to the skeleton and only set the projection matrix
         // here, so the modelview and normal matrices are not sent on this path.
         if (shaderProgram.useBones) {
            theSkeleton.sendMatricesToShader();
            shaderProgram.setVariableMatrix4(CoreShaderConst.CoreConstTypes.projMatrix, theCam.envProjectionMatrix);
         }
         else if (useShader == shaders.one_bone_noMaps || useShader == shaders.one_bone_noMaps_noLight || useShader == shaders.one_bone_diffuse || useShader == shaders.one_bone_diffuse_noLight || useShader == shaders.one_bone_laser) {
            shaderProgram.setVariableMatrix4Array(CoreShaderConst.CoreConstTypes.boneMatrix, theSkeleton);
            shaderProgram.setVariableMatrix4(CoreShaderConst.CoreConstTypes.projMatrix, theCam.envProjectionMatrix);
         }
         else {
            // When a skeleton is present but the program is not a bone program, the mesh's own
            // bone matrix temporarily replaces the camera modelview. For example, boneIndex 3
            // copies boneMatrix elements 48 to 63, and the push and pop restore the camera
            // afterwards.
            bool setBoneEach = (theSkeleton != null && !useBones && !useOneBone);
            if (setBoneEach) {
               int i = theModel.meshArray[theGroup.meshIndex].boneIndex * 16;
               theCam.push();
               for (int k = 0; k < 16; k++) {
                  theCam.envModelviewMatrix.matrix[k] = theSkeleton.boneMatrix[i + k];
               }
            }

            if (useNormals) {
               if (useShader != shaders.laser && useShader != shaders.laser_texture) {
                  shaderProgram.setVariableMatrix4(CoreShaderConst.CoreConstTypes.mvMatrix, theCam.envModelviewMatrix);
               }
               // The normal matrix is mirrored in mirror mode unless the material suppresses
               // normal inversion.
               shaderProgram.setVariableMatrix3(CoreShaderConst.CoreConstTypes.normalMatrix, theCam.createNormalMatrix(mirrorMode && !theMat.suppressInvertNormals), false);
            }
            shaderProgram.setVariableMatrix4(CoreShaderConst.CoreConstTypes.mvpMatrix, theCam.createMVPMatrix());

            if (setBoneEach) {
               theCam.pop();
            }
         }

         if (shaderProgram.useUVMatrix) {
            shaderProgram.setVariableMatrix3(CoreShaderConst.CoreConstTypes.uvMatrix, theMat.uvMatrix, false);
         }

         // The cube matrix source follows useActiveBackground, which chooseShader set from whether
         // the material has its own background map.
         if (shaderProgram.useCubeMatrix) {
            if (useActiveBackground) {
               shaderProgram.setVariableMatrix3(CoreShaderConst.CoreConstTypes.cubeMatrix, activeBackground.backgroundMatrix, false);
            }
            else {
               shaderProgram.setVariableMatrix3(CoreShaderConst.CoreConstTypes.cubeMatrix, theMat.backgroundMatrix, false);
            }
         }

         // Each background style is turned into a float code for the shader, and any style not
         // listed sends 0. Both styles and the mix amount travel in one vec3.
         if (useShader == shaders.backCube || useShader == shaders.backEACube || useShader == shaders.backFlat360 || useShader == shaders.backEquirect || useShader == shaders.backFisheye || useShader == shaders.backStitchedHorz || useShader == shaders.backStitchedVert || useShader == shaders.backLongLat) {
            float back3D;
            if (theMat.backgroundStyle == MathView360.tinyPlanet) {
               back3D = 1.0f;
            }
            else if (theMat.backgroundStyle == MathView360.fisheye) {
               back3D = 2.0f;
            }
            else if (theMat.backgroundStyle == MathView360.globe) {
               back3D = 4.0f;
            }
            else if (theMat.backgroundStyle == MathView360.elliptical) {
               back3D = 5.0f;
            }
            else if (theMat.backgroundStyle == MathView360.equirectangular) {
               back3D = 6.0f;
            }
            else {
               back3D = 0.0f;
            }

            float back3D2;
            if (theMat.backgroundStyle2 == MathView360.tinyPlanet) {
               back3D2 = 1.0f;
            }
            else if (theMat.backgroundStyle2 == MathView360.fisheye) {
               back3D2 = 2.0f;
            }
            else if (theMat.backgroundStyle2 == MathView360.globe) {
               back3D2 = 4.0f;
            }
            else if (theMat.backgroundStyle2 == MathView360.elliptical) {
               back3D2 = 5.0f;
            }
            else if (theMat.backgroundStyle2 == MathView360.equirectangular) {
               back3D2 = 6.0f;
            }
            else {
               back3D2 = 0.0f;
            }

            shaderProgram.setVariableVec3(CoreShaderConst.CoreConstTypes.customVal3, back3D, back3D2, (float)theMat.backgroundStyleMix);
         }
         if (useShader == shaders.backFlat360) {
            shaderProgram.setVariableVec2(CoreShaderConst.CoreConstTypes.customVal2, (float)theMat.customValue, (float)theMat.customValue2);
         }
         else if (useShader == shaders.backFisheye) {
            // customValue is in degrees and is halved after conversion. For example, 180 gives
            // about 1.5708.
            shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.customVal, (float)(theMat.customValue * MathUtils.kDegreesToRadian / 2.0));

            // Even though "2D" image, on the 360 side it has to be stretched to its widest.
            double scaleX, scaleY;
            // The 2D background texture may be absent. In that case theTex is null and both the
            // scale and the aspect correction stay at 1.
            MyTexture theTex = CoreTextures.getTexture(textureIndexBack2D);
            // The shorter side is scaled against the longer side. For a 2000x1000 texture, scaleX is
            // 0.5 and scaleY is 1.0. A missing texture is treated as square.
            if (theTex != null && theTex.specWidth != theTex.specHeight) {
               if (theTex.specWidth > theTex.specHeight) {
                  scaleX = (double)theTex.specHeight / (double)theTex.specWidth;
                  scaleY = 1.0;
               }
               else {
                  scaleX = 1.0;
                  scaleY = (double)theTex.specWidth / (double)theTex.specHeight;
               }
            }
            else {
               // Width == height.
               scaleX = 1.0;
               scaleY = 1.0;
            }

            // Adjust as required for visually squaring a non-square image.
            double aFix;
            // A non-zero customValue2 blends from no correction toward the diagonal length of the
            // aspect box. For a 2000x1000 texture, boxHeight is 1 and boxWidth is 2, and the square root is
            // about 2.236. With customValue2 at 0.5, aFix is about 1.618, so the values sent are
            // about (0.809, 1.618).
            if (theMat.customValue2 != 0.0 && theTex != null) {
               double boxHeight, boxWidth;
               if (theTex.specWidth < theTex.specHeight) {
                  boxHeight = (double)theTex.specHeight / (double)theTex.specWidth;
                  boxWidth = 1.0;
               }
               else {
                  boxHeight = 1.0;
                  boxWidth = (double)theTex.specWidth / (double)theTex.specHeight;
               }
               double boxDiagonal = Math.Sqrt(boxHeight*boxHeight + boxWidth*boxWidth);
               aFix = 1.0 + (boxDiagonal - 1.0) * theMat.customValue2;
            }
            else {
               aFix = 1.0;
            }

            shaderProgram.setVariableVec2(CoreShaderConst.CoreConstTypes.customVal2, (float)(scaleX * aFix), (float)(scaleY * aFix));
         }
         else if (useShader == shaders.backStitchedHorz || useShader == shaders.backStitchedVert) {
            // Unlike fisheye, the stitched angle is not halved. For example, 90 degrees gives
            // about 1.5708.
            shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.customVal, (float)(theMat.customValue * MathUtils.kDegreesToRadian));
         }

         // Background uniforms go only to cube-mapped programs that either refract or draw a
         // reflecting material. Non-reflecting plasma and background programs get none of them.
         if ((shaderProgram.useCubeMatrix && shaderProgram.useRefract) || (shaderProgram.useCubeMatrix && theMat.materialReflect != 0.0f)) {
            shaderProgram.setVariableVec3(CoreShaderConst.CoreConstTypes.backColor, activeBackground.color);
            float brightness = (float)activeBackground.brightness;
            float reflect = theMat.materialReflect;
            // Reflecting plasma programs get only the single product of brightness, alpha and
            // reflect.
            if (useShader == shaders.plasma_reflect || useShader == shaders.plasma_reflect_diffuse || useShader == shaders.plasma_reflect_normal || useShader == shaders.bones_reflect_plasma || useShader == shaders.bones_reflect_plasma_normal) {
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.backBrightAlphaReflect, brightness * theMat.materialAlpha * reflect);
            }
            else if (shaderProgram.useRefract) {
               // The refract uniform is the reciprocal of the material index. For example, an
               // index of 1.5 sends about 0.667.
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.refract, 1.0f / theMat.materialRefractiveIndex);
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.reflect, reflect);
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.backBrightAlpha, brightness * theMat.materialAlpha);
            }
            else {
               // Plain reflecting programs get reflect and brightness separately as well as their
               // product with alpha.
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.reflect, reflect);
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.backBrightness, brightness);
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.backBrightAlphaReflect, brightness * theMat.materialAlpha * reflect);
            }
         }

         if (useShader == shaders.expand_noMaps || useShader == shaders.expand_reflect_noMaps) {
            shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.expand, theModel.shaderParameter1);
         }

         // Timed effects run at different speeds. With a clock of 10, dripping rain and noise wave
         // receive 2.0, smoke receives 1.6, and every other timed program receives 10.
         if (shaderProgram.useTiming) {
            if (useShader == shaders.drippingRain || useShader == shaders.bones_drippingRain || useShader == shaders.noiseWave) {
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.time, (float)(renderEngine.clockTime * 0.2));
            }
            else if (useShader == shaders.smoke || useShader == shaders.smoke_solid) {
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.time, (float)(renderEngine.clockTime * 0.16));
            }
            else {
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.time, (float)renderEngine.clockTime);
            }
         }

         if (useLighting) {
            int theLightNum = theLights.lightShaderNum;
            // A refracting material with zero shininess has useOnlySpecular set but specular off,
            // so it is sent 0 lights while the light arrays are still uploaded.
            if (useOnlySpecular && !useSpecular) {
               shaderProgram.setVariableInt(CoreShaderConst.CoreConstTypes.numLights, 0);
            }
            else {
               shaderProgram.setVariableInt(CoreShaderConst.CoreConstTypes.numLights, theLightNum);
            }
            // Light positions, attenuation and spot values are sent for lightShaderNum lights,
            // whatever count was sent above.
            shaderProgram.setVariableVec3Array(CoreShaderConst.CoreConstTypes.lightPos, theLightNum, theLights.lightShaderPosition);
            shaderProgram.setVariableVec3Array(CoreShaderConst.CoreConstTypes.attenuation, theLightNum, theLights.lightShaderAttenuation);
            shaderProgram.setVariableFloatArray(CoreShaderConst.CoreConstTypes.spotCutoff, theLightNum, theLights.lightShaderSpotCosCutoff);
            shaderProgram.setVariableFloatArray(CoreShaderConst.CoreConstTypes.spotExponent, theLightNum, theLights.lightShaderSpotExponent);
            shaderProgram.setVariableVec3Array(CoreShaderConst.CoreConstTypes.spotDirection, theLightNum, theLights.lightShaderSpotDir);

            // Ambient and diffuse are skipped for only-specular programs, which keep whatever
            // ambient and diffuse values they last received.
            if (!useOnlySpecular) {
               lightShaderAmbient[0] = theLights.lightShaderAmbient[0] * theMat.materialAmbient[0] * matMult;
               lightShaderAmbient[1] = theLights.lightShaderAmbient[1] * theMat.materialAmbient[1] * matMult;
               lightShaderAmbient[2] = theLights.lightShaderAmbient[2] * theMat.materialAmbient[2] * matMult;

               // The three emission programs take emission as their own uniform. For all others it
               // is added to ambient. For example, a light ambient of 0.2 with a material ambient
               // of 1, an emission of 0.1 and a matMult of 1 sends 0.3.
               if (useShader == shaders.diffuse_emission || useShader == shaders.diffuse_emission_normal_spec || useShader == shaders.diffuse_emission_normal_spec_shine) {
                  lightShaderEmission[0] = theMat.materialEmission[0] * matMult;
                  lightShaderEmission[1] = theMat.materialEmission[1] * matMult;
                  lightShaderEmission[2] = theMat.materialEmission[2] * matMult;
                  shaderProgram.setVariableVec3(CoreShaderConst.CoreConstTypes.emission, lightShaderEmission);
               }
               else {
                  // Light emissions to ambient.
                  lightShaderAmbient[0] += theMat.materialEmission[0] * matMult;
                  lightShaderAmbient[1] += theMat.materialEmission[1] * matMult;
                  lightShaderAmbient[2] += theMat.materialEmission[2] * matMult;
               }
               shaderProgram.setVariableVec3(CoreShaderConst.CoreConstTypes.ambient, lightShaderAmbient);

               // Each light gets its diffuse colour times the material diffuse times matMult,
               // written as three consecutive floats into the shared scratch array.
               int diffuseIndex = 0;
               for (int i = 0; i < theLightNum; i++) {
                  lightShaderProduct[diffuseIndex] = theLights.lightShaderDiffuse[diffuseIndex] * theMat.materialDiffuse[0] * matMult;
                  lightShaderProduct[diffuseIndex + 1] = theLights.lightShaderDiffuse[diffuseIndex + 1] * theMat.materialDiffuse[1] * matMult;
                  lightShaderProduct[diffuseIndex + 2] = theLights.lightShaderDiffuse[diffuseIndex + 2] * theMat.materialDiffuse[2] * matMult;
                  diffuseIndex += 3;
               }
               shaderProgram.setVariableVec3Array(CoreShaderConst.CoreConstTypes.diffuse, theLightNum, lightShaderProduct);
            }

            // The scratch array is refilled with specular products after the diffuse ones have
            // been sent, so the order of these two blocks matters.
            if (useSpecular || useOnlySpecular) {
               int specularIndex = 0;
               for (int i = 0; i < theLightNum; i++) {
                  lightShaderProduct[specularIndex] = theLights.lightShaderSpecular[specularIndex] * theMat.materialSpecular[0] * matMult;
                  lightShaderProduct[specularIndex + 1] = theLights.lightShaderSpecular[specularIndex + 1] * theMat.materialSpecular[1] * matMult;
                  lightShaderProduct[specularIndex + 2] = theLights.lightShaderSpecular[specularIndex + 2] * theMat.materialSpecular[2] * matMult;
                  specularIndex += 3;
               }
               shaderProgram.setVariableVec3Array(CoreShaderConst.CoreConstTypes.specular, theLightNum, lightShaderProduct);
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.shininess, theMat.materialShininess);
            }
         }

         if (shaderProgram.useRefract) {
            // Refracting programs receive the diffuse colour as it is, not scaled by matMult.
            shaderProgram.setVariableVec3(CoreShaderConst.CoreConstTypes.color, theMat.materialDiffuse);
         }

         if (shaderProgram.useColor4) {
            // Colour programs get the RGB scaled by matMult and the raw material alpha, in a new
            // array on each call.
            float[] theColor4 = new float[4];
            theColor4[0] = theMat.materialDiffuse[0] * matMult;
            theColor4[1] = theMat.materialDiffuse[1] * matMult;
            theColor4[2] = theMat.materialDiffuse[2] * matMult;
            theColor4[3] = theMat.materialAlpha;
            shaderProgram.setVariableVec4(CoreShaderConst.CoreConstTypes.color, theColor4);
            if (useShader == shaders.color_texture || useShader == shaders.scale_texture || useShader == shaders.bones_color_texture) {
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.alphaMin, forStencil ? 0.5f : 0.001f);  // Partial reflect (maintain partial stencil)
            }
         }
         else if (useShader != shaders.texturePixels) {
            if (useShader != shaders.plasma_reflect && useShader != shaders.plasma_reflect_diffuse && useShader != shaders.plasma_reflect_normal && useShader != shaders.bones_reflect_plasma && useShader != shaders.bones_reflect_plasma_normal && useShader != shaders.diffuse_diffuse_normal_spec) {  // Has a separate (premultiplied) alpha value.
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.alpha, theMat.materialAlpha);
            }
            if (textureIndexDiffuse >= 0 && useShader != shaders.laser_texture && useShader != shaders.diffuse_diffuse_normal_spec && useShader != shaders.noiseWave) {
               shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.alphaMin, forStencil ? 0.5f : 0.001f);  // Partial reflect (maintain partial stencil)
            }
         }

         // The pixel program reuses the reflect and refract uniform slots for its two pixel
         // factors.
         if (useShader == shaders.texturePixels) {
            shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.reflect, pixelFactorX);
            shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.refract, pixelFactorY);
         }

         if (shaderProgram.useBlur) {
            shaderProgram.setVariableVec2(CoreShaderConst.CoreConstTypes.blurRadius, blurRadiusX, blurRadiusY);
         }

         // Round-corner programs get both radius pairs and the feather pair. Stroke sizes are
         // added only for the two stroke programs.
         if (shaderProgram.useRoundCorners) {
            shaderProgram.setVariableVec2(CoreShaderConst.CoreConstTypes.cornerRadius, cornerRadiusX1, cornerRadiusY1);
            shaderProgram.setVariableVec2(CoreShaderConst.CoreConstTypes.cornerRadius2, cornerRadiusX2, cornerRadiusY2);
            shaderProgram.setVariableVec2(CoreShaderConst.CoreConstTypes.cornerFeather, featherSize1, featherSize2);
         }

         if (useShader == shaders.blurRoundStroke || useShader == shaders.roundedStroke) {
            shaderProgram.setVariableVec2(CoreShaderConst.CoreConstTypes.strokeSize, strokeSize1, strokeSize2);
         }

         // Only the ratio variant of reflect diffuse normal uses the material's normal map ratio.
         if (useShader == shaders.reflect_diffuse_normal_ratio) {
            shaderProgram.setVariableFloat(CoreShaderConst.CoreConstTypes.normalRatio, theMat.materialNormalMapRatio);
         }
      }
      #endregion Public Methods

   } // End of class CoreShader
}
