/*
 * Holds a local calendar date and time as separate fields, derives day of year and day of week
 * from them, and moves the value by carrying through milliseconds, seconds, minutes, hours and
 * days. Static tables of month lengths and display names back both the arithmetic and the pattern
 * formatter newTextString. classSetLanguage loads a translation file once and overwrites the
 * shared patterns, names and CmnTimeSpan formats, so it has to run before localized text is
 * produced. Comparisons and spans work field by field or through a minute count based near 2000,
 * and a cached UTC offset drives conversion between UTC and local time.
 */
namespace Tools.Common {
using System;
using Rendering;
using Rendering.Platform;
using Tools.Platform;

// A DateTime consists of these parts:
//  - A year between 1 and 9999, inclusive.
//  - A month between 1 and 12, inclusive.
//  - A day between 1 and 31, inclusive.
//  - An hour between 0 and 23, inclusive.
//  - A minute between 0 and 59, inclusive.
//  - A second between 0 and 59, inclusive.
//  - A millisecond between 0 and 999, inclusive.
//  Note: ignores leap seconds.
//  All the above are considered in Local Time.

internal class CmnDateTime {

public int year;
public int month;
public int dayOfMonth;
/// <summary>
/// dayOfYear (1 on January 1) and dayOfWeek (0 = Sunday, matching weekdayNames) follow from year,
/// month and dayOfMonth. setDate, readFileString and addDays recompute them, and addDays reads
/// dayOfYear as its starting point, so code that assigns the date fields directly must refresh
/// both.
/// </summary>
public int dayOfYear;
public int dayOfWeek;
public int hour;
public int minute;
public int second;
public int millisecond;


/// <summary>
/// Default patterns for newTextString; classSetLanguage falls back to these same literals when a
/// translation is missing, so a change here must be mirrored there.
/// </summary>
public static string formatDateLongWD   = "dddd, MMMM d, yyyy";
public static string formatDateLong     = "MMMM d, yyyy";
public static string formatDateShort    = "yyyy-MM-dd";
public static string formatTime_12h_m   = "h:mm tt";
public static string formatTime_24h_m   = "H:mm";
public static string formatTime_12h_m_s = "h:mm:ss tt";
public static string formatTime_24h_m_s = "H:mm:ss";

/// <summary>
/// Display names indexed by dayOfWeek, by month - 1 and by AM/PM; classSetLanguage overwrites these
/// arrays element by element, while the kEnglish tables below stay unchanged as lookup keys.
/// </summary>
public static string[] weekdayNames = new string[] { "Sunday",  "Monday",  "Tuesday",  "Wednesday",  "Thursday",  "Friday",  "Saturday" };
public static string[] weekdayShortNames = new string[] { "Sun", "Mon", "Tue",
	 "Wed", "Thu", "Fri", "Sat"};

public static string[] monthNames = new string[] { "January", "February", "March", "April", "May", "June", "July", 
	      "August", "September", "October", "November", "December" };
public static string[] monthShortNames = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep",
	   "Oct", "Nov", "Dec"};

public static string[] ampmNames = new string[] { "AM", "PM" };
public static string[] ampmShortNames = new string[] { "A", "P" };

/// <summary>
/// Days per month in a non-leap year, indexed by month - 1; numDaysInMonth adds February's extra
/// day.
/// </summary>
private static int[] monthNumDays = new int[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

/// <summary>
/// Shared instance that setCurrentDate refreshes; between calls it keeps the last reading.
/// </summary>
public static CmnDateTime currentDate = new CmnDateTime();

/// <summary>
/// Stays null until classSetLanguage first runs.
/// </summary>
public static CmnLocalize localizer = null;

private static string[] kEnglishWeekdays      = new string[] { "Sunday",  "Monday",  "Tuesday",  "Wednesday",  "Thursday",
	"Friday",  "Saturday" };
private static string[] kEnglishWeekdaysShort = new string[] { "Sun", "Mon", "Tue",
	 "Wed", "Thu", "Fri", "Sat"};
private static string[] kEnglishMonths = new string[] { "January", "February", "March", "April", "May", "June", "July", 
	  "August", "September", "October", "November", "December" };
// "Ma" is the translation key of the short May (the key "May" is the long one); its English text is "May".
private static string[] kEnglishMonthsShort = new string[] { "Jan", "Feb", "Mar", "Apr", "Ma", "Jun", "Jul", "Aug", "Sep",
	   "Oct", "Nov", "Dec"};
private static string[] kEnglishAMPM        = new string[] { "AM", "PM" };
private static string[] kEnglishAMPMShort   = new string[] { "A", "P" };

/// <summary>
/// The value 1 marks the offset as not yet measured; getMinutesFromUTCToLocal replaces it on first
/// use and returns the cached value afterwards.
/// </summary>
private static int minutesFromUTCToLocal = 1;


public CmnDateTime() {
	//----------------------------
}

/// <summary>
/// Sets the date at midnight with the derived fields filled in; the parameterless constructor
/// leaves every field 0.
/// </summary>
public CmnDateTime(int whichYear, int whichMonth, int whichDay) {
	//----------------------------
	setDate(whichYear, whichMonth, whichDay);
}

/// <summary>
/// The translation file is read only when no localizer exists or it holds no data yet, so later
/// calls just switch language on the data already loaded.
/// </summary>
public static void classSetLanguage(string languageCode, string regionCode) {
	//--------------------------------------

	if (localizer == null || localizer.noDataSetYet) {
		MyFile filo = new MyFile("[APP_DATA]\\local", "date-time.local.txt");

		filo.loadTextFromFile();
		MyString tempString = new MyString();
		tempString.theString = filo.fileText;
		filo.dispose();
		filo = null;

		if (localizer == null) {
			localizer = new CmnLocalize(tempString);
		}
		else {
			localizer.setDataFile(tempString);
		}
		tempString = null;
	}

	// Each lookup below treats a result equal to its own key as a missing translation and restores
	// the built-in pattern.
	localizer.setLanguage(languageCode, regionCode);

	//----
	formatDateLongWD = localizer.translate("DATE_LONG_WD");
	if (formatDateLongWD.Equals("DATE_LONG_WD")) {
		formatDateLongWD = "dddd, MMMM d, yyyy";
	}

	//----
	formatDateLong = localizer.translate("DATE_LONG");
	if (formatDateLong.Equals("DATE_LONG")) {
		formatDateLong = "MMMM d, yyyy";
	}

	//----
	formatDateShort = localizer.translate("DATE_SHORT");
	if (formatDateShort.Equals("DATE_SHORT")) {
		formatDateShort = "yyyy-MM-dd";
	}

	//----
	formatTime_12h_m = localizer.translate("TIME_12H_M");
	if (formatTime_12h_m.Equals("TIME_12H_M")) {
		formatTime_12h_m = "h:mm tt";
	}

	//----
	formatTime_24h_m = localizer.translate("TIME_24H_M");
	if (formatTime_24h_m.Equals("TIME_24H_M")) {
		formatTime_24h_m = "H:mm";
	}

	//----
	formatTime_12h_m_s = localizer.translate("TIME_12H_M_S");
	if (formatTime_12h_m_s.Equals("TIME_12H_M_S")) {
		formatTime_12h_m_s = "h:mm:ss tt";
	}

	//----
	formatTime_24h_m_s = localizer.translate("TIME_24H_M_S");
	if (formatTime_24h_m_s.Equals("TIME_24H_M_S")) {
		formatTime_24h_m_s = "H:mm:ss";
	}

	//----
	CmnTimeSpan.formatTimespan_d_h_m_s = localizer.translate("TIMESPAN_D_H_M_S");
	if (CmnTimeSpan.formatTimespan_d_h_m_s.Equals("TIMESPAN_D_H_M_S")) {
		CmnTimeSpan.formatTimespan_d_h_m_s = "d'd'HH'h'mm'm'ss's'";
	}

	//----
	CmnTimeSpan.formatTimespan_h_m_s = localizer.translate("TIMESPAN_H_M_S");
	if (CmnTimeSpan.formatTimespan_h_m_s.Equals("TIMESPAN_H_M_S")) {
		CmnTimeSpan.formatTimespan_h_m_s = "H'h'mm'm'ss's'";
	}

	//----
	CmnTimeSpan.formatTimespan_m_s = localizer.translate("TIMESPAN_M_S");
	if (CmnTimeSpan.formatTimespan_m_s.Equals("TIMESPAN_M_S")) {
		CmnTimeSpan.formatTimespan_m_s = "m'm'ss's'";
	}

	//------------------
	//----
	for (int i = 0; i < 7; i++) {
		weekdayNames[i] = localizer.translate(kEnglishWeekdays[i]);
		weekdayShortNames[i] = localizer.translate(kEnglishWeekdaysShort[i]);
	}

	//----
	for (int i = 0; i < 12; i++) {
		monthNames[i] = localizer.translate(kEnglishMonths[i]);
		monthShortNames[i] = localizer.translate(kEnglishMonthsShort[i]);
	}

	//----
	for (int i = 0; i < 2; i++) {
		ampmNames[i] = localizer.translate(kEnglishAMPM[i]);
		ampmShortNames[i] = localizer.translate(kEnglishAMPMShort[i]);
	}
}

/// <summary>
/// The argument is the source: all nine fields, the derived ones included, are copied into this
/// instance, so nothing needs recomputing.
/// </summary>
public void copyDate(CmnDateTime target) {
	//--------------------------------------
	year        = target.year;
	month       = target.month;
	dayOfMonth  = target.dayOfMonth;
	dayOfYear   = target.dayOfYear;
	dayOfWeek   = target.dayOfWeek;
	hour        = target.hour;
	minute      = target.minute;
	second      = target.second;
	millisecond = target.millisecond;
}

public static void setCurrentDate() {
	//------------------------------------------
	currentDate.getCurrentDate();
}

/// <summary>
/// Counts every year divisible by 4 as a leap year; numDaysInMonth, getDayOfYear and addDays all
/// use this rule.
/// </summary>
public static bool isLeapYear(int whichYear) {
	//------------------------------------------
	return whichYear % 4 == 0;
}

/// <summary>
/// whichMonth must be 1 to 12 or the table lookup throws; February gains a day in a leap year, so
/// (2024, 2) gives 29.
/// </summary>
public static int numDaysInMonth(int whichYear, int whichMonth) {
	//------------------------------------------
	int days = monthNumDays[whichMonth - 1];
	if (whichMonth == 2 && isLeapYear(whichYear)) {
		days++;
	}
	return days;
}

/// <summary>
/// Adds the lengths of all earlier months to the day, so (2023, 3, 1) gives 31 + 28 + 1 = 60; the
/// day is not checked against its month's length.
/// </summary>
public static int getDayOfYear(int whichYear, int whichMonth, int whichDay) {
	//------------------------------------------
	for (int i = 1; i < whichMonth; i++) {
		whichDay += numDaysInMonth(whichYear, i);
	}
	return whichDay;
}

/// <summary>
/// Returns 0 for Sunday through 6 for Saturday. January and February count as months 13 and 14 of
/// the previous year; e.g. 2000-01-01 becomes month 13 of 1999, giving (1 + 1 + 26 + 8 + 1999 + 499
/// - 19 + 4) % 7 = 2519 % 7 = 6, Saturday.
/// </summary>
public static int getDayOfWeek(int whichYear, int whichMonth, int whichDay) {
	//------------------------------------------
	if (whichMonth < 3) {
		whichMonth += 12;
		whichYear--;
	}
	return (1 + whichDay + whichMonth * 2 + (whichMonth + 1) * 3 / 5 + whichYear + whichYear / 4 - whichYear / 100 +
		whichYear / 400) % 7;
}

/// <summary>
/// Measures local minus UTC by reading the clock twice and taking the span from the UTC reading to
/// the local one; getTimeSpan returns the magnitude plus a flag that is true when local is earlier,
/// and that flag sets the sign.
/// </summary>
public static int getMinutesFromUTCToLocal() {
	//------------------------------------------
	if (minutesFromUTCToLocal == 1) {
		CmnDateTime cTime = new CmnDateTime();
		CmnDateTime uTime = new CmnDateTime();
		cTime.getCurrentDate(false);
		uTime.getCurrentDate(true);
		CmnTimeSpan differenceOfTimes = new CmnTimeSpan();
		bool isNegative = uTime.getTimeSpan(cTime,differenceOfTimes);
		// Adding 0.5 before truncation rounds the non-negative span to the nearest minute, so the
		// small gap between the two clock reads drops out.
		int nowMinutesFromUTCToLocal = (int)(differenceOfTimes.toMinutes() + 0.5);
		minutesFromUTCToLocal = isNegative ? (-nowMinutesFromUTCToLocal) : (nowMinutesFromUTCToLocal);
	}
	return minutesFromUTCToLocal;
}

/// <summary>
/// Applies the offset measured once at the current moment, whatever date this instance holds.
/// </summary>
public void convertUTCToLocal() {
	//----------------------------
	addMinutes(getMinutesFromUTCToLocal());
}

public void convertLocalToUTC() {
	//----------------------------
	addMinutes(-getMinutesFromUTCToLocal());
}

/// <summary>
/// MySystem fills this instance's fields; getUTC selects UTC instead of local time.
/// </summary>
public void getCurrentDate(bool getUTC) {
	//----------------------------
	MySystem.getCurrentDate(this, getUTC);
}

public void getCurrentDate() {
	//----------------------------
	getCurrentDate(false);
}

/// <summary>
/// endOfTheDay chooses 23:59:59.999 instead of midnight, giving the last instant of the day as an
/// inclusive upper bound.
/// </summary>
public void setDate(int whichYear, int whichMonth, int whichDay, bool endOfTheDay) {
	//----------------------------
	year       = whichYear;
	month      = whichMonth;
	dayOfMonth = whichDay;
	dayOfYear  = getDayOfYear(year, month, dayOfMonth);
	dayOfWeek  = getDayOfWeek(year, month, dayOfMonth);
	if (endOfTheDay) {
		hour        = 23;
		minute      = 59;
		second      = 59;
		millisecond = 999;
	}
	else {
		hour        = 0;
		minute      = 0;
		second      = 0;
		millisecond = 0;
	}
}

public void setDate(int whichYear, int whichMonth, int whichDay) {
	//----------------------------
	setDate(whichYear, whichMonth, whichDay, false);
}

/// <summary>
/// Compares the stored fields down to the millisecond but skips dayOfYear and dayOfWeek, which
/// follow from them.
/// </summary>
public bool isSameAs(CmnDateTime target) {
	//-----------------------------------
	if ((year               != target.year)                ||
		(month              != target.month)               ||
		(dayOfMonth         != target.dayOfMonth)          ||
		(hour               != target.hour)                ||
		(minute             != target.minute)              ||
		(second             != target.second)              ||
		(millisecond        != target.millisecond)) {
		return false;
	}
	return true;
}

public bool isSameDay(CmnDateTime target) {
	//-----------------------------------
	if ((year               != target.year)                ||
		(month              != target.month)               ||
		(dayOfMonth         != target.dayOfMonth)) {
		return false;
	}
	return true;
}

/// <summary>
/// Decides at the first field, from year down to millisecond, that differs; equal values return
/// false, so this means strictly earlier.
/// </summary>
public bool isBefore(CmnDateTime target) {
	//-----------------------------------
	if (year       < target.year) {
		return true;
	}
	if (year       > target.year) {
		return false;
	}
	if (month      < target.month) {
		return true;
	}
	if (month      > target.month) {
		return false;
	}
	if (dayOfMonth < target.dayOfMonth) {
		return true;
	}
	if (dayOfMonth > target.dayOfMonth) {
		return false;
	}
	if (hour       < target.hour) {
		return true;
	}
	if (hour       > target.hour) {
		return false;
	}
	if (minute     < target.minute) {
		return true;
	}
	if (minute     > target.minute) {
		return false;
	}
	if (second     < target.second) {
		return true;
	}
	if (second     > target.second) {
		return false;
	}
	if (millisecond < target.millisecond) {
		return true;
	}
	if (millisecond > target.millisecond) {
		return false;
	}
	return false;
}

public bool isLeapYear() {
	//----------------------
	return isLeapYear(year);
}

public int numDaysInMonth() {
	//----------------------
	return numDaysInMonth(year, month);
}

/// <summary>
/// Counts whole minutes: the year offset from 2000 is clamped to ±4082 and turned into days with
/// one leap day per four years, then day of year, hours and minutes are added. Seconds and
/// milliseconds are left to numMillisecondsSince2000.
/// </summary>
public int numMinutesSince2000() {
	//----------------------------------------------
	int years = year - 2000;
	if (years < -4082) {
		years = -4082;
	}
	else if (years > 4082) {
		years = 4082;
	}
	// toward0 is -1 before 2000 and 1 otherwise and shifts both the leap-day division and the
	// day-of-year term; e.g. year 2001 gives 1 * 365 + (0 / 4 + 1) = 366 days, counting 2000's
	// leap day.
	int toward0       = years < 0 ? -1 : 1;
	years             = years * 365 + ((years - toward0) / 4 + 1);

	years            *= 1440;
	years            += (dayOfYear - toward0) * 1440;
	years            += hour * 60;
	years            += minute;
	return years;
}

public long numMillisecondsSince2000() {
	//-----------------------------------
	long mins = numMinutesSince2000();

	mins    *= 60000;
	mins    += second * 1000;
	mins    += millisecond;
	return mins;
}

/// <summary>
/// Sends the span's millisecond total through the long carry chain.
/// </summary>
public void addTimeSpan(CmnTimeSpan target) {
	//--------------------------------
	addMillisecondsL(target.toMilliseconds());
}

/// <summary>
/// Works on year and dayOfYear only, then rebuilds month and dayOfMonth from dayOfYear. Going
/// forward, count is the number of days left in the year; e.g. dayOfYear 365 in a 365-day year plus
/// 1 gives count 0, so the year advances and dayOfYear becomes 1.
/// </summary>
public void addDays(int numDays) {
	//-------------------------------
	while (numDays > 0) {
		int count = (isLeapYear(year) ? 366 : 365) - dayOfYear;
		if (numDays <= count) {
			dayOfYear += numDays;
			numDays = 0;
		}
		else {
			year++;
			numDays -= count + 1;
			dayOfYear = 1;
		}
	}

	// Going backward, a step that would reach day 0 or earlier moves to the last day of the
	// previous year; e.g. dayOfYear 1 minus 1 leaves numDays 0 and dayOfYear 365 or 366.
	while (numDays < 0) {
		if (-numDays < dayOfYear) {
			dayOfYear += numDays;
			numDays = 0;
		}
		else {
			year--;
			numDays += dayOfYear;
			dayOfYear = isLeapYear(year) ? 366: 365;
		}
	}

	// Peels whole months off dayOfYear until the rest fits; e.g. day 60 of 2024 gives 60 - 31 =
	// 29, which fits February, so the result is February 29.
	month = 1;
	dayOfMonth = dayOfYear;
	while (dayOfMonth > numDaysInMonth(year, month)) {
		dayOfMonth -= numDaysInMonth(year, month);
		month++;
	}
	dayOfWeek = getDayOfWeek(year, month, dayOfMonth);
}

/// <summary>
/// Keeps hour in 0 to 23 and passes whole days to addDays; e.g. hour 22 plus 5 gives 27, carrying 1
/// day and leaving 3.
/// </summary>
public void addHours(int numHours) {
	//---------------------------------
	hour += numHours;
	if (hour >= 24) {
		int days = hour / 24;  // should be positive number
		hour -= days * 24;     // should be between 0 and 23
		addDays(days);
	}
	else if (hour < 0) {
		// Integer division truncates toward zero, so hour is offset first to round down; an exact
		// multiple such as -24 borrows 1 day and leaves hour 0.
		int days = (hour - 23) / 24;  // should be negative number
		hour -= days * 24;           // should be between 0 and 23
		addDays(days);
	}
}

/// <summary>
/// The same carry one unit down: minute 50 minus 51 gives -1, then (-1 - 59) / 60 = -1 hour and
/// minute 59.
/// </summary>
public void addMinutes(int numMinutes) {
	//---------------------------------
	minute += numMinutes;
	if (minute >= 60) {
		int hours = minute / 60;  // should be positive number
		minute -= hours * 60;     // should be between 0 and 59
		addHours(hours);
	}
	else if (minute < 0) {
		int hours = (minute - 59) / 60;  // should be negative number
		minute -= hours * 60;           // should be between 0 and 59
		addHours(hours);
	}
}

/// <summary>
/// Each add method keeps only its own field in range and hands the carry to the next larger unit,
/// ending in addDays.
/// </summary>
public void addSeconds(int numSeconds) {
	//---------------------------------
	second += numSeconds;
	if (second >= 60) {
		int mins = second / 60;  // should be positive number
		second -= mins * 60;     // should be between 0 and 59
		addMinutes(mins);
	}
	else if (second < 0) {
		int mins = (second - 59) / 60;  // should be negative number
		second -= mins * 60;           // should be between 0 and 59
		addMinutes(mins);
	}
}

/// <summary>
/// Long variant used by addMillisecondsL, so large totals are split in long before the minute carry
/// is cast to int for addMinutes.
/// </summary>
public void addSecondsL(long numSeconds) {
	//---------------------------------
	long value = numSeconds + second;
	if (value >= 60) {
		long mins = value / 60;  // should be positive number
		value -= mins * 60;      // should be between 0 and 59
		second = (int)value;
		addMinutes((int)mins);
	}
	else if (value < 0) {
		long mins = (value - 59) / 60;  // should be negative number
		value -= mins * 60;            // should be between 0 and 59
		second = (int)value;
		addMinutes((int)mins);
	}
	else {
		second = (int)value;
	}
}

public void addMilliseconds(int numMilliseconds) {
	//---------------------------------
	millisecond += numMilliseconds;
	if (millisecond >= 1000) {
		int secs = millisecond / 1000;  // should be positive number
		millisecond -= secs * 1000;     // should be between 0 and 999
		addSeconds(secs);
	}
	else if (millisecond < 0) {
		int secs = (millisecond - 999) / 1000;  // should be negative number
		millisecond -= secs * 1000;           // should be between 0 and 999
		addSeconds(secs);
	}
}

/// <summary>
/// E.g. millisecond 900 plus 250 gives 1150, storing 150 and carrying 1 second; a total of -1 gives
/// (-1 - 999) / 1000 = -1 second and millisecond 999.
/// </summary>
public void addMillisecondsL(long numMilliseconds) {
	//---------------------------------
	long value = numMilliseconds + millisecond;
	if (value >= 1000) {
		long secs = value / 1000;  // should be positive number
		value -= secs * 1000;      // should be between 0 and 999
		millisecond = (int)value;
		addSecondsL(secs);
	}
	else if (value < 0) {
		long secs = (value - 999) / 1000;  // should be negative number
		value -= secs * 1000;            // should be between 0 and 999
		millisecond = (int)value;
		addSecondsL(secs);
	}
	else {
		millisecond = (int)value;
	}
}

/// <summary>
/// Stores the absolute difference from this date to toThisDate in result and returns true when
/// toThisDate is earlier; both counts come from numMillisecondsSince2000, so dayOfYear must be
/// current on both dates.
/// </summary>
public bool getTimeSpan(CmnDateTime toThisDate, CmnTimeSpan result) {
	//-----------------------------------
	long difference = toThisDate.numMillisecondsSince2000() - numMillisecondsSince2000();

	result.fromMilliseconds(difference < 0 ? -difference : difference);

	return difference < 0;
}

/// <summary>
/// Reads the pattern in runs of up to four equal characters and matches each run to a letter code.
/// count is then reset to the characters actually used, so any rest of the run is read as a new
/// run. Unhandled letters and unsupported run lengths are copied as written; e.g. "dddd, MMMM d,
/// yyyy" on 2024-03-05 gives "Tuesday, March 5, 2024" with English names.
/// </summary>
public string newTextString(string format) {
	//---------------------------------
	string theString = "";
	int n = format.Length;
	int i = 0;
	while (i < n) {
		char current = format[i];
		bool found = true;
		int count = 1;
		while (count < 4 && i + count < n && format[i + count] == current) {
			count++;
		}

		// A quote starts literal text that runs to the next quote and is copied without the
		// quotes; two adjacent quotes emit one quote, and an unclosed quote takes the rest of the
		// pattern.
		if (current == '\'') {
			int up = i + 1;
			while (up < n && format[up] != current) {
				up++;
			}
			count = up - i + 1;
			if (count == 2) {
				theString += current;
			}
			else {
				theString += format.Substring(i + 1, count - 2);
			}
		}
		else if (current == 'y') {
			// yy and yyy both print the year modulo 100 in two digits but use only two characters,
			// so a third y is read as a separate run.
			if (count == 2 || count == 3) {
				count = 2;
				theString += (year % 100).ToString("D2");
			}
			else if (count == 4) {
				theString += year.ToString("D4");
			}
			else {
				found = false;
			}
		}
		else if (current == 'M') {
			if (count == 1) {
				theString += month.ToString();
			}
			else if (count == 2) {
				theString += month.ToString("D2");
			}
			else if (count == 3) {
				// Three letters use the short name and four the full name, both indexed by month -
				// 1.
				theString += monthShortNames[month - 1];
			}
			else {
				theString += monthNames[month - 1];
			}
		}
		else if (current == 'd') {
			if (count == 1) {
				theString += dayOfMonth.ToString();
			}
			else if (count == 2) {
				theString += dayOfMonth.ToString("D2");
			}
			else if (count == 3) {
				// ddd and dddd print weekday names indexed by dayOfWeek, not the day of the month.
				theString += weekdayShortNames[dayOfWeek];
			}
			else {
				theString += weekdayNames[dayOfWeek];
			}
		}
		else if (current == 'H') {  // 24 hour format
			if (count == 1) {
				theString += hour.ToString();
			}
			else {
				count = 2;
				theString += hour.ToString("D2");
			}
		}
		else if (current == 'h') {  // 12 hour format
			// Midnight prints as 12, hours 13 to 23 drop by 12, and noon stays 12.
			if (count == 1) {
				if (hour == 0) {
					theString += 12.ToString();
				}
				else if (hour <= 12) {
					theString += hour.ToString();
				}
				else {
					theString += (hour - 12).ToString();
				}
			}
			else {
				count = 2;
				if (hour == 0) {
					theString += 12.ToString("D2");
				}
				else if (hour <= 12) {
					theString += hour.ToString("D2");
				}
				else {
					theString += (hour - 12).ToString("D2");
				}
			}
		}
		else if (current == 'm') {
			if (count == 1) {
				theString += minute.ToString();
			}
			else {
				count = 2;
				theString += minute.ToString("D2");
			}
		}
		else if (current == 's') {
			if (count == 1) {
				theString += second.ToString();
			}
			else {
				count = 2;
				theString += second.ToString("D2");
			}
		}
		else if (current == 'f') {
			// One or two f round to tenths or hundredths by adding half a unit before dividing;
			// three or more print the exact milliseconds and use three characters. F below does
			// the same without zero padding.
			if (count == 1) {
				theString += ((millisecond + 50) / 100).ToString();
			}
			else if (count == 2) {
				theString += ((millisecond + 5) / 10).ToString("D2");
			}
			else {
				count = 3;
				theString += millisecond.ToString("D3");
			}
		}
		else if (current == 'F') {
			if (count == 1) {
				theString += ((millisecond + 50) / 100).ToString();
			}
			else if (count == 2) {
				theString += ((millisecond + 5) / 10).ToString();
			}
			else {
				count = 3;
				theString += millisecond.ToString();
			}
		}
		else if (current == 't') {  // AM or PM
			// One t gives the short marker and two or more the full one; hours before 12 count as
			// AM.
			if (count == 1) {
				if (hour < 12) {
					theString += ampmShortNames[0];
				}
				else {
					theString += ampmShortNames[1];
				}
			}
			else {
				count = 2;
				if (hour < 12) {
					theString += ampmNames[0];
				}
				else {
					theString += ampmNames[1];
				}
			}
		}
		else {
			found = false;
		}
		if (!found) {
			theString += format.Substring(i, count);
		}
		i += count;
	}
	return theString;
}

/// <summary>
/// Builds a sortable yyyy-MM-dd string and appends _HH:mm:ss.fff when includeTime is set, e.g.
/// 2024-03-05_14:07:09.042; readFileString parses this exact layout.
/// </summary>
public string newFileString(bool includeTime) {
	//---------------------------------
	string filestring;

	filestring  = year.ToString("D4");
	filestring += "-";
	filestring += month.ToString("D2");
	filestring += "-";
	filestring += dayOfMonth.ToString("D2");

	if (includeTime) {
		filestring += "_";
		filestring += hour.ToString("D2");
		filestring += ":";
		filestring += minute.ToString("D2");
		filestring += ":";
		filestring += second.ToString("D2");
		filestring += ".";
		filestring += millisecond.ToString("D3");
	}
	return filestring;
}

/// <summary>
/// Reads fixed character positions of the newFileString layout, so the text needs at least 10
/// characters, and 23 once it is longer than 10, or Substring throws. A field that fails to parse
/// becomes 0 through TryParse, and the derived day fields are recomputed at the end.
/// </summary>
public void readFileString(string textString) {
	//------------------------------------------
	int.TryParse(textString.Substring(0, 4), out year);
	int.TryParse(textString.Substring(5, 2), out month);
	int.TryParse(textString.Substring(8, 2), out dayOfMonth);
	if (textString.Length > 10) {
		int.TryParse(textString.Substring(11, 2), out hour);
		int.TryParse(textString.Substring(14, 2), out minute);
		int.TryParse(textString.Substring(17, 2), out second);
		int.TryParse(textString.Substring(20, 3), out millisecond);
	}
	dayOfYear = getDayOfYear(year, month, dayOfMonth);
	dayOfWeek = getDayOfWeek(year, month, dayOfMonth);
}

}
}  // namespace Tools.Common
