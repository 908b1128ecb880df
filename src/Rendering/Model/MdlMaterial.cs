/*
 * Holds one mesh material: colors, scalar lighting values, culling and suppression flags,
 * background settings, and seven texture slots that store indexes into the shared CoreTextures
 * table, with -1 marking an empty slot. Every index a slot takes comes with a register call, and
 * every index it drops gets an unregister call. A setter that registers a texture which is neither
 * ready nor failed raises a waiting flag, and isWaitingForTextures later re-polls the slots and
 * clears that flag once all of them are settled. fileWrite and fileRead turn the material into and
 * out of a tagged block, skip values that match the constructor defaults, and store texture paths
 * relative to the model's file path. copyMaterial and newCopy duplicate the settings and share the
 * texture indexes, but they do not copy the shader.
 */
using System;
using Rendering.FileIO;
using Rendering.Mathe;
using Rendering.Core;

/*
	A material that can be attached to a mesh.

	It uses 7 texture maps: diffuse, emission, specular, shininess, normals, background3D and background2D.
	Each texture is registered with CoreTextures, and the material tracks whether any of them are still loading.

	Colors are stored as ambient, diffuse, specular and emission, along with shininess, alpha, multiplier,
	reflection and refractive index values.

	Backgrounds can be 2D 360 images (flat360 or fisheye) or cube maps, with a background matrix applied.
	Background2D images ending in .spa or .sph are treated as fisheye.
*/

namespace Rendering.Model
{
	/// <summary>
	/// Within this class, texture registrations are given back only when a slot is replaced or
	/// cleared, and dispose does that for all seven slots.
	/// </summary>
	public class MdlMaterial
	{
		//---------- CLASS ---------

		public static bool beginLoadingDefault = true;

		/// <summary>
		/// Each two-letter tag is turned into an int once, when the class loads; fileWrite emits
		/// these same ints and fileRead compares against them, so changing a string stops blocks
		/// written with the old string from being read.
		/// </summary>
		private static  int kTagTextureDiffuse		= FileReader.tagToInt("td");
		private static  int kTagTextureEmission		= FileReader.tagToInt("te");
		private static	int kTagTextureSpecular		= FileReader.tagToInt("ts");
		private static	int kTagTextureShininess	= FileReader.tagToInt("tx");
		private static	int kTagTextureNormals		= FileReader.tagToInt("tn");
		private static	int kTagTextureBack3D		= FileReader.tagToInt("t3");
		private static	int kTagTextureBack2D		= FileReader.tagToInt("t2");

		/// <summary>
		/// The color tags carry three-float arrays that are read into and written from the RGB
		/// arrays below.
		/// </summary>
		private static	int kTagColorAmbient		= FileReader.tagToInt("ca");
		private static	int kTagColorDiffuse		= FileReader.tagToInt("cd");
		private static	int kTagColorSpecular		= FileReader.tagToInt("cs");
		private static	int kTagColorEmission		= FileReader.tagToInt("ce");

		/// <summary>
		/// These tags carry single floats; fileWrite emits each one only when its value differs
		/// from the constructor default.
		/// </summary>
		private static  int kTagShininess			= FileReader.tagToInt("se");
		private static	int kTagAlpha				= FileReader.tagToInt("al");
		private static  int kTagMultiplier			= FileReader.tagToInt("mu");
		private static  int kTagReflect				= FileReader.tagToInt("re");
		private static  int kTagRefractiveIndex		= FileReader.tagToInt("ri");

		/// <summary>
		/// Culling carries an int; the other four are bare flag tags whose presence alone means the
		/// flag is on, since fileWrite emits them with no value.
		/// </summary>
		private static  int kTagCulling				= FileReader.tagToInt("cu");
		private static  int kTagSuppressAlpha		= FileReader.tagToInt("sa");
		private static  int kTagSuppressDepth		= FileReader.tagToInt("sd");
		private static  int kTagSuppressLighting	= FileReader.tagToInt("sl");
		private static  int kTagTextureNoRepeat		= FileReader.tagToInt("nr");

		/// <summary>
		/// Carries a nine-float matrix and is written only when the background matrix is not the
		/// identity.
		/// </summary>
		private static	int kTagBackgroundMatrix	= FileReader.tagToInt("bm");
		
		
		/// <summary>
		/// Illumination model codes; within this class materialIllumination is only defaulted and
		/// copied, and no file tag writes or reads it.
		/// </summary>
		public enum mdlIllum
		{
			colorOn_AmbientOff				= 0,		// outputs whatever texture the material says: no shadow, no lighting, but vertex color still works.
			colorOn_AmbientOn				= 1,		// known as flat
			highlight						= 2,		// basic lighting
			reflection_RayTrace				= 3,		// known as reflective
			transGlassOn_ReflectRayOn		= 4,
			reflectFresnelOnRayOn			= 5,
			transRefract_ReflectFresOffRayOn= 6,		// known as chrome
			transRefract_ReflectFresOnRayOn = 7,
			reflectOn_RayTraceOff			= 8,		// known as reflectworld
			transGlassOn_ReflectRayOff		= 9,
			castsShadowsOntoInvisible		= 10,		// Casts shadows onto invisible surfaces
		}

		public MdlMaterial.mdlIllum	materialIllumination	= MdlMaterial.mdlIllum.highlight;
		public float materialShininess						= 0.0f;
		public float materialAlpha							= 1.0f;
		public float materialMultiplier						= 1.0f;
		public float materialReflect						= 0.0f;
		public float materialRefractiveIndex				= 0.0f;
		/// <summary>
		/// Like uvMatrix, customValue and customValue2, this is carried over by copyMaterial but
		/// has no file tag, so a material read from a file keeps whatever value it already had.
		/// </summary>
		public float materialNormalMapRatio					= 1.0f;

