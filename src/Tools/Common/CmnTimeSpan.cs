/*
 * Holds a duration as days, hours, minutes, seconds and milliseconds. It converts to and from a
 * single millisecond total for arithmetic, comparison and normalisation, and writes the duration
 * as text in two ways. Most operations go through toMilliseconds and fromMilliseconds, so the
 * parts may be out of range, such as 90 seconds, until a method rebuilds them. newTextString
 * follows a custom format string, and newFileString with readFileString round-trip a fixed-width
 * layout.
 */
namespace Tools.Common
{
	// Our own time span, so we can get format control over the resulting string.

	internal class CmnTimeSpan
	{
		/// <summary>
		/// The parts can be set to any values, including mixed signs. After fromMilliseconds, they
		/// all share the total's sign.
		/// </summary>
		public		int				days;
		public		int				hours;
		public		int				minutes;
		public		int				seconds;
		public		int				milliseconds;

		/// <summary>
		/// Patterns for newTextString. The quoted letters are literal unit labels. For example, 1 d
		/// 2 h 3 m 4 s with the first pattern gives "1d02h03m04s".
		/// </summary>
		public static string		formatTimespan_d_h_m_s	=	"d'd'HH'h'mm'm'ss's'";
		public static string		formatTimespan_h_m_s	=	"H'h'mm'm'ss's'";
		public static string		formatTimespan_m_s		=	"m'm'ss's'";

		//
		//
		//

		public						CmnTimeSpan				()
		{
			days												=	0;
			hours												=	0;
			minutes												=	0;
			seconds												=	0;
			milliseconds										=	0;

			return;
		}

		public						CmnTimeSpan				(
			int							days,
			int							hours,
			int							minutes,
			int							seconds,
			int							milliseconds)
		{
			this.days											=	days;
			this.hours											=	hours;
			this.minutes										=	minutes;
			this.seconds										=	seconds;
			this.milliseconds									=	milliseconds;

			return;
		}

		public void					setTimeSpan				(
			int							days,
			int							hours,
			int							minutes,
			int							seconds,
			int							milliseconds)
		{
			this.days											=	days;
			this.hours											=	hours;
			this.minutes										=	minutes;
			this.seconds										=	seconds;
			this.milliseconds									=	milliseconds;

			return;
		}

		/// <summary>
		/// Copies the given span's parts into this one. The argument is the source and is not
		/// changed.
		/// </summary>
		public void					copy					(
			CmnTimeSpan					target)
		{
			days												=	target.days;
			hours												=	target.hours;
			minutes												=	target.minutes;
			seconds												=	target.seconds;
			milliseconds										=	target.milliseconds;

			return;
		}

		/// <summary>
		/// Rebuilds the parts from their total. For example, 0 d 0 h 0 m 90 s 0 ms becomes 1 m 30
		/// s.
		/// </summary>
		public void					normalize				()
		{
			long						total;

			total												=	toMilliseconds();
			fromMilliseconds(total);

			return;
		}

		/// <summary>
		/// Negates each part in place without rebuilding them, so a normalised span stays
		/// normalised.
		/// </summary>
		public void					invert					()
		{
			days												=	-days;
			hours												=	-hours;
			minutes												=	-minutes;
			seconds												=	-seconds;
			milliseconds										=	-milliseconds;
		}

		/// <summary>
		/// Also normalises, because the parts are rebuilt from the absolute total.
		/// </summary>
		public void					makeAbsolute			()
		{
			long						total;

			total												=	toMilliseconds();
			fromMilliseconds((total < 0) ? -total : total);

			return;
		}

		/// <summary>
		/// Compares parts, not the total. So 1 m with -60 s is not zero here, even though its total
		/// is 0 ms.
		/// </summary>
		public bool					isZero					()
		{
			return ((days == 0) && (hours == 0) && (minutes == 0) && (seconds == 0) && (milliseconds == 0)) ? true : false;
		}

		public bool					isNegative				()
		{
			return (toMilliseconds() < 0) ? true : false;
		}

		/// <summary>
		/// Compares part by part, so 60 s and 1 m are not the same here. isLessThan and
		/// isGreaterThan compare totals instead.
		/// </summary>
		public bool					isSameAs				(
			CmnTimeSpan					target)
		{
			if ((days != target.days)
			||	(hours != target.hours)
			||	(minutes != target.minutes)
			||	(seconds != target.seconds)
			||	(milliseconds != target.milliseconds)) {
				return (false);
			}
			return (true);
		}

		public bool					isLessThan				(
			CmnTimeSpan					target)
		{
			long						thisM;
			long						otherM;

			thisM												=	toMilliseconds();
			otherM												=	target.toMilliseconds();
			return (thisM < otherM);
		}

		public bool					isGreaterThan			(
			CmnTimeSpan					target)
		{
			long						thisM;
			long						otherM;

			thisM												=	toMilliseconds();
			otherM												=	target.toMilliseconds();
			return (thisM > otherM);
		}

