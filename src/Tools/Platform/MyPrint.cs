/*
 * Wraps a WinForms PrintDocument to read the printer's page geometry and to print or preview the
 * active item of a document's active page. Geometry is read on a background task at construction,
 * and again after an accepted setup dialog or an orientation change. The task fills the public
 * size, margin, orientation and name fields in hundredths of an inch, and obtainingSpecs is true
 * while it runs. Printing and preview both go through handlerPrintPage, which puts the origin at
 * the paper's centre with y pointing up and scales document units before printItem draws the
 * item's texture. orientBitmap is a separate helper for EXIF-rotated images.
 */
using System;

using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;


using Rendering.Core;
using Rendering.Platform;

using App.Doc;


using Tools.Platform;

namespace Tools.Platform {
  class MyPrint {
    /// <summary>
    /// True while a background geometry read is running; the size, margin and name fields may still
    /// change until it drops.
    /// </summary>
    public bool obtainingSpecs;

    public DocDocument theDoc;

    /// <summary>
    /// Sheet size in hundredths of an inch as oriented, so swapped in landscape; the 850 by 1100
    /// start, 8.5 by 11 inches, holds until the first read finishes.
    /// </summary>
    public double paperSizeX, paperSizeY;
    /// <summary>
    /// Non-printable border on each side, derived from the printable area.
    /// </summary>
    public double hardMarginL, hardMarginR, hardMarginB, hardMarginT;
    public double pageMarginL, pageMarginR, pageMarginB, pageMarginT;

    public bool landscape, landscapeIsClockwise;

    public string printerName, paperSourceName, paperName, documentName;

    PrintDocument printDoc;


    PageSetupDialog diagSetup;
    PrintDialog diagPrint;
    PrintPreviewDialog diagPreview;

    /// <summary>
    /// True while the preview dialog is showing, so handlerPrintPage takes the sheet corner as
    /// origin rather than the printable-area corner.
    /// </summary>
    bool diagPreviewIsOpen;

    /// <summary>
    /// Whether margins are read from and written to the platform page settings and offered in the
    /// page setup dialog.
    /// </summary>
    bool pageMarginsEnabled;

    public MyPrint(bool softMarginsViaPlatform) {
      pageMarginsEnabled = softMarginsViaPlatform;

      obtainingSpecs = false;

      theDoc = null;

      paperSizeX = 850;
      paperSizeY = 1100;

      hardMarginL = 0;
      hardMarginR = 0;
      hardMarginB = 0;
      hardMarginT = 0;

      pageMarginL = 0;
      pageMarginR = 0;
      pageMarginB = 0;
      pageMarginT = 0;

      landscape = false;
      landscapeIsClockwise = false;

      printerName = "";
      paperSourceName = "";
      paperName = "";
      documentName = "Untitled";

      printDoc = new PrintDocument();

      printDoc.PrintPage += new PrintPageEventHandler(handlerPrintPage);

      diagSetup = null;
      diagPrint = null;
      diagPreview = null;

      diagPreviewIsOpen = false;

      // Runs in the background, so the fields above hold their defaults until it completes.
      obtainSpecs();
    }