		/// <summary>
		/// Each color is an RGB triple. copyMaterial and the file code index exactly elements 0 to
		/// 2, and fileRead fills the existing arrays in place, so these must stay non-null arrays
		/// of length 3 until dispose sets them to null.
		/// </summary>
		public float[] materialAmbient						= new float[3];
		public float[] materialDiffuse						= new float[3];
		public float[] materialSpecular						= new float[3];
		public float[] materialEmission						= new float[3];
		public string materialName							= null;
		/// <summary>
		/// Each material creates its own shader. copyMaterial empties it with setNullShader rather
		/// than copying the source's shader, and dispose disposes it.
		/// </summary>
		public CoreShader shader							= new CoreShader();		// standard shader for the material. Can override at the mesh level.
		/// <summary>
		/// Owned by this material: copyMaterial and dispose both dispose any shadow shader it holds
		/// and set the field to null.
		/// </summary>
		public CoreShader shaderShadow						= null;					// shadow shader
		/// <summary>
		/// Public flag that this class only copies; the internal loading state is kept in
		/// waitingForTextures.
		/// </summary>
		public bool waitForTextures							= false;

		/// UV Offset
		public MathMat3 uvMatrix							= new MathMat3();
		/// <summary>
		/// Identity by default. fileWrite skips it in that case, so a block with no background
		/// matrix tag reads back into whatever matrix the material already holds.
		/// </summary>
		public MathMat3 backgroundMatrix					= new MathMat3();

		public CoreShader.shaderRequest shaderType			= CoreShader.shaderRequest.normal;
		/// <summary>
		/// fileRead switches this to fisheye when a background2D file name has one of the listed
		/// extensions; otherwise it keeps its current value.
		/// </summary>
		public MathUV360 backgroundType						= MathUV360.flat360;			// only applying this for setup on 2D background maps, which would use the 360 shader choice.
		public MathView360 backgroundStyle					= MathView360.natural;		// cube map closest to CoreShader.shaderRequest
		public MathView360 backgroundStyle2					= MathView360.natural;		// cube map closest to CoreShader.shaderRequest
		public double backgroundStyleMix					= 0.0;
		public double customValue							= 0.0;
		public double customValue2							= 0.0;

		// 7 Texture indexes available to this material.
		private int textureIndexDiffuse						= -1;
		/// <summary>
		/// Each slot holds -1 when empty, or an index into CoreTextures.theTextures. An index
		/// stored here carries one registration taken by this material, which is released with
		/// unregisterTexture when the slot changes.
		/// </summary>
		private int textureIndexEmission					= -1;
		private int textureIndexSpecular					= -1;
		private int textureIndexShininess					= -1;
		private int textureIndexNormals						= -1;
		private int textureIndexBack3D						= -1;
		private int textureIndexBack2D						= -1;

		/// <summary>
		/// fileWrite stores culling as its ordinal int and fileRead casts the int back, so
		/// reordering or inserting members changes what existing files mean. cullBack (0) is the
		/// default and is never written.
		/// </summary>
		public enum MdlCullType {cullBack, cullFront, translucent, transInvert, noCull }	// translucent == cullBack && invert normals && suppress lighting
		public MdlCullType culling							= MdlCullType.cullBack;

		/// <summary>
		/// Selects one of the seven slots; the setters and getTexture map each member to its own
		/// textureIndex field.
		/// </summary>
		public enum MdlMapType { diffuse, emission, specular, shininess, normals, background3D, background2D }

		public bool suppressAlpha							= false;
		public bool suppressDepth							= false;
		public bool suppressLighting						= false;
		public bool suppressInvertNormals					= false;
		public bool checkTextureForAlpha					= false;
		public bool textureRepeat							= true;
		public bool textureSmooth							= true;
		public bool textureMipmap							= true;
		/// <summary>
		/// Only affects maps set through setTexture with a file name. When this is true, diffuse
		/// registers with discardIfUnused; every other map discards alpha regardless of this flag.
		/// </summary>
		public bool stripUnusedAlpha						= false;				// maps to CoreTextures.alphaProcs, zero means do not strip
		/// <summary>
		/// When true, setTexture and setCubemap mark the newly registered CoreTextures entry for
		/// 360 estimation, but only for the diffuse map and the two background maps.
		/// </summary>
		public bool estimateType360							= false;					// checking if a merged 360, estimates between cube versus fisheye versus UV

		/// <summary>
		/// True while some slot may still be loading. Any setter that registers an unsettled
		/// texture sets it, and only isWaitingForTextures clears it, once every slot is
		/// readyToRender or failed.
		/// </summary>
		private bool waitingForTextures						= false;


