using Tools;
using Tools.Common;
using Tools.Platform;
using Rendering.Core;
using Rendering.Model;
using Rendering.Shapes;
using App.Core;

namespace App.UI
{
    //- Notes:
    //- This is used to display brief messages, such as Error Messages, Tooltips, and Queries.
    //- The message pane is justified to its view. If no views are open, it is aligned to the screen. 
    //- The message pane is movable by touch-drag, bounded within its view or screen.

    class UI_Message
    {
        public const int kMaxUserControls = 4;


        //- class globals


        private static bool classIsInitialized = false;
        private static bool classIsPrepared = false;


        //- instance globals


        public AppCore owner;
        public bool active;

        private double screenRadiusX;
        private double screenRadiusY;
        private double msgRadiusX;
        private double msgRadiusY;
        private double msgUserRadiusY;
        private double msgPicRadiusX;
        public bool centeredControls;
        private double msgLocX;
        private double msgLocY;
        public bool autoLocalize;

        private double lastTouchX;                                                      //- previous touch or swipe processed
        private double lastTouchY;
        private int touchIndex;                                                       //- this is the current tracked touch, or -1 if none

        private CmnSwipe userSwipe;							                        //- reference object for deceleration processing

        private UI_Control textTitle;
        private UI_Control textMessage;
        private UI_Control iconDismiss;
        private UI_Control iconConfirm;
        private UI_Control iconCancel;
        private UI_Control[] userControls;
        private int numUserControls;

        private string stringMessage, stringTitle;
        private string[] stringControls;


        //- pic


        private MdlModel modelPic;
        private bool isPic;


        //- refreshNeeded


        private bool needsRefresh;


        //- public methods


        //-	instance management ---------------------------------------------------------


        public UI_Message(AppCore owner)
        {
            classInit();

            this.owner = owner;							                      
            active = false;
            centeredControls = false;
            autoLocalize = false;
            needsRefresh = false;
            screenRadiusX = 1.0;
            screenRadiusY = 1.0;
            msgRadiusX = 0.4;
            msgRadiusY = 0.2;
            msgUserRadiusY = 0.0;
            msgPicRadiusX = 0.0;
            msgLocX = 0.0;
            msgLocY = 0.0;
            lastTouchX = 0.0;
            lastTouchY = 0.0;
            touchIndex = -1;
            userSwipe = null;


            //- content items

            textTitle = new UI_Control(owner, UI_Control.ControlTypes.staticText);
            textTitle.labelCentered = true;

            textMessage = new UI_Control(owner, UI_Control.ControlTypes.staticText);
            textMessage.labelCentered = true;

            iconDismiss = new UI_Control(owner, "[APP_DATA]\\ui", "icon-dismiss.png");
            iconDismiss.command = AppCmds.CmdTypes.messageDismiss;
            iconDismiss.hasBackground = true;

            iconConfirm = new UI_Control(owner, "[APP_DATA]\\ui", "icon-checkmark.png");
            iconConfirm.command = AppCmds.CmdTypes.messageConfirm;
            iconConfirm.hasBackground = true;

            iconCancel = new UI_Control(owner, "[APP_DATA]\\ui", "icon-x-mark.png");
            iconCancel.command = AppCmds.CmdTypes.messageDismiss;
            iconCancel.hasBackground = true;
            
            userControls = new UI_Control[kMaxUserControls];
            numUserControls = 0;

            stringMessage = "";
            stringTitle = "";
            stringControls = new string[kMaxUserControls];

            for (int o = 0; o < kMaxUserControls; o++)
            {
                userControls[o] = null;
                stringControls[o] = "";
            }


            //- Pic content (need defaults for when styleguide is unavailable)

            isPic = false;
            modelPic = new MdlModel();
            // The picture is a unit square drawn with no culling and no depth write. The camera
            // scale in renderFrame sizes it.
            int gID1 = modelPic.addShape(new ShapeRect(1.0, 1.0, 1.0), 0, -1);
            int matID = modelPic.addNewMaterial();						  
            modelPic.groupArray[gID1].materialIndex = matID;						      
            MdlMaterial thisMaterial = modelPic.materialArray[matID];
            thisMaterial.culling = MdlMaterial.MdlCullType.noCull;
            thisMaterial.suppressDepth = true;
            modelPic.setReadyState();
        }


