/*
 * Builds an OpenGL ES 3.0 shader from source text. The source is written with older GLSL keywords
 * (attribute, varying, gl_FragColor, texture2D, textureCube) and is rewritten into "#version 300
 * es" form before it is compiled through OpenTK. classInit reads a set of shared fragment snippets
 * once into static strings. compile then loads a shader's text, redirects streaming-prefixed names
 * to the matching "cube-" shader with 2D background sampling, and pastes snippets over <marker>
 * tokens in fragment shaders. It then applies version and bone-array rewrites, compiles the text,
 * and records the result in shaderID, where 0 means not yet compiled. Call classInit before
 * compile, because markers expand to whatever the statics hold at that moment.
 */
using System;
using OpenTK.Graphics.ES30;

using Rendering.Model;

namespace Rendering.Platform {

   // This wraps around an OpenGL shader object.
   // Loads text, then parses for includes. Does not allow for editing.

   public class MyShader {

      /// <summary>
      /// Stored in shaderID when the source text is empty or compilation fails; because it is
      /// nonzero, later calls to compile return at once instead of retrying.
      /// </summary>
      public const int kShaderFailID = Int32.MaxValue;

      /// <summary>
      /// compile takes its vertex-specific rewrite path only for vertex; every other value goes
      /// through the fragment branches.
      /// </summary>
      public enum shaderTypes {vertex = 0, fragment = 1};


      /// <summary>
      /// Chooses which GL shader kind is created and which keyword rewrites are applied.
      /// </summary>
      public MyShader.shaderTypes shaderType;
      /// <summary>
      /// Folder below "[APP_DATA]\\"; the one-character value "-" instead means fileName holds the
      /// shader source itself.
      /// </summary>
      public string pathName;
      /// <summary>
      /// Must be set before compile, which calls StartsWith on it. compile may overwrite it with
      /// its "cube-" form, and that name stays in the field afterwards.
      /// </summary>
      public string fileName;
      /// <summary>
      /// Zero until compile runs, then either the GL shader name or kShaderFailID.
      /// </summary>
      public int shaderID;



      /// <summary>
      /// Leaves pathName and fileName null, so the caller fills them in before calling compile.
      /// </summary>
      public MyShader(MyShader.shaderTypes type) {
         this.shaderType = type;
         this.pathName = null;
         this.fileName = null;
         this.shaderID = 0;
      }


