namespace Rendering.Platform
{
	using System;

	using OpenTK;
	using OpenTK.Graphics;
	using OpenTK.Graphics.ES30;
	using OpenTK.Platform;

	using Rendering.Core;
	using Rendering.Mathe;
	using Rendering.Model;

	/// <summary>
	///     This class handles linking and activating a vertex and fragment shader.
	/// </summary>
	public class MyShaderProg
	{
		/// <summary>
		///     The identifying constant for attribute variables.
		/// </summary>
		public enum attrTypes
		{
			/// <summary>
			/// These values index kAttrNames and attrs in the same order. numEntries counts the
			/// real attributes.
			/// </summary>
			position = 0,
				normal = 1,
				tangent = 2,
				texcoord = 3,
				boneIndex = 4,
				boneWeight = 5,
				custom = 6,
				numEntries = 7
		}

		/// <summary>
		/// These values index samplerNames and samplerIDs in the same order. numEntries sits at the
		/// position of the terminating null.
		/// </summary>
		public enum textureTypes
		{
			diffuse = 0,
				emission = 1,
				normals = 2,
				specular = 3,
				shininess = 4,
				background3D = 5,
				background2D = 6,
				numEntries = 7
		}

		/// <summary>
		///     An array holding the shader attribute variables that all shader programs draw from.
		/// </summary>
		public static string[] kAttrNames =
		{
			"in_position",
			"in_normal",
			"in_tangent",
			"in_texcoord",
			"in_bone_index",
			"in_bone_weight",
			"in_custom",
			""
		};

		/// <summary>
		///     Value that specifies that the shader program failed to link. This is an <see name="int">int</see> constant instead
		///     of
		///     it's negative <see name="bool">bool</see> equivalent, because this value will be used to set the
		///     <see cref="programID">programID</see> variable, which is of type <see name="int">int</see>.
		/// </summary>
		public const int kProgramFailID = 0x7FFFFFFF;

		/// <summary>
		///     Shader program constructing colored polylines.
		/// </summary>
		public static MyShaderProg genericShaderNoLights = null;

		/// <summary>
		///     Shader program constructing points and lines with lighting and surfaces with lighting except texturing.
		/// </summary>
		public static MyShaderProg genericShaderLighting = null;

		/// <summary>
		///     Value which specifies whether environment-mapped backgrounds are the same as the previously-drawn background.
		/// </summary>
		public bool backgroundChanged;

		/// <summary>
		///     The identifying constant of the shader keeping track of the program this shader uses.
		/// </summary>
		public int programID;

		/// <summary>
		///     The identifying constant of the shader keeping track of the fragment shader this program uses.
		/// </summary>
		public int shaderFrag;

		/// <summary>
		///     The identifying constant of the shader keeping track of the vertex shader this program uses.
		/// </summary>
		public int shaderVert;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support blurring.
		/// </summary>
		public bool useBlur;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support bone animated surfaces.
		/// </summary>
		public bool useBones;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support colored points and lines.
		/// </summary>
		public bool useColor4;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support cube map texture coordinate
		///     transformations.
		/// </summary>
		public bool useCubeMatrix;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support MatrixModel surfaces.
		/// </summary>
		public bool useMMD;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support environment-mapped refractions.
		/// </summary>
		public bool useRefract;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support rounded panes.
		/// </summary>
		public bool useRoundCorners;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support animated textures.
		/// </summary>
		public bool useTiming;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support surface textures and outlines.
		/// </summary>
		public bool useUVMatrix;

		/// <summary>
		///     Value which specifies whether this shader has been initialized to support vertex tangent vectors.
		/// </summary>
		public bool useTangents;

		/// <summary>
		///     An array keeping track of all texture sampler identifying constants this shader uses.
		/// </summary>
		private static string[] samplerNames =
		{
			"samplerDiffuse",
			"samplerEmission",
			"samplerNormal",
			"samplerSpecular",
			"samplerShininess",
			"samplerBackground",
			"samplerBackground2D",
			null
		};

		/// <summary>
		///     Vertex shader for colored lines.
		/// </summary>
		private const string kGenericNoLightsVS =
		#region USED (one place) - translatable to GLSL

