/*
 * Builds and runs the viewer's on-screen overlay: a fixed table of icons, sliders, popup menus,
 * text boxes and buttons indexed by the private Controls enum, plus texture handles shared by
 * every instance. The constructor creates all controls, and setBounds positions them from the
 * screen radii. setControls then reads the owning AppCore to rebuild menus, labels, highlights and
 * hidden or disabled flags. Each frame, processFrame runs the auto-hide timer and fade and
 * renderFrame draws at that fade level. Touch, wheel and key input goes to the controls in enum
 * order until one consumes it.
 */
using System;
using Tools.Common;
using Tools.Platform;
using Rendering.Core;
using Rendering.Mathe;
using App.Core;
using App.Doc;
using App.Menus;

#pragma warning disable 0219
#pragma warning disable 0414

namespace App.UI {
  /// <summary>
  /// Instance state is the control table plus the hide timer, touch bookkeeping and help or
  /// metadata flags; the texture indices are static, so every instance draws menu icons from the
  /// same registered textures and classDispose invalidates them for all of them.
  /// </summary>
  internal class UI_Main {
    /// <summary>
    /// Each entry is the slot of its control in theControls, and numEntries is the count. The order
    /// matters beyond naming: touch presses, wheel and key events are offered in this order and the
    /// first control that accepts wins, and renderFrame also walks the table in this order.
    /// </summary>
    private enum Controls { iconGoBack,
      iconGoForward, iconFullscreen, iconDismiss,
      iconXmark, iconCheckmark, textQuery,
      sliderZoom, sliderAngle, sliderMargin,
      menuOptions, menuPlaylist, menuChildren,
      menuParents, menuSlideshow, menuZoom,
      menuAngle, textBoxHelp, buttonFileAssoc,
      textFileAssoc, buttonLookForUpdate,
      textUpdateAvailable, checkboxRemindLater, menu360,
      menuType360, menuView360, menuMore360,
      menuPrint, textBoxPrint, menuMetadata,
      buttonEXIF, buttonMaker, buttonXMP, buttonIPTC,
      iconLock, textBoxMetadata, textToggleAbout,
      textLink, buttonAbort, numEntries };

    /// <summary>
    /// Array length for theControls; with the enum as listed this is 39, and the constructor fills
    /// each of the 39 slots, which is why the loops over the table dereference every element
    /// without a null check.
    /// </summary>
    private const int kNumControls = (int)Controls.numEntries;

    /// <summary>
    /// Delay before the overlay starts fading out after the last wake, counted down by
    /// renderEngine.elapsedTime in processFrame, so it shares that value's time unit.
    /// </summary>
    private const double kTimeToHide = 4.0;
    /// <summary>
    /// Length of the fade-out; hideAnimTime counts down from this while hiding, and getFadeLevel
    /// divides by it to get an alpha from 1 down to 0.
    /// </summary>
    private const double kHideAnimTime = 1.0;
    /// <summary>
    /// Length of the fade-in; much shorter than the fade-out, so waking is quick. wakeUp scales it
    /// by the fade-out already done so the alpha does not jump.
    /// </summary>
    private const double kWakeAnimTime = 0.1;

    /// <summary>
    /// Guards classInit so textures are registered at most once until classDispose clears it;
    /// classStartup refuses to report ready until this is set.
    /// </summary>
    private static bool classIsInitialized = false;
    private static bool classIsPrepared = false;

    /// <summary>
    /// Texture indices returned by CoreTextures.registerTexture for menu item icons, one per item
    /// of the options, settings, slideshow and 360 menus; sizes are 6, 6, 3 and 4 and the create
    /// methods index them with the same loop bounds. Entries become -1 when released.
    /// </summary>
    private static int[] texturesOptions;
    private static int[] texturesSettings;
    private static int[] texturesSlideshow;
    private static int[] texturesOptions360;
    /// <summary>
    /// Single texture indices for the closed-menu icons and folder or drive icons; classDispose
    /// sets each to -1 after unregistering, and its &gt;= 0 checks skip ones already released.
    /// </summary>
    private static int textureOptions;
    private static int textureImages;
    private static int textureFolders;
    private static int textureFolderUp;
    private static int texturePlay;
    private static int texturePause;
    private static int texture360;
    private static int textureMetadata;
    private static int textureThisPC;
    private static int textureDrive;

    /// <summary>
    /// The AppCore whose values and commands every control reads and writes; may be null at
    /// construction, in which case setLanguage is deferred until setOwner supplies one.
    /// </summary>
    public App.Core.AppCore owner;
    public UI_Metadata metadataType;
    /// <summary>
    /// Recomputed at the start of every processFrame from the controls' popup menus;
    /// processTouchPress and renderFrame rely on it to route touches to, and draw on top, the menu
    /// at openMenuIndex.
    /// </summary>
    public bool popupIsOpen;
    public bool enable360UI;
    public bool enableMetadataUI;
    /// <summary>
    /// While set, the metadata text box keeps receiving touches and wheel events and keeps being
    /// drawn even after the overlay has fully faded out.
    /// </summary>
    public bool metadataLock;

    /// <summary>
    /// Copied in setBounds; usableRadius drives every position there, measured as half-extents from
    /// the centre so that negative locX or locY is the left or bottom side.
    /// </summary>
    private MathVec2 screenRadius;
    private MathVec2 usableRadius;
    private UI_Control[] theControls;

    private double angleZ;
    private double lastTouchX;
    private double lastTouchY;
    /// <summary>
    /// Index of a touch that no control consumed, or -1; processTouchRelease uses it to wake the
    /// overlay on a quick tap that landed on the picture rather than a control.
    /// </summary>
    private int unusedTouchIndex;
    /// <summary>
    /// Slot of the control whose popup menu is open, or -1; only the last open one found in the
    /// processFrame scan is kept.
    /// </summary>
    private int openMenuIndex;
    /// <summary>
    /// Remaining time before the overlay starts hiding; 0 means it is hiding or hidden. Combined
    /// with hideAnimTime: both zero means fully hidden, 0 and nonzero means fading out, nonzero and
    /// nonzero means fading in.
    /// </summary>
    private double timeTillHide;
    /// <summary>
    /// Remaining time of the current fade; its meaning depends on timeTillHide, as getFadeLevel
    /// shows: a fade-out share of kHideAnimTime while hiding, a fade-in share of kWakeAnimTime
    /// otherwise.
    /// </summary>
    private double hideAnimTime;

    private bool showingHelp;
    private bool showingCredits;
    private bool showSphereBounds;
    /// <summary>
    /// Set whenever something visible changed; refreshNeeded hands it out once and clears it, so
    /// each change asks for one redraw.
    /// </summary>
    private bool needsRefresh;

    /// <summary>
    /// classInit runs first because several menus below copy static texture indices into their
    /// closed items, and those indices are only valid once registered.
    /// </summary>
    public UI_Main(App.Core.AppCore owner) {
      classInit();
      this.owner = owner;
      this.metadataType = UI_Metadata.EXIF;
      this.popupIsOpen = false;
      this.enable360UI = false;
      this.enableMetadataUI = false;
      this.metadataLock = false;
      this.showingHelp = false;
      this.showingCredits = false;
      this.showSphereBounds = false;
      this.needsRefresh = false;
      this.screenRadius = new MathVec2(1.0, 1.0);
      this.usableRadius = new MathVec2(1.0, 1.0);

      this.angleZ = 0.0;
      this.lastTouchX = 0.0;
      this.lastTouchY = 0.0;
      this.unusedTouchIndex = -1;
      this.openMenuIndex = -1;
      // Starts awake with a full fade-in pending: getFadeLevel gives 1 - 0.1/0.1 = 0, so the
      // overlay fades up from transparent over kWakeAnimTime.
      this.timeTillHide = UI_Main.kTimeToHide;
      this.hideAnimTime = UI_Main.kWakeAnimTime;
      this.theControls = new UI_Control[UI_Main.kNumControls];
      // Clears the table first; setControl then fills each slot, one control per enum entry.
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        this.theControls[i] = null;
      }
      // One variable is reused for each new control; each is handed to setControl before the next
      // one is created, so the table holds separate objects.
      UI_Control active;
      active = new UI_Control(owner, UI_Control.ControlTypes.icon);
      active.setIcon("[APP_DATA]\\ui", "icon-arrow-left.png", false, true);
      active.command = AppCmds.CmdTypes.stepBack;
      this.setControl(Controls.iconGoBack, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.icon);
      active.setIcon("[APP_DATA]\\ui", "icon-arrow-right.png", false, true);
      active.command = AppCmds.CmdTypes.stepForward;
      this.setControl(Controls.iconGoForward, active);

      // Built with the off image and then given the on image; setControls replaces the icon on
      // each pass according to the owner's fullScreen value, so these only matter before the first
      // pass.
      active = new UI_Control(owner, "[APP_DATA]\\ui", "icon-fullscreen-off.png");
      active.setIcon("[APP_DATA]\\ui", "icon-fullscreen-on.png");
      active.command = AppCmds.CmdTypes.toggleFullscreen;
      this.setControl(Controls.iconFullscreen, active);

      active = new UI_Control(owner, "[APP_DATA]\\ui", "icon-dismiss.png");
      active.command = AppCmds.CmdTypes.dismiss;
      this.setControl(Controls.iconDismiss, active);

      active = new UI_Control(owner, "[APP_DATA]\\ui", "icon-x-mark.png");
      active.command = AppCmds.CmdTypes.queryDismiss;
      this.setControl(Controls.iconXmark, active);

      active = new UI_Control(owner, "[APP_DATA]\\ui", "icon-checkmark.png");
      active.command = AppCmds.CmdTypes.queryConfirm;
      this.setControl(Controls.iconCheckmark, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.staticText);
      this.setControl(Controls.textQuery, active);

      // Zoom slider steps by whole units from 0 to AppCore.kZoomLevelMaxIndex, so its value is a
      // zoom level index, not a percentage.
      active = new UI_Control(owner, UI_Control.ControlTypes.slider);
      active.sliderVertical = true;
      active.commandFloat = AppCmds.ValuesFloat.zoomSlider;
      active.setValueInterval(1.0);
      active.setMinMaxValue(0.0, AppCore.kZoomLevelMaxIndex);
      this.setControl(Controls.sliderZoom, active);

      // Range is passed as 180 then -180, in that order, with no interval set; setControls feeds
      // it the owner's angleDegrees value.
      active = new UI_Control(owner, UI_Control.ControlTypes.slider);
      active.setMinMaxValue(180.0, -180.0);
      active.sliderVertical = true;
      active.commandFloat = AppCmds.ValuesFloat.angleDegrees;
      this.setControl(Controls.sliderAngle, active);

      // Its command is left at none here because setControls assigns owner.uiMargin as the command
      // on each pass and sets a range of plus or minus 0.05 around the current value.
      active = new UI_Control(owner, UI_Control.ControlTypes.slider);
      active.setValueInterval(0.001);
      active.sliderVertical = true;
      active.sliderShowValue = true;
      active.labelOnLeft = true;
      active.textBackground = true;
      active.commandFloat = AppCmds.ValuesFloat.none;
      this.setControl(Controls.sliderMargin, active);

