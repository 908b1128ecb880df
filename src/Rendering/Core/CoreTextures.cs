/*
 * Keeps a fixed table of texture slots and moves each slot through loading, bitmap preparation and
 * creation for rendering. The registerTexture overloads claim a slot or share one, counting
 * registrations, and requestTexture marks a slot as wanted. Each call to process advances every
 * wanted slot by at most one step, polling the texture's own state through getState. Slots whose
 * registration count has fallen to zero are released at the start of process. classInit must run
 * before the table is touched; the register overloads and getIndex call it, while the other
 * index-based calls rely on it having run.
 */
using System.Runtime.CompilerServices;
namespace Rendering.Core {
  using Rendering.Mathe;
  using Rendering.Platform;

  public static class CoreTextures {

    /// <summary>
    /// Every index check compares against this table size rather than numberOfTextures, so the
    /// index of an unused slot still passes the checks.
    /// </summary>
    public const int kMaxTextures = 512;

    /// <summary>
    /// Listed in lifecycle order. A slot is settingUp while a register call fills it, then goes
    /// through readyToLoad, loading, readyToPrepare, preparing, prepared and readyToRender. none
    /// marks a free slot, and failed ends a load or preparation.
    /// </summary>
    public enum textureState { none, settingUp, readyToLoad, loading, readyToPrepare, preparing, prepared, readyToRender, failed };
    /// <summary>
    /// loadFile casts this to MyTexture.alphaProcs by numeric value, so each member maps to the
    /// member with the same underlying value there.
    /// </summary>
    public enum alphaProcs { normal, discard, discardIfUnused };

    public static CoreTexture[] theTextures;
    /// <summary>
    /// One more than the highest slot claimed. Path searches and both loops in process stop here,
    /// and process lowers it when the top slot is freed.
    /// </summary>
    private static int numberOfTextures;
    /// <summary>
    /// While this is above zero, textures stop at prepared and are not created for rendering.
    /// suppressInvoke and suppressRevoke raise and lower it.
    /// </summary>
    private static int suppressionCount;
    /// <summary>
    /// Set by process when any texture reports that it needs a refresh, and cleared by
    /// refreshNeeded.
    /// </summary>
    private static bool needsRefresh;
    private static bool textureInitted;