		"\r\nattribute vec3 in_position;\r\n" +
		"\r\n" +
		"uniform mat4 mvpMatrix;\r\n" +
		"\r\n" +
		"void main(void)\r\n" +
		"{\r\n" +
		"\tgl_Position = mvpMatrix * vec4(in_position, 1);\r\n" +
		"}\r\n"
		#endregion
		;

		/// <summary>
		///     Vertex shader generating lit surfaces.
		/// </summary>
		private const string kGenericLightingVS =
		#region USED (one place) - translatable to GLSL

		"\r\n" +
		"attribute vec3 in_position;\r\n" +
		"attribute vec3 in_normal;\r\n" +
		"\r\n" +
		"varying vec3 var_Vertex;\r\n" +
		"varying vec3 var_Normal;\r\n" +
		"\r\n" +
		"uniform mat3 normalMatrix;\r\n" +
		"uniform mat4 mvMatrix;\r\n" +
		"uniform mat4 mvpMatrix;\r\n" +
		"\r\n" +
		"void main(void)\r\n" +
		"{\r\n" +
		"\t// convert the position from vec3 to vec4\r\n" +
		"\tvec4 newPosition = vec4(in_position, 1);\r\n" +
		"\r\n" +
		"\t// apply matrix transforms\r\n" +
		"\tvar_Vertex = (mvMatrix * newPosition).xyz;\r\n" +
		"\tvar_Normal = normalize(normalMatrix * in_normal);\r\n" +
		"\tgl_Position = mvpMatrix * newPosition;\r\n" +
		"}\r\n"
		#endregion
		;

		/// <summary>
		///     Fragment shader for solid colored lines.
		/// </summary>
		private const string kGenericNoLightsFS =
		#region USED (one place) - translatable to GLSL

		"\r\n" +
		"// material attributes\r\n" +
		"uniform vec4 uni_MatColor;\r\n" +
		"\r\n" +
		"void main(void)\r\n" +
		"{\r\n" +
		"\tgl_FragColor = uni_MatColor;\r\n" +
		"}\r\n"
		#endregion
		;

		/// <summary>
		///     Fragment shader for surfaces with lighting.
		/// </summary>
		private const string kGenericLightingFS =
		#region USED (one place) - translatable to GLSL