        void setUserControl(UI_Control userControl)
        {
            if (userControl == null) { return; }

            //-  match any option control to System Options

            if (userControl.commandFloat != AppCmds.ValuesFloat.none)
            {
                // Bit 1 of the float status disables the control. For checkbox commands, bit 0
                // sets the highlight and bit 1 disables.
                userControl.setValue(owner.getValuef(userControl.commandFloat));
                int fStatus = owner.getValuefStatus(userControl.commandFloat);
                userControl.isDisabled = (fStatus & 2) != 0;
            }
            else if (userControl.commandInt != AppCmds.ValuesInt.none)
            {
                userControl.setValue(owner.getValuei(userControl.commandInt));
            }
            else if (userControl.command != AppCmds.CmdTypes.none)
            {
                if (userControl.controlType == UI_Control.ControlTypes.checkbox)
                {
                    //- match any option control to System Options

                    int cStatus = owner.getCommandStatus(userControl.command);
                    userControl.isHighlighted = (cStatus & 1) != 0;
                    userControl.isDisabled = (cStatus & 2) != 0;
                }
            }
        }


        public static void classInit()
        {
            // This is idempotent. classStartup reports false until classInit has run.
            if (classIsInitialized) { return; }

            classIsInitialized = true;
        }


        public static bool classStartup()
        {
            if (!classIsInitialized) { return false; }
            if (classIsPrepared) { return true; }

            classIsPrepared = true;
            return classIsPrepared;
        }


        public static void classDispose()
        {
            if (!classIsInitialized) { return; }

            //- this is only safe to use after thread pool exits!
            classIsInitialized = false;
            classIsPrepared = false;
        }


        public void dispose()
        {
            if (userSwipe != null) { userSwipe = null; }

            if (textTitle != null) { textTitle.dispose(); textTitle = null; }
            if (textMessage != null) { textMessage.dispose(); textMessage = null; }
            if (iconDismiss != null) { iconDismiss.dispose(); iconDismiss = null; }
            if (iconConfirm != null) { iconConfirm.dispose(); iconConfirm = null; }
            if (iconCancel != null) { iconCancel.dispose(); iconCancel = null; }
            
            // Only the first numUserControls slots hold controls. The rest stay null.
            for (int s = 0; s < numUserControls; s++)
            {
                userControls[s].dispose();
                userControls[s] = null;
            }

            //- pic content

            if (modelPic != null) { modelPic.dispose(); modelPic = null; }
            isPic = false;
        }


        public void setOwner(AppCore appInstance)
        {
            owner = appInstance;

            textTitle.setOwner(owner);
            textMessage.setOwner(owner);

            iconDismiss.setOwner(owner);
            iconConfirm.setOwner(owner);
            iconCancel.setOwner(owner);

            for (int a = 0; a < numUserControls; a++)
            {
                userControls[a].setOwner(owner);
            }
        }


        //-	bounds management -----------------------------------------------------------


        //- set position of our UI elements 

