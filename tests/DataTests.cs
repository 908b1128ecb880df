/*
 * Checks that the program's embedded data can be found and used the way the program uses it. UI
 * and promo images are looked up through MyFile.getEmbeddedResource. Translation and text-box
 * files are loaded through MyFile and read through CmnLocalize. Month names are checked against
 * CmnDateTime's language, and missing names must give null. Every listed shader program must
 * compile and link in its own GL window. The static constructor redirects MyFile before any test
 * in the class runs, so each test depends on that redirection.
 */
using System;
using System.IO;
using OpenTK;
using OpenTK.Graphics;
using Rendering.Platform;
using Tools.Common;
using Xunit;

namespace Gallery.Tests
{
	/// <summary>
	/// The data files ship as embedded resources of the Gallery assembly and are found through
	/// MyFile as the program finds them. MyFile.classInit reads the entry assembly, which under a
	/// test runner is the runner, so the tests point it at the Gallery assembly.
	/// </summary>
	public class DataTests
	{
		static DataTests()
		{
			// Calling into AppHost also runs AppHost's static constructor, which calls
			// useGalleryData itself and starts the background form thread. No form is created
			// here; that only happens in AppHost.run.
			AppHost.useGalleryData();
		}

		/// <summary>
		/// The text is read before dispose, so it outlives the file object. For a name that is not
		/// there, MissingDataFileIsNotFound expects null back from this helper.
		/// </summary>
		static string loadText(string path, string name)
		{
			MyFile file = new MyFile(path, name);
			file.loadTextFromFile();
			string text = file.fileText;
			file.dispose();
			return text;
		}

		[Theory]
		[InlineData("icon-dismiss.png")] [InlineData("icon-checkmark.png")] [InlineData("icon-x-mark.png")]
		[InlineData("arrow-45.png")] [InlineData("icon-arrow-left.png")] [InlineData("icon-arrow-right.png")]
		[InlineData("icon-fullscreen-off.png")] [InlineData("icon-fullscreen-on.png")] [InlineData("icon-admin.png")]
		[InlineData("icon-lock.png")] [InlineData("icon-help.png")] [InlineData("icon-save.png")]
		[InlineData("icon-print.png")] [InlineData("icon-options.png")] [InlineData("icon-apps.png")]
		[InlineData("icon-metadata.png")] [InlineData("icon-panorama.png")] [InlineData("icon-animation.png")]
		[InlineData("icon-background.png")] [InlineData("icon-split-screen.png")] [InlineData("icon-language.png")]
		[InlineData("icon-shuffle.png")] [InlineData("icon-subfolders.png")] [InlineData("icon-interval.png")]
		[InlineData("icon-forward.png")] [InlineData("icon-move-mode.png")] [InlineData("icon-360-lines.png")]
		[InlineData("icon-animate-view.png")] [InlineData("icon-menu.png")] [InlineData("icon-photo.png")]
		[InlineData("icon-folder.png")] [InlineData("icon-arrow-up.png")] [InlineData("icon-play.png")]
		[InlineData("icon-pause.png")] [InlineData("icon-pc.png")] [InlineData("icon-drive.png")]
		[InlineData("icon-rotate.png")] [InlineData("selected.png")] [InlineData("yin-yang.png")]
		[InlineData("fade-edge.png")] [InlineData("fade-corner.png")]
		public void UiImageIsFoundAsPng(string name)
		{
			// The folder is given as a path with the [APP_DATA] token and the file name
			// separately, as the program's own lookups pass them.
			using (Stream s = MyFile.getEmbeddedResource(@"[APP_DATA]\ui", name))
			{
				Assert.NotNull(s);
				byte[] head = new byte[8];
				s.Read(head, 0, 8);
				// These are the eight bytes of the standard PNG signature, so a resource that is
				// found but holds other data fails here.
				Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, head);
			}
		}

