/*
 * Implements a nestable, scrollable menu: a UI_Menu keeps an array of UI_MenuItem entries, and an
 * item may own a child UI_Menu whose parent field points back to that item, so parent.parent
 * reaches the enclosing menu. setBounds and setClampBounds store the closed area and screen limits
 * and mark the menu touched. The next processFrame then runs computeLocations, which stacks items
 * downward from 0 and derives the scroll limits, the visible range and the scrollbar position.
 * Each frame, processFrame handles the open submenu before this menu, then moves scrollOffset by
 * auto-scroll, inertia and bounce-back; the touch, wheel, key and gamepad handlers add velocity or
 * call navigate, each giving the open submenu first claim. setActiveItem copies a choice up to the
 * enclosing menus, and setGamepadFocus moves pad and key focus by clearing it elsewhere on the
 * open chain. renderFrame draws the closed item, then the open column, then the open submenu over
 * it.
 */
using Rendering.Core;
using Tools.Common;

namespace App.UI
{
    /// <summary>
    /// An item's screen Y is centerY + scrollOffset + the item's own centerY, as
    /// computeScrollOffset shows, so a larger scrollOffset moves the whole column toward
    /// boundsMaxY, which is the top where the up arrow sits.
    /// </summary>
    internal class UI_Menu
    {
        public const double kSubtleScale = 0.65;
        /// <summary>
        /// Also reused in processFrame as the auto-scroll stop distance: eased scrolling ends once
        /// the target is within fontSize times this value, e.g. 15 units at a font size of 20.
        /// </summary>
        public const double kSubtleFontScale = 0.75;

        /// <summary>
        /// Negative result codes from pointToItem, also stored in trackTouchItem. They stay below
        /// zero so they never collide with real item indices, which start at 0; kItemNone also
        /// marks unset indices.
        /// </summary>
        public const int kItemNone = -1;
        public const int kItemClosedMenu = -2;
        public const int kItemOpenMenu = -3;
        public const int kItemDisclosure = -4;
        public const int kItemArrowUp = -5;
        public const int kItemArrowDown = -6;
        public const int kItemScrollbar = -7;

        /// <summary>
        /// button makes pointToItem report a disclosure hit beyond the closed item's half-width on
        /// the opening side, and makes a released tap on the closed item report buttonItem instead
        /// of toggling the menu.
        /// </summary>
        public enum UI_MenuStyle
        {
            normal,
            button,
            subtle,
        }

        /// <summary>
        /// normal drops the open column over the closed item. The sideways values place the column
        /// beside it (getOpenOffsetX) and are inherited by submenus. openBelow and openAbove cap
        /// the vertical bounds at the closed item (getBoundsPosY, getBoundsNegY).
        /// </summary>
        public enum UI_MenuDir
        {
            normal,
            openToTheLeft,
            openToTheRight,
            openBelow,
            openAbove,
        }

        /// <summary>
        /// Abstract commands consumed by navigate, produced from keys in processKeyPress and from
        /// the pad in processGamepad.
        /// </summary>
        public enum UI_MenuNav
        {
            none,
            up,
            down,
            left,
            right,
            pageUp,
            pageDown,
            invoke,
            cancel,
        }

        /// <summary>
        /// Each instance reads this at construction to decide whether it creates a UI_Scrollbar,
        /// and layout reads it again. When it is false, scroll arrows are used instead and each
        /// scroll limit gains fontSize * 2 of extra travel.
        /// </summary>
        public static bool useScrollbar = true;

        public UI_MenuStyle menuStyle;
        public UI_MenuDir menuDir;
        /// <summary>
        /// The item in the enclosing menu that owns this submenu, or null for a root menu;
        /// parent.parent is the enclosing menu.
        /// </summary>
        public UI_MenuItem parent;
        public CmnLocalize localizer;
        public string userData;
        /// <summary>
        /// Set by processKeyPress to whatever navigate returned, and lifted from an open submenu
        /// into its parent so the outermost menu handling the key holds it.
        /// </summary>
        public UI_MenuItem itemToInvoke;
        /// <summary>
        /// When set, it is drawn and hit-tested in place of the active item while the root menu is
        /// closed, and its height sets the gap used by getBoundsNegY and getBoundsPosY.
        /// </summary>
        public UI_MenuItem closedItem;
        public UI_MenuItem[] menuItems;
        /// <summary>
        /// Count of live slots in menuItems. The array is longer (numAllocatedItems), and slots
        /// past this count are null.
        /// </summary>
        public int numMenuItems;
        /// <summary>
        /// Index reported as the touched item when a button-style closed menu is tapped; kItemNone
        /// means such a tap yields nothing.
        /// </summary>
        public int buttonItem;
        /// <summary>
        /// When not none, getActiveItem, setActiveItem and the value and name searches do not cross
        /// into this submenu, and openMenu sets up focus for it the way it does for a root.
        /// </summary>
        public App.Core.AppCmds.ValuesInt commandInt;

        /// <summary>
        /// Set in setBounds; touchMarginOpenX is a quarter and touchMarginOpenY an eighth of
        /// touchMargin, used as the small gaps around the open column.
        /// </summary>
        public double touchMargin;
        public double touchMarginOpenX;
        public double touchMarginOpenY;
        /// <summary>
        /// Taken from the closed radiusY in setBounds and pushed to every item; it scales scroll
        /// speeds, velocity thresholds and the non-scrollbar slack.
        /// </summary>
        public double fontSize;
        public double maxLineWidth;

        /// <summary>
        /// When set, openMenu clamps the starting offset into the actual scroll limits, so the
        /// column opens showing as much as fits rather than centered on the active item.
        /// </summary>
        public bool fullyOpen;
        /// <summary>
        /// Keeps the menu tree open after an item is chosen, by pad, key or quick tap.
        /// </summary>
        public bool stayOpen;
        public bool fullHeightClosed;
        public bool rightToLeft;
        /// <summary>
        /// Items cannot be chosen here. Up, down and the stick only change scroll velocity, taps on
        /// items without submenus only scroll, and invoke or an X press-and-release close the menu
        /// tree.
        /// </summary>
        public bool nonInteractive;

        public bool menuIsOpen;
        public bool disabled;
        public bool buttonDisabled;

        /// <summary>
        /// trackingTouch is set while a press owned by this menu is down. trackingIsGood stays true
        /// only while that touch is over the same target as trackTouchItem; it gates the highlight
        /// and the release result.
        /// </summary>
        public bool trackingTouch;
        public bool trackingIsGood;

        /// <summary>
        /// Null when useScrollbar was false at construction.
        /// </summary>
        UI_Scrollbar menuScrollbar;
        CmnSwipe userSwipe;
        /// <summary>
        /// Change in scrollOffset per unit of elapsedTime. processFrame applies it and damps it by
        /// elapsedPow95 each frame.
        /// </summary>
        double scrollVelocity;
        double centerX, centerY;
        /// <summary>
        /// The closed radii describe the closed item area given to setBounds; the open radii are
        /// half the open column's width and half its total item height.
        /// </summary>
        double closedRadiusX, closedRadiusY;
        double openRadiusX, openRadiusY;
        /// <summary>
        /// Vertical center and half-height of the part of the open column inside the bounds, from
        /// computeVisibleRange. They feed the scrollbar placement, the kItemOpenMenu hit test and
        /// the frame drawn in renderFrame.
        /// </summary>
        double visibleLocY;
        double visibleRadiusY;

        /// <summary>
        /// Clamp rectangle from setClampBounds, copied to every submenu. The open column, scrollbar
        /// and arrows are positioned against it.
        /// </summary>
        double boundsMinX, boundsMinY;
        double boundsMaxX, boundsMaxY;

        /// <summary>
        /// scrollMin and scrollMax are the limits in force now; actualScrollMin and actualScrollMax
        /// are the offsets at which the column's top meets the upper bound and its bottom meets the
        /// lower one. The working limits widen to include the offset a menu opened at and shrink
        /// back toward the actual ones as the offset moves inward, so opening never jumps.
        /// </summary>
        double scrollMin, scrollMax;
        double actualScrollMin, actualScrollMax;
        double scrollOffset;

        /// <summary>
        /// Target offset for eased scrolling from paging and scrollItemIntoView, followed while
        /// autoScrollOn is set.
        /// </summary>
        double autoScrollOffset;
        bool autoScrollOn;

        /// <summary>
        /// Type-ahead prefix and the elapsed time since its last key; processKeyPress starts a new
        /// prefix after 1.125 units.
        /// </summary>
        string searchText;
        double searchTime;
        int numAllocatedItems;
        /// <summary>
        /// Index into touches of the press being tracked, so later frames follow the same finger.
        /// </summary>
        int touchIndex;
        /// <summary>
        /// activeIndex is the chosen item, gamepadIndex the highlighted one, and controlIndex an
        /// item whose embedded control owns the current press; each uses kItemNone when unset.
        /// </summary>
        int activeIndex;
        int gamepadIndex;
        int controlIndex;
        /// <summary>
        /// What pointToItem reported at press time, as an item index or a negative kItem code;
        /// cleared to kItemNone when the press should only scroll.
        /// </summary>
        int trackTouchItem;

        /// <summary>
        /// Which scroll aid is showing, recomputed in processFrame; a shown arrow reserves a strip
        /// 2 * closedRadiusY tall inside the bounds.
        /// </summary>
        bool isArrowUp;
        bool isArrowDown;
        bool isScrollbar;

        /// <summary>
        /// trackingGamepad is set while X, or Start when trackingGamepadStart is set, is held after
        /// a fresh press; the matching release then invokes.
        /// </summary>
        bool trackingGamepad;
        bool trackingGamepadStart;
        /// <summary>
        /// hasGamepadFocus says this menu receives pad and key navigation; showGamepadFocus says
        /// its highlight is visible, and every touch press or release hides it.
        /// </summary>
        bool hasGamepadFocus;
        bool showGamepadFocus;
        /// <summary>
        /// touched asks processFrame to rerun layout; needsRefresh asks for a redraw and is read
        /// and cleared by refreshNeeded.
        /// </summary>
        bool touched;
        bool needsRefresh;

        /// <summary>
        /// Guards for the static classInit, classStartup and classDispose sequence, shared by all
        /// menus.
        /// </summary>
        private static bool classIsInitialized = false;
        private static bool classIsPrepared = false;

        /// <summary>
        /// Starts with 16 null slots and no items; addMenuItem grows the array in steps of 16.
        /// </summary>
        public UI_Menu()
            {
            classInit();

            menuStyle = UI_MenuStyle.normal;
            menuDir = UI_MenuDir.normal;
            parent = null;
            localizer = null;
            userData = null;
            itemToInvoke = null;
            closedItem = null;

            numMenuItems = 0;
            numAllocatedItems = 16;
            menuItems = new UI_MenuItem[numAllocatedItems];
            for (var a = 0; a < numAllocatedItems; ++a)
                menuItems[a] = null;
            commandInt = App.Core.AppCmds.ValuesInt.none;

            menuScrollbar = useScrollbar ? new UI_Scrollbar(true) : null;
            userSwipe = new CmnSwipe();
            scrollVelocity = 0.0;
            touchMargin = 0.0;
            touchMarginOpenX = 0.0;
            touchMarginOpenY = 0.0;
            fontSize = 0.0;
            maxLineWidth = 0.0;
            centerX = 0.0;
            centerY = 0.0;
            closedRadiusX = 0.0;
            closedRadiusY = 0.0;
            openRadiusX = 0.0;
            openRadiusY = 0.0;
            visibleLocY = 0.0;
            visibleRadiusY = 0.0;
            boundsMinX = 0.0;
            boundsMinY = 0.0;
            boundsMaxX = 0.0;
            boundsMaxY = 0.0;
            scrollMin = 0.0;
            scrollMax = 0.0;
            actualScrollMin = 0.0;
            actualScrollMax = 0.0;
            scrollOffset = 0.0;
            autoScrollOffset = 0.0;
            autoScrollOn = false;
            searchText = "";
            searchTime = 0.0;
            touchIndex = kItemNone;
            buttonItem = kItemNone;
            activeIndex = kItemNone;
            gamepadIndex = kItemNone;
            controlIndex = kItemNone;
            trackTouchItem = kItemNone;

            fullyOpen = false;
            stayOpen = false;
            fullHeightClosed = false;
            rightToLeft = false;
            nonInteractive = false;

            menuIsOpen = false;
            disabled = false;
            buttonDisabled = false;

            trackingTouch = false;
            trackingIsGood = false;
            trackingGamepad = false;
            trackingGamepadStart = false;
            hasGamepadFocus = false;
            showGamepadFocus = false;
            isArrowUp = false;
            isArrowDown = false;
            isScrollbar = false;
            touched = false;
            needsRefresh = false;
            }


