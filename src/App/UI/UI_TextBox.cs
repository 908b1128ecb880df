/*
 * Implements a scrollable, framed text panel whose text is clipped to the box through the engine's
 * stencil. Text set through setText, setTextViaFile, setTextViaMyString or replace is kept in
 * boxText, where insertLinks wraps plain web-address runs in link style tags. The MdlText model is
 * built or refilled lazily by makeTextModel during renderFrame, which also recomputes wrapping and
 * scroll range through updateDimensions. processTouchPress, processFrame and processTouchRelease
 * form one touch cycle: the press picks the scrollbar, a swipe or a link; each frame advances
 * momentum, rubber-banding and link highlighting; the release flings the text or opens or reports
 * the tapped link. refreshNeeded tells the caller when another frame should be drawn.
 */
using System;

using OpenTK.Graphics.OpenGL;

using Tools.Common;
using Tools.Platform;
using Rendering.Core;
using Rendering.Model;
using Rendering.Platform;

namespace App.UI {
	class UI_TextBox {
		/// <summary>
		/// Shared by all boxes; it is read at construction and again before every scrollbar access.
		/// </summary>
		public static bool useScrollbar=true;

		/// <summary>
		/// Style numbers as text; link tracking splices one of these into a link's style tag to
		/// switch it between link and highlight style.
		/// </summary>
		private static string kLinkTextNormal=kMatIndexLink.ToString();
		private static string kLinkTextHilite=kMatIndexLinkHilite.ToString();
		/// <summary>
		/// Style (material) slots 0..4; styleIsDefault and the colour code assume exactly these
		/// five.
		/// </summary>
		public const int kMatIndexNormal=0;
		public const int kMatIndexLink=1;
		public const int kMatIndexLinkHilite=2;
		public const int kMatIndexCustom1=3;
		public const int kMatIndexCustom2=4;

		/// <summary>
		/// classStartup only succeeds once classInit has set classIsInitialized; classDispose
		/// clears both flags so the cycle can run again.
		/// </summary>
		private static bool classIsInitialized=false;
		private static bool classIsPrepared=false;
		/// <summary>
		/// Shared by all boxes; classSetLanguage creates it on demand, so a language can be set
		/// even before classInit.
		/// </summary>
		protected static CmnLocalize localizer=null;

		public static void classSetLanguage(string languageCode,string regionCode) {
			if(localizer==null) localizer=new CmnLocalize(null);
			localizer.setLanguage(languageCode,regionCode);
		}

		/// <summary>
		/// Runs once until classDispose. It defaults the language to en-US only if classSetLanguage
		/// has not already made a localizer.
		/// </summary>
		public static void classInit() {
			if(classIsInitialized) return;
			classIsInitialized=true;
			if(localizer==null) classSetLanguage("en","US");
		}
		/// <summary>
		/// Returns false until classInit has run; after that it marks the class prepared and
		/// returns true on every call.
		/// </summary>
		public static bool classStartup() {
			if(!classIsInitialized) return false;
			if(classIsPrepared) return true;
			classIsPrepared=true;
			return classIsPrepared;
		}
		public static void classDispose() {
			if(!classIsInitialized) return;
			if(localizer!=null) {
				localizer.dispose();
				localizer=null;
			}
			classIsInitialized=false;
			classIsPrepared=false;
		}

		public string userData=null;

		/// <summary>
		/// locX/locY is the box centre and boxRadiusX/Y its half-size. touchRadius minus
		/// renderRadius is the extra touch margin on every side, and renderRadius/2 is the
		/// scrollbar width.
		/// </summary>
		public double renderRadius=1.0;
		public double touchRadius=1.0;
		public double boxRadiusX=1.0;
		public double boxRadiusY=1.0;
		public double boxMarginX=0.0;
		public double boxMarginY=0.0;
		public double fontSize=1.0;
		public double locX=0,locY=0;

		/// <summary>
		/// Regions reported by pointInside; trackSection keeps the one hit at press so processFrame
		/// can tell whether the touch is still over it.
		/// </summary>
		public enum sections {
			none=0,
			text,scrollUp,scrollDown,scrollbar
		} public sections trackSection=sections.none;
		/// <summary>
		/// fullRadius is the text's half height in box units. scrollRadius is how far that exceeds
		/// boxRadiusY. scrollOffset normally stays within -scrollRadius..scrollRadius, and
		/// -scrollRadius shows the top.
		/// </summary>
		public double fullRadius=0;
		public double scrollRadius=0;
		public double scrollOffset=0;
		public bool trackingTouch=false;
		public bool trackingIsGood=false;

		protected string linkText=null;
		protected string boxText=null;
		protected MdlText textModel=null;
		private bool[] styleIsDefault;