    private void obtainSpecsTask() {
      PageSettings defaultPageSettings;
      RectangleF printArea;
      double d;

      defaultPageSettings = printDoc.DefaultPageSettings;

      landscape = defaultPageSettings.Landscape;
      landscapeIsClockwise = (printDoc.PrinterSettings.LandscapeAngle == 90);

      paperSizeX = defaultPageSettings.PaperSize.Width;
      paperSizeY = defaultPageSettings.PaperSize.Height;

      printArea = defaultPageSettings.PrintableArea;

      // Mono reports an empty printable area and prints from the sheet's corner, so the whole
      // sheet is then taken as printable.
      if ( printArea.IsEmpty ) {
        printArea = new RectangleF( 0, 0, (float)paperSizeX, (float)paperSizeY );
      }

      // Hard margins are what is left of the sheet around the printable area; for example, width
      // 850 with a printable left of 25 and width 800 gives hardMarginR = 850 - 800 - 25 = 25.
      d = printArea.Width;

      hardMarginL = printArea.Left;

      hardMarginR = paperSizeX - d - hardMarginL;

      d = printArea.Height;

      hardMarginT = printArea.Top;

      hardMarginB = paperSizeY - d - hardMarginT;

      if ( pageMarginsEnabled ) {
        pageMarginL = defaultPageSettings.Margins.Left;
        pageMarginR = defaultPageSettings.Margins.Right;
        pageMarginB = defaultPageSettings.Margins.Bottom;
        pageMarginT = defaultPageSettings.Margins.Top;
      }

      printerName = printDoc.DefaultPageSettings.PrinterSettings.PrinterName;
      if ( printerName == null ) printerName = "";

      paperName = printDoc.DefaultPageSettings.PaperSize.PaperName;
      if ( paperName == null ) paperName = "";

      paperSourceName = printDoc.DefaultPageSettings.PaperSource.SourceName;
      if ( paperSourceName == null ) paperSourceName = "";

      // In landscape the sheet size is swapped and the four hard margins are turned a quarter
      // turn. Clockwise, the new left is the old bottom, bottom the old right, right the old top
      // and top the old left; counter-clockwise is the reverse.
      if ( landscape ) {
        d = paperSizeX;
        paperSizeX = paperSizeY;
        paperSizeY = d;

        d = hardMarginL;

        if ( landscapeIsClockwise ) {
          hardMarginL = hardMarginB;
          hardMarginB = hardMarginR;
          hardMarginR = hardMarginT;
          hardMarginT = d;
        }
        else {
          hardMarginL = hardMarginT;
          hardMarginT = hardMarginR;
          hardMarginR = hardMarginB;
          hardMarginB = d;
        }
      }
    }

    /// <summary>
    /// Starts a background read unless one is already running, in which case the call does nothing.
    /// The flag is cleared in finally, so a failed read still allows the next one; the fields are
    /// written from the worker thread.
    /// </summary>
    private void obtainSpecs() {
      if ( !obtainingSpecs ) {
        obtainingSpecs = true;
        System.Threading.Tasks.Task.Run( ( ) => { try { obtainSpecsTask(); } finally { obtainingSpecs = false; } } );
      }
    }

    /// <summary>
    /// Sizes the preview to fill the working area of the screen showing its owner, or of the
    /// primary screen when it has no owner.
    /// </summary>
    private void DiagPreview_Load(object sender, EventArgs ev) {
      PrintPreviewDialog diag;
      Rectangle availRect;
      Screen s;
      int X, Y, W, H;

      diag = (PrintPreviewDialog)sender;

      if ( diag.Owner == null ) {
        s = Screen.PrimaryScreen;
      }
      else {
        s = Screen.FromControl( (Control)diag.Owner );
      }

      availRect = s.WorkingArea;

      X = availRect.X;
      Y = availRect.Y;
      W = availRect.Width;
      H = availRect.Height;

      diag.SetDesktopBounds( X, Y, W, H );
    }

    /// <summary>
    /// Skips items whose texture is missing or whose bitmap fails to load; the bitmap is loaded
    /// from its file on each print and disposed afterwards.
    /// </summary>
    private void printItem(DocItem theItem, PrintPageEventArgs ev) {
      Rendering.Platform.MyBitmap bitmap;
      System.Drawing.Drawing2D.GraphicsContainer graphicsContainer;

      if ( CoreTextures.getTexture( theItem.textureIndex ) == null ) {
        return;
      }

      bitmap = new Rendering.Platform.MyBitmap();

      bitmap.loadPlatformBitmap( CoreTextures.theTextures[theItem.textureIndex].pathName, CoreTextures.theTextures[theItem.textureIndex].fileName );

      if ( ( bitmap.platformBitmap == null ) || ( bitmap.getState() == Rendering.Platform.MyBitmap.bitmapState.failed ) ) {
        bitmap.dispose();
        return;
      }

      // EndContainer restores the page transform, so this item's translate, rotate and flip don't
      // carry over into later drawing.
      graphicsContainer = ev.Graphics.BeginContainer();

      ev.Graphics.TranslateTransform( (float)theItem.unitCenter.x, (float)theItem.unitCenter.y );

      if ( theItem.angle != 0 ) {
        // theItem.angle is used as degrees, which is what RotateTransform takes.
        ev.Graphics.RotateTransform( (float)( theItem.angle ) );
      }

      if ( theItem.flipHorz || theItem.flipVert ) {
        ev.Graphics.ScaleTransform( theItem.flipHorz ? -1f : 1f, theItem.flipVert ? -1f : 1f );
      }

      // The page's y axis points up, so the negative height mirrors the image back and it prints
      // upright. For example, radius (100, 50) draws x from -100 to 100 and y from 50 down to -50,
      // centred on the item.
      ev.Graphics.DrawImage( (System.Drawing.Image)bitmap.platformBitmap, (float)( -theItem.unitRadius.x ), (float)( theItem.unitRadius.y ), (float)( theItem.unitRadius.x * 2 ), (float)( theItem.unitRadius.y * -2 ) );

      ev.Graphics.EndContainer( graphicsContainer );

      bitmap.dispose();
    }