		/// <summary>
		/// Repeats the field initializers so every instance starts from the same defaults. The
		/// colors are the only values the initializers do not give: ambient and diffuse start white
		/// (1,1,1), and specular and emission start black.
		/// </summary>
		public MdlMaterial()
		{
			materialName = null;
			shader = new CoreShader();
			shaderShadow = null;
			waitForTextures = false;
			waitingForTextures = false;

			textureIndexDiffuse = -1;
			textureIndexEmission = -1;
			textureIndexSpecular = -1;
			textureIndexShininess = -1;
			textureIndexNormals = -1;
			textureIndexBack3D = -1;
			textureIndexBack2D = -1;

			materialIllumination = MdlMaterial.mdlIllum.highlight;
			materialShininess = 0.0f;
			materialAlpha = 1.0f;
			materialMultiplier = 1.0f;
			materialReflect = 0.0f;
			materialRefractiveIndex = 0.0f;
			materialNormalMapRatio = 1.0f;

			uvMatrix = new MathMat3();
			backgroundMatrix = new MathMat3();

			materialAmbient[0] = 1.0f;
			materialAmbient[1] = 1.0f;
			materialAmbient[2] = 1.0f;

			materialDiffuse[0] = 1.0f;
			materialDiffuse[1] = 1.0f;
			materialDiffuse[2] = 1.0f;

			materialSpecular[0] = 0.0f;
			materialSpecular[1] = 0.0f;
			materialSpecular[2] = 0.0f;

			materialEmission[0] = 0.0f;
			materialEmission[1] = 0.0f;
			materialEmission[2] = 0.0f;

			shaderType = CoreShader.shaderRequest.normal;
			backgroundType = MathUV360.flat360;
			backgroundStyle = MathView360.natural;
			backgroundStyle2 = MathView360.natural;
			backgroundStyleMix = 0.0;
			customValue = 0.0;
			customValue2 = 0.0;

			culling = MdlCullType.cullBack;
			suppressAlpha = false;
			suppressDepth = false;
			suppressLighting = false;
			suppressInvertNormals = false;
			checkTextureForAlpha = false;
			textureRepeat = true;
			textureSmooth = true;
			textureMipmap = true;
			stripUnusedAlpha = false;
			estimateType360 = false;
		}

		// Entirely un-does any references to this class, and makes it's memory available for reuse.
		public void dispose()
		{
			// Releases the owned shaders, then clears every slot through setTexture(int) with -1,
			// which unregisters each held index and leaves all slots at -1. The color arrays
			// become null, so the material cannot be copied, written or read after this.
			materialName = null;

			materialAmbient = null;
			materialDiffuse = null;
			materialSpecular = null;
			materialEmission = null;

			if (shader != null)
			{
				shader.dispose();
				shader = null;
			}
			if (shaderShadow != null)
			{
				shaderShadow.dispose();
				shaderShadow = null;
			}

			setTexture(MdlMaterial.MdlMapType.diffuse, -1);
			setTexture(MdlMaterial.MdlMapType.emission, -1);
			setTexture(MdlMaterial.MdlMapType.specular, -1);
			setTexture(MdlMaterial.MdlMapType.shininess, -1);
			setTexture(MdlMaterial.MdlMapType.normals, -1);
			setTexture(MdlMaterial.MdlMapType.background3D, -1);
			setTexture(MdlMaterial.MdlMapType.background2D, -1);
		}

		/// <summary>
		/// Builds a default material and copies into it, so the copy takes its own registrations on
		/// the same textures and starts with an empty shader.
		/// </summary>
		public MdlMaterial newCopy()
		{
			MdlMaterial copyMaterial = new MdlMaterial();
			copyMaterial.copyMaterial(this);
			return copyMaterial;
		}

		// Sends texture request signal to load-stream for any textures being managed by this material.
		public void requestTextures()
		{
			// Only occupied slots are requested; empty slots (-1) are skipped. Nothing waits here,
			// and isWaitingForTextures reports when the requested textures have settled.
			if (textureIndexDiffuse != -1)						{ CoreTextures.requestTexture(textureIndexDiffuse); } 
			if (textureIndexEmission != -1)						{ CoreTextures.requestTexture(textureIndexEmission); }
			if (textureIndexSpecular != -1)						{ CoreTextures.requestTexture(textureIndexSpecular); }
			if (textureIndexShininess != -1)					{ CoreTextures.requestTexture(textureIndexShininess); }
			if (textureIndexNormals != -1)						{ CoreTextures.requestTexture(textureIndexNormals); }
			if (textureIndexBack3D != -1)						{ CoreTextures.requestTexture(textureIndexBack3D); }
			if (textureIndexBack2D != -1)						{ CoreTextures.requestTexture(textureIndexBack2D); }
		}

		// Normal way to set texture on the material. whichTexture can be diffuse, specular, emission, shininess, normals, background3D, background2D
		public void setTexture(MdlMaterial.MdlMapType whichTexture, string pathName, string fileName, bool beginLoading)
		{
			// textureIndex stays -1 when fileName is null, so the switch below only releases the
			// slot's old texture and leaves the slot empty.
			int textureIndex = -1;
			if (fileName != null)
			{
				// Alpha choice by example: diffuse with stripUnusedAlpha false uses normal;
				// diffuse with it true uses discardIfUnused; normals or any other map uses discard
				// in both cases.
				CoreTextures.alphaProcs alphaProc = CoreTextures.alphaProcs.normal;
				if (stripUnusedAlpha)
				{
					alphaProc = CoreTextures.alphaProcs.discardIfUnused;
				}
				// Every map except diffuse discards alpha, overriding the discardIfUnused choice
				// made from stripUnusedAlpha.
				if (whichTexture != MdlMapType.diffuse)
				{
					alphaProc = CoreTextures.alphaProcs.discard;
				}

				bool isRpt = textureRepeat;
				// The new texture is registered here, before the switch below unregisters the
				// slot's previous index, so for a moment both are held.
				textureIndex = CoreTextures.registerTexture(pathName, fileName, textureSmooth, isRpt, textureMipmap, alphaProc, beginLoading);

				// A texture that registers but is still loading marks the material as waiting. One
				// that is already ready or has failed does not, because isWaitingForTextures
				// treats both states as settled.
				if (textureIndex >= 0)	// setup texturing in material.
				{
					CoreTextures.textureState tState = CoreTextures.getState(textureIndex);
					if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed)
					{
						this.waitingForTextures = true;
					}
				}
			}