		/// <summary>
		/// Seconds the scroll-position indicator stays visible after a touch or wheel; it fades out
		/// over the last second.
		/// </summary>
		private const double kScrollPosTime=3;
		private UI_Scrollbar menuScrollbar;
		private double scrollPosTime=0;
		private double scrollVelocity=0;
		/// <summary>
		/// Target offset for page up/down; while autoScrollOn is set, processFrame steers
		/// scrollVelocity toward it.
		/// </summary>
		private double autoScrollOffset=0;
		private bool autoScrollOn=false;
		private CmnSwipe userSwipe;
		/// <summary>
		/// Index into CmnTouches of the touch being tracked, or -1 when there is none.
		/// </summary>
		private int touchIndex=-1;
		private bool trackingGood=false;
		/// <summary>
		/// trackingLink is set while a pressed touch is on a link. trackingGood says whether the
		/// link is currently highlighted because the touch is still over it.
		/// </summary>
		private bool trackingLink=false;
		private bool isScrollbar=false;
		private bool needsRefresh=false;
		/// <summary>
		/// Start and end of the pressed link's style run in the model text. The end is exclusive,
		/// as the Substring in processTouchRelease uses it.
		/// </summary>
		private int[] trackingRange=new int[2];

		public UI_TextBox() {
			classInit();
			userData=null;
			renderRadius=1.0;
			touchRadius=1.0;
			boxRadiusX=1.0;
			boxRadiusY=1.0;
			boxMarginX=0.0;
			boxMarginY=0.0;
			fontSize=1.0;
			locX=0;locY=0;
			trackSection=sections.none;
			fullRadius=0;
			scrollRadius=0;
			scrollOffset=0;
			trackingTouch=false;
			trackingIsGood=false;
			// The scrollbar exists only if useScrollbar is set when the box is constructed.
			menuScrollbar=useScrollbar ? new UI_Scrollbar(true) : null;
			linkText=null;
			boxText=null;
			textModel=null;
			// All five styles start as theme-driven defaults until setStyleColor receives an
			// explicit colour.
			styleIsDefault=new bool[5];
			for(int i=0;i<=4;i++) styleIsDefault[i]=true;
			scrollPosTime=0;
			scrollVelocity=0;
			autoScrollOffset=0;
			autoScrollOn=false;
			userSwipe=new CmnSwipe();
			touchIndex=-1;
			trackingGood=false;
			trackingLink=false;
			isScrollbar=false;
			needsRefresh=false;
		}

		public void dispose() {
			if(textModel!=null) {
				textModel.dispose();
				textModel=null;
			}
			if(boxText!=null) boxText=null;
			if(menuScrollbar!=null) {
				menuScrollbar.dispose();
				menuScrollbar=null;
			}
			if(userSwipe!=null) userSwipe=null;
			if(styleIsDefault!=null) styleIsDefault=null;
		}

		/// <summary>
		/// Builds the model once from boxText, with depth test and culling off for all five style
		/// materials, then sizes it. Later calls only refill a model whose text was emptied by a
		/// text setter; this is how text changes reach the model lazily. textModel is assigned
		/// before the loop because setStyleColor calls back into this method, and the nested call
		/// must find an existing model.
		/// </summary>
		private void makeTextModel() {
			if(textModel==null) {
				textModel=new MdlText(boxText);
				textModel.alignToEdge=true;
				for(int i=0;i<=4;i++) {
					MdlMaterial theMat=textModel.getStyleMat(i,true);
					theMat.suppressDepth=true;
					theMat.culling=MdlMaterial.MdlCullType.noCull;
					setStyleColor(i,null);
				}
				textModel.setReadyState();
				updateDimensions();
			} else if(textModel.textIsEmpty() && boxText!=null && boxText.Length>0) {
				textModel.setText(boxText);
				updateDimensions();
			}
		}
		private int getStyleIndex(int charIndex) {
			int i=charIndex;
			while(i>0 && boxText[i]!='\uFFF1') i--;
			if(i<2) return 0;
			int j=i-1;
			while(j>0 && boxText[j]!='\uFFF0') j--;
			if(boxText[j]!='\uFFF0') return 0;
			string styleStr=boxText.Substring(j+1,i-j-1);
			int styleIndex=-1;
			if(!int.TryParse(styleStr,out styleIndex)) return 0;
			return styleIndex;
		}
		/// <summary>
		/// True when some visible character is neither supported by MdlTextFont nor a tag marker;
		/// characters at or below space are ignored.
		/// </summary>
		protected bool requiresCustomImage() {
			if(boxText==null) return false;
			int k=boxText.Length;
			if(k==0) return false;
			for(int i=0;i<k;i++) {
				char theChar=boxText[i];
				int theIndex=MdlTextFont.getCharIndex(theChar);
				if(theChar <= ' ') continue;
				if(MdlTextFont.isSupported(theChar,theIndex)) continue;
				if(theChar=='\uFFF0') continue;
				if(theChar=='\uFFF1') continue;
				return true;
			}
			return false;
		}
		private void insertLinks() {
			if(boxText==null) return;
			if(requiresCustomImage()) return;
			string[] linkTerms={"www",".com",".org",".ru/",null};
			int searchIndex=0;
			int k=boxText.Length;
			// The null entry ends the term list.
			for(int i=0;linkTerms[i]!=null;i++) {
				int j=searchIndex;
				while(j>=0) {
					// A miss sets j to -1, and continue then ends the while loop.
					j=boxText.IndexOf(linkTerms[i],j,k-j);
					if(j<0) continue;
					bool isPlain=(getStyleIndex(j)==0);
					int urlStart=j;
					int urlEnd=j;
					if(isPlain) {
						// Grows the hit outward to the nearest whitespace or quote on each side;
						// the final increment makes urlEnd exclusive.
						while(urlStart>0 && !char.IsWhiteSpace(boxText[urlStart-1])
						&& boxText[urlStart-1]!='\"' && boxText[urlStart-1]!='\'') urlStart--;
						while(urlEnd<k-1 && !char.IsWhiteSpace(boxText[urlEnd+1])
						&& boxText[urlEnd+1]!='\"' && boxText[urlEnd+1]!='\'') urlEnd++;
						urlEnd++;
					}
					// A run enclosed in a matching bracket pair drops both brackets, so they stay
					// outside the link.
					if(isPlain && (
					(boxText[urlStart]=='(' && boxText[urlEnd-1]==')')
					|| (boxText[urlStart]=='[' && boxText[urlEnd-1]==']')
					|| (boxText[urlStart]=='<' && boxText[urlEnd-1]=='>')
					|| (boxText[urlStart]=='{' && boxText[urlEnd-1]=='}')
					|| (boxText[urlStart]=='«' && boxText[urlEnd-1]=='»')
					|| (boxText[urlStart]=='‹' && boxText[urlEnd-1]=='›')
					)) {
						urlStart++;
						urlEnd--;
					}
					if(isPlain) {
						// The closing tag goes in first so urlStart still points at the right
						// place for the second insert.
						boxText=boxText.Insert(urlEnd,MdlText.makeTagString(kMatIndexNormal));
						boxText=boxText.Insert(urlStart,MdlText.makeTagString(kMatIndexLink));
						// Skips the term plus the six tag characters just inserted. k tracks the
						// new length so later IndexOf counts stay in range.
						j+=linkTerms[i].Length+6;
						k+=6;
					} else j+=linkTerms[i].Length;
				}
			}
		}