      /// <summary>
      /// Makes classInit run its file loads only once per process; later calls return immediately.
      /// </summary>
      private static bool classIsInitialized = false;
      /// <summary>
      /// Snippet texts pasted by compile over the &lt;marker&gt; of the same name; they stay null
      /// until classInit runs, and a null clip concatenates as empty text.
      /// </summary>
      private static string clipSampleBackground = null;
      private static string clipTexture2D360 = null;
      private static string clipTextureEquirect = null;
      private static string clipTextureFisheye = null;
      private static string clipTextureStitchedHorz = null;
      private static string clipTextureStitchedVert = null;
      private static string clipTextureEACube = null;
      private static string clipTextureLongLat = null;
      private static string clipSeamlessSample = null;
      private static string clipLight = null;
      private static string clipRefract = null;
      private static string clipReflect = null;
      private static string clipReflectDiffuseMap = null;
      private static string clipGlassReflection = null;
      /// <summary>
      /// Loads each snippet file "&lt;name&gt;.fgl.txt" from the includes folder. If the text is
      /// non-empty it becomes the clip; otherwise a built-in fallback is used, and each MyFile is
      /// disposed before the next one is created. The flag is set before any loading, so a load
      /// that throws leaves the class marked as initialized.
      /// </summary>
      public static void classInit() {
         if (MyShader.classIsInitialized) return;
         MyShader.classIsInitialized = true;
         // Every snippet lives in this one folder and shares the same suffix.
         string pathName  = "[APP_DATA]\\shaders_fragment\\includes";
         string postfixStr = ".fgl.txt";

         MyFile file = new MyFile(pathName, "include-sample-background" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipSampleBackground = file.fileText;
         } else {
            // The fallback is only a prototype with no body, so a shader that calls
            // sampleBackground must supply the definition elsewhere.
            MyShader.clipSampleBackground = 
               "vec3 sampleBackground(vec3 direction);";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-texture-2d-360" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipTexture2D360 = file.fileText;
         } else {
            // Fallback body samples the 2D texture with direction.xy; the other projection
            // fallbacks below follow the same pattern.
            MyShader.clipTexture2D360 = 
               "vec4 texture2D360(sampler2D theSampler, vec3 direction)" +
               "{ return texture2D(theSampler, direction.xy) }";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-texture-eac" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipTextureEACube = file.fileText;
         } else {
            MyShader.clipTextureEACube = 
               "vec4 textureEAC(sampler2D theSampler, vec3 direction)" +
               "{ return texture2D(theSampler, direction.xy) }";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-texture-fisheye" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipTextureFisheye = file.fileText;
         } else {
            MyShader.clipTextureFisheye = 
               "vec4 textureFisheye(sampler2D theSampler, vec3 direction)" +
               "{ return texture2D(theSampler, direction.xy) }";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-texture-stitched-horz" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipTextureStitchedHorz = file.fileText;
         } else {
            MyShader.clipTextureStitchedHorz = 
               "vec4 textureStitchedHorz(sampler2D theSampler, vec3 direction)" +
               "{ return texture2D(theSampler, direction.xy) }";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-texture-stitched-vert" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipTextureStitchedVert = file.fileText;
         } else {
            MyShader.clipTextureStitchedVert = 
               "vec4 textureStitchedVert(sampler2D theSampler, vec3 direction)" +
               "{ return texture2D(theSampler, direction.xy) }";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-texture-equirect" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipTextureEquirect = file.fileText;
         } else {
            MyShader.clipTextureEquirect = 
               "vec4 textureEquirect(sampler2D theSampler, vec3 direction)" +
               "{ return texture2D(theSampler, direction.xy) }";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-texture-long-lat" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipTextureLongLat = file.fileText;
         } else {
            // Takes no sampler, matching the one-argument call that compile produces for streaming
            // type 7, and returns a constant grey value.
            MyShader.clipTextureLongLat = 
               "vec4 textureLongLat(vec3 direction){ return vec4(0.25) }";
         }
         file.dispose();
         file = null;


         file = new MyFile(pathName, "include-seamless-sample" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipSeamlessSample = file.fileText;
         } else {
            // Unlike the other fallbacks this is a statement rather than a function, because its
            // marker is pasted inside a function body.
            MyShader.clipSeamlessSample = 
               "gl_FragColor = texture2D(samplerDiffuse, sampleUV) * uni_MatColor;";
         }
         file.dispose();
         file = null;


         file = new MyFile(pathName, "include-light" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipLight = file.fileText;
         } else {
            // An empty fallback means the <light> marker is simply removed from the shader text;
            // refract, reflect, reflectDiffuseMap and glassReflection behave the same way.
            MyShader.clipLight = "";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-refract" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipRefract = file.fileText;
         } else {
            MyShader.clipRefract = "";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-reflect" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipReflect = file.fileText;
         } else {
            MyShader.clipReflect = "";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-reflect-diffuse-map" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipReflectDiffuseMap = file.fileText;
         } else {
            MyShader.clipReflectDiffuseMap = "";
         }
         file.dispose();
         file = null;

         file = new MyFile(pathName, "include-glass-reflection" + postfixStr);
         file.loadTextFromFile();
         if (!file.textIsEmpty()) {
            MyShader.clipGlassReflection = file.fileText;
         } else {
            MyShader.clipGlassReflection = "";
         }
         file.dispose();
         file = null;
      }



