/*
 * Reads a TIFF-style directory tree from a stream into MyExifTag entries. It finds where the tree
 * starts, reads each entry's type, count and value, follows pointer tags into child directories,
 * and then answers tag lookups, text descriptions and thumbnail questions over what it read. A
 * caller enters through the five-argument parseIFD with a group and a relative offset;
 * searchForEXIF moves the stream to the directory's entry count, and the two-argument parseIFD
 * reads the entries. Positions are tracked in byteIndex, an offset from the start of the block, so
 * a stored offset becomes a relative seek of offset minus byteIndex. The make and model tags
 * choose makerGroup through getMaker before the maker-note tag is followed, and a thread-static
 * set of directory positions stops a chain of pointers from re-entering a directory it is already
 * inside.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Rendering.Platform {
  /// <summary>
  /// One directory of tags plus the state needed to read it: byte order, the current group, and the
  /// camera make and model. Child directories are reached through each tag's exifIFDs and numIFDs.
  /// </summary>
  public class MyExifIFD {
    /// <summary>
    /// Heading text chosen by description() using (int)exifGroup as the index. The order of the
    /// entries must follow the group values, and index 0 is the entry for no group.
    /// </summary>
    public static string[] kGroupName = {
      "nil",
      "IFD0",
      "IFD1",
      "IFD2",
      "IFD3",
      "Exif IFD",
      "Interop IFD",
      "GPS info",
      "Panasonic Raw",
      "Apple",
      "Canon",
      "Casio",
      "Epson",
      "FujiFilm",
      "Hasselblad",
      "Kodak",
      "Leica",
      "Mamiya",
      "Minolta",
      "Nikon",
      "Olympus",
      "OnePlus",
      "Panasonic",
      "Pentax",
      "Phase One",
      "Ricoh",
      "Samsung",
      "Sanyo",
      "Sony",
      "Leica Subdir",
      "Nikon Preview IFD",
      "Olympus Equipment",
      "Olympus Camera settings",
      "Olympus Raw Development",
      "Olympus Raw Dev 2",
      "Olympus Image Processing",
      "Olympus Focus Info",
      "Olympus Raw Info",
      "Olympus Main Info",
      "Panasonic Camera",
      "Ricoh subdir",
      "Samsung Preview IFD",
      "Sub-IFD0",
      "Sub-IFD1",
      "Sub-IFD2",
      "Sub-IFD3",
    };

    /// <summary>
    /// Must equal the number of entries in kGroupName (46 as listed). description() checks the
    /// group number against it before indexing the array.
    /// </summary>
    public const int kNumGroups = 46;
    /// <summary>
    /// Four-byte signatures that searchForEXIF matches one byte at a time. Entry i is tracked by
    /// exifIndex[i]. A byte of 0x55 also counts as a match wherever a signature expects 0x2A.
    /// </summary>
    private static int[][] kExifMarkers = {
      new int[] { 0x49, 0x49, 0x2A, 0x00 },  // Little-endian ordering
      new int[] { 0x49, 0x49, 0x52, 0x4F },  // Samsung, plus some others?
      new int[] { 0x49, 0x49, 0x52, 0x53 },  // Panasonic RAW images
      new int[] { 0x4D, 0x4D, 0x00, 0x2A },  // Other ordering (TIFF RFC)
      new int[] { 0x4D, 0x4D, 0x4F, 0x52 },  // Sony A100 ARW, plus others?
      new int[] { 0x4D, 0x61, 0x6B, 0x4E }   // Olympus & Sony (Konica Minolta), plus others?
    };

    /// <summary>
    /// Used with a search size of 8256, where only the final signature is tried. With any other
    /// size, every signature except the final one is tried.
    /// </summary>
    private static int kNumExifMarkers = kExifMarkers.Length;

    /// <summary>
    /// Four-character IDs compared against the four bytes just before a matched signature. Index i
    /// here pairs with kCanonGroups[i].
    /// </summary>
    private static string[] kCanonTags = {
      "CCTP",
      "CMT1",
      "CMT2",
      "CMT3",
      "CMT4",
      "CNCV",
      "CNOP",
      "CNTH",
      "THMB"
    };

    /// <summary>
    /// Parallel to kCanonTags: the group assigned when that ID precedes the signature. An IFD3
    /// entry makes searchForEXIF skip the whole block and search again for IFD0.
    /// </summary>
    private static MyExifGroup[] kCanonGroups = {  // These refer to the top-level TIFF structure
      MyExifGroup.IFD3,       // CCTP
      MyExifGroup.IFD0,       // Cmt1, IFD0
      MyExifGroup.Exif,       // Cmt2, Exif IFD
      MyExifGroup.MakerCanon, // Cmt3, Canon makernote
      MyExifGroup.GPS_Info,   // Cmt4, GPS info
      MyExifGroup.IFD3,       // CNCV
      MyExifGroup.IFD3,       // CNOP
      MyExifGroup.IFD3,       // CNTH?
      MyExifGroup.IFD3        // THMB
    };

    /// <summary>
    /// Loop bound for the kCanonTags comparison in searchForEXIF.
    /// </summary>
    private static int kCanonNumTags = kCanonTags.Length;

    /// <summary>
    /// Filled from tags 271 and 272 of a top-level directory and read by getMaker. These start as
    /// empty strings so that ToLower and EndsWith can run before either tag is seen.
    /// </summary>
    public string cameraMake;
    public string cameraModel;

    /// <summary>
    /// Decides how this directory is searched and read and which pointer tags are followed.
    /// searchForEXIF resets it to none and sets it again only when it finds a start.
    /// </summary>
    public MyExifGroup exifGroup;
    /// <summary>
    /// Group used to read the maker-note tag (37500). It stays none until getMaker, tag 0xC6D2 or a
    /// Panasonic RAW search sets it.
    /// </summary>
    public MyExifGroup makerGroup;
    
    /// <summary>
    /// Slots 0 to numTags-1 hold tags. Any slots beyond that, up to numAllocated, are spare
    /// capacity from addRoomForTags.
    /// </summary>
    public MyExifTag[] exifTags;
    /// <summary>
    /// Count of tags read so far. Repeated calls to parseIFD on one instance append to the same
    /// array.
    /// </summary>
    public int numTags;
    
    /// <summary>
    /// Only the value 2 is tested: it adds Casio to the groups that get a header search.
    /// </summary>
    public int userData; // Makernote type: 1 = old Casio, 2 = new one

    /// <summary>
    /// Set only when dataLength is larger than the final byteIndex of parseIFD. For example,
    /// dataLength 500 with byteIndex 420 gives 80.
    /// </summary>
    public uint offsetToEndOfBlock; // Offset from (first byte) of the end of the block to the beginning (from IFD zero)

    /// <summary>
    /// Starts as the machine's order. It is overwritten by the signature bytes, by maker-note
    /// byte-order marks, or by the entry-count swap test. The read helpers reverse bytes whenever
    /// it differs from the machine.
    /// </summary>
    public bool isLittleEndian;

    /// <summary>
    /// Four-byte scratch buffer shared by all three read helpers. Each read overwrites it, so a
    /// value must be taken out before the next read.
    /// </summary>
    private byte[] fileData;
    /// <summary>
    /// Capacity of exifTags. Zero means no array exists yet, so the next addRoomForTags allocates
    /// instead of growing.
    /// </summary>
    private int numAllocated;
    /// <summary>
    /// Non-zero only when a Canon-style ID was matched: the block size minus the 12 bytes already
    /// consumed. It feeds offsetToEndOfBlock.
    /// </summary>
    private uint dataLength;

    // Stream positions of the directories currently being parsed on this thread
    [ThreadStatic]
    private static HashSet<long> directoriesInProgress;

    /// <summary>
    /// Starts with no group, no tags and machine byte order. searchForEXIF or the parse methods set
    /// the real values.
    /// </summary>
    public MyExifIFD() {
      cameraMake = "";
      cameraModel = "";

      exifGroup = MyExifGroup.none;
      makerGroup = MyExifGroup.none;
      exifTags = null;
      numTags = 0;
      numAllocated = 0;
      
      userData = 0;

      offsetToEndOfBlock = 0;
      dataLength = 0;

      isLittleEndian = BitConverter.IsLittleEndian;

      // Allocated once and sized for the largest helper read (four bytes).
      fileData = new byte[4];
    }

    /// <summary>
    /// Reads four bytes as a signed value in the file's byte order. If fewer than four bytes come
    /// back, result is 0 and the method returns false. Callers treat that as the end of the
    /// directory.
    /// </summary>
    private bool readInt32(Stream fileStream, out int result) {
      if (fileStream.Read(fileData, 0, 4) != 4) {
        result = 0;
        return false;
      }

      // For example, the file bytes 01 00 00 00 in a big-endian file are reversed on a
      // little-endian machine to 00 00 00 01, which gives 1.
      if (isLittleEndian != BitConverter.IsLittleEndian) {
        Array.Reverse(fileData, 0, 4);
      }

      result = BitConverter.ToInt32(fileData, 0);

      return true;
    }

    /// <summary>
    /// Same as readInt32 but for two bytes. The value is zero-extended into an int, so it lies
    /// between 0 and 65535 and is never negative.
    /// </summary>
    private bool readUInt16(Stream fileStream, out int result) {
      if (fileStream.Read(fileData, 0, 2) != 2) {
        result = 0;
        return false;
      }

      if (isLittleEndian != BitConverter.IsLittleEndian) {
        Array.Reverse(fileData, 0, 2);
      }

      result = BitConverter.ToUInt16(fileData, 0);

      return true;
    }

    /// <summary>
    /// Unsigned four-byte read, used for offsets, so values above 2^31 keep their magnitude.
    /// </summary>
    private bool readUInt32(Stream fileStream, out uint result) {
      if (fileStream.Read(fileData, 0, 4) != 4) {
        result = 0;
        return false;
      }

      if (isLittleEndian != BitConverter.IsLittleEndian) {
        Array.Reverse(fileData, 0, 4);
      }

      result = BitConverter.ToUInt32(fileData, 0);

      return true;
    }

    /// <summary>
    /// Disposes each owned tag up to numTags and drops the arrays. Afterwards the read helpers have
    /// no buffer, so this instance must not parse again.
    /// </summary>
    public void dispose() {
      cameraMake = null;
      cameraModel = null;

      if (exifTags != null) {
        for (int i = 0; i < numTags; i++) {
          if (exifTags[i] != null) {
            exifTags[i].dispose();
            exifTags[i] = null;
          }
        }
        exifTags = null;
      }

      numTags = 0;
      numAllocated = 0;

      if (fileData != null) {
        fileData = null;
      }
    }

    /// <summary>
    /// True for the standard TIFF and Exif directory groups, plus the Panasonic RAW, preview and
    /// sub-IFD groups. parseIFD uses it to decide whether to capture make and model and follow the
    /// standard pointer tags; findTag uses it to decide which children to search.
    /// </summary>
    public bool isTopLevel() {
      return ((exifGroup == MyExifGroup.IFD0) ||
              (exifGroup == MyExifGroup.IFD1) ||
              (exifGroup == MyExifGroup.IFD2) ||
              (exifGroup == MyExifGroup.IFD3) ||
              (exifGroup == MyExifGroup.RawPanasonic) ||
              (exifGroup == MyExifGroup.NikonPreview) ||
              (exifGroup == MyExifGroup.SamsungPreview) ||
              (exifGroup == MyExifGroup.Sub_0) ||
              (exifGroup == MyExifGroup.Sub_1) ||
              (exifGroup == MyExifGroup.Sub_2) ||
              (exifGroup == MyExifGroup.Sub_3) ||
              (exifGroup == MyExifGroup.Exif) ||
              (exifGroup == MyExifGroup.Interop) ||
              (exifGroup == MyExifGroup.GPS_Info));
    }
    
    /// <summary>
    /// True for the twenty maker-note groups. parseIFD uses it to allow a byte-order flip when the
    /// entry count looks swapped.
    /// </summary>
    public bool isMakerNotes() {
      return ((exifGroup == MyExifGroup.MakerApple) ||
              (exifGroup == MyExifGroup.MakerCanon) ||
              (exifGroup == MyExifGroup.MakerCasio) ||
              (exifGroup == MyExifGroup.MakerEpson) ||
              (exifGroup == MyExifGroup.MakerFujiFilm) ||
              (exifGroup == MyExifGroup.MakerHasselblad) ||
              (exifGroup == MyExifGroup.MakerKodak) ||
              (exifGroup == MyExifGroup.MakerLeica) ||
              (exifGroup == MyExifGroup.MakerMamiya) ||
              (exifGroup == MyExifGroup.MakerMinolta) ||
              (exifGroup == MyExifGroup.MakerNikon) ||
              (exifGroup == MyExifGroup.MakerOlympus) ||
              (exifGroup == MyExifGroup.MakerOnePlus) ||
              (exifGroup == MyExifGroup.MakerPanasonic) ||
              (exifGroup == MyExifGroup.MakerPentax) ||
              (exifGroup == MyExifGroup.MakerPhaseOne) ||
              (exifGroup == MyExifGroup.MakerRicoh) ||
              (exifGroup == MyExifGroup.MakerSamsung) ||
              (exifGroup == MyExifGroup.MakerSanyo) ||
              (exifGroup == MyExifGroup.MakerSony));
    }

    public bool isMakerRAW() {
      return (exifGroup == MyExifGroup.RawPanasonic);
    }

    /// <summary>
    /// Maker notes, optionally the Panasonic RAW group, plus the maker-specific subdirectory and
    /// preview groups listed below.
    /// </summary>
    public bool isMaker(bool includeRAW) {
      if (isMakerNotes()) {
        return true;
      }

      if (includeRAW && isMakerRAW()) {
        return true;
      }

      // These don't fall into the Maker category, but have been included to make things easier
      if ((exifGroup == MyExifGroup.LeicaSubIFD) ||
          (exifGroup == MyExifGroup.SamsungPreview) ||
          (exifGroup == MyExifGroup.NikonPreview) ||
          (exifGroup == MyExifGroup.OlympusEquipment) ||
          (exifGroup == MyExifGroup.OlympusCamera) ||
          (exifGroup == MyExifGroup.OlympusRawDev) ||
          (exifGroup == MyExifGroup.OlympusRawDev2) ||
          (exifGroup == MyExifGroup.OlympusImageProc) ||
          (exifGroup == MyExifGroup.OlympusFocus) ||
          (exifGroup == MyExifGroup.OlympusRawInfo) ||
          (exifGroup == MyExifGroup.OlympusMainInfo) ||
          (exifGroup == MyExifGroup.PanasonicCamera) ||
          (exifGroup == MyExifGroup.RicohSubdir)) {
        return true;
      }

      return false;
    }
    
    /// <summary>
    /// Maps the make and model strings to a maker-note group, and the first test that matches wins.
    /// Panasonic RAW and the Ricoh GR check come first. After that, when a model is present only
    /// the lowercased model is searched. For example, model "NIKON D850" becomes "nikon d850" and
    /// returns MakerNikon.
    /// </summary>
    public MyExifGroup getMaker() {
      if (exifGroup == MyExifGroup.RawPanasonic) {
        return MyExifGroup.MakerPanasonic;
      }

      // Make containing "ricoh" and a model containing "GR " or ending in "GR", but not containing
      // "III", returns Ricoh here before any substring tests.
      if (cameraMake.ToLower().Contains("ricoh") && 
          (cameraModel.Contains("GR ") || cameraModel.EndsWith("GR")) &&
           !cameraModel.Contains("III")) {
        return MyExifGroup.MakerRicoh;
      }

      // With an empty model the text is the lowercased make followed by " | ", so the tests below
      // then match on the make alone.
      string model = (cameraModel.Length != 0)
                   ? cameraModel.ToLower()
                   : (cameraMake.ToLower() + " | " + cameraModel.ToLower());

      if (model.Contains("apple") || model.Contains("iphone")) {
        return MyExifGroup.MakerApple;
      }
      
      if (model.Contains("canon")) {
        return MyExifGroup.MakerCanon;
      }
      
      if (model.Contains("casio")) {
        return MyExifGroup.MakerCasio;
      }
      
      if (model.Contains("fuji")) {
        return MyExifGroup.MakerFujiFilm;
      }
      
      if (model.Contains("hasselblad")) {
        return MyExifGroup.MakerHasselblad;
      }

      if (model.Contains("leica")) {
        return MyExifGroup.MakerLeica;
      }

      if (model.Contains("mamiya")) {
        return MyExifGroup.MakerMamiya;
      }
      
      if (model.Contains("minolta")) {
        return MyExifGroup.MakerMinolta;
      }
      
      if (model.Contains("nikon")) {
        return MyExifGroup.MakerNikon;
      }
      
      // The "OM" prefix tests use the original case of make and model, not the lowercased text.
      if (model.Contains("olympus") || 
          cameraMake.StartsWith("OM") || cameraModel.StartsWith("OM") ||
          model.Contains("epson")) {
        return MyExifGroup.MakerOlympus;
      }

      if (model.Contains("oneplus")) {
        return MyExifGroup.MakerOnePlus;
      }

      if (model.Contains("panasonic")) {
        return MyExifGroup.MakerPanasonic;
      }
      
      // Models matching pentax or optio are sorted further by their ending. Any that fall through
      // every ending test stay Pentax.
      if (model.Contains("pentax") || model.Contains("optio ")) {
        if (model.EndsWith("optio e70") || model.EndsWith("optio e70l") || model.EndsWith("optio e75") ||
            model.EndsWith("optio e85")) {
          return MyExifGroup.none; // This camera uses the standard Exif tags
        }
        
        if (model.EndsWith("optio 50") || model.EndsWith("optio 50l") || model.EndsWith("optio 60") ||
            model.EndsWith("optio e10")) {
          return MyExifGroup.MakerOlympus;
        }
        
        if (model.EndsWith("330rs") || model.EndsWith("430rs")) {
          return MyExifGroup.MakerCasio;
        }

        if (model.EndsWith("xg-1")) {
          return MyExifGroup.MakerRicoh;
        }

        return MyExifGroup.MakerPentax;
      }

      if (model.Contains("phase one") || model.Contains("phaseone") || model.Contains("leaf")) {
        return MyExifGroup.MakerPhaseOne;
      }
      
      // Ricoh models with "gr iii" or a WG name are read with the Pentax layout. Every other Ricoh
      // model uses MakerRicoh.
      if (model.Contains("ricoh")) {
        if (model.Contains("gr iii") || model.Contains("wg-") || model.Contains("wg ") || model.EndsWith("wg")) {
          return MyExifGroup.MakerPentax;
        }

        return MyExifGroup.MakerRicoh;
      }

      if (model.Contains("samsung")) {
        return MyExifGroup.MakerSamsung;
      }

      if (model.Contains("sanyo")) {
        return MyExifGroup.MakerSanyo;
      }

      if (model.Contains("sony")) {
        return MyExifGroup.MakerSony;
      }

      return MyExifGroup.none;
    }

    /// <summary>
    /// Makes sure at least numTagsToAdd free slots follow numTags. The first call allocates exactly
    /// that many. A later call grows to exactly numTags + numTagsToAdd and copies the existing tags
    /// over, and it does nothing when there is already room. For example, 30 tags in 32 slots plus
    /// 5 gives a new array of 35.
    /// </summary>
    public void addRoomForTags(int numTagsToAdd) {
      if (numAllocated == 0) {
        // We just have to make an allocation
        exifTags = new MyExifTag[numTagsToAdd];
        numAllocated = numTagsToAdd;
        return;
      }

      if (numTags + numTagsToAdd > numAllocated) {
        // We need to allocate more and copy the old stuff
        var temp = new MyExifTag[numTags + numTagsToAdd];
        for (int i = 0; i < numTags; i++) {
          temp[i] = exifTags[i];
          exifTags[i] = null;
        }
        exifTags = temp;
        numAllocated = numTags + numTagsToAdd;
      }
    }
    
    // Returns the index of the new tag
    public int addNewTag() {
      // Grows by 32 slots only when full, then appends a fresh tag owned by this directory.
      if (numTags >= numAllocated) {
        addRoomForTags(32); // The allocation amount
      }

      exifTags[numTags] = new MyExifTag(this);
      numTags++;
      return numTags - 1;
    }

    // Returns the byteIndex of the EXIF data, if found (none if 0)
    public uint searchForEXIF(Stream fileStream, MyExifGroup initialGroup, uint byteIndex, uint searchSize) {
      // Moves the stream to the first directory and returns its position as a byteIndex, with 0
      // meaning nothing was found. A Panasonic RAW request is searched as IFD0, but only a
      // signature preceded by the fixed six-byte sequence checked below is accepted, and
      // makerGroup is set to Panasonic in advance.
      bool isPanasonicRAW = (initialGroup == MyExifGroup.RawPanasonic);
      if (isPanasonicRAW) {
        initialGroup = MyExifGroup.IFD0;
        makerGroup = MyExifGroup.MakerPanasonic;
      }

      // exifGroup stays none unless a branch below reports success. parseIFDAt relies on that to
      // skip reading entries after a failed search.
      exifGroup = MyExifGroup.none;
      uint bytesRead = 0;

      // Phase One layout: eight header bytes, of which only the first is used for byte order, then
      // a four-byte offset from the start of the header. The stream is moved forward by offset
      // minus the 12 bytes consumed. For example, offset 32 gives a seek of 20 and a return value
      // of 32.
      if (initialGroup == MyExifGroup.MakerPhaseOne) {
        isLittleEndian = (fileStream.ReadByte() == 73);
        fileStream.ReadByte();
        fileStream.ReadByte();
        fileStream.ReadByte();
        fileStream.ReadByte();
        fileStream.ReadByte();
        fileStream.ReadByte();
        fileStream.ReadByte();
        bytesRead += 8; // So far, 8 chars (endian: II\x00\x01, ????), then the offset

        uint offset;
        if (!readUInt32(fileStream, out offset)) {
          return 0;
        }
        bytesRead += 4; // We read one unsigned int
        offset -= bytesRead;

        try {
          fileStream.Seek(offset, SeekOrigin.Current);
        } catch {
          return 0;
        }
        bytesRead += offset;

        exifGroup = initialGroup;
        return bytesRead;
      }

      try {
        // Sliding window of the last 12 bytes read. The newest byte is at index 11, so after a
        // four-byte signature match, indexes 8 to 11 hold the signature, 4 to 7 any Canon-style
        // ID, and 0 to 3 its size.
        var canonID = new byte[12];

        bool isCanon = false;
        int canonIndex = -1;
        uint canonOffset = 0; // In bytes from the end of the offset

        // A search size of 8256 comes from a top-level parse and tries only the final signature.
        // Any other size tries all the others.
        int firstExifMarkerIndex = (searchSize == 8256) ? kNumExifMarkers - 1 : 0;
        int lastExifMarkerIndex = (searchSize == 8256) ? kNumExifMarkers : kNumExifMarkers - 1;

        // Ugh, this is ugly, but I want to try to reduce the possibility of copying IFD0 data by mistake ...
        bool hasMaker = false;
        // hasMaker selects header scanning: the bytes are consumed until a terminator byte,
        // instead of being matched against signatures. It is never used for a top-level search.
        if (searchSize == 8256) {
          hasMaker = false;
        } else {
          if ((initialGroup == MyExifGroup.MakerApple) ||
              ((initialGroup == MyExifGroup.MakerCasio) && (userData == 2)) ||
              (initialGroup == MyExifGroup.MakerEpson) ||
              (initialGroup == MyExifGroup.MakerFujiFilm) ||
              (initialGroup == MyExifGroup.MakerLeica) ||
              (initialGroup == MyExifGroup.MakerNikon) ||
              (initialGroup == MyExifGroup.MakerOlympus) ||
              (initialGroup == MyExifGroup.MakerPanasonic) ||
              (initialGroup == MyExifGroup.MakerPentax) ||
              ((initialGroup == MyExifGroup.MakerRicoh) && (!cameraModel.EndsWith("HZ15") && !cameraModel.EndsWith("XG-1"))) ||
              (initialGroup == MyExifGroup.MakerSanyo) ||
              (initialGroup == MyExifGroup.MakerSony) ||
              (initialGroup == MyExifGroup.RicohSubdir)) {
            hasMaker = true;
          }
        }

        // exifIndex[i] counts how many leading bytes of signature i have matched so far. Any
        // mismatch resets it to 0.
        var exifIndex = new int[kNumExifMarkers];
        for (int i = 0; i < kNumExifMarkers; i++) {
          exifIndex[i] = 0;
        }
        int exifMarkerIndex = -1;

        // Reads one byte at a time until a signature matches, a header branch returns, or
        // searchSize bytes have been consumed. End of stream returns 0 without moving back.
        while ((bytesRead < searchSize) && (exifMarkerIndex < 0)) {
          bytesRead++;
          int b = fileStream.ReadByte();
          if (b < 0) {
            return 0; // I'm guessing that we have reached the end of the file
          }

          // Shifts the window left by one and appends the new byte, so the window always holds the
          // most recent 12 bytes.
          for (int i = 0; i < 11; i++) {
            canonID[i] = canonID[i + 1];
          }
          canonID[11] = (byte)b;

          if (hasMaker) {
            // Sony notes are checked for a four-letter name in their first four bytes (case
            // ignored). Without it, the stream moves back those four bytes and the directory is
            // taken to start right there, at the caller's byteIndex.
            if ((initialGroup == MyExifGroup.MakerSony) && (bytesRead <= 4)) {
              if (bytesRead == 4) {
                string sony = System.Text.Encoding.ASCII.GetString(canonID, 8, 4);
                if (!sony.ToLower().Equals("sony")) {
                  try {
                    fileStream.Seek(-4, SeekOrigin.Current);
                  } catch {
                    return 0;
                  }

                  exifGroup = initialGroup;
                  return byteIndex;
                }
              }
              continue;
            }

            // The header ends at a zero byte; Leica also accepts 0x30 and the Ricoh subdirectory
            // accepts 0xFF or 0x80.
            if ((b == 0x00) ||
                ((initialGroup == MyExifGroup.MakerLeica) && (b == 0x30)) ||
                ((initialGroup == MyExifGroup.RicohSubdir) && ((b == 0xFF) || (b == 0x80)))) {
              // For Nikon the terminator only ends header scanning. The loop then carries on
              // matching signatures, so the directory is found through the signature that follows.
              if (initialGroup != MyExifGroup.MakerNikon) {
                exifGroup = initialGroup;

                if (initialGroup == MyExifGroup.RicohSubdir) {
                  return byteIndex + bytesRead;
                }

                // The two bytes after the terminator are read so that makers whose notes carry a
                // byte-order mark there can be recognised.
                int b2 = fileStream.ReadByte();
                bytesRead++;

                int b3 = fileStream.ReadByte();
                bytesRead++;

                // FujiFilm returns bytesRead alone, not added to byteIndex, so its directory
                // position is measured from the start of its own note.
                if (initialGroup == MyExifGroup.MakerFujiFilm) {
                  return bytesRead;
                }
                
                // A II or MM pair sets the byte order. A 00 00 pair forces big-endian only for the
                // listed model endings. Ricoh-made cameras return here; others fall through to the
                // shared return below.
                if (initialGroup == MyExifGroup.MakerPentax) {
                  if (((b2 == 0x49) && (b3 == 0x49)) ||
                      ((b2 == 0x4D) && (b3 == 0x4D))) {
                    isLittleEndian = (b2 == 0x49);
                  } else if ((b2 == 0x00) && (b3 == 0x00)) {
                    if (cameraModel.EndsWith("330RS") || cameraModel.EndsWith("430RS") ||
                        cameraModel.EndsWith(" S") || cameraModel.EndsWith(" S4")) {
                      isLittleEndian = false;
                    }
                  }

                  if (cameraMake.ToLower().Contains("ricoh")) {
                    return bytesRead;
                  }
                }
                
                // Apple reads a further pair and takes the byte order from it when it is II or MM.
                if (initialGroup == MyExifGroup.MakerApple) {
                  int b4 = fileStream.ReadByte();
                  bytesRead++;

                  int b5 = fileStream.ReadByte();
                  bytesRead++;

                  if (((b4 == 0x49) && (b5 == 0x49)) ||
                      ((b4 == 0x4D) && (b5 == 0x4D))) {
                    isLittleEndian = (b4 == 0x49);
                  }

                  return bytesRead;
                }

                // Olympus takes the byte order from whichever pair, b2-b3 or b4-b5, is II or MM.
                // In the second case two more bytes are skipped before returning. With neither,
                // the last two bytes are pushed back so that b2 and b3 remain consumed.
                if (initialGroup == MyExifGroup.MakerOlympus) {
                  int b4 = fileStream.ReadByte();
                  bytesRead++;

                  int b5 = fileStream.ReadByte();
                  bytesRead++;

                  if (((b2 == 0x49) && (b3 == 0x49)) ||
                      ((b2 == 0x4D) && (b3 == 0x4D))) {
                    isLittleEndian = (b2 == 0x49);
                    return bytesRead;
                  }

                  if (((b4 == 0x49) && (b5 == 0x49)) ||
                      ((b4 == 0x4D) && (b5 == 0x4D))) {
                    isLittleEndian = (b4 == 0x49);
                    
                    fileStream.ReadByte();
                    bytesRead++;

                    fileStream.ReadByte();
                    bytesRead++;

                    return bytesRead;
                  }

                  try {
                    fileStream.Seek(-2, SeekOrigin.Current);
                    bytesRead -= 2;
                  } catch {
                    return 0;
                  }
                }

                // Leica returns here only when b2 is one of the listed values. Otherwise it uses
                // the shared return below.
                if (initialGroup == MyExifGroup.MakerLeica) {
                  if ((b2 == 0) || (b2 == 0x01) || (b2 == 0x03) || (b2 == 0x05) || (b2 == 0x10)) {
                    return bytesRead;
                  }
                }
                
                // Fixed amounts, chosen by exact model string, are added to bytesRead for these
                // Casio models. These returns do not include byteIndex.
                if (initialGroup == MyExifGroup.MakerCasio) {
                  if (cameraModel.Equals("EX-100") || cameraModel.Equals("EX-100F")) {
                    return bytesRead + 810;
                  }

                  if (cameraModel.Equals("EX-G1")) {
                    return bytesRead + 768;
                  }

                  if (cameraModel.Equals("EX-M20")) {
                    return bytesRead + 750;
                  }

                  if (cameraModel.Equals("EX-P700")) {
                    return bytesRead + 756;
                  }
                  
                  if (cameraModel.Equals("QV-R52")) {
                    return bytesRead + 750;
                  }
                }

                // Shared result: the caller's index plus everything consumed, which leaves the
                // stream at the entry count.
                return byteIndex + bytesRead;
              }
              
              // Nikon only: from here on, bytes are matched against the signatures.
              hasMaker = false;
            }
            continue;
          }

          // Each signature in the selected range advances on a matching byte. The first one to
          // reach four matched bytes wins, and the loop ends.
          for (int i = firstExifMarkerIndex; i < lastExifMarkerIndex; i++) {
            int test = kExifMarkers[i][exifIndex[i]];
            if ((b == test) || ((b == 0x55) && (test == 0x2A))) {
              exifIndex[i]++;
              // For Panasonic RAW, the first byte only counts when the six bytes before it, window
              // indexes 5 to 10, equal the fixed sequence tested here; otherwise signature i
              // restarts.
              if (isPanasonicRAW && (exifIndex[i] == 1)) {
                if ((canonID[5] != 0x45) || (canonID[6] != 0x78) || (canonID[7] != 0x69) || (canonID[8] != 0x66) ||
                    (canonID[9] != 0x00) || (canonID[10] != 0x00)) {
                  exifIndex[i] = 0;
                }
              }
              if (exifIndex[i] != 4) {
                continue;
              }

              exifMarkerIndex = i;
              // A final signature byte of 0x4E marks the layout that skips four bytes and then
              // reads a two-byte II or MM order mark. Any other mark returns 0.
              if (canonID[11] == 0x4E) {
                isCanon = true;
                isLittleEndian = false;
                
                uint junk;
                if (!readUInt32(fileStream, out junk)) {
                  return 0;
                }

                int test2;
                if (!readUInt16(fileStream, out test2)) {
                  return 0;
                }
                if (test2 == 0x4949) {
                  isLittleEndian = true;
                } else if (test2 == 0x4D4D) {
                  isLittleEndian = false;
                } else {
                  return 0; // An error!
                }
              } else {
                // For the other signatures the byte order comes from their first byte: 0x49 means
                // little-endian.
                isLittleEndian = (canonID[8] == 0x49);
              }

              break;
            } else {
              exifIndex[i] = 0;
            }
          }
        }

        // No signature within searchSize: the stream moves back by everything consumed, so the
        // caller's position is unchanged, and 0 is returned.
        if (exifMarkerIndex < 0) {
          try {
            fileStream.Seek(-bytesRead, SeekOrigin.Current);
          } catch {}
          return 0;
        }

        // Compares window bytes 4 to 7 with each four-character ID. Only a full four-character
        // match sets canonIndex.
        for (int i = 0; i < kCanonNumTags; i++) {
          int j = 0;
          for (; j < 4; j++) {
            if (canonID[4 + j] != kCanonTags[i][j]) {
              break;
            }
          }
          if (j == 4) {
            canonIndex = i;
            break;
          }
        }

        // The four bytes before the ID form its block size, read as big-endian: they are reversed
        // on little-endian machines before conversion.
        if (canonIndex >= 0) {
          if (BitConverter.IsLittleEndian) {
            Array.Reverse(canonID, 0, 4);
          }
          canonOffset = BitConverter.ToUInt32(canonID, 0);
        }

        // IFD3-mapped IDs skip the rest of their block (size minus the 12 bytes already read),
        // then a fresh 4096-byte search for IFD0 starts at byteIndex 0. For example, size 256
        // gives a seek of 244.
        if ((canonIndex >= 0) && (kCanonGroups[canonIndex] == MyExifGroup.IFD3)) {
          // Special case for Canon
          try {
            fileStream.Seek(canonOffset - 12, SeekOrigin.Current);
          } catch {
            return 0;
          }
          return searchForEXIF(fileStream, MyExifGroup.IFD0, 0, 4096);
        }

        // Next comes the four-byte offset of the first directory, measured from the first
        // signature byte.
        uint offset2;
        if (!readUInt32(fileStream, out offset2)) {
          return 0;
        }

        if (isCanon) {
          if (isLittleEndian) {
            offset2 = ((offset2 & 0x000000FF) << 24) |
                      ((offset2 & 0x0000FF00) << 8) |
                      ((offset2 & 0x00FF0000) >> 8) |
                      ((offset2 & 0xFF000000) >> 24);
          }
        } else {
          // Offsets below 8 would point inside the eight-byte header, so the search fails.
          if (offset2 < 8) {
            return 0;
          }
        }

        // The header is 8 bytes (signature plus offset), so seeking offset2 - 8 lands on the
        // directory. For example, offset2 16 skips 8 bytes.
        if ((offset2 != 8) && !isCanon) {
          try {
            fileStream.Seek(offset2 - 8, SeekOrigin.Current);
          } catch {
            return 0;
          }
        }

        // A Canon-style ID picks its group from the table and records its block size. A 0x55 at
        // the end of the window marks Panasonic RAW. Otherwise the caller's group is kept.
        if (canonIndex >= 0) {
          exifGroup = kCanonGroups[canonIndex];
          dataLength = canonOffset - 12;
        } else if ((canonID[11] == 0x55) || (canonID[10] == 0x55)) {
          exifGroup = MyExifGroup.RawPanasonic;
        } else {
          exifGroup = initialGroup;
        }

        // The directory's position relative to the signature becomes the new byteIndex for parsing
        // entries.
        return offset2;
      } catch {
      }

      return 0;
    }

    /// <summary>
    /// fileOffset is a seek relative to the current position, and 0xFFFFFFFF flags a top-level
    /// parse that starts in place and uses the larger search size. With restoreFilePos set, the
    /// stream returns to where it was on entry and the byteIndex found is returned. Otherwise the
    /// stream stays after the entries and the end index is returned.
    /// </summary>
    public uint parseIFD(Stream fileStream, MyExifGroup initialGroup, long fileOffset, uint byteIndex, bool restoreFilePos) {
      exifGroup = initialGroup;

      long filePos = restoreFilePos ? fileStream.Position : 0;
      bool isTopLevel = (fileOffset == 0xFFFFFFFF);
      if (isTopLevel) {
        fileOffset = 0;
      }
      
      if (fileOffset != 0) {
        try {
          fileStream.Seek(fileOffset, SeekOrigin.Current);
        } catch {
          return byteIndex;
        }
      }

      // The key is the position after the seek, so two pointers that reach one directory from
      // different places share a key.
      long directoryPos = fileStream.Position;
      // A ThreadStatic field starts out null on each thread, so the set is created on each
      // thread's first use.
      if (directoriesInProgress == null) {
        directoriesInProgress = new HashSet<long>();
      }
      // Add fails only for a directory that is already an ancestor in the current chain of calls.
      // That directory is skipped so a pointer back to it cannot recurse forever. The stream is
      // still restored if asked.
      if (!directoriesInProgress.Add(directoryPos)) {
        // This directory is already being parsed further up the chain
        if (restoreFilePos) {
          try {
            fileStream.Seek(filePos, SeekOrigin.Begin);
          } catch {
          }
        }
        return byteIndex;
      }

      try {
        return parseIFDAt(fileStream, isTopLevel, byteIndex, restoreFilePos, filePos);
      } finally {
        // Removal in finally lets the same directory be parsed again later from another branch,
        // once this chain has finished or thrown.
        directoriesInProgress.Remove(directoryPos);
      }
    }

    private uint parseIFDAt(Stream fileStream, bool isTopLevel, uint byteIndex, bool restoreFilePos, long filePos) {
      // Top-level parses and these groups search for a signature or a maker header first. That
      // search may change exifGroup, byteIndex and byte order. The Pentax Optio 330 and 430 models
      // skip it.
      if (isTopLevel || (exifGroup == MyExifGroup.IFD0) || (exifGroup == MyExifGroup.RawPanasonic) ||
          (exifGroup == MyExifGroup.MakerApple) ||
          ((exifGroup == MyExifGroup.MakerCasio) && (userData == 2)) ||
          (exifGroup == MyExifGroup.MakerEpson) || (exifGroup == MyExifGroup.MakerFujiFilm) ||
          (exifGroup == MyExifGroup.MakerLeica) || (exifGroup == MyExifGroup.MakerNikon) || 
          (exifGroup == MyExifGroup.MakerOlympus) || (exifGroup == MyExifGroup.MakerOnePlus) ||
          (exifGroup == MyExifGroup.MakerPanasonic) || (exifGroup == MyExifGroup.MakerPentax) ||
          (exifGroup == MyExifGroup.MakerPhaseOne) || (exifGroup == MyExifGroup.MakerRicoh) ||
          (exifGroup == MyExifGroup.MakerSanyo) || (exifGroup == MyExifGroup.MakerSony) ||
          (exifGroup == MyExifGroup.PanasonicCamera) || (exifGroup == MyExifGroup.RicohSubdir)) {
        if ((exifGroup != MyExifGroup.MakerPentax) ||
            (!cameraModel.EndsWith("Optio 330") && !cameraModel.EndsWith("Optio 430"))) {
          byteIndex = searchForEXIF(fileStream, exifGroup, byteIndex, (uint)(isTopLevel ? 8256 : 8192));
        }
 
      } else if (exifGroup == MyExifGroup.MakerSamsung) {
        // Samsung notes are read in place with positions counted from zero.
        byteIndex = 0;
      }

      uint endAt = byteIndex;
      // Entries are read only if a group survives the search. endAt adds the bytes the entry
      // reader consumed to the starting index.
      if (exifGroup != MyExifGroup.none) {
        long oldPos = fileStream.Position;
        parseIFD(fileStream, byteIndex);
        long diff = fileStream.Position - oldPos;
        endAt = byteIndex + (uint)diff;
      }

      if (restoreFilePos) {
        try {
          fileStream.Seek(filePos, SeekOrigin.Begin);
        } catch {
          return endAt;
        }
      }
      // A restored stream reports the directory's start index, and an unrestored one reports where
      // reading stopped. A failed restore seek reports endAt.
      return restoreFilePos ? byteIndex : endAt;
    }

    /// <summary>
    /// Reads the entry count and every 12-byte entry (longer for Phase One), appending MyExifTag
    /// objects, then follows pointer tags into child directories. byteIndex must match the stream
    /// position on entry and is advanced in step with every read. Returns false on a short read, an
    /// out-of-range value, or any exception; tags already appended stay.
    /// </summary>
    public bool parseIFD(Stream fileStream, uint byteIndex) {
      try {
        if (makerGroup == MyExifGroup.none) {
          makerGroup = getMaker();
        }

        int numTagsInDirectory;
        if (!readUInt16(fileStream, out numTagsInDirectory)) {
          return false;
        }
        byteIndex += 2;

        // In maker notes, a count above 1024 whose byte-swapped form is at most 1024 flips the
        // byte order. For example, 0x0C00 (3072) becomes 12, and every later read uses the flipped
        // order.
        if (isMakerNotes()) {
          int swappedValue = ((numTagsInDirectory & 0xFF) << 8) | ((numTagsInDirectory & 0xFF00) >> 8);
          if ((numTagsInDirectory > 1024) && (swappedValue <= 1024)) {
            isLittleEndian = !isLittleEndian;
            numTagsInDirectory = swappedValue;
          }
        }

        // More than 4096 entries is treated as corrupt.
        if ((numTagsInDirectory < 0) || (numTagsInDirectory > 4096)) {
          return false;
        }

        // Phase One directories have six extra bytes after the count. Each entry's tag and type
        // fields are also followed by two skipped bytes, giving 16-byte entries.
        if (exifGroup == MyExifGroup.MakerPhaseOne) {
          for (int i = 0; i < 6; i++) {
            fileStream.ReadByte();
          }
          byteIndex += 6;
        }

        // These two Ricoh models have two extra bytes before their first entry.
        if (exifGroup == MyExifGroup.MakerRicoh) {
          if (cameraModel.EndsWith("HZ15") || cameraModel.EndsWith("XG-1")) {
            fileStream.ReadByte();
            fileStream.ReadByte();
            byteIndex += 2;
          }
        }

        // Reserves room so that writing exifTags[numTags] for every entry stays in bounds.
        addRoomForTags(numTagsInDirectory);

        // Computed once: it decides below whether make and model are captured and which pointer
        // tags are followed.
        bool isTopLevel = this.isTopLevel();
        for (int i = 0; i < numTagsInDirectory; i++) {
          // The slot is filled before its fields are read. numTags only advances after the entry
          // is complete, so a failed entry is not counted.
          exifTags[numTags] = new MyExifTag(this);
          if (!readUInt16(fileStream, out exifTags[numTags].exifTag)) {
            return false;
          }
          byteIndex += 2;

          if (exifGroup == MyExifGroup.MakerPhaseOne) {
            fileStream.ReadByte();
            fileStream.ReadByte();
            byteIndex += 2;
          }

          int dataFormat;
          if (!readUInt16(fileStream, out dataFormat)) {
            return false;
          }

          // Panasonic camera directories keep only the low four bits of the type.
          if (exifGroup == MyExifGroup.PanasonicCamera) {
            dataFormat &= 0xF;
          }

          // Olympus type 13 is read as unsigned_long. Any other type of 13 or more rejects the
          // whole directory.
          if ((exifGroup == MyExifGroup.MakerOlympus) && (dataFormat == 13)) {
            exifTags[numTags].dataFormat = MyExifType.unsigned_long;
          } else {
            if ((dataFormat < 0) || (dataFormat >= 13)) {
              return false;
            }
            exifTags[numTags].dataFormat = (MyExifType)dataFormat;
          }
          byteIndex += 2;

          // These are a few nasty Phase One exceptions (tags The Wrong Way Arounds)
          if (exifGroup == MyExifGroup.MakerPhaseOne) {
            if (exifTags[numTags].dataFormat == MyExifType.unsigned_byte) {
              if ((exifTags[numTags].exifTag == 0x0102) ||
                  (exifTags[numTags].exifTag == 0x0203) ||
                  (exifTags[numTags].exifTag == 0x0204) ||
                  (exifTags[numTags].exifTag == 0x0301) ||
                  (exifTags[numTags].exifTag == 0x0410) ||
                  (exifTags[numTags].exifTag == 0x0412) ||
                  (exifTags[numTags].exifTag == 0x0455)) {
                exifTags[numTags].dataFormat = MyExifType.ascii;
              }
            }
            else if (exifTags[numTags].dataFormat == MyExifType.ascii) {
              exifTags[numTags].dataFormat = MyExifType.unsigned_short;
            } else if (exifTags[numTags].dataFormat == MyExifType.unsigned_long) {
              if ((exifTags[numTags].exifTag == 0x0106) ||
                  (exifTags[numTags].exifTag == 0x0107) ||
                  (exifTags[numTags].exifTag == 0x0210) ||
                  (exifTags[numTags].exifTag == 0x0211) ||
                  (exifTags[numTags].exifTag == 0x0226) ||
                  (exifTags[numTags].exifTag == 0x0267) ||
                  (exifTags[numTags].exifTag == 0x0400) ||
                  (exifTags[numTags].exifTag == 0x0401) ||
                  (exifTags[numTags].exifTag == 0x0402) ||
                  (exifTags[numTags].exifTag == 0x0403) ||
                  (exifTags[numTags].exifTag == 0x0414) ||
                  (exifTags[numTags].exifTag == 0x0415)) {
                exifTags[numTags].dataFormat = MyExifType.single_float;
              }
            }
            else if (exifTags[numTags].dataFormat == MyExifType.signed_short) {
              exifTags[numTags].dataFormat = MyExifType.signed_rational;
            }
          }

          if (exifGroup == MyExifGroup.MakerPhaseOne) {
            fileStream.ReadByte();
            fileStream.ReadByte();
            byteIndex += 2;
          }

          // The component size depends on the type, possibly after the Phase One remapping above,
          // so it is looked up after those adjustments.
          exifTags[numTags].bytesPerComponent = MyExifTag.getComponentSize(exifTags[numTags].dataFormat);
          if (!readInt32(fileStream, out exifTags[numTags].numComponents)) {
            return false;
          }
          byteIndex += 4;

          // Counts above 268,435,456 components (1024*256*1024) are rejected.
          if ((exifTags[numTags].numComponents < 0) || (exifTags[numTags].numComponents > (1024 * 256 * 1024))) {
            return false;
          }

          // Phase One stores a byte length in the count field, so it is divided by the component
          // size to give a component count.
          if ((exifGroup == MyExifGroup.MakerPhaseOne) && (exifTags[numTags].numComponents != 0)) {
            exifTags[numTags].numComponents /= exifTags[numTags].bytesPerComponent;
          }

          int dataLength = exifTags[numTags].numComponents * exifTags[numTags].bytesPerComponent;
          exifTags[numTags].rawData = new byte[dataLength];
          
          uint dataOffset = 0;
          // Values of up to four bytes sit in the entry itself. The unused bytes of the four-byte
          // field are skipped, so for example a two-byte value reads 2 bytes and seeks 2 more.
          if (dataLength <= 4) {
            if (fileStream.Read(exifTags[numTags].rawData, 0, dataLength) != dataLength) {
              return false;
            }

            if (dataLength < 4) {
              try {
                fileStream.Seek(4 - dataLength, SeekOrigin.Current);
              } catch {
                return false;
              }
            }

            byteIndex += 4;
          } else {
            if (!readUInt32(fileStream, out dataOffset)) {
              return false;
            }
            byteIndex += 4;
            exifTags[numTags].dataOffset = dataOffset;

            // byteIndex now names the current stream position, so the data starts dataOffset -
            // byteIndex bytes away. If that falls before the stream or runs past its end, the tag
            // is marked bad and rawData keeps its zero bytes.
            long after = fileStream.Position + ((long)dataOffset - byteIndex);
            if ((after < 0) || ((after + dataLength) > fileStream.Length)) {
              exifTags[numTags].badDataOffset = true;
            } else {
              try {
                fileStream.Seek((long)dataOffset - byteIndex, SeekOrigin.Current);
              } catch {
                exifTags[numTags].badDataOffset = true;
              }

              if (!exifTags[numTags].badDataOffset) {
                int amountRead = fileStream.Read(exifTags[numTags].rawData, 0, dataLength);
                if (amountRead != dataLength) {
                  exifTags[numTags].badDataOffset = true;
                }

                try {
                  // Moves back by the distance just travelled to return to the entry list. For
                  // example, byteIndex 26, offset 200 and 10 bytes read give a seek of -184.
                  fileStream.Seek((long)byteIndex - dataOffset - amountRead, SeekOrigin.Current);
                } catch {
                  return false;
                }
              }
            }
          }

          // In top-level directories the make (271) and model (272) choose makerGroup. A
          // recognised model overrides the group, while the make only fills it in when it is still
          // none.
          if (isTopLevel) {
            if (exifTags[numTags].exifTag == 271) {
              cameraMake = exifTags[numTags].valueToString(0, false);
              if (makerGroup == MyExifGroup.none) {
                makerGroup = getMaker();
              }
            }
            
            if (exifTags[numTags].exifTag == 272) {
              cameraModel = exifTags[numTags].valueToString(0, false);
              MyExifGroup group = getMaker();
              if (group != MyExifGroup.none) {
                makerGroup = group;
              }
            }

            if ((exifTags[numTags].exifTag == 271) || (exifTags[numTags].exifTag == 272)) {
              if (exifTags[numTags].exifTag == 271) {
                cameraMake = exifTags[numTags].valueToString(0, false);
              } else {
                cameraModel = exifTags[numTags].valueToString(0, false);
              }

              if (makerGroup == MyExifGroup.none) {
                makerGroup = getMaker();
              }
            }

            // Tag 0xC6D2 in IFD0 forces Panasonic maker notes.
            if ((exifTags[numTags].exifTag == 0xC6D2) && 
                (exifGroup == MyExifGroup.IFD0)) {
              makerGroup = MyExifGroup.MakerPanasonic;
            }
          }

          numTags++;
        }

        // Pointer tags are followed only after all entries are read, so make and model are known
        // before any maker note is parsed. Each call passes a relative seek of offset - byteIndex
        // and asks for the stream to be restored.
        for (int i = 0; i < numTags; i++) {
          if (isTopLevel) {
            // The standard pointers: 34665 Exif, 34853 GPS, 40965 Interop, plus 33424. Each takes
            // its offset from the tag's value.
            if (exifTags[i].exifTag == 34665) {
              // Exif IFD
              uint offset = exifTags[i].getValueULong(0, false);
              exifTags[i].parseIFD(fileStream, MyExifGroup.Exif, (long)offset - byteIndex, offset, true);
            } else if (exifTags[i].exifTag == 34853) {
              // GPS info
              uint offset = exifTags[i].getValueULong(0, false);
              exifTags[i].parseIFD(fileStream, MyExifGroup.GPS_Info, (long)offset - byteIndex, offset, true);
            } else if (exifTags[i].exifTag == 40965) {
              // Interop IFD
              uint offset = exifTags[i].getValueULong(0, false);
              exifTags[i].parseIFD(fileStream, MyExifGroup.Interop, (long)offset - byteIndex, offset, true);
            } else if (exifTags[i].exifTag == 33424) {
              // Kodak IFD
              uint offset = exifTags[i].getValueULong(0, false);
              exifTags[i].parseIFD(fileStream, MyExifGroup.MakerKodak, (long)offset - byteIndex, offset, true);
            } else if ((exifTags[i].exifTag == 37500) &&
                       (makerGroup != MyExifGroup.none) && (exifTags[i].dataOffset != 0)) {
              // Makernotes 
              uint offset = exifTags[i].dataOffset;
              // The maker note is read from where its data lies (dataOffset), so a note that fits
              // inside its entry, or an unknown maker, is not followed.
              exifTags[i].parseIFD(fileStream, makerGroup, (long)offset - byteIndex, offset, true);
            } else if ((exifTags[i].exifTag == 50740) && (exifTags[i].dataOffset != 0) &&
                       ((makerGroup == MyExifGroup.MakerPentax) || (makerGroup == MyExifGroup.MakerSamsung))) {
              // Dnglab's tag that masquerades as Pentax's
              makerGroup = MyExifGroup.MakerPentax;
              uint offset = exifTags[i].dataOffset;
              // 50740 is read as Pentax notes when the maker is Pentax or Samsung, with positions
              // starting from 0.
              exifTags[i].parseIFD(fileStream, makerGroup, (long)offset - byteIndex, 0, true);
            } else if (exifTags[i].exifTag == 330) {
              // Subdir
              int count = (exifTags[i].numComponents <= 4) ? exifTags[i].numComponents : 4;
              // Up to four sub-IFD offsets are followed, each as Sub_0 plus its position. For
              // example, two offsets give Sub_0 and Sub_1.
              for (int j = 0; j < count; j++) {
                uint offset = exifTags[i].getValueULong(j, false);
                exifTags[i].parseIFD(fileStream, (MyExifGroup)((int)MyExifGroup.Sub_0 + j), (long)offset - byteIndex, offset, true);
              }
            } else if ((exifGroup == MyExifGroup.RawPanasonic) && (exifTags[i].exifTag == 288)) {
              // This is data that is an Exif tag, unlike every other camera
              uint offset = exifTags[i].dataOffset;
              // Panasonic RAW keeps its Exif block in tag 288's data.
              exifTags[i].parseIFD(fileStream, MyExifGroup.PanasonicCamera, (long)offset - byteIndex, 0, true);
            }
          } else {
            // Maker-note directories follow only maker-specific pointers, chosen by this
            // directory's group.
            if ((exifGroup == MyExifGroup.MakerLeica) && 
                ((exifTags[i].exifTag == 0x3000) || (exifTags[i].exifTag == 0x3100) || (exifTags[i].exifTag == 0x3400) || (exifTags[i].exifTag == 0x3900))) {
              // These are IFD references
              uint offset = exifTags[i].dataOffset;
              exifTags[i].parseIFD(fileStream, MyExifGroup.LeicaSubIFD, (long)offset - byteIndex, offset, true);
            } else if ((exifGroup == MyExifGroup.MakerNikon) && (exifTags[i].exifTag == 0x0011)) {
              // Thumbnail IFD
              uint offset = exifTags[i].getValueULong(0, false);
              exifTags[i].parseIFD(fileStream, MyExifGroup.NikonPreview, (long)offset - byteIndex, offset, true);
            } else if (exifGroup == MyExifGroup.MakerOlympus) {
              if ((exifTags[i].exifTag == 0x2010) || (exifTags[i].exifTag == 0x2020) ||
                  (exifTags[i].exifTag == 0x2030) || (exifTags[i].exifTag == 0x2031) ||
                  (exifTags[i].exifTag == 0x2040) || (exifTags[i].exifTag == 0x2050) ||
                  (exifTags[i].exifTag == 0x3000) || (exifTags[i].exifTag == 0x4000)) {
                // Maps the Olympus tags to offsets from OlympusEquipment: 0x2010 to 0, 0x2020 to
                // 1, 0x2030 to 2, 0x2031 to 3, 0x2040 to 4, 0x2050 to 5, 0x3000 to 6, and 0x4000
                // to 7.
                int group = (exifTags[i].exifTag - 0x2010) / 16;
                if (exifTags[i].exifTag > 0x2030) {
                  group += 1;
                  if (exifTags[i].exifTag == 0x3000) { group = 6; }
                  if (exifTags[i].exifTag == 0x4000) { group = 7; }
                }
                MyExifGroup nextExifGroup = (MyExifGroup)((int)MyExifGroup.OlympusEquipment + group);

                // A long value holds the subdirectory's offset. A byte or undefined block is
                // itself the subdirectory, found at dataOffset.
                if (exifTags[i].dataFormat == MyExifType.unsigned_long) {
                  uint offset = exifTags[i].getValueULong(0, false);
                  exifTags[i].parseIFD(fileStream, nextExifGroup, (long)offset - byteIndex, offset, true);
                } else if ((exifTags[i].dataFormat == MyExifType.undefined) || (exifTags[i].dataFormat == MyExifType.unsigned_byte)) {
                  uint offset = exifTags[i].dataOffset;
                  exifTags[i].parseIFD(fileStream, nextExifGroup, (long)offset - byteIndex, offset, true);
                }
              }
            } else if ((exifGroup == MyExifGroup.MakerRicoh) && (exifTags[i].exifTag == 0x2001)) {
              uint offset; 
              // A four-byte Ricoh value is taken as the offset itself. Anything larger is read
              // from where its data lies.
              if ((exifTags[i].bytesPerComponent * exifTags[i].numComponents) == 4) {
                offset = exifTags[i].getValueULong(0, false);
              } else {
                offset = exifTags[i].dataOffset;
              }
              exifTags[i].parseIFD(fileStream, MyExifGroup.RicohSubdir, (long)offset - byteIndex, offset, true);
            } else if ((exifGroup == MyExifGroup.MakerSamsung) && (exifTags[i].exifTag == 0x0035)) {
              // Thumbnail IFD
              if (cameraModel.Contains("SM-C200") || cameraModel.Contains("SM-R210")) {
                // Sigh. The tag is there but references nothing.
              } else {
                uint offset = exifTags[i].getValueULong(0, false);
                exifTags[i].parseIFD(fileStream, MyExifGroup.SamsungPreview, (long)offset - byteIndex, offset, true);
              }
            } else if ((exifGroup == MyExifGroup.MakerSony) && (exifTags[i].exifTag == 0xB028)) {
              // A zero value means there is no block to read.
              uint dynamicRangeOptimizer = exifTags[i].getValueULong(0, false);
              if (dynamicRangeOptimizer != 0) {
                exifTags[i].parseIFD(fileStream, MyExifGroup.MakerMinolta, (long)dynamicRangeOptimizer - byteIndex, dynamicRangeOptimizer, true);
              }
            }
          }
        }
      
        // Only Canon-style blocks set dataLength, so other directories leave offsetToEndOfBlock at
        // 0.
        if ((this.dataLength != 0) && (this.dataLength > byteIndex)) {
          offsetToEndOfBlock = this.dataLength - byteIndex;
        }

        return true;
      } catch {
      }

      return false;
    }

    /// <summary>
    /// Searches this directory's own tags first, then recurses into child directories of top-level
    /// groups only, so maker-note tags are never returned. Returns the first match, or null.
    /// </summary>
    public MyExifTag findTag(int exifTag) {
      for (int i = 0; i < numTags; i++) {
        if (exifTags[i].exifTag == exifTag) {
          return exifTags[i];
        }
      }

      for (int i = 0; i < numTags; i++) {
        int numIFDs = exifTags[i].numIFDs;

        if (numIFDs != 0) {
          for (int j = 0; j < numIFDs; j++) {
            if (exifTags[i].exifIFDs[j].isTopLevel()) {
              MyExifTag tag = exifTags[i].exifIFDs[j].findTag(exifTag);
              if (tag != null) {
                return tag;
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Writes a heading, one line per tag, then each child directory's section after all of this
    /// directory's tags (depth first). Writes nothing and returns false when there are no tags; a
    /// child's false result is ignored.
    /// </summary>
    public bool description(MyString dataFile, string styleTagNormal, string styleTagLabel,
                                               string styleTagHeading) {
      if (numTags == 0) {
        return false;
      }

      int groupNum = (int)exifGroup;

      dataFile.appendNewLine();
      // Groups outside the name table get a generic heading instead of an index error.
      if ((groupNum >= 0) && (groupNum < kNumGroups)) {
        dataFile.appendString(styleTagHeading + kGroupName[groupNum] + styleTagNormal);
      } else {
        dataFile.appendString(styleTagHeading + "Unknown tags" + styleTagNormal);
      }
      dataFile.appendNewLine();
      dataFile.appendNewLine();

      for (int i = 0; i < numTags; i++) {
        dataFile.appendString(exifTags[i].description(styleTagNormal, styleTagLabel));
        dataFile.appendNewLine();
      }

      for (int i = 0; i < numTags; i++) {
        int numIFDs = exifTags[i].numIFDs;

        if (numIFDs != 0) {
          for (int j = 0; j < numIFDs; j++) {
            exifTags[i].exifIFDs[j].description(dataFile, styleTagNormal, styleTagLabel, styleTagHeading);
          }
        }
      }

      return true;
    }

    // Returns 1 if there is a thumbnail, 0 if there isn't, -1 if an answer couldn't be found
    public int hasThumbnail() {
      // Preview directories count as thumbnails outright. Otherwise children are asked first, and
      // any answer of 1 returns at once.
      if ((exifGroup == MyExifGroup.NikonPreview) || (exifGroup == MyExifGroup.SamsungPreview)) {
        return 1;
      }

      int result = 0;
      for (int i = 0; i < numTags; i++) {
        if (exifTags[i].numIFDs != 0) {
          for (int j = 0; j < exifTags[i].numIFDs; j++) {
            int r = exifTags[i].exifIFDs[j].hasThumbnail();

            if (r == 1) {
              return r;
            }

            // The first non-zero child answer is kept. For example, children answering 0, -1 and 0
            // leave -1.
            if (result == 0) {
              result = r;
            }
          }
        }
      }

      // Only IFD1 goes on to check its own tag; other groups return what their children reported.
      if (exifGroup != MyExifGroup.IFD1) {
        return result;
      }

      for (int i = 0; i < numTags; i++) {
        // Tag 0xFE is read as a bit field: bit 0 set means 1, and 0xFFFFFFFF means -1. For
        // example, 1 gives 1 and 0 gives 0.
        if (exifTags[i].exifTag == 0xFE) {
          uint value = exifTags[i].getValueAsUInt32(0);
          if (value == 0xFFFFFFFF) {
            return -1;
          } else if ((value & 1) != 0) {
            return 1;
          }
          return 0;
        }
      }

      // IFD1 without tag 0xFE returns -1, even when a child answered 0.
      return -1;
    }
  }
}