        /// <summary>
        /// Places the scrollbar beside the open column, with a half-width of half the closed item
        /// height and its inner edge touching the column. Example: column center X 0, open radius
        /// 50 and closed radiusY 20 give a scroll radius of 10 and a center at ±60. A left-opening
        /// menu uses the left side only if 0 - 60 - 10 stays at or above boundsMinX; any other menu
        /// switches to the left only when +70 would pass boundsMaxX.
        /// </summary>
        private void setScrollbarBounds()
            {
            if (!useScrollbar)
                return;
            var scrollRadiusX = getRadiusY(false) / 2.0;
            var extraX = getRadiusX(true) + scrollRadiusX;
            var locX = getCenterX(true);
            var goLeft = menuDir == UI_MenuDir.openToTheLeft ? (locX - extraX - scrollRadiusX >= boundsMinX) :
                                                               ((locX + extraX + scrollRadiusX) > boundsMaxX);
            menuScrollbar.setBounds(locX + (goLeft ? -extraX : extraX), visibleLocY, scrollRadiusX, visibleRadiusY, touchMargin * 0.5);
            }


        /// <summary>
        /// Finds the part of the open column, at its current scroll offset, that shows inside the
        /// vertical bounds. The column is first slid to fit, keeping its height, and is cut only
        /// when it is taller than the bounds. Example: bounds -100 to 100 and a 60-high column
        /// centered at 90 (top 120) slides to 40..100, giving visibleLocY 70 and visibleRadiusY 30.
        /// </summary>
        private void computeVisibleRange()
            {
            double boundsNegY = getBoundsNegY();
            double boundsPosY = getBoundsPosY();
            double boundsRadY = (boundsPosY - boundsNegY) / 2.0;
            double boundsCenY = (boundsPosY + boundsNegY) / 2.0;
            double cleanLimitPos = boundsCenY + boundsRadY;
            double cleanLimitNeg = boundsCenY - boundsRadY;

            // compute limits assuming the visible range comes from just the open menu

            double radY = getRadiusY(true);
            // Items run from 0 down to -2 * openRadiusY relative to getCenterY(true), so
            // subtracting openRadiusY gives the column's middle.
            double menuCenY = getCenterY(true) - openRadiusY;
            double menuPosY = menuCenY + radY;
            double menuNegY = menuCenY - radY;

            // constrain the limits to the bounds
            if (menuPosY > boundsPosY)
                {
                menuPosY = boundsPosY;
                menuNegY = menuPosY - radY * 2.0;
                }

            // If sliding down pushed the bottom out, the bottom is pinned and the top cut; this is
            // how a column taller than the bounds ends up exactly filling them.
            if (menuNegY < boundsNegY)
                {
                menuNegY = boundsNegY;
                menuPosY = menuNegY + radY * 2.0;
                if (menuPosY > boundsPosY)
                    menuPosY = boundsPosY;
                }

            // compute a simple bounding box

            if (cleanLimitPos > menuPosY)
                cleanLimitPos = menuPosY;
            if (cleanLimitNeg < menuNegY)
                cleanLimitNeg = menuNegY;

            // and limit it to the clean area

            double visPosY = cleanLimitPos;
            double visNegY = cleanLimitNeg;

            // compute global variables

            visibleLocY = (visPosY + visNegY) / 2.0;
            visibleRadiusY = (visPosY - visNegY) / 2.0;
            }


        /// <summary>
        /// Stacks items from Y 0 downward, so each item's centerY is negative and openRadiusY ends
        /// as half the total height. For example, three items of radius 10 sit at -10, -30 and -50,
        /// with openRadiusY 30. It then derives actualScrollMin and actualScrollMax, the visible
        /// range and the scrollbar.
        /// </summary>
        private void computeLocations()
            {
            // Cleared first so getBoundsNegY and getBoundsPosY below use the full bounds without
            // arrow strips; processFrame sets these flags again.
            isArrowUp = false;
            isArrowDown = false;
            isScrollbar = false;

            openRadiusY = 0.0;
            var posY = 0.0;
            for (var a = 0; a < numMenuItems; ++a)
                {
                var heightY = menuItems[a].getRadiusY(true);
                posY -= heightY;
                menuItems[a].setLocation(0.0, posY);
                posY -= heightY;
                openRadiusY += heightY;
                }

            // Without a scrollbar, each limit gets fontSize * 2 of extra travel at its end.
            var scrollExtra = useScrollbar ? 0.0 : fontSize * 2.0;
            // Example: bounds -100..100, centerY 0 and twelve items of radius 10 (openRadiusY 120)
            // give actualScrollMin 100 and actualScrollMax 240 - 100 = 140, so offsets from 100 to
            // 140 take the column from top-aligned to bottom-aligned.
            actualScrollMin = getBoundsPosY() - centerY - scrollExtra;
            actualScrollMax = (openRadiusY * 2.0) - (centerY - getBoundsNegY()) + scrollExtra;
            // Min at or above max means the column fits. The offset is fixed at the one that puts
            // the active item (or item 0) on centerY, pulled into the inverted range from max to
            // min, and both pairs of limits collapse to it.
            if (actualScrollMin >= actualScrollMax)
                {
                // if menu doesn't need to scroll then disable scrolling
                var scrollY = numMenuItems != 0 ? -menuItems[activeIndex >= 0 ? activeIndex : 0].centerY : 0.0;
                if (scrollY > actualScrollMin)
                    scrollY = actualScrollMin;
                else if (scrollY < actualScrollMax)
                    scrollY = actualScrollMax;
                actualScrollMin = actualScrollMax = scrollY;
                scrollMin = actualScrollMin;
                scrollMax = actualScrollMax;
                }
            else
                {
                // if menu does scroll but nothing is visible at all then show the middle of the menu
                var boundsNegOffset = getBoundsPosY() - centerY;
                var menuNegOffset = (openRadiusY * 2.0) - (centerY - getBoundsNegY());
                if (boundsNegOffset >= menuNegOffset)
                    {
                    actualScrollMin = (boundsNegOffset + menuNegOffset) * 0.5;
                    actualScrollMax = actualScrollMin;
                    }
                }

            // The visible range depends on the limits and flags just set, and the scrollbar
            // placement depends on the visible range.
            computeVisibleRange();
            if (useScrollbar)
                {
                setScrollbarBounds();
                menuScrollbar.setScrollOffset(scrollOffset);
                menuScrollbar.setScrollRange(scrollMin, scrollMax);
                }
            }


        /// <summary>
        /// Inverts screenY = centerY + offset + menuY to find the offset that shows menu-relative Y
        /// menuLocY at screen Y screenLocY, optionally clamped to the actual limits. Example:
        /// centerY 0 and an item at -50 wanted at 80 give an offset of 130.
        /// </summary>
        private double computeScrollOffset(double menuLocY, double screenLocY, bool clamp)
            {
            var offset = screenLocY - centerY - menuLocY;
            if (clamp)
                {
                if (offset < actualScrollMin)
                    return actualScrollMin;
                if (offset > actualScrollMax)
                    return actualScrollMax;
                }
            return offset;
            }


        /// <summary>
        /// Scans from the top and returns the first item whose rendered lower edge lies below locY,
        /// or the last item when none does. With no items this returns -1, the same value as
        /// kItemNone.
        /// </summary>
        private int itemAtLoc(double locY)
            {
            for (var a = 0; a < numMenuItems; ++a)
                {
                var itemY = menuItems[a].getRenderCenterY();
                var itemRadiusY = menuItems[a].getRenderRadiusY(true);
                if (locY > itemY - itemRadiusY)
                    return a;
                }

            return numMenuItems - 1;
            }


        /// <summary>
        /// Sets an eased scroll target 80% of the bounds height away; page up lowers the offset,
        /// bringing earlier items into view. Repeated calls while a scrollbar page area is held
        /// (initialTouch false) are skipped while the menu already moves faster than fontSize * 6
        /// that way, e.g. 120 at font size 20. Example: a bounds height of 200 moves the target by
        /// 160, then the target is clamped to the actual limits.
        /// </summary>
        private void pageUpDown(bool pageUp, bool initialTouch)
            {
            double limitVelocity = fontSize * 6.0;
            if (!initialTouch && ((pageUp && scrollVelocity <= -limitVelocity) || (!pageUp && scrollVelocity >= limitVelocity)))
                return;
            double deltaPage = (boundsMaxY - boundsMinY) * 0.80;
            autoScrollOffset = scrollOffset + (pageUp ? -deltaPage : deltaPage);
            if (autoScrollOffset < actualScrollMin)
                autoScrollOffset = actualScrollMin;
            else if (autoScrollOffset > actualScrollMax)
                autoScrollOffset = actualScrollMax;
            autoScrollOn = true;
            }


        /// <summary>
        /// Draws an arrow button in the strip that getBoundsPosY or getBoundsNegY reserve while an
        /// arrow shows. The strip is 2 * closedRadiusY tall, and the button center sits one
        /// closedRadiusY beyond the reduced bound, so the button fills the strip. It highlights
        /// while a good touch is held on it and dims to a third when the menu is disabled.
        /// </summary>
        private void renderScrollArrow(CoreRender renderEngine, float alpha, bool upArrow)
            {
            var radiusX = getRadiusX(true);
            var radiusY = getRadiusY(false);
            var locX = getCenterX(true);
            var locY = (upArrow ? (getBoundsPosY() + radiusY) : (getBoundsNegY() - radiusY));
            var isTrackingArrow = (trackingTouch && trackingIsGood && trackTouchItem == (upArrow ? kItemArrowUp : kItemArrowDown));
            var renderCamera = renderEngine.activeCamera;

            var theColor = UI_Control.getColorUI(UI_Control.UI_Colors.back2, isTrackingArrow ? 1 : 0);
            UI_Control.renderRoundRect(locX, locY, radiusX, radiusY, 0.125, 0.125, theColor, 1.0f);
            // The camera is pushed so the arrow can be drawn in a space centered on the button and
            // scaled to half its height, then popped to restore the caller's transform.
            renderCamera.push();
            renderCamera.setLoc(locX, locY, 0);
            renderCamera.setScale(radiusY * 0.5);
            UI_MenuItem.renderArrow(renderEngine, (upArrow) ? 90 : (-90), alpha * (disabled ? 0.333333f : 1.0f), true, isTrackingArrow, false);
            renderCamera.pop();
            }


        /// <summary>
        /// Single setter for the highlighted index; returns early when the index is unchanged.
        /// </summary>
        private void setGamepadIndex(int itemIndex)
            {
            if (itemIndex == gamepadIndex)
                return;
            gamepadIndex = itemIndex;
            }