      /// <summary>
      /// Compiles at most once: any nonzero shaderID, including kShaderFailID, returns at once. All
      /// rewriting happens on the loaded text in a fixed order: streaming rewrite, marker
      /// expansion, version conversion, bone resizing, then GL compilation.
      /// </summary>
      public void compile() {

         // If the shader is compiled, return.
         if (shaderID != 0) return;

         // Texture filters for background streaming.
         // Range is 1-7 for streaming type, else 0 for no streaming.
         int streamingType;
         // Each prefix is replaced with "cube-" and gives a streaming type 1 to 7. For example,
         // "equirect-sky.txt" becomes "cube-sky.txt" with type 2. Replace changes every occurrence
         // of the prefix, not only the leading one.
         if (fileName.StartsWith("2d-360-")) {
            fileName = fileName.Replace("2d-360-","cube-");
            streamingType = 1;
         } else if (fileName.StartsWith("equirect-")) {
            fileName = fileName.Replace("equirect-","cube-");
            streamingType = 2;
         } else if (fileName.StartsWith("fisheye-")) {
            fileName = fileName.Replace("fisheye-","cube-");
            streamingType = 3;
         } else if (fileName.StartsWith("stitched-horz-")) {
            fileName = fileName.Replace("stitched-horz-","cube-");
            streamingType = 4;
         } else if (fileName.StartsWith("stitched-vert-")) {
            fileName = fileName.Replace("stitched-vert-","cube-");
            streamingType = 5;
         } else if (fileName.StartsWith("eac-")) {
            fileName = fileName.Replace("eac-","cube-");
            streamingType = 6;
         } else if (fileName.StartsWith("long-lat-")) {
            fileName = fileName.Replace("long-lat-","cube-");
            streamingType = 7;
         } else {
            streamingType = 0;
         }
         
         // Else create a new shader.
         MyFile file;
         // The "-" path wraps the in-memory text in a MyFile so the rest of the method can treat
         // it like loaded text.
         if (this.pathName != null && this.pathName.Length == 1 && 
             this.pathName[0] == '-') {
            file = new MyFile(null, null);
            file.fileText = this.fileName;
         } else {
            file = new MyFile("[APP_DATA]\\" + pathName, fileName);
            file.loadTextFromFile();
         }
         // Empty text fails before any GL object is created.
         if (file.textIsEmpty()) {
            file.dispose();
            file = null;
            shaderID = kShaderFailID;
            return;
         }

         // Used twice: it is prepended to the text, and later it serves as the anchor where
         // extension lines are inserted.
         string versionPrefix = "#version 300 es";

         // Find the background sampler and convert it to a 2D sampler.
         // Also find the sampleBackground function and replace it.
         if (streamingType == 1) {
            // The cube sampler declaration becomes a 2D sampler, a <texture2D360> marker goes just
            // before main so the include pass pastes the function definition there, and
            // textureCube(samplerBackground, d) calls become texture2D360(samplerBackground2D, d).
            // Types 2 to 6 below differ only in the function name.
            file.fileText = 
               file.fileText
                  .Replace("samplerCube samplerBackground", 
                           "sampler2D samplerBackground2D")
                  .Replace("void main(void)", 
                           "<texture2D360>\n\nvoid main(void)")
                  .Replace("textureCube(samplerBackground,", 
                           "texture2D360(samplerBackground2D,");
         } else if (streamingType == 2) {
            file.fileText = 
               file.fileText
                  .Replace("samplerCube samplerBackground", 
                           "sampler2D samplerBackground2D")
                  .Replace("void main(void)", 
                           "<textureEquirect>\n\nvoid main(void)")
                  .Replace("textureCube(samplerBackground,", 
                           "textureEquirect(samplerBackground2D,");
         } else if (streamingType == 3) {
            file.fileText = 
               file.fileText
                  .Replace("samplerCube samplerBackground", 
                           "sampler2D samplerBackground2D")
                  .Replace("void main(void)", 
                           "<textureFisheye>\n\nvoid main(void)")
                  .Replace("textureCube(samplerBackground,", 
                           "textureFisheye(samplerBackground2D,");
         } else if (streamingType == 4) {
            file.fileText = 
               file.fileText
                  .Replace("samplerCube samplerBackground", 
                           "sampler2D samplerBackground2D")
                  .Replace("void main(void)", 
                           "<textureStitchedHorz>\n\nvoid main(void)")
                  .Replace("textureCube(samplerBackground,", 
                           "textureStitchedHorz(samplerBackground2D,");
         } else if (streamingType == 5) {
            file.fileText = 
               file.fileText
                  .Replace("samplerCube samplerBackground", 
                           "sampler2D samplerBackground2D")
                  .Replace("void main(void)", 
                           "<textureStitchedVert>\n\nvoid main(void)")
                  .Replace("textureCube(samplerBackground,", 
                           "textureStitchedVert(samplerBackground2D,");
         } else if (streamingType == 6) {
            file.fileText = 
               file.fileText
                  .Replace("samplerCube samplerBackground", 
                           "sampler2D samplerBackground2D")
                  .Replace("void main(void)", 
                           "<textureEAC>\n\nvoid main(void)")
                  .Replace("textureCube(samplerBackground,", 
                           "textureEAC(samplerBackground2D,");
         } else if (streamingType == 7) {
            // Long-lat removes the sampler declaration entirely and drops the sampler argument, so
            // textureCube(samplerBackground, d) becomes textureLongLat( d).
            file.fileText = 
               file.fileText
                  .Replace("samplerCube samplerBackground", "")
                  .Replace("void main(void)", 
                           "<textureLongLat>\n\nvoid main(void)")
                  .Replace("textureCube(samplerBackground,", 
                           "textureLongLat(");
         }

         // Look for include replacement markers.
         if (shaderType == MyShader.shaderTypes.fragment) {
            // Scans from the end backwards, with finalR tracking the nearest '>' to the right.
            // Replacing text only changes characters at or after index, so the positions still to
            // be visited stay valid. Pasted text lies to the right of the scan and is never
            // rescanned, so markers inside snippets are not expanded. Example "a<light>b": '>' at
            // 7 sets finalR, and the '<' at 1 followed by 'l' gives the marker Substring(2, 5) =
            // "light".
            int finalR = -1;
            int index = file.fileText.Length;
            while ((--index) >= 0) {

               // Get the index of the last '>'.
               if (file.fileText[index] == '>') {
                  finalR = index;
                  continue;
               }

               // Look for the first '<' that does not look like a comparison
               // Then see if there is a '>' after it to form a complete pair.
               if (file.fileText[index] == '<' && 
                     (file.fileText[index+1] >= 'a' &&
                      file.fileText[index+1] <= 'z') &&
                     finalR > index) {

                  // see if we need to replace it.
                  string marker = 
                     file.fileText.Substring(index + 1, finalR - index - 1);

                  // Markers match case-sensitively and must start with a lowercase letter. A '<'
                  // with any other name, such as a comparison followed by a later '>', is left in
                  // the text unchanged.
                  if (marker.Equals("sampleBackground")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipSampleBackground +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("texture2D360")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipTexture2D360 +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("textureEquirect")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipTextureEquirect +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("textureFisheye")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipTextureFisheye +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("textureStitchedHorz")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipTextureStitchedHorz +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("textureStitchedVert")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipTextureStitchedVert +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("textureEAC")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipTextureEACube +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("textureLongLat")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipTextureLongLat +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("seamlessSample")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipSeamlessSample +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("light")) {
                     // If the shader text already mentions reflectDir anywhere, the snippet is
                     // pasted as is. Otherwise its "vec3 reflectDir" declaration is commented out
                     // in the pasted copy.
                     if (file.fileText.Contains("reflectDir")) {
                        file.fileText = 
                           file.fileText.Substring(0, index) + 
                           MyShader.clipLight +
                           file.fileText.Substring(finalR + 1);
                     } else {
                        file.fileText = 
                           file.fileText.Substring(0, index) + 
                           MyShader.clipLight
                                   .Replace("vec3 reflectDir",
                                            "//vec3 reflectDir") +
                           file.fileText.Substring(finalR + 1);
                     }
                   
                  } else if (marker.Equals("refract")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipRefract +
                        file.fileText.Substring(finalR + 1);

                  } else if (marker.Equals("reflect")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipReflect +
                        file.fileText.Substring(finalR + 1);

                   } else if (marker.Equals("reflectDiffuseMap")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipReflectDiffuseMap +
                        file.fileText.Substring(finalR + 1);

                   } else if (marker.Equals("glassReflection")) {
                     file.fileText = 
                        file.fileText.Substring(0, index) + 
                        MyShader.clipGlassReflection +
                        file.fileText.Substring(finalR + 1);

                  }
               }
            } 
         }


         // Setup OpenGL names for the attributes and varyings.
         if (this.shaderType == shaderTypes.vertex) {
             // Prepends the version and precision lines, then swaps attribute and varying for in
             // and out. Both swaps match only at the start of a line after "\n"; the prepended
             // "\n\n" makes the original first line match too, but indented declarations are not
             // changed.
             file.fileText = 
                 versionPrefix + "\n\n" +
                 "precision highp float;\n\n" +
                 file.fileText;
             file.fileText = 
                 file.fileText.Replace("\nattribute ", "\nin ");
             file.fileText = 
                 file.fileText.Replace("\nvarying ", "\nout ");
             // GLSL ES 3.00 has built-in round and transpose functions, so same-named helpers in
             // the source are renamed to avoid clashing with them.
             if (file.fileText.Contains("#define round(")) {
                 file.fileText = 
                    file.fileText.Replace("#define round(",
                                          "#define myRound(");
             }
             if (file.fileText.Contains("mat3 transpose(")) {
                 file.fileText = 
                     file.fileText.Replace("mat3 transpose(",
                                                  " mat3 myTranspose(");
             }
             // A vec4 bone index input becomes ivec4, so the int(...) casts on its components are
             // removed to match. The declaration match needs a leading space, " vec4
             // in_bone_index".
             if (file.fileText.Contains("vec4 in_bone_index;")) {
                 file.fileText = 
                    file.fileText.Replace(" vec4 in_bone_index", 
                                          " ivec4 in_bone_index");
                 file.fileText = 
                    file.fileText.Replace("int(in_bone_index.x)", 
                                          "in_bone_index.x");
                 file.fileText = 
                    file.fileText.Replace("int(in_bone_index.y)", 
                                          "in_bone_index.y");
                 file.fileText = 
                    file.fileText.Replace("int(in_bone_index.z)", 
                                          "in_bone_index.z");
                 file.fileText = 
                    file.fileText.Replace("int(in_bone_index.w)", 
                                          "in_bone_index.w");
                 // The extension lines go directly after "#version 300 es" because the version
                 // line has to come first in the text.
                 if (MyRender.ext_ARB_uniform_buffer_object ||
                     MyRender.ext_NV_uniform_buffer_object) {
                    file.fileText = 
                       file.fileText.Replace(versionPrefix, 
                                             versionPrefix + 
"\n#extension GL_ARB_uniform_buffer_object : enable" +
"\n#extension GL_NV_uniform_buffer_object : enable");
                 }
                 // The bone array becomes a std140 uniform block. 240 * 128 = 30720, which is the
                 // size of 480 mat4s at 64 bytes each. Below that reported maximum the block keeps
                 // 240 matrices; otherwise it gets 480.
                 if (MyRender.getMaxUBOSize() < 240 * 128) {
                    file.fileText = 
                       file.fileText.Replace("uniform mat4 boneMatrix[240];", 
                                             "layout (std140) uniform bones { mat4 boneMatrix[240]; };");
                 } else {
                    file.fileText = 
                       file.fileText.Replace("uniform mat4 boneMatrix[240];", 
                                             "layout (std140) uniform bones { mat4 boneMatrix[480]; };");
                 }
             }
             // A scalar float bone index becomes int, and its int(...) cast is removed.
             if (file.fileText.Contains("float in_bone_index;")) {
                 file.fileText = 
                    file.fileText.Replace(" float in_bone_index", 
                                          " int in_bone_index");
                 file.fileText = 
                    file.fileText.Replace("int(in_bone_index)", 
                                          "in_bone_index");
             }

         } else {
             // The fragment output is declared as out_frag_color, because ES 3.00 has no
             // gl_FragColor. The prefix ends in "\n", so a varying on the original first line is
             // also converted to in.
             file.fileText = 
                versionPrefix + "\n" +
                "precision highp float;\n" +
                "out vec4 out_frag_color;\n" +
                file.fileText;
             file.fileText = 
                file.fileText.Replace("gl_FragColor", "out_frag_color");
             file.fileText = 
                file.fileText.Replace("\nvarying ", "\nin ");
             // The old sampler-specific calls map to the overloaded texture and textureLod.
             // "texture2D360(" is left alone, since its "texture2D" is followed by '3' rather than
             // '('.
             if (file.fileText.Contains("textureCube(")) {
                 file.fileText = 
                    file.fileText.Replace("textureCube(", "texture(");
             }
             if (file.fileText.Contains("texture2D(")) {
                 file.fileText = 
                    file.fileText.Replace("texture2D(", "texture(");
             }
             if (file.fileText.Contains("texture2DLod(")) {
                 file.fileText = 
                    file.fileText.Replace("texture2DLod(", "textureLod(");
             }
             if (file.fileText.Contains("textureCubeLod(")) {
                 file.fileText = 
                    file.fileText.Replace("textureCubeLod(", "textureLod(");
             }
         }

         // Scan and replace number of bones if needed.
         if (file.fileText.Contains("vec4 in_bone_index;")) {
            // After the vertex rewrite, "ivec4 in_bone_index;" still contains this search text, so
            // converted vertex shaders reach this step. Only a 480-entry array is resized; for
            // example, 320 bones turns boneMatrix[480] into boneMatrix[320].
            int numShaderBones = MdlSkeleton.getNumShaderBones();
            if (numShaderBones != 480) {
               file.fileText = 
                  file.fileText.Replace("mat4 boneMatrix[480]", 
                                        "mat4 boneMatrix[" + 
                                            numShaderBones.ToString() + 
                                            "]");
            }
         }

        // Create an OpenGL shader and compile it.
        // Fetch the info log and mark the shader as failed on errors.
         if (shaderType == MyShader.shaderTypes.vertex) {
            // The GL shader kind follows shaderType, matching the rewrite branch chosen above.
            this.shaderID = GL.CreateShader(ShaderType.VertexShader);
         } else {
            this.shaderID = GL.CreateShader(ShaderType.FragmentShader);
         }
         GL.ShaderSource(this.shaderID, file.fileText);
         GL.CompileShader(this.shaderID);
         int status = 0;
         // A CompileStatus other than 1 (GL true) marks the shader as failed. The info log is
         // fetched, and shaderID is then replaced by kShaderFailID.
         GL.GetShader(this.shaderID, ShaderParameter.CompileStatus, out status);
         if (status != 1) {
            string str = GL.GetShaderInfoLog(this.shaderID);
            this.shaderID = kShaderFailID;
         }

         // Release the text file to save memory.
         file.dispose();
         // Both the success and failure paths reach this point, so the loaded text is released
         // either way.
         file = null;
      }


   }
}