        public void setBounds(double screenRadiusX, double screenRadiusY, bool clampToScreen)
        {
            double d;                                                 //- device scale
            double r;                                                 //- control radius
            double hr;                                                //- control horizontal radius
            double dm;                                                //- device margin
            double marginTop;                                         //- margin of move up
            double marginBottom;                                      //- margin of move down
            double marginRight;                                       //- margin of move right
            double minX;                                              //- default x offset / global min x
            double minY;                                              //- default y offset / global min y
            double frameRadiusX;                                      //- half of frame width
            double maxX;                                              //- max x
            double frameRadiusY;                                      //- half of frame height
            double maxY;                                              //- max y
            double rtlSign;                                           //- right-to-left sizing

            bool tEnabled = !textTitle.isHidden;
            bool iEnabled = !iconConfirm.isHidden;
            this.screenRadiusX = screenRadiusX;
            this.screenRadiusY = screenRadiusY;

            //- margin, icon, text, and message pane sizes grow in tablets 
            //- scale to min dimension so it doesn't affect screens with UI loaded on the short side

            d = screenRadiusX < screenRadiusY ? screenRadiusX : screenRadiusY;                    //- device scale
            r = d * 0.065;
            hr = d * 0.12;
            // rtlSign is -1 for right-to-left text, which mirrors every horizontal offset that is
            // multiplied by it.
            rtlSign = AppCore.localizer.rightToLeft ? -1.0 : 1.0;

            //- msg area is 2 icons wide by 1 icon high, or per controls,

            if (textMessage.modelLabel != null && !textMessage.modelLabel.textIsEmpty())
            {
                double sc = r * 1.0;                                                              //- messages are sized the same as other text

                msgRadiusX = sc * textMessage.modelLabel.getRadiusX() + hr;
                msgRadiusY = sc * textMessage.modelLabel.getRadiusY() + hr;
            }
            else
            {
                // With no message text the pane falls back to a minimum size. With d = 1.0 this is
                // 0.25 wide and (0.185 x 0.25) = 0.04625 high, as half-sizes.
                msgRadiusX = r * 2.0 + hr;
                msgRadiusY = (r + hr) * 0.25;
            }

            //- content off baseline has more height

            if (tEnabled) { msgRadiusY += r * 0.5; }
            if (iEnabled) { msgRadiusY += r * 0.5; }

            dm = r * 0.65;                                                //- margin between controls

            //- set control sizes

            msgUserRadiusY = 0.0;
            for (int a = 0; a < numUserControls; a++)
            {
                msgUserRadiusY += hr;
                userControls[a].renderRadius = r;
                userControls[a].touchRadius = hr;
                userControls[a].horzRadius = d * 0.5;

                //- menus are rendered on the upper center axis

                double cr = (userControls[a].controlType == UI_Control.ControlTypes.menu ? r * 6.0 : userControls[a].getFullRadiusX(false)) + hr;

                if (cr > msgRadiusX) { msgRadiusX = cr; }
                // msgUserRadiusY adds hr per control plus half of dm for every control after the
                // first. Three controls with d = 1.0 give 3 x 0.12 + 2 x 0.021125 = 0.40225.
                if (a != 0) { msgUserRadiusY += dm / 2.0; }                               //- margin between all but first and last controls
            }
            

            //- pic region is set off-left and dictates message width (leave extra room for 1/2 radius of text margin)

            msgPicRadiusX = isPic ? hr * 2.5 : 0.0;
            // A picture is hr x 2.5 across (0.3 when d = 1.0). If the pane is shorter than that,
            // its height is raised to match, so the picture fits vertically.
            if (msgRadiusY + msgUserRadiusY < msgPicRadiusX) { msgRadiusY = msgPicRadiusX - msgUserRadiusY; }


            //- Allow users to drag message

            if (active && msgLocX == 0.0 && msgLocY == 0.0)      //- can't drag it if it calls us back on every update
            {
                
                //- first set loc the same as default center motion

                minX = d * 0.5 + hr + r;
                minY = hr * 2.0 + r * 2.0;

                if (msgRadiusX + msgPicRadiusX > minX) { minX = msgRadiusX + msgPicRadiusX; }
                if (msgRadiusY + msgUserRadiusY > minY) { minY = msgRadiusY + msgUserRadiusY; }

                double om = r + hr;

                // With radii 1.6 by 1.0 and no title, minX is 0.685 and om is 0.185. That gives
                // msgLocX = -0.73 and msgLocY = 1.0 - 0.37 - 0.185 = 0.445, which puts the pane
                // toward the top-left.
                msgLocX = minX + om - screenRadiusX;
                msgLocY = screenRadiusY - minY - om - (tEnabled ? r : 0.0);
            }


            //- clamp movement visibility on screen

            marginTop = tEnabled || !iEnabled ? r : 0.0;                   //- margin of move up
            marginBottom = iEnabled ? r : 0.0;                             //- margin of move down
            marginRight = !iEnabled ? r : 0.0;                             //- margin of move right
            frameRadiusX = msgRadiusX + msgPicRadiusX;                     //- half of frame width
            frameRadiusY = msgRadiusY + msgUserRadiusY;                    //- half of frame height
            // When clampToScreen is false, only the pane centre is kept on screen. Drags and
            // localization pass false, so the pane can partly leave the edge.
            minX = -screenRadiusX + (clampToScreen ? frameRadiusX : 0.0);  //- global min x
            maxX = screenRadiusX - (clampToScreen ? frameRadiusX + marginRight : 0.0); //- global max x
            minY = -screenRadiusY + (clampToScreen ? frameRadiusY + marginBottom : 0.0); //- global min y
            maxY = screenRadiusY - (clampToScreen ? frameRadiusY + marginTop : 0.0); //- global max y

            if (msgLocX > maxX) { msgLocX = maxX; }
            else if (msgLocX < minX) { msgLocX = minX; }

            if (msgLocY > maxY) { msgLocY = maxY; }
            else if (msgLocY < minY) { msgLocY = minY; }


            //- user controls

            for (int a = 0; a < numUserControls; a++)
            {
                userControls[a].locX = msgLocX + msgPicRadiusX;
                // The controls start at the bottom of the content area and are lifted by one extra
                // hr when query icons occupy the bottom edge.
                userControls[a].locY = msgLocY - msgRadiusY - msgUserRadiusY + hr + (iEnabled ? hr : r);

                //- checkboxes are right justified in space reserved for most controls

                if (userControls[a].controlType == UI_Control.ControlTypes.checkbox)
                {
                userControls[a].locX -= (userControls[a].getFullRadiusX(false) - userControls[a].renderRadius) * rtlSign;
                }

                // The stacking is reversed, so control 0 sits highest. Each step is 2hr + dm,
                // which is 0.28225 when d = 1.0.
                userControls[a].locY += (hr * 2.0 + dm) * (numUserControls - 1 - a);

                //- menus are rendered from center

                if (userControls[a].controlType == UI_Control.ControlTypes.menu)
                {
                    userControls[a].setMenuDimensions(screenRadiusX, screenRadiusY, 6.0);
                }

                //- checkbox labels are right-aligned so they right-justify in the space reserved for most controls

                if (userControls[a].controlType == UI_Control.ControlTypes.checkbox)
                {
                    userControls[a].labelOnLeft = AppCore.localizer.rightToLeft;
                }

                //- right-justify controls for better display

                if (!centeredControls)
                {
                    double controlRadiusX = userControls[a].controlType == UI_Control.ControlTypes.menu ? r * 6.0 : userControls[a].getFullRadiusX(false);
                    // Right-justify by shifting left by the unused width. A menu counts as r x 6
                    // wide because it is drawn from its centre.
                    double ox = msgRadiusX - hr - controlRadiusX;

                    userControls[a].locX -= ox * rtlSign;
                }
            }


            //- top of message

            textTitle.renderRadius = r;
            textTitle.touchRadius = 0.0;
            textTitle.locX = msgLocX + msgPicRadiusX;
            textTitle.locY = msgLocY + msgUserRadiusY + msgRadiusY;


            //- message

            textMessage.renderRadius = r;
            textMessage.touchRadius = 0.0;
            textMessage.locX = msgLocX + msgPicRadiusX;
            textMessage.locY = msgLocY + msgUserRadiusY;

            if (tEnabled && !iEnabled) { textMessage.locY -= r * 0.5; }
            else if (iEnabled && !tEnabled) { textMessage.locY += r * 0.5; }


            //- right icon

            iconDismiss.renderRadius = r;
            iconDismiss.touchRadius = hr;
            iconDismiss.locX = msgLocX + msgRadiusX + msgPicRadiusX;
            iconDismiss.locY = msgLocY + msgRadiusY + msgUserRadiusY;


            //- left icon(s)   (use extra on pc and uwp for better view)

            bool has3ButtonStyle = (MySystem.platform == MySystem.platforms.pc || MySystem.platform == MySystem.platforms.uwp);

            iconConfirm.renderRadius = r;
            iconConfirm.touchRadius = hr;
            // On pc and uwp, confirm sits three hr in from the right edge and cancel sits one hr
            // in; on other platforms the two swap places. Both mirror for right-to-left.
            iconConfirm.locX = msgLocX + (msgRadiusX + msgPicRadiusX - hr * (has3ButtonStyle ? 3.0 : 1.0)) * rtlSign;
            iconConfirm.locY = msgLocY - msgRadiusY - msgUserRadiusY;

            iconCancel.renderRadius = r;
            iconCancel.touchRadius = hr;
            iconCancel.locX = msgLocX + (msgRadiusX + msgPicRadiusX - hr * (has3ButtonStyle ? 1.0 : 3.0)) * rtlSign;
            iconCancel.locY = msgLocY - msgRadiusY - msgUserRadiusY;
        }
        public void setBounds(double screenRadiusX, double screenRadiusY)
        {
            setBounds(screenRadiusX, screenRadiusY, true);
        }