		"\r\n" +
		"varying vec3 var_Vertex;\r\n" +
		"varying vec3 var_Normal;\r\n" +
		"\r\n" +
		"// lighting attributes (color values are the product of the light source and the material)\r\n" +
		"uniform int uni_NumLights;\r\n" +
		"uniform vec3 uni_LightAttenuation[8]; // {constant,linear,quadratic} attenuation\r\n" +
		"uniform vec3 uni_LightPosition[8];\r\n" +
		"uniform vec3 uni_LightDiffuse[8];\r\n" +
		"uniform vec3 uni_LightSpecular[8];\r\n" +
		"uniform vec3 uni_LightAmbient; // one global ambient light with no attenuation\r\n" +
		"\r\n" +
		"// spotlight attributes (0.0 for the exponent indicates no spotlight effect)\r\n" +
		"uniform float uni_SpotlightCosCutoff[8]; // cosine of the cutoff angle\r\n" +
		"uniform float uni_SpotlightExponent[8];\r\n" +
		"uniform vec3 uni_SpotlightDirection[8];\r\n" +
		"\r\n" +
		"// material attributes (lighting attributes are already multiplied into the light sources)\r\n" +
		"uniform float uni_MatShininess;\r\n" +
		"uniform float uni_MatAlpha;\r\n" +
		"\r\n" +
		"void main(void)\r\n" +
		"{\r\n" +
		"\t// we are in eye coordinates, so the eye position is {0,0,0}, meaning that the vertex\r\n" +
		"\t// (normalized) is also the eye direction, and the negative is the direction to the eye\r\n" +
		"\tvec3 dirToEye = normalize(-var_Vertex);\r\n" +
		"\r\n" +
		"\tvec3 colorFinal = uni_LightAmbient;\r\n" +
		"\tfor (int loop = 0; loop < uni_NumLights; loop++)\r\n" +
		"\t{\r\n" +
		"\t\tvec3 lightDir = normalize(uni_LightPosition[loop] - var_Vertex);\r\n" +
		"\t\tvec3 reflectDir = normalize(-reflect(lightDir, var_Normal));\r\n" +
		"\r\n" +
		"\t\t// determine the attenuation\r\n" +
		"\t\tfloat distance = length(uni_LightPosition[loop] - var_Vertex);\r\n" +
		"\t\tfloat attenuation = 1.0 / (\r\n" +
		"\t\t\tuni_LightAttenuation[loop].x + // constant\r\n" +
		"\t\t\tuni_LightAttenuation[loop].y * distance + // linear\r\n" +
		"\t\t\tuni_LightAttenuation[loop].z * distance * distance); // quadratic\r\n" +
		"\r\n" +
		"\t\t// apply spotlight effect\r\n" +
		"\t\tif (uni_SpotlightExponent[loop] != 0.0)\r\n" +
		"\t\t{\r\n" +
		"\t\t\tfloat spotEffect = dot(-lightDir, uni_SpotlightDirection[loop]);\r\n" +
		"\t\t\tif (spotEffect < uni_SpotlightCosCutoff[loop])\r\n" +
		"\t\t\t\tattenuation = 0.0;\r\n" +
		"\t\t\telse\r\n" +
		"\t\t\t\tattenuation *= pow(spotEffect, uni_SpotlightExponent[loop]);\r\n" +
		"\t\t}\r\n" +
		"\r\n" +
		"\t\t// apply diffuse and specular\r\n" +
		"\t\tif (uni_MatShininess == 0.0)\r\n" +
		"\t\t\tcolorFinal += attenuation * (\r\n" +
		"\t\t\t\tuni_LightDiffuse[loop] * max(dot(var_Normal, lightDir), 0.0));\r\n" +
		"\t\telse\r\n" +
		"\t\t\tcolorFinal += attenuation * (\r\n" +
		"\t\t\t\tuni_LightDiffuse[loop] * max(dot(var_Normal, lightDir), 0.0) +\r\n" +
		"\t\t\t\tuni_LightSpecular[loop] * pow(max(dot(reflectDir, dirToEye), 0.0), uni_MatShininess));\r\n" +
		"\t}\r\n" +
		"\r\n" +
		"\t// set the final color, adding in the alpha channel\r\n" +
		"\t// (no need to clamp the values; they will automatically clamp)\r\n" +
		"\t//gl_FragColor = clamp(vec4(colorFinal, uni_MatAlpha), 0.0, 1.0);\r\n" +
		"\tgl_FragColor = vec4(colorFinal, uni_MatAlpha);\r\n" +
		"}\r\n"
		#endregion
		;

		/// <summary>
		///     A Boolean value of whether this static class has been initialized.
		/// </summary>
		private static bool classIsInitialized = false;

		/// <summary>
		///     The identifying constant representing gl.BindBufferBase() for UBO_Bones.
		/// </summary>
		private const int kUboBindingBones = 0;

		/// <summary>
		///     The identifying constant for OpenGL NULL buffers.
		/// </summary>
		private const int kBufferNullID = 0;

		/// <summary>
		///     The identifying constant representing the buffer containing all bone matrixes. Note: if I ever *really* need mixed
		///     skeletons,
		///     I could try to write a piece of that buffer with the bone matrixes of a different mesh, but I will (probably) not
		///     worry about that
		///     unstably feature-ful implementation until later.
		/// </summary>
		private static int uboBufferBones = kBufferNullID;

		/// <summary>
		/// Attribute locations, indexed by attrTypes. There are 8 slots for 7 attributes.
		/// </summary>
		private int[] attrs = new int[8];

		/// <summary>
		///     An array holding all vertex and fragment shaders loaded or constructed in memory.
		/// </summary>
		private static MyShader[] shaderArray = null;

		/// <summary>
		///     The number of shaders currently stored in the array.
		/// </summary>
		private static int numShaders = 0;

		/// <summary>
		///     The capacity of the array that holds all vertex and fragment shaders.
		/// </summary>
		private static int arraySize = 0;

		/// <summary>
		///     An array holding the shader uniform variable locations.
		/// </summary>
		private int[] locations;

		/// <summary>
		///     An array holding the texture units assigned to the shader samplers.
		/// </summary>
		private int[] samplerIDs = new int[16];

		/// <summary>
		/// Scratch arrays reused on every matrix upload, so setting a matrix allocates nothing.
		/// </summary>
		private float[] array16 = new float[16];
		private float[] array9 = new float[9];

