/*
 * Describes one slot in the CoreTextures table: where its image comes from, the loaded texture,
 * its lifecycle status, its registration and ready counters, and the options used when loading and
 * creating it.
 */
namespace Rendering.Core {
  using Rendering.Mathe;
  using Rendering.Platform;
  public class CoreTexture {
    public string fullPath;
    public string pathName;
    public string fileName = "";
    public string fileParams = "";
    public CoreCubeRef cubemapFile;
    public MyTexture theTexture;
    public MathUV360 type360 = MathUV360.flat360;
    public CoreTextures.textureState textureStatus;
    public int registrationCount;
    public int readyCount;
    public bool estimateType360;
    public bool isRequested;
    public bool textureSmooth;
    public bool textureRepeat;
    public bool textureMipmap;
    public CoreTextures.alphaProcs textureAlphaProc;
  }
}