		/// <summary>
		/// Rewraps the text to the width left after margins and the scrollbar strip, then derives
		/// the scroll range. Example: boxRadiusY 2 and a text half height of 5 at fontSize 1 with
		/// no margin give fullRadius 5 and scrollRadius 3, so the offset runs from -3 (top) to 3.
		/// When the range changes, the view jumps back to the top.
		/// </summary>
		public void updateDimensions() {
			double barWidth=renderRadius/2.0;
			// A model whose text was emptied and not yet refilled is skipped, since its size would
			// describe empty text.
			bool textIsWaiting=(textModel!=null && textModel.textIsEmpty() 
				&& boxText!=null && boxText.Length>0);
			if(textModel!=null && textIsWaiting==false) {
				textModel.setMaxLineWidth((boxRadiusX-boxMarginX-barWidth)*2/fontSize);
				double scrollRadiusPrior=scrollRadius;
				fullRadius=textModel.getRadiusY()*fontSize+boxMarginY;
				scrollRadius=fullRadius-boxRadiusY;
				isScrollbar=useScrollbar;
				if(scrollRadius<=0) {
					scrollRadius=0;
					isScrollbar=false;
				}
				if(scrollRadiusPrior!=scrollRadius) {
					scrollOffset=-scrollRadius;
					autoScrollOffset=scrollOffset;
					if(isScrollbar==false							//	when it appears
					&& (scrollRadius!=0 || scrollOffset!=0)) {		//	then it should be visible for a while
						scrollPosTime=kScrollPosTime;
					}
				}
			}
			if(useScrollbar) {
				menuScrollbar.setBounds(
					locX+boxRadiusX-barWidth,locY,	//	floats to the right edge
					barWidth,boxRadiusY,							//	and spans height of text box
					(touchRadius-renderRadius)*0.5		//	inflates touch area too
				);
				// Keeps the scrollbar's thumb and range in step with the values just computed.
				menuScrollbar.setScrollOffset(scrollOffset);
				menuScrollbar.setScrollRange(-scrollRadius,scrollRadius);
			}
		}