        /// <summary>
        /// Handles the pad for the menu that holds focus and returns an item only when navigate
        /// invokes one. X and Start act on release edges (pressed last frame, not now) after a
        /// press this menu saw. It exits early while the highlighted item's control waits for
        /// input, leaving the pad to that control.
        /// </summary>
        private UI_MenuItem processGamepad(CoreRender renderEngine, CmnGamepad uiGamepad)
            {
            if (!menuIsOpen || !hasGamepadFocus || gamepadIndex < 0 || disabled)
                return null;

            if (menuItems[gamepadIndex].theControl != null && menuItems[gamepadIndex].theControl.isAwaitingInput)
                return null;

            // Releasing O cancels, which closes the whole menu tree through navigate.
            var gamepadInvoke = !uiGamepad.currentState.oPressed && uiGamepad.previousState.oPressed;
            // In a non-interactive menu, an X press-and-release also goes to cancel, since nothing
            // can be chosen.
            if (nonInteractive)
                {
                if (uiGamepad.currentState.xPressed && !uiGamepad.previousState.xPressed)
                    {
                    trackingGamepad = true;
                    trackingGamepadStart = false;
                    }
                else if (trackingGamepad && !uiGamepad.currentState.xPressed && uiGamepad.previousState.xPressed)
                    {
                    gamepadInvoke = true;
                    trackingGamepad = false;
                    }
                }
            if (gamepadInvoke)
                return navigate(UI_MenuNav.cancel, false);

            if (nonInteractive)
                {
                // The stick's Y axis changes scroll velocity in proportion to frame time: full
                // deflection at font size 20 adds 1280 * elapsedTime each frame, and positive axis
                // values lower the offset.
                scrollVelocity -= uiGamepad.currentState.lStickAxisY * fontSize * 64.0 * renderEngine.elapsedTime;
                return null;
                }

            if (!trackingGamepad)
                {
                // A disabled highlighted item cannot start a press. Start is tracked separately,
                // so only its own release invokes.
                if (!menuItems[gamepadIndex].isDisabled)
                    {
                    if (uiGamepad.currentState.xPressed && !uiGamepad.previousState.xPressed)
                        {
                        trackingGamepad = true;
                        trackingGamepadStart = false;
                        showGamepadFocus = true;
                        }
                    else if (uiGamepad.currentState.startPressed && !uiGamepad.previousState.startPressed)
                        {
                        trackingGamepad = true;
                        trackingGamepadStart = true;
                        showGamepadFocus = true;
                        }
                    }
                }
            else if (trackingGamepad)
                {
                if ((!uiGamepad.currentState.xPressed && uiGamepad.previousState.xPressed && !trackingGamepadStart) ||
                    (!uiGamepad.currentState.startPressed && uiGamepad.previousState.startPressed && trackingGamepadStart))
                    {
                    trackingGamepad = false;
                    showGamepadFocus = true;
                    // An item with an embedded control returns nothing here, so navigate is not
                    // called for it.
                    if (menuItems[gamepadIndex].theControl != null)
                        return null;
                    return navigate(UI_MenuNav.invoke, false);
                    }
                }

            // A fresh push past half pressure maps to a direction by angle in degrees: up between
            // 45 and 135, down between -135 and -45, right within ±45, and left beyond ±135. Exact
            // boundary angles such as 45 give none. The stick is read only when the d-pad gave
            // none.
            var command = UI_MenuNav.none;
            if (uiGamepad.currentState.dpadPressure >= 0.5 && uiGamepad.previousState.dpadPressure < 0.5)
                {
                if (uiGamepad.currentState.dpadAngle > 135 || uiGamepad.currentState.dpadAngle < -135)
                    command = UI_MenuNav.left;
                if (uiGamepad.currentState.dpadAngle > -45 && uiGamepad.currentState.dpadAngle < 45)
                    command = UI_MenuNav.right;
                if (uiGamepad.currentState.dpadAngle > -135 && uiGamepad.currentState.dpadAngle < -45)
                    command = UI_MenuNav.down;
                if (uiGamepad.currentState.dpadAngle > 45 && uiGamepad.currentState.dpadAngle < 135)
                    command = UI_MenuNav.up;
                }
            if (command == UI_MenuNav.none && uiGamepad.currentState.lStickPressure >= 0.5 && uiGamepad.previousState.lStickPressure < 0.5)
                {
                if (uiGamepad.currentState.lStickAngle > 135 || uiGamepad.currentState.lStickAngle < -135)
                    command = UI_MenuNav.left;
                if (uiGamepad.currentState.lStickAngle > -45 && uiGamepad.currentState.lStickAngle < 45)
                    command = UI_MenuNav.right;
                if (uiGamepad.currentState.lStickAngle > -135 && uiGamepad.currentState.lStickAngle < -45)
                    command = UI_MenuNav.down;
                if (uiGamepad.currentState.lStickAngle > 45 && uiGamepad.currentState.lStickAngle < 135)
                    command = UI_MenuNav.up;
                }

            // Sideways moves are ignored while a button is held, so focus cannot leave the item
            // being pressed.
            if (command == UI_MenuNav.left || command == UI_MenuNav.right)
                {
                if (trackingGamepad)
                    return null;
                }

            return navigate(command, false);
            }


        /// <summary>
        /// Widens openRadiusX to the widest item whose getVisibility() is 0, skipping positive
        /// values and stopping at the first negative one. It never narrows; recomputeOpenWidth
        /// resets the width to zero. A change moves the scrollbar and re-anchors the open submenu
        /// beside the new edge without moving it vertically, and the open submenu then does the
        /// same for itself.
        /// </summary>
        private void updateOpenWidth()
            {
            if (!menuIsOpen)
                return;

            var changedX = false;
            for (var a = 0; a < numMenuItems; ++a)
                {
                var isVisible = menuItems[a].getVisibility();
                if (isVisible == 0)
                    {
                    var itemRadX = menuItems[a].getRadiusX(false);
                    if (itemRadX > openRadiusX)
                        {
                        openRadiusX = itemRadX;
                        changedX = true;
                        }
                    continue;
                    }
                if (isVisible < 0)
                    break;
                }
            if (changedX)
                {
                setScrollbarBounds();
                var childItem3 = getSubMenuItem();
                if (childItem3 != null)
                    setUpSubMenu(childItem3.itemIndex, false);
                }
            var childMenu3 = menuIsOpen ? getSubMenu() : null;
            if (childMenu3 != null)
                childMenu3.updateOpenWidth();
            }


        /// <summary>
        /// Runs once until classDispose and also initializes UI_MenuItem; each constructor calls
        /// it, so it has run before any instance is used.
        /// </summary>
        public static void classInit()
            {
            if (classIsInitialized)
                return;
            classIsInitialized = true;

            UI_MenuItem.classInit();
            }


        /// <summary>
        /// Returns false until classInit has run. If UI_MenuItem startup fails, the flag drops back
        /// to false so a later call retries.
        /// </summary>
        public static bool classStartup()
            {
            if (!classIsInitialized)
                return false;
            if (classIsPrepared)
                return true;
            classIsPrepared = true;

            if (!UI_MenuItem.classStartup())
                classIsPrepared = false;

            return classIsPrepared;
            }


        /// <summary>
        /// Disposes UI_MenuItem's class state and resets both flags, so the next classInit and
        /// classStartup start over.
        /// </summary>
        public static void classDispose()
            {
            if (!classIsInitialized)
                return;

            UI_MenuItem.classDispose();

            classIsInitialized = false;
            classIsPrepared = false;
            }


        /// <summary>
        /// Disposes every item and the scrollbar, drops the item array, and clears references to
        /// parent, localizer and itemToInvoke; both counts end at zero.
        /// </summary>
        public void dispose()
            {
            if (numMenuItems != 0)
                {
                for (var a = 0; a < numMenuItems; ++a)
                    {
                    menuItems[a].dispose();
                    menuItems[a] = null;
                    }
                numMenuItems = 0;
                }
            if (numAllocatedItems != 0)
                {
                menuItems = null;
                numAllocatedItems = 0;
                }
            if (menuScrollbar != null)
                {
                menuScrollbar.dispose();
                menuScrollbar = null;
                }
            if (userSwipe != null)
                userSwipe = null;

            parent = null;
            localizer = null;
            itemToInvoke = null;
            }


        /// <summary>
        /// Passes the app instance on to each item.
        /// </summary>
        public void setOwner(App.Core.AppCore appInstance)
            {
            for (var a = 0; a < numMenuItems; ++a)
                menuItems[a].setOwner(appInstance);
            }


        /// <summary>
        /// Also applies to closedItem, which is not part of menuItems.
        /// </summary>
        public void setFontSize(double fontSize)
            {
            this.fontSize = fontSize;

            for (var a = 0; a < numMenuItems; ++a)
                menuItems[a].setFontSize(fontSize);

            if (closedItem != null)
                closedItem.setFontSize(fontSize);
            }


        /// <summary>
        /// Places the closed area and derives margins and font size from it, returning at once when
        /// nothing changed so repeated calls do not retrigger layout. Submenus are re-anchored at
        /// each owning item's rendered center, with this menu's open width and closed height, and
        /// touched defers the relayout to processFrame. Example: radiusY 20 and touchMargin 8 give
        /// font size 20 and open margins of 2 and 1.
        /// </summary>
        public void setBounds(double centerX, double centerY, double radiusX, double radiusY, double touchMargin)
            {
            if (this.centerX == centerX && this.centerY == centerY && 
                closedRadiusX == radiusX && closedRadiusY == radiusY &&
                this.touchMargin == touchMargin)
                return;
            this.centerX = centerX;
            this.centerY = centerY;
            closedRadiusX = radiusX;
            closedRadiusY = radiusY;
            this.touchMargin = touchMargin;
            touchMarginOpenX = touchMargin * 0.25;
            touchMarginOpenY = touchMargin * 0.125;
            setFontSize(radiusY * 1.0);

            for (var a = 0; a < numMenuItems; ++a)
                {
                var childItem = menuItems[a];
                var childMenu = childItem.getSubMenu();
                if (childMenu != null)
                    childMenu.setBounds(childItem.getRenderCenterX(), childItem.getRenderCenterY(), getRadiusX(true), getRadiusY(false), touchMargin);
                }

            touched = true;
            }


        /// <summary>
        /// Same no-change shortcut as setBounds; the bounds are copied to every item's submenu,
        /// open or not.
        /// </summary>
        public void setClampBounds(double minX, double maxX, double minY, double maxY)
            {
            if (boundsMinX == minX && boundsMaxX == maxX && boundsMinY == minY && boundsMaxY == maxY)
                return;
            boundsMinX = minX;
            boundsMaxX = maxX;
            boundsMinY = minY;
            boundsMaxY = maxY;

            for (var a = 0; a < numMenuItems; ++a)
                {
                var childMenu = menuItems[a].getSubMenu();
                if (childMenu != null)
                    childMenu.setClampBounds(minX, maxX, minY, maxY);
                }

            touched = true;
            }


        /// <summary>
        /// With forOpenMenu this is the open column's center, shifted by getOpenOffsetX or
        /// getOpenOffsetY; otherwise it is the closed item's center.
        /// </summary>
        public double getCenterX(bool forOpenMenu)
            {
            return (forOpenMenu) ? (centerX + getOpenOffsetX()) : centerX;
            }

        public double getCenterY(bool forOpenMenu)
            {
            return (forOpenMenu) ? (centerY + getOpenOffsetY()) : centerY;
            }

        /// <summary>
        /// A root menu opening in place is never drawn narrower than its closed item.
        /// </summary>
        public double getRadiusX(bool forOpenMenu)
            {
            if (forOpenMenu)
                {
                if (parent == null && closedRadiusX > openRadiusX && menuDir == UI_MenuDir.normal)
                    return closedRadiusX;
                return openRadiusX;
                }
            return closedRadiusX;
            }

        public double getRadiusY(bool forOpenMenu)
            {
            return (forOpenMenu) ? openRadiusY : closedRadiusY;
            }


        /// <summary>
        /// Horizontal shift of the open column from centerX. Sideways menus move by open radius +
        /// margin + touchMarginOpenX + closed radius, placing the column edge to edge with a gap.
        /// Roots use touchMargin as the margin, button-style roots add 0.8 of their smaller closed
        /// radius, and submenus use touchMarginOpenX. Other directions only slide the column so it
        /// stays inside the X bounds.
        /// </summary>
        public double getOpenOffsetX()
            {
            var margin = (parent == null) ? touchMargin : touchMarginOpenX;
            if (parent == null)
                {
                if (menuStyle == UI_MenuStyle.button)
                    {
                    var smallRadius = (closedRadiusX < closedRadiusY) ? closedRadiusX : closedRadiusY;
                    margin = touchMargin + smallRadius * 0.8;
                    }
                else
                    margin = touchMargin;
                }
            else
                margin = touchMarginOpenX;

            if (menuDir == UI_MenuDir.openToTheLeft)
                {
                var offset = openRadiusX + margin + touchMarginOpenX + closedRadiusX;
                // A submenu whose parent menu shows a scrollbar moves further by twice
                // fullRadiusX.
                if (parent == null || !parent.parent.isScrollbar)
                    return -offset;
                return -(offset + menuScrollbar.fullRadiusX * 2.0);
                }

            if (menuDir == UI_MenuDir.openToTheRight)
                {
                var offset = openRadiusX + margin + touchMarginOpenX + closedRadiusX;
                if (parent == null || !parent.parent.isScrollbar)
                    return offset;
                return offset + menuScrollbar.fullRadiusX * 2.0;
                }

            // Example: boundsMinX -200, touchMargin 8 (moveMargin 2) and an open radius of 50 give
            // minLocX -148, so a centerX of -180 yields an offset of 32.
            var moveMargin = touchMargin * 0.25;
            var minLocX = boundsMinX + moveMargin + openRadiusX;
            var maxLocX = boundsMaxX - moveMargin - openRadiusX;
            var locX = (centerX < minLocX) ? minLocX : ((centerX > maxLocX) ? maxLocX : centerX);
            locX -= centerX;
            return locX;
            }


