/*
 * Runs the app's self-update flow as a thin layer over MyUpdate. processStartup must run first: it
 * stores the info and file URLs, loads the remind-me preference, and either applies a pending
 * update or runs the daily check. After that, processFrame compares the statuses cached on the
 * previous frame with MyUpdate's current ones. On a change it raises appNeedsToDisplayStatus or
 * appNeedsToQuit for the caller to poll. Preferences keep the last check date, plus the date and
 * version of the last report, which pace automatic checks and reminders.
 */
using System;
using System.IO.Compression;
using System.Xml.Serialization;

namespace App.Core
{

using Rendering.FileIO;
using Rendering.Model;
using Rendering.Platform;

using Tools.Common;
using Tools.Metadata;
using Tools.Platform;

static class AppUpdate
{
	// public accessible variables
	// ---------------------------
	public static bool appNeedsToDisplayStatus = false;
	public static bool appNeedsToQuit = false;

	// private variables
	// -----------------

	private static string urlUpdateInfo = "";
	private static string urlUpdateFile = "";
	private static bool ignoreTopFolder = false;

	/// <summary>
	/// Starts true, but processStartup overwrites it with the saved preference.
	/// </summary>
	private static bool remindMeLater = true;

	/// <summary>
	/// Snapshots from the previous processFrame (or from startup), kept so the next frame can
	/// detect status changes.
	/// </summary>
	private static MyUpdateStatus updateStatusInfo = MyUpdateStatus.none;
	private static MyUpdateStatus updateStatusDownload = MyUpdateStatus.none;
	private static MyUpdateStatus updateStatusApply = MyUpdateStatus.none;

	private const int kCheckUpdateWaitDays = 1;
	private const int kReportUpdateWaitDays = 4;
	private const string kCheckUpdateDateID = "check_update_date";
	private const string kUpdateReportDateID = "report_update_date";
	private const string kUpdateReportVersID = "report_update_vers";
	private const string kUpdateRemindMeID = "remind_me_later";

	// private functions
	// -----------------
	static void autoCheckForUpdate()
	{
		CmnDateTime currDate = new CmnDateTime();
		currDate.getCurrentDate();

		CmnDateTime prevDate = new CmnDateTime();
		string prevStr = MyPrefs.newReadString(kCheckUpdateDateID, null);
		if (prevStr != null)
		{
			prevDate.readFileString(prevStr);
		}
		else
		{
			prevDate.copyDate(currDate);
			prevDate.addDays(0);
			prevStr = prevDate.newFileString(false);
			MyPrefs.writeString(kCheckUpdateDateID, prevStr);
		}

		CmnTimeSpan periodTime = new CmnTimeSpan();
		prevDate.getTimeSpan(currDate, periodTime);

		if (periodTime.toDays() >= kCheckUpdateWaitDays)
		{
			string currStr = currDate.newFileString(false);
			MyPrefs.writeString(kCheckUpdateDateID, currStr);

			processCommand(AppCmds.CmdTypes.checkForUpdate);
			updateStatusInfo = MyUpdate.infoStatus;
		}
	}

	/// <summary>
	/// Decides whether to show a newer update. A new version text always reports and turns
	/// reminders back on. The same version with reminders off never reports. The same version with
	/// reminders on reports once the last report is at least 4 days old. Each report calls
	/// setRemindMeLater, which stamps today and restarts the wait. For example, a report on day 0
	/// stays quiet on day 3 and reports again on day 4.
	/// </summary>
	static void autoReportUpdate()
	{
		if (!MyUpdate.updateIsNewer())
		{
			return;
		}

		CmnDateTime currDate = new CmnDateTime();
		currDate.getCurrentDate();

		CmnDateTime prevDate = new CmnDateTime();
		string prevStr = MyPrefs.newReadString(kUpdateReportDateID, null);
		if (prevStr != null)
		{
			prevDate.readFileString(prevStr);
		}
		else
		{
			prevDate.copyDate(currDate);
			// With no saved report date, the date is backdated by the full wait, so the first
			// qualifying update is reported at once.
			prevDate.addDays(-kReportUpdateWaitDays);
		}

		string prevVers = MyPrefs.newReadString(kUpdateReportVersID, "");

		CmnTimeSpan periodTime = new CmnTimeSpan();
		prevDate.getTimeSpan(currDate, periodTime);

		bool doReport;
		if (!prevVers.Equals(MyUpdate.infoVersionText))
		{
			doReport = true;
			remindMeLater = true;
		}
		else if (!remindMeLater)
		{
			doReport = false;
		}
		else if (periodTime.toDays() < kReportUpdateWaitDays)
		{
			doReport = false;
		}
		else
		{
			doReport = true;
		}

		if (doReport)
		{
			setRemindMeLater(remindMeLater);
			appNeedsToDisplayStatus = true;
		}
	}

	// public functions
	// ----------------

	public static bool processLaunchArgs(string[] args)
	{
		return MyUpdate.processLaunchArgs(args);
	}