      // The options menu shows only an icon while closed: the closed item carries the shared
      // options texture at full radius with a margin of 0.375, the same icon styling used by the
      // other icon menus below.
      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.options;
      // The popup menu gets the same integer command as the control so that item choices inside it
      // report to the same owner value.
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.closedItem.textureIndex = UI_Main.textureOptions;
      active.popupMenu.closedItem.textureRadius = 1.0;
      active.popupMenu.closedItem.textureMargin = 0.375;
      active.popupMenu.closedItem.graphicIsIcon = true;
      active.popupMenu.maxLineWidth = 6.5;
      this.setControl(Controls.menuOptions, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.playlistIndex;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.closedItem.textureIndex = UI_Main.textureImages;
      active.popupMenu.closedItem.textureRadius = 1.0;
      active.popupMenu.closedItem.textureMargin = 0.375;
      active.popupMenu.closedItem.graphicIsIcon = true;
      active.popupMenu.maxLineWidth = 17.5;
      this.setControl(Controls.menuPlaylist, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.playlistChild;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openToTheLeft;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.closedItem.textureIndex = UI_Main.textureFolders;
      active.popupMenu.closedItem.textureRadius = 1.0;
      active.popupMenu.closedItem.textureMargin = 0.375;
      active.popupMenu.closedItem.graphicIsIcon = true;
      active.popupMenu.maxLineWidth = 17.5;
      this.setControl(Controls.menuChildren, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.playlistParent;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openToTheLeft;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.closedItem.textureIndex = UI_Main.textureFolderUp;
      active.popupMenu.closedItem.textureRadius = 1.0;
      active.popupMenu.closedItem.textureMargin = 0.375;
      active.popupMenu.closedItem.graphicIsIcon = true;
      active.popupMenu.maxLineWidth = 17.5;
      this.setControl(Controls.menuParents, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.slideshow;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.closedItem.textureIndex = UI_Main.texturePlay;
      active.popupMenu.closedItem.textureRadius = 1.0;
      active.popupMenu.closedItem.textureMargin = 0.375;
      active.popupMenu.closedItem.graphicIsIcon = true;
      active.popupMenu.maxLineWidth = 9.0;
      this.setControl(Controls.menuSlideshow, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.scaleMode;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openAbove;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      // The closed item's value is set to the numValues sentinel, which setControls also treats as
      // no active choice; its "0" text is a placeholder that setControls and renderFrame replace
      // with the zoom percentage, with numeric spacing turned on.
      active.popupMenu.closedItem.userValueInt = MenuZoom.convertValueToInt(
        MenuZoom.Values.numValues);
      active.popupMenu.closedItem.setText("0");
      active.popupMenu.closedItem.modelPrimary.flagNumericSpacing = true;
      active.popupMenu.maxLineWidth = 17.5;
      this.setControl(Controls.menuZoom, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.rotation;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openAbove;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      // Same pattern as the zoom menu: sentinel value and a placeholder label that later shows the
      // current angle.
      active.popupMenu.closedItem.userValueInt = MenuRotation.convertValueToInt(
        MenuRotation.Values.numValues);
      active.popupMenu.closedItem.setText("0");
      active.popupMenu.closedItem.modelPrimary.flagNumericSpacing = true;
      active.popupMenu.maxLineWidth = 17.5;
      this.setControl(Controls.menuAngle, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.textBox);
      this.setControl(Controls.textBoxHelp, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.button);
      active.command = AppCmds.CmdTypes.associate;
      // The admin icon is added only when the platform's file association needs elevation;
      // otherwise the button shows only the label from setLanguage.
      if (Platform.MyFileAssoc.requireAdmin) {
        active.setIcon("[APP_DATA]\\ui", "icon-admin.png");
      }
      this.setControl(Controls.buttonFileAssoc, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.staticText);
      active.labelCentered = true;
      this.setControl(Controls.textFileAssoc, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.button);
      active.command = AppCmds.CmdTypes.checkForUpdate;
      this.setControl(Controls.buttonLookForUpdate, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.staticText);
      active.labelCentered = true;
      // Placeholder label with numeric spacing; setHelpText and processFrame replace it with
      // download progress or version text.
      active.setLabel("0");
      active.modelLabel.flagNumericSpacing = true;
      this.setControl(Controls.textUpdateAvailable, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.checkbox);
      active.command = AppCmds.CmdTypes.remindMeLater;
      this.setControl(Controls.checkboxRemindLater, active);

      // The 360 menu's closed item also holds the numValues sentinel and the panorama icon;
      // setControls highlights it from the owner's status bit 0x1.
      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.options360;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.closedItem.userValueInt = MenuOptions360.convertValueToInt(
        MenuOptions360.Values.numValues);
      active.popupMenu.closedItem.textureIndex = UI_Main.texture360;
      active.popupMenu.closedItem.textureRadius = 1.0;
      active.popupMenu.closedItem.textureMargin = 0.375;
      active.popupMenu.closedItem.graphicIsIcon = true;
      active.popupMenu.maxLineWidth = 11.0;
      this.setControl(Controls.menu360, active);

      // Type and view menus get no closed item here, unlike the others; their popup contents come
      // from createMenuType360 and createMenuView360.
      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.type360;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openBelow;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.maxLineWidth = 10.0;
      this.setControl(Controls.menuType360, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.view360;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openBelow;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.maxLineWidth = 7.7;
      this.setControl(Controls.menuView360, active);

      // The closed item of this menu shows a numeric value; setControls writes the current height,
      // overlap or field of view into it as an angle string.
      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.more360;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openBelow;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.closedItem.setText("0");
      active.popupMenu.closedItem.modelPrimary.flagNumericSpacing = true;
      this.setControl(Controls.menuMore360, active);

      // The closed item is created here without text; createMenuPrint sets it from the print names
      // table.
      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.printOption;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openBelow;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.maxLineWidth = 9.0;
      this.setControl(Controls.menuPrint, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.textBox);
      this.setControl(Controls.textBoxPrint, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.menu);
      active.commandInt = AppCmds.ValuesInt.optionsMetadata;
      active.popupMenu.commandInt = active.commandInt;
      active.popupMenu.menuDir = UI_Menu.UI_MenuDir.openToTheLeft;
      active.popupMenu.fullyOpen = true;
      active.popupMenu.closedItem = new UI_MenuItem(active.popupMenu);
      active.popupMenu.closedItem.userValueInt = MenuOptionsMeta.convertValueToInt(
        MenuOptionsMeta.Values.numValues);
      active.popupMenu.closedItem.textureIndex = UI_Main.textureMetadata;
      active.popupMenu.closedItem.textureRadius = 1.0;
      active.popupMenu.closedItem.textureMargin = 0.375;
      active.popupMenu.closedItem.graphicIsIcon = true;
      this.setControl(Controls.menuMetadata, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.textBox);
      this.setControl(Controls.textBoxMetadata, active);

      // Four subtle buttons select which metadata block the text box shows; processCommand stores
      // the choice in metadataType and getCommandStatus reports it back as bit 0x1 for
      // highlighting.
      active = new UI_Control(owner, UI_Control.ControlTypes.subtleButton);
      active.command = AppCmds.CmdTypes.metadataEXIF;
      active.cornerRadius = 1.0;
      this.setControl(Controls.buttonEXIF, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.subtleButton);
      active.command = AppCmds.CmdTypes.metadataMaker;
      active.cornerRadius = 1.0;
      this.setControl(Controls.buttonMaker, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.subtleButton);
      active.command = AppCmds.CmdTypes.metadataXMP;
      active.cornerRadius = 1.0;
      this.setControl(Controls.buttonXMP, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.subtleButton);
      active.command = AppCmds.CmdTypes.metadataIPTC;
      active.cornerRadius = 1.0;
      this.setControl(Controls.buttonIPTC, active);

      // Toggles metadataLock through processCommand.
      active = new UI_Control(owner, "[APP_DATA]\\ui", "icon-lock.png");
      active.command = AppCmds.CmdTypes.toggleLock;
      this.setControl(Controls.iconLock, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.staticText);
      // Tapping this text flips between help and credits through the owner; setControls relabels
      // it with the view it would switch to.
      active.command = AppCmds.CmdTypes.toggleAbout;
      active.labelOnLeft = true;
      active.setLabel(AppCore.localizer.translate("About"));
      this.setControl(Controls.textToggleAbout, active);

      // The label set here is replaced in setControls depending on help and promo state.
      active = new UI_Control(owner, UI_Control.ControlTypes.staticText);
      active.command = AppCmds.CmdTypes.invokeLink;
      active.labelCentered = true;
      active.setLabel("www.publisher.example/arcade");
      this.setControl(Controls.textLink, active);

      active = new UI_Control(owner, UI_Control.ControlTypes.button);
      active.command = AppCmds.CmdTypes.abort;
      this.setControl(Controls.buttonAbort, active);

      // setLanguage reads owner state, so it cannot run without an owner; setOwner runs it later
      // when the first owner arrives.
      if (owner != null) {
        this.setLanguage();
      }
    }

    /// <summary>
    /// Maps the enum to the table slot; no bounds check is needed because the enum values run from
    /// 0 to numEntries - 1.
    /// </summary>
    private UI_Control getControl(UI_Main.Controls whichControl) {
      return this.theControls[(int)whichControl];
    }

    private void setControl(UI_Main.Controls whichControl, UI_Control theControl) {
      this.theControls[(int)whichControl] = theControl;
    }

    /// <summary>
    /// Builds or relabels the slideshow menu: three icon items, the interval item carrying a
    /// ten-entry submenu whose values come from MenuSlideshow.kIntervals, and a trailing button
    /// entry.
    /// </summary>
    private void createMenuSlideshow(UI_Menu theMenu) {
      // Cache key for the menu: language plus region plus a suffix. If the stored key matches and
      // the menu has items, nothing is done; a language change alters the key, so the existing
      // items are relabelled in place rather than rebuilt.
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-slideshow";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.menuStyle = UI_Menu.UI_MenuStyle.button;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      // An empty menu is built from scratch; a non-empty one with a stale key takes the else
      // branch, which assumes the same item layout and only rewrites texts.
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 3; i++) {
          MenuSlideshow.Values itemValue = MenuSlideshow.convertIntToValue(i);
          UI_MenuItem even = theMenu.addMenuItem(MenuSlideshow.localNames[i]);
          even.userValueInt = i;
          even.textureIndex = UI_Main.texturesSlideshow[i];
          even.textureRadius = 1.0;
          even.textureMargin = 0.375;
          even.graphicIsIcon = true;
          if (itemValue == MenuSlideshow.Values.interval) {
            // Passing true asks for the item's submenu for building; the submenu inherits
            // direction, text direction and open style from the parent so nested menus open the
            // same way.
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.slideshowInterval;
            oddItem.menuDir = theMenu.menuDir;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            for (int j = 0; j < 10; j++) {
              even = oddItem.addMenuItem(MenuSlideshow.localIntervals[j]);
              even.userValueInt = MenuSlideshow.kIntervals[j];
            }
          }
        }
        // A fourth item labelled "button" with value 3 is added and recorded as buttonItem, then
        // numMenuItems is decremented so the item count covers only the three regular items.
        UI_MenuItem menuItem = theMenu.addMenuItem("button");
        menuItem.userValueInt = 3;
        theMenu.buttonItem = 3;
        theMenu.numMenuItems = (ushort)(theMenu.numMenuItems - 1);
      } else {
        // Relabel path: indexes items 0 to 2 and the interval submenu's ten items directly, so it
        // depends on the layout created by the build branch.
        for (int i = 0; i < 3; i++) {
          MenuSlideshow.Values itemValue = MenuSlideshow.convertIntToValue(i);
          UI_MenuItem even = theMenu.menuItems[i];
          even.setText(MenuSlideshow.localNames[i]);
          if (itemValue == MenuSlideshow.Values.interval) {
            UI_Menu oddItem = even.getSubMenu(false);
            oddItem.rightToLeft = theMenu.rightToLeft;
            for (int j = 0; j < 10; j++) {
              even = oddItem.menuItems[j];
              even.setText(MenuSlideshow.localIntervals[j]);
            }
          }
        }
      }
    }

    /// <summary>
    /// Same cache and build-or-relabel pattern as the slideshow menu, with four icon items; view
    /// direction gets a nine-entry submenu and move mode a three-entry one, each opening to the
    /// right with width 12.5, and value 4 becomes the button entry.
    /// </summary>
    private void createMenu360(UI_Menu theMenu) {
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-360";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.menuStyle = UI_Menu.UI_MenuStyle.button;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 4; i++) {
          MenuOptions360.Values itemValue = MenuOptions360.convertIntToValue(i);
          UI_MenuItem even = theMenu.addMenuItem(MenuOptions360.localNames[i]);
          even.userValueInt = i;
          even.textureIndex = UI_Main.texturesOptions360[i];
          even.textureRadius = 1.0;
          even.textureMargin = 0.375;
          even.graphicIsIcon = true;
          if (itemValue == MenuOptions360.Values.viewDirection) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.maxLineWidth = 12.5;
            oddItem.commandInt = AppCmds.ValuesInt.viewDir360;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            for (int j = 0; j < 9; j++) {
              even = oddItem.addMenuItem(MenuViewDir360.localNames[j]);
              even.userValueInt = j;
            }
          } else if (itemValue == MenuOptions360.Values.moveMode) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.maxLineWidth = 12.5;
            oddItem.commandInt = AppCmds.ValuesInt.moveMode360;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            for (int j = 0; j < 3; j++) {
              even = oddItem.addMenuItem(MenuMoveMode360.localNames[j]);
              even.userValueInt = j;
            }
          }
        }
        UI_MenuItem menuItem = theMenu.addMenuItem("button");
        menuItem.userValueInt = 4;
        theMenu.buttonItem = 4;
        theMenu.numMenuItems = (ushort)(theMenu.numMenuItems - 1);
      } else {
        // Relabels the four items and both submenus in place, relying on the nine and three
        // entries made by the build branch.
        for (int i = 0; i < 4; i++) {
          MenuOptions360.Values itemValue = MenuOptions360.convertIntToValue(i);
          UI_MenuItem even = theMenu.menuItems[i];
          even.setText(MenuOptions360.localNames[i]);
          if (itemValue == MenuOptions360.Values.viewDirection) {
            UI_Menu oddItem = even.getSubMenu(false);
            oddItem.rightToLeft = theMenu.rightToLeft;
            for (int j = 0; j < 9; j++) {
              even = oddItem.menuItems[j];
              even.setText(MenuViewDir360.localNames[j]);
            }
          } else if (itemValue == MenuOptions360.Values.moveMode) {
            UI_Menu oddItem = even.getSubMenu(false);
            oddItem.rightToLeft = theMenu.rightToLeft;
            for (int j = 0; j < 3; j++) {
              even = oddItem.menuItems[j];
              even.setText(MenuMoveMode360.localNames[j]);
            }
          }
        }
      }
    }