			// Each case releases the slot's previous registration before storing the new index, so
			// a slot never keeps two registrations.
			switch (whichTexture)
			{
				case MdlMapType.diffuse:							// diffuse
					if (textureIndexDiffuse != -1)					{ CoreTextures.unregisterTexture(textureIndexDiffuse); }
					textureIndexDiffuse = textureIndex;
					break;

				case MdlMapType.emission:							// emission
					if (textureIndexEmission != -1)					{ CoreTextures.unregisterTexture(textureIndexEmission); }
					textureIndexEmission = textureIndex;
					break;

				case MdlMapType.specular:							// specular
					if (textureIndexSpecular != -1)					{ CoreTextures.unregisterTexture(textureIndexSpecular); }
					textureIndexSpecular = textureIndex;
					break;

				case MdlMapType.shininess:							// shininess
					if (textureIndexShininess != -1)				{ CoreTextures.unregisterTexture(textureIndexShininess); }
					textureIndexShininess = textureIndex;
					break;

				case MdlMapType.normals:							// normals
					if (textureIndexNormals != -1)					{ CoreTextures.unregisterTexture(textureIndexNormals); }
					textureIndexNormals = textureIndex;
					break;

				case MdlMapType.background3D:							// background3D
					if (textureIndexBack3D != -1)					{ CoreTextures.unregisterTexture(textureIndexBack3D); }
					textureIndexBack3D = textureIndex;
					break;

				case MdlMapType.background2D:							// background2D
					if (textureIndexBack2D != -1)					{ CoreTextures.unregisterTexture(textureIndexBack2D); }
					textureIndexBack2D = textureIndex;
					break;

				// Reached only for a value outside the seven defined members; the index just
				// registered has no slot to hold it, so it is released right away.
				default:
					if (textureIndex != -1)							{ CoreTextures.unregisterTexture(textureIndex); }
					break;
			}

			// Runs after the slot is set. Only the diffuse and background maps get the estimate
			// flag on their CoreTextures entry.
			if (estimateType360 && textureIndex != -1)
			{
				switch (whichTexture)
				{
					case MdlMapType.diffuse:
					case MdlMapType.background2D:
					case MdlMapType.background3D:
						CoreTextures.theTextures[textureIndex].estimateType360 = true;
						break;

					default:
						break;
				}
			}
		}

		// call for textures with whichTexture, pathName, fileName
		public void setTexture(MdlMaterial.MdlMapType whichTexture, string pathName, string fileName)
		{
			setTexture(whichTexture, pathName, fileName, beginLoadingDefault);
		}

		public void setTexture(MdlMaterial.MdlMapType whichTexture, string fileName)
		{
			setTexture(whichTexture, null, fileName, beginLoadingDefault);
		}

		public void setCubemap(MdlMaterial.MdlMapType whichTexture, CoreCubeRef cubemapFile, bool beginLoading)
		{
			// Same flow as the file-name setTexture, except that repeat is always passed as false
			// and no alpha mode is given. A null cubemapFile just releases and empties the slot.
			int textureIndex = -1;
			if (cubemapFile != null)
			{
				// No stripUnusedAlpha because no alpha channel on cubemap image.
				textureIndex = CoreTextures.registerTexture(cubemapFile, textureSmooth, false, textureMipmap, beginLoading);
				if (textureIndex >= 0)	// setup texturing in material.
				{
					CoreTextures.textureState tState = CoreTextures.getState(textureIndex);
					if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed)
					{
						this.waitingForTextures = true;
					}
				}
			}

			// Same release-then-store pattern as setTexture: the slot's old registration goes, and
			// the new index, or -1, takes its place.
			switch (whichTexture)
			{
				case MdlMapType.diffuse:							// diffuse
					if (textureIndexDiffuse != -1) { CoreTextures.unregisterTexture(textureIndexDiffuse); }
					textureIndexDiffuse = textureIndex;
					break;

				case MdlMapType.emission:							// emission
					if (textureIndexEmission != -1) { CoreTextures.unregisterTexture(textureIndexEmission); }
					textureIndexEmission = textureIndex;
					break;

				case MdlMapType.specular:							// specular
					if (textureIndexSpecular != -1) { CoreTextures.unregisterTexture(textureIndexSpecular); }
					textureIndexSpecular = textureIndex;
					break;

				case MdlMapType.shininess:							// shininess
					if (textureIndexShininess != -1) { CoreTextures.unregisterTexture(textureIndexShininess); }
					textureIndexShininess = textureIndex;
					break;

				case MdlMapType.normals:							// normals
					if (textureIndexNormals != -1) { CoreTextures.unregisterTexture(textureIndexNormals); }
					textureIndexNormals = textureIndex;
					break;

				case MdlMapType.background3D:							// background3D
					if (textureIndexBack3D != -1) { CoreTextures.unregisterTexture(textureIndexBack3D); }
					textureIndexBack3D = textureIndex;
					break;

				case MdlMapType.background2D:							// background2D
					if (textureIndexBack2D != -1) { CoreTextures.unregisterTexture(textureIndexBack2D); }
					textureIndexBack2D = textureIndex;
					break;

				default:
					if (textureIndex != -1) { CoreTextures.unregisterTexture(textureIndex); }
					break;
			}