		/// <summary>
		///     Default constructor.
		/// </summary>
		public MyShaderProg()
		{
			// Call the static constructor, if this static class has never been instantiated.
			if (!classIsInitialized)
			{
				// The first instance triggers the static setup, including the two built-in
				// programs.
				classInit();
			}

			// Initialize the specified instance.
			shaderVert = -1;
			shaderFrag = -1;
			programID = 0;
			backgroundChanged = false;
			useBones = false;
			useTangents = false;
			useUVMatrix = false;
			useCubeMatrix = false;
			useMMD = false;
			useRefract = false;
			useTiming = false;
			useColor4 = false;
			useBlur = false;
			useRoundCorners = false;
			locations = null;
		}

		private static int getShader(MyShader.shaderTypes shaderType, string pathName, string fileName)
		{
			// Check whether the shader has already been stored in memory.
			for (int i = 0; i < numShaders; i++)
			{
				// A stored shader is reused only when the type, file name and path name all match.
				// Two null names count as equal, and names are compared with ordinal string
				// equality.
				bool same = shaderType == shaderArray[i].shaderType;
				if (same)
				{
					if (fileName == null && shaderArray[i].fileName == null)
					{
						same = true;
					}
					else if (fileName != null && shaderArray[i].fileName != null && fileName.Equals(shaderArray[i].fileName))
					{
						same = true;
					}
					else
					{
						same = false;
					}
				}
				if (same)
				{
					if (pathName == null && shaderArray[i].pathName == null)
					{
						same = true;
					}
					else if (pathName != null && shaderArray[i].pathName != null && pathName.Equals(shaderArray[i].pathName))
					{
						same = true;
					}
					else
					{
						same = false;
					}
				}
				if (same)
				{
					// Programs that use the same shader share one array entry, and therefore one
					// compiled shader.
					return i;
				}
			}

			// Check whether more space is needed in the array.
			if (numShaders == arraySize)
			{
				// Make a replacement array that is 16 larger.
				var temp = new MyShader[arraySize += 16];

				// Copy all the existing entries from the old array to the new array.
				for (int i = 0; i < numShaders; i++)
				{
					temp[i] = shaderArray[i];
					// Old slots are cleared as entries move to the new array.
					shaderArray[i] = null;
				}
				for (int i = numShaders; i < arraySize; i++)
				{
					temp[i] = null;
				}

				// Replace the old array with a new array.
				shaderArray = temp;
			}

			// Store the new shader in the array.
			shaderArray[numShaders] = new MyShader(shaderType);
			shaderArray[numShaders].pathName = pathName;
			shaderArray[numShaders].fileName = fileName;

			// This returns the index of the new entry and then counts it.
			return numShaders++;
		}

		//
		// Public static constructor.
		//

		/// <summary>
		///     Default static constructor. By convention, this is not called until a static method is first called.
		/// </summary>
		public static void classInit()
		{
			if (classIsInitialized)
			{
				return;
			}
			// The flag is set before the built-in programs are constructed. The constructor calls
			// classInit while the flag is false, so setting it later would recurse without end.
			classIsInitialized = true;

			// Initialize required classes.
			MyShader.classInit();

			// Initialize the static fields.
			uboBufferBones = kBufferNullID;
			numShaders = 0;
			arraySize = 0;
			shaderArray = null;

			genericShaderNoLights = new MyShaderProg();
			// The shader text is passed in the file-name slot with "-" as the path. getShader keys
			// on these strings, so the same source text reuses the same shader entry.
			genericShaderNoLights.makeShader("-", kGenericNoLightsVS, "-", kGenericNoLightsFS);
			// This is set after makeShader, because makeShader clears every use flag.
			genericShaderNoLights.useColor4 = true;

			genericShaderLighting = new MyShaderProg();
			genericShaderLighting.makeShader("-", kGenericLightingVS, "-", kGenericLightingFS);
		}

		public static void deleteUBO_All()
		{
			if (uboBufferBones != kBufferNullID)
			{
				// The uniform buffer target is unbound before the buffer is deleted.
				GL.BindBuffer(BufferTarget.UniformBuffer, kBufferNullID);
				GL.DeleteBuffer(uboBufferBones);
				uboBufferBones = kBufferNullID;
			}
		}