		[Theory]
		[InlineData("mira-blaze-31.png")]
		[InlineData("tallarex-arcade-promo.png")]
		public void PromoImageIsFound(string name)
		{
			// Unlike the ui folder, this folder path ends in a backslash, so the test also checks
			// that this form resolves.
			using (Stream s = MyFile.getEmbeddedResource(@"[APP_DATA]\promo\", name))
				Assert.NotNull(s);
		}

		[Theory]
		[InlineData("general.local.txt")]
		[InlineData("date-time.local.txt")]
		[InlineData("units.local.txt")]
		public void TranslationTableLoadsAndFallsBackToTheKey(string name)
		{
			MyString data = new MyString();
			data.theString = loadText(@"[APP_DATA]\local", name);
			Assert.NotNull(data.theString);
			CmnLocalize localizer = new CmnLocalize(data);
			// A false noDataSetYet shows that the constructor took the loaded table text.
			Assert.False(localizer.noDataSetYet);
			localizer.setLanguage("de", "DE");
			Assert.Equal("Cancel", localizer.translate("Cancel"));
		}

		[Theory]
		[InlineData("help.local.txt", "HELP\n\n")]
		[InlineData("about.local.txt", "ABOUT\n\n")]
		public void TextBoxFileGivesEnglishTextForAnyLanguage(string name, string start)
		{
			MyString data = new MyString();
			data.theString = loadText(@"[APP_DATA]\local", name);
			CmnLocalize localizer = new CmnLocalize(data);
			// Finnish is chosen on purpose: the expected start is the English heading, so the
			// text-box entry must come back in English for any language.
			localizer.setLanguage("fi", "FI");
			string text = localizer.translate("TEXT");
			Assert.StartsWith(start, text);
			// The match is against a literal backslash followed by n. It passes only if escaped
			// line breaks in the file were turned into real newlines.
			Assert.DoesNotContain("\\n", text);
		}

		[Fact]
		public void ShortMonthNamesFollowTheChosenLanguage()
		{
			// The language is static state. It is set back to en/US afterwards so that later tests
			// format dates in English.
			CmnDateTime.classSetLanguage("it", "IT");
			// Month 5 under Italian gives the three-letter "mag"; the same date under English
			// gives "May".
			Assert.Equal("mag", new CmnDateTime(2024, 5, 3).newTextString("MMM"));
			CmnDateTime.classSetLanguage("en", "US");
			Assert.Equal("May", new CmnDateTime(2024, 5, 3).newTextString("MMM"));
		}

		[Fact]
		public void MissingDataFileIsNotFound()
		{
			Assert.Null(loadText(@"[APP_DATA]\local", "no-such.local.txt"));
			Assert.Null(MyFile.getEmbeddedResource(@"[APP_DATA]\ui", "no-such.png"));
		}

		/// <summary>
		/// Every program the jobs select, as CoreShader.createShaders names it, through
		/// MyShaderProg and MyShader (include splicing and the GLSL ES 3.00 rewrite) on Mesa.
		/// </summary>
		[Fact]
		public void SelectedShaderProgramsCompileAndLink()
		{
			// Each row holds the program name, vertex folder, vertex file, fragment folder and
			// fragment file. p[1] to p[4] are passed in that order to makeShader.
			const string R = @"shaders_vertex\regular", NL = @"shaders_fragment\no_lighting", RG = @"shaders_fragment\regular",
				C = @"shaders_fragment\custom", B = @"shaders_fragment\background";
			string[][] programs = {
				new[] { "color", R, "plain.vgl.txt", NL, "no_light-color.fgl.txt" },
				new[] { "rounded", R, "texcoord.vgl.txt", NL, "no_light-round-rect.fgl.txt" },
				new[] { "roundedStroke", R, "texcoord.vgl.txt", NL, "no_light-round-rect-frame.fgl.txt" },
				new[] { "texture", R, "texcoord.vgl.txt", NL, "no_light-texture.fgl.txt" },
				new[] { "blur", R, "texcoord-matrix.vgl.txt", NL, "no_light-blur.fgl.txt" },
				new[] { "blurAlpha", R, "texcoord-matrix-and-raw.vgl.txt", NL, "no_light-blur-alpha.fgl.txt" },
				new[] { "blurRounded", R, "texcoord-matrix-and-raw.vgl.txt", NL, "no_light-blur-rounded.fgl.txt" },
				new[] { "blurRoundStroke", R, "texcoord-matrix-and-raw.vgl.txt", NL, "no_light-blur-round-frame.fgl.txt" },
				new[] { "texturePixels", R, "texcoord.vgl.txt", NL, "no_light-pixel-texture.fgl.txt" },
				new[] { "color_texture", R, "texcoord.vgl.txt", NL, "no_light-color-texture.fgl.txt" },
				new[] { "scale_texture", R, "texcoord-matrix.vgl.txt", NL, "no_light-color-texture.fgl.txt" },
				new[] { "ui_radialFade", @"shaders_vertex\custom", "ui-radial-fade.vgl.txt", C, "ui-radial-fade.fgl.txt" },
				new[] { "noMaps", R, "vertex-normal.vgl.txt", RG, "no_maps.fgl.txt" },
				new[] { "noMaps_noSpec", R, "vertex-normal.vgl.txt", RG, "no_maps-no_spec.fgl.txt" },
				new[] { "diffuse", R, "vertex-normal-texcoord.vgl.txt", RG, "diffuse.fgl.txt" },
				new[] { "diffuse_noSpec", R, "vertex-normal-texcoord.vgl.txt", RG, "diffuse-no_spec.fgl.txt" },
				new[] { "laser", R, "normal.vgl.txt", C, "laser.fgl.txt" },
				new[] { "backCube", R, "background.vgl.txt", B, "cube-effect.fgl.txt" },
				new[] { "backEACube", R, "background.vgl.txt", B, "eac-effect.fgl.txt" },
				new[] { "backFlat360", R, "background.vgl.txt", B, "2d-360-effect.fgl.txt" },
				new[] { "backEquirect", R, "background.vgl.txt", B, "equirect-effect.fgl.txt" },
				new[] { "backFisheye", R, "background.vgl.txt", B, "fisheye-effect.fgl.txt" },
				new[] { "backStitchedHorz", R, "background.vgl.txt", B, "stitched-horz-effect.fgl.txt" },
				new[] { "backStitchedVert", R, "background.vgl.txt", B, "stitched-vert-effect.fgl.txt" },
				new[] { "backLongLat", R, "background.vgl.txt", B, "long-lat-effect.fgl.txt" },
			};
			// The window gives 32-bit colour, a 24-bit depth buffer and an 8-bit stencil buffer.
			// Making it current gives the compile calls a live context without starting the form.
			using (GameWindow window = new GameWindow(64, 64, new GraphicsMode(32, 24, 8)))
			{
				window.MakeCurrent();
				string failed = "";
				foreach (string[] p in programs)
				{
					MyShaderProg prog = new MyShaderProg();
					prog.makeShader(p[1], p[2], p[3], p[4]);
					prog.compileAndLink();
					// OpenGL never hands out 0 as a program object, so 0 means no program was
					// made. Failing names are collected so that one assertion reports all of them.
					if (!prog.isGood() || prog.programID == 0)
						failed += p[0] + " ";
				}
				Assert.Equal("", failed);
			}
		}
	}
}
