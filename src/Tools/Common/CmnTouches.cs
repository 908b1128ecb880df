/*
 * Keeps a fixed pool of four touch slots and routes input to them by the platform identifier. A
 * press reuses the slot already holding that identifier, or else takes the first inactive slot. A
 * release, a move or a time step finds the slot by identifier and forwards the call to its
 * CmnTouch. Most methods return the slot index, or -1 when there is no matching or free slot.
 */
namespace Tools.Common
{
	/// <summary>
	/// Owns its CmnTouch objects. Indexes returned by its methods point into touches.
	/// </summary>
	internal class CmnTouches
	{
		/// <summary>
		/// A press that finds no matching and no inactive slot among these four is dropped, and the
		/// press call returns -1.
		/// </summary>
		public const int kMaxTouches = 4;

		public CmnTouch[]			touches;
		public double				mouseLocX;
		public double				mouseLocY;
		public double				mouseAppLocX;
		public double				mouseAppLocY;
		public int					modifiers;

		//
		//
		//

		public						CmnTouches				()
		{
			touches													=	new CmnTouch[kMaxTouches];
			for (int j=0; j<kMaxTouches; j++) {
				touches[j]											=	new CmnTouch(j);
			}
			mouseLocX												=	0.0;
			mouseLocY												=	0.0;
			mouseAppLocX											=	0.0;
			mouseAppLocY											=	0.0;
			modifiers												=	CmnTouch.kModNone;
			return;
		}

		private int					getInactiveTouch		()
		{
			for (int j=0; j<kMaxTouches; j++) {
				if (touches[j].isActive == false) {
					return (j);
				}
			}
			return (-1);
		}

		public void					reset					()
		{
			for (int j=0; j<kMaxTouches; j++) {
				touches[j].reset();
			}
		}

		/// <summary>
		/// Inactive slots are searched too, because a release keeps the identifier. So a later
		/// press with the same identifier reuses the same slot.
		/// </summary>
		public int					getTouchViaID			(
			int							identifier)
		{
			for (int j=0; j<kMaxTouches; j++) {
				if (touches[j].identifier == identifier) {
					return (j);
				}
			}
			return (-1);
		}

		public int					processTouchPress		(
			int							identifier,
			double						screenLocX,
			double						screenLocY,
			CmnTouch.CmnTouchType		touchType,
			int							numTaps,
			int							modifiers)
		{
			// Reuse the touch with this identifier, or else take a free one.

			int							index;

			// A slot that already has this identifier is taken even if it is still active, and the
			// press restarts it.
			index													=	getTouchViaID(identifier);
			if (index < 0) {
				index												=	getInactiveTouch();
				if (index < 0) {
					return (-1);
				}
			}
			touches[index].processTouchPress(identifier, screenLocX, screenLocY, touchType, numTaps, modifiers);

			return (index);
		}

		/// <summary>
		/// Returns -1 when no slot has this identifier, so nothing changes.
		/// </summary>
		public int					processTouchRelease		(
			int							identifier)
		{
			int							index;

			index													=	getTouchViaID(identifier);
			if (index < 0) {
				return (-1);
			}
			touches[index].processTouchRelease();

			return (index);
		}

		/// <summary>
		/// Each slot gets the time step. Inactive slots return at once inside CmnTouch.processTime.
		/// </summary>
		public void					processTime				(
			double						elapsedTime)
		{
			for (int j=0; j<kMaxTouches; j++) {
				touches[j].processTime(elapsedTime);
			}
		}

		public int					setLocViaID				(
			int							identifier,
			double						screenLocX,
			double						screenLocY)
		{
			int							index;

			index													=	getTouchViaID(identifier);
			if (index < 0) {
				return (-1);
			}
			touches[index].setLocation(screenLocX, screenLocY);

			return (index);
		}

		/// <summary>
		/// Index-based variant for callers that already hold a slot index. An index outside 0..3
		/// returns -1.
		/// </summary>
		public int					setLocViaIndex			(
			int							index,
			double						screenLocX,
			double						screenLocY)
		{
			if ((index < 0) || (index >= kMaxTouches)) {
				return (-1);
			}
			touches[index].setLocation(screenLocX, screenLocY);

			return (index);
		}

		public void					setScreenSize			(
			double						screenSizeX,
			double						screenSizeY)
		{
			// Set the screen-size for maximum finger wiggle.

			for (int j=0; j<kMaxTouches; j++) {
				touches[j].setScreenSize(screenSizeX, screenSizeY);
			}
		}
	}
}