        //-	message management ----------------------------------------------------------


        public void setMessage(string message, string title, UI_Control[] customControls, int numControls, int textureIndex)
        {
            // A texture index of -999 marks a query: it shows confirm and cancel in place of
            // dismiss, and it never counts as a picture because it is below zero.
            bool isQuery = textureIndex == -999;

            // Any index of zero or more shows a picture. -1 clears the picture and keeps the plain
            // message layout.
            isPic = textureIndex >= 0;

            double sz = isPic ? -7.0 : -8.0;                             //- smaller messages look better wrapped with margin designed for icon

            // The previous custom controls are disposed here, so this pane owns any controls it is
            // given. A caller must not pass the same instances again or use them after the next
            // message replaces them.
            for (int a = 0; a < numUserControls; a++)
            {
                userControls[a].dispose();
                userControls[a] = null;
            }
            // numControls must be between 0 and kMaxUserControls, and customControls must hold at
            // least that many entries. customControls may be null only when numControls is 0.
            for (int a = 0; a < numControls; a++)
            {
                userControls[a] = customControls[a];
                userControls[a].hasBackground = true;
                setUserControl(userControls[a]);
            }
            numUserControls = numControls;

            stringMessage = message == null ? "" : message;
            stringTitle = title == null ? "" : title;

            // The raw label text is kept so setLanguage can translate from the untranslated source
            // each time, instead of translating an already translated string.
            for (int a = 0; a < numUserControls; a++)
            {
                stringControls[a] = userControls[a].modelLabel == null ? "" : userControls[a].modelLabel.textString;
            }

            textTitle.setLabel(title);
            // A null or empty title hides the title bar. setBounds then drops the extra height and
            // the drag margin that the title would use.
            textTitle.isHidden = (title == null || title.Length == 0);
            textMessage.setLabel(message, sz);
            iconDismiss.isHidden = isQuery;
            iconConfirm.isHidden = !isQuery;
            iconCancel.isHidden = !isQuery;


            //- choose a pic

            modelPic.materialArray[0].setTexture(MdlMaterial.MdlMapType.diffuse, textureIndex);


            //- localize if needed

            setLanguage();


            //- enable message

            active = true;
            needsRefresh = true;

            // Bounds are recomputed last because the label sizes, the hidden states and isPic all
            // feed the layout. Setting active first lets setBounds place the pane at its default
            // corner when msgLocX and msgLocY are both zero.
            setBounds(screenRadiusX, screenRadiusY);
        }
        public void setMessage(string message, string title, int textureIndex)
        {
            setMessage(message, title, null, 0, textureIndex);
        }
        public void setMessage(string message, string title)
        {
            setMessage(message, title, null, 0, -1);
        }
        public void setMessage(string message)
        {
            setMessage(message, null, null, 0, -1);
        }
        public void setQuery(string message, string title, UI_Control[] customControls, int numControls)
        {
            setMessage(message, title, customControls, numControls, -999);
        }