    /// <summary>
    /// Runs only for a slot at readyToLoad. It marks the slot loading first, copies the slot's
    /// options onto a new MyTexture, and then loads either the cube map or the path, with the
    /// split-off parameters appended to the file name again. If the load has already finished, the
    /// status is set here; otherwise the slot stays loading and getState picks up the texture's
    /// progress later.
    /// </summary>
    private static void loadFile ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return; }     // The texture number is valid
      if ( theTextures[textureIndex].textureStatus!=textureState.readyToLoad ) { return; }
      theTextures[textureIndex].textureStatus = textureState.loading;
      theTextures[textureIndex].theTexture = new MyTexture();
      theTextures[textureIndex].theTexture.specIsCubeMap = ( theTextures[textureIndex].cubemapFile!=null );
      theTextures[textureIndex].theTexture.specSmooth = theTextures[textureIndex].textureSmooth;
      theTextures[textureIndex].theTexture.specTileable = theTextures[textureIndex].textureRepeat;
      theTextures[textureIndex].theTexture.specMipmap = theTextures[textureIndex].textureMipmap;
      if ( theTextures[textureIndex].cubemapFile!=null ) {
        theTextures[textureIndex].theTexture.loadFromFile ( theTextures[textureIndex].cubemapFile );
      } else {
        theTextures[textureIndex].theTexture.loadFromFile ( theTextures[textureIndex].pathName, theTextures[textureIndex].fileName+theTextures[textureIndex].fileParams, (MyTexture.alphaProcs)theTextures[textureIndex].textureAlphaProc );
      }
      MyTexture.textureState localState = theTextures[textureIndex].theTexture.getState ();
      if ( localState==MyTexture.textureState.readyToRender ) {
        if ( theTextures[textureIndex].theTexture.specIsCubeMap ) {
          theTextures[textureIndex].type360 = MathUV360.cubemap;
        } else {
          theTextures[textureIndex].type360 = MathUV360.flat360;
        }
        // The mipmap flag is read back from the texture, so later registration matching compares
        // the value the texture ended up with.
        theTextures[textureIndex].textureMipmap = theTextures[textureIndex].theTexture.specMipmap;
        theTextures[textureIndex].textureStatus = CoreTextures.textureState.readyToRender;
      } else if ( localState==MyTexture.textureState.failed ) {
        theTextures[textureIndex].textureStatus = CoreTextures.textureState.failed;
      }
    }

    /// <summary>
    /// Runs only at readyToPrepare and marks the slot preparing; getState later moves it to
    /// prepared or failed based on the texture's own state. Only a cube map can ask for its sides
    /// to be arranged automatically.
    /// </summary>
    private static void prepareBitmap ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return; }     // The texture number is valid
      if ( theTextures[textureIndex].textureStatus!=textureState.readyToPrepare ) { return; }
      theTextures[textureIndex].textureStatus = CoreTextures.textureState.preparing;
      bool autoArrangeSides = (theTextures[textureIndex].cubemapFile != null) ? theTextures[textureIndex].cubemapFile.autoArrangeSides : false;
      theTextures[textureIndex].theTexture.prepareBitmap ( autoArrangeSides );
    }

    /// <summary>
    /// Creates the renderable texture from a prepared slot, using the slot's smoothing, repeat and
    /// mipmap options. readyCount rises here and in unloadTexture, so a change in getReadyCount
    /// shows that the slot became renderable or was unloaded since it was last read.
    /// </summary>
    private static void prepareForRender ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return; }     // The texture number is valid
      if ( theTextures[textureIndex].textureStatus!=textureState.prepared ) { return; }
      theTextures[textureIndex].theTexture.createTexture ( theTextures[textureIndex].textureSmooth, theTextures[textureIndex].textureRepeat, theTextures[textureIndex].textureMipmap );
      theTextures[textureIndex].textureStatus = CoreTextures.textureState.readyToRender;
      theTextures[textureIndex].readyCount++;
    }

    /// <summary>
    /// Synchronized on the class, so two threads claiming a slot at once cannot both get the same
    /// free index. The slot is marked settingUp before the lock is released, which hides it from
    /// other callers and makes process leave it alone until the register call sets its real status.
    /// Returns -1 when all 512 slots are in use.
    /// </summary>
    [MethodImpl ( MethodImplOptions.Synchronized )]
    private static int obtainTextureIndex () {              // Find an open textureIndex spot, or -1 if we couldn't find one.
      int index = 0;
      while ( index<kMaxTextures && theTextures[index].textureStatus!=textureState.none ) { index++; }
      if ( index>=kMaxTextures ) { return -1; }
      theTextures[index].textureStatus = CoreTextures.textureState.settingUp;
      return index;
    }

    /// <summary>
    /// The body runs only once. All descriptors are created up front, so every slot can be indexed
    /// without null checks.
    /// </summary>
    public static void classInit () {
      if ( textureInitted ) { return; }
      textureInitted = true;
      if ( theTextures==null ) {
        theTextures = new CoreTexture[kMaxTextures];        // Allocate array of texture descriptor objects.
        for ( int index = 0; index<kMaxTextures; index++ ) {
          theTextures[index] = new CoreTexture ();
        }
      }
    }

    /// <summary>
    /// Returns the flag and clears it, so each refresh reported by process is seen by only one
    /// caller.
    /// </summary>
    public static bool refreshNeeded () {
      bool needed = needsRefresh;
      needsRefresh = false;
      return needed;
    }

    /// <summary>
    /// Out-of-range indexes read as none. While a slot is loading or preparing, this polls its
    /// texture and copies readyToPrepare, prepared or failed into the slot; any other texture state
    /// leaves the slot unchanged. A slot with no texture yet counts as still loading.
    /// </summary>
    public static textureState getState ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return textureState.none; }     // The texture number is valid
      if ( theTextures[textureIndex].textureStatus==textureState.loading || theTextures[textureIndex].textureStatus==textureState.preparing ) {
        MyTexture.textureState localState = ( theTextures[textureIndex].theTexture==null ) ? MyTexture.textureState.loading : theTextures[textureIndex].theTexture.getState ();
        if ( localState==MyTexture.textureState.readyToPrepare ) {
          theTextures[textureIndex].textureStatus = textureState.readyToPrepare;
        } else if ( localState==MyTexture.textureState.prepared ) {
          // When estimateType360 is set, the projection is chosen on reaching prepared. A cube map
          // gives cubemap; otherwise the bitmap's own estimate is used, falling back to flat360
          // when no bitmap is available.
          if ( theTextures[textureIndex].estimateType360 ) {
            if ( theTextures[textureIndex].cubemapFile!=null ) {
              theTextures[textureIndex].type360 = MathUV360.cubemap;
            } else if ( theTextures[textureIndex].theTexture!=null && theTextures[textureIndex].theTexture.bitmapImage!=null && theTextures[textureIndex].theTexture.bitmapImage.coreBitmap!=null ) {
              theTextures[textureIndex].type360 = theTextures[textureIndex].theTexture.bitmapImage.coreBitmap.estimateType360 ();
            } else {
              theTextures[textureIndex].type360 = MathUV360.flat360;
            }
          }
          theTextures[textureIndex].textureStatus = CoreTextures.textureState.prepared;
        } else if ( localState == MyTexture.textureState.failed ) {
          theTextures[textureIndex].textureStatus = CoreTextures.textureState.failed;
        }
      }
      return theTextures[textureIndex].textureStatus;
    }

    /// <summary>
    /// Returns the texture's error text, or an empty string when there is no texture or no error;
    /// it never returns null.
    /// </summary>
    public static string getStateText ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return ""; }     // The texture number is valid
      if ( theTextures[textureIndex].theTexture==null ) { return ""; }
      string a = theTextures[textureIndex].theTexture.stateError;
      if ( a!=null ) { return a; }
      return "";
    }

    /// <summary>
    /// Only sets the flag; process does the actual work on its next passes.
    /// </summary>
    public static void requestTexture ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return; }
      theTextures[textureIndex].isRequested = true;
    }

    /// <summary>
    /// Acts only on a failed slot. It clears the error text and puts the slot back to readyToLoad
    /// with a request, so the next process call loads it again into a new MyTexture.
    /// </summary>
    public static void tryAgain ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return; }
      if ( theTextures[textureIndex].textureStatus!=textureState.failed ) { return; }
      theTextures[textureIndex].theTexture.stateError = "";
      theTextures[textureIndex].textureStatus = textureState.readyToLoad;
      theTextures[textureIndex].isRequested = true;
    }

    /// <summary>
    /// Wraps a texture the caller has already built. The slot gets no path, so getIndex and the
    /// path-based overloads never find or share it. A texture that is already readyToRender is
    /// usable at once; any other state starts the slot at readyToPrepare and requests it, so
    /// process prepares and creates it.
    /// </summary>
    public static int registerTexture ( MyTexture theTexture, bool smoothScaling, bool repeating, bool useMipmap ) {
      classInit ();
      alphaProcs alphaProc = alphaProcs.normal;
      int textureIndex = obtainTextureIndex ();
      if ( textureIndex<0 ) { return textureIndex; }      // An error
      theTextures[textureIndex].theTexture = theTexture;
      theTextures[textureIndex].fullPath = null;
      theTextures[textureIndex].pathName = null;
      theTextures[textureIndex].fileName = null;
      theTextures[textureIndex].textureSmooth = smoothScaling;
      theTextures[textureIndex].textureRepeat = repeating;
      theTextures[textureIndex].textureMipmap = useMipmap;
      theTextures[textureIndex].textureAlphaProc = alphaProc;
      theTextures[textureIndex].readyCount = 0;
      theTextures[textureIndex].isRequested = false;
      theTextures[textureIndex].registrationCount = 1;
      if ( textureIndex>=numberOfTextures ) { numberOfTextures = textureIndex+1; }
      if ( theTexture.getState ()==MyTexture.textureState.readyToRender ) {
        theTextures[textureIndex].textureStatus = textureState.readyToRender;
      } else {
        theTextures[textureIndex].textureStatus = textureState.readyToPrepare;
        theTextures[textureIndex].isRequested = true;
      }
      return textureIndex;
    }

    /// <summary>
    /// Registers a cube map with its common name followed by '*' as the file name. beginLoading is
    /// passed down as false so that the slot is requested only after its cube reference is attached
    /// below. This order matters because loadFile checks cubemapFile to choose between cube and
    /// single-file loading.
    /// </summary>
    public static int registerTexture ( CoreCubeRef cubemapFile, bool smoothScaling, bool repeating, bool useMipmap, bool beginLoading ) {
      classInit ();
      string fileName = cubemapFile.getCommonName ( true, true )+"*";
      int textureIndex = registerTexture ( cubemapFile.filePath, fileName, smoothScaling, repeating, useMipmap, alphaProcs.normal, false );
      if ( textureIndex<0 ) { return textureIndex; }      // An error
      // The slot keeps its own CoreCubeRef, filled by copy, which process disposes of when the
      // slot is freed.
      theTextures[textureIndex].cubemapFile = new CoreCubeRef ();
      theTextures[textureIndex].cubemapFile.copy ( cubemapFile );
      if ( beginLoading && textureIndex>=0 ) {
        requestTexture ( textureIndex );
      }
      return textureIndex;
    }

    /// <summary>
    /// Returns the slot for this file. An existing slot is shared when the full path and the
    /// smoothing, repeat and mipmap options all match, and in that case only the registration count
    /// rises. fileParams and alphaProc are not part of the match, so a shared slot keeps the values
    /// from its first registration. Returns -1 when no slot is free.
    /// </summary>
    public static int registerTexture ( string pathName, string fileName, bool smoothScaling, bool repeating, bool useMipmap, alphaProcs alphaProc, bool beginLoading ) {
      classInit ();
      string fileParams, fullPath;
      // Splits at the first '?' and keeps the '?' in the parameters: "wood.png?a=1" gives fileName
      // "wood.png" and fileParams "?a=1". Only the bare file name goes into fullPath.
      if ( fileName.Contains ( "?" ) ) { //extract parameters
        int qpos = fileName.IndexOf ( "?" );
        fileParams = fileName.Substring ( qpos );
        fileName = fileName.Substring ( 0, qpos );
      } else {
        fileParams = "";
      }
      if ( pathName!=null && pathName.Length>0 ) {
        fullPath = MyFile.getFullPath ( pathName, fileName, false );
      } else {
        fullPath = fileName;
      }
      int textureIndex = -1;            // Search for already registered texture.
      for ( int index = 0; index<numberOfTextures; index++ ) {
        if ( theTextures[index].fullPath!=null && fullPath.Equals ( theTextures[index].fullPath ) && smoothScaling==theTextures[index].textureSmooth && repeating==theTextures[index].textureRepeat && useMipmap==theTextures[index].textureMipmap ) {
          textureIndex = index;
          break;
        }
      }
      // A new slot starts at readyToLoad with no texture, and loading begins only once the slot is
      // requested.
      if ( textureIndex<0 ) {                       // Not already registered, find the next open slot.
        textureIndex = obtainTextureIndex ();
        if ( textureIndex<0 ) { return textureIndex; }      // An error
        theTextures[textureIndex].theTexture = null;
        theTextures[textureIndex].fullPath = fullPath;
        theTextures[textureIndex].pathName = pathName;
        theTextures[textureIndex].fileName = fileName;
        theTextures[textureIndex].fileParams = fileParams;
        theTextures[textureIndex].textureSmooth = smoothScaling;
        theTextures[textureIndex].textureRepeat = repeating;
        theTextures[textureIndex].textureMipmap = useMipmap;
        theTextures[textureIndex].textureAlphaProc = alphaProc;
        theTextures[textureIndex].readyCount = 0;
        theTextures[textureIndex].isRequested = false;
        theTextures[textureIndex].registrationCount = 1;
        if ( textureIndex>=numberOfTextures ) { numberOfTextures = textureIndex+1; }
        theTextures[textureIndex].textureStatus = textureState.readyToLoad;
      } else {
        theTextures[textureIndex].registrationCount++;      // It was already registered, but account for this new registration.
      }
      if ( beginLoading && textureIndex>=0 ) {
        requestTexture ( textureIndex );
      }
      return textureIndex;
    }

    public static int registerTexture ( string pathName, string fileName, bool smoothScaling, bool repeating, bool useMipmap, alphaProcs alphaProc ) {
      return registerTexture ( pathName, fileName, smoothScaling, repeating, useMipmap, alphaProc, true );
    }

    public static int registerTexture ( string pathName, string fileName, bool smoothScaling, bool repeating, bool useMipmap ) {
      return registerTexture ( pathName, fileName, smoothScaling, repeating, useMipmap, alphaProcs.normal, true );
    }

    /// <summary>
    /// Adds a registration to a slot the caller already holds. Each call needs a matching
    /// unregisterTexture before process can free the slot.
    /// </summary>
    public static void registerTexture ( int textureIndex ) {               // Extra registration
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return; }     // The texture number is valid
      theTextures[textureIndex].registrationCount++;
    }

    /// <summary>
    /// Stops at zero. Once the count is zero, process frees the slot on a later pass, unless the
    /// slot is settingUp, loading or preparing at that moment.
    /// </summary>
    public static void unregisterTexture ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return; }     // The texture number is valid
      if ( theTextures[textureIndex].registrationCount==0 ) { return; }
      theTextures[textureIndex].registrationCount--;
    }

    /// <summary>
    /// Drops the loaded texture but keeps the registration, path and cube reference. The slot
    /// returns to readyToLoad and loads again when it is next requested.
    /// </summary>
    public static void unloadTexture ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return; }     // The texture number is valid
      if ( theTextures[textureIndex].theTexture!=null ) {
        theTextures[textureIndex].theTexture.dispose ();
        theTextures[textureIndex].theTexture = null;
      }
      theTextures[textureIndex].readyCount++;
      theTextures[textureIndex].isRequested = false;
      theTextures[textureIndex].textureStatus = textureState.readyToLoad;
    }

    /// <summary>
    /// Finds the first slot whose full path matches, ignoring any '?' parameters and the sampling
    /// options, and returns -1 if there is none. It does not add a registration.
    /// </summary>
    public static int getIndex ( string pathName, string fileName ) {
      classInit ();
      string fullPath;
      if ( fileName.Contains ( "?" ) ) { // exclude parameters
        int qpos = fileName.IndexOf ( "?" );
        fileName = fileName.Substring ( 0, qpos );
      }
      if ( pathName!=null && pathName.Length>0 ) {
        fullPath = MyFile.getFullPath ( pathName, fileName, false );
      } else {
        fullPath = fileName;
      }
      for ( int index = 0; index<numberOfTextures; index++ ) {
        if ( theTextures[index].fullPath!=null && fullPath.Equals ( theTextures[index].fullPath ) ) {
          return index;
        }
      }
      return -1;
    }

    /// <summary>
    /// Returns null until the slot reaches readyToRender, even when a texture object already
    /// exists.
    /// </summary>
    public static MyTexture getTexture ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return null; }     // The texture number is valid
      if ( theTextures[textureIndex].textureStatus!=textureState.readyToRender ) { return null; }
      return theTextures[textureIndex].theTexture;
    }

    public static int getReadyCount ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return 0; }     // The texture number is valid
      return theTextures[textureIndex].readyCount;
    }

    public static bool textureIsCubeMap ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return false; }     // The texture number is valid
      return ( theTextures[textureIndex].cubemapFile!=null );
    }

    /// <summary>
    /// This check and textureHasAlpha both report false when the slot has no texture, for example
    /// before loading or after unloadTexture.
    /// </summary>
    public static bool textureIsPremultiplied ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return false; }     // The texture number is valid
      if ( theTextures[textureIndex].theTexture==null ) { return false; }
      return theTextures[textureIndex].theTexture.specPremultiplied;
    }

    public static bool textureHasAlpha ( int textureIndex ) {
      if ( textureIndex<0 || textureIndex>=kMaxTextures ) { return false; }     // The texture number is valid
      if ( theTextures[textureIndex].theTexture==null ) { return false; }
      return theTextures[textureIndex].theTexture.specHasAlpha;
    }

    /// <summary>
    /// The first loop frees unregistered slots from the top down. The second loop advances each
    /// requested slot by at most one step. The method returns false while any requested slot is
    /// still between readyToLoad and readyToRender, except a slot held at prepared.
    /// </summary>
    public static bool process ( double elapsedTime ) {
      if ( numberOfTextures==0 ) { return true; }
      // A gap above 2 is replaced by 1/60 before it is passed to each texture's process.
      if ( elapsedTime>2 ) { elapsedTime = 1.0/60.0; }
      bool loadAllowed = true;
      // Walking downward lets the count shrink across a run of freed top slots. For example, with
      // numberOfTextures at 5 and slots 4 and 3 freed, it drops to 4 and then to 3; a freed slot
      // below a used one leaves the count unchanged.
      for ( int index = numberOfTextures-1; index>=0; index-- ) {
        // Slots still loading or preparing are skipped here and freed on a later pass, once
        // getState has moved them on.
        if ( theTextures[index].registrationCount==0
          && theTextures[index].textureStatus!=textureState.none
          && theTextures[index].textureStatus!=textureState.settingUp   // Don't mess with the texture slot while the client is still settingUp.
          && theTextures[index].textureStatus!=textureState.loading
          && theTextures[index].textureStatus!=textureState.preparing
          ) {
          if ( theTextures[index].theTexture!=null ) {
            theTextures[index].theTexture.dispose ();
            theTextures[index].theTexture = null;
          }
          if ( theTextures[index].cubemapFile!=null ) {
            theTextures[index].cubemapFile.dispose ();
            theTextures[index].cubemapFile = null;
          }
          if ( index==numberOfTextures-1 ) { numberOfTextures--; }
          theTextures[index].fullPath = null;
          theTextures[index].pathName = null;
          theTextures[index].fileName = null;
          theTextures[index].readyCount = 0;
          theTextures[index].isRequested = false;
          theTextures[index].textureStatus = textureState.none;
        }
      }
      for ( int index = 0; index<numberOfTextures; index++ ) {
        if ( theTextures[index].theTexture!=null ) {
          theTextures[index].theTexture.process ( elapsedTime );
          if ( theTextures[index].theTexture.refreshNeeded () ) { needsRefresh = true; }
        }
        // Free slots and slots being set up are skipped, even if they are flagged as requested.
        if ( theTextures[index].isRequested && theTextures[index].textureStatus!=textureState.none && theTextures[index].textureStatus!=textureState.settingUp ) {
          // getState runs first, so a load or preparation that finished since the last pass is
          // seen before the step is chosen.
          textureState localState = getState ( index );
          bool tryAgain = false;
          switch ( localState ) {
            case textureState.readyToLoad:
              loadFile ( index );
              tryAgain = true;
              break;
            case textureState.readyToPrepare:
              prepareBitmap ( index );
              tryAgain = true;
              break;
            case textureState.prepared:
              // While suppressed, a prepared slot waits here and does not turn loadAllowed false.
              if ( suppressionCount==0 ) {
                prepareForRender ( index );
                tryAgain = true;
              }
              break;
          }
          // Reading the state again lets a step that finished at once, such as a load that
          // returned readyToRender, clear the request in the same pass.
          if ( tryAgain ) {
            localState = getState ( index );
          }
          if ( localState == textureState.readyToRender || localState == textureState.failed ) {
            theTextures[index].isRequested = false;
          } else if ( localState!=textureState.prepared ) {
            loadAllowed = false;
          }
        }
      }
      return loadAllowed;
    }

    /// <summary>
    /// Each suppressInvoke needs a matching suppressRevoke before prepared textures are created
    /// again.
    /// </summary>
    public static void suppressInvoke () {
      suppressionCount++;
    }

    public static void suppressRevoke () {
      suppressionCount--;
    }
  }
}
