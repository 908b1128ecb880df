/*
 * Reads a GIF file's header, global color table and frame descriptions, then draws frames one at a
 * time into a 4-channel bitmap. prepFile must run first: it fills width, height, color maps and
 * the frame list, and the duration. Each goToNextFrame advances (wrapping) and asks the frame to
 * decode into dstBitmap, clearing the buffer or restoring a saved copy according to the previous
 * frame's disposal method. The byte order chosen in prepFile is stored in a static flag shared
 * with GifFrame and with every ImportGif instance.
 */
using System;

using Rendering.Core;
using Rendering.Platform;

namespace Rendering.FileIO {
  public class ImportGif {
    public MyFile srcFile;
    public CoreBitmap dstBitmap;

    public GifLZW decompressor;
    public GifFrame[] theFrames;
    public int numFrames;
    public int width;
    public int height;
    public double duration;
    public int currentFrame;

    public int backgroundIndex;
    public bool is89;

    public byte[][] gColorMap;
    public byte[][] lColorMap;

    static public int kMaxColors=256;

    /// <summary>
    /// Static, so the latest prepFile call on any instance sets it for all readers, and it is
    /// copied into GifFrame.
    /// </summary>
    static bool hostIsBigEndian=false;

    int frameArraySize;
    byte[] previousFrame;


    public ImportGif() {
      srcFile=null;
      dstBitmap=null;

      decompressor=new GifLZW();
      theFrames=null;
      numFrames=0;
      frameArraySize=0;

      width=0;
      height=0;

      duration=0.0f;
      currentFrame=-1;
      backgroundIndex=0;
      is89=false;

      gColorMap=null;
      lColorMap=null;

      previousFrame=null;
    }

    /// <summary>
    /// Reads two bytes as an unsigned value: when hostIsBigEndian is set the byte at filePos is the
    /// high byte, otherwise the low one. For example, bytes 0x40, 0x01 give 320 in the second case.
    /// </summary>
    static private int readUShort(MyFile srcFile,int filePos) {
      int rVal;

      if(hostIsBigEndian) {
        rVal=((int)srcFile.fileBytes[filePos+0])<<8;
        rVal|=((int)srcFile.fileBytes[filePos+1])<<0;
      } else {
        rVal=((int)srcFile.fileBytes[filePos+1])<<8;
        rVal|=((int)srcFile.fileBytes[filePos+0])<<0;
      }

      return rVal;
    }

    public void dispose() {
      int i;

      if(theFrames!=null) {
        for(i=0;i<numFrames;i++)  {
          if(theFrames[i]!=null) {
            theFrames[i].dispose();
            theFrames[i]=null;
          }
        }
        theFrames=null;
      }

      if(gColorMap!=null) {
        for(i=0;i<kMaxColors;i++) {
          gColorMap[i]=null;
        }
        gColorMap=null;
      }

      if(lColorMap!=null) {
        for(i=0;i<kMaxColors;i++) {
          lColorMap[i]=null;
        }
        lColorMap=null;
      }

      if(decompressor!=null) {
        decompressor.dispose();
        decompressor=null;
      }


      if(srcFile!=null) {
        srcFile.dispose();
        srcFile=null;
      }

      if(previousFrame!=null)  {
        previousFrame=null;
      }

      dstBitmap=null;
    }

