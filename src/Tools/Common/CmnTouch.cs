/*
 * Tracks one press, from a mouse button, pen or finger, and decides whether it counts as a quick
 * touch or a long touch. processTouchPress starts the press, and setLocation and processTime then
 * update its position and age. Both can cancel the quick or long status: the quick status ends
 * after 0.35 s or when the pointer leaves a box around the start point, and the long status is
 * granted after 1 s if the pointer has stayed within a smaller box. setScreenSize sizes both boxes
 * from the screen.
 */
namespace Tools.Common
{
	/// <summary>
	/// One slot in the touch pool. index is fixed at construction, and the other fields are reset
	/// or overwritten on each press.
	/// </summary>
	internal class CmnTouch
	{
		// Mouse buttons, pen and finger touch are all handled as touches of different types.

		public enum CmnTouchType {
			left,
			right,
			middle,
			extra1,
			extra2,
			other,
			touch
		};

		/// <summary>
		/// Bit flags of distinct powers of two, so several modifiers can be combined with OR in the
		/// modifiers field and tested with AND.
		/// </summary>
		public const int			kModNone				=	0;
		public const int			kModShift				=	1;
		public const int			kModControl				=	2;
		public const int			kModAlt					=	4;
		public const int			kModCommand				=	8;
		public const int			kModCapsLock			=	16;

		/// <summary>
		/// identifier -1 marks a slot that has not been pressed since construction or reset. A
		/// release keeps the identifier.
		/// </summary>
		public CmnTouchType			touchType;
		public int					index;
		public int					identifier;
		public int					numTaps;
		public double				screenCurLocX;
		public double				screenCurLocY;
		public double				screenStartLocX;
		public double				screenStartLocY;
		public double				appCurLocX;
		public double				appCurLocY;
		public double				appStartLocX;
		public double				appStartLocY;
		public double				timeElapsed;
		public bool					isActive;
		public bool					isQuickTouch;
		public bool					isLongTouch;
		public int					modifiers;

		/// <summary>
		/// These are half-widths of square boxes around the start point, in screen units.
		/// canBeLongTouch stays true only while a long touch can still be granted.
		/// </summary>
		private double				maxJiggleQuick;
		private double				maxJiggleLong;
		private bool				canBeLongTouch;

		//
		//
		//

		public						CmnTouch				(
			int							index)
		{
			this.index												=	index;
			identifier												=	-1;
			touchType												=	CmnTouchType.left;
			numTaps													=	0;
			screenCurLocX											=	0.0;
			screenCurLocY											=	0.0;
			screenStartLocX											=	0.0;
			screenStartLocY											=	0.0;
			appCurLocX												=	0.0;
			appCurLocY												=	0.0;
			appStartLocX											=	0.0;
			appStartLocY											=	0.0;
			timeElapsed												=	0.0;
			isActive												=	false;
			isQuickTouch											=	false;
			isLongTouch												=	false;
			canBeLongTouch											=	false;
			modifiers												=	kModNone;
			// Defaults that apply until setScreenSize is called.
			maxJiggleQuick											=	40.0;
			maxJiggleLong											=	16.0;
			return;
		}

		public void					reset					()
		{
			identifier												=	-1;
			touchType												=	CmnTouchType.left;
			numTaps													=	0;
			screenCurLocX											=	0.0;
			screenCurLocY											=	0.0;
			screenStartLocX											=	0.0;
			screenStartLocY											=	0.0;
			appCurLocX												=	0.0;
			appCurLocY												=	0.0;
			appStartLocX											=	0.0;
			appStartLocY											=	0.0;
			timeElapsed												=	0.0;
			isActive												=	false;
			isQuickTouch											=	false;
			isLongTouch												=	false;
			canBeLongTouch											=	false;
			modifiers												=	kModNone;
		}

