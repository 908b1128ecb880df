/*
 * Tracks a single drag and estimates its release velocity. swipeBegin starts tracking at a point,
 * and each swipeProcess call records the movement since the previous point together with the time
 * it took. swipeEnd turns the newest samples, up to about a tenth of a second of them, into a
 * distance-per-second velocity. The sample arrays act as a shift history with the newest entry at
 * index 0.
 */
using System.Linq;

namespace Tools.Common
{
	internal class CmnSwipe
	{
		/// <summary>
		/// The velocity fields are written only by swipeEnd and keep their value across swipeBegin.
		/// The location and delta fields are current once per swipeProcess call.
		/// </summary>
		public		double			swipeVelocityX;
		public		double			swipeVelocityY;
		public		double			swipeLocX;
		public		double			swipeLocY;
		public		double			swipeDeltaX;
		public		double			swipeDeltaY;
		public		bool			swipeIsTracking;

		private const int			kNumSwipeSamples		=	32;
		/// <summary>
		/// These parallel arrays hold each step's duration and movement. The 32-entry history
		/// limits how many steps swipeEnd can add up.
		/// </summary>
		private		double[]		swipeSampleTime			=	new	double[kNumSwipeSamples];
		private		double[]		swipeSampleDeltaX		=	new	double[kNumSwipeSamples];
		private		double[]		swipeSampleDeltaY		=	new	double[kNumSwipeSamples];

		//
		//
		//

		public						CmnSwipe				()
		{
			swipeVelocityX										=	0.0;
			swipeVelocityY										=	0.0;
			swipeLocX											=	0.0;
			swipeLocY											=	0.0;
			swipeDeltaX											=	0.0;
			swipeDeltaY											=	0.0;
			swipeIsTracking										=	false;

			int							a;

			for (a=0; a<kNumSwipeSamples; a++) {
				swipeSampleTime[a]								=	0.0;
				swipeSampleDeltaX[a]							=	0.0;
				swipeSampleDeltaY[a]							=	0.0;
			}

			return;
		}

		public void					swipeBegin				(
			double						touchX,
			double						touchY)
		{
			int							a;

			// Clearing the history means the next swipeEnd only sees samples from this drag.
			swipeIsTracking										=	true;
			swipeLocX											=	touchX;
			swipeLocY											=	touchY;
			swipeDeltaX											=	0.0;
			swipeDeltaY											=	0.0;

			for (a=0; a<kNumSwipeSamples; a++) {
				swipeSampleTime[a]								=	0.0;
				swipeSampleDeltaX[a]							=	0.0;
				swipeSampleDeltaY[a]							=	0.0;
			}

			return;
		}

		public void					swipeProcess			(
			double						touchX,
			double						touchY,
			double						elapsedTime)
		{
			// Just holds the last updated common delta values.

			if (swipeIsTracking == true) {
				// The first delta after swipeBegin is measured from the begin point.
				swipeDeltaX										=	touchX - swipeLocX;
				swipeDeltaY										=	touchY - swipeLocY;
				swipeLocX										=	touchX;
				swipeLocY										=	touchY;
			} else {
				return;
			}

			// Keep everything moving back 1 entry in the stack of sample data.

			int							a;

			// Index 31 is dropped and every other entry moves one place down, so index 0 is free
			// for the newest sample.
			for (a=(kNumSwipeSamples-1); a>0; a--) {
				swipeSampleTime[a]								=	swipeSampleTime[a-1];
				swipeSampleDeltaX[a]							=	swipeSampleDeltaX[a-1];
				swipeSampleDeltaY[a]							=	swipeSampleDeltaY[a-1];
			}

			// Insert the latest data, and we can compute velocity on demand (swipeEnd).

			swipeSampleTime[0]									=	elapsedTime;
			swipeSampleDeltaX[0]								=	swipeDeltaX;
			swipeSampleDeltaY[0]								=	swipeDeltaY;

			return;
		}

		public void					swipeEnd				()
		{
			if (swipeIsTracking == false) {
				return;
			}
			swipeIsTracking										=	false;

			// Compute swipe velocity from the most recent samples, up to a tenth of a second. Velocity is distance/time.

			int							a;
			double						sumTime								=	0.0;
			double						sumDeltaX							=	0.0;
			double						sumDeltaY							=	0.0;

			// The sample that carries the total past 0.1 is still added. For example, at 0.016 s
			// per sample, six samples give 0.096 and the seventh brings the total to 0.112. The
			// velocity is then the seven deltas summed, divided by 0.112.
			for (a=0; (a<kNumSwipeSamples)&&(sumTime<0.1); a++) {
				sumTime											+=	swipeSampleTime[a];
				sumDeltaX										+=	swipeSampleDeltaX[a];
				sumDeltaY										+=	swipeSampleDeltaY[a];
			}

			// Compute the velocity for both axes.

			if (sumTime == 0.0) {
				swipeVelocityX									=	0.0;
				swipeVelocityY									=	0.0;
			} else {
				swipeVelocityX									=	sumDeltaX/sumTime;
				swipeVelocityY									=	sumDeltaY/sumTime;
			}

			return;
		}
	}
}