        /// <summary>
        /// The vertical shift is just the scroll offset, since items are placed from 0 downward
        /// relative to centerY.
        /// </summary>
        public double getOpenOffsetY()
            {
            return scrollOffset;
            }


        /// <summary>
        /// Lower vertical limit for the open column. For openAbove it is the top of the closed item
        /// plus a gap of touchMargin - touchMarginOpenY, taking the height from closedItem, then
        /// the active item, then closedRadiusY. Example: centerY 0, item radius 20 and touchMargin
        /// 8 give 0 + 20 + 8 - 1 = 27. A shown down arrow raises the limit by 2 * closedRadiusY to
        /// reserve its strip.
        /// </summary>
        public double getBoundsNegY()
            {
            var limitY = (menuDir != UI_MenuDir.openAbove) ? boundsMinY :
                ((centerY + ((closedItem != null) ? closedItem.getRadiusY(false) :
                    ((activeIndex >= 0) ? menuItems[activeIndex].getRadiusY(false) :
                        closedRadiusY)) + touchMargin - touchMarginOpenY));
            return (isArrowDown) ? (limitY + (closedRadiusY * 2.0)) : limitY;
            }

        /// <summary>
        /// Upper limit, mirroring getBoundsNegY: openBelow stops just below the closed item, and a
        /// shown up arrow lowers the limit by 2 * closedRadiusY.
        /// </summary>
        public double getBoundsPosY()
            {
            var limitY = (menuDir != UI_MenuDir.openBelow) ? boundsMaxY :
                (centerY - ((closedItem != null) ? closedItem.getRadiusY(false) :
                    ((activeIndex >= 0) ? menuItems[activeIndex].getRadiusY(false) : closedRadiusY)) -
                    touchMargin + touchMarginOpenY);
            return (isArrowUp) ? (limitY - (closedRadiusY * 2.0)) : limitY;
            }


        /// <summary>
        /// Forwards the owner to the open submenu, or to closedItem when no submenu is open, and
        /// then to every item of this menu.
        /// </summary>
        public void setState(App.Core.AppCore owner)
            {
            var childMenu = (menuIsOpen) ? getSubMenu() : null;
            if (childMenu != null)
                childMenu.setState(owner);
            else if (closedItem != null)
                closedItem.setState(owner);
            for (var a = 0; a < numMenuItems; ++a)
                menuItems[a].setState(owner);
            }


        /// <summary>
        /// Applies one command to the focused menu. It returns the invoked item, or the owning item
        /// when a sideways move sets up a closed submenu, and null for every other outcome. With
        /// processOpenSubMenu, the open submenu chain gets the first try. Commands do nothing
        /// unless this menu is open, enabled and holds focus on a real index, and they are held
        /// back while that item's control waits for input.
        /// </summary>
        public UI_MenuItem navigate(UI_MenuNav command, bool processOpenSubMenu)
            {
            if (command == UI_MenuNav.none || disabled || !menuIsOpen)
                return null;
            if (processOpenSubMenu)
                {
                var childMenu = getSubMenu();
                if (childMenu != null)
                    {
                    var retValue = childMenu.navigate(command, processOpenSubMenu);
                    if (retValue != null)
                        return retValue;
                    }
                }
            if (!hasGamepadFocus || gamepadIndex < 0)
                return null;
            if (menuItems[gamepadIndex].theControl != null && menuItems[gamepadIndex].theControl.isAwaitingInput)
                return null;

            if (command == UI_MenuNav.cancel || (nonInteractive && command == UI_MenuNav.invoke))
                {
                // parent.parent climbs from a submenu to the menu holding its item, so the loop
                // ends at the root, whose closeMenu also closes every open descendant.
                var first = this;
                while (first.parent != null)
                    first = first.parent.parent;
                first.closeMenu();
                return null;
                }

            if (nonInteractive)
                {
                if (command == UI_MenuNav.up)
                    scrollVelocity += fontSize * -8.0;
                else if (command == UI_MenuNav.down)
                    scrollVelocity += fontSize * 8.0;
                return null;
                }

            // The first invoke after a touch only shows the highlight and scrolls it into view; a
            // second invoke acts.
            if (command == UI_MenuNav.invoke)
                {
                if (!showGamepadFocus)
                    {
                    showGamepadFocus = true;
                    scrollItemIntoView(gamepadIndex);
                    return null;
                    }

                showGamepadFocus = true;
                var childMenu = menuItems[gamepadIndex].getSubMenu();
                if (childMenu != null)
                    {
                    // This toggles rather than opens, so invoking an item whose submenu is open
                    // closes it. When the submenu opens, its scroll puts its highlighted item at
                    // its own centerY, and focus moves into it unless it has no items.
                    toggleSubMenu(gamepadIndex, true);
                    if (childMenu.menuIsOpen)
                        {
                        childMenu.scrollOffset = childMenu.gamepadIndex >= 0 ? -childMenu.menuItems[childMenu.gamepadIndex].centerY : 0.0;
                        if (useScrollbar)
                            menuScrollbar.setScrollOffset(scrollOffset);

                        hasGamepadFocus = childMenu.numMenuItems == 0;
                        childMenu.hasGamepadFocus = !hasGamepadFocus;
                        childMenu.showGamepadFocus = !hasGamepadFocus;
                        }
                    }
                else
                    {
                    // A leaf item becomes the active item, which setActiveItem also records up the
                    // parent chain, and the whole tree closes unless stayOpen is set.
                    setActiveItem(gamepadIndex);
                    if (!stayOpen)
                        {
                        var first = this;
                        while (first.parent != null)
                            first = first.parent.parent;
                        first.closeMenu();
                        }
                    }
                if (menuIsOpen)
                    scrollItemIntoView(gamepadIndex);
                // The invoked item is returned even after the tree has closed.
                return menuItems[gamepadIndex];
                }

            if (command == UI_MenuNav.pageUp)
                {
                pageUpDown(true, true);
                return null;
                }

            if (command == UI_MenuNav.pageDown)
                {
                pageUpDown(false, true);
                return null;
                }

            if (command == UI_MenuNav.up || command == UI_MenuNav.down)
                {
                if (!showGamepadFocus)
                    {
                    showGamepadFocus = true;
                    scrollItemIntoView(gamepadIndex);
                    return null;
                    }

                // skip over disabled items
                var newIndex = gamepadIndex;
                // The search wraps around the ends. Because the loop also stops on returning to
                // the start, a menu whose other items are all disabled keeps its index. Example:
                // with four items, up from index 0 lands on 3, or on 2 if 3 is disabled.
                do 
                    {
                    if (command == UI_MenuNav.up)
                        newIndex = ((newIndex <= 0) ? numMenuItems : newIndex) - 1;
                    else
                        newIndex = (newIndex >= (numMenuItems - 1)) ? 0 : (newIndex + 1);
                    } while (newIndex != gamepadIndex && menuItems[newIndex].isDisabled);

                showGamepadFocus = true;
                setGamepadIndex(newIndex);
                scrollItemIntoView(newIndex);
                return null;
                }

            if (command == UI_MenuNav.left || command == UI_MenuNav.right)
                {
                if (!showGamepadFocus)
                    {
                    showGamepadFocus = true;
                    scrollItemIntoView(gamepadIndex);
                    return null;
                    }

                // A highlighted item with a closed submenu has it set up in place; otherwise the
                // submenu already open from another item is used. Focus moves in only when the
                // command matches the side that submenu opens to, e.g. right into an
                // openToTheRight child.
                UI_MenuItem retValue = null;
                var childMenu = menuItems[gamepadIndex].getSubMenu();
                if (childMenu != null)
                    {
                    if (!childMenu.menuIsOpen)
                        {
                        setUpSubMenu(gamepadIndex, true);
                        retValue = menuItems[gamepadIndex];
                        }
                    }
                else
                    childMenu = getSubMenu();

                if (childMenu != null)
                    {
                    if (childMenu.menuDir == (command == UI_MenuNav.left ? UI_MenuDir.openToTheLeft : UI_MenuDir.openToTheRight))
                        {
                        if (!childMenu.menuIsOpen)
                            {
                            openSubMenu(gamepadIndex, true);
                            childMenu.scrollOffset = childMenu.gamepadIndex >= 0 ? -childMenu.menuItems[childMenu.gamepadIndex].centerY : 0.0;
                            if (useScrollbar)
                                menuScrollbar.setScrollOffset(scrollOffset);
                            }

                        hasGamepadFocus = childMenu.numMenuItems == 0;
                        childMenu.hasGamepadFocus = !hasGamepadFocus;
                        childMenu.showGamepadFocus = !hasGamepadFocus;
                        return retValue;
                        }
                    }

                // A move back toward the parent's side hands focus to the parent menu and leaves
                // this submenu open.
                if (parent != null)
                    {
                    if (menuDir == (command == UI_MenuNav.left ? UI_MenuDir.openToTheRight : UI_MenuDir.openToTheLeft))
                        {
                        hasGamepadFocus = false;
                        parent.parent.hasGamepadFocus = true;
                        parent.parent.showGamepadFocus = true;
                        }
                    }

                return retValue;
                }

            return null;
            }