    private void printPage(DocPage thePage, PrintPageEventArgs ev) {
      printItem( thePage.activeItem, ev );
    }

    private void handlerPrintPage(object sender, PrintPageEventArgs ev) {
      DocPage thePage;
      float scalar;

      // Always a single page.
      ev.HasMorePages = false;

      thePage = theDoc.activePage;

      // In preview the origin is the sheet's corner; on a printer it is the corner of the
      // printable area, so the left and top hard margins are subtracted to reach the same sheet
      // centre. The flag is cleared after the first page, so a later page rendered in the same
      // dialog takes the printer branch.
      if ( diagPreviewIsOpen ) {
        ev.Graphics.TranslateTransform( (float)( paperSizeX / 2.0 ), (float)( paperSizeY / 2.0 ) );
        diagPreviewIsOpen = false;
      }
      else {
        ev.Graphics.TranslateTransform( (float)( paperSizeX / 2.0 - hardMarginL ), (float)( paperSizeY / 2.0 - hardMarginT ) );
      }

      // Size of one storage unit in hundredths of an inch, the Graphics unit while printing; the
      // negative y scale makes y grow upward.
      scalar = (float)DocUnits.convert( 1, theDoc.unitStorage, DocUnits.DocUnit.inch100th );

      ev.Graphics.ScaleTransform( scalar, -scalar );

      printPage( thePage, ev );
    }

    /// <summary>
    /// Applies the EXIF Orientation tag (0x0112) to the pixels and then removes the tag, so the
    /// image is upright without a viewer rotating it again. A missing tag or a value outside 2 to 8
    /// leaves the bitmap untouched.
    /// </summary>
    public static void orientBitmap(Bitmap theBitmap) {
      int orientation;

      if ( theBitmap == null ) {
        return;
      }

      if ( Array.IndexOf( theBitmap.PropertyIdList, 0x0112 ) < 0 ) {
        return;
      }

      orientation = theBitmap.GetPropertyItem( 0x0112 ).Value[0];

      if ( ( orientation < 2 ) || ( orientation > 8 ) ) {
        return;
      }

      // Each code maps to the RotateFlip that undoes it; for example, 6 marks an image that must
      // turn 90 degrees clockwise to be upright.
      switch ( orientation ) {
        case 2:  //correct
          theBitmap.RotateFlip( RotateFlipType.RotateNoneFlipX );
          break;

        case 3:
          theBitmap.RotateFlip( RotateFlipType.Rotate180FlipNone );
          break;

        case 4:
          theBitmap.RotateFlip( RotateFlipType.Rotate180FlipX );
          break;

        case 5:
          theBitmap.RotateFlip( RotateFlipType.Rotate90FlipX );
          break;

        case 6:
          theBitmap.RotateFlip( RotateFlipType.Rotate90FlipNone );
          break;

        case 7:  //correct
          theBitmap.RotateFlip( RotateFlipType.Rotate270FlipX );
          break;

        case 8:
          theBitmap.RotateFlip( RotateFlipType.Rotate270FlipNone );
          break;

        case 1:
          break;
      }

      if ( Array.IndexOf( theBitmap.PropertyIdList, 0x0112 ) >= 0 ) {
        theBitmap.RemovePropertyItem( 0x0112 );
      }
    }

    /// <summary>
    /// Releases the dialogs and the print document and nulls each reference, so a second call does
    /// nothing; the object cannot print afterwards.
    /// </summary>
    public void dispose() {
      if ( diagPreview != null ) {
        diagPreview.Dispose();
        diagPreview = null;
      }

      if ( diagPrint != null ) {
        diagPrint.Dispose();
        diagPrint = null;
      }

      if ( diagSetup != null ) {
        diagSetup.Dispose();
        diagSetup = null;
      }

      if ( printDoc != null ) {
        printDoc.Dispose();
        printDoc = null;
      }
    }

