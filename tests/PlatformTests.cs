using System.Reflection;
using Microsoft.Win32;
using Platform;
using Tools.Platform;
using Xunit;

namespace Gallery.Tests
{
	public class PlatformTests
	{
		[Fact]
		public void LaunchFiles_PlainArgumentsAreOpened()
		{
			Assert.Equal(new[] { "/tmp/a.jpg", "/tmp/b.png" }, Program.launchFiles(new[] { "/tmp/a.jpg", "/tmp/b.png" }));
		}

		[Fact]
		public void LaunchFiles_UpdateDoneIsNotOpened()
		{
			Assert.Null(Program.launchFiles(new[] { "update-done" }));
		}

		[Fact]
		public void LaunchFiles_UpdateZipIsNotOpenedAndTurnsOnAutoUpdate()
		{
			try
			{
				Assert.Null(Program.launchFiles(new[] { "update-Gallery.2.0.zip" }));
				Assert.True(MyUpdate.autoUpdate);
			}
			finally
			{
				MyUpdate.autoUpdate = false;
			}
		}

		/// <summary>
		/// Runs on the per-user registry (Mono keeps it under ~/.mono/registry) and leaves the types
		/// unassociated.
		/// </summary>
		[Fact]
		public void Association_RoundTrip_QueriesFollow()
		{
			try
			{
				Program.unassociateFileTypes();
				Assert.True(Program.fileTypesAreUnassociated());
				Assert.False(Program.fileTypesAreAssociated());

				Assert.True(Program.associateFileTypes());
				Assert.True(Program.fileTypesAreAssociated());
				Assert.False(Program.fileTypesAreUnassociated());
				Assert.False(Program.associateFileTypes());    // Nothing left to change.

				Assert.True(Program.unassociateFileTypes());
				Assert.True(Program.fileTypesAreUnassociated());
				Assert.False(Program.fileTypesAreAssociated());
				Assert.False(Program.unassociateFileTypes());
			}
			finally
			{
				Program.unassociateFileTypes();
			}
		}

		/// <summary>
		/// The open command names the program's own file (under Mono the process's main module is
		/// the runtime).
		/// </summary>
		[Fact]
		public void Association_CommandNamesTheProgram()
		{
			try
			{
				Program.associateFileTypes();
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\Renvevik.Gallery\shell\open\command"))
					Assert.Equal("\"" + Assembly.GetEntryAssembly().Location + "\" \"%1\"", key.GetValue(null));
			}
			finally
			{
				Program.unassociateFileTypes();
			}
		}
	}
}