        /// <summary>
        /// Per-frame update: the open submenu first, then a deferred relayout, auto-scroll and
        /// inertia, then items, the scrollbar and held arrows, then the tracked touch. The result
        /// is the gamepad result when this menu held focus at the start of the frame, and the open
        /// submenu's result otherwise.
        /// </summary>
        public UI_MenuItem processFrame(CoreRender renderEngine, CmnGamepad uiGamepad, CmnTouches touches)
            {
            // Read before the submenu runs, because navigation there can hand focus to this menu
            // during the same frame, and reading afterwards would process the same pad state
            // twice.
            var isGamepadOwner = hasGamepadFocus;
            updateOpenWidth();

            UI_MenuItem retValue = null;
            var childMenu = (menuIsOpen) ? getSubMenu() : null;
            if (childMenu != null)
                {
                retValue = childMenu.processFrame(renderEngine, uiGamepad, touches);
                if (childMenu.refreshNeeded())
                    needsRefresh = true;
                }

            // Runs the relayout requested by setBounds, setClampBounds, addMenuItem or touch(),
            // and re-anchors the open submenu to its item's new position.
            if (touched)
                {
                touched = false;
                needsRefresh = true;
                computeLocations();
                var childItem1 = getSubMenuItem();
                if (childItem1 != null)
                    setUpSubMenu(childItem1.itemIndex, false);
                }

            searchTime += renderEngine.elapsedTime;
            // Velocity is set to eight times the remaining distance each frame, giving an
            // exponential approach; e.g. 100 units away gives 800 per time unit. Auto-scroll ends
            // within fontSize * kSubtleFontScale, and inertia covers the rest.
            if (autoScrollOn)
                {
                var deltaY = autoScrollOffset - scrollOffset;
                scrollVelocity = deltaY * 8.0;
                var stopOffset = fontSize * kSubtleFontScale;
                if (deltaY <= stopOffset && deltaY >= -stopOffset)
                    autoScrollOn = false;
                }

            if (menuIsOpen && numMenuItems != 0)
                {
                isArrowUp = false;
                isArrowDown = false;
                isScrollbar = false;
                // A scroll aid is needed only when the working limits differ. With the scrollbar,
                // the open submenu also re-places its own scrollbar; without it, each arrow shows
                // when the column's top or bottom at the current offset lies beyond the bounds.
                if (scrollMin != scrollMax)
                    {
                    if (useScrollbar)
                        {
                        isScrollbar = true;
                        var childMenu1 = menuIsOpen ? getSubMenu() : null;
                        if (childMenu1 != null)
                            childMenu1.setScrollbarBounds();
                        }
                    else
                        {
                        var y = centerY + scrollOffset;
                        isArrowUp = (y > getBoundsPosY());
                        var y2 = y - (openRadiusY * 2.0);
                        isArrowDown = (y2 < getBoundsNegY());
                        }
                    }
                }

            if (isGamepadOwner && uiGamepad != null)
                retValue = processGamepad(renderEngine, uiGamepad);

            // The working limits are never left narrower than the actual ones.
            if (scrollMin > actualScrollMin)
                scrollMin = actualScrollMin;
            if (scrollMax < actualScrollMax)
                scrollMax = actualScrollMax;

            if (menuIsOpen && !userSwipe.swipeIsTracking)
                {
                // Finish scrolling
                if (scrollVelocity != 0.0 || scrollOffset < scrollMin || scrollOffset > scrollMax)
                    {
                    // Velocity moves the offset and is then damped by elapsedPow95, snapping to 0
                    // below 0.00001 in size. An offset beyond a limit closes the fraction 1 -
                    // elapsedPow90 of the gap each frame and snaps onto the limit within 0.00001.
                    needsRefresh = true;
                    scrollOffset += scrollVelocity * renderEngine.elapsedTime;
                    scrollVelocity = scrollVelocity * renderEngine.elapsedPow95;
                    if (scrollVelocity < 0.00001 && scrollVelocity > -0.00001)
                        scrollVelocity = 0.0;
                    if (scrollOffset < scrollMin)
                        {
                        scrollOffset += (scrollMin - scrollOffset) * (1.0 - renderEngine.elapsedPow90);
                        if (scrollMin - scrollOffset < 0.00001)
                            scrollOffset = scrollMin;
                        }
                    else if (scrollOffset > scrollMax)
                        {
                        scrollOffset += (scrollMax - scrollOffset) * (1.0 - renderEngine.elapsedPow90);
                        if (scrollOffset - scrollMax < 0.00001)
                            scrollOffset = scrollMax;
                        }

                    // corrections to min and max after scrolling
                    if (scrollMin < actualScrollMin && scrollOffset > scrollMin)
                        scrollMin = scrollOffset < actualScrollMin ? scrollOffset : actualScrollMin;
                    // Once the offset has moved inside a widened limit, that limit is pulled in to
                    // the offset or to the actual limit, whichever is further out; e.g. scrollMax
                    // 160, actual 140 and offset 150 give scrollMax 150. The limits thus only
                    // shrink back, never jump.
                    if (scrollMax > actualScrollMax && scrollOffset < scrollMax)
                        scrollMax = scrollOffset > actualScrollMax ? scrollOffset : actualScrollMax;
                    if (useScrollbar)
                        {
                        menuScrollbar.setScrollRange(scrollMin, scrollMax);
                        menuScrollbar.setScrollOffset(scrollOffset);
                        }
                    }
                }

            // A control that claimed a touch gets the frame; otherwise the highlighted item does.
            if (controlIndex != kItemNone)
                {
                menuItems[controlIndex].processFrame(renderEngine, touches);
                if (menuItems[controlIndex].refreshNeeded())
                    needsRefresh = true;
                }
            else if (gamepadIndex != kItemNone)
                {
                menuItems[gamepadIndex].processFrame(renderEngine, touches);
                if (menuItems[gamepadIndex].refreshNeeded())
                    needsRefresh = true;
                }

            if (useScrollbar)
                {
                // While a scrollbar arrow is held, velocity grows by fontSize * 1.25 per 60th of
                // elapsed time. A held page area keeps re-targeting through pageUpDown, and
                // dragging the thumb sets the offset directly.
                var scrollbarTouch = menuScrollbar.processFrame(touches);
                if (menuScrollbar.refreshNeeded())
                    needsRefresh = true;

                if (scrollbarTouch == UI_Scrollbar.scrollbarParts.scrollUp)
                    scrollVelocity -= fontSize * 1.25 * renderEngine.elapsed60ths;
                else if (scrollbarTouch == UI_Scrollbar.scrollbarParts.scrollDown)
                    scrollVelocity += fontSize * 1.25 * renderEngine.elapsed60ths;
                else if (scrollbarTouch == UI_Scrollbar.scrollbarParts.pageUp)
                    pageUpDown(true, false);
                else if (scrollbarTouch == UI_Scrollbar.scrollbarParts.pageDown)
                    pageUpDown(false, false);
                else if (scrollbarTouch == UI_Scrollbar.scrollbarParts.thumb)
                    {
                    var offset = menuScrollbar.getScrollOffset();
                    if (offset != scrollOffset)
                        {
                        scrollOffset = offset;

                        // corrections to min and max after scrolling
                        if (scrollMin < actualScrollMin && scrollOffset > scrollMin)
                            {
                            scrollMin = scrollOffset < actualScrollMin ? scrollOffset : actualScrollMin;
                            menuScrollbar.setScrollRange(scrollMin, scrollMax);
                            }
                        if (scrollMax > actualScrollMax && scrollOffset < scrollMax)
                            {
                            scrollMax = scrollOffset > actualScrollMax ? scrollOffset : actualScrollMax;
                            menuScrollbar.setScrollRange(scrollMin, scrollMax);
                            }
                        }
                    }
                }

            // Everything below follows the press that processTouchPress started in this menu.
            if (!trackingTouch)
                return retValue;

            var theTouch = touches.touches[touchIndex];
            var itemNum = pointToItem(theTouch.appCurLocX, theTouch.appCurLocY, false);
            var wasGood = trackingIsGood;
            // Tracking stays good only while the finger is over the same item or code it started
            // on; a change flips the highlight, so a redraw is requested.
            trackingIsGood = (itemNum == trackTouchItem);
            if (wasGood != trackingIsGood)
                needsRefresh = true;
            if (userSwipe.swipeIsTracking)
                {
                // Swipe time is elapsedTime divided by clockSpeed, or 0 when the clock is stopped,
                // which avoids a division by zero.
                userSwipe.swipeProcess(theTouch.appCurLocX, theTouch.appCurLocY, (renderEngine.clockSpeed == 0) ?
                    0.0 : renderEngine.elapsedTime / renderEngine.clockSpeed);
                scrollOffset += userSwipe.swipeDeltaY;
                if (userSwipe.swipeDeltaY != 0.0)
                    needsRefresh = true;

                // While the user drags past a limit, the offset is eased back each frame, so
                // overscroll resists without snapping.
                if (scrollOffset < scrollMin)
                    {
                    scrollOffset += (scrollMin - scrollOffset) * (1.0 - renderEngine.elapsedPow90);
                    }
                else if (scrollOffset > scrollMax)
                    {
                    scrollOffset += (scrollMax - scrollOffset) * (1.0 - renderEngine.elapsedPow90);
                    }

                // corrections to min and max after scrolling
                if (scrollMin < actualScrollMin && scrollOffset > scrollMin)
                    scrollMin = scrollOffset < actualScrollMin ? scrollOffset : actualScrollMin;
                if (scrollMax > actualScrollMax && scrollOffset < scrollMax)
                    scrollMax = scrollOffset > actualScrollMax ? scrollOffset : actualScrollMax;

                // Once the touch is no longer quick, the press is a pure drag and no item will be
                // chosen on release.
                if (!theTouch.isQuickTouch)
                    trackTouchItem = kItemNone;
                if (useScrollbar)
                    {
                    menuScrollbar.setScrollRange(scrollMin, scrollMax);
                    menuScrollbar.setScrollOffset(scrollOffset);
                    }

                return retValue;
                }

            if (trackTouchItem == kItemNone || !trackingIsGood)
                return retValue;
            // A held scroll arrow adds fontSize * 1.25 per 60th of elapsed time, e.g. 25 at font
            // size 20 over one 60th.
            if (trackTouchItem == kItemArrowUp)
                scrollVelocity -= fontSize * 1.25 * renderEngine.elapsed60ths;
            else if (trackTouchItem == kItemArrowDown)
                scrollVelocity += fontSize * 1.25 * renderEngine.elapsed60ths;
            return retValue;
            }


        /// <summary>
        /// Returns true when the press belongs to this menu tree. The open submenu goes first, then
        /// this menu's scrollbar, then pointToItem, and an item's control may take the press into
        /// controlIndex. Otherwise tracking starts, with trackTouchItem cleared when the press
        /// should only scroll.
        /// </summary>
        public bool processTouchPress(CmnTouch theTouch)
            {
            showGamepadFocus = false;
            var childMenu = (menuIsOpen) ? getSubMenu() : null;
            if (childMenu != null)
                {
                if (childMenu.processTouchPress(theTouch))
                    return true;
                }

            // Any press in this menu stops eased scrolling.
            autoScrollOn = false;
            if (isScrollbar && !disabled)
                {
                var scrollbarTouch = menuScrollbar.processTouchPress(theTouch);
                if (scrollbarTouch != UI_Scrollbar.scrollbarParts.none)
                    {
                    if (scrollbarTouch == UI_Scrollbar.scrollbarParts.pageUp)
                        pageUpDown(true, true);
                    else if (scrollbarTouch == UI_Scrollbar.scrollbarParts.pageDown)
                        pageUpDown(false, true);
                    return true;
                    }
                }

            trackTouchItem = pointToItem(theTouch.appCurLocX, theTouch.appCurLocY, false);
            if (trackTouchItem == kItemNone)
                return false;

            // For a disabled button-style menu only the closed-item area is blocked; its
            // disclosure area still tracks.
            if (disabled || (menuStyle == UI_MenuStyle.button && buttonDisabled && trackTouchItem == kItemClosedMenu))
                return true; // handled, but nothing tracks it

            // Only one control may own a press at a time, and the item's control decides whether
            // it takes this one.
            if (trackTouchItem >= 0 && controlIndex == kItemNone && menuItems[trackTouchItem].processTouchPress(theTouch))
                {
                controlIndex = trackTouchItem;
                trackTouchItem = kItemNone;
                return true;
                }

            touchIndex = theTouch.index;
            trackingTouch = true;
            trackingIsGood = true;
            // Each clearing branch below leaves the press as a plain scroll drag; the coasting
            // threshold of 6 * fontSize is 120 at font size 20. Presses on the closed item, the
            // disclosure area or an arrow start no swipe.
            if (trackTouchItem >= 0 || trackTouchItem == kItemOpenMenu)
                {
                double limitVelocity = fontSize * 6.0;
                if (trackTouchItem == kItemOpenMenu)
                    trackTouchItem = kItemNone; // can't be closing the thing you're touching, so stop that now
                else if (scrollVelocity > limitVelocity || scrollVelocity < -limitVelocity ||
                    (nonInteractive && !menuItems[trackTouchItem].hasSubMenu()))
                    trackTouchItem = kItemNone; // stop active scrolling instead of opening this
                else if (menuItems[trackTouchItem].isDisabled)
                    trackTouchItem = kItemNone; // nothing can happen at all here
                else if (menuItems[trackTouchItem].theControl != null)
                    trackTouchItem = kItemNone; // track this somewhere else
                userSwipe.swipeBegin(theTouch.appCurLocX, theTouch.appCurLocY);
                }

            return true;
            }