    /// <summary>
    /// Always stores the values, but the platform settings get them only when pageMarginsEnabled,
    /// rounded to whole hundredths of an inch; for example, 37.6 becomes 38.
    /// </summary>
    public void setMargins(double marginL, double marginR, double marginB, double marginT) {
      pageMarginL = marginL;
      pageMarginR = marginR;
      pageMarginB = marginB;
      pageMarginT = marginT;

      if ( pageMarginsEnabled ) {
        printDoc.DefaultPageSettings.Margins.Left = (int)( marginL + 0.5 );
        printDoc.DefaultPageSettings.Margins.Right = (int)( marginR + 0.5 );
        printDoc.DefaultPageSettings.Margins.Bottom = (int)( marginB + 0.5 );
        printDoc.DefaultPageSettings.Margins.Top = (int)( marginT + 0.5 );
      }
    }

    /// <summary>
    /// Does nothing when the orientation is unchanged. With rotateMargins, the margins turn with
    /// the paper. ccw is true for a 90-degree landscape angle going into landscape, or a 270-degree
    /// one going back to portrait. The two directions undo each other, so portrait to landscape and
    /// back restores the original margins. Either way, the geometry is then read again in the
    /// background.
    /// </summary>
    public void setLandscape(bool landscape, bool rotateMargins) {
      double d;
      bool ccw;

      if ( landscape == this.landscape ) {
        return;
      }

      printDoc.DefaultPageSettings.Landscape = landscape;

      if ( !rotateMargins ) {
        obtainSpecs();
        return;
      }

      ccw = ( ( printDoc.PrinterSettings.LandscapeAngle == 90 ) == landscape );

      d = pageMarginL;

      if ( ccw ) {
        pageMarginL = pageMarginB;
        pageMarginB = pageMarginR;
        pageMarginR = pageMarginT;
        pageMarginT = d;
      }
      else {
        pageMarginL = pageMarginT;
        pageMarginT = pageMarginR;
        pageMarginR = pageMarginB;
        pageMarginB = d;
      }

      if ( pageMarginsEnabled ) {
        printDoc.DefaultPageSettings.Margins.Left = (int)( pageMarginL + 0.5 );
        printDoc.DefaultPageSettings.Margins.Right = (int)( pageMarginR + 0.5 );
        printDoc.DefaultPageSettings.Margins.Bottom = (int)( pageMarginB + 0.5 );
        printDoc.DefaultPageSettings.Margins.Top = (int)( pageMarginT + 0.5 );
      }

      obtainSpecs();
    }

    /// <summary>
    /// The dialog is built on first use and reused, and it edits printDoc's settings directly. On
    /// OK the geometry is read again in the background; returns true only for OK.
    /// </summary>
    public bool queryPageSetup() {
      DialogResult result;

      if ( diagSetup == null ) {
        diagSetup = new System.Windows.Forms.PageSetupDialog();
        diagSetup.Document = printDoc;
        diagSetup.EnableMetric = true;
        diagSetup.AllowMargins = pageMarginsEnabled;
      }

      printDoc.DocumentName = documentName;

      result = diagSetup.ShowDialog();

      if ( result == DialogResult.OK ) {
        obtainSpecs();
      }

      return ( result == DialogResult.OK );
    }

    /// <summary>
    /// Same pattern as queryPageSetup, for choosing the printer.
    /// </summary>
    public bool queryPrintSetup() {
      DialogResult result;

      if ( diagPrint == null ) {
        diagPrint = new System.Windows.Forms.PrintDialog();
        diagPrint.Document = printDoc;
      }

      printDoc.DocumentName = documentName;

      result = diagPrint.ShowDialog();

      if ( result == DialogResult.OK ) {
        obtainSpecs();
      }

      return ( result == DialogResult.OK );
    }

    public void openPreview() {
      if ( diagPreview == null ) {
        diagPreview = new System.Windows.Forms.PrintPreviewDialog();

        diagPreview.Document = printDoc;

        diagPreview.Load += new EventHandler( DiagPreview_Load );
      }

      // Set before the modal dialog renders pages and cleared once it closes.
      diagPreviewIsOpen = true;

      printDoc.DocumentName = documentName;

      diagPreview.ShowDialog();

      diagPreviewIsOpen = false;
    }

    public bool printDocument() {
      printDoc.DocumentName = documentName;

      // Any exception from Print is caught and reported as false.
      try {
        printDoc.Print();
      }
      catch {
        return false;
      }

      return true;
    }
  }
}