	/// <summary>
	/// The URLs must be stored before any processCommand call below, which reads them.
	/// </summary>
	public static void processStartup(string urlInfo, string urlFile, bool ignoreTopFolder)
	{
		AppUpdate.urlUpdateInfo = urlInfo;
		AppUpdate.urlUpdateFile = urlFile;
		AppUpdate.ignoreTopFolder = ignoreTopFolder;

		AppUpdate.remindMeLater =
			MyPrefs.readBoolean(kUpdateRemindMeID, true);

		MyUpdate.getAppInfo();

		// Inserts "-32" before the last dot of each URL, so "update.xml" becomes "update-32.xml".
		// A URL with no dot is left unchanged.
		if (MyUpdate.appPrefer32bit)
		{
			int dotId = urlUpdateInfo.LastIndexOf('.');
			if (dotId >= 0)
			{
				string dotExt = urlUpdateInfo.Substring(dotId);
				urlUpdateInfo = urlUpdateInfo.Substring(
					0, urlUpdateInfo.Length - dotExt.Length) + "-32" + dotExt;
			}

			dotId = urlUpdateFile.LastIndexOf('.');
			if (dotId >= 0)
			{
				string dotExt = urlUpdateFile.Substring(dotId);
				urlUpdateFile = urlUpdateFile.Substring(
					0, urlUpdateFile.Length - dotExt.Length) + "-32" + dotExt;
			}
		}

		updateStatusInfo = MyUpdate.infoStatus;
		updateStatusDownload = MyUpdate.downloadStatus;
		updateStatusApply = MyUpdate.applyStatus;

		// With autoUpdate set, startup goes straight to applying, and the daily check is skipped.
		if (MyUpdate.autoUpdate)
		{
			processCommand(AppCmds.CmdTypes.applyUpdate);
		}
		else
		{
			autoCheckForUpdate();
		}
	}

	/// <summary>
	/// Call once per frame. A download or apply status change always requests a status display. An
	/// info status change requests it only while updateInfoIsActive; otherwise it goes through the
	/// paced autoReportUpdate.
	/// </summary>
	public static void processFrame(bool updateInfoIsActive)
	{
		MyUpdateStatus currInfo = updateStatusInfo;
		MyUpdateStatus currDownload = updateStatusDownload;
		MyUpdateStatus currApply = updateStatusApply;

		updateStatusInfo = MyUpdate.infoStatus;
		updateStatusDownload = MyUpdate.downloadStatus;
		updateStatusApply = MyUpdate.applyStatus;

		if ((currDownload != updateStatusDownload) ||
			(currApply != updateStatusApply))
		{
			appNeedsToDisplayStatus = true;
		}
		else if (currInfo != updateStatusInfo)
		{
			if (updateInfoIsActive)
			{
				appNeedsToDisplayStatus = true;
			}
			else if (MyUpdate.updateIsNewer())
			{
				autoReportUpdate();
			}
		}

		// The quit flag is raised only on the frame when apply turns into success, not on every
		// later frame.
		if ((currApply != updateStatusApply) &&
			(updateStatusApply == MyUpdateStatus.success))
		{
			appNeedsToQuit = true;
		}
	}

	/// <summary>
	/// Returns true for the five update commands even when nothing happens, such as pausing while
	/// idle. It returns false for every other command, so the caller can route them elsewhere.
	/// </summary>
	public static bool processCommand(AppCmds.CmdTypes command)
	{
		switch (command)
		{
			case AppCmds.CmdTypes.checkForUpdate:
			{
				MyUpdate.beginGetUpdateInfo(urlUpdateInfo);
				return true;
			}
			case AppCmds.CmdTypes.downloadUpdate:
			{
				MyUpdate.beginDownloadUpdate(urlUpdateFile);
				return true;
			}
			case AppCmds.CmdTypes.applyUpdate:
			{
				// A clone resumes an apply that is paused or failed, and otherwise starts applying
				// to appFilePath. A non-clone only prepares the update: on success it asks the app
				// to quit, and on failure it shows the status.
				if (MyUpdate.appIsClone)
				{
					if ((MyUpdate.applyStatus == MyUpdateStatus.paused) ||
						(MyUpdate.applyStatus == MyUpdateStatus.failed))
					{
						MyUpdate.resumeApply();
					}
					else
					{
						MyUpdate.beginApplyUpdate(MyUpdate.appFilePath, ignoreTopFolder);
					}
				}
				else
				{
					if (MyUpdate.prepToApplyUpdate())
					{
						appNeedsToQuit = true;
					}
					else
					{
						appNeedsToDisplayStatus = true;
					}
				}
				return true;
			}
			case AppCmds.CmdTypes.pauseUpdate:
			{
				// Apply takes priority over download, and at most one of them is paused per call.
				if (MyUpdate.applyStatus == MyUpdateStatus.working)
				{
					MyUpdate.pauseApply();
				}
				else if (MyUpdate.downloadStatus == MyUpdateStatus.working)
				{
					MyUpdate.pauseDownload();
				}
				return true;
			}
			case AppCmds.CmdTypes.remindMeLater:
			{
				setRemindMeLater(!remindMeLater);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Uses the status cached by the last processFrame, not a fresh read from MyUpdate.
	/// </summary>
	public static void processQuit()
	{
		if (updateStatusApply == MyUpdateStatus.success)
		{
			MyUpdate.finishedUpdating();
		}
	}

	public static bool getRemindMeLater()
	{
		return remindMeLater;
	}

	/// <summary>
	/// Also saves the current date and MyUpdate.infoVersionText, so autoReportUpdate measures its
	/// wait from this call and treats this version as already reported.
	/// </summary>
	public static void setRemindMeLater(bool remindMeLater)
	{
		AppUpdate.remindMeLater = remindMeLater;

		CmnDateTime currDate = new CmnDateTime();
		currDate.getCurrentDate();
		string currStr = currDate.newFileString(false);

		MyPrefs.writeString(kUpdateReportDateID, currStr);
		MyPrefs.writeString(kUpdateReportVersID, MyUpdate.infoVersionText);
		MyPrefs.writeBoolean(kUpdateRemindMeID, remindMeLater);
	}
}

}