			if (estimateType360 && textureIndex != -1)
			{
				switch (whichTexture)
				{
					case MdlMapType.diffuse:
					case MdlMapType.background2D:
					case MdlMapType.background3D:
						CoreTextures.theTextures[textureIndex].estimateType360 = true;
						break;

					default:
						break;
				}							
			}
		}

		// Texture list using a cube file or sky file
		public void setCubemap(MdlMaterial.MdlMapType whichTexture, string pathName, string fileName, bool beginLoading)
		{
			// The CoreCubeRef is needed only while registering, so it is disposed as soon as
			// setCubemap returns.
			CoreCubeRef cubemapFile = new CoreCubeRef(pathName, fileName);
			setCubemap(whichTexture, cubemapFile, beginLoading);
			cubemapFile.dispose();
		}

		// call for textures with whichTexture, pathName, fileName
		public void setCubemap(MdlMaterial.MdlMapType whichTexture, string pathName, string fileName)
		{
			// Same as the overload above but uses beginLoadingDefault; fileRead uses this form for
			// the background3D tag.
			CoreCubeRef cubemapFile = new CoreCubeRef(pathName, fileName);
			setCubemap(whichTexture, cubemapFile, beginLoadingDefault);
			cubemapFile.dispose();
		}


		// Registers the new texture index before unregistering the previous one.
		public void setTexture(MdlMaterial.MdlMapType whichTexture, int textureIndex)
		{
			// copyMaterial calls this with another material's index, and dispose calls it with -1.
			// It first finds the index the slot holds now.
			int prevTexture = -1;
			switch (whichTexture)
			{
				case MdlMapType.diffuse:							// diffuse
					prevTexture = textureIndexDiffuse;
					break;

				case MdlMapType.emission:							// emission
					prevTexture = textureIndexEmission;
					break;

				case MdlMapType.specular:							// specular
					prevTexture = textureIndexSpecular;
					break;

				case MdlMapType.shininess:							// shininess
					prevTexture = textureIndexShininess;
					break;

				case MdlMapType.normals:							// normals
					prevTexture = textureIndexNormals;
					break;

				case MdlMapType.background3D:							// background3D
					prevTexture = textureIndexBack3D;
					break;

				case MdlMapType.background2D:							// background2D
					prevTexture = textureIndexBack2D;
					break;

				default:
					// An undefined member returns here, before anything is registered or released.
					return; // unused or undefined texture
			}
			
			// Setting the index a slot already holds returns here, so repeated calls do not stack
			// extra registrations, and dispose leaves already-empty slots untouched.
			if (textureIndex == prevTexture) { return; }

			// -1 clears the slot: nothing is registered, and only the old index is released below.
			if (textureIndex != -1)
			{
				CoreTextures.registerTexture(textureIndex);	// register new texture.
				CoreTextures.textureState tState = CoreTextures.getState(textureIndex);
				if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed)
				{
					this.waitingForTextures = true;
				}
			}

			if (prevTexture != -1)								// Now that new texture is registered.
			{ CoreTextures.unregisterTexture(prevTexture); }

			switch (whichTexture)
			{
				case MdlMapType.diffuse:							// diffuse
					textureIndexDiffuse = textureIndex;
					return;

				case MdlMapType.emission:							// emission
					textureIndexEmission = textureIndex;
					return;

				case MdlMapType.specular:							// specular
					textureIndexSpecular = textureIndex;
					return;

				case MdlMapType.shininess:							// shininess
					textureIndexShininess = textureIndex;
					return;

				case MdlMapType.normals:							// normals
					textureIndexNormals = textureIndex;
					return;

				case MdlMapType.background3D:							// background3D
					textureIndexBack3D = textureIndex;
					return;

				case MdlMapType.background2D:							// background2D
					textureIndexBack2D = textureIndex;
					return;

				default:			// unused or undefined texture
					if (textureIndex != -1)							{ CoreTextures.unregisterTexture(textureIndex); }
					return;
			}
		}


		/// <summary>
		/// Returns the raw slot value: -1 for an empty slot or an undefined member; a value of 0 or
		/// more is an index into CoreTextures.
		/// </summary>
		public int getTexture(MdlMaterial.MdlMapType whichTexture)
		{
			switch (whichTexture)
			{
				case MdlMapType.diffuse:
					return textureIndexDiffuse;

				case MdlMapType.emission:
					return textureIndexEmission;

				case MdlMapType.specular:
					return textureIndexSpecular;

				case MdlMapType.shininess:
					return textureIndexShininess;

				case MdlMapType.normals:
					return textureIndexNormals;

				case MdlMapType.background3D:
					return textureIndexBack3D;

				case MdlMapType.background2D:
					return textureIndexBack2D;

				default:			// unused or undefined texture
					return -1;
			}
		}


		/// <summary>
		/// Cheap when nothing is pending: the flag check returns false without querying
		/// CoreTextures. Otherwise the flag is cleared and the slots are checked in order from
		/// diffuse to background2D; the first one that is neither readyToRender nor failed sets the
		/// flag again and returns true. Example: diffuse ready and normals loading gives true; once
		/// normals is ready, the next call gives false, and later calls skip the scan until a
		/// setter raises the flag again.
		/// </summary>
		public bool isWaitingForTextures()
		{
			if (this.waitingForTextures == false) { return false; }				// we only need to do this check once per texture
			this.waitingForTextures = false;

			CoreTextures.textureState tState;

			// Negative indexes are skipped, so empty slots never keep the material in the waiting
			// state.
			if (textureIndexDiffuse >= 0) {
				tState = CoreTextures.getState(textureIndexDiffuse);
				if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed) {
					this.waitingForTextures = true; return this.waitingForTextures;
				}
			}
			if (textureIndexEmission >= 0) {
				tState = CoreTextures.getState(textureIndexEmission);
				if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed) {
					this.waitingForTextures = true; return this.waitingForTextures;
				}
			}
			if (textureIndexSpecular >= 0) {
				tState = CoreTextures.getState(textureIndexSpecular);
				if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed) {
					this.waitingForTextures = true; return this.waitingForTextures;
				}
			}
			if (textureIndexShininess >= 0) {
				tState = CoreTextures.getState(textureIndexShininess);
				if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed) {
					this.waitingForTextures = true; return this.waitingForTextures;
				}
			}
			if (textureIndexNormals >= 0) {
				tState = CoreTextures.getState(textureIndexNormals);
				if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed) {
					this.waitingForTextures = true; return this.waitingForTextures;
				}
			}
			if (textureIndexBack3D >= 0) {
				tState = CoreTextures.getState(textureIndexBack3D);
				if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed) {
					this.waitingForTextures = true; return this.waitingForTextures;
				}
			}
			if (textureIndexBack2D >= 0) {
				tState = CoreTextures.getState(textureIndexBack2D);
				if (tState != CoreTextures.textureState.readyToRender && tState != CoreTextures.textureState.failed) {
					this.waitingForTextures = true; return this.waitingForTextures;
				}
			}
			return this.waitingForTextures;
		}


		// Does not copy the attached shader. Only an empty shader class. The shader must be found in the context and assigned.
		public void copyMaterial(MdlMaterial source)
		{
			// This material keeps its own shader object and only empties it, while its shadow
			// shader is disposed and dropped.
			this.materialName = source.materialName;

			this.shader.setNullShader();
			if (this.shaderShadow != null)
			{
				this.shaderShadow.dispose();
				this.shaderShadow = null;
			}

			// Each slot is set through setTexture(int), so both materials end up holding their own
			// registration on the same texture, and whatever this material held before is
			// released.
			this.setTexture(MdlMaterial.MdlMapType.diffuse, source.textureIndexDiffuse);
			this.setTexture(MdlMaterial.MdlMapType.emission, source.textureIndexEmission);
			this.setTexture(MdlMaterial.MdlMapType.specular, source.textureIndexSpecular);
			this.setTexture(MdlMaterial.MdlMapType.shininess, source.textureIndexShininess);
			this.setTexture(MdlMaterial.MdlMapType.normals, source.textureIndexNormals);
			this.setTexture(MdlMaterial.MdlMapType.background3D, source.textureIndexBack3D);
			this.setTexture(MdlMaterial.MdlMapType.background2D, source.textureIndexBack2D);

			// Copying the flag overwrites whatever the setTexture calls above just raised, so this
			// material's waiting state matches the source's.
			this.waitForTextures = source.waitForTextures;
			this.waitingForTextures = source.waitingForTextures;

			this.materialIllumination = source.materialIllumination;
			this.materialShininess = source.materialShininess;
			this.materialAlpha = source.materialAlpha;
			this.materialMultiplier = source.materialMultiplier;
			this.materialReflect = source.materialReflect;
			this.materialRefractiveIndex = source.materialRefractiveIndex;
			this.materialNormalMapRatio = source.materialNormalMapRatio;

			this.uvMatrix.copyMatrix(source.uvMatrix);
			this.backgroundMatrix.copyMatrix(source.backgroundMatrix);

			// Copies element by element into this material's own arrays, so the color arrays are
			// never shared with the source.
			for (int i = 0; i < 3; i++)
			{
				this.materialAmbient[i] = source.materialAmbient[i];
				this.materialDiffuse[i] = source.materialDiffuse[i];
				this.materialSpecular[i] = source.materialSpecular[i];
				this.materialEmission[i] = source.materialEmission[i];
			}

			this.shaderType = source.shaderType;
			this.backgroundType = source.backgroundType;
			this.backgroundStyle = source.backgroundStyle;
			this.backgroundStyle2 = source.backgroundStyle2;
			this.backgroundStyleMix = source.backgroundStyleMix;
			this.customValue = source.customValue;
			this.customValue2 = source.customValue2;

			this.culling = source.culling;
			this.suppressAlpha = source.suppressAlpha;
			this.suppressDepth = source.suppressDepth;
			this.suppressLighting = source.suppressLighting;
			this.suppressInvertNormals = source.suppressInvertNormals;
			this.checkTextureForAlpha = source.checkTextureForAlpha;
			this.textureRepeat = source.textureRepeat;
			this.textureSmooth = source.textureSmooth;
			this.textureMipmap = source.textureMipmap;
			this.stripUnusedAlpha = source.stripUnusedAlpha;
		}

		/// <summary>
		/// Writes one material block: a header tag with the quoted name, a line of non-default
		/// scalars and flags, one line per occupied texture slot, a color line, an optional
		/// background matrix line, and then the end tag. materialIndex is used only to name a
		/// material that has no name.
		/// </summary>
		public void fileWrite(MdlModel theModel, FileWriter fileWriter, int startTag, int materialIndex)
		{
			// For materialIndex 3, a null or empty name becomes "Material 3" and is stored on the
			// material, so writing also names it.
			if (materialName == null || materialName.Length == 0)
			{ this.materialName = "Material " + materialIndex.ToString(); }

			fileWriter.writeTagWithString(startTag, "\"" + this.materialName + "\"", '[');
			// Scalars equal to their constructor defaults are left out (shininess 0, alpha 1,
			// multiplier 1, reflect 0, refractive index 0). fileRead changes a field only when its
			// tag is present, so an omitted value reads back as whatever the reading material
			// already holds.
			if (this.materialShininess != 0)
				fileWriter.writeTagWithFloat(kTagShininess, this.materialShininess, ' ');
			if (this.materialAlpha != 1.0f)
				fileWriter.writeTagWithFloat(kTagAlpha, this.materialAlpha, ' ');
			if (this.materialMultiplier != 1.0f)
			{ fileWriter.writeTagWithFloat(kTagMultiplier, this.materialMultiplier, ' '); }
			if (this.materialReflect != 0f)
				fileWriter.writeTagWithFloat(kTagReflect, this.materialReflect, ' ');
			if (this.materialRefractiveIndex != 0f)
				fileWriter.writeTagWithFloat(kTagRefractiveIndex, this.materialRefractiveIndex, ' ');
			if (this.culling != MdlMaterial.MdlCullType.cullBack)
				fileWriter.writeTagWithInt(kTagCulling, (int)this.culling, ' ');
			if (this.suppressAlpha)
				fileWriter.writeTag(kTagSuppressAlpha, ' ');
			if (this.suppressDepth)
				fileWriter.writeTag(kTagSuppressDepth, ' ');
			if (this.suppressLighting)
				fileWriter.writeTag(kTagSuppressLighting, ' ');
			if (!this.textureRepeat)
				fileWriter.writeTag(kTagTextureNoRepeat, ' ');
			fileWriter.theFile.appendNewLine();

			string name;
			// Paths under the model's folder are written relative to it. With filePath
			// "models/car/" and fullPath "models/car/paint.png", the tag stores "paint.png", and
			// fileRead passes filePath back together with that name. A path outside the folder is
			// written in full.
			if (this.textureIndexDiffuse >= 0) {
				name = CoreTextures.theTextures[this.textureIndexDiffuse].fullPath;

				if (theModel.filePath != null && name.StartsWith(theModel.filePath))
					name = name.Substring(theModel.filePath.Length);
				fileWriter.writeTagWithString(kTagTextureDiffuse, "\"" + name + "\"", '\0');
				fileWriter.theFile.appendNewLine();
			}
			if (this.textureIndexEmission >= 0) {
				name = CoreTextures.theTextures[this.textureIndexEmission].fullPath;

				if (theModel.filePath != null && name.StartsWith(theModel.filePath))
					name = name.Substring(theModel.filePath.Length);
				fileWriter.writeTagWithString(kTagTextureEmission, "\"" + name + "\"", '\0');
				fileWriter.theFile.appendNewLine();
			}
			if (this.textureIndexSpecular >= 0) {
				name = CoreTextures.theTextures[this.textureIndexSpecular].fullPath;

				if (theModel.filePath != null && name.StartsWith(theModel.filePath))
					name = name.Substring(theModel.filePath.Length);
				fileWriter.writeTagWithString(kTagTextureSpecular, "\"" + name + "\"", '\0');
				fileWriter.theFile.appendNewLine();
			}
			if (this.textureIndexShininess >= 0) {
				name = CoreTextures.theTextures[this.textureIndexShininess].fullPath;

				if (theModel.filePath != null && name.StartsWith(theModel.filePath))
					name = name.Substring(theModel.filePath.Length);
				fileWriter.writeTagWithString(kTagTextureShininess, "\"" + name + "\"", '\0');
				fileWriter.theFile.appendNewLine();
			}
			if (this.textureIndexNormals >= 0) {
				name = CoreTextures.theTextures[this.textureIndexNormals].fullPath;

				if (theModel.filePath != null && name.StartsWith(theModel.filePath))
					name = name.Substring(theModel.filePath.Length);
				fileWriter.writeTagWithString(kTagTextureNormals, "\"" + name + "\"", '\0');
				fileWriter.theFile.appendNewLine();
			}
			// Written here as a plain path, but fileRead loads this tag through setCubemap, so it
			// comes back as a cube map with repeat off.
			if (this.textureIndexBack3D >= 0) {
				name = CoreTextures.theTextures[this.textureIndexBack3D].fullPath;

				if (theModel.filePath != null && name.StartsWith(theModel.filePath))
					name = name.Substring(theModel.filePath.Length);
				fileWriter.writeTagWithString(kTagTextureBack3D, "\"" + name + "\"", '\0');
				fileWriter.theFile.appendNewLine();
			}
			if (this.textureIndexBack2D >= 0) {
				name = CoreTextures.theTextures[this.textureIndexBack2D].fullPath;

				if (theModel.filePath != null && name.StartsWith(theModel.filePath))
					name = name.Substring(theModel.filePath.Length);
				fileWriter.writeTagWithString(kTagTextureBack2D, "\"" + name + "\"", '\0');
				fileWriter.theFile.appendNewLine();
			}
			// Ambient, diffuse and specular are always written. Emission is written only when at
			// least one channel is non-zero, matching its black default.
			fileWriter.writeTagWithFloatArray(kTagColorAmbient, this.materialAmbient, 3, '\0', 6);
			fileWriter.writeTagWithFloatArray(kTagColorDiffuse, this.materialDiffuse, 3, ' ', 6);
			fileWriter.writeTagWithFloatArray(kTagColorSpecular, this.materialSpecular, 3, ' ', 6);
			if (this.materialEmission[0] != 0f || this.materialEmission[1] != 0f || this.materialEmission[2] != 0f)
				fileWriter.writeTagWithFloatArray(kTagColorEmission, this.materialEmission, 3, ' ', 6);
			fileWriter.theFile.appendNewLine();

			// Compares all nine elements with the identity matrix (1 at positions 0, 4 and 8, 0
			// elsewhere); any difference writes the whole matrix.
			if (this.backgroundMatrix.matrix[0] != 1 || this.backgroundMatrix.matrix[1] != 0 || this.backgroundMatrix.matrix[2] != 0 || this.backgroundMatrix.matrix[3] != 0 ||
				this.backgroundMatrix.matrix[4] != 1 || this.backgroundMatrix.matrix[5] != 0 || this.backgroundMatrix.matrix[6] != 0 || this.backgroundMatrix.matrix[7] != 0 ||
				this.backgroundMatrix.matrix[8] != 1)
			{
				fileWriter.writeTagWithMatrix3(kTagBackgroundMatrix, this.backgroundMatrix, '\0', 6);
				fileWriter.theFile.appendNewLine();
			}
			// The end tag written here is what stops the loop in fileRead.
			fileWriter.writeEndTag();
		}

		/// <summary>
		/// Reads one block in the layout fileWrite produces. Tags are handled until the end tag
		/// arrives or no further tag can be read.
		/// </summary>
		public void fileRead(MdlModel theModel, FileReader dataReader)
		{
			// readData still holds the header tag's value on entry, so the name must be taken
			// before the first readNextTag replaces it.
			materialName = dataReader.readData;
			// Unknown tags are skipped together with their scope by skipScopeOfTag, so an
			// unrecognised tag does not derail the loop.
			while (dataReader.readNextTag() && dataReader.readTag != FileReader.kIntEndTag)
			{
				// Each tag overwrites only its own field, and each scalar read is handed the
				// field's current value. Flag tags only turn suppression on or repeat off, so a
				// file cannot undo a flag already set before reading. Texture tags go through
				// setTexture with theModel.filePath, so they follow the same registration and
				// waiting rules as calls made at runtime.
				if (dataReader.readTag == kTagShininess)
					this.materialShininess = dataReader.readDataAsFloat(this.materialShininess);
				else if (dataReader.readTag == kTagAlpha)
					this.materialAlpha = dataReader.readDataAsFloat(this.materialAlpha);
				else if (dataReader.readTag == kTagMultiplier)
					this.materialMultiplier = dataReader.readDataAsFloat(this.materialMultiplier);
				else if (dataReader.readTag == kTagReflect)
					this.materialReflect = dataReader.readDataAsFloat(this.materialReflect);
				else if (dataReader.readTag == kTagRefractiveIndex)
					this.materialRefractiveIndex = dataReader.readDataAsFloat(this.materialRefractiveIndex);
				else if (dataReader.readTag == kTagCulling)
					this.culling = (MdlMaterial.MdlCullType)dataReader.readDataAsInt((int)this.culling);
				else if (dataReader.readTag == kTagSuppressAlpha)
					this.suppressAlpha = true;
				else if (dataReader.readTag == kTagSuppressDepth)
					this.suppressDepth = true;
				else if (dataReader.readTag == kTagSuppressLighting)
					this.suppressLighting = true;
				else if (dataReader.readTag == kTagTextureNoRepeat)
					this.textureRepeat = false;
				else if (dataReader.readTag == kTagTextureDiffuse)
					setTexture(MdlMapType.diffuse, theModel.filePath, dataReader.readData);
				else if (dataReader.readTag == kTagTextureEmission)
					setTexture(MdlMapType.emission, theModel.filePath, dataReader.readData);
				else if (dataReader.readTag == kTagTextureSpecular)
					setTexture(MdlMapType.specular, theModel.filePath, dataReader.readData);
				else if (dataReader.readTag == kTagTextureShininess)
					setTexture(MdlMapType.shininess, theModel.filePath, dataReader.readData);
				else if (dataReader.readTag == kTagTextureNormals)
					setTexture(MdlMapType.normals, theModel.filePath, dataReader.readData);
				else if (dataReader.readTag == kTagTextureBack3D)
					setCubemap(MdlMapType.background3D, theModel.filePath, dataReader.readData);  // tagged as cubemap
				else if (dataReader.readTag == kTagTextureBack2D)
				{
					// Registers the background2D map first, then checks the file name separately
					// to pick the 360 layout.
					setTexture(MdlMapType.background2D, theModel.filePath, dataReader.readData);
					
					// Lowercasing makes the check case-insensitive: "Sky.SPH.jpg" becomes
					// "sky.sph.jpg", which ends with ".sph.jpg" and sets fisheye, while "sky.jpg"
					// matches none of the endings and leaves backgroundType as it was.
					string fileName = dataReader.readData.ToLower();
					if (fileName.EndsWith(".spa") || fileName.EndsWith(".sph") || fileName.EndsWith(".spa.jpg") || fileName.EndsWith(".spa.png") ||
						fileName.EndsWith(".sph.jpg") || fileName.EndsWith(".sph.png"))
					{ this.backgroundType = MathUV360.fisheye; }
				}
				else if (dataReader.readTag == kTagColorAmbient)
					dataReader.readDataAsFloatArray(this.materialAmbient, 3);
				else if (dataReader.readTag == kTagColorDiffuse)
					dataReader.readDataAsFloatArray(this.materialDiffuse, 3);
				else if (dataReader.readTag == kTagColorSpecular)
					dataReader.readDataAsFloatArray(this.materialSpecular, 3);
				else if (dataReader.readTag == kTagColorEmission)
					dataReader.readDataAsFloatArray(this.materialEmission, 3);
				else if (dataReader.readTag == kTagBackgroundMatrix)
					dataReader.readDataAsMatrix3(this.backgroundMatrix);
				else
					dataReader.skipScopeOfTag();
			}
		}
	}
}