		/// <summary>
		///     Copy the array of all bone matrixes for all bones of all skeletons to a buffer, which is then sent to the GPU.
		/// </summary>
		public static void setUBO_Bones(float[] boneMatrixes, int numBones, int maxBones)
		{
			// The bone buffer is created once and shared by all programs. Later calls only
			// overwrite its contents.
			if (uboBufferBones == kBufferNullID)
			{
				// The new buffer starts zero-filled.
				var numBytes = new float[16 * maxBones];
				uboBufferBones = GL.GenBuffer();
				GL.BindBuffer(BufferTarget.UniformBuffer, uboBufferBones);
				// The size is in bytes: 16 floats per 4x4 matrix times 4 bytes per float, so
				// maxBones = 64 gives 4096 bytes. The buffer is sized only on this first call, so
				// numBones on any later call must not exceed the maxBones given here.
				GL.BufferData<float>(BufferTarget.UniformBuffer, (IntPtr) (16 * 4 * maxBones), numBytes, BufferUsageHint.DynamicDraw); // for glBindBufferBase
				// Binding point kUboBindingBones is the same point that compileAndLink attaches
				// each program's "bones" block to. Every program with useBones therefore reads
				// this one buffer.
				GL.BindBufferBase(BufferRangeTarget.UniformBuffer, kUboBindingBones, uboBufferBones);
			}
			GL.BindBuffer(BufferTarget.UniformBuffer, uboBufferBones);
			// Only the first numBones matrices are rewritten. Entries beyond that keep their
			// earlier contents, and numBones = 0 uploads nothing.
			GL.BufferSubData(BufferTarget.UniformBuffer, (IntPtr) 0, (IntPtr) (16 * 4 * numBones), boneMatrixes);
		}

		/// <summary>
		///     Initialize the specified instance.
		/// </summary>
		/// <param name="vertPathName">
		///     The path, including trailing slash, of a vertex shader, or <see langword="null" /> if
		///     <paramref name="vertFileName" /> is already the full pathname to the vertex shader.
		/// </param>
		/// <param name="vertFileName">The vertex shader file.</param>
		/// <param name="fragPathName">
		///     The path, including trailing slash, of a fragment shader, or <see langword="null" /> if
		///     <paramref name="fragFileName" /> is already the full pathname to the fragment shader.
		/// </param>
		/// <param name="fragFileName">The fragment shader file.</param>
		public void makeShader(string vertPathName, string vertFileName, string fragPathName, string fragFileName)
		{
			shaderVert = getShader(MyShader.shaderTypes.vertex, vertPathName, vertFileName);
			shaderFrag = getShader(MyShader.shaderTypes.fragment, fragPathName, fragFileName);
			// A programID of 0 marks the program as not yet built, so the next compileAndLink
			// creates it.
			programID = kBufferNullID;
			useBones = false;
			useTangents = false;
			useUVMatrix = false;
			useCubeMatrix = false;
			useMMD = false;
			useRefract = false;
			useTiming = false;
			useColor4 = false;
			useBlur = false;
			useRoundCorners = false;
		}