    public void prepFile(MyFile srcFile,CoreBitmap dstBitmap) {
      this.srcFile=srcFile;
      this.dstBitmap=dstBitmap;

      duration=0.0f;
      currentFrame=-1;

      int filePos=0;

      // 13 bytes is the signature, version and logical screen descriptor; any shorter file, or an
      // unknown signature or version, leaves numFrames at 0.
      if(srcFile.fileBytes==null || srcFile.fileBytes.Length<13) {
        return;
      }

      // BitConverter uses host byte order, so the first four bytes are compared against the
      // signature in both orders to set hostIsBigEndian.
      uint lookAhead=System.BitConverter.ToUInt32(srcFile.fileBytes,0);
      filePos+=4;
      if(lookAhead==0x47494638) {
        hostIsBigEndian=true;
      } else if(lookAhead==0x38464947){
        hostIsBigEndian=false;
      } else {
        return;
      }
      GifFrame.hostIsBigEndian=hostIsBigEndian;

      // The two version bytes are accepted in either order; only the one variant sets is89.
      int pre89=(((int)srcFile.fileBytes[filePos+1])<<8)+((int)srcFile.fileBytes[filePos+0]);
      filePos+=2;
      if(pre89==0x3761) {
        is89=false;
      } else if(pre89==0x6137) {
        is89=false;
      } else if(pre89==0x3961) {
        is89=true;
      } else if(pre89==0x6139) {
        is89=true;
      } else {
        return;
      }

      width=readUShort(srcFile,filePos);
      filePos+=2;

      height=readUShort(srcFile,filePos);
      filePos+=2;

      byte packedFields=srcFile.fileBytes[filePos];
      filePos++;
      // In the packed byte the low three bits give the color table size as a power of two, and bit
      // 7 flags a global color table.
      int bitsPerPixel=(packedFields&7)+1;
      int mapSizeInBytes=bitsPerPixel;
      if(mapSizeInBytes==3) {
        mapSizeInBytes=4;
      }
      if(mapSizeInBytes>4 && mapSizeInBytes<8) {
        mapSizeInBytes=8;
      }
      bool gcFlag=(packedFields&128)!=0;

      backgroundIndex=srcFile.fileBytes[filePos];
      filePos++;

      // Skips the pixel aspect ratio byte, which is not used.
      filePos++;

      if(gcFlag) {
        int numColors=1<<bitsPerPixel;
        // A table running past the file end stops parsing before any frames are read.
        if(filePos+numColors*3>srcFile.fileBytes.Length) {
          return;
        }
        if(gColorMap==null) {
          gColorMap=new byte[kMaxColors][];
          for(int i=0;i<kMaxColors;i++) {
            gColorMap[i]=new byte[3];
          }
        }
        for(int i=0;i<numColors;i++) {
          gColorMap[i][0]=srcFile.fileBytes[filePos+0];
          gColorMap[i][1]=srcFile.fileBytes[filePos+1];
          gColorMap[i][2]=srcFile.fileBytes[filePos+2];
          filePos+=3;
        }
      }

      // calculate how much space we'll need to hold frame info
      // (that's another way of saying "decide now how many images we can hold" :^) )
      numFrames=0;
      // The frame array grows by 16 slots whenever it fills.
      frameArraySize=16;
      theFrames=new GifFrame[frameArraySize];
      for(int i=numFrames;i<frameArraySize;i++) {
        theFrames[i]=null;
      }

      int msTotal=0;
      bool keepGoing=true;
      while(keepGoing) {
        if(numFrames==frameArraySize) {
          // need to expand size of frame array
          frameArraySize+=16;
          GifFrame[] oldFrames=theFrames;
          theFrames=new GifFrame[frameArraySize];
          for(int i=0;i<numFrames;i++) {
            theFrames[i]=oldFrames[i];
          }
          for(int i=numFrames;i<frameArraySize;i++) {
            theFrames[i]=null;
          }
        }
        theFrames[numFrames]=new GifFrame(this);
        theFrames[numFrames].filePosData=filePos;
        // Parsing stops when loadDescription returns false. That last frame is kept unless its end
        // equals its raster start, meaning no image data was found.
        keepGoing=theFrames[numFrames].loadDescription();
        filePos=theFrames[numFrames].filePosEnd;
        if(keepGoing==false && theFrames[numFrames].filePosEnd==theFrames[numFrames].filePosRaster) {
          theFrames[numFrames].dispose();
          theFrames[numFrames]=null;
        } else {
          msTotal+=theFrames[numFrames].delay;
          numFrames++;
        }
      }

      if(numFrames!=0) {
        // Frame delays are in hundredths of a second, so this gives seconds; for example delays 10
        // and 15 give 0.25.
        duration=((double)msTotal)/100.0;
      }
    }

    public void goToFirstFrame() {
      if(currentFrame==0) {
        return;
      } else {
        currentFrame=-1;
        this.goToNextFrame();
      }
    }

    public void goToNextFrame() {
      // A single frame is drawn only once, since later calls return early.
      if(numFrames==0 || (numFrames==1 && currentFrame>=0)) {
        return;
      }

      currentFrame++;
      if(currentFrame>=numFrames) {
        currentFrame=0;
      }

      bool needToZeroBuffer;
      if(dstBitmap.pixelData==null) {
        dstBitmap.width=this.width;
        dstBitmap.height=this.height;
        dstBitmap.alphaIsUsed=false;
        dstBitmap.alphaIsPremultiplied=false;
        dstBitmap.numChannels=4;
        dstBitmap.stride=dstBitmap.width*dstBitmap.numChannels;
        // Rounds the row size up to a multiple of 4; with 4 channels it already is one.
        dstBitmap.stride=(dstBitmap.stride+3)/4*4;
        dstBitmap.pixelData=new byte[dstBitmap.height*dstBitmap.stride];
        needToZeroBuffer=false;
      } else {
        if(this.currentFrame==0) {
          // On wrapping to the first frame the buffer is cleared only when that frame is
          // transparent or does not cover the full image.
          needToZeroBuffer=theFrames[currentFrame].isTransparent || theFrames[currentFrame].width!=width || theFrames[currentFrame].height!=height;
        } else {
          if(this.theFrames[currentFrame-1].disposalMethod==2) {
            needToZeroBuffer=true;
          } else {
            needToZeroBuffer=false;
          }
        }
      }

      // Restoring must run before the snapshot: a frame after a disposal-3 frame starts from the
      // saved image, and a disposal-3 frame saves the buffer as it was before it is drawn.
      if(currentFrame!=0 && theFrames[currentFrame-1].disposalMethod==3 && previousFrame!=null) {
        int previousSize=dstBitmap.height*dstBitmap.stride;
        Array.Copy(previousFrame,dstBitmap.pixelData,previousSize);
      }
      if(theFrames[currentFrame].disposalMethod==3) {
        int previousSize=dstBitmap.height*dstBitmap.stride;
        if(previousFrame==null) {
          previousFrame=new byte[previousSize];
        }
        Array.Copy(dstBitmap.pixelData,previousFrame,previousSize);
      }

      this.theFrames[currentFrame].loadRasterData(needToZeroBuffer);
    }

    public int getCurrentFrame() {
      // Returns -1 until a frame has been drawn, and numFrames-1 when currentFrame is still
      // negative.
      if(dstBitmap.pixelData==null) {
        return -1;
      }
      if(currentFrame>=0) {
        return currentFrame;
      } else {
        return numFrames-1;
      }
    }

    public void abort() {
      for (int i=0;i<numFrames;i++) {
        theFrames[i].abort();
      }
    }
  }
}
