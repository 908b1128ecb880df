using System;
using System.Linq;
using System.Windows.Forms;
using Rendering.Platform;
using App.Core;

namespace Platform
{
	/// <summary>
	/// Start of the program, and the file association of the media types it opens.
	/// </summary>
	static class Program
	{
		private const string kProgID = "Renvevik.Gallery";
		private const string kDescription = "Renvevik's Gallery";
		private const string kIcon = "0";

		[STAThread]
		static void Main(string[] args)
		{
			// The elevated copy that AppCore's associate command starts with its two messages
			// (spaces as underscores): it associates, shows the message that fits and quits.
			if (args.Length == 3 && args[0] == "associate")
			{
				MessageBox.Show((associateFileTypes() ? args[1] : args[2]).Replace('_', ' '));
				return;
			}
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MyForm(launchFiles(args)));
		}

		/// <summary>
		/// Update launches (update-zip, update-done) are taken by AppUpdate and name no files to open.
		/// </summary>
		internal static string[] launchFiles(string[] args)
		{
			return AppUpdate.processLaunchArgs(args) ? null : args;
		}

		// kTypesMED ends with a null terminator.
		private static string[] mediaTypes() { return MyFile.kTypesMED.Where(t => t != null).ToArray(); }

		/// <summary>
		/// Returns true when any association was written.
		/// </summary>
		public static bool associateFileTypes()
		{
			bool changed = MyFileAssoc.associateFileTypes(mediaTypes(), kProgID, kDescription, kIcon);
			if (changed) MyFileAssoc.issueNotification();
			return changed;
		}

		/// <summary>
		/// Returns true when any association was removed.
		/// </summary>
		public static bool unassociateFileTypes()
		{
			bool changed = MyFileAssoc.unassociateFileTypes(mediaTypes(), kProgID, true);
			if (changed) MyFileAssoc.issueNotification();
			return changed;
		}

		public static bool fileTypesAreAssociated()
		{
			MyFileAssoc.readOnlyMode = true;
			try { return !MyFileAssoc.associateFileTypes(mediaTypes(), kProgID, kDescription, kIcon); }
			finally { MyFileAssoc.readOnlyMode = false; }
		}

		public static bool fileTypesAreUnassociated()
		{
			MyFileAssoc.readOnlyMode = true;
			try { return !MyFileAssoc.unassociateFileTypes(mediaTypes(), kProgID, true); }
			finally { MyFileAssoc.readOnlyMode = false; }
		}
	}
}