		/// <summary>
		///     Compile and link this shader as a shader program.
		/// </summary>
		public void compileAndLink()
		{
			// Check whether the program has already been loaded.
			if (programID != kBufferNullID)
			{
				return;
			}

			// Check whether the program failed to link.
			if (programID == kProgramFailID)
			{
				return;
			}

			// Compile both shaders, if this hasn't already happened.
			shaderArray[shaderVert].compile();
			shaderArray[shaderFrag].compile();
			// If either shader fails to compile, the program is marked failed without creating a
			// GL program object.
			if (shaderArray[shaderVert].shaderID == kProgramFailID || shaderArray[shaderFrag].shaderID == kProgramFailID)
			{
				programID = kProgramFailID;
				return;
			}

			// Create a new shader program, if one doesn't already exist. This only executes the first time this function
			// is called for this shader program, so the attached shaders may change but the program along with its
			// attribute and uniform variables and samplers will persist.
			if (programID == kBufferNullID)
			{
				programID = GL.CreateProgram();
			}

			// Attach the shaders to the shader program.
			GL.AttachShader(programID, shaderArray[shaderVert].shaderID);
			GL.AttachShader(programID, shaderArray[shaderFrag].shaderID);

			// Link the shader program.
			GL.LinkProgram(programID);
			// The link status is read back, because LinkProgram itself reports nothing.
			int result = 0;
			GL.GetProgram(programID, GetProgramParameterName.LinkStatus, out result);
			// A link status of 1 is GL_TRUE.
			if (result != 1)
			{
				string tempStr = GL.GetProgramInfoLog(programID);

				programID = kProgramFailID;
			}

			// Detach the shaders from the shader program.
			GL.DetachShader(programID, shaderArray[shaderFrag].shaderID);
			GL.DetachShader(programID, shaderArray[shaderVert].shaderID);

			// Stop execution if the shader program failed to link.
			if (programID == kProgramFailID)
			{
				return;
			}

			// Get the shader uniform variable locations.
			int kNumConstants = CoreShaderConst.typeToValue(CoreShaderConst.CoreConstTypes.numEntries);
			// The locations array is allocated on the first successful link and reused after that.
			// Its length is the number of core constants.
			if (locations == null)
			{
				locations = new int[kNumConstants];
			}
			for (int i = 0; i < kNumConstants; i++)
			{
				// Names that the program does not declare get -1, and every setter skips -1.
				locations[i] = GL.GetUniformLocation(programID, CoreShaderConst.kConstantNames[i]);
			}

			// Get the attribute locations.
			{
				// This fills attrs[0..6]. kAttrNames and attrs each hold one more slot than
				// numEntries.
				int num = (int)attrTypes.numEntries;
				for (int i = 0; i < num; i++)
				{
					attrs[i] = GL.GetAttribLocation(programID, kAttrNames[i]);
				}
			}

			// Get uniform block ID and link to a separate layout point. Even if batches of surfaces have completely
			// different skeletons, it's still only one shader program, and that makes them conceptually all one mesh.
			if (useBones)
			{
				int locationBlock = GL.GetUniformBlockIndex(programID, "bones");
				// useBones must be set after makeShader, which clears it, and before
				// compileAndLink. Otherwise the "bones" block is never connected to the shared
				// bone buffer.
				GL.UniformBlockBinding(programID, locationBlock, kUboBindingBones);
			}

			// Get sampler locations.

			// activate the shader program, so the samplers can be assigned to the texture units
			// (shader programs cannot have default sampler texture units)
			GL.UseProgram(programID);

			int samplerID = 0;
			// The null entry ends the loop. Texture units are numbered in order only for samplers
			// the program declares. For example, if only samplerDiffuse and samplerNormal exist,
			// diffuse gets unit 0, normals gets unit 1, and the others get -1.
			for (int i = 0; samplerNames[i] != null; i++)
			{
				// get texture sampler location
				int location = GL.GetUniformLocation(programID, samplerNames[i]);
				if (location != -1)
				{
					// assign texture sampler unit, and increase the count
					GL.Uniform1(location, samplerID);
					// The unit count advances only for samplers that exist, so units stay
					// contiguous from 0.
					samplerIDs[i] = samplerID++;
				}
				else
				{
					samplerIDs[i] = -1;
				}
			}

			// deactivate the shader program
			GL.UseProgram(kBufferNullID);
		}

		/// <summary>
		///     Dispose of the resources (other than memory) held by this instance.
		/// </summary>
		public void dispose()
		{
			// Release any loaded shader program.
			if (programID != kBufferNullID && programID != kProgramFailID)
			{
				// kProgramFailID is not a GL object, so it is never deleted. Shaders stay in the
				// static array for reuse by other programs; only this program's indices into that
				// array are dropped.
				GL.DeleteProgram(programID);
				programID = kBufferNullID;
			}

			// Release the shader references.
			shaderVert = -1;
			shaderFrag = -1;

			// Release any allocated arrays.
			if (locations != null)
			{
				locations = null;
			}
		}

		/// <summary>
		///     Get the OpenGL shader attribute reference.
		/// </summary>
		/// <param name="attrType">A value from the <see cref="attrTypes" /> enumeration.</param>
		/// <returns>The shader attribute index; or -1 if the attribute is not in the shader.</returns>
		public int getAttributeLocation(attrTypes attrType)
		{
			return attrs[(int)attrType];
		}