        public void close()
        {
            if (userSwipe != null) { userSwipe = null; }

            //- clean usage pointers for on-demand content before thread can exit

            if (isPic)
            {
                modelPic.materialArray[0].setTexture(MdlMaterial.MdlMapType.diffuse, -1);
                isPic = false;
            }

            active = false;
        }


        //-	full screen property --------------------------------------------------------


        public UI_Control getFocusAction()
        {
            if (!active) { return null; }

            // Enter goes to the first custom control when it can act; otherwise it goes to confirm
            // for a query, or to dismiss.
            if (numUserControls != 0 && !userControls[0].isHidden && !userControls[0].isDisabled) { return userControls[0]; }
            if (!iconConfirm.isHidden) { return iconConfirm; }

            return iconDismiss;
        }
        public UI_Control getFocusCancel()
        {
            if (!active) { return null; }

            // Escape maps to cancel for a query and to dismiss otherwise, since both send the
            // dismiss command.
            if (!iconCancel.isHidden) { return iconCancel; }

            return iconDismiss;
        }


        public bool hasFocus()
        {
            if (!active) { return false; }

            if (iconDismiss.focusAction && !iconDismiss.isHidden) { return true; }
            if (iconConfirm.focusAction && !iconConfirm.isHidden) { return true; }
            if (iconCancel.focusAction && !iconCancel.isHidden) { return true; }

            if (numUserControls != 0)
            {
                for (int s = 0; s < numUserControls; s++)
                {
                    if (userControls[s].focusAction && !userControls[s].isHidden) { return true; }
                }
            }

            return false;
        }
        //- per-frame actions ----------------------------------------------------------