		/// <summary>
		/// The cast truncates toward zero, so fractions of a millisecond are lost. For example,
		/// fromSeconds(1.9999) stores 1999 ms.
		/// </summary>
		public void					fromDays				(
			double						numDays)
		{
			long						numMillisec;

			numMillisec											=	(long) (numDays * (1000.0 * 60.0 * 60.0 * 24.0));
			fromMilliseconds(numMillisec);
		}

		public void					fromHours				(
			double						numHours)
		{
			long						numMillisec;

			numMillisec											=	(long) (numHours * (1000.0 * 60.0 * 60.0));
			fromMilliseconds(numMillisec);
		}

		public void					fromMinutes				(
			double						numMinutes)
		{
			long						numMillisec;

			numMillisec											=	(long) (numMinutes * (1000.0 * 60.0));
			fromMilliseconds(numMillisec);
		}

		public void					fromSeconds				(
			double						numSeconds)
		{
			long						numMillisec;

			numMillisec											=	(long) (numSeconds * 1000.0);
			fromMilliseconds(numMillisec);
		}

		/// <summary>
		/// Integer division truncates toward zero, so a negative total gives parts that are all
		/// zero or negative. For example, -90061001 ms gives -1 d, -1 h, -1 m, -1 s and -1 ms.
		/// </summary>
		public void					fromMilliseconds		(
			long						numMilliseconds)
		{
			long						tempMilliseconds;

			tempMilliseconds									=	numMilliseconds;
			// The divisor is a long, so the subtraction on the next line is done in long
			// arithmetic. Only the part counts are narrowed to int.
			days												=	(int) (tempMilliseconds/(1000L*60*60*24));
			tempMilliseconds									-=	days*(1000L*60*60*24);
			hours												=	(int) (tempMilliseconds/(1000L*60*60));
			tempMilliseconds									-=	hours*(1000L*60*60);
			minutes												=	(int) (tempMilliseconds/(1000L*60));
			tempMilliseconds									-=	minutes*(1000L*60);
			seconds												=	(int) (tempMilliseconds/(1000L));
			tempMilliseconds									-=	seconds*(1000L);
			milliseconds										=	(int) tempMilliseconds;
		}

		public double				toDays					()
		{
			double						numMillisec;

			numMillisec											=	toMilliseconds();
			return (numMillisec / (1000.0 * 60.0 * 60.0 * 24.0));
		}

		public double				toHours					()
		{
			double						numMillisec;

			numMillisec											=	toMilliseconds();
			return (numMillisec / (1000.0 * 60.0 * 60.0));
		}

		public double				toMinutes				()
		{
			double						numMillisec;

			numMillisec											=	toMilliseconds();
			return (numMillisec / (1000.0 * 60.0));
		}

		public double				toSeconds				()
		{
			double						numMillisec;

			numMillisec											=	toMilliseconds();
			return (numMillisec / (1000.0));
		}

		/// <summary>
		/// Each int part is multiplied by a long constant, so the sum is computed in long and
		/// cannot overflow int. For example, 1 d 2 h 3 m 4 s 5 ms gives 86400000 + 7200000 + 180000
		/// + 4000 + 5 = 93784005.
		/// </summary>
		public long					toMilliseconds			()
		{
			return ((days * (1000L*60*60*24))
				+	(hours * (1000L*60*60))
				+	(minutes * (1000L*60))
				+	(seconds * (1000L))
				+	(milliseconds));
		}

		public void					addTimeSpan				(
			CmnTimeSpan					target)
		{
			long						numMillisec;
			long						targetMillisec;

			numMillisec											=	toMilliseconds();
			targetMillisec										=	target.toMilliseconds();
			fromMilliseconds(numMillisec + targetMillisec);
		}

		public void					subtractTimeSpan		(
			CmnTimeSpan					target)
		{
			long						numMillisec;
			long						targetMillisec;

			numMillisec											=	toMilliseconds();
			targetMillisec										=	target.toMilliseconds();
			fromMilliseconds(numMillisec - targetMillisec);
		}