		/// <summary>
		///     Get the OpenGL shader uniform variable reference.
		/// </summary>
		/// <param name="constantType">A value from the CoreShaderConst.CoreConstTypes enumeration.</param>
		/// <returns>The shader uniform variable location; or -1 if the variable is not in the shader.</returns>
		public int getVariableLocation(CoreShaderConst.CoreConstTypes constantType)
		{
			// locations is null until a link succeeds, so every setter needs a successfully linked
			// program.
			return locations[CoreShaderConst.typeToValue(constantType)];
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="value">The value to bind to the variable.</param>
		public void setVariableBool(CoreShaderConst.CoreConstTypes target, bool value)
		{
			// Uniform setters write to the currently active program, so the caller must call
			// activate on this program first.
			int location = getVariableLocation(target);
			if (location != -1)
			{
				// The GLSL bool is set through its integer form: 1 for true, 0 for false.
				GL.Uniform1(location, value ? 1 : 0);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="value">The value to bind to the variable.</param>
		public void setVariableInt(CoreShaderConst.CoreConstTypes target, int value)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform1(location, value);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="numEntries">The number of entries in the array.</param>
		/// <param name="value">The value to bind to the variable.</param>
		public void setVariableIntArray(CoreShaderConst.CoreConstTypes target, int numEntries, int[] value)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				// numEntries counts array elements, and value must hold at least that many.
				GL.Uniform1(location, numEntries, value);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="value">The value to bind to the variable.</param>
		public void setVariableFloat(CoreShaderConst.CoreConstTypes target, float value)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform1(location, value);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="numEntries">The number of entries in the array.</param>
		/// <param name="value">The value to bind to the variable.</param>
		public void setVariableFloatArray(CoreShaderConst.CoreConstTypes target, int numEntries, float[] value)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				// numEntries counts floats here, one per array element.
				GL.Uniform1(location, numEntries, value);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="x">The x-component of the variable.</param>
		/// <param name="y">The y-component of the variable.</param>
		public void setVariableVec2(CoreShaderConst.CoreConstTypes target, float x, float y)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform2(location, x, y);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="vec2">The value to bind to the variable.</param>
		public void setVariableVec2(CoreShaderConst.CoreConstTypes target, MathVec2 vec2)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform2(location, (float)vec2.x, (float)vec2.y);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="vec2">The value to bind to the variable.</param>
		public void setVariableVec2(CoreShaderConst.CoreConstTypes target, float[] vec2)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform2(location, 1, vec2);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="x">The x-component of the variable.</param>
		/// <param name="y">The y-component of the variable.</param>
		/// <param name="z">The z-component of the variable.</param>
		public void setVariableVec3(CoreShaderConst.CoreConstTypes target, float x, float y, float z)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform3(location, x, y, z);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="vec3">The value to bind to the variable.</param>
		public void setVariableVec3(CoreShaderConst.CoreConstTypes target, MathVec3 vec3)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform3(location, (float)vec3.x, (float)vec3.y, (float)vec3.z);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="vec3">The value to bind to the variable.</param>
		public void setVariableVec3(CoreShaderConst.CoreConstTypes target, float[] vec3)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform3(location, 1, vec3);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="numEntries">The number of entries in the array.</param>
		/// <param name="vec3">The value to bind to the variable.</param>
		public void setVariableVec3Array(CoreShaderConst.CoreConstTypes target, int numEntries, float[] vec3)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				// numEntries counts vec3 elements, so vec3 must hold 3 * numEntries floats.
				GL.Uniform3(location, numEntries, vec3);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="x">The x-component of the variable.</param>
		/// <param name="y">The y-component of the variable.</param>
		/// <param name="z">The z-component of the variable.</param>
		/// <param name="w">The w-component of the variable.</param>
		public void setVariableVec4(CoreShaderConst.CoreConstTypes target, float x, float y, float z, float w)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform4(location, x, y, z, w);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="vec4">The value to bind to the variable.</param>
		public void setVariableVec4(CoreShaderConst.CoreConstTypes target, MathVec4 vec4)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform4(location, (float)vec4.x, (float)vec4.y, (float)vec4.z, (float)vec4.w);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="vec4">The value to bind to the variable.</param>
		public void setVariableVec4(CoreShaderConst.CoreConstTypes target, float[] vec4)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				GL.Uniform4(location, 1, vec4);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="numEntries">The number of entries in the array.</param>
		/// <param name="vec4">The value to bind to the variable.</param>
		public void setVariableVec4Array(CoreShaderConst.CoreConstTypes target, int numEntries, float[] vec4)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				// numEntries counts vec4 elements, so vec4 must hold 4 * numEntries floats.
				GL.Uniform4(location, numEntries, vec4);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="matrix">The value to bind to the variable.</param>
		/// <param name="flipY">OpenGL uses a default orientation, while other platforms do not.</param>
		public void setVariableMatrix3(CoreShaderConst.CoreConstTypes target, MathMat3 matrix, bool flipY)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				for (int i = 0; i < 9; i++)
				{
					// The matrix values are narrowed to float for the GL upload.
					array9[i] = (float) matrix.matrix[i];
				}
				if (flipY)
				{
					// The nine steps turn each second-row entry a into c - a, where c is the
					// third-row entry of the same column: -(a - 0.5c) + 0.5c = c - a. The array
					// goes to OpenGL column-major, so indices 1, 4 and 7 form the y row and 2, 5
					// and 8 the w row, which makes the output y equal to w - y. For w = 1 this
					// mirrors y about 0.5; for example, a = 0.2 with c = 1 becomes 0.8.
					array9[1] = array9[1] - 0.5f * array9[2];
					array9[4] = array9[4] - 0.5f * array9[5];
					array9[7] = array9[7] - 0.5f * array9[8];
					array9[1] = -array9[1];
					array9[4] = -array9[4];
					array9[7] = -array9[7];
					array9[1] = array9[1] + 0.5f * array9[2];
					array9[4] = array9[4] + 0.5f * array9[5];
					array9[7] = array9[7] + 0.5f * array9[8];
				}
				// The transpose flag is false, so array9 is read column-major.
				GL.UniformMatrix3(location, 1, false, array9);
			}
		}

		public void setVariableMatrix3Array(CoreShaderConst.CoreConstTypes target, int numEntries, float[] matrixArray)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				// numEntries counts 3x3 matrices, so matrixArray must hold 9 * numEntries floats.
				GL.UniformMatrix3(location, numEntries, false, matrixArray);
			}
		}

