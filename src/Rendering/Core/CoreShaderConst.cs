/*
 * Numbers the shader constants and pairs each with its uniform name, so
 * kConstantNames[typeToValue(t)] gives the name for constant t. The two conversion methods are
 * plain casts between the enum and its integer.
 */
namespace Rendering.Core {
  public static class CoreShaderConst {

    /// <summary>
    /// The explicit values on alternating members pin the numbering, and each unnumbered member is
    /// one more than the one before. For example, mvMatrix is 1 and numLights is 25. The values run
    /// from 0 to 38 without gaps, and numEntries, at 39, counts them.
    /// </summary>
    public enum CoreConstTypes {
      projMatrix = 0,
      mvMatrix,
      mvpMatrix = 2,
      normalMatrix,
      uvMatrix = 4,
      cubeMatrix,
      boneMatrix = 6,

      color,
      alpha = 8,
      alphaMin,
      reflect = 10,
      refract,
      time = 12,
      customVal,

      customVal2 = 14,
      customVal3,
      normalRatio = 16,
      expand,
      attenuation = 18,
      lightPos,
      diffuse = 20,
      specular,
      ambient = 22,
      emission,
      shininess = 24,
      numLights,
      spotCutoff = 26,
      spotExponent,
      spotDirection = 28,

      backBrightness = 29,
      backBrightAlpha = 30,
      backBrightAlphaReflect = 31,
      backBrightReflect = 32,
      backColor = 33,
      blurRadius = 34,
      cornerRadius = 35,
      cornerRadius2 = 36,
      cornerFeather = 37,
      strokeSize = 38,

      numEntries = 39,
    };

    public static int typeToValue ( CoreConstTypes target ) {
      return (int)target;
    }

    public static CoreConstTypes valueToType ( int value ) {
      return (CoreConstTypes)value;
    }

    /// <summary>
    /// Indexed by the enum's value, so the order here must follow the enum. Entry 39 is the empty
    /// string that numEntries maps to.
    /// </summary>
    public static string[] kConstantNames = {
      "projectionMatrix",
      "mvMatrix",
      "mvpMatrix",
      "normalMatrix",
      "uvMatrix",
      "cubeMatrix",
      "boneMatrix",

      "uni_MatColor",
      "uni_MatAlpha",
      "uni_MatMinAlpha",
      "uni_MatReflect",
      "uni_MatRefract",
      "uni_timing",
      "uni_Custom",

      "uni_Custom2",
      "uni_Custom3",
      "uni_NormalMapRatio",
      "uni_expand",
      "uni_LightAttenuation",
      "uni_LightPosition",
      "uni_LightDiffuse",
      "uni_LightSpecular",
      "uni_LightAmbient",
      "uni_LightEmission",
      "uni_MatShininess",
      "uni_NumLights",
      "uni_SpotlightCosCutoff",
      "uni_SpotlightExponent",
      "uni_SpotlightDirection",

      "uni_BackBrightness",
      "uni_BrightAlpha",
      "uni_BrightAlphaReflect",
      "uni_BrightReflect",
      "uni_BackColor",
      "uni_BlurRadius",
      "uni_CornerRadius",
      "uni_CornerRadius2",
      "uni_Feather",
      "uni_Stroke",

      "",
    };
  }
}