        public void processFrame(CoreRender renderEngine, CmnTouches touches)
        {
            //- no need for responders if we are closed

            if (!active) { return; }


            //- update

            iconDismiss.processFrame(renderEngine, touches);
            iconConfirm.processFrame(renderEngine, touches);
            iconCancel.processFrame(renderEngine, touches);

            for (int a = 0; a < numUserControls; a++)
            {
                userControls[a].processFrame(renderEngine, touches);


                //- enforce option controls

                if (userControls[a].commandFloat != AppCmds.ValuesFloat.none)
                {
                    setUserControl(userControls[a]);
                }


                //- forward delayed refresh requests

                if (userControls[a].refreshNeeded()) { needsRefresh = true; }
            }


            //- forward delayed refresh requests

            if (iconDismiss.refreshNeeded() || iconConfirm.refreshNeeded() || iconCancel.refreshNeeded()) { needsRefresh = true; }


            //- drag and snap

            if (touchIndex >= 0)
            {
                // touchIndex indexes the shared touch list. It stays valid only between a press on
                // this pane and the release of that same touch.
                CmnTouch thisTouch = touches.touches[touchIndex];

                // A zero clockSpeed passes zero time to the swipe, which avoids dividing by zero.
                if (userSwipe != null) { userSwipe.swipeProcess(thisTouch.appCurLocX, thisTouch.appCurLocY, renderEngine.clockSpeed == 0.0 ? 0.0 : renderEngine.elapsedTime / renderEngine.clockSpeed); }

                double delta_tx = thisTouch.appCurLocX - lastTouchX;
                double delta_ty = thisTouch.appCurLocY - lastTouchY;

                if (delta_tx != 0.0 || delta_ty != 0.0)
                {
                    msgLocX += delta_tx;
                    msgLocY += delta_ty;
                    lastTouchX = thisTouch.appCurLocX;
                    lastTouchY = thisTouch.appCurLocY;

                    //- _tob motion could change our size on same frame, so push 1 frame of update

                    setBounds(screenRadiusX, screenRadiusY, false);

                    needsRefresh = true;
                }
            }
            else if (userSwipe != null)
            {
                // Without a tracked touch, the pane coasts on the last swipe velocity. Each frame
                // multiplies the velocity by elapsedPow94, so the motion decays toward zero.
                msgLocX += userSwipe.swipeVelocityX * renderEngine.elapsedTime;
                msgLocY += userSwipe.swipeVelocityY * renderEngine.elapsedTime;
                userSwipe.swipeVelocityX *= renderEngine.elapsedPow94;     //- x% retention / sec
                userSwipe.swipeVelocityY *= renderEngine.elapsedPow94;
                
                //- _tob motion could change our size on same frame, so push 1 frame of update

                setBounds(screenRadiusX, screenRadiusY, false);
            }
        }