		/// <summary>
		///     Set the OpenGL shader uniform variable value, if the variable exists.
		/// </summary>
		/// <param name="target">A value from the <see cref="CoreShaderConst.CoreConstTypes" /> enumeration.</param>
		/// <param name="matrix">The value to bind to the variable.</param>
		public void setVariableMatrix4(CoreShaderConst.CoreConstTypes target, MathMat4 matrix)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				for (int i = 0; i < 16; i++)
				{
					array16[i] = (float)matrix.matrix[i];
				}
				GL.UniformMatrix4(location, 1, false, array16);
			}
		}

		public void setVariableMatrix4Array(CoreShaderConst.CoreConstTypes target, int numEntries, float[] matrixArray)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				// numEntries counts 4x4 matrices, so matrixArray must hold 16 * numEntries floats.
				GL.UniformMatrix4(location, numEntries, false, matrixArray);
			}
		}

		public void setVariableMatrix4Array(CoreShaderConst.CoreConstTypes target, MdlSkeleton skeleton)
		{
			int location = getVariableLocation(target);
			if (location != -1)
			{
				// This reads skeleton.numBones matrices of 16 floats each from boneMatrix.
				GL.UniformMatrix4(location, skeleton.numBones, false, skeleton.boneMatrix);
			}
		}

		/// <summary>
		///     Get the OpenGL shader variable reference.
		/// </summary>
		/// <param name="whichTexture">
		///     A value from the <see name="MyShaderProg.textureTypes" /> enumeration; or a custom
		///     identifier.
		/// </param>
		/// <returns>The shader index, or -1 if it's not in the shader.</returns>
		public int getSamplerID(textureTypes whichTexture)
		{
			// The entry is -1 when the program declares no such sampler. Values are texture unit
			// numbers assigned during compileAndLink.
			return samplerIDs[(int)whichTexture];
		}

		/// <summary>
		///     Activate this shader program.
		/// </summary>
		public void activate()
		{
			// While programID is still 0, this binds no program.
			if (programID != kProgramFailID)
			{
				GL.UseProgram(programID);
			}
		}

		/// <summary>
		///     Deactivate the shader currently in use.
		/// </summary>
		public static void deactivate()
		{
			// Binding program 0 leaves no program active.
			GL.UseProgram(kBufferNullID);
		}

		/// <summary>
		///     Report whether this shader program is ready to use.
		/// </summary>
		/// <returns></returns>
		public bool isGood()
		{
			// This is also true before compileAndLink runs, while programID is still 0.
			return programID != kProgramFailID;
		}
	}
}