    /// <summary>
    /// Eight text items with values 0 to 7 and a button entry at value 8, using the same cache key
    /// pattern with a "-meta" suffix.
    /// </summary>
    private void createMenuMetadata(UI_Menu theMenu) {
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-meta";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.menuStyle = UI_Menu.UI_MenuStyle.button;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 8; i++) {
          theMenu.addMenuItem(MenuOptionsMeta.localNames[i]).userValueInt = i;
        }
        UI_MenuItem menuItem = theMenu.addMenuItem("button");
        menuItem.userValueInt = 8;
        theMenu.buttonItem = 8;
        theMenu.numMenuItems = (ushort)(theMenu.numMenuItems - 1);
      } else {
        for (int i = 0; i < 8; i++) {
          theMenu.menuItems[i].setText(MenuOptionsMeta.localNames[i]);
        }
      }
    }

    /// <summary>
    /// Re-centres the DPI slider range on the owner's current DPI value unless the user is dragging
    /// it. Example: a value of 300 gives 200 to 400; a value of 96 is below 105, so the range
    /// becomes 4 to 196 and the low end stays positive.
    /// </summary>
    private void setRangeForDPI() {
      UI_Control control = this.getControl(UI_Main.Controls.menuPrint);
      UI_Menu dpiMenu = control.popupMenu;
      // Returns early when the print menu has not been built yet, since the DPI item and its
      // slider do not exist then.
      if (dpiMenu.numMenuItems == 0) {
        return;
      }
      MenuPrint.Values value = MenuPrint.Values.dpi;
      int which = MenuPrint.convertValueToInt(value);
      // Walks from the print menu to the DPI item, its submenu and that submenu's first item,
      // whose control is the slider made by createMenuDPI.
      UI_MenuItem item = dpiMenu.menuItems[which];
      dpiMenu = item.getSubMenu();
      item = dpiMenu.menuItems[0];
      control = item.theControl;
      // Skipped while a touch or gamepad is driving the slider, so the range does not move under
      // the user during a drag.
      if (!(control.trackingTouch || control.isTrackingGamepad())) {
        // Rounds the current value to the nearest whole number before deriving the bounds, so
        // fractional DPI values do not produce fractional range ends.
        double minDPI = (int)(owner.getValuef(control.commandFloat) + 0.5);
        double minValue = (minDPI < 105.0) ? 4.0 : minDPI - 100.0;
        double maxValue = minDPI + 100.0;
        control.setMinMaxValue(minValue, maxValue);
      }
    }

    /// <summary>
    /// Builds a one-item submenu whose item hosts a slider bound to the dpi float value;
    /// userValueInt -1 marks it as not a selectable choice. The key is a fixed "dpi", so language
    /// changes do not rebuild it.
    /// </summary>
    private void createMenuDPI(UI_Menu theMenu) {
      CmnLocalize localizer = AppCore.localizer;
      string userData = "dpi";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        // Even when the cached menu is reused, the slider range is refreshed because the DPI value
        // may have changed since the last pass.
        setRangeForDPI();
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = localizer.rightToLeft;
      theMenu.clearMenu();
      UI_MenuItem item = theMenu.addMenuItem();
      item.createControl(this.owner, UI_Control.ControlTypes.slider);
      item.theControl.commandFloat = AppCmds.ValuesFloat.dpi;
      // The range is set after the command is assigned, since setRangeForDPI reads the value
      // through the slider's commandFloat.
      setRangeForDPI();
      item.theControl.setValueInterval(1.0);
      item.theControl.labelOnLeft = true;
      item.theControl.sliderShowValue = true;
      item.userValueInt = -1;
    }

    /// <summary>
    /// Builds or relabels the print options menu. The key adds the current unit index, so changing
    /// units goes through the relabel path and rewrites the margin entries whose names depend on
    /// the unit.
    /// </summary>
    private void createMenuPrint(UI_Menu theMenu) {
      int unitValue = owner.getValuei(AppCmds.ValuesInt.units);
      MenuUnits.Values unitValues = MenuUnits.convertIntToValue(unitValue);
      DocUnits.DocUnit docUnit = MenuUnits.convertValueToUnit(unitValues);
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-print-" + unitValue.ToString();
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        setRangeForDPI();
        return;
      }
      theMenu.userData = userData;
      theMenu.menuStyle = UI_Menu.UI_MenuStyle.button;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      // Entry 7 of the print names table is the closed label; entries 0 to 6 are the items, and 7
      // is reused as the button entry's value.
      theMenu.closedItem.setText(MenuPrint.localNames[7]);
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 7; i++) {
          MenuPrint.Values itemValue = MenuPrint.convertIntToValue(i);
          UI_MenuItem even = theMenu.addMenuItem(MenuPrint.localNames[i]);
          even.userValueInt = i;
          // Orientation gets a two-entry submenu with values 0 and 1; picture size, units and
          // margins get 7, 5 and 10 entries whose values are their indices, so owner values map
          // straight to item positions.
          if (itemValue == MenuPrint.Values.orientation) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.orientation;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            even = oddItem.addMenuItem(AppCore.localizer.translate("Portrait"));
            even.userValueInt = 0;
            even = oddItem.addMenuItem(AppCore.localizer.translate("Landscape"));
            even.userValueInt = 1;
          } else if (itemValue == MenuPrint.Values.pictureSize) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.pictureSize;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            oddItem.maxLineWidth = 12;
            for (int j = 0; j < 7; j++) {
              even = oddItem.addMenuItem(MenuPictureSize.localNames[j]);
              even.userValueInt = j;
            }
          } else if (itemValue == MenuPrint.Values.units) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.units;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            for (int j = 0; j < 5; j++) {
              even = oddItem.addMenuItem(MenuUnits.localNames[j]);
              even.userValueInt = j;
            }
          } else if (itemValue == MenuPrint.Values.margins) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.margins;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            for (int j = 0; j < 10; j++) {
              even = oddItem.addMenuItem(MenuMargins.getName(AppCore.localizer, j, docUnit));
              even.userValueInt = j;
            }
          } else if (itemValue == MenuPrint.Values.dpi) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            createMenuDPI(oddItem);
          }
        }
        UI_MenuItem menuItem = theMenu.addMenuItem("button");
        menuItem.userValueInt = 7;
        theMenu.buttonItem = 7;
        theMenu.numMenuItems = (ushort)(theMenu.numMenuItems - 1);
      } else {
        // Relabel path: each submenu is rewritten at its fixed size; the DPI submenu has no text
        // to rewrite.
        for (int i = 0; i < 7; i++) {
          MenuPrint.Values itemValue = MenuPrint.convertIntToValue(i);
          UI_MenuItem even = theMenu.menuItems[i];
          even.setText(MenuPrint.localNames[i]);
          if (itemValue == MenuPrint.Values.orientation) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.rightToLeft = theMenu.rightToLeft;
            even = oddItem.menuItems[0];
            even.setText(AppCore.localizer.translate("Portrait"));
            even = oddItem.menuItems[1];
            even.setText(AppCore.localizer.translate("Landscape"));
          } else if (itemValue == MenuPrint.Values.pictureSize) {
            UI_Menu oddItem = even.getSubMenu(false);
            oddItem.rightToLeft = theMenu.rightToLeft;
            for (int j = 0; j < 7; j++) {
              even = oddItem.menuItems[j];
              even.setText(MenuPictureSize.localNames[j]);
            }
          } else if (itemValue == MenuPrint.Values.units) {
            UI_Menu oddItem = even.getSubMenu(false);
            oddItem.rightToLeft = theMenu.rightToLeft;
            for (int j = 0; j < 5; j++) {
              even = oddItem.menuItems[j];
              even.setText(MenuUnits.localNames[j]);
            }
          } else if (itemValue == MenuPrint.Values.margins) {
            UI_Menu oddItem = even.getSubMenu(false);
            oddItem.rightToLeft = theMenu.rightToLeft;
            for (int j = 0; j < 10; j++) {
              even = oddItem.menuItems[j];
              even.setText(MenuMargins.getName(AppCore.localizer, j, docUnit));
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds or relabels the main options menu of six icon items. The key gets a "-360" suffix
    /// while viewing a panorama, so entering or leaving 360 viewing takes the relabel path and adds
    /// or removes the export submenu.
    /// </summary>
    private void createMenuOptions(UI_Menu theMenu) {
      bool addSub360 = owner.isViewing360();
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-options" + (addSub360 ? "-360" : "");
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 6; i++) {
          MenuOptions.Values itemValue = MenuOptions.convertIntToValue(i);
          UI_MenuItem even;
          // In 360 viewing the save item is relabelled as an export entry and gains a submenu from
          // createMenuExport360; outside it the item keeps its normal name and has no submenu.
          if ((itemValue == MenuOptions.Values.saveAs) && addSub360) {
            even = theMenu.addMenuItem(AppCore.localizer.translate("Export"));
          } else {
            even = theMenu.addMenuItem(MenuOptions.localNames[i]);
          }
          even.userValueInt = i;
          even.textureIndex = UI_Main.texturesOptions[i];
          even.textureRadius = 1.0;
          even.textureMargin = 0.375;
          even.graphicIsIcon = true;
          if (itemValue == MenuOptions.Values.saveAs) {
            if (addSub360) {
              UI_Menu oddItem = even.getSubMenu(true);
              oddItem.commandInt = AppCmds.ValuesInt.saveOption;
              oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
              oddItem.rightToLeft = theMenu.rightToLeft;
              oddItem.fullyOpen = theMenu.fullyOpen;
              oddItem.maxLineWidth = 12.0;
              this.createMenuExport360(oddItem);
            }
          } else if (itemValue == MenuOptions.Values.settings) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.settings;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            oddItem.maxLineWidth = 6.8;
            this.createMenuSettings(oddItem);
          } else if (itemValue == MenuOptions.Values.otherApps) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.promo;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            // The other-apps submenu has a single entry with the untranslated name as main text;
            // its secondary text shows the translated name only when translation produced
            // something different, and is empty otherwise.
            even = oddItem.addMenuItem("Mike's Arcade");
            string name1 = AppCore.localizer.translate("Mike's Arcade");
            even.setText(name1.Equals("Mike's Arcade") ? "" : name1, 1);
            even.userValueInt = 0;
          }
        }
      } else {
        for (int i = 0; i < 6; i++) {
          MenuOptions.Values itemValue = MenuOptions.convertIntToValue(i);
          UI_MenuItem even = theMenu.menuItems[i];
          if ((itemValue == MenuOptions.Values.saveAs) && addSub360) {
            even.setText(AppCore.localizer.translate("Export"));
          } else {
            even.setText(MenuOptions.localNames[i]);
          }
          if (itemValue == MenuOptions.Values.saveAs) {
            if (addSub360) {
              UI_Menu oddItem = even.getSubMenu(true);
              oddItem.commandInt = AppCmds.ValuesInt.saveOption;
              oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
              oddItem.rightToLeft = theMenu.rightToLeft;
              oddItem.fullyOpen = theMenu.fullyOpen;
              oddItem.maxLineWidth = 12.0;
              this.createMenuExport360(oddItem);
            } else {
              even.setSubMenu(null);
            }
          } else if (itemValue == MenuOptions.Values.settings) {
            UI_Menu oddItem = even.getSubMenu(true);
            this.createMenuSettings(oddItem);
          } else if (itemValue == MenuOptions.Values.otherApps) {
            // Only the secondary text is refreshed here; the main text stays as built.
            UI_MenuItem appItem = even.getSubMenu(true).menuItems[0];
            string name1 = AppCore.localizer.translate("Mike's Arcade");
            appItem.setText(name1.Equals("Mike's Arcade") ? "" : name1, 1);
          }
        }
      }
    }

    /// <summary>
    /// Builds or relabels the six-item settings submenu with icons; language, animation, background
    /// and split-screen items get their own submenus, which inherit direction and open style from
    /// this menu.
    /// </summary>
    private void createMenuSettings(UI_Menu theMenu) {
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-settings";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 6; i++) {
          MenuSettings.Values itemValue = MenuSettings.convertIntToValue(i);
          UI_MenuItem even = theMenu.addMenuItem(MenuSettings.localNames[i]);
          even.userValueInt = i;
          even.textureIndex = UI_Main.texturesSettings[i];
          even.textureRadius = 1.0;
          even.textureMargin = 0.375;
          even.graphicIsIcon = true;
          if (itemValue == MenuSettings.Values.language) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.language;
            oddItem.menuDir = theMenu.menuDir;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            // Twenty-four language entries carry their language and region codes on the item;
            // names come from a fixed table and are not translated, and the relabel branch does
            // not touch them.
            for (int j = 0; j < 24; j++) {
              even = oddItem.addMenuItem();
              even.language = MenuLanguage.kLanguageCodes[j];
              even.country = MenuLanguage.kLangRegionCodes[j];
              even.setText(MenuLanguage.kLanguageNames[j]);
              even.userValueInt = j;
            }
          } else if (itemValue == MenuSettings.Values.animation) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.animation;
            oddItem.menuDir = theMenu.menuDir;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            oddItem.maxLineWidth = 9.0;
            this.createMenuAnimation(oddItem);
          } else if (itemValue == MenuSettings.Values.background) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.background;
            oddItem.menuDir = theMenu.menuDir;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            // Seven color swatches; each item's text is a single hair space while the graphic is
            // the background color, and the foreground color is given full alpha of 1.0.
            int numColors = 7;
            for (int j = 0; j < numColors; j++) {
              even = oddItem.addMenuItem("\u200A");
              even.userValueInt = j;
              even.graphicIsColor = true;
              even.graphicColor[0] = MenuBGColor.kBackgroundColors[j][0];
              even.graphicColor[1] = MenuBGColor.kBackgroundColors[j][1];
              even.graphicColor[2] = MenuBGColor.kBackgroundColors[j][2];
              even.graphicColorFore[0] = MenuBGColor.kForegroundColors[j][0];
              even.graphicColorFore[1] = MenuBGColor.kForegroundColors[j][1];
              even.graphicColorFore[2] = MenuBGColor.kForegroundColors[j][2];
              even.graphicColorFore[3] = 1.0f;
            }
          } else if (itemValue == MenuSettings.Values.splitScreen) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.numInstances;
            oddItem.menuDir = theMenu.menuDir;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            for (int j = 0; j < 4; j++) {
              // Values run 1 to 4, not 0 to 3, so the selected value is the instance count itself
              // and matches the label text.
              even = oddItem.addMenuItem((j + 1).ToString());
              even.userValueInt = j + 1;
            }
          }
        }
      } else {
        // Relabel path rewrites only the top-level names and the animation submenu; the other
        // submenus keep their texts.
        for (int i = 0; i < 6; i++) {
          MenuSettings.Values itemValue = MenuSettings.convertIntToValue(i);
          UI_MenuItem even = theMenu.menuItems[i];
          even.setText(MenuSettings.localNames[i]);
          if (itemValue == MenuSettings.Values.animation) {
            UI_Menu oddItem = even.getSubMenu(true);
            this.createMenuAnimation(oddItem);
          }
        }
      }
    }

    /// <summary>
    /// Builds or relabels the nine-entry zoom menu whose default-zoom item has a submenu, using a
    /// "-scale" key.
    /// </summary>
    private void createMenuScale(UI_Menu theMenu) {
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-scale";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        // important for 360, when viewing option is changed
        int item_compare = MenuZoom.convertValueToInt(
          MenuZoom.Values.zoomDefault);
        // The default-zoom submenu has its own key that includes 360 state, so calling it here
        // lets that submenu switch content even when this menu's key still matches.
        UI_Menu zoomMenu = theMenu.menuItems[item_compare].getSubMenu(true);
        this.createMenuScaleDefault(zoomMenu);
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 9; i++) {
          MenuZoom.Values itemValue = MenuZoom.convertIntToValue(i);
          UI_MenuItem even = theMenu.addMenuItem(MenuZoom.localNames[i]);
          even.userValueInt = i;
          if (itemValue == MenuZoom.Values.zoomDefault) {
            UI_Menu oddItem = even.getSubMenu(true);
            oddItem.commandInt = AppCmds.ValuesInt.scaleModeDefault;
            oddItem.menuDir = UI_Menu.UI_MenuDir.openToTheRight;
            oddItem.rightToLeft = theMenu.rightToLeft;
            oddItem.fullyOpen = theMenu.fullyOpen;
            oddItem.maxLineWidth = 12.0;
            this.createMenuScaleDefault(oddItem);
          }
        }
      } else {
        for (int i = 0; i < 9; i++) {
          MenuZoom.Values itemValue = MenuZoom.convertIntToValue(i);
          UI_MenuItem even = theMenu.menuItems[i];
          even.setText(MenuZoom.localNames[i]);
          if (itemValue == MenuZoom.Values.zoomDefault) {
            UI_Menu oddItem = even.getSubMenu(true);
            this.createMenuScaleDefault(oddItem);
          }
        }
      }
    }

    /// <summary>
    /// Fills the default-zoom submenu with 4 entries while viewing a panorama and 7 otherwise,
    /// using separate name tables; the key carries "-360" so switching mode reaches the code below.
    /// </summary>
    private void createMenuScaleDefault(UI_Menu theMenu) {
      bool addSub360 = owner.isViewing360();
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-scale_default" + (addSub360 ? "-360" : "");
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      const int max360 = 4;
      const int maxNon360 = 7;
      int numItems = (addSub360 ? max360 : maxNon360);
      // A menu holding the other mode's item count is cleared and rebuilt. Example: 7 items
      // present and 360 viewing now on, so 7 differs from 4 and the menu is emptied; the build
      // branch then adds four entries.
      if (theMenu.numMenuItems != 0 && theMenu.numMenuItems != numItems) {
        theMenu.clearMenu();
      }
      if (theMenu.numMenuItems == 0) {
        if (addSub360) {
          for (int i = 0; i < max360; i++) {
            UI_MenuItem even = theMenu.addMenuItem(
              MenuZoomDefault.localNames360[i]);
            even.userValueInt = i;
          }
        } else {
          for (int i = 0; i < maxNon360; i++) {
            UI_MenuItem even = theMenu.addMenuItem(
              MenuZoomDefault.localNames[i]);
            even.userValueInt = i;
          }
        }
      } else {
        if (addSub360) {
          for (int i = 0; i < max360; i++) {
            UI_MenuItem even = theMenu.menuItems[i];
            even.setText(MenuZoomDefault.localNames360[i]);
          }
        } else {
          for (int i = 0; i < maxNon360; i++) {
            UI_MenuItem even = theMenu.menuItems[i];
            even.setText(MenuZoomDefault.localNames[i]);
          }
        }
      }
    }

    /// <summary>
    /// Seven rotation entries with values 0 to 6; the relabel branch rewrites them in place.
    /// </summary>
    private void createMenuRotate(UI_Menu theMenu) {
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-rotate";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 7; i++) {
          theMenu.addMenuItem(MenuRotation.localNames[i]).userValueInt = i;
        }
      } else {
        for (int i = 0; i < 7; i++) {
          theMenu.menuItems[i].setText(MenuRotation.localNames[i]);
        }
      }
    }

    /// <summary>
    /// The key includes the current panorama type index, so a type change rebuilds the texts even
    /// without a language change.
    /// </summary>
    private void createMenuType360(UI_Menu theMenu) {
      int type_index = MenuType360.convertValueToInt(
        MenuType360.convertType360ToValue(owner.getType360(true)));
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-type360-" + type_index.ToString();
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 7; i++) {
          theMenu.addMenuItem(MenuType360.localNames[i]).userValueInt = i;
        }
        // The first item's secondary text shows the name of the current type, looked up by
        // type_index; this is redone in both branches so it follows the type.
        theMenu.menuItems[0].setText(MenuType360.localNames[type_index], 1);
      } else {
        for (int i = 0; i < 7; i++) {
          theMenu.menuItems[i].setText(MenuType360.localNames[i]);
        }
        theMenu.menuItems[0].setText(MenuType360.localNames[type_index], 1);
      }
    }

    /// <summary>
    /// Six view entries with values 0 to 6 exclusive, same cache pattern.
    /// </summary>
    private void createMenuView360(UI_Menu theMenu) {
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-view360";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 6; i++) {
          theMenu.addMenuItem(MenuView360.localNames[i]).userValueInt = i;
        }
      } else {
        for (int i = 0; i < 6; i++) {
          theMenu.menuItems[i].setText(MenuView360.localNames[i]);
        }
      }
    }

    /// <summary>
    /// Builds the extra-settings submenu whose content depends on the panorama type, and for
    /// fisheye on whether the sphere-bounds slider is shown.
    /// </summary>
    private void createMenuMore360(UI_Menu theMenu) {
      MathUV360 type360 = owner.getType360(false);
      int type360_int = (int)type360;
      double value;
      // For fisheye, a nonzero sphere-bounds value keeps the slider shown; a zero value hides it
      // only when this menu is not the open popup, so the slider stays while the user is dragging
      // it through zero and turns back into a button once the menu closes.
      if (type360 == MathUV360.fisheye) {
        value = owner.getValuef(AppCmds.ValuesFloat.sphereBounds100);
        if (value != 0.0) {
          showSphereBounds = true;
        } else if ((!popupIsOpen) || (openMenuIndex != (int)Controls.menuMore360)) {
          showSphereBounds = false;
        }
      }
      // The key includes the type and an "-SB" marker, so switching type or toggling the slider
      // state rebuilds the menu.
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-more360-" + type360_int.ToString() +
        (showSphereBounds ? "-SB" : "");
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      // Unlike most menus this one is always cleared and rebuilt on a key change, because its
      // items differ between types.
      theMenu.clearMenu();
      UI_MenuItem item = theMenu.addMenuItem();
      item.createControl(owner, UI_Control.ControlTypes.slider);
      // Flat panoramas get a height slider and unstitched layouts a stitching overlap slider from
      // 0 to 20 in steps of 0.1; every other type gets a field-of-view slider. The two angle
      // sliders use 90 to 360 with 180 as the third argument and whole-degree steps.
      if (type360 == MathUV360.flat360) {
        item.theControl.setLabel(AppCore.localizer.translate("Height"));
        item.theControl.setMinMaxValue(90, 360, 180);
        item.theControl.setValueInterval(1);
        item.theControl.commandFloat = AppCmds.ValuesFloat.heightAngle;
      } else if (type360 == MathUV360.unstitchedHorz ||
        type360 == MathUV360.unstitchedVert) {
        item.theControl.setLabel(AppCore.localizer.translate("Stitching overlap"));
        item.theControl.setMinMaxValue(0, 20);
        item.theControl.setValueInterval(0.1);
        item.theControl.commandFloat = AppCmds.ValuesFloat.stitchingOverlap;
      } else {
        item.theControl.setLabel(AppCore.localizer.translate("Field of view"));
        item.theControl.setMinMaxValue(90, 360, 180);
        item.theControl.setValueInterval(1);
        item.theControl.commandFloat = AppCmds.ValuesFloat.fieldOfView;
      }
      item.theControl.labelOnLeft = true;
      item.userValueInt = -1;
      // Fisheye adds a second entry: either the sphere-bounds slider from -50 to 100 with its
      // value shown above, or a text item with value 1 that offers to turn it on.
      if (type360 == MathUV360.fisheye) {
        if (showSphereBounds) {
          item = theMenu.addMenuItem();
          item.createControl(this.owner, UI_Control.ControlTypes.slider);
          item.theControl.setMinMaxValue(-50, 100, 0);
          item.theControl.setValueInterval(1);
          item.theControl.commandFloat = AppCmds.ValuesFloat.sphereBounds100;
          item.theControl.labelOnLeft = true;
          item.theControl.sliderShowValue = true;
          item.theControl.sliderValueAbove = true;
          item.userValueInt = -1;
        } else {
          item = theMenu.addMenuItem(AppCore.localizer.translate("Set sphere bounds"));
          item.userValueInt = 1;
        }
      }
    }

    /// <summary>
    /// Seven export entries; names other than the "-" separator get "..." appended in both
    /// branches, so separators stay bare.
    /// </summary>
    private void createMenuExport360(UI_Menu theMenu) {
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-export360-";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < 7; i++) {
          UI_MenuItem even;
          if (MenuExport360.localNames[i].Equals("-")) {
            even = theMenu.addMenuItem(MenuExport360.localNames[i]);
          } else {
            even = theMenu.addMenuItem(MenuExport360.localNames[i] + "...");
          }
          even.userValueInt = i;
        }
      } else {
        for (int i = 0; i < 7; i++) {
          UI_MenuItem even = theMenu.menuItems[i];
          if (MenuExport360.localNames[i].Equals("-")) {
            even.setText(MenuExport360.localNames[i]);
          } else {
            even.setText(MenuExport360.localNames[i] + "...");
          }
        }
      }
    }

    /// <summary>
    /// Two fixed source strings are translated into the item texts on each rebuild or relabel.
    /// </summary>
    private void createMenuAnimation(UI_Menu theMenu) {
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        "-anim";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      string[] list = { "Create animation...", "Animation speed..." };
      int count = list.Length;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      if (theMenu.numMenuItems == 0) {
        for (int i = 0; i < count; i++) {
          UI_MenuItem even = theMenu.addMenuItem(
            AppCore.localizer.translate(list[i]));
          even.userValueInt = i;
        }
      } else {
        for (int i = 0; i < count; i++) {
          UI_MenuItem even = theMenu.menuItems[i];
          even.setText(AppCore.localizer.translate(list[i]));
        }
      }
    }

    /// <summary>
    /// Rebuilds the list of pictures in the current folder. Skipped entirely while the playlist is
    /// still scanning, so the menu keeps its previous contents until scanning ends.
    /// </summary>
    private void createMenuPlaylist(UI_Menu theMenu) {
      if (owner.playlistScanning()) {
        return;
      }
      AppPlaylist thePlaylist = owner.thePlaylist;
      // The key is the path, entry count and shuffle ID rather than the language, so reordering or
      // a different count forces a rebuild.
      string userData = thePlaylist.playlistPath + "-playlist-" +
        thePlaylist.numEntries.ToString() + "-" +
        thePlaylist.shuffleID.ToString();
      // fileListTouched forces a rebuild even when the key matches; the flag is cleared right
      // after, so each touch causes one rebuild.
      if (!thePlaylist.fileListTouched && ((theMenu.userData != null) &&
        userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      thePlaylist.fileListTouched = false;
      theMenu.clearMenu();
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      // An empty playlist gets one untranslated-free placeholder item with value -1, which does
      // not match any entry index.
      if (thePlaylist.numEntries == 0) {
        UI_MenuItem even = theMenu.addMenuItem(
          AppCore.localizer.translate("No pictures found."));
        even.userValueInt = -1;
        return;
      }
      for (int i = 0; i < thePlaylist.numEntries; i++) {
        UI_MenuItem even;
        // Long names are shortened around " ... ". With no backslash and 64 or more characters,
        // the first 31 and last 31 characters are kept: a 100-character name becomes 31 + 5 + 31 =
        // 67 characters.
        int length = thePlaylist.fileNames[i].Length;
        int name = thePlaylist.fileNames[i].LastIndexOf('\\');
        if (name < 0) {
          if (length < 64) {
            even = theMenu.addMenuItem(thePlaylist.fileNames[i]);
          } else {
            even = theMenu.addMenuItem(thePlaylist.fileNames[i].Substring(0,
              31) + " ... " + thePlaylist.fileNames[i].Substring(length - 31));
          }
        } else {
          // With a path, only the file name after the last backslash is the main text; a file name
          // of 32 or more characters keeps its first 15 characters and the last 15 of the whole
          // string.
          if (length - name - 1 < 32) {
            even = theMenu.addMenuItem(thePlaylist.fileNames[i].Substring(
              name + 1));
          } else {
            even = theMenu.addMenuItem(thePlaylist.fileNames[i].Substring(name +
              1, 15) + " ... " + thePlaylist.fileNames[i].Substring(length - 15));
          }
          // The folder part before the backslash becomes secondary text; a folder part of 48 or
          // more characters keeps its first 23 characters and the 23 just before the backslash.
          if (name < 48) {
            even.setText(thePlaylist.fileNames[i].Substring(0, name), 1);
          } else {
            even.setText(thePlaylist.fileNames[i].Substring(0, 23) +
              " ... " + thePlaylist.fileNames[i].Substring(name - 23, 23), 1);
          }
        }
        // The value is the playlist index, so setControls can mark the active entry by asking the
        // owner for the playlist index.
        even.userValueInt = i;
      }
    }

    /// <summary>
    /// Lists the parent chain as a button-style menu; the key includes language and path, and the
    /// menu is cleared and rebuilt on every key change.
    /// </summary>
    private void createMenuParents(UI_Menu theMenu) {
      AppPlaylist assetPlaylist = owner.thePlaylist;
      string userData = AppCore.localizer.targetLanguage + AppCore.localizer.targetRegion +
        assetPlaylist.playlistPath + "-parents";
      if (((theMenu.userData != null) && userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      theMenu.clearMenu();
      theMenu.menuStyle = UI_Menu.UI_MenuStyle.button;
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      for (int i = 0; i < assetPlaylist.numParents; i++) {
        UI_MenuItem even = theMenu.addMenuItem(assetPlaylist.parentNames[i]);
        even.userValueInt = i;
        // The first parent gets the computer icon, the second the drive icon and the rest the
        // folder icon.
        even.textureIndex = ((i == 0) ? UI_Main.textureThisPC :
          ((i == 1) ? UI_Main.textureDrive : UI_Main.textureFolders));
        even.textureRadius = 1.0;
        even.textureMargin = 0.375;
        even.graphicIsIcon = true;
      }
      // The button entry takes the value numParents, one past the last parent index, and
      // numMenuItems is then reduced so the count covers only the parents.
      UI_MenuItem menuItem = theMenu.addMenuItem("button");
      menuItem.userValueInt = assetPlaylist.numParents;
      theMenu.buttonItem = assetPlaylist.numParents;
      theMenu.numMenuItems = (ushort)(theMenu.numMenuItems - 1);
    }

    /// <summary>
    /// Rebuilds the subfolder list when the path changes or childListTouched is set; the flag is
    /// cleared so each touch causes one rebuild, and the top level shows drive icons instead of
    /// folder icons.
    /// </summary>
    private void createMenuChildren(UI_Menu theMenu) {
      AppPlaylist thePlaylist = owner.thePlaylist;
      string userData = thePlaylist.playlistPath + "-children";
      if (!thePlaylist.childListTouched && ((theMenu.userData != null) &&
        userData.Equals(theMenu.userData)) &&
        (theMenu.numMenuItems != 0)) {
        return;
      }
      theMenu.userData = userData;
      thePlaylist.childListTouched = false;
      int folderTexture = thePlaylist.isTopLevel ? UI_Main.textureDrive :
        UI_Main.textureFolders;
      theMenu.clearMenu();
      theMenu.rightToLeft = AppCore.localizer.rightToLeft;
      // No children gives a single placeholder item with value -1.
      if (thePlaylist.numChildren == 0) {
        UI_MenuItem even = theMenu.addMenuItem(AppCore.localizer.translate("No sub-folders"));
        even.userValueInt = -1;
        return;
      }
      for (int i = 0; i < thePlaylist.numChildren; i++) {
        UI_MenuItem even;
        // When extraChildNames is set, childrenNames holds a second block of names after the first
        // numChildren entries, and entry i is paired with entry i + numChildren in parentheses.
        if (thePlaylist.extraChildNames) {
          even = theMenu.addMenuItem(thePlaylist.childrenNames[i] + " (" +
            thePlaylist.childrenNames[i + thePlaylist.numChildren] + ")");
        } else {
          int length = thePlaylist.childrenNames[i].Length;
          if (length < 64) {
            even = theMenu.addMenuItem(thePlaylist.childrenNames[i]);
          } else {
            even = theMenu.addMenuItem(thePlaylist.childrenNames[i].Substring(
              0, 31) + " ... " + thePlaylist.childrenNames[i].Substring(length - 31));
          }
        }
        even.userValueInt = i;
        even.textureIndex = folderTexture;
        even.textureRadius = 1.0;
        even.textureMargin = 0.375;
        even.graphicIsIcon = true;
      }
    }

    /// <summary>
    /// Shows a preview of the previous picture on the back icon; with an empty playlist or no
    /// active entry, the icon is given null path and name instead of an index that does not exist.
    /// </summary>
    private void setPrevIcon() {
      AppPlaylist thePlaylist = owner.thePlaylist;
      UI_Control theControl = this.getControl(UI_Main.Controls.iconGoBack);
      if ((thePlaylist.numEntries > 0) && (thePlaylist.activeIndex >= 0)) {
        int prev_index = thePlaylist.prevIndex();
        theControl.setIcon(thePlaylist.playlistPath, thePlaylist.fileNames[prev_index], true, true);
      } else {
        theControl.setIcon((string)null, (string)null, true, true);
      }
    }

    /// <summary>
    /// Same as setPrevIcon for the forward icon, using the playlist's next index.
    /// </summary>
    private void setNextIcon() {
      AppPlaylist thePlaylist = owner.thePlaylist;
      UI_Control theControl = this.getControl(UI_Main.Controls.iconGoForward);
      if ((thePlaylist.numEntries > 0) && (thePlaylist.activeIndex >= 0)) {
        int next_index = thePlaylist.nextIndex();
        theControl.setIcon(thePlaylist.playlistPath, thePlaylist.fileNames[next_index], true, true);
      } else {
        theControl.setIcon((string)null, (string)null, true, true);
      }
    }

    /// <summary>
    /// While a slideshow runs and the playlist menu is open and idle, keeps the active entry
    /// scrolled into view as pictures advance.
    /// </summary>
    private void autoScrollPlaylist() {
      UI_Control control = this.getControl(UI_Main.Controls.menuPlaylist);
      // Does nothing while the user is touching or steering the menu, so auto-scrolling does not
      // fight manual scrolling.
      if (control.isHidden || control.isDisabled || (!control.popupMenu.menuIsOpen)
        || control.trackingTouch || control.isTrackingGamepad()) {
        return;
      }
      // Bit 0x1 of the slideshow toggle's status means a slideshow is running.
      if ((owner.getCommandStatus(AppCmds.CmdTypes.toggleSlideshow) & 0x1) == 0) {
        return;
      }
      int activeItem = control.popupMenu.getActiveItemIndex();
      if (activeItem != -1) {
        control.popupMenu.scrollItemIntoView(activeItem);
      }
    }

    /// <summary>
    /// Fills the help text box with either the help file or, in credits mode, update status text or
    /// the about file, then sets the update button and progress labels.
    /// </summary>
    private void setHelpText() {
      UI_Control aControl = this.getControl(UI_Main.Controls.textBoxHelp);
      if (showingCredits) {
        // The checks run in priority order: apply state first, then download failure, then info
        // failure, then an available newer version, and finally the about text; the first match
        // wins.
        if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.success) {
          aControl.textBox.setText(AppCore.localizer.translate("Success!"));
        } else if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.failed) {
          aControl.textBox.setText(Tools.Platform.MyUpdate.applyError + "\n\n" +
            AppCore.localizer.translate("If there is a problem, you can visit "+
            "the website to download the new version."));
        } else if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.paused) {
          aControl.textBox.setText(AppCore.localizer.translate("Paused."));
        } else if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.working) {
          aControl.textBox.setText(AppCore.localizer.translate("Applying update..."));
        } else if (Tools.Platform.MyUpdate.downloadStatus == Tools.Platform.MyUpdateStatus.failed) {
          aControl.textBox.setText(Tools.Platform.MyUpdate.downloadError + "\n\n" +
            AppCore.localizer.translate("If there is a problem, you can visit "+
            "the website to download the new version."));
        } else if (Tools.Platform.MyUpdate.infoStatus == Tools.Platform.MyUpdateStatus.failed) {
          aControl.textBox.setText(Tools.Platform.MyUpdate.infoError);
        } else if ((Tools.Platform.MyUpdate.infoStatus == Tools.Platform.MyUpdateStatus.success)
          && Tools.Platform.MyUpdate.updateIsNewer()) {
          aControl.textBox.setText(Tools.Platform.MyUpdate.infoLocalizer.translate("TEXT"));
        } else {
          aControl.textBox.setTextViaFile("[APP_DATA]\\local", "about.local.txt", true);
          aControl.textBox.replace("1.0", Tools.Platform.MySystem.appVersion);
          aControl.textBox.replace("(c)", "©");
          CmnDateTime time1 = new CmnDateTime();
          time1.getCurrentDate();
          // If the current year is later than the year written in the file, that year becomes a
          // range ending with the current year.
          if (time1.year > 2022) {
            aControl.textBox.replace("2022", "2022 - " + time1.year.ToString());
          }
        }
      } else {
        aControl.textBox.setTextViaFile("[APP_DATA]\\local", "help.local.txt", true);
      }
      if (showingCredits) {
        // The button label chain mirrors setControls' command chain for the same button, so each
        // label names the action the button will run; the numeric argument is passed unchanged
        // with every label.
        double swapCheckmark = 4.9;
        UI_Control innerControl = this.getControl(UI_Main.Controls.buttonLookForUpdate);
        if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.success) {
          innerControl.setLabel(AppCore.localizer.translate("Done"), swapCheckmark);
        } else if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.failed) {
          innerControl.setLabel(AppCore.localizer.translate("Try again"), swapCheckmark);
        } else if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.paused) {
          innerControl.setLabel(AppCore.localizer.translate("Resume update"), swapCheckmark);
        } else if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.working) {
          innerControl.setLabel(AppCore.localizer.translate("Apply update"), swapCheckmark);
        } else if (Tools.Platform.MyUpdate.downloadStatus == Tools.Platform.MyUpdateStatus.success) {
          innerControl.setLabel(AppCore.localizer.translate("Apply update"), swapCheckmark);
        } else if (Tools.Platform.MyUpdate.downloadStatus == Tools.Platform.MyUpdateStatus.working) {
          innerControl.setLabel(AppCore.localizer.translate("Pause"), swapCheckmark);
        } else if (Tools.Platform.MyUpdate.downloadStatus == Tools.Platform.MyUpdateStatus.paused) {
          innerControl.setLabel(AppCore.localizer.translate("Resume download"), swapCheckmark);
        } else if ((Tools.Platform.MyUpdate.infoStatus == Tools.Platform.MyUpdateStatus.success)
          && Tools.Platform.MyUpdate.updateIsNewer()) {
          innerControl.setLabel(AppCore.localizer.translate("Download update"), swapCheckmark);
        } else {
          innerControl.setLabel(AppCore.localizer.translate("Check for update"), swapCheckmark);
        }
        innerControl = this.getControl(UI_Main.Controls.textUpdateAvailable);
        // Progress as a rounded percentage. Example: 512 of 2048 bytes gives 25.0 + 0.5, cast to
        // 25; a total of 0 yields 0 instead of dividing by zero.
        if (Tools.Platform.MyUpdate.downloadStatus != Tools.Platform.MyUpdateStatus.none) {
          int db = (int)((Tools.Platform.MyUpdate.downloadBytesTotal == 0) ? 0.0 :
            ((double)Tools.Platform.MyUpdate.downloadBytesDone /
            (double)Tools.Platform.MyUpdate.downloadBytesTotal) * 100.0 + 0.5);
          string text = AppCore.localizer.stringFromInt(
            Tools.Platform.MyUpdate.downloadBytesDone, true) + " / " +
            AppCore.localizer.stringFromInt(
            Tools.Platform.MyUpdate.downloadBytesTotal, true) + " (" + db.ToString() + "%)";
          innerControl.setLabel(text);
        } else if (Tools.Platform.MyUpdate.infoStatus == Tools.Platform.MyUpdateStatus.success) {
          if (Tools.Platform.MyUpdate.updateIsNewer()) {
            string text = AppCore.localizer.translate("You are using version 1.0.");
            innerControl.setLabel(text.Replace("1.0",
              Tools.Platform.MyUpdate.appVersionText));
          } else {
            innerControl.setLabel(AppCore.localizer.translate("You are using the newest version."));
          }
        }
      }
      // Marks a redraw because the text box and labels changed.
      this.needsRefresh = true;
    }

    /// <summary>
    /// Registers every shared icon texture once; later calls return at once until classDispose
    /// resets the flag.
    /// </summary>
    public static void classInit() {
      if (UI_Main.classIsInitialized) {
        return;
      }
      UI_Main.classIsInitialized = true;
      string[] choicesMain = { "icon-help.png",
        "icon-save.png", "icon-print.png", "icon-options.png",
        "icon-apps.png", "icon-dismiss.png" };
      string[] choicesSettings = { "icon-metadata.png",
        "icon-panorama.png", "icon-animation.png", "icon-background.png",
        "icon-split-screen.png", "icon-language.png" };
      string[] choicesSlideshow = { "icon-shuffle.png",
        "icon-subfolders.png", "icon-interval.png" };
      string[] choices360 = { "icon-forward.png",
        "icon-move-mode.png", "icon-360-lines.png", "icon-animate-view.png" };
      // The icon file arrays and the texture arrays are parallel, so item i of a menu uses the
      // texture made from file i.
      UI_Main.texturesOptions = new int[6];
      for (int i = 0; i < 6; i++) {
        UI_Main.texturesOptions[i] = CoreTextures.registerTexture(
          "[APP_DATA]\\ui", choicesMain[i], true, false, true,
          CoreTextures.alphaProcs.normal, true);
      }
      UI_Main.texturesSettings = new int[6];
      for (int i = 0; i < 6; i++) {
        UI_Main.texturesSettings[i] = CoreTextures.registerTexture(
          "[APP_DATA]\\ui", choicesSettings[i], true, false, true,
          CoreTextures.alphaProcs.normal, true);
      }
      UI_Main.texturesSlideshow = new int[3];
      for (int i = 0; i < 3; i++) {
        UI_Main.texturesSlideshow[i] = CoreTextures.registerTexture("[APP_DATA]\\ui",
          choicesSlideshow[i], true, false, true, CoreTextures.alphaProcs.normal, true);
      }
      UI_Main.texturesOptions360 = new int[4];
      for (int i = 0; i < 4; i++) {
        UI_Main.texturesOptions360[i] = CoreTextures.registerTexture("[APP_DATA]\\ui",
          choices360[i], true, false, true, CoreTextures.alphaProcs.normal, true);
      }
      UI_Main.textureOptions = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-menu.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.textureImages = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-photo.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.textureFolders = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-folder.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.textureFolderUp = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-arrow-up.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.texturePlay = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-play.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.texturePause = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-pause.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.texture360 = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-panorama.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.textureMetadata = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-metadata.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.textureThisPC = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-pc.png", true, false, true, CoreTextures.alphaProcs.normal, true);
      UI_Main.textureDrive = CoreTextures.registerTexture("[APP_DATA]\\ui",
        "icon-drive.png", true, false, true, CoreTextures.alphaProcs.normal, true);
    }

    /// <summary>
    /// Returns false before classInit has run; otherwise marks the class prepared and returns true,
    /// both on the first call and after.
    /// </summary>
    public static bool classStartup() {
      if (!UI_Main.classIsInitialized) {
        return false;
      }
      if (UI_Main.classIsPrepared) {
        return true;
      }
      UI_Main.classIsPrepared = true;
      return UI_Main.classIsPrepared;
    }

    /// <summary>
    /// Releases every shared texture that is still registered and marks it -1, then clears both
    /// class flags so classInit can register them again.
    /// </summary>
    public static void classDispose() {
      if (!UI_Main.classIsInitialized) {
        return;
      }
      if (UI_Main.texturesOptions != null) {
        for (int i = 0; i < 6; i++) {
          if (UI_Main.texturesOptions[i] >= 0) {
            CoreTextures.unregisterTexture(UI_Main.texturesOptions[i]);
            UI_Main.texturesOptions[i] = -1;
          }
        }
        UI_Main.texturesOptions = null;
      }
      if (UI_Main.texturesSettings != null) {
        for (int i = 0; i < 6; i++) {
          if (UI_Main.texturesSettings[i] >= 0) {
            CoreTextures.unregisterTexture(UI_Main.texturesSettings[i]);
            UI_Main.texturesSettings[i] = -1;
          }
        }
        UI_Main.texturesSettings = null;
      }
      if (UI_Main.texturesSlideshow != null) {
        for (int i = 0; i < 3; i++) {
          if (UI_Main.texturesSlideshow[i] >= 0) {
            CoreTextures.unregisterTexture(UI_Main.texturesSlideshow[i]);
            UI_Main.texturesSlideshow[i] = -1;
          }
        }
        UI_Main.texturesSlideshow = null;
      }
      if (UI_Main.texturesOptions360 != null) {
        for (int i = 0; i < 4; i++) {
          if (UI_Main.texturesOptions360[i] >= 0) {
            CoreTextures.unregisterTexture(UI_Main.texturesOptions360[i]);
            UI_Main.texturesOptions360[i] = -1;
          }
        }
        UI_Main.texturesOptions360 = null;
      }
      if (UI_Main.textureOptions >= 0) {
        CoreTextures.unregisterTexture(UI_Main.textureOptions);
        UI_Main.textureOptions = -1;
      }
      if (UI_Main.textureImages >= 0) {
        CoreTextures.unregisterTexture(UI_Main.textureImages);
        UI_Main.textureImages = -1;
      }
      if (UI_Main.textureFolders >= 0) {
        CoreTextures.unregisterTexture(UI_Main.textureFolders);
        UI_Main.textureFolders = -1;
      }
      if (UI_Main.textureFolderUp >= 0) {
        CoreTextures.unregisterTexture(UI_Main.textureFolderUp);
        UI_Main.textureFolderUp = -1;
      }
      if (UI_Main.texturePlay >= 0) {
        CoreTextures.unregisterTexture(UI_Main.texturePlay);
        UI_Main.texturePlay = -1;
      }
      if (UI_Main.texturePause >= 0) {
        CoreTextures.unregisterTexture(UI_Main.texturePause);
        UI_Main.texturePause = -1;
      }
      if (UI_Main.texture360 >= 0) {
        CoreTextures.unregisterTexture(UI_Main.texture360);
        UI_Main.texture360 = -1;
      }
      if (UI_Main.textureMetadata >= 0) {
        CoreTextures.unregisterTexture(UI_Main.textureMetadata);
        UI_Main.textureMetadata = -1;
      }
      if (UI_Main.textureThisPC >= 0) {
        CoreTextures.unregisterTexture(UI_Main.textureThisPC);
        UI_Main.textureThisPC = -1;
      }
      if (UI_Main.textureDrive >= 0) {
        CoreTextures.unregisterTexture(UI_Main.textureDrive);
        UI_Main.textureDrive = -1;
      }
      UI_Main.classIsInitialized = false;
      UI_Main.classIsPrepared = false;
    }

    /// <summary>
    /// Disposes each control and clears the table; after this, any method that walks theControls
    /// would fail, so it must be the last call on the instance.
    /// </summary>
    public void dispose() {
      if (this.theControls != null) {
        for (int i = 0; i < UI_Main.kNumControls; i++) {
          if (this.theControls[i] != null) {
            this.theControls[i].dispose();
            this.theControls[i] = null;
          }
        }
        this.theControls = null;
      }
    }

    /// <summary>
    /// Passes the new owner to every control; setLanguage runs only when there was no owner before,
    /// so the language labels are set once the first owner exists.
    /// </summary>
    public void setOwner(App.Core.AppCore appInstance) {
      bool flagInit = (this.owner == null);
      this.owner = appInstance;
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        this.theControls[i].setOwner(this.owner);
      }
      if (flagInit) {
        this.setLanguage();
      }
    }

    /// <summary>
    /// Lays out every control from the usable area. Sizes scale with the smaller radius: with
    /// minRadius 1.0, heightButton is 0.065, heightIcon 0.12, iconRadius 0.091, iconTouchRadius
    /// 0.146, textPadding 0.026 and the edge inset of usableX is 0.077.
    /// </summary>
    public void setBounds(MathVec2 screenRadius, MathVec2 usableRadius) {
      this.screenRadius.copy(screenRadius);
      this.usableRadius.copy(usableRadius);
      double minRadius = (usableRadius.x < usableRadius.y) ?
        usableRadius.x : usableRadius.y;
      double heightButton = minRadius * 0.065;
      double heightIcon = minRadius * 0.12;
      double iconRadius = heightButton * 1.4;
      double iconTouchRadius = iconRadius + heightIcon - heightButton;
      // Corner radius is a fraction of the icon size: 0.5 * 0.065 / 0.091 gives about 0.357
      // whatever the screen size, since both scale with minRadius.
      double iconCornerRadius = 0.5 * heightButton / iconRadius;
      double iconHeight = heightIcon * 0.1;
      double usableX = usableRadius.x - heightButton - iconHeight;
      double usableY = usableRadius.y - heightButton - iconHeight;
      double usableHorzX = usableRadius.x - iconRadius - iconHeight;
      double usableHorzY = usableRadius.y - iconRadius - iconHeight;
      double textPadding = heightButton * 0.4;
      this.owner.printPreviewActive();
      // Tall menus open downward unless the screen is wider than about 1.1 times its height, then
      // to the right as built; wide menus use 1.2.
      UI_Menu.UI_MenuDir dirTallMenu = (UI_Menu.UI_MenuDir)(usableRadius.x < (usableRadius.y *
        1.1) ? UI_Menu.UI_MenuDir.openBelow : UI_Menu.UI_MenuDir.openToTheRight);
      UI_Menu.UI_MenuDir dirWideMenu = (UI_Menu.UI_MenuDir)(usableRadius.x < (usableRadius.y *
        1.2) ? UI_Menu.UI_MenuDir.openBelow : UI_Menu.UI_MenuDir.openToTheRight);
      UI_Control control;
      // Back and forward icons sit at the left and right edges, two icon heights above the bottom
      // inset.
      control = this.getControl(UI_Main.Controls.iconGoBack);
      control.renderRadius = iconRadius;
      control.touchRadius = iconTouchRadius;
      control.cornerRadius = iconCornerRadius;
      control.locX = -usableHorzX;
      control.locY = -usableHorzY + (heightIcon * 2.0);
      control = this.getControl(UI_Main.Controls.iconGoForward);
      control.renderRadius = iconRadius;
      control.touchRadius = iconTouchRadius;
      control.cornerRadius = iconCornerRadius;
      control.locX = usableHorzX;
      control.locY = -usableHorzY + (heightIcon * 2.0);
      // Fullscreen is at the top-right corner and dismiss one icon pair to its left; the x-mark
      // and checkmark pair mirrors this at the bottom-left, with the query text one button pair
      // above them.
      control = this.getControl(UI_Main.Controls.iconFullscreen);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = usableX;
      control.locY = usableY;
      control = this.getControl(UI_Main.Controls.iconDismiss);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = usableX - (heightIcon * 2.0);
      control.locY = usableY;
      control = this.getControl(UI_Main.Controls.iconXmark);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX;
      control.locY = -usableY;
      control = this.getControl(UI_Main.Controls.iconCheckmark);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX + (heightIcon * 2.0);
      control.locY = -usableY;
      control = this.getControl(UI_Main.Controls.textQuery);
      control.renderRadius = heightButton;
      control.touchRadius = 0.0;
      control.locX = -usableX;
      control.locY = -usableY + (heightButton * 2.0);
      // The zoom, angle and margin sliders are vertical, with horzRadius as their length: with
      // minRadius 1.0 that is 1.0 - 0.24 - 0.146 - 0.065 = 0.549. Zoom and angle share the left
      // edge because setControls shows at most the one whose menu is open.
      control = this.getControl(UI_Main.Controls.sliderZoom);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.horzRadius = minRadius - (heightIcon * 2.0) - iconTouchRadius - heightButton;
      control.locX = -usableX;
      control.locY = iconTouchRadius;
      control = this.getControl(UI_Main.Controls.sliderAngle);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.horzRadius = minRadius - (heightIcon * 2.0) - iconTouchRadius - heightButton;
      control.locX = -usableX;
      control.locY = iconTouchRadius;
      control = this.getControl(UI_Main.Controls.sliderMargin);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.horzRadius = minRadius - (heightIcon * 2.0) - iconTouchRadius - heightButton;
      control.locX = usableX;
      control.locY = iconTouchRadius;
      // The bottom row runs left to right: slideshow at the inset, playlist one icon plus padding
      // in, then zoom and angle further right; children and parents mirror the first two at the
      // right edge. The last argument of setMenuDimensions differs per menu.
      control = this.getControl(UI_Main.Controls.menuPlaylist);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX + ((heightIcon + textPadding) * 2.0);
      control.locY = -usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 1.0);
      control = this.getControl(UI_Main.Controls.menuSlideshow);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX;
      control.locY = -usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 1.0);
      control = this.getControl(UI_Main.Controls.menuZoom);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX + (heightIcon * 4.0) + (textPadding * 2.0);
      control.locY = -usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 2.0);
      control = this.getControl(UI_Main.Controls.menuAngle);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX + (heightIcon * 6.0) + (textPadding * 2.0);
      control.locY = -usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 2.0);
      control = this.getControl(UI_Main.Controls.menuChildren);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = usableX - ((heightIcon + textPadding) * 2.0);
      control.locY = -usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 1.0);
      control = this.getControl(UI_Main.Controls.menuParents);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = usableX;
      control.locY = -usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 1.0);
      control = this.getControl(UI_Main.Controls.menuOptions);
      // The options menu's open direction is decided here from the aspect ratio, replacing the
      // direction set in the constructor.
      control.popupMenu.menuDir = dirTallMenu;
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX;
      control.locY = usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 1.0);
      control = this.getControl(UI_Main.Controls.textBoxHelp);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = 0.0;
      control.locY = minRadius * 0.21;
      control.setTextBoxDimensions(minRadius * 0.875, minRadius * 0.6);
      // The association button and the update button share the same spot low in the centre;
      // setControls shows at most one of them, depending on whether credits are shown.
      control = this.getControl(UI_Main.Controls.buttonFileAssoc);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.horzRadius = minRadius * 0.3;
      control.locX = 0.0;
      control.locY = minRadius * -0.7;
      UI_Control associateMiddle = control;
      control = this.getControl(UI_Main.Controls.textFileAssoc);
      control.renderRadius = heightButton * 0.75;
      control.touchRadius = 0.0;
      control.locX = associateMiddle.locX;
      // The explanation text sits above the association button by 3.3 of its own render radii.
      control.locY = associateMiddle.locY +
        (control.renderRadius * 3.3);
      control = this.getControl(UI_Main.Controls.buttonLookForUpdate);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.horzRadius = minRadius * 0.35;
      control.locX = 0.0;
      control.locY = minRadius * -0.7;
      associateMiddle = control;
      control = this.getControl(UI_Main.Controls.textUpdateAvailable);
      control.renderRadius = heightButton;
      control.touchRadius = 0.0;
      control.locX = associateMiddle.locX;
      control.locY = associateMiddle.locY +
        (heightIcon + heightButton);
      // The checkbox is placed by its own radius from the bottom-left corner of the usable area
      // rather than by the inset values.
      control = this.getControl(UI_Main.Controls.checkboxRemindLater);
      control.renderRadius = heightButton * 0.65;
      control.touchRadius = heightIcon * 0.65;
      control.locX = iconHeight + control.renderRadius - usableRadius.x;
      control.locY = iconHeight + control.renderRadius - usableRadius.y;
      // The 360 menu sits one icon pair right of the options menu at the top, with the
      // aspect-based direction for wide menus.
      control = this.getControl(UI_Main.Controls.menu360);
      control.popupMenu.menuDir = dirWideMenu;
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX + (heightIcon * 2.0);
      control.locY = usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 1.0);
      // Right edge of the 360 menu plus padding; the type menu is placed from it so the two do not
      // overlap.
      double widthParentText = control.locX + control.touchRadius +
        textPadding * 2.0;
      control = this.getControl(UI_Main.Controls.menuType360);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = widthParentText +
        (control.touchRadius + control.renderRadius * 5.0) * 0.65;
      control.locY = usableY;
      control.locY = usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 6.0);
      associateMiddle = control;
      control = this.getControl(UI_Main.Controls.menuView360);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      // View and extra-settings menus sit one row below the type menu, offset left and right of
      // its position by button widths scaled by 0.65.
      control.locX = associateMiddle.locX - heightButton * 5.0 * 0.65;
      control.locY = usableY - heightIcon - heightIcon * 0.65;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 5.0);
      control = this.getControl(UI_Main.Controls.menuMore360);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = associateMiddle.locX + heightButton * 4.0 * 0.65;
      control.locY = usableY - heightIcon - heightIcon * 0.65;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 2.0);
      control = this.getControl(UI_Main.Controls.menuPrint);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = -usableX + (heightIcon * 2) + (heightButton * 2);
      control.locY = usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 3.0);
      // The print info box sits below the print menu, sized from the smaller radius: 0.37 wide and
      // 0.15 tall at minRadius 1.0.
      control = this.getControl(UI_Main.Controls.textBoxPrint);
      double swapSingle = minRadius * 0.37;
      double swapExtra = minRadius * 0.15;
      control.renderRadius = heightButton * 0.65;
      control.touchRadius = control.renderRadius +
        (heightIcon - heightButton) * 0.35;
      control.locX = -usableX - heightButton + swapSingle;
      control.locY = usableY + control.renderRadius -
        heightIcon - control.touchRadius - swapExtra;
      control.setTextBoxDimensions(swapSingle, swapExtra);
      control = this.getControl(UI_Main.Controls.menuMetadata);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = usableX - (heightIcon * 2.0);
      control.locY = usableY;
      control.setMenuDimensions(usableRadius.x, usableRadius.y, 1.0);
      // The metadata box hugs the right edge, 0.75 by 0.6 of minRadius, and the tab buttons and
      // lock icon are laid out from its left edge and top and bottom.
      control = this.getControl(UI_Main.Controls.textBoxMetadata);
      swapSingle = minRadius * 0.75;
      swapExtra = minRadius * 0.6;
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.locX = usableRadius.x - swapSingle - iconHeight;
      control.locY = iconTouchRadius;
      control.setTextBoxDimensions(swapSingle, swapExtra);
      control = this.getControl(UI_Main.Controls.buttonEXIF);
      control.renderRadius = heightButton * 0.65;
      control.touchRadius = heightButton * 1.0;
      control.horzRadius = heightButton * 1.4;
      // The EXIF button starts at the box's left edge plus its own half width; the next three
      // follow at steps of 3.8 button heights, with the Maker width added to the later ones.
      control.locX = (usableRadius.x - (swapSingle * 2.0) - iconHeight) + control.horzRadius;
      control.locY = iconTouchRadius - swapExtra - (heightButton * 1.125);
      associateMiddle = control;
      control = this.getControl(UI_Main.Controls.buttonMaker);
      // Maker's label can be wider than the standard button, so its extra half-width is computed
      // from the label model and added to its width and to the positions of the buttons after it;
      // a narrower label gives 0.
      double swapControl = control.renderRadius *
        ((control.modelLabel != null) ? (((double)
        control.modelLabel.getRadiusX()) - 1.4) : 0.0);
      if (swapControl < 0.0) { // don't allow narrower than original
        swapControl = 0.0;
      }
      control.renderRadius = associateMiddle.renderRadius;
      control.touchRadius = associateMiddle.touchRadius;
      control.horzRadius = associateMiddle.horzRadius + swapControl;
      control.locX = associateMiddle.locX + (heightButton * 3.8) + swapControl;
      control.locY = associateMiddle.locY;
      control = this.getControl(UI_Main.Controls.buttonXMP);
      control.renderRadius = associateMiddle.renderRadius;
      control.touchRadius = associateMiddle.touchRadius;
      control.horzRadius = associateMiddle.horzRadius;
      control.locX = associateMiddle.locX + (heightButton * 7.6) + (swapControl * 2.0);
      control.locY = associateMiddle.locY;
      control = this.getControl(UI_Main.Controls.buttonIPTC);
      control.renderRadius = associateMiddle.renderRadius;
      control.touchRadius = associateMiddle.touchRadius;
      control.horzRadius = associateMiddle.horzRadius;
      control.locX = associateMiddle.locX + (heightButton * 11.4) + (swapControl * 2.0);
      control.locY = associateMiddle.locY;
      control = this.getControl(UI_Main.Controls.iconLock);
      control.renderRadius = associateMiddle.renderRadius;
      control.touchRadius = associateMiddle.touchRadius;
      // The lock icon sits above the metadata box at its left edge, mirroring the tab buttons
      // below.
      control.locX = (usableRadius.x - (swapSingle * 2.0) - iconHeight) + control.renderRadius;
      control.locY = iconTouchRadius + swapExtra + (heightButton * 1.125);
      control = this.getControl(UI_Main.Controls.textToggleAbout);
      control.renderRadius = heightButton;
      control.touchRadius = heightButton * 1.25;
      control.locX = usableX - (heightIcon * 4.0);
      control.locY = usableY;
      control = this.getControl(UI_Main.Controls.textLink);
      control.renderRadius = heightButton;
      control.touchRadius = heightButton;
      control.locX = 0.0;
      control.locY = -usableY;
      control = this.getControl(UI_Main.Controls.buttonAbort);
      control.renderRadius = heightButton;
      control.touchRadius = heightIcon;
      control.horzRadius = minRadius * 0.3;
      control.locX = 0.0;
      // The abort button sits one icon height above the bottom of the smaller radius, centred.
      control.locY = heightIcon - minRadius;
    }

    /// <summary>
    /// Syncs every control with the owner's current state: visibility, enabled state, labels,
    /// highlights, menu contents and the active menu items. Each create method it calls returns
    /// early when its cached key still matches, so repeated calls mostly update flags.
    /// </summary>
    public void setControls(bool hideUI) {
      UI_Control control;
      // Hiding marks every control hidden and sets both timers to zero, the fully hidden state, so
      // no fade runs.
      if (hideUI) {
        for (int i = 0; i < UI_Main.kNumControls; i++) {
          this.theControls[i].isHidden = true;
        }
        this.timeTillHide = 0.0;
        this.hideAnimTime = 0.0;
        return;
      }
      bool isOpenZoom = this.getControl(UI_Main.Controls.menuZoom).popupMenu.menuIsOpen;
      bool isOpenAngle = this.getControl(UI_Main.Controls.menuAngle).popupMenu.menuIsOpen;
      AppPlaylist thePlaylist = owner.thePlaylist;
      bool scanningNow = owner.playlistScanning();
      bool queryNow = owner.queryIsActive();
      bool previewNow = owner.printPreviewActive();
      bool mediaIsNone = !owner.mediaIsActive();
      // The back and forward icons are hidden when there is no media, help or a query is showing,
      // the playlist has fewer than two pictures, or the promo is up.
      bool hideActiveIcons = mediaIsNone || showingHelp || queryNow ||
          (thePlaylist.numEntries < 2) || owner.showingPromo;
      // Asks the platform whether the file types are already in the wanted state, associated or
      // unassociated; if so, the association button and its text stay hidden.
      bool testFileTypes = owner.unassociateFileTypes ?
        Platform.Program.fileTypesAreUnassociated() :
          Platform.Program.fileTypesAreAssociated();

      // The preview icons are refreshed on each pass so they follow the playlist position.
      this.setPrevIcon();
      this.setNextIcon();
      control = this.getControl(UI_Main.Controls.iconGoBack);
      control.isHidden = hideActiveIcons;
      control = this.getControl(UI_Main.Controls.iconGoForward);
      control.isHidden = hideActiveIcons;
      control = this.getControl(UI_Main.Controls.iconFullscreen);
      control.setIcon("[APP_DATA]\\ui",
        (owner.getValueb(AppCmds.ValuesInt.fullScreen) ? "icon-fullscreen-off.png" :
        "icon-fullscreen-on.png"));
      control.isHidden = false;
      // Each slider shows the owner's current value and is visible only while its matching popup
      // menu is open.
      control = this.getControl(UI_Main.Controls.sliderZoom);
      control.setValue(owner.getValuef(control.commandFloat));
      control.isHidden = !(isOpenZoom);
      control = this.getControl(UI_Main.Controls.sliderAngle);
      control.setValue(owner.getValuef(control.commandFloat));
      control.isHidden = !(isOpenAngle);
      // The margin slider is rebound to whichever margin the owner is adjusting; its range is a
      // window of 0.05 each side of the current value, unless the user is dragging.
      control = this.getControl(UI_Main.Controls.sliderMargin);
      control.commandFloat = owner.uiMargin;
      double swapMargin = owner.getValuef(control.commandFloat);
      if (!(control.trackingTouch || control.isTrackingGamepad())) {
        control.setMinMaxValue(swapMargin - 0.05, swapMargin + 0.05);
      }
      control.setValue(swapMargin);
      control.isHidden = !(previewNow) || showingHelp ||
        queryNow || owner.uiMargin == AppCmds.ValuesFloat.none;
      // Dismiss has three uses: closing help, promo or print preview, aborting a folder scan with
      // a label, or hidden. It pulses when it appears for help or promo.
      control = this.getControl(UI_Main.Controls.iconDismiss);
      if (owner.showingPromo || showingHelp || previewNow) {
        if (control.isHidden) {
          if (owner.showingPromo || showingHelp) {
            control.initPulse();
          }
        }
        control.setLabel((string)null);
        control.isHidden = false;
        control.command = AppCmds.CmdTypes.dismiss;
      } else if (scanningNow) {
        control.setLabel(AppCore.localizer.translate("Scanning subfolders..."));
        control.labelOnLeft = false;
        control.isHidden = false;
        control.command = AppCmds.CmdTypes.abort;
      } else {
        control.isHidden = true;
      }
      control = this.getControl(UI_Main.Controls.textQuery);
      // The query text names the pending command; it pulses only when it goes from hidden to
      // shown, so repeated passes do not restart the pulse.
      if (queryNow) {
        AppCmds.CmdTypes queryCmd = owner.getQueryCommand();
        if (queryCmd == AppCmds.CmdTypes.saveAs) {
          control.setLabel(AppCore.localizer.translate("Save image file"));
        } else if (queryCmd == AppCmds.CmdTypes.print) {
          control.setLabel(AppCore.localizer.translate("Print this picture?"));
        }
        if (control.isHidden) {
          control.initPulse();
        }
      }
      control.isHidden = !(queryNow);
      control = this.getControl(UI_Main.Controls.iconXmark);
      control.isHidden = !(queryNow);
      control = this.getControl(UI_Main.Controls.iconCheckmark);
      control.isHidden = !(queryNow);
      // The options menu and its submenus have their active items set from owner values. Item
      // indices come from the menu value enums' conversions, so they stay right if the item order
      // changes together with those enums.
      control = this.getControl(UI_Main.Controls.menuOptions);
      this.createMenuOptions(control.popupMenu);
      control.popupMenu.setActiveItem(-1);
      int optionIndex = MenuOptions.convertValueToInt(MenuOptions.Values.otherApps);
      UI_Menu subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.setActiveItem(-1);
      // The export submenu exists only in 360 viewing, so its active item is set only then.
      if (owner.isViewing360()) {
        optionIndex = MenuOptions.convertValueToInt(MenuOptions.Values.saveAs);
        subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
        subOption.getItemWithUserValue(owner.getValuei(subOption.commandInt), true);
      }
      optionIndex = MenuOptions.convertValueToInt(MenuOptions.Values.settings);
      subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(subOption.commandInt), true);
      UI_Menu subSetting = subOption;
      optionIndex = MenuSettings.convertValueToInt(
        MenuSettings.Values.language);
      subOption = subSetting.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(subOption.commandInt), true);
      optionIndex = MenuSettings.convertValueToInt(
        MenuSettings.Values.background);
      subOption = subSetting.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(subOption.commandInt), true);
      optionIndex = MenuSettings.convertValueToInt(
        MenuSettings.Values.splitScreen);
      subOption = subSetting.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(
        subOption.commandInt), true);
      optionIndex = MenuSettings.convertValueToInt(
        MenuSettings.Values.animation);
      subOption = subSetting.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(
        subOption.commandInt), true);
      control.isHidden = false;
      control.popupMenu.setState(owner);
      // The playlist stays visible but disabled while scanning or without media, so the user sees
      // it but cannot pick from a stale list.
      control = this.getControl(UI_Main.Controls.menuPlaylist);
      this.createMenuPlaylist(control.popupMenu);
      control.popupMenu.getItemWithUserValue(owner.getValuei(
        control.commandInt), true);
      control.isHidden = queryNow || showingHelp || owner.showingPromo;
      control.isDisabled = mediaIsNone || showingHelp || scanningNow;
      this.autoScrollPlaylist();
      control = this.getControl(UI_Main.Controls.menuChildren);
      this.createMenuChildren(control.popupMenu);
      control.popupMenu.getItemWithUserValue(owner.getValuei(
        control.commandInt), true);
      control.isHidden = queryNow || showingHelp || owner.showingPromo;
      control.isDisabled = showingHelp || (thePlaylist.numChildren == 0);
      control = this.getControl(UI_Main.Controls.menuParents);
      this.createMenuParents(control.popupMenu);
      control.popupMenu.getItemWithUserValue(owner.getValuei(
        control.commandInt), true);
      control.isHidden = queryNow || showingHelp || owner.showingPromo;
      control.isDisabled = showingHelp || (thePlaylist.numParents < 2);
      // The slideshow status packs flags: bit 0x1 running, which switches the closed icon to pause
      // and highlights the control, and bit 0x2 disabled, which disables the menu's button entry.
      control = this.getControl(UI_Main.Controls.menuSlideshow);
      int optionSlideIndex = owner.getValueiStatus(control.popupMenu.commandInt,
        MenuSlideshow.convertValueToInt(MenuSlideshow.Values.numValues));
      control.popupMenu.closedItem.textureIndex = ((optionSlideIndex &
        0x1) == 0) ? UI_Main.texturePlay : UI_Main.texturePause;
      this.createMenuSlideshow(control.popupMenu);
      control.popupMenu.setActiveItem(-1);
      control.isHidden = queryNow || showingHelp || owner.showingPromo;
      control.isDisabled = previewNow || scanningNow ||
         owner.showingTitle();
      optionIndex = MenuSlideshow.convertValueToInt(
        MenuSlideshow.Values.interval);
      subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(
        subOption.commandInt), true);
      control.popupMenu.setState(owner);
      control.popupMenu.buttonDisabled = (optionSlideIndex & 0x2) != 0;
      control.isHighlighted = (optionSlideIndex & 0x1) != 0;
      control.popupMenu.closedItem.isHighlighted = control.isHighlighted;
      control = this.getControl(UI_Main.Controls.menuZoom);
      this.createMenuScale(control.popupMenu);
      control.popupMenu.menuStyle = UI_Menu.UI_MenuStyle.subtle;
      int optionScale = owner.getValuei(control.commandInt);
      // The numValues sentinel means no preset is active, so no item is marked; the closed item
      // always shows the live zoom percentage.
      if (optionScale == MenuZoom.convertValueToInt(MenuZoom.Values.numValues)) {
        control.popupMenu.setActiveItem(-1);
      } else {
        control.popupMenu.getItemWithUserValue(optionScale, true);
      }
      control.isHidden = mediaIsNone || queryNow || showingHelp;
      control.popupMenu.closedItem.setText(
        AppCore.localizer.stringFromPercent(owner.getValuef(AppCmds.ValuesFloat.zoomPercent), 0, 1));
      optionIndex = MenuZoom.convertValueToInt(MenuZoom.Values.zoomDefault);
      subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(
        subOption.commandInt), true);
      control.popupMenu.setState(owner);
      control = this.getControl(UI_Main.Controls.menuAngle);
      this.createMenuRotate(control.popupMenu);
      control.popupMenu.menuStyle = UI_Menu.UI_MenuStyle.subtle;
      int optionRotate = owner.getValuei(control.commandInt);
      if (optionRotate == MenuRotation.convertValueToInt(MenuRotation.Values.numValues)) {
        control.popupMenu.setActiveItem(-1);
      } else {
        control.popupMenu.getItemWithUserValue(optionRotate, true);
      }
      // The displayed angle is negated except at exactly 180, which shows as 180 rather than -180.
      // Example: 90 is shown as -90. angleZ keeps the raw value so processFrame can spot later
      // changes.
      double swapAngle = owner.getValuef(AppCmds.ValuesFloat.angleDegrees);
      control.popupMenu.closedItem.setText(
        AppCore.localizer.stringFromAngle(
        (swapAngle == 180.0) ? swapAngle : -swapAngle, 1, 1, false));
      this.angleZ = swapAngle;
      control.isHidden = mediaIsNone || queryNow || showingHelp;
      control.popupMenu.setState(owner);
      control = this.getControl(UI_Main.Controls.textBoxHelp);
      control.isHidden = !(showingHelp);
      if (control.isHidden) {
        control.textBox.scrollToTop();
      }
      control = this.getControl(UI_Main.Controls.buttonFileAssoc);
      control.isHidden = !(showingHelp) || showingCredits || testFileTypes;
      control.setLabel(AppCore.localizer.translate(owner.unassociateFileTypes ?
        "Unassociate" : "Associate"), 3.4);
      control = this.getControl(UI_Main.Controls.textFileAssoc);
      control.isHidden = !(showingHelp) || showingCredits || testFileTypes;
      // Picks the update button's command from the update state in the same priority order as
      // setHelpText's labels; the button is disabled while applying or while version info is being
      // fetched.
      control = this.getControl(UI_Main.Controls.buttonLookForUpdate);
      control.isHidden = !(showingHelp) || (!showingCredits);
      if (!control.isHidden) {
        if ((Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.paused) ||
          (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.failed)) {
          control.command = AppCmds.CmdTypes.applyUpdate;
          control.isDisabled = false;
        } else if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.success) {
          control.command = AppCmds.CmdTypes.quitApp;
          control.isDisabled = false;
        } else if (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.working) {
          control.command = AppCmds.CmdTypes.pauseUpdate;
          control.isDisabled = true;
        } else if (Tools.Platform.MyUpdate.downloadStatus == Tools.Platform.MyUpdateStatus.success) {
          control.command = AppCmds.CmdTypes.applyUpdate;
          control.isDisabled = false;
        } else if (Tools.Platform.MyUpdate.downloadStatus == Tools.Platform.MyUpdateStatus.working) {
          control.command = AppCmds.CmdTypes.pauseUpdate;
          control.isDisabled = false;
        } else if (Tools.Platform.MyUpdate.downloadStatus == Tools.Platform.MyUpdateStatus.paused) {
          control.command = AppCmds.CmdTypes.downloadUpdate;
          control.isDisabled = false;
        } else if ((Tools.Platform.MyUpdate.infoStatus == Tools.Platform.MyUpdateStatus.success)
          && Tools.Platform.MyUpdate.updateIsNewer()) {
          control.command = AppCmds.CmdTypes.downloadUpdate;
          control.isDisabled = false;
        } else {
          control.command = AppCmds.CmdTypes.checkForUpdate;
          control.isDisabled = (Tools.Platform.MyUpdate.infoStatus ==
            Tools.Platform.MyUpdateStatus.working);
        }
      }
      control = this.getControl(UI_Main.Controls.textUpdateAvailable);
      // Progress text is hidden outside credits, and also when there is no version info and no
      // download or apply has started.
      control.isHidden = (!(showingHelp) || !showingCredits) ||
        ((!(Tools.Platform.MyUpdate.infoStatus == Tools.Platform.MyUpdateStatus.success)) &&
        ((Tools.Platform.MyUpdate.downloadStatus == Tools.Platform.MyUpdateStatus.none) &&
        (Tools.Platform.MyUpdate.applyStatus == Tools.Platform.MyUpdateStatus.none)));
      control = this.getControl(UI_Main.Controls.checkboxRemindLater);
      int optionStatus = owner.getCommandStatus(control.command);
      control.isHighlighted = ((optionStatus &
        0x1) != 0);
      // The remind-later checkbox shows only in credits when version info says a newer version
      // exists and no download or apply has started.
      control.isHidden = (!(showingHelp) || !showingCredits) ||
        (!(Tools.Platform.MyUpdate.infoStatus == Tools.Platform.MyUpdateStatus.success))
        || (Tools.Platform.MyUpdate.downloadStatus != Tools.Platform.MyUpdateStatus.none) ||
        (Tools.Platform.MyUpdate.applyStatus != Tools.Platform.MyUpdateStatus.none)
        || (!(Tools.Platform.MyUpdate.updateIsNewer()));
      // The 360 menu's highlight bit decides whether its three child menus are visible; swap360t
      // keeps it so the child checks below can read it.
      control = this.getControl(UI_Main.Controls.menu360);
      this.createMenu360(control.popupMenu);
      control.popupMenu.setActiveItem(-1);
      optionIndex = MenuOptions360.convertValueToInt(
        MenuOptions360.Values.viewDirection);
      subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.setActiveItem(-1);
      optionIndex = MenuOptions360.convertValueToInt(
        MenuOptions360.Values.moveMode);
      subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(subOption.commandInt), true);
      control.popupMenu.setState(owner);
      optionStatus = owner.getValueiStatus(control.popupMenu.commandInt,
        MenuOptions360.convertValueToInt(MenuOptions360.Values.numValues));
      control.isHighlighted = ((optionStatus & 0x1) != 0);
      control.popupMenu.closedItem.isHighlighted = control.isHighlighted;
      control.isHidden = (!(this.enable360UI) || mediaIsNone || showingHelp)
        || previewNow || owner.showingPromo;
      UI_Control swap360t = control;
      control = this.getControl(UI_Main.Controls.menuType360);
      this.createMenuType360(control.popupMenu);
      control.popupMenu.menuStyle = UI_Menu.UI_MenuStyle.subtle;
      int options360 = owner.getValuei(control.commandInt);
      control.popupMenu.getItemWithUserValue(options360, true);
      control.isHidden = (swap360t.isHidden || !(swap360t.isHighlighted));
      control.popupMenu.setState(owner);
      control = this.getControl(UI_Main.Controls.menuView360);
      this.createMenuView360(control.popupMenu);
      control.popupMenu.menuStyle = UI_Menu.UI_MenuStyle.subtle;
      int options360more = owner.getValuei(control.commandInt);
      control.popupMenu.getItemWithUserValue(options360more, true);
      control.isHidden = (swap360t.isHidden || !(swap360t.isHighlighted));
      control.popupMenu.setState(owner);
      // Only flat, fisheye and the two unstitched types have an extra-settings menu; for the rest
      // it stays hidden.
      MathUV360 type360 = owner.getType360(false);
      bool noMoreMenu = !((type360 == MathUV360.flat360) ||
        (type360 == MathUV360.fisheye) || (type360 == MathUV360.unstitchedHorz) ||
        (type360 == MathUV360.unstitchedVert));
      double valueMore;
      // The closed label shows the value matching the slider that createMenuMore360 builds for
      // this type.
      if (type360 == MathUV360.flat360) {
        valueMore = UI_Control.roundDouble(
          owner.getValuef(AppCmds.ValuesFloat.heightAngle), 1);
      } else if (type360 == MathUV360.unstitchedHorz || type360 == MathUV360.unstitchedVert) {
        valueMore = UI_Control.roundDouble(
          owner.getValuef(AppCmds.ValuesFloat.stitchingOverlap), 1);
      } else {
        valueMore = UI_Control.roundDouble(
          owner.getValuef(AppCmds.ValuesFloat.fieldOfView), 1);
      }
      control = this.getControl(UI_Main.Controls.menuMore360);
      this.createMenuMore360(control.popupMenu);
      control.popupMenu.menuStyle = UI_Menu.UI_MenuStyle.subtle;
      control.popupMenu.closedItem.setText(
        AppCore.localizer.stringFromAngle(valueMore, 1, 1, false));
      control.isHidden = (swap360t.isHidden || !(swap360t.isHighlighted))
        || noMoreMenu;
      control.popupMenu.setState(owner);
      control = this.getControl(UI_Main.Controls.menuPrint);
      // The print menu shows only in print preview; its button entry is disabled from status bit
      // 0x2.
      this.createMenuPrint(control.popupMenu);
      control.popupMenu.setActiveItem(-1);
      control.isHidden = !(previewNow) || showingHelp;
      optionIndex = MenuPrint.convertValueToInt(
        MenuPrint.Values.pictureSize);
      subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(
        subOption.commandInt), true);
      optionIndex = MenuPrint.convertValueToInt(
        MenuPrint.Values.units);
      subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(
        subOption.commandInt), true);
      optionIndex = MenuPrint.convertValueToInt(
        MenuPrint.Values.margins);
      subOption = control.popupMenu.menuItems[optionIndex].getSubMenu();
      subOption.getItemWithUserValue(owner.getValuei(
        subOption.commandInt), true);
      control.popupMenu.setState(owner);
      optionStatus = owner.getValueiStatus(control.popupMenu.commandInt,
        MenuPrint.convertValueToInt(MenuPrint.Values.numValues));
      control.popupMenu.buttonDisabled =
        ((optionStatus & 0x2) != 0);
      control = this.getControl(UI_Main.Controls.textBoxPrint);
      // Print info text is rebuilt only when the owner flags it, and the flag is cleared first so
      // the next pass skips the rebuild.
      if (owner.refreshPrintInfo) {
        owner.refreshPrintInfo = false;
        this.getControl(UI_Main.Controls.textBoxPrint).textBox.setText(
          owner.getPrintInfo());
      }
      control.isHidden = !(previewNow) || showingHelp ||
        isOpenZoom || isOpenAngle;
      control = this.getControl(UI_Main.Controls.menuMetadata);
      this.createMenuMetadata(control.popupMenu);
      control.popupMenu.setActiveItem(-1);
      control.popupMenu.setState(owner);
      optionStatus = owner.getValueiStatus(
        control.popupMenu.commandInt,
        MenuOptionsMeta.convertValueToInt(MenuOptionsMeta.Values.numValues));
      control.isHighlighted = ((optionStatus & 0x1) != 0);
      control.popupMenu.closedItem.isHighlighted = control.isHighlighted;
      control.isHidden = (!(this.enableMetadataUI) || mediaIsNone ||
        showingHelp) || previewNow || owner.showingPromo;
      // The metadata box follows the owner's metadata viewing state, and its text is chosen by
      // metadataType only while the metadata UI is enabled.
      control = this.getControl(UI_Main.Controls.textBoxMetadata);
      control.isHidden = !(owner.isViewingMetadata()) || mediaIsNone || previewNow ||
        showingHelp || queryNow || showingHelp || owner.showingPromo;
      if (this.enableMetadataUI) {
        if (this.metadataType == UI_Metadata.EXIF) {
          control.textBox.setText(owner.metadataEXIF);
        } else if (this.metadataType == UI_Metadata.Maker) {
          control.textBox.setText(owner.metadataMaker);
        } else if (this.metadataType == UI_Metadata.XMP) {
          control.textBox.setText(owner.metadataXMP);
        } else if (this.metadataType == UI_Metadata.IPTC) {
          control.textBox.setText(owner.metadataIPTC);
        }
      }
      // The four tab buttons and the lock icon share the metadata box's visibility; their
      // highlights come from getCommandStatus bit 0x1.
      swap360t = control;
      control = this.getControl(UI_Main.Controls.buttonEXIF);
      optionStatus = owner.getCommandStatus(control.command);
      control.isHidden = swap360t.isHidden;
      control.isHighlighted = ((optionStatus & 0x1) != 0);
      control = this.getControl(UI_Main.Controls.buttonMaker);
      optionStatus = owner.getCommandStatus(control.command);
      control.isHidden = swap360t.isHidden;
      control.isHighlighted = ((optionStatus & 0x1) != 0);
      control = this.getControl(UI_Main.Controls.buttonXMP);
      optionStatus = owner.getCommandStatus(control.command);
      control.isHidden = swap360t.isHidden;
      control.isHighlighted = ((optionStatus & 0x1) != 0);
      control = this.getControl(UI_Main.Controls.buttonIPTC);
      optionStatus = owner.getCommandStatus(control.command);
      control.isHidden = swap360t.isHidden;
      control.isHighlighted = ((optionStatus & 0x1) != 0);
      control = this.getControl(UI_Main.Controls.iconLock);
      optionStatus = owner.getCommandStatus(control.command);
      control.isHidden = swap360t.isHidden;
      control.isHighlighted = ((optionStatus & 0x1) != 0);
      control = this.getControl(UI_Main.Controls.textToggleAbout);
      control.setLabel(AppCore.localizer.translate(showingCredits ? "Help" : "About"));
      control.isHidden = !(showingHelp);
      control = this.getControl(UI_Main.Controls.textLink);
      // The link label changes with help and promo state and is visible during help or during a
      // promo outside print preview.
      if (showingHelp) {
        control.setLabel("www.publisher.example/gallery");
      } else {
        int showNext = owner.getValuei(AppCmds.ValuesInt.promo);
        control.setLabel(showNext == 1 ? "www.publisher.example/cards" :
          "www.publisher.example/arcade");
      }
      control.isHidden = !(owner.showingPromo && (!previewNow)) && !(showingHelp);
      control = this.getControl(UI_Main.Controls.buttonAbort);
      optionStatus = owner.getCommandStatus(control.command);
      // The abort button is hidden whenever the owner reports it disabled through bit 0x2.
      control.isDisabled = ((optionStatus &
        0x2) != 0);
      control.isHidden = control.isDisabled;
    }

    /// <summary>
    /// True once the countdown has run out, whether the fade-out is still running or finished.
    /// </summary>
    public bool isHiding() {
      return this.timeTillHide == 0.0;
    }

    /// <summary>
    /// Returns true only if the overlay was fully hidden. When woken during a fade-out, the fade-in
    /// is shortened by how far the fade-out got. Example: 0.5 of 1.0 left gives percent 0.5 and
    /// hideAnimTime 0.1 * 0.5 = 0.05; getFadeLevel was 0.5 and stays 0.5, so the alpha does not
    /// jump.
    /// </summary>
    public bool wakeUp() {
      bool wasAsleep = this.timeTillHide == 0.0 &&
        this.hideAnimTime == 0.0;
      if (this.timeTillHide == 0.0) {
        double percent = this.hideAnimTime / UI_Main.kHideAnimTime;
        this.hideAnimTime = UI_Main.kWakeAnimTime * (1.0 - percent);
      }
      // Each wake restarts the full countdown, so any activity pushes hiding back by kTimeToHide.
      this.timeTillHide = UI_Main.kTimeToHide;
      return wasAsleep;
    }

    /// <summary>
    /// Starts the fade-out right away unless already hiding; a second call during the fade does not
    /// restart it.
    /// </summary>
    public void goToSleep() {
      if (this.timeTillHide != 0.0) {
        this.timeTillHide = 0.0;
        this.hideAnimTime = UI_Main.kHideAnimTime;
      }
    }

    /// <summary>
    /// Runs the per-frame update: finds the open popup, decides whether to wake or sleep, advances
    /// the hide countdown and fade, refreshes live update progress and the angle label, and then
    /// lets each control process the frame.
    /// </summary>
    public void processFrame(CoreRender renderEngine, CmnTouches touches) {
      UI_Control control;
      int touchedIndex = owner.trackingIndex();
      bool isTracking = owner.touchProcess == AppCore.AppTouchProcess.trackCompass;
      this.popupIsOpen = false;
      this.openMenuIndex = -1;
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        if (this.theControls[i].trackingTouch) {
          isTracking = true;
        }
        if (this.theControls[i].popupMenu != null) {
          if (this.theControls[i].popupMenu.menuIsOpen) {
            this.openMenuIndex = i;
            this.popupIsOpen = true;
          }
        }
      }
      // The checks run in priority order: tracking, an open popup, help or a query keeps the
      // overlay awake; printing specs or scanning also wakes it; the mouse leaving the bounds or a
      // held non-quick touch puts it to sleep; otherwise mouse movement without a touch wakes it.
      if ((isTracking) || this.popupIsOpen || showingHelp || owner.queryIsActive()) {
        this.wakeUp();
      } else if (owner.gettingPrintSpecs || owner.playlistScanning()) {
        this.wakeUp();
      } else if (!owner.locationInBounds(touches.mouseLocX, touches.mouseLocY, 1.0,
          !AppCore.instancedUI)) {
        this.goToSleep();
      } else if (touchedIndex >= 0 && (!touches.touches[touchedIndex].isQuickTouch)) {
        this.goToSleep();
      } else if (touches.mouseLocX != this.lastTouchX || touches.mouseLocY != this.lastTouchY) {
        if (touchedIndex < 0) {
          this.wakeUp();
        }
      }
      this.lastTouchX = touches.mouseLocX;
      this.lastTouchY = touches.mouseLocY;
      // When the countdown reaches zero it is clamped to 0 and the fade-out starts at full length.
      if (timeTillHide != 0.0) {
        this.timeTillHide -= renderEngine.elapsedTime;
        if (this.timeTillHide <= 0.0) {
          this.timeTillHide = 0.0;
          this.hideAnimTime = UI_Main.kHideAnimTime;
        }
      }
      // A running fade changes alpha every frame, so a redraw is requested for each such frame.
      if (this.hideAnimTime != 0.0) {
        this.needsRefresh = true;
      }
      if (this.hideAnimTime != 0.0) {
        this.hideAnimTime -= renderEngine.elapsedTime;
        if (this.hideAnimTime <= 0.0) {
          this.hideAnimTime = 0.0;
          // When the fade-out ends fully hidden and no margin drag is running, the margin
          // adjustment ends and its slider hides.
          if (this.isHiding() && owner.touchMargin ==
            AppCmds.ValuesFloat.none) {
            owner.uiMargin = AppCmds.ValuesFloat.none;
            control = this.getControl(UI_Main.Controls.sliderMargin);
            control.isHidden = true;
          }
        }
      }
      // In credits, the progress label is rewritten every frame, since download or apply progress
      // changes without any setControls call.
      if (showingHelp && showingCredits) {
        if (Tools.Platform.MyUpdate.applyStatus != Tools.Platform.MyUpdateStatus.none) {
          double progress = Tools.Platform.MyUpdate.progressOfApply();
          string percent = AppCore.localizer.stringFromPercent(progress * 100.0, 0, 0);
          control = this.getControl(UI_Main.Controls.textUpdateAvailable);
          control.setLabel(percent);
          this.needsRefresh = true;
        } else if (Tools.Platform.MyUpdate.downloadStatus != Tools.Platform.MyUpdateStatus.none) {
          double progress = (Tools.Platform.MyUpdate.downloadBytesTotal == 0) ? 0.0 :
            (double)Tools.Platform.MyUpdate.downloadBytesDone /
            (double)Tools.Platform.MyUpdate.downloadBytesTotal;
          string percent = AppCore.localizer.stringFromPercent(progress * 100.0, 0, 0);
          string text = AppCore.localizer.stringFromInt(
            Tools.Platform.MyUpdate.downloadBytesDone, true) + " / " +
            AppCore.localizer.stringFromInt(
            Tools.Platform.MyUpdate.downloadBytesTotal, true) + " (" + percent + ")";
          control = this.getControl(UI_Main.Controls.textUpdateAvailable);
          control.setLabel(text);
          this.needsRefresh = true;
        }
      }
      double tempAngleZ;
      // The rounded angle is compared with angleZ so the label is rebuilt only when the shown
      // value changes, using the same sign rule as setControls.
      tempAngleZ = UI_Control.roundDouble(owner.getValuef(AppCmds.ValuesFloat.angleDegrees), 1);
      if (tempAngleZ != this.angleZ) {
        this.angleZ = tempAngleZ;
        control = this.getControl(UI_Main.Controls.menuAngle);
        control.popupMenu.closedItem.setText(
          AppCore.localizer.stringFromAngle(
          (tempAngleZ == 180.0) ? tempAngleZ : -tempAngleZ, 1, 1, false));
        this.needsRefresh = true;
      }
      // Every control gets its frame update, and any control that needs a redraw sets
      // needsRefresh.
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        this.theControls[i].processFrame(renderEngine, touches);
        if (this.theControls[i].refreshNeeded()) {
          this.needsRefresh = true;
        }
      }
    }

    /// <summary>
    /// Returns true when the overlay consumes the touch. While fully hidden, only a locked metadata
    /// box can take it; anything else is recorded as unused so the release can wake the overlay.
    /// </summary>
    public bool processTouchPress(CmnTouch theTouch) {
      if (timeTillHide == 0.0 && hideAnimTime == 0.0) {
        if (this.metadataLock) {
          int num = (int)Controls.textBoxMetadata;
          if (this.theControls[num].processTouchPress(theTouch)) {
            return true;
          }
        }
        this.unusedTouchIndex = theTouch.index;
        return false;
      }
      // A press while visible or fading snaps the overlay to fully shown and restarts the
      // countdown.
      this.timeTillHide = UI_Main.kTimeToHide;
      this.hideAnimTime = 0.0;
      this.unusedTouchIndex = -1;
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        Controls eInt = (Controls)i;
        // With a popup open, only that menu and the zoom and angle sliders may take the touch;
        // other controls are skipped.
        if (this.popupIsOpen && i != this.openMenuIndex &&
          eInt != Controls.sliderZoom && eInt != Controls.sliderAngle) {
          continue;
        }
        if (this.theControls[i].processTouchPress(theTouch)) {
          return true;
        }
      }
      // A touch that landed outside the open popup closes it and is consumed, so the tap does not
      // reach the picture; the owner is asked to run setControls again.
      if (this.popupIsOpen) {
        this.theControls[this.openMenuIndex].closePopup();
        owner.needToSetControls = true;
        this.needsRefresh = true;
        return true;
      }
      this.unusedTouchIndex = theTouch.index;
      return false;
    }

    /// <summary>
    /// A quick tap that no control took wakes the overlay. Every control then sees the release, and
    /// any that acts on it asks the owner to run setControls.
    /// </summary>
    public void processTouchRelease(CmnTouch theTouch) {
      if (theTouch.index == this.unusedTouchIndex) {
        if (theTouch.isQuickTouch) {
          this.wakeUp();
        }
        this.unusedTouchIndex = -1;
      }
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        if (this.theControls[i].processTouchRelease(theTouch)) {
          owner.needToSetControls = true;
        }
      }
    }

    /// <summary>
    /// While fully hidden only a locked metadata box can scroll; otherwise the first control that
    /// uses the wheel wakes the overlay and ends the search.
    /// </summary>
    public bool processMouseWheel(double wheelDeltaY, double touchX, double touchY,
      bool modifier) {
      if (timeTillHide == 0.0 && hideAnimTime == 0.0) {
        if (this.metadataLock) {
          int num = (int)Controls.textBoxMetadata;
          if (this.theControls[num].processMouseWheel(wheelDeltaY, touchX, touchY, modifier)) {
            return true;
          }
        }
        return false;
      }
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        if (this.theControls[i].processMouseWheel(wheelDeltaY, touchX, touchY, modifier)) {
          this.wakeUp();
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Left and right arrow keys step the slider in the open menu's first item. The value moves by
    /// one interval and is clamped: a DPI of 300 with interval 1 becomes 301, and a value already
    /// at the maximum is left unchanged and not written back.
    /// </summary>
    public bool processKeyPress(char theKey, bool modifier, bool allowNavigation) {
      UI_Control theControl = null;
      switch (theKey) {
      case '\u2190':
      case '\u2192':
        if (this.openMenuIndex >= 0) {
          if (this.theControls[this.openMenuIndex].controlType ==
            UI_Control.ControlTypes.menu) {
            if (this.theControls[this.openMenuIndex].popupMenu != null) {
              theControl = this.theControls[this.openMenuIndex].popupMenu.menuItems[0].theControl;
            }
          }
        }
        break;
      }
      if (theControl != null) {
        if (theControl.controlType == UI_Control.ControlTypes.slider) {
          if (theControl.getValueInterval() != 0.0) {
            double oldValue = owner.getValuef(theControl.commandFloat);
            double newValue;
            if (theKey == '\u2190') {
              newValue = oldValue - theControl.getValueInterval();
              if (newValue < theControl.getMinValue()) {
                newValue = theControl.getMinValue();
              }
            } else {
              newValue = oldValue + theControl.getValueInterval();
              if (newValue > theControl.getMaxValue()) {
                newValue = theControl.getMaxValue();
              }
            }
            if (newValue != oldValue) {
              owner.setValuef(theControl.commandFloat, newValue);
            }
          }
        }
      }
      // The key is still offered to each control afterwards, so a menu can also act on the arrow;
      // the result only reflects whether a control consumed it.
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        if (this.theControls[i].processKeyPress(theKey, modifier, allowNavigation)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns the pending redraw flag and clears it, so each change is reported once.
    /// </summary>
    public bool refreshNeeded() {
      bool result = this.needsRefresh;
      this.needsRefresh = false;
      return result;
    }

    /// <summary>
    /// Draws the overlay. Zoom and rotation animations and margin drags keep their control visible
    /// even while the rest is hidden or fading.
    /// </summary>
    public void renderFrame(CoreRender renderEngine) {
      bool zoomIsAnimated = !(owner.showZoomTime == 0.0);
      bool angleIsAnimated = owner.touchProcess == AppCore.AppTouchProcess.rotateItem ||
        owner.touchProcess == AppCore.AppTouchProcess.rotatePage ||
        owner.touchProcess == AppCore.AppTouchProcess.rotate360;
      // Outside a margin drag this flag is true only while not hiding, so in the fully hidden
      // branch below it applies only during a margin drag.
      bool marginIsAnimated = owner.touchProcess == AppCore.AppTouchProcess.moveMargin ||
        !this.isHiding();
      if (zoomIsAnimated) {
        UI_Control control = this.getControl(UI_Main.Controls.menuZoom);
        if (control.popupMenu != null && control.popupMenu.closedItem != null) {
          control.popupMenu.closedItem.setText(AppCore.localizer.stringFromPercent(
            owner.getValuef(AppCmds.ValuesFloat.zoomPercent), 0, 1));
        }
      }
      // Fully hidden: only the special controls are drawn. The zoom menu fades with the owner's
      // zoom display time, capped at 1; the others draw at full alpha.
      if (this.isHiding() && this.hideAnimTime == 0.0) {
        for (int i = 0; i < UI_Main.kNumControls; i++) {
          UI_Control theControl = this.theControls[i];
          Controls eInt = (Controls)i;
          float fadeOut = 1.0f;
          bool onlySpecial = false;
          if (zoomIsAnimated && (eInt == Controls.menuZoom && (!theControl.isHidden))) {
            fadeOut = (float)((owner.showZoomTime < 1.0) ? owner.showZoomTime : 1.0);
            onlySpecial = true;
          } else if (angleIsAnimated && (eInt == Controls.menuAngle && (!theControl.isHidden))) {
            onlySpecial = true;
          } else if (marginIsAnimated && (eInt == Controls.sliderMargin &&
            (!theControl.isHidden))) {
            onlySpecial = true;
          } else if (this.metadataLock && (!theControl.isHidden) &&
            eInt == Controls.textBoxMetadata) {
            onlySpecial = true;
          }
          if (onlySpecial) {
            theControl.renderFrame(renderEngine, fadeOut, false);
          }
        }
      } else {
        // Otherwise every control shares the current fade level, computed as in getFadeLevel.
        float fadeOut = (float)(this.isHiding() ? (this.hideAnimTime / UI_Main.kHideAnimTime) :
          (1.0 - (this.hideAnimTime / UI_Main.kWakeAnimTime)));
        var reallyActive = renderEngine.activeCamera;
        for (int i = 0; i < UI_Main.kNumControls; i++) {
          // The open menu is skipped here and drawn after the loop, so it appears above the other
          // controls.
          if (i == this.openMenuIndex) {
            continue;
          }
          UI_Control theControl = this.theControls[i];
          Controls actionButton = (Controls)i;
          // With a popup open, all other controls except the two sliders are drawn grayed out.
          bool grayOut = this.popupIsOpen && ((actionButton != Controls.sliderZoom) &&
            actionButton != Controls.sliderAngle);
          float fadeX = 1.0f;
          bool onlySpecial = false;
          if (zoomIsAnimated && (actionButton == UI_Main.Controls.menuZoom &&
            (!theControl.isHidden))) {
            fadeX = (float)((owner.showZoomTime < 1.0) ? owner.showZoomTime : 1.0);
            onlySpecial = true;
          } else if (angleIsAnimated && (actionButton == UI_Main.Controls.menuAngle &&
            (!theControl.isHidden))) {
            onlySpecial = true;
          } else if (marginIsAnimated && (actionButton == UI_Main.Controls.sliderMargin &&
            (!theControl.isHidden))) {
            onlySpecial = true;
          } else if (this.metadataLock && (!theControl.isHidden) &&
            actionButton == Controls.textBoxMetadata) {
            onlySpecial = true;
          }
          if (onlySpecial) {
            // Special controls use the brighter of their own alpha and the shared fade, so they
            // never look dimmer than the rest.
            if (fadeOut > fadeX) {
              fadeX = fadeOut;
            }
          }
          this.theControls[i].renderFrame(renderEngine,
            (onlySpecial ? fadeX : fadeOut), grayOut);
        }
        if (this.popupIsOpen) {
          this.theControls[this.openMenuIndex].renderFrame(
            renderEngine, fadeOut, false);
        }
      }
    }

    /// <summary>
    /// Alpha of the overlay from 0 to 1: remaining fade-out time over kHideAnimTime while hiding,
    /// otherwise 1 minus remaining fade-in time over kWakeAnimTime; 1 when no fade runs.
    /// </summary>
    public double getFadeLevel() {
      if (this.isHiding()) {
        return (this.hideAnimTime / UI_Main.kHideAnimTime);
      } else {
        return (1.0 - (this.hideAnimTime / UI_Main.kWakeAnimTime));
      }
    }

    /// <summary>
    /// Passes each control to target.closestControl in table order, starting from closestSoFar, and
    /// returns the final candidate, used for directional navigation.
    /// </summary>
    public UI_Control closestControl(UI_Control target,
      UI_Control closestSoFar, int direction) {
      UI_Control result = closestSoFar;
      for (int i = 0; i < UI_Main.kNumControls; i++) {
        result = target.closestControl(result, this.theControls[i],
          direction);
      }
      return result;
    }

    public void initPulseForDismiss() {
      UI_Control theControl = this.getControl(UI_Main.Controls.iconDismiss);
      theControl.initPulse();
    }

    public void initPulseForGoBack() {
      UI_Control theControl = this.getControl(UI_Main.Controls.iconGoBack);
      theControl.initPulse();
    }

    /// <summary>
    /// creditsOption picks the credits state: 0 or any unknown value keeps it, 1 and 4 turn it on,
    /// 2 off and 3 toggles; the help text is rebuilt only when that state changes.
    /// </summary>
    public void setHelp(bool showHelp, int creditsOption) {
      bool wasCredits;
      switch (creditsOption) {
      default:
      case 0:
        wasCredits = this.showingCredits;
        break;
      case 1:
      case 4:
        wasCredits = true;
        break;
      case 2:
        wasCredits = false;
        break;
      case 3:
        wasCredits = (!(this.showingCredits));
        break;
      }
      if (showHelp != this.showingHelp) {
        this.showingHelp = showHelp;
        owner.needToSetControls = true;
      }
      // Option 4 rebuilds the text and asks for setControls even when nothing changed, for callers
      // that need fresh update status.
      if (creditsOption == 4) { // force refresh
        this.showingCredits = wasCredits;
        this.setHelpText();
        owner.needToSetControls = true;
        return;
      }
      if (wasCredits != this.showingCredits) {
        this.showingCredits = wasCredits;
        this.setHelpText();
      }
    }

    public bool getHelp() {
      return this.showingHelp;
    }

    /// <summary>
    /// Handles the commands that belong to the overlay and returns true for those, after notifying
    /// the owner; other commands return false for the caller to handle.
    /// </summary>
    public bool processCommand(AppCmds.CmdTypes command) {
      bool alreadyProcessed = true;
      switch (command) {
      case AppCmds.CmdTypes.toggle360UI:
        this.enable360UI = !(this.enable360UI);
        // The toggle is followed by the matching viewing command only when the owner's state
        // differs, so the two stay in step without flipping twice.
        if (owner != null && (owner.isViewing360() != this.enable360UI)) {
          owner.processCommand(AppCmds.CmdTypes.toggle360Viewing);
        }
        break;
      case AppCmds.CmdTypes.toggleMetadataUI:
        this.enableMetadataUI = !(this.enableMetadataUI);
        if (owner != null && (owner.isViewingMetadata() != this.enableMetadataUI)) {
          owner.processCommand(AppCmds.CmdTypes.toggleMetadataViewing);
        }
        break;
      // Turning sphere bounds on for a fisheye closes any other popup and opens the extra-settings
      // menu; the setControls call rebuilds it, and because popupIsOpen and openMenuIndex are
      // already set, createMenuMore360 keeps the slider.
      case AppCmds.CmdTypes.toggleSphereBounds:
        this.showSphereBounds = !(this.showSphereBounds);
        if (showSphereBounds) {
          MathUV360 type360 = owner.getType360(false);
          if (type360 == MathUV360.fisheye) {
            UI_Control moreControl = this.getControl(UI_Main.Controls.menuMore360);
            if (moreControl.popupMenu != null) {
              if (this.popupIsOpen && this.openMenuIndex >= 0 &&
                this.openMenuIndex != (int)UI_Main.Controls.menuMore360) {
                this.theControls[this.openMenuIndex].closePopup();
              }
              this.openMenuIndex = (int)UI_Main.Controls.menuMore360;
              this.popupIsOpen = true;
              moreControl.popupMenu.openMenu(false);
              this.setControls(false);
            }
          }
        }
        break;
      case AppCmds.CmdTypes.metadataEXIF:
        this.metadataType = UI_Metadata.EXIF;
        break;
      case AppCmds.CmdTypes.metadataMaker:
        this.metadataType = UI_Metadata.Maker;
        break;
      case AppCmds.CmdTypes.metadataXMP:
        this.metadataType = UI_Metadata.XMP;
        break;
      case AppCmds.CmdTypes.metadataIPTC:
        this.metadataType = UI_Metadata.IPTC;
        break;
      case AppCmds.CmdTypes.toggleLock:
        this.metadataLock = !(this.metadataLock);
        break;
      default:
        alreadyProcessed = false;
        break;
      }
      if (alreadyProcessed && owner != null) {
        owner.commandWasProcessed(command);
      }
      return alreadyProcessed;
    }

    /// <summary>
    /// Status bits: 0x1 means on or selected and 0x2 means unavailable; -1 means no owner or a
    /// command this class does not handle. The 360 toggle is unavailable without media, in print
    /// preview or during a promo; the metadata toggle also during help.
    /// </summary>
    public int getCommandStatus(AppCmds.CmdTypes command) {
      if (owner == null) {
        return -1;
      }
      int result;
      switch (command) {
      case AppCmds.CmdTypes.toggle360UI:
        result = 0;
        if (this.enable360UI) {
          result |= 1;
        }
        if ((!owner.mediaIsActive()) || owner.printPreviewActive() ||
          owner.showingPromo) {
          result |= 2;
        }
        return result;
      case AppCmds.CmdTypes.toggleMetadataUI:
        result = 0;
        if (this.enableMetadataUI) {
          result |= 1;
        }
        if ((!owner.mediaIsActive()) || owner.printPreviewActive() ||
          owner.showingPromo || showingHelp) {
          result |= 2;
        }
        return result;
      case AppCmds.CmdTypes.metadataEXIF:
        result = 0;
        if (this.metadataType == UI_Metadata.EXIF) {
          result |= 1;
        }
        return result;
      case AppCmds.CmdTypes.metadataMaker:
        result = 0;
        if (this.metadataType == UI_Metadata.Maker) {
          result |= 1;
        }
        return result;
      case AppCmds.CmdTypes.metadataXMP:
        result = 0;
        if (this.metadataType == UI_Metadata.XMP) {
          result |= 1;
        }
        return result;
      case AppCmds.CmdTypes.metadataIPTC:
        result = 0;
        if (this.metadataType == UI_Metadata.IPTC) {
          result |= 1;
        }
        return result;
      case AppCmds.CmdTypes.toggleLock:
        result = 0;
        if (this.metadataLock) {
          result |= 1;
        }
        return result;
      default:
        return -1;
      }
    }

    /// <summary>
    /// Reapplies all language-dependent labels; menus pick up the new language on the next
    /// setControls, because their cache keys include the language and region.
    /// </summary>
    public void setLanguage() {
      this.setHelpText();
      UI_Control replace;
      if (!(owner.showingPromo) && !(showingHelp) && owner.playlistScanning()) {
        replace = this.getControl(UI_Main.Controls.iconDismiss);
        this.getControl(UI_Main.Controls.iconDismiss).setLabel(
          AppCore.localizer.translate("Scanning subfolders..."));
      }
      replace = this.getControl(UI_Main.Controls.buttonFileAssoc);
      // The label depends on whether the owner is set to unassociate, matching setControls; the
      // numeric argument is passed as there.
      replace.setLabel(AppCore.localizer.translate(owner.unassociateFileTypes ?
        "Unassociate" : "Associate"), 3.4);
      replace = this.getControl(UI_Main.Controls.buttonAbort);
      replace.setLabel(AppCore.localizer.translate("Stop"));
      replace = this.getControl(UI_Main.Controls.textFileAssoc);
      // Doubled single quotes in the source string are turned into double quotes after
      // translation.
      replace.setLabel(AppCore.localizer.translate("Add Mike's Gallery "+
        "to the list of ''Open with'' apps associated with picture file types.").Replace("''", "\""), -17.0);
      replace = this.getControl(UI_Main.Controls.checkboxRemindLater);
      replace.setLabel(AppCore.localizer.translate("Remind me later"));
      replace = this.getControl(UI_Main.Controls.buttonEXIF);
      replace.setLabel(AppCore.localizer.translate("EXIF"));
      replace = this.getControl(UI_Main.Controls.buttonMaker);
      replace.setLabel(AppCore.localizer.translate("Maker"));
      replace = this.getControl(UI_Main.Controls.buttonXMP);
      replace.setLabel(AppCore.localizer.translate("XMP"));
      replace = this.getControl(UI_Main.Controls.buttonIPTC);
      replace.setLabel(AppCore.localizer.translate("IPTC"));
      replace = this.getControl(UI_Main.Controls.textQuery);
      if (owner.queryIsActive()) {
        AppCmds.CmdTypes queryCmd = owner.getQueryCommand();
        if (queryCmd == AppCmds.CmdTypes.saveAs) {
          replace.setLabel(AppCore.localizer.translate("Save image file"));
        } else if (queryCmd == AppCmds.CmdTypes.print) {
          replace.setLabel(AppCore.localizer.translate("Print this picture?"));
        }
      }
      replace = this.getControl(UI_Main.Controls.sliderMargin);
      double swapValue = owner.getValuef(replace.commandFloat);
      // Ends on the current value after passing through its negation, so the final setValue is a
      // change whenever the value is nonzero.
      replace.setValue(-swapValue);
      replace.setValue(swapValue);
      // Asks the next setControls to rebuild the print info text in the new language.
      owner.refreshPrintInfo = true;
    }
  }
}