		/// <summary>
		/// The sign test looks at each part separately, so it relies on the parts sharing a sign,
		/// as they do after normalising. For example, "H'h'mm'm'ss's'" on 1 h 2 m 3 s gives
		/// "1h02m03s": "H" writes "1", "'h'" copies "h", and "mm" writes "02".
		/// </summary>
		public string				newTextString			(
			string						format)
		{
			bool						negative;
			string						newString;
			int							len;
			int							j;
			char						useCode;
			int							numRepeat;
			bool						isFormat;

			// A negative span gets a leading minus sign, and all parts are then written as positive values.
			// The format is converted one run of equal characters at a time.

			negative											=	(days < 0) || (hours < 0) || (minutes < 0) || (seconds < 0) || (milliseconds < 0);
			newString											=	(negative) ? "-" : "";
			len													=	format.Length;
			j													=	0;

			while (j < len) {
				useCode											=	format[j];
				isFormat										=	true;
				numRepeat										=	1;

				// Count the run of the same character, up to 4.

				while ((numRepeat < 4) && (j + numRepeat < len) && (format[j + numRepeat] == useCode)) {
					numRepeat++;
				}

				// Quoted text is copied as it stands.

				if (useCode == '\'') {
					// An empty pair of quotes emits a single quote.

					int					k;

					// k stops at the closing quote, or at the end when there is none. In that case
					// the rest of the format is copied and j moves past the end.
					for (k=j+1; (k<len) && (format[k]!=useCode); k++) {
					}
					numRepeat										=	k - j + 1;
					if (numRepeat == 2) {
						newString									+=	useCode.ToString();
					} else {
						newString									+=	format.Substring(j+1, numRepeat-2);
					}

				} else if (useCode == 'd') {
					if (numRepeat == 1) {
						newString									+=	((negative) ? -days : days).ToString();
					} else if (numRepeat == 2) {
						newString									+=	((negative) ? -days : days).ToString("D2");
					} else if (numRepeat == 3) {
						newString									+=	((negative) ? -days : days).ToString("D3");
					} else {
						// Four or more d's pad the days to ten digits, while one to three d's give
						// no padding or a width of 2 or 3.
						newString									+=	((negative) ? -days : days).ToString("D10");
					}
				} else if ((useCode == 'H') || (useCode == 'h')) {
					if (numRepeat == 1) {
						newString									+=	((negative) ? -hours : hours).ToString();
					} else {
						// Three or four H characters are cut back to two, so only two are consumed
						// here. The rest start a new run, and "mmm" with 2 minutes writes "02"
						// followed by "2".
						numRepeat									=	2;
						newString									+=	((negative) ? -hours : hours).ToString("D2");
					}
				} else if (useCode == 'm') {
					if (numRepeat == 1) {
						newString									+=	((negative) ? -minutes : minutes).ToString();
					} else {
						numRepeat									=	2;
						newString									+=	((negative) ? -minutes : minutes).ToString("D2");
					}
				} else if (useCode == 's') {
					if (numRepeat == 1) {
						newString									+=	((negative) ? -seconds : seconds).ToString();
					} else {
						numRepeat									=	2;
						newString									+=	((negative) ? -seconds : seconds).ToString("D2");
					}
				} else if (useCode == 'f') {
					// f gives tenths, ff hundredths and fff all three digits, zero-padded. For
					// example, 5 ms writes "0", "00" and "005".
					if (numRepeat == 1) {
						newString									+=	(((negative) ? -milliseconds : milliseconds)/100).ToString();
					} else if (numRepeat == 2) {
						newString									+=	(((negative) ? -milliseconds : milliseconds)/10).ToString("D2");
					} else {
						numRepeat									=	3;
						newString									+=	((negative) ? -milliseconds : milliseconds).ToString("D3");
					}
				} else if (useCode == 'F') {
					if (numRepeat == 1) {
						newString									+=	(((negative) ? -milliseconds : milliseconds)/100).ToString();
					} else if (numRepeat == 2) {
						newString									+=	(((negative) ? -milliseconds : milliseconds)/10).ToString();
					} else {
						numRepeat									=	3;
						newString									+=	((negative) ? -milliseconds : milliseconds).ToString();
					}
				} else {
					isFormat										=	false;
				}
				// Unrecognised characters are copied as the run that was counted, so plain text
				// and separators pass through.
				if (isFormat == false) {
					// Copy unrecognized characters directly, as many as were read in the run.
					newString										+=	format.Substring(j, numRepeat);
				}
				j													+=	numRepeat;
			}
			return (newString);
		}

		public string				newFileString			()
		{
			bool						negative;

			// Fixed layout "DDDDDDDDDD_HH:MM:SS.mmm", which readFileString parses by offsets.
			// A negative span puts a minus sign in the first day digit and writes all parts as positive values.
			negative											=	(days < 0) || (hours < 0) || (minutes < 0) || (seconds < 0) || (milliseconds < 0);
			// For example, 1 d 2 h 3 m 4 s 5 ms gives "0000000001_02:03:04.005". The same span
			// made negative gives "-000000001_02:03:04.005", with the same 23-character width.
			return (	((negative) ? "-" + (-days).ToString("D9") : days.ToString("D10")) + "_"
					+	((negative) ? -hours : hours).ToString("D2")
					+	":"
					+	((negative) ? -minutes : minutes).ToString("D2")
					+	":"
					+	((negative) ? -seconds : seconds).ToString("D2")
					+	"."
					+	((negative) ? -milliseconds : milliseconds).ToString("D3"));
		}

		/// <summary>
		/// The string needs at least 23 characters, or Substring throws. A field that does not
		/// parse is set to 0 by TryParse.
		/// </summary>
		public void					readFileString			(
			string						textString)
		{
			int.TryParse(textString.Substring(0, 10), out days);
			int.TryParse(textString.Substring(11, 2), out hours);
			int.TryParse(textString.Substring(14, 2), out minutes);
			int.TryParse(textString.Substring(17, 2), out seconds);
			int.TryParse(textString.Substring(20, 3), out milliseconds);
			// A negative string parses days as negative and every other field as positive.
			// Negating days and then inverting all the parts leaves every part negative. For
			// example, "-000000001_02:03:04.005" becomes -1 d -2 h -3 m -4 s -5 ms.
			if (textString[0] == '-') {
				days											=	-days;
				invert();
			}
		}
	}
}