        /// <summary>
        /// Ends a press, giving the open submenu first claim, then passing the release to the
        /// scrollbar and any owning control. For this menu's own press, a tap on the closed item
        /// toggles the menu and a quick, nearly still tap on an item invokes it. It returns the
        /// tracked item when the touch ended where it began and the item has no control, and for a
        /// button-style tap the item at buttonItem when that is set.
        /// </summary>
        public UI_MenuItem processTouchRelease(CmnTouch theTouch)
            {
            showGamepadFocus = false;
            var childMenu = (menuIsOpen) ? getSubMenu() : null;
            if (childMenu != null)
                {
                var childResult = childMenu.processTouchRelease(theTouch);
                if (childResult != null)
                    return childResult;
                }

            if (useScrollbar)
                menuScrollbar.processTouchRelease(theTouch);
            // A control that accepts the release hands the highlight to its item.
            if (controlIndex >= 0 && menuItems[controlIndex].processTouchRelease(theTouch))
                {
                gamepadIndex = controlIndex;
                controlIndex = kItemNone;
                }

            if (!trackingTouch || theTouch.index != touchIndex)
                return null;

            // Closed-item and disclosure releases act only if the finger is still on that part.
            if (trackTouchItem == kItemClosedMenu || trackTouchItem == kItemDisclosure)
                {
                // always give released message to button
                if (trackingIsGood)
                    {
                    // A button-style tap on the closed item reports buttonItem instead of opening
                    // the menu; the disclosure area toggles.
                    if (menuStyle == UI_MenuStyle.button && trackTouchItem == kItemClosedMenu)
                        trackTouchItem = buttonItem;
                    else
                        toggleOpenClose(false);
                    }
                }

            else if (userSwipe.swipeIsTracking)
                {
                // treat as user scroll if button is released after dragging
                userSwipe.swipeEnd();
                // A quick touch counts as a tap only if the swipe velocity lies within ±2; a
                // faster flick falls to the else branch and scrolls with inertia.
                if (theTouch.isQuickTouch && userSwipe.swipeVelocityY < 2.0 && userSwipe.swipeVelocityY > -2.0)
                    {
                    scrollVelocity = 0.0;
                    if (trackTouchItem >= 0 && trackingIsGood)
                        {
                        setGamepadIndex(trackTouchItem);

                        // a quick touch invokes sub menus and actions
                        childMenu = menuItems[trackTouchItem].getSubMenu();
                        if (childMenu != null)
                            {
                            toggleSubMenu(trackTouchItem, false);
                            if (childMenu.menuIsOpen)
                                {
                                // Focus follows the tap into the opened submenu, but its highlight
                                // stays hidden, as after any touch.
                                childMenu.setGamepadFocus();
                                childMenu.showGamepadFocus = false;
                                }
                            else
                                setGamepadFocus();
                            }
                        else
                            {
                            setActiveItem(trackTouchItem);
                            if (!stayOpen)
                                {
                                var first = this;
                                while (first.parent != null)
                                    first = first.parent.parent;
                                first.closeMenu();
                                }
                            else
                                setGamepadFocus();
                            }
                        if (menuIsOpen)
                            scrollItemIntoView(trackTouchItem);
                        }
                    }
                else
                    {
                    // a non-quick touch drag scrolls the menu with inertia when released
                    scrollVelocity = userSwipe.swipeVelocityY;
                    trackTouchItem = kItemNone; // no item was clicked on for actions or sub menu, so stop tracking
                    }
                }

            trackingTouch = false;

            return (trackingIsGood && trackTouchItem >= 0 && menuItems[trackTouchItem].theControl == null) ?
                menuItems[trackTouchItem] : null;
            }


        /// <summary>
        /// The open submenu gets the first claim. Otherwise the wheel is taken only inside the open
        /// column's width plus touchMarginOpenX and within the vertical bounds, adding wheelDeltaY
        /// * fontSize * 8 to velocity, e.g. 160 per step of 1 at font size 20.
        /// </summary>
        public bool processMouseWheel(double wheelDeltaY, double touchX, double touchY, bool modifier)
            {
            if (disabled)
                return false;
            var childMenu = (menuIsOpen) ? getSubMenu() : null;
            if (childMenu != null)
                {
                if (childMenu.processMouseWheel(wheelDeltaY, touchX, touchY, modifier))
                    return true;
                }

            if (touchX > getCenterX(true) + getRadiusX(true) + touchMarginOpenX || touchX < getCenterX(true) - getRadiusX(true) - touchMarginOpenX ||
                touchY > boundsMaxY|| touchY < boundsMinY)
                return false;
            scrollVelocity += wheelDeltaY * fontSize * 8.0;
            autoScrollOn = false;
            return true;
            }


        /// <summary>
        /// Key handling for the open tree: the open submenu first, passing its itemToInvoke up,
        /// then any item control waiting for input, then navigation keys, then type-ahead search.
        /// Returns true when the key was used.
        /// </summary>
        public bool processKeyPress(char theKey, bool modifier, bool allowNavigation)
            {
            if (disabled || !menuIsOpen)
                return false;
            var childMenu = getSubMenu();
            if (childMenu != null)
                {
                if (childMenu.processKeyPress(theKey, modifier, allowNavigation))
                    {
                    itemToInvoke = childMenu.itemToInvoke;
                    childMenu.itemToInvoke = null;
                    return true;
                    }
                }

            for (var a = 0; a < numMenuItems; ++a)
                {
                var theItem = menuItems[a];
                if (theItem == null || theItem.theControl == null || !theItem.theControl.isAwaitingInput)
                    continue;
                if (!theItem.theControl.processKeyPress(theKey, modifier, allowNavigation))
                    continue;
                trackingGamepad = false;
                return true;
                }
            if (!allowNavigation || !hasGamepadFocus || gamepadIndex < 0)
                return false;

            // Enter, 3 and space invoke, 27 cancels, 8592 to 8595 move left, up, right and down,
            // and 11 and 12 page up and down; any other key goes to the search.
            var command = (theKey == '\r' || theKey == 3 || theKey == ' ') ? UI_MenuNav.invoke : ((theKey == 27) ? UI_MenuNav.cancel :
                ((theKey == 8593) ? UI_MenuNav.up : ((theKey == 8595) ? UI_MenuNav.down : ((theKey == 8592) ? UI_MenuNav.left :
                ((theKey == 8594) ? UI_MenuNav.right : ((theKey == 11) ? UI_MenuNav.pageUp : ((theKey == 12) ? UI_MenuNav.pageDown : UI_MenuNav.none)))))));
            if (command != UI_MenuNav.none)
                {
                itemToInvoke = navigate(command, false);
                return true;
                }

            // Keys more than 1.125 time units apart start a new prefix. Matching is a
            // case-insensitive starts-with test on each item's primary text, and the first match
            // wins; e.g. 'c' then 'h' typed quickly searches for "ch". An unmatched key returns
            // false but stays in the prefix.
            if (searchTime > 1.125)
                searchText = "";
            searchText += theKey.ToString().ToLower();
            searchTime = 0.0;
            var newIndex = kItemNone;
            for (var a = 0; a < numMenuItems; ++a)
                {
                if (menuItems[a].modelPrimary != null && menuItems[a].modelPrimary.textString != null &&
                    menuItems[a].modelPrimary.textString.ToLower().StartsWith(searchText))
                    {
                    newIndex = a;
                    break;
                    }
                }
            if (newIndex != kItemNone)
                {
                showGamepadFocus = true;
                setGamepadIndex(newIndex);
                scrollItemIntoView(newIndex);
                return true;
                }

            return false;
            }


        /// <summary>
        /// Lets the open submenu, then any item control waiting for input, consume a pad event for
        /// configuration; a held-button press being tracked is dropped when one does.
        /// </summary>
        public bool processGamepadConfig(CmnGamepad gamepad)
            {
            if (disabled || !menuIsOpen)
                return false;

            var childMenu = getSubMenu();
            if (childMenu != null)
                {
                if (childMenu.processGamepadConfig(gamepad))
                    return true;
                }

            for (var a = 0; a < numMenuItems; ++a)
                {
                var theItem = menuItems[a];
                if (theItem == null || theItem.theControl == null || !theItem.theControl.isAwaitingInput)
                    continue;
                if (!theItem.theControl.processGamepadConfig(gamepad))
                    continue;
                trackingGamepad = false;
                return true;
                }
            return false;
            }


        /// <summary>
        /// Read-and-clear: each request is reported once to one caller, and parents fold their
        /// children's requests into their own needsRefresh.
        /// </summary>
        public bool refreshNeeded()
            {
            var retValue = needsRefresh;
            needsRefresh = false;
            return retValue;
            }


        /// <summary>
        /// For a root that is closed or opens displaced, this draws the closed item first. It then
        /// draws the open column (shadow, gap fill, items, scroll aids, border) and finally the
        /// open submenu, so it lands on top. isTrackingGP lights the closed item while the menu is
        /// closed.
        /// </summary>
        public void renderFrame(CoreRender renderEngine, float alpha, bool hasFocus, bool isTrackingGP)
            {
            if (!menuIsOpen ||    // don't render closed menu from within an open menu
                menuDir != UI_MenuDir.normal) // don't render a displaced menu separately
                {
                if (parent == null)
                    {
                    // A button-style closed item highlights only while its disclosure area is
                    // pressed; otherwise the caller's focus flag decides.
                    var closedFocus = (menuStyle == UI_MenuStyle.button) ? (trackTouchItem == kItemDisclosure) : hasFocus;
                    var closedTracking = (trackingTouch && trackingIsGood && (trackTouchItem == kItemClosedMenu || trackTouchItem == kItemDisclosure));
                    if (isTrackingGP && !menuIsOpen)
                        closedTracking = true;
                    if (closedItem != null)
                        closedItem.renderFrame(renderEngine, alpha, false, closedTracking, closedFocus);
                    else
                        {
                        // With no closedItem, the active leaf item (found by entering submenus)
                        // stands for the closed menu; nothing is drawn if none is active.
                        var theItem = getActiveItem(true);
                        if (theItem != null)
                            theItem.renderFrame(renderEngine, alpha, false, closedTracking, closedFocus);
                        }
                    }
                }

            if (menuIsOpen)
                {
                // scrollbar extra
                var fullRadiusX = isScrollbar ? menuScrollbar.fullRadiusX : 0.0;
                var negX = (menuDir == UI_MenuDir.openToTheLeft) ? (-fullRadiusX) : fullRadiusX;
                var radiusX = getRadiusX(true) + fullRadiusX;
                var radiusY = getRadiusY(true);
                var locX = getCenterX(true) + negX;
                var offsetY = getCenterY(true) - openRadiusY;
                var boundsNeg = getBoundsNegY();
                var boundsPos = getBoundsPosY();

                // legal range (intersect with top and bottom limit lines, but don't expand)
                var limitPos = (offsetY + radiusY < boundsPos) ? (offsetY + radiusY) : (boundsPos);
                var limitNeg = (offsetY - radiusY > boundsNeg) ? (offsetY - radiusY) : (boundsNeg);

                // clamp extra areas from scrollbar display
                double limitExtraPos = 0.0;
                double limitExtraNeg = 0.0;
                if (isScrollbar)
                    {
                    // When the scrollbar's visible range reaches beyond the clamped column, the
                    // frame is stretched to match it, and the gaps are filled with the background
                    // colour below.
                    limitExtraPos = (visibleLocY + visibleRadiusY) - limitPos;
                    if (limitExtraPos < 0.0)
                        limitExtraPos = 0.0; // only clamp for edges outside

                    limitExtraNeg = limitNeg - (visibleLocY - visibleRadiusY);
                    if (limitExtraNeg < 0.0)
                        limitExtraNeg = 0.0; // only clamp for edges outside

                    // intersect with visible range
                    limitPos += limitExtraPos;
                    limitNeg -= limitExtraNeg;
                    }

                offsetY = (limitPos + limitNeg) / 2.0;
                radiusY = (limitPos - limitNeg) / 2.0;

                // shadow and background bounds
                var shadowRadius = closedRadiusY * 0.25;
                var shadowOffset = shadowRadius * 0.25;
                CmnRender2D.renderShadow(renderEngine, locX, offsetY, radiusX, radiusY, shadowRadius,
                    (menuDir == UI_MenuDir.openToTheLeft) ? (-shadowOffset) : shadowOffset, -shadowOffset,
                    0.5, false);

                // fill in areas between edges of menu and scrollbar
                var backColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, 0);
                if (limitExtraPos != 0.0)
                    {
                    limitExtraPos /= 2.0;
                    // Each gap is filled as a rectangle of the column's width, set inside the
                    // frame edge by half the gap height.
                    UI_Control.renderRect(locX - negX, offsetY + radiusY - limitExtraPos, radiusX - fullRadiusX, limitExtraPos, backColor, alpha);
                    }
                if (limitExtraNeg != 0.0)
                    {
                    limitExtraNeg /= 2.0;
                    UI_Control.renderRect(locX - negX, offsetY - radiusY + limitExtraNeg, radiusX - fullRadiusX, limitExtraNeg, backColor, alpha);
                    }

                // draw menu items
                for (var a = 0; a < numMenuItems; ++a)
                    {
                    // An item being pressed, or held with the pad, draws highlighted.
                    var thisTouch = trackingTouch && trackingIsGood && trackTouchItem == a;
                    if (trackingGamepad && gamepadIndex == a)
                        thisTouch = true;
                    if (menuItems[a].renderFrame(renderEngine, alpha, true, thisTouch, false) < 0)
                        break; // don't render past clamp Y
                    }

                // render arrows and scrollbar
                if (isArrowUp)
                    renderScrollArrow(renderEngine, alpha, true);
                if (isArrowDown)
                    renderScrollArrow(renderEngine, alpha, false);
                if (isScrollbar)
                    menuScrollbar.renderFrame(renderEngine, alpha);

                // draw border
                backColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore, 0);
                UI_Control.renderRoundFrame(locX, offsetY, radiusX, radiusY, 0.0, 0.0, backColor, alpha);
                }