		public void					copyTouch				(
			CmnTouch					target)
		{
			identifier												=	target.identifier;
			touchType												=	target.touchType;
			numTaps													=	target.numTaps;
			screenCurLocX											=	target.screenCurLocX;
			screenCurLocY											=	target.screenCurLocY;
			screenStartLocX											=	target.screenStartLocX;
			screenStartLocY											=	target.screenStartLocY;
			appCurLocX												=	target.appCurLocX;
			appCurLocY												=	target.appCurLocY;
			appStartLocX											=	target.appStartLocX;
			appStartLocY											=	target.appStartLocY;
			timeElapsed												=	target.timeElapsed;
			isActive												=	target.isActive;
			isQuickTouch											=	target.isQuickTouch;
			isLongTouch												=	target.isLongTouch;
			canBeLongTouch											=	target.canBeLongTouch;
			modifiers												=	target.modifiers;
			return;
		}

		public void					processTouchPress		(
			int							identifier,
			double						screenLocX,
			double						screenLocY,
			CmnTouchType				touchType,
			int							numTaps,
			int							modifiers)
		{
			this.identifier											=	identifier;
			this.touchType											=	touchType;
			this.numTaps											=	numTaps;
			this.modifiers											=	modifiers;
			screenCurLocX											=	screenLocX;
			screenCurLocY											=	screenLocY;
			screenStartLocX											=	screenCurLocX;
			screenStartLocY											=	screenCurLocY;
			timeElapsed												=	0.0;
			isQuickTouch											=	true;
			isLongTouch												=	false;
			canBeLongTouch											=	true;
			isActive												=	true;
		}

		/// <summary>
		/// Only isActive is cleared. The location, time and quick or long flags stay readable after
		/// release, so a caller can check whether the press ended as a quick touch.
		/// </summary>
		public void					processTouchRelease		()
		{
			isActive												=	false;
		}

		public void					processTime				(
			double						elapsedTime)
		{
			if (isActive == false) {
				return;
			}

			timeElapsed												+=	elapsedTime;

			if (isQuickTouch == true) {
				// A press held longer than 0.35 s stops being a quick touch, even if it never
				// moved.
				if (timeElapsed > 0.350) {
					isQuickTouch									=	false;
				}
			}
			if (canBeLongTouch == true) {
				// Once granted, canBeLongTouch is cleared, so later movement in setLocation no
				// longer cancels isLongTouch.
				if (timeElapsed >= 1.0) {
					canBeLongTouch									=	false;
					isLongTouch										=	true;
				}
			}
		}

		public void					setLocation				(
			double						screenLocX,
			double						screenLocY)
		{
			screenCurLocX											=	screenLocX;
			screenCurLocY											=	screenLocY;

			// The current location is stored even when inactive, but the jiggle checks apply only
			// during a press.
			if (isActive == false) {
				return;
			}

			// If the drag has taken us too far, we are no longer a quick-touch or a long-touch.

			double						distX;
			double						distY;

			distX													=	screenCurLocX - screenStartLocX;
			distY													=	screenCurLocY - screenStartLocY;

			if (isQuickTouch == true) {
				// The test is per axis, so the allowed area is a square. For example, with a limit
				// of 30, a move of (25, 25) keeps the quick touch, but (31, 0) ends it.
				if ((distX>maxJiggleQuick)||(distX<(-maxJiggleQuick))||(distY>maxJiggleQuick)||(distY<(-maxJiggleQuick))) {
					isQuickTouch									=	false;
				}
			}
			// Leaving the smaller box before the 1 s mark stops the long touch for the rest of
			// this press.
			if (canBeLongTouch == true) {
				if ((distX>maxJiggleLong)||(distX<(-maxJiggleLong))||(distY>maxJiggleLong)||(distY<(-maxJiggleLong))) {
					canBeLongTouch									=	false;
					isLongTouch										=	false;
				}
			}
		}

		public void					setScreenSize			(
			double						screenSizeX,
			double						screenSizeY)
		{
			// The allowed jiggle is relative to the smaller screen dimension; the long-touch
			// is more stringent than the quick-touch.

			maxJiggleQuick											=	((screenSizeX<screenSizeY) ? screenSizeX : screenSizeY)/30.0;
			// For example, a 1200 x 900 screen gives 900 / 30 = 30 for the quick touch and 12 for
			// the long touch.
			maxJiggleLong											=	maxJiggleQuick*0.4;
		}
	}
}