        public bool processTouchPress(CmnTouch theTouch)
        {
            //- no need for responders if we are closed

            if (!active) { return false; }


            //- check targeted content first

            for (int a = 0; a < numUserControls; a++)
            {
                if (userControls[a].processTouchPress(theTouch)) { return true; }
            }

            if (iconDismiss.processTouchPress(theTouch)) { return true; }
            if (iconConfirm.processTouchPress(theTouch)) { return true; }
            if (iconCancel.processTouchPress(theTouch)) { return true; }


            //- check our background bounds second

            bool onMain = false;

            // Only one drag is tracked at a time. A second finger can still hit the title, and it
            // then replaces the tracked touch.
            if (touchIndex < 0)
            {
                double mx = msgRadiusX + msgPicRadiusX;
                if (theTouch.appCurLocX < msgLocX + mx && theTouch.appCurLocX > msgLocX - mx)
                {
                    double my = msgRadiusY + msgUserRadiusY;
                    if (theTouch.appCurLocY < msgLocY + my && theTouch.appCurLocY > msgLocY - my)
                    {
                        onMain = true;
                    }
                }
            }


            //- check title bounds

            bool onTitle = false;

            if (!textTitle.isHidden)
            {
                double mx = textTitle.getFullRadiusX(false);
                if (theTouch.appCurLocX < textTitle.locX + mx && theTouch.appCurLocX > textTitle.locX - mx)
                {
                    double my = textTitle.renderRadius;
                    if (theTouch.appCurLocY < textTitle.locY + my && theTouch.appCurLocY > textTitle.locY - my)
                    {
                        onTitle = true;
                    }
                }
            }


            //- hits anywhere in our bounds sets dragging motion, otherwise is ignored

            if (onMain || onTitle)
            {
                lastTouchX = theTouch.appCurLocX;
                lastTouchY = theTouch.appCurLocY;
                touchIndex = theTouch.index;

                if (userSwipe != null) { userSwipe.swipeBegin(theTouch.appCurLocX, theTouch.appCurLocY); }

                return true;
            }


            //- close popup menu if touches anywhere else

            for (int a = 0; a < numUserControls; a++)
            {
                if (userControls[a].controlType == UI_Control.ControlTypes.menu && userControls[a].popupMenu.menuIsOpen)
                {
                    userControls[a].closePopup();
                    needsRefresh = true;
                }
            }


            //- didn't process

            return false;
        }
        public void processTouchRelease(CmnTouch theTouch)
        {
            iconDismiss.processTouchRelease(theTouch);
            iconConfirm.processTouchRelease(theTouch);
            iconCancel.processTouchRelease(theTouch);
            
            bool touched = false;

            for (int s = 0; s < numUserControls; s++)
            {
                if (userControls[s].processTouchRelease(theTouch)) { touched = true; }
            }


            //- if something changed, match any option control to System Options

            if (touched)
            {
                for (int s = 0; s < numUserControls; s++)
                {
                    setUserControl(userControls[s]);

                    //- forward delayed refresh requests

                    if (userControls[s] != null && userControls[s].refreshNeeded()) { needsRefresh = true; }
                }
            }


            //- forward delayed refresh requests

            if (iconDismiss.refreshNeeded() || iconConfirm.refreshNeeded() || iconCancel.refreshNeeded()) { needsRefresh = true; }


            //- end our bounds tracking if applicable

            if (theTouch.index == touchIndex)
            {
                touchIndex = -1;
                if (userSwipe != null) { userSwipe.swipeEnd(); }
            }
        }


        public bool processMouseWheel(double wheelDeltaY, double touchX, double touchY, bool modifier)
        {
            if (!active) { return false; }

            for (int a = 0; a < numUserControls; a++)
            {
                if (userControls[a].processMouseWheel(wheelDeltaY, touchX, touchY, modifier)) { return true; }
            }

            return false;
        }


        //- rendering ------------------------------------------------------------------


        public void renderFrame(CoreRender renderEngine)
        {
            //- no need for responders if we are closed

            if (!active) { return; }

            CoreCamera theCamera = renderEngine.activeCamera;
            double rx, ry;
            double rr;
            float[] fColor;

            // Depth testing is off so the pane draws over everything already on screen. It is set
            // back to closerOrEqual at the end, so an early return added after this point would
            // leave it off.
            renderEngine.setDepthTestMode(CoreRender.CoreDepthTest.disabled);


            //- bkgrnd frame

            rx = msgRadiusX + msgPicRadiusX;
            ry = msgRadiusY + msgUserRadiusY;

            double minRadius = rx < ry ? rx : ry;
            // The corner radius is relative to the smaller half-size, so corners stay about half
            // an icon radius in size whatever the pane's shape.
            rr = 0.5 * iconDismiss.renderRadius / minRadius;

            fColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, 0);
            UI_Control.renderRoundRect(msgLocX, msgLocY, rx, ry, rr, rr, fColor);

            fColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore, 0);
            UI_Control.renderRoundFrame(msgLocX, msgLocY, rx, ry, rr, rr, fColor);


            //- title bar

            if (!textTitle.isHidden)
            {
                rx = textTitle.getFullRadiusX(false);
                ry = textTitle.renderRadius;
                rr = 1.0;

                fColor = UI_Control.getColorUI(UI_Control.UI_Colors.back, 0);
                UI_Control.renderRoundRect(textTitle.locX, textTitle.locY, rx, ry, rr, rr, fColor);
                fColor = UI_Control.getColorUI(UI_Control.UI_Colors.fore, 0);
                UI_Control.renderRoundFrame(textTitle.locX, textTitle.locY, rx, ry, rr, rr, fColor);
            }


            //- pic


            if (isPic)
            {
                // The camera is pushed and popped so the picture's location and scale do not leak
                // into the text and icons drawn after it.
                theCamera.push();                                                //- above title bar

                // The picture is centred on the left edge of the message area, inside the space
                // msgPicRadiusX adds to the frame.
                theCamera.setLoc(msgLocX - msgRadiusX, msgLocY, 0.0);
                theCamera.setScale(msgPicRadiusX * 0.9);
                modelPic.render(renderEngine);
                theCamera.pop();
            }


            //- text items

            textTitle.renderFrame(renderEngine);
            textMessage.renderFrame(renderEngine);
            iconDismiss.renderFrame(renderEngine);
            iconConfirm.renderFrame(renderEngine);
            iconCancel.renderFrame(renderEngine);


            //- user controls

            for (int a = numUserControls - 1; a >= 0; a--)                       //- render in reverse order (menu above others)
            {
                userControls[a].renderFrame(renderEngine);
            }


            renderEngine.setDepthTestMode(CoreRender.CoreDepthTest.closerOrEqual);
        }


        //- dynamic update management --------------------------------------------------


        public bool refreshNeeded()
        {
            // Reading the flag clears it, so each request is reported only once.
            bool needed = needsRefresh;
            needsRefresh = false;

            return needed;
        }


        //- focus ----------------------------------------------------------------------


        public UI_Control closestControl(UI_Control target, UI_Control closestSoFar, int direction)
        {
            UI_Control test = closestSoFar;

            test = target.closestControl(test, iconDismiss, direction);
            test = target.closestControl(test, iconConfirm, direction);
            test = target.closestControl(test, iconCancel, direction);

            // Candidates are checked icons first, then controls from last to first. When two are
            // equally close, which one wins depends on target.closestControl.
            for (int a = numUserControls - 1; a >= 0; a--)
            {
                test = target.closestControl(test, userControls[a], direction);
            }

            return test;
        }


        //- group management -----------------------------------------------------------


        //- adjust view for text size based on language

        public void setLanguage()
        {
            // This does nothing unless autoLocalize is set. Empty source strings are never passed
            // to the translator, which keeps their labels as they are.
            if (!autoLocalize) { return; }

            double sz = isPic ? -7.0 : -8.0;                             //- smaller messages look better wrapped with margin designed for icon

            //- must respect no-localization zero strings

            if (textTitle != null && stringTitle.Length != 0) { textTitle.setLabel(AppCore.localizer.translate(stringTitle)); }
            if (textMessage != null && stringMessage.Length != 0) { textMessage.setLabel(AppCore.localizer.translate(stringMessage), sz); }

            for (int a = numUserControls - 1; a >= 0; a--)
            {
                if (stringControls[a].Length != 0) { userControls[a].setLabel(AppCore.localizer.translate(stringControls[a])); }
            }

            // The translated text can change the label widths, so the layout is rebuilt with the
            // relaxed clamp to keep the current position.
            setBounds(screenRadiusX, screenRadiusY, false);
        }
    }
}