		public bool textIsNull() {
			return boxText==null;
		}
		public bool textIsEmpty() {
			return boxText==null || boxText.Length==0;
		}
		/// <summary>
		/// True for null, empty or whitespace-only text.
		/// </summary>
		public bool textIsVoid() {
			if(boxText==null || boxText.Length==0) return true;
			int k=boxText.Length;
			for(int i=0;i<k;i++) {
				if(char.IsWhiteSpace(boxText[i])) continue;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The scrollbar is tested first, so its strip wins over the text area it overlaps. The
		/// text test inflates the box by touchRadius-renderRadius on each side: with boxRadiusX 4,
		/// touchRadius 1.5 and renderRadius 1, x from -4.5 to 4.5 counts.
		/// </summary>
		public sections pointInside(double pointX,double pointY) {
			if(useScrollbar 
			&& menuScrollbar.pointInScrollbar(pointX,pointY)!=UI_Scrollbar.scrollbarParts.none) {
				return sections.scrollbar;
			}
			double x=pointX-locX;
			double y=pointY-locY;
			double r=touchRadius-renderRadius;
			if(x<boxRadiusX+r && x>-(boxRadiusX+r) && y<boxRadiusY+r && y>-(boxRadiusY+r)) {
				return sections.text;
			}
			return sections.none;
		}

		/// <summary>
		/// Reads and clears the flag, so each redraw request is reported once.
		/// </summary>
		public bool refreshNeeded() {
			bool needs=needsRefresh;
			needsRefresh=false;
			return needs;
		}

		/// <summary>
		/// A null colour marks the style as default and picks the theme colour. The two custom
		/// styles choose a dark pair on a dark foreground (all channels at most 0.5) and a light
		/// pair otherwise. A non-null colour marks the style as fixed, so renderFrame stops
		/// overwriting it.
		/// </summary>
		public void setStyleColor(int styleIndex,float[] RGBA) {
			if(styleIndex<=4) styleIsDefault[styleIndex]=(RGBA==null);
			if(RGBA==null) {
				if(styleIndex==0) {					//	kMatIndexNormal
					RGBA=UI_Control.getColorUI(UI_Control.UI_Colors.fore,0);
				} else if(styleIndex==1) {			//	kMatIndexLink
					RGBA=UI_Control.getColorUI(UI_Control.UI_Colors.link,0);
				} else if(styleIndex==2) {			//	kMatIndexLinkHilite
					RGBA=UI_Control.getColorUI(UI_Control.UI_Colors.link,1);
				} else if(styleIndex==3) {			//	kMatIndexCustom1
					RGBA=UI_Control.getColorUI(UI_Control.UI_Colors.fore,0);
					if(RGBA[0]<=0.5 && RGBA[1]<=0.5 && RGBA[2]<=0.5) {
						RGBA=new float[]{0.45f,0.25f,0.0f,1.0f};
					} else {
						RGBA=new float[]{1.0f,1.0f,0.5f,1.0f};
					}
				} else if(styleIndex==4) {			//	kMatIndexCustom2
					RGBA=UI_Control.getColorUI(UI_Control.UI_Colors.fore,0);
					if(RGBA[0]<=0.5 && RGBA[1]<=0.5 && RGBA[2]<=0.5) {
						RGBA=new float[]{0.25f,0.45f,0.0f,1.0f};
					} else {
						RGBA=new float[]{1.0f,0.8f,0.4f,1.0f};
					}			
				} else {
					RGBA=new float[]{1.0f,1.0f,1.0f,1.0f};
				}
			}
			// Creates the model if needed, so a colour can be set before any text.
			makeTextModel();
			MdlMaterial textMat=textModel.getStyleMat(styleIndex,true);
			textMat.materialDiffuse[0]=RGBA[0];
			textMat.materialDiffuse[1]=RGBA[1];
			textMat.materialDiffuse[2]=RGBA[2];
			textMat.materialAlpha=RGBA[3];
		}
		/// <summary>
		/// Unchanged text returns early, so an existing model keeps its state. Otherwise the
		/// model's text is emptied rather than replaced; makeTextModel refills it and recomputes
		/// dimensions on the next render.
		/// </summary>
		public void setText(string theText) {
			if(boxText==null && theText==null) return;
			if(boxText!=null && theText!=null && boxText.Equals(theText)) return;
			string oldText=boxText;
			boxText=theText;
			insertLinks();
			if(textModel!=null && boxText!=oldText) textModel.setText((string)null);
		}
		/// <summary>
		/// Flushes the builder first so theString holds all appended text, then takes it like
		/// setText but without the unchanged-text check.
		/// </summary>
		public void setTextViaMyString(MyString dataFile) {
			dataFile.builderFlush();
			boxText=dataFile.theString;
			insertLinks();
			if(textModel!=null) textModel.setText((string)null);
		}
		/// <summary>
		/// Two null names clear the text, and a failed load puts an error message in the box. For
		/// localized files, the file goes to the shared localizer and its entry named TEXT is used.
		/// If a target other than en-US gives blank text or the key itself, the English entry is
		/// read by switching the localizer to en-US and back.
		/// </summary>
		public void setTextViaFile(string pathName,string fileName,bool localized) {
			if(pathName==null && fileName==null) {
				setText(null);
				return;
			}
			MyFile theFile=new MyFile(pathName,fileName);
			theFile.loadTextFromFile();
			if(theFile.fileText==null) {
				if(pathName==null) {
					boxText="Error loading \""+fileName+"\".";
				} else {
					boxText="Error loading \""+pathName+fileName+"\".";
				}
			} else if(localized) {
				if(localizer==null) classSetLanguage("en","US");
				MyString ourData=new MyString();
				ourData.theString=theFile.fileText;
				localizer.setDataFile(ourData);
				ourData=null;
				boxText=localizer.translate("TEXT");
				if(!localizer.targetIsEN_US) {
					if(textIsVoid() || boxText.Equals("TEXT")) {
						string locCode=localizer.targetLanguage;
						string regCode=localizer.targetRegion;
						localizer.setLanguage("en","US");
						boxText=localizer.translate("TEXT");
						localizer.setLanguage(locCode,regCode);
					}
				}
				// Detaches the file from the shared localizer once the text is taken.
				localizer.setDataFile(null);
			} else {
				boxText=theFile.fileText;
			}
			insertLinks();
			theFile.dispose();
			theFile=null;
			if(textModel!=null) textModel.setText((string)null);
		}
		/// <summary>
		/// Unlike setText, this refreshes an existing model at once and does not run insertLinks on
		/// the result.
		/// </summary>
		public void replace(string oldText,string newText) {
			if(boxText==null || boxText.Length==0) return;
			if(!boxText.Contains(oldText)) return;
			boxText=boxText.Replace(oldText,newText);
			if(textModel!=null) {
				textModel.setText(boxText);
				updateDimensions();
			}
		}
		/// <summary>
		/// Also stops any page animation, so it does not pull the view away from the top.
		/// </summary>
		public void scrollToTop() {
			scrollOffset=-scrollRadius;
			autoScrollOffset=0;
			autoScrollOn=false;
		}

		public bool disabled=false;

		/// <summary>
		/// Sets a page target one box height, less two lines, away, clamped to the scroll range.
		/// Example: boxRadiusY 3 and fontSize 0.5 give a page of 5. A held page button
		/// (initialTouch false) only retargets while scrollVelocity in that direction is below
		/// 6*fontSize.
		/// </summary>
		private void pageUpDown(bool pageUp,bool initialTouch) {
			double menuVelocity=this.fontSize*6;
			if(initialTouch || (pageUp && scrollVelocity>-menuVelocity) ||
			(!pageUp && scrollVelocity<menuVelocity)) {
				double boxHeight=this.boxRadiusY*2-this.fontSize*2.0;
				autoScrollOffset=scrollOffset+(pageUp ? -boxHeight : boxHeight);
				if(autoScrollOffset<-scrollRadius) autoScrollOffset=-scrollRadius;
				else if(autoScrollOffset>scrollRadius) autoScrollOffset=scrollRadius;
				autoScrollOn=true;
			}
		}

		/// <summary>
		/// Draws the shadow, background, clipped text, indicator or scrollbar, then the frame, in
		/// that order. The background is drawn in stencil creation mode, so it also defines where
		/// text may draw. It is narrowed by the scrollbar width, so its right edge lands at
		/// locX+boxRadiusX-2*barWidth.
		/// </summary>
		public void renderFrame(CoreRender renderEngine,float alpha) {
			CoreCamera ourCam=renderEngine.activeCamera;
			// A disabled box draws at a third of the given alpha.
			float effectAlpha=alpha*(disabled ? 0.333333f : 1.0f);
			makeTextModel();

			double barWidth=isScrollbar ? this.renderRadius/2.0 : 0.0;
			double shadowRadius=this.renderRadius*0.2,shadowOffset=shadowRadius*0.25;
			CmnRender2D.renderShadow(renderEngine,locX,locY,boxRadiusX,boxRadiusY,shadowRadius,shadowOffset,-shadowOffset,0.35*effectAlpha,false);

			bool useStencil=true;
			if(useStencil) {
				renderEngine.setStencilMode(CoreRender.CoreStencil.reset);				
				renderEngine.setStencilMode(CoreRender.CoreStencil.creation);
			}
			float[] theColor=UI_Control.getColorUI(UI_Control.UI_Colors.back,0);
			UI_Control.renderRect(locX-barWidth,locY,boxRadiusX-barWidth,boxRadiusY,theColor,effectAlpha);
			if(useStencil) {
				renderEngine.setStencilMode(CoreRender.CoreStencil.disabled);
			}
			// Without text or a model only the shadow and background are drawn.
			if(boxText==null || textModel==null) {
				if(useStencil) {
					renderEngine.setStencilMode(CoreRender.CoreStencil.disabled);
				}
				return;
			}
			// Styles still marked default are recoloured from the theme every frame, so theme
			// changes apply. The custom styles get RGB only, keeping their earlier alpha.
			if(styleIsDefault[kMatIndexNormal]) {
				theColor=UI_Control.getColorUI(UI_Control.UI_Colors.fore,0);
				MdlMaterial textMat=textModel.getStyleMat(kMatIndexNormal,false);
				textMat.materialDiffuse[0]=theColor[0];
				textMat.materialDiffuse[1]=theColor[1];
				textMat.materialDiffuse[2]=theColor[2];
				textMat.materialAlpha=theColor[3];
			}
			if(styleIsDefault[kMatIndexLink]) {
				theColor=UI_Control.getColorUI(UI_Control.UI_Colors.link,0);
				MdlMaterial textMat=textModel.getStyleMat(kMatIndexLink,false);
				textMat.materialDiffuse[0]=theColor[0];
				textMat.materialDiffuse[1]=theColor[1];
				textMat.materialDiffuse[2]=theColor[2];
				textMat.materialAlpha=theColor[3];
			}
			if(styleIsDefault[kMatIndexLinkHilite]) {
				theColor=UI_Control.getColorUI(UI_Control.UI_Colors.link,1);
				MdlMaterial textMat=textModel.getStyleMat(kMatIndexLinkHilite,false);
				textMat.materialDiffuse[0]=theColor[0];
				textMat.materialDiffuse[1]=theColor[1];
				textMat.materialDiffuse[2]=theColor[2];
				textMat.materialAlpha=theColor[3];
			}
			if(styleIsDefault[kMatIndexCustom1]) {
				theColor=UI_Control.getColorUI(UI_Control.UI_Colors.fore,0);
				MdlMaterial textMat=textModel.getStyleMat(kMatIndexCustom1,false);
				if(theColor[0]<=0.5 && theColor[1]<=0.5 && theColor[2]<=0.5) {
					textMat.materialDiffuse[0]=0.45f;
					textMat.materialDiffuse[1]=0.25f;
					textMat.materialDiffuse[2]=0.0f;
				} else {
					textMat.materialDiffuse[0]=1.0f;
					textMat.materialDiffuse[1]=1.0f;
					textMat.materialDiffuse[2]=0.5f;
				}
			}
			if(styleIsDefault[kMatIndexCustom2]) {
				theColor=UI_Control.getColorUI(UI_Control.UI_Colors.fore,0);
				MdlMaterial textMat=textModel.getStyleMat(kMatIndexCustom2,false);
				if(theColor[0]<=0.5 && theColor[1]<=0.5 && theColor[2]<=0.5) {
					textMat.materialDiffuse[0]=0.25f;
					textMat.materialDiffuse[1]=0.45f;
					textMat.materialDiffuse[2]=0.0f;
				} else {
					textMat.materialDiffuse[0]=1.0f;
					textMat.materialDiffuse[1]=0.8f;
					textMat.materialDiffuse[2]=0.4f;
				}
			}
			// The camera moves to the text origin shifted by scrollOffset and scales by fontSize,
			// so the model works in font units while the stencil clips it to the background.
			ourCam.push();
				ourCam.setLoc(locX-barWidth,locY+scrollOffset,0);
				ourCam.setScale(fontSize);
			if(useStencil) {
				renderEngine.setStencilMode(CoreRender.CoreStencil.renderInside);
			}
			textModel.render(renderEngine,effectAlpha);
			if(useStencil) {
				renderEngine.setStencilMode(CoreRender.CoreStencil.disabled);
			}
			ourCam.pop();

			// Without a scrollbar, a thin indicator shows the visible part while scrollPosTime
			// runs. Its height is boxRadiusY/fullRadius of the visible half height: with
			// boxRadiusY 2 and fullRadius 5 that is 0.8. When the view is pulled past an end, the
			// clamps below shrink it by half the overshoot and shift it to stay inside the box.
			if(scrollPosTime!=0 && !isScrollbar) {	//	then there is no scrollbar
				double drawRatio=this.boxRadiusY/this.fullRadius;
				double posWidth=renderRadius*0.125;
				double posHeight=(fullRadius-scrollRadius)*drawRatio;
				double posX=locX+boxRadiusX-posWidth;
				double posY=locY-this.scrollOffset*drawRatio;
				double posTop=locY-boxRadiusY,posBottom=locY+boxRadiusY;
				double theDist=posY-posHeight-posTop;
				if(theDist<0) {
					posHeight+=theDist/2.0;
					posY-=theDist/2.0;
				}
				theDist=posY+posHeight-posBottom;
				if(theDist>0) {
					posHeight-=theDist/2.0;
					posY-=theDist/2.0;
				}

				theColor=UI_Control.getColorUI(UI_Control.UI_Colors.thumb,0);
				float colorAlpha=theColor[3];
				// Fades out over the final second of scrollPosTime.
				theColor[3]=(float)(((scrollPosTime<1.0) ? scrollPosTime : 1.0)
					*effectAlpha*colorAlpha);
				CmnRender2D.renderRect(renderEngine,posX,posY,posWidth,posHeight,theColor);
				theColor[3]=colorAlpha;
			}

			if(isScrollbar) {
				menuScrollbar.disabled=this.disabled;
				menuScrollbar.renderFrame(renderEngine,alpha);
			}

			theColor=UI_Control.getColorUI(UI_Control.UI_Colors.fore,0);
			UI_Control.renderRoundFrame(locX,locY,boxRadiusX,boxRadiusY,0,0,theColor,effectAlpha);
		}

		/// <summary>
		/// Per-frame update: counts down the indicator timer, steers page animation, applies
		/// momentum and rubber-banding, handles the scrollbar, updates link highlighting and
		/// applies an active swipe. theTouch is looked up through the touchIndex stored by
		/// processTouchPress.
		/// </summary>
		public void processFrame(CoreRender renderEngine,CmnTouches touches) {
			CmnTouch theTouch=(touchIndex<0 ? null : touches.touches[touchIndex]);
			if(trackingTouch) {
				scrollPosTime=kScrollPosTime;
			} else if(scrollPosTime!=0) {
				scrollPosTime-=renderEngine.elapsedTime;
				if(scrollPosTime<0) scrollPosTime=0;
				if(!isScrollbar) needsRefresh=true;
			}
			// Velocity is eight times the remaining distance, so motion slows near the target;
			// steering stops once within three quarters of a line.
			if(autoScrollOn) {
				double delta=autoScrollOffset-scrollOffset;
				scrollVelocity=delta*8;
				double maxDelta=fontSize*0.75;
				if(delta<=maxDelta && delta>=-maxDelta) autoScrollOn=false;
			}
			double minScroll=-scrollRadius;
			double maxScroll= scrollRadius;
			// Momentum runs only while no swipe is active. Velocity decays by elapsedPow95 each
			// frame and snaps to zero when tiny. An offset beyond either end is eased back by
			// 1-elapsedPow90 of the gap per frame and snapped once within 0.00001.
			if(!userSwipe.swipeIsTracking && (scrollVelocity!=0 || scrollOffset<minScroll || scrollOffset>maxScroll)) {
				needsRefresh=true;
				scrollOffset+=scrollVelocity*renderEngine.elapsedTime;
				scrollVelocity*=renderEngine.elapsedPow95;
				if(scrollVelocity<0.00001 && scrollVelocity>-0.00001) scrollVelocity=0;
				if(scrollOffset<minScroll) {
					scrollOffset+=(minScroll-scrollOffset)*(1.0-renderEngine.elapsedPow90);
					if(minScroll-scrollOffset<0.00001) scrollOffset=minScroll;
				} else if(scrollOffset>maxScroll) {
					scrollOffset+=(maxScroll-scrollOffset)*(1.0-renderEngine.elapsedPow90);
					if(scrollOffset-maxScroll<0.00001) scrollOffset=maxScroll;
				}
				if(useScrollbar) {
					menuScrollbar.disabled=this.disabled;
					menuScrollbar.setScrollOffset(scrollOffset);
				}
			}
			if(useScrollbar) {
				UI_Scrollbar.scrollbarParts whichButton=menuScrollbar.processFrame(touches);
				if(menuScrollbar.refreshNeeded()) needsRefresh=true;
				// Held arrow buttons add speed scaled by elapsed60ths, so acceleration does not
				// depend on frame rate; dragging the thumb sets the offset directly.
				if(whichButton==UI_Scrollbar.scrollbarParts.scrollUp) {
					this.scrollVelocity-=this.fontSize*1.25*renderEngine.elapsed60ths;	
				} else if(whichButton==UI_Scrollbar.scrollbarParts.scrollDown) {
					this.scrollVelocity+=this.fontSize*1.25*renderEngine.elapsed60ths;	
				} else if(whichButton==UI_Scrollbar.scrollbarParts.pageUp) {
					pageUpDown(true,false);
				} else if(whichButton==UI_Scrollbar.scrollbarParts.pageDown) {
					pageUpDown(false,false);
				} else if(whichButton==UI_Scrollbar.scrollbarParts.thumb) {
					scrollOffset=menuScrollbar.getScrollOffset();
				}
			}
			// A pressed link stays tracked only while the touch is a quick touch, and the
			// highlight follows whether it is still over the same style run. Each switch rewrites
			// the single character two positions before the run start, which is the style number
			// inside its tag.
			if(trackingLink) {
				bool wasHilite=trackingGood;
				if(!theTouch.isQuickTouch) {
					trackingLink=false;
					trackingGood=false;
				} else {
					// The touch position is taken relative to the box, with the scroll removed and
					// divided by fontSize, to match the model's font units set up in renderFrame.
					double touchTextX=theTouch.appCurLocX-this.locX;
					double touchTextY=theTouch.appCurLocY-this.locY-scrollOffset;
					touchTextX/=fontSize;
					touchTextY/=fontSize;
					int tapPos=this.textModel.pointToChar(touchTextX,touchTextY,false);
					if(tapPos>=0 && tapPos<this.textModel.textString.Length) {
						int[] checkRange=new int[2];
						this.textModel.getStyleRun(tapPos,checkRange);
						if(checkRange[0]==trackingRange[0] && checkRange[1]==trackingRange[1]) {
							trackingGood=true;
						} else {
							trackingGood=false;
						}
					} else {
						trackingGood=false;
					}
				}
				if(wasHilite!=trackingGood) {
					this.textModel.setText(this.textModel.textString.Substring(0,trackingRange[0]-2)
						+(trackingGood ? kLinkTextHilite : kLinkTextNormal)
						+this.textModel.textString.Substring(trackingRange[0]-1,
						this.textModel.textString.Length-trackingRange[0]+1));
					needsRefresh=true;
				}
				// Once the touch is no longer quick, link tracking ends and the normal link style
				// is restored.
				if(!theTouch.isQuickTouch) {
					trackingLink=false;
					this.textModel.setText(this.textModel.textString.Substring(0,trackingRange[0]-2)
						+kLinkTextNormal+this.textModel.textString.Substring(trackingRange[0]-1,
						this.textModel.textString.Length-trackingRange[0]+1));
					needsRefresh=true;
				}
			}
			sections currentSection=sections.none;
			if(trackingTouch) currentSection=pointInside(theTouch.appCurLocX,theTouch.appCurLocY);
			// trackingIsGood stays true only while the touch is over the region it pressed.
			trackingIsGood=(trackingTouch && currentSection==trackSection);
			// During a swipe the drag delta moves the text directly, with the same ease-back past
			// either end, so dragging beyond the range is resisted.
			if(userSwipe.swipeIsTracking) {
				double oldScroll=scrollOffset;
				userSwipe.swipeProcess(theTouch.appCurLocX,theTouch.appCurLocY,
				(renderEngine.clockSpeed==0 ? 0 : renderEngine.elapsedTime/renderEngine.clockSpeed));
				scrollOffset+=userSwipe.swipeDeltaY;
				if(scrollOffset<minScroll) {
					scrollOffset+=(minScroll-scrollOffset)*(1.0-renderEngine.elapsedPow90);
				} else if(scrollOffset>maxScroll) {
					scrollOffset+=(maxScroll-scrollOffset)*(1.0-renderEngine.elapsedPow90);
				}
				if(oldScroll!=scrollOffset) needsRefresh=true;
				if(useScrollbar) menuScrollbar.setScrollOffset(scrollOffset);
			} else if(currentSection!=sections.none && trackingIsGood) {
				if(currentSection==sections.scrollUp) {
					scrollVelocity-=renderRadius*1.25*renderEngine.elapsed60ths;				
				} else if(currentSection==sections.scrollDown) {
					scrollVelocity+=renderRadius*1.25*renderEngine.elapsed60ths;				
				}
			}
		}
		/// <summary>
		/// Returns true when the touch belongs to this box. Scrollbar parts take it first, and page
		/// buttons start a page jump at once. A disabled box claims touches inside it but starts no
		/// tracking. A press on text starts a swipe; if it lands on a run of link style, that run
		/// is highlighted and tracked until release.
		/// </summary>
		public bool processTouchPress(CmnTouch theTouch) {
			autoScrollOn=false;
			if(useScrollbar) {
				menuScrollbar.disabled=this.disabled;
				UI_Scrollbar.scrollbarParts whichButton=menuScrollbar.processTouchPress(theTouch);
				if(whichButton!=UI_Scrollbar.scrollbarParts.none) {
					if(whichButton==UI_Scrollbar.scrollbarParts.pageUp) {
						pageUpDown(true,true);
					} else if(whichButton==UI_Scrollbar.scrollbarParts.pageDown) {
						pageUpDown(false,true);
					}
					return true;
				}
			}
			// The region is stored so processFrame can compare later positions against it.
			this.trackSection=pointInside(theTouch.appCurLocX,theTouch.appCurLocY);
			this.trackingIsGood=(this.trackSection!=sections.none);
			if(!this.trackingIsGood) return false;
			if(disabled) return true;
			this.touchIndex=theTouch.index;
			this.trackingTouch=true;
			scrollPosTime=kScrollPosTime;
			if(this.trackSection==sections.text) {
				this.userSwipe.swipeBegin(theTouch.appCurLocX,theTouch.appCurLocY);
			}
			bool retTouched=(this.trackSection!=sections.none);
			// Link picking requires the swipe's vertical speed to be within ±10 renderRadius.
			if(textModel!=null && userSwipe.swipeVelocityY<renderRadius*10 && userSwipe.swipeVelocityY>renderRadius*-10) {
				double touchTextX=theTouch.appCurLocX-this.locX;
				double touchTextY=theTouch.appCurLocY-this.locY-scrollOffset;
				touchTextX/=fontSize;
				touchTextY/=fontSize;
				int tapPos=this.textModel.pointToChar(touchTextX,touchTextY,false);
				if(tapPos>=0 && this.textModel.getStyleRun(tapPos,trackingRange)==kMatIndexLink) {
					this.textModel.setText(this.textModel.textString.Substring(0,trackingRange[0]-2)
						+kLinkTextHilite+this.textModel.textString.Substring(trackingRange[0]-1,
						this.textModel.textString.Length-trackingRange[0]+1));
					this.trackingLink=true;
					this.trackingGood=true;
				}
			}
			return retTouched;
		}
		public void processTouchRelease(CmnTouch theTouch) {
			this.linkText=null;
			if(useScrollbar) {
				menuScrollbar.disabled=this.disabled;
				menuScrollbar.processTouchRelease(theTouch);
			}
			if(!this.trackingTouch || theTouch.index!=touchIndex) return;
			if(this.userSwipe.swipeIsTracking) {
				this.userSwipe.swipeEnd();
				this.scrollVelocity=this.userSwipe.swipeVelocityY;
			}
			this.touchIndex=-1;
			this.trackingTouch=false;
			this.trackingIsGood=false;
			if(trackingLink) {
				trackingLink=false;
				// Only the style digit is swapped, so the string length and trackingRange stay
				// valid for the Substring below.
				this.textModel.setText(this.textModel.textString.Substring(0,trackingRange[0]-2)
					+kLinkTextNormal+this.textModel.textString.Substring(trackingRange[0]-1,
					this.textModel.textString.Length-trackingRange[0]+1));
				if(trackingGood) {
					string theLink=this.textModel.textString.Substring(trackingRange[0],
						trackingRange[1]-trackingRange[0]);
					if(theLink.Contains(".")) {
						if(!theLink.Contains(":")) theLink="http://"+theLink;
						if(theTouch.touchType==CmnTouch.CmnTouchType.right) {
							System.Windows.Forms.Clipboard.SetText(theLink);
						} else {
							MySystem.launchURL(theLink);
						}
					} else {
						this.linkText=theLink;
					}
				}
			}
		}
		/// <summary>
		/// Wheel input over the box adds velocity scaled by renderRadius, shows the indicator and
		/// cancels paging; outside the box it returns false.
		/// </summary>
		public bool processMouseWheel(double wheelDeltaY,double touchX,double touchY) {
			if(pointInside(touchX,touchY)==sections.none) return false;
			scrollVelocity+=wheelDeltaY*renderRadius*8;
			scrollPosTime=kScrollPosTime;		//	when it appears
			autoScrollOn=false;
			return true;
		}
	}
}