            var childMenu = (menuIsOpen) ? getSubMenu() : null;
            if (childMenu != null)
                childMenu.renderFrame(renderEngine, alpha, false, isTrackingGP);
            }


        /// <summary>
        /// Empties the list but keeps the array and the scrollbar. The indices are reset first so
        /// that setActiveItem can still reach the old active item's submenu before the item is
        /// disposed.
        /// </summary>
        public void clearMenu()
            {
            scrollVelocity = 0.0;
            autoScrollOn = false;
            setGamepadIndex(kItemNone);
            setActiveItem(kItemNone);

            if (numMenuItems != 0)
                {
                for (var a = 0; a < numMenuItems; ++a)
                    {
                    menuItems[a].dispose();
                    menuItems[a] = null;
                    }
                numMenuItems = 0;
                }

            openRadiusX = 0.0;
            openRadiusY = 0.0;
            }


        /// <summary>
        /// Inserts at index, which must lie between 0 and numMenuItems, shifting later items down
        /// one and renumbering their itemIndex; the array grows by 16 when full. Example: inserting
        /// at 1 in [A,B,C] gives [A,new,B,C], with B and C renumbered 2 and 3. The first item added
        /// becomes the highlighted one.
        /// </summary>
        public void addMenuItem(UI_MenuItem menuItem, int index)
            {
            if (numAllocatedItems <= numMenuItems)
                {
                numAllocatedItems += 16;
                var savedItems = menuItems;
                menuItems = new UI_MenuItem[numAllocatedItems];
                if (numMenuItems != 0)
                    {
                    for (var a = 0; a < numMenuItems; ++a)
                        menuItems[a] = savedItems[a];
                    }
                for (var a = numMenuItems; a < numAllocatedItems; ++a)
                    menuItems[a] = null;
                }
            if (index < numMenuItems)
                {
                for (var a = numMenuItems; a > index; --a)
                    {
                    menuItems[a] = menuItems[a - 1];
                    menuItems[a].itemIndex = a;
                    }
                }
            menuItems[index] = menuItem;
            menuItems[index].itemIndex = index;
            menuItems[index].setFontSize(fontSize);
            numMenuItems += 1;
            if (gamepadIndex == kItemNone)
                setGamepadIndex(index);
            touched = true;
            }


        public UI_MenuItem addMenuItem(int index)
            {
            // The new item is created with this menu as its owner.
            var menuItem = new UI_MenuItem(this);
            addMenuItem(menuItem, index);
            return menuItem;
            }


        public UI_MenuItem addMenuItem()
            {
            return addMenuItem(numMenuItems);
            }


        public UI_MenuItem addMenuItem(string theText)
            {
            var item = addMenuItem(numMenuItems);
            item.setText(theText, 0);
            return item;
            }


        /// <summary>
        /// Returns the first item whose submenu is open. openSubMenu closes an open sibling before
        /// opening another, so normally only one is open.
        /// </summary>
        public UI_MenuItem getSubMenuItem()
            {
            for (var a = 0; a < numMenuItems; ++a)
                {
                var childMenu = menuItems[a].getSubMenu();
                if (childMenu != null && childMenu.menuIsOpen)
                    return menuItems[a];
                }
            return null;
            }


        public UI_Menu getSubMenu()
            {
            // Returns the open submenu itself, or null when none is open.
            return getSubMenuItem()?.getSubMenu();
            }


        /// <summary>
        /// Places an item's submenu. A sideways menu passes its direction on; otherwise the child
        /// opens right when this menu's closed centerX is at or left of 0, and left otherwise. The
        /// child is anchored at the item's rendered center, or keeps its own centerY when
        /// computeCenterY is false, takes this menu's open width and closed height as its closed
        /// size, and shares the clamp bounds.
        /// </summary>
        public void setUpSubMenu(int menuItemIndex, bool computeCenterY)
            {
            var menuItem = menuItems[menuItemIndex];
            var childMenu = menuItem.getSubMenu();
            if (childMenu == null)
                return;

            if (menuDir == UI_MenuDir.openToTheLeft || menuDir == UI_MenuDir.openToTheRight)
                childMenu.menuDir = menuDir;
            else
                childMenu.menuDir = (getCenterX(false) <= 0.0) ? UI_MenuDir.openToTheRight : UI_MenuDir.openToTheLeft;
            childMenu.setBounds(menuItem.getRenderCenterX(), computeCenterY ? menuItem.getRenderCenterY() : childMenu.centerY,
                getRadiusX(true), getRadiusY(false), touchMargin);
            childMenu.setClampBounds(boundsMinX, boundsMaxX, boundsMinY, boundsMaxY);
            }


        /// <summary>
        /// Ignores equal or out-of-range indices; renumbers both swapped items.
        /// </summary>
        public void swapMenuItems(int index1, int index2)
            {
            if (index1 == index2 || index1 < 0 || index1 >= numMenuItems || index2 < 0 || index2 >= numMenuItems)
                return;
            var menuItem = menuItems[index1];
            menuItems[index1] = menuItems[index2];
            menuItems[index2] = menuItem;
            menuItems[index1].itemIndex = index1;
            menuItems[index2].itemIndex = index2;
            }


        /// <summary>
        /// Exchange sort by primary text, with secondary text breaking ties when both items have
        /// it, using the culture-sensitive string.CompareTo. Items without primary text never move,
        /// because they are neither taken at position sorted1 nor compared as sorted2. After each
        /// swap, the secondary flag is refreshed for the new item at sorted1.
        /// </summary>
        public void sortMenuItems()
            {
            if (numMenuItems < 2)
                return;
            for (var sorted1 = 0; sorted1 < numMenuItems - 1; ++sorted1)
                {
                var preferPrimary1 = (menuItems[sorted1].modelPrimary != null && !menuItems[sorted1].modelPrimary.textIsEmpty());
                if (preferPrimary1)
                    {
                    var preferSecondary1 = (menuItems[sorted1].modelSecondary != null && !menuItems[sorted1].modelSecondary.textIsEmpty());
                    for (var sorted2 = sorted1 + 1; sorted2 < numMenuItems; ++sorted2)
                        {
                        var preferPrimary2 = (menuItems[sorted2].modelPrimary != null && !menuItems[sorted2].modelPrimary.textIsEmpty());
                        if (preferPrimary2)
                            {
                            var order = menuItems[sorted1].modelPrimary.textString.CompareTo(menuItems[sorted2].modelPrimary.textString);
                            if (order == 0 && preferSecondary1)
                                {
                                var preferSecondary2 = (menuItems[sorted2].modelSecondary != null && !menuItems[sorted2].modelSecondary.textIsEmpty());
                                if (preferSecondary2)
                                    order = menuItems[sorted1].modelSecondary.textString.CompareTo(menuItems[sorted2].modelSecondary.textString);
                                }
                            if (order > 0)
                                {
                                swapMenuItems(sorted1, sorted2);
                                preferSecondary1 = (menuItems[sorted1].modelSecondary != null && !menuItems[sorted1].modelSecondary.textIsEmpty());
                                }
                            }
                        }
                    }
                }
            }


        /// <summary>
        /// Closes the open submenu first, then this menu, stopping scrolling, dropping gamepad
        /// focus and ending every control's wait for input; a menu that is already closed returns
        /// at once.
        /// </summary>
        public void closeMenu()
            {
            if (!menuIsOpen)
                return;
            var childMenu = getSubMenu();
            if (childMenu != null)
                childMenu.closeMenu();

            menuIsOpen = false;
            scrollVelocity = 0.0;
            autoScrollOn = false;
            hasGamepadFocus = false;
            deativateConfig(kItemNone);
            needsRefresh = true;
            }

        
        /// <summary>
        /// Opens the column so the active item (or item 0) lines up with the closed item at
        /// centerY, then fits the working scroll limits around that offset. showGamepadFocus is
        /// updated even when the menu is already open.
        /// </summary>
        public void openMenu(bool viaGamepad)
            {
            showGamepadFocus = viaGamepad;
            if (menuIsOpen)
                return;
            menuIsOpen = true;
            scrollVelocity = 0.0;
            autoScrollOn = false;
            // A submenu first asks its parent menu to re-anchor it at its item's current position.
            if (parent != null)
                parent.parent.setUpSubMenu(parent.itemIndex, true);

            // Roots and command submenus give focus to the menu holding the active leaf. From that
            // item upward, each menu's highlight is set to the item on the path, stopping at the
            // first menu whose commandInt matches this one's. Without an active item, this menu
            // takes focus.
            if (parent == null || commandInt != App.Core.AppCmds.ValuesInt.none)
                {
                var focusItem = getActiveItem(true);
                if (focusItem != null)
                    {
                    focusItem.parent.setGamepadFocus();
                    while (focusItem != null)
                        {
                        focusItem.parent.setGamepadIndex(focusItem.itemIndex);
                        focusItem = (focusItem.parent.commandInt == commandInt) ? null : focusItem.parent.parent;
                        }
                    }
                else
                    setGamepadFocus();
                }

            computeLocations();
            touched = false;
            // Example: an active item at -30 gives an offset of 30, placing it at centerY + 30 -
            // 30 = centerY.
            scrollOffset = -(numMenuItems != 0 ? menuItems[activeIndex >= 0 ? activeIndex : 0].centerY : 0.0);
            if (useScrollbar)
                menuScrollbar.setScrollOffset(scrollOffset);

            // move scroll offset away from center of screen (toggle between user and auto position)
            if (menuDir != UI_MenuDir.normal && parent == null && actualScrollMin != actualScrollMax)
                {
                // The shift below moves the offset by the distance of centerY from the middle of
                // the bounds. An offset that started above actualScrollMax and ends below
                // actualScrollMin is set to actualScrollMin, and the reverse case is handled the
                // same way.
                var wasOut1 = scrollOffset < actualScrollMin;
                var wasOut2 = scrollOffset > actualScrollMax;
                scrollOffset -= centerY - ((boundsMinY + boundsMaxY) * 0.5); // menu displaced means it stays open
                if (wasOut2 && scrollOffset < actualScrollMin)
                    scrollOffset = actualScrollMin;
                else if (wasOut1 && scrollOffset > actualScrollMax)
                    scrollOffset = actualScrollMax;
                }

            // fullyOpen means the menu is always pulled completely open when it opens
            if (fullyOpen)
                {
                if (scrollOffset < actualScrollMin)
                    scrollOffset = actualScrollMin;
                else if (scrollOffset > actualScrollMax)
                    scrollOffset = actualScrollMax;
                }

            // initially only expand to fit what's computed to be on screen
            scrollMin = (scrollOffset < actualScrollMin) ? scrollOffset : actualScrollMin;
            // Example: actual limits 100..140 and an offset of 160 give working limits 100..160,
            // so the column does not jump when it opens; processFrame then shrinks scrollMax as
            // the offset moves below 160.
            scrollMax = (scrollOffset > actualScrollMax) ? scrollOffset : actualScrollMax;
            if (useScrollbar)
                {
                menuScrollbar.setScrollRange(scrollMin, scrollMax);
                menuScrollbar.setScrollOffset(scrollOffset);
                }

            // open active sub menu if it's an index thing
            if (activeIndex >= 0)
                {
                // This recurses, since that submenu's openMenu opens its own active item's submenu
                // in turn.
                var childMenu = menuItems[activeIndex].getSubMenu();
                if (childMenu != null)
                    childMenu.openMenu(viaGamepad);
                }

            needsRefresh = true;
            }


        public void toggleOpenClose(bool viaGamepad)
            {
            if (menuIsOpen)
                closeMenu();
            else
                openMenu(viaGamepad);
            }


        /// <summary>
        /// No-op if the item has no submenu or its submenu is closed.
        /// </summary>
        public void closeSubMenu(int menuItemIndex)
            {
            var childMenu = menuItems[menuItemIndex].getSubMenu();
            if (childMenu == null || !childMenu.menuIsOpen)
                return;

            childMenu.closeMenu();
            }


        /// <summary>
        /// Closes whichever sibling submenu is open before opening this one, so a single branch
        /// stays open.
        /// </summary>
        public void openSubMenu(int menuItemIndex, bool viaGamepad)
            {
            var childMenu = menuItems[menuItemIndex].getSubMenu();
            if (childMenu == null || childMenu.menuIsOpen)
                return;

            var openedChildMenu = getSubMenu();
            if (openedChildMenu != null)
                openedChildMenu.closeMenu();

            childMenu.openMenu(viaGamepad);
            }


        public void toggleSubMenu(int menuItemIndex, bool viaGamepad)
            {
            var childMenu = menuItems[menuItemIndex].getSubMenu();
            if (childMenu == null)
                return;

            if (childMenu.menuIsOpen)
                closeSubMenu(menuItemIndex);
            else
                openSubMenu(menuItemIndex, viaGamepad);
            }


        public int getActiveItemIndex()
            {
            return activeIndex;
            }


        /// <summary>
        /// With enterSubMenu, descends while the active item owns a submenu whose commandInt is
        /// none and that submenu has an active item, returning the deepest one; otherwise returns
        /// the item in this menu, or null when nothing is active.
        /// </summary>
        public UI_MenuItem getActiveItem(bool enterSubMenu)
            {
            if (activeIndex < 0)
                return null;
            var retValue = menuItems[activeIndex];
            if (enterSubMenu && retValue.hasSubMenu())
                {
                var childMenu = retValue.getSubMenu();
                if (childMenu.commandInt == App.Core.AppCmds.ValuesInt.none)
                    {
                    var childItem = childMenu.getActiveItem(enterSubMenu);
                    if (childItem != null)
                        return childItem;
                    }
                }
            return retValue;
            }


        /// <summary>
        /// Clears the active choice in the old item's plain submenu, then stores the new index. For
        /// a plain submenu it also makes the owning item active in the parent, recursively, so the
        /// path up to the root is recorded; switching to another branch clears the old branch, and
        /// the recursion stops where the parent already has that item active.
        /// </summary>
        public void setActiveItem(int index)
            {
            if (index == activeIndex)
                return;

            if (activeIndex >= 0)
                {
                var childMenu = menuItems[activeIndex].getSubMenu();
                if (childMenu != null && childMenu.commandInt == App.Core.AppCmds.ValuesInt.none)
                    childMenu.setActiveItem(kItemNone);
                }

            activeIndex = index; // can be kItemNone
            needsRefresh = true;

            // for submenus, save change to parent so it gets this item automatically when it is reopened
            if (parent != null && activeIndex >= 0 && commandInt == App.Core.AppCmds.ValuesInt.none)
                parent.parent.setActiveItem(parent.itemIndex);
            }


        public int getGamepadItemIndex()
            {
            return gamepadIndex;
            }


        /// <summary>
        /// Follows the open chain to the menu holding focus and returns its highlighted item.
        /// Returns null if this menu is closed, if the focused menu has no index, or if no open
        /// menu holds focus.
        /// </summary>
        public UI_MenuItem getGamepadFocusItem()
            {
            if (!menuIsOpen)
                return null;
            if (hasGamepadFocus)
                {
                if (gamepadIndex >= 0)
                    return menuItems[gamepadIndex];
                return null;
                }
            var childMenu = getSubMenu();
            if (childMenu != null)
                return childMenu.getGamepadFocusItem();
            return null;
            }


        /// <summary>
        /// True only when this menu holds focus and its highlight is showing.
        /// </summary>
        public bool getGamepadFocus()
            {
            return hasGamepadFocus && showGamepadFocus;
            }
        

        /// <summary>
        /// Takes focus for this menu after clearing it in every ancestor and every open descendant;
        /// if focus is already held here it returns early and leaves the others untouched.
        /// </summary>
        public void setGamepadFocus()
            {
            if (hasGamepadFocus)
                return;

            var focusMenu = parent;
            while (focusMenu != null)
                {
                focusMenu.parent.hasGamepadFocus = false;
                focusMenu = focusMenu.parent.parent;
                }

            var focusSubMenu = getSubMenu();
            while (focusSubMenu != null)
                {
                focusSubMenu.hasGamepadFocus = false;
                focusSubMenu = focusSubMenu.getSubMenu();
                }

            // set focus here
            hasGamepadFocus = true;
            }


        /// <summary>
        /// Depth-first search by userValueInt through this menu and its plain submenus (commandInt
        /// none); the first match in item order wins. With makeActive, the match and each item on
        /// its path become active, and a menu's highlight follows only while that menu is closed.
        /// kItemNone clears the active item instead, but an empty menu returns null before that
        /// check.
        /// </summary>
        public UI_MenuItem getItemWithUserValue(int value, bool makeActive)
            {
            if (numMenuItems == 0)
                return null;

            if (value == kItemNone)
                {
                if (makeActive)
                    setActiveItem(kItemNone);
                return null;
                }

            for (var a = 0; a < numMenuItems; ++a)
                {
                if (menuItems[a].userValueInt == value)
                    {
                    if (makeActive)
                        {
                        setActiveItem(a);
                        if (!menuIsOpen)
                            setGamepadIndex(a);
                        }
                    return menuItems[a];
                    }
                var childMenu = menuItems[a].getSubMenu();
                if (childMenu != null && childMenu.commandInt == App.Core.AppCmds.ValuesInt.none)
                    {
                    var childItem = childMenu.getItemWithUserValue(value, makeActive);
                    if (childItem != null)
                        {
                        if (makeActive)
                            {
                            setActiveItem(a);
                            if (!menuIsOpen)
                                setGamepadIndex(a);
                            }
                        return childItem;
                        }
                    }
                }

            return null;
            }


        /// <summary>
        /// Searches by exact primary text, and by secondary text when a non-empty one is given, in
        /// the same depth-first way. The flags filter which items are checked and entered: both
        /// true or both false include all items, checkParents alone keeps only items with submenus,
        /// and checkItems alone keeps only those without. Recursion only follows items that pass
        /// the filter, so checkItems alone never enters submenus.
        /// </summary>
        public UI_MenuItem getItemWithName(string text, string secondary, bool checkParents, bool checkItems, bool makeActive)
            {
            if (numMenuItems == 0)
                return null;
            var useSecondary = (secondary != null && secondary.Length != 0);

            for (var a = 0; a < numMenuItems; ++a)
                {
                var isParent = menuItems[a].hasSubMenu();
                if (isParent == checkParents || isParent != checkItems)
                    {
                    if (menuItems[a].modelPrimary != null && menuItems[a].modelPrimary.textString.Equals(text) &&
                        (!useSecondary || (menuItems[a].modelSecondary != null && menuItems[a].modelSecondary.textString.Equals(secondary))))
                        {
                        if (makeActive)
                            {
                            setActiveItem(a);
                            if (!menuIsOpen)
                                setGamepadIndex(a);
                            }
                        return menuItems[a];
                        }

                    var childMenu = menuItems[a].getSubMenu();
                    if (childMenu != null && childMenu.commandInt == App.Core.AppCmds.ValuesInt.none)
                        {
                        var childItem = childMenu.getItemWithName(text, secondary, checkParents, checkItems, makeActive);
                        if (childItem != null)
                            {
                            if (makeActive)
                                {
                                setActiveItem(a);
                                if (!menuIsOpen)
                                    setGamepadIndex(a);
                                }
                            return childItem;
                            }
                        }
                    }
                }

            return null;
            }


        /// <summary>
        /// Hit test returning an item index or a negative kItem code. The order is: the open
        /// submenu when asked, a root's closed item when closed or displaced, the scrollbar, the
        /// arrow strips, the items, and finally the open column's visible area. That last area
        /// yields kItemOpenMenu, so presses on gaps are still claimed.
        /// </summary>
        public int pointToItem(double pointX, double pointY, bool includeSubMenu)
            {
            if (includeSubMenu)
                {
                var childMenu = menuIsOpen ? getSubMenu() : null;
                if (childMenu != null)
                    {
                    var subResult = childMenu.pointToItem(pointX, pointY, includeSubMenu);
                    if (subResult != kItemNone)
                        return subResult;
                    }
                }

            // closed menu item
            if ((!menuIsOpen || menuDir != UI_MenuDir.normal) && parent == null)
                {
                var tempItem = (closedItem != null) ? closedItem : ((activeIndex >= 0) ? menuItems[activeIndex] : null);
                if (tempItem != null && tempItem.pointInside(pointX, pointY, false))
                    {
                    if (menuStyle == UI_MenuStyle.button)
                        {
                        // For button style, points beyond closedRadiusX from the closed center, on
                        // the side the menu opens to, count as the disclosure area.
                        var offsetX = pointX - getCenterX(false);
                        if (menuDir == UI_MenuDir.openToTheLeft && offsetX < -closedRadiusX)
                            return kItemDisclosure;
                        else if (menuDir != UI_MenuDir.openToTheLeft && offsetX > closedRadiusX)
                            return kItemDisclosure;
                        }
                    return kItemClosedMenu;
                    }
                }

            // open menu item
            if (!menuIsOpen)
                return kItemNone;

            if (isScrollbar)
                {
                var scrollbarHit = menuScrollbar.pointInScrollbar(pointX, pointY);
                if (scrollbarHit != UI_Scrollbar.scrollbarParts.none)
                    return kItemScrollbar;
                }

            var radiusX = getRadiusX(true);
            var radiusY = getRadiusY(false);
            var radiusLocX = getCenterX(true);
            double lowerMarginY, upperMarginY;

            // Arrow boxes span the open column's width and the strip of 2 * closedRadiusY reserved
            // above getBoundsPosY or below getBoundsNegY.
            if (isArrowUp)
                {
                lowerMarginY = getBoundsPosY() + radiusY;
                var radiusUpperY = lowerMarginY - radiusY;
                var radiusLowerY = lowerMarginY + radiusY;
                if (pointX >= (radiusLocX - radiusX) && pointX <= (radiusLocX + radiusX) &&
                    pointY >= radiusUpperY && pointY <= radiusLowerY)
                    {
                    return kItemArrowUp;
                    }
                }
            if (isArrowDown)
                {
                upperMarginY = getBoundsNegY() - radiusY;
                var radiusUpperY = upperMarginY - radiusY;
                var radiusLowerY = upperMarginY + radiusY;
                if (pointX >= (radiusLocX - radiusX) && pointX <= (radiusLocX + radiusX) &&
                    pointY >= radiusUpperY && pointY <= radiusLowerY)
                    {
                    return kItemArrowDown;
                    }
                }

            for (var a = 0; a < numMenuItems; ++a)
                {
                if (menuItems[a].pointInside(pointX, pointY, true))
                    return a;
                }

            if ((pointX >= (radiusLocX - radiusX)) && (pointX <= (radiusLocX + radiusX)) &&
                pointY >= (visibleLocY - visibleRadiusY) && pointY <= (visibleLocY + visibleRadiusY))
                {
                return kItemOpenMenu;
                }

            return kItemNone;
            }


        /// <summary>
        /// If the item's rendered box crosses the raw clamp bounds, this eases to the offset that
        /// puts that edge on the bound; otherwise nothing changes. Example: centerY 0, an item at
        /// -50 with radius 10 and boundsMaxY 100 target an offset of 100 - 10 - 0 + 50 = 140,
        /// clamped to the actual limits.
        /// </summary>
        public void scrollItemIntoView(int menuItemIndex)
            {
            var menuItem = menuItems[menuItemIndex];
            var locY = menuItem.getRenderCenterY();
            var radiusY = menuItem.getRenderRadiusY(true);
            if ((locY + radiusY) > boundsMaxY)
                {
                autoScrollOffset = computeScrollOffset(menuItem.centerY, boundsMaxY - radiusY, true);
                autoScrollOn = true;
                }
            else if ((locY - radiusY) < boundsMinY)
                {
                autoScrollOffset = computeScrollOffset(menuItem.centerY, boundsMinY + radiusY, true);
                autoScrollOn = true;
                }
            }


        /// <summary>
        /// Ends the wait for input on every item control except the one at exceptThis; kItemNone
        /// ends them all.
        /// </summary>
        public void deativateConfig(int exceptThis)
            {
            for (var a = 0; a < numMenuItems; ++a)
                {
                var theItem = menuItems[a];
                if (a == exceptThis || theItem.theControl == null || !theItem.theControl.isAwaitingInput)
                    continue;
                theItem.theControl.isAwaitingInput = false;
                }
            }


        /// <summary>
        /// Requests a relayout on the next processFrame.
        /// </summary>
        public void touch()
            {
            touched = true;
            }


        /// <summary>
        /// Resets the open width so updateOpenWidth rebuilds it from the items on a later frame
        /// while the menu is open, and moves the scrollbar at once.
        /// </summary>
        public void recomputeOpenWidth()
            {
            openRadiusX = 0.0;
            setScrollbarBounds();
            }
        }
    }
