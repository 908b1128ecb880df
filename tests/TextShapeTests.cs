using System;
using Rendering.Model;
using Rendering.Shapes;
using Xunit;

namespace Gallery.Tests {
	public class TextShapeTests {
		// MdlText lays text out in cells one line tall; these measures follow its rules with the
		// same font metrics MdlText uses.
		static readonly MdlTextFont font = new MdlTextFont(MdlFonts.normal);

		// The program loads the shared fonts at start-up, before any text is made.
		public TextShapeTests() { MdlText.classInit(); }

		static float blankLeft(char c) { return font.getKerning(100, MdlTextFont.getCharIndex(c), (char)0, c); }

		static float lineWidth(string s) {
			float w = 0;
			int last = 100;
			char lastChar = (char)0;
			foreach (char c in s) {
				int idx = MdlTextFont.getCharIndex(c);
				w += 1 - font.getKerning(last, idx, lastChar, c);
				last = idx;
				lastChar = c;
			}
			return w - font.getKerning(last, 100, lastChar, (char)0);
		}

		static MdlMesh buildMesh(MdlText text) {
			text.createModel();
			return text.model.meshArray[0];
		}

		[Fact]
		public void LineIsLaidOutAsOneQuadPerGlyphCentredOnItsWidth() {
			MdlText text = new MdlText("Hi x");
			MdlMesh mesh = buildMesh(text);

			Assert.Equal(3 * 12, mesh.numLocs);
			Assert.Equal(3 * 8, mesh.numUVs);
			Assert.Equal(3 * 6, text.model.groupArray[0].numIndices);
			Assert.Equal(lineWidth("Hi x") / 2, text.getRadiusX(), 4);
			// Top-left corner of 'H': its blank left edge sits at the line's left end, the top at 0.5.
			Assert.Equal(-lineWidth("Hi x") / 2 - blankLeft('H'), mesh.locArray[0], 4);
			Assert.Equal(0.5f, mesh.locArray[1], 4);
			Assert.Equal(-0.5f, mesh.locArray[4], 4);
		}

		[Fact]
		public void WrappedLineBreaksAtTheSpaceAndDropsItsTrailingBlank() {
			MdlText text = new MdlText("ab abc");
			text.setMaxLineWidth(lineWidth("abc") + 0.001);
			MdlMesh mesh = buildMesh(text);

			Assert.Equal(5 * 12, mesh.numLocs);
			// First line "ab" is centred without the space; the second line starts one line lower.
			Assert.Equal(-lineWidth("ab") / 2 - blankLeft('a'), mesh.locArray[0], 4);
			Assert.Equal(0.5f, mesh.locArray[12 + 1], 4);
			Assert.Equal(-0.5f, mesh.locArray[24 + 1], 4);
			Assert.Equal(-lineWidth("abc") / 2 - blankLeft('a'), mesh.locArray[24], 4);
			Assert.Equal(lineWidth("abc") / 2, text.getRadiusX(), 4);
		}

		[Fact]
		public void DigitPaddedWithFigureSpaceIsAsWideAsTwoDigits() {
			Assert.Equal(new MdlText("07").getRadiusX(), new MdlText("\u20077").getRadiusX(), 4);
		}

		[Fact]
		public void AccentAndCopyrightReserveTheExtraQuadsOfTheFirstPass() {
			MdlText text = new MdlText("e\u00E9\u00A9", true);
			MdlMesh mesh = buildMesh(text);

			// 'e' one quad, 'é' one extra, '©' two extra.
			Assert.Equal(6 * 12, mesh.numLocs);
			Assert.Equal(6 * 12, mesh.numNormals);
			Assert.Equal(6 * 6, text.model.groupArray[0].numIndices);
			Assert.True(UniChar.hasAccent('\u00E9'));
			Assert.False(UniChar.hasAccent('\u00DF'));
			// The extra quad of 'é' has no area, so only the composed glyph shows.
			Assert.Equal(mesh.locArray[24], mesh.locArray[30]);
			Assert.Equal(mesh.locArray[25], mesh.locArray[28]);
		}

		[Fact]
		public void CharacterMissingFromTheAtlasFallsBackToOneImage() {
			MdlText text = new MdlText("a\u4E00");
			text.createModel();

			Assert.True(text.useCustomImage);
			Assert.True(text.requiresCustomImage());
		}

		// Nearest point of the arc's centre circle, within the sweep lo..hi degrees.
		static double[] nearestOnArc(double x, double y, double R, double lo, double hi) {
			double ang = Math.Atan2(y, x) * 180 / Math.PI;
			while (ang < lo - 180) ang += 360;
			while (ang > lo + 180) ang -= 360;
			ang = Math.Max(lo, Math.Min(hi, ang)) * Math.PI / 180;
			return new double[] { R * Math.Cos(ang), R * Math.Sin(ang) };
		}

		static void assertOnTubeAndOutward(ShapeCore s, double R, double r, double a0, double a1) {
			double lo = Math.Min(a0, a1), hi = Math.Max(a0, a1);
			float[] L = s.locArray;
			for (int i = 0; i < s.numVertices * 3; i += 3) {
				double[] p = nearestOnArc(L[i], L[i + 1], R, lo, hi);
				double dx = L[i] - p[0], dy = L[i + 1] - p[1];
				Assert.Equal(r, Math.Sqrt(dx * dx + dy * dy + L[i + 2] * L[i + 2]), 4);
			}
			for (int t = 0; t < s.numIndices; t += 3) {
				int a = s.indiceArray[t] * 3, b = s.indiceArray[t + 1] * 3, c = s.indiceArray[t + 2] * 3;
				double ux = L[b] - L[a], uy = L[b + 1] - L[a + 1], uz = L[b + 2] - L[a + 2];
				double vx = L[c] - L[a], vy = L[c + 1] - L[a + 1], vz = L[c + 2] - L[a + 2];
				double nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
				// The domes close on a pole, where a face may have no area.
				if (nx * nx + ny * ny + nz * nz < 1e-12) continue;
				double cx = (L[a] + L[b] + L[c]) / 3, cy = (L[a + 1] + L[b + 1] + L[c + 1]) / 3, cz = (L[a + 2] + L[b + 2] + L[c + 2]) / 3;
				double[] p = nearestOnArc(cx, cy, R, lo, hi);
				Assert.True(nx * (cx - p[0]) + ny * (cy - p[1]) + nz * cz > 0);
			}
		}

		[Fact]
		public void TorusArcHasOneRingPerStepOnTheTubeWoundOutward() {
			ShapeTorus torus = new ShapeTorus(2.0, 0.5, 8, 6, 0.0, 90.0, false);

			Assert.Equal(9 * 6, torus.numVertices);
			Assert.Equal(8 * 6 * 6, torus.numIndices);
			assertOnTubeAndOutward(torus, 2.0, 0.5, 0.0, 90.0);
			// A closed ring without UVs reuses its first ring; UVs add a seam ring and a seam per ring.
			Assert.Equal(8 * 6, new ShapeTorus(2.0, 0.5, 8, 6, 0.0, 360.0).numVertices);
			Assert.Equal(9 * 7, new ShapeTorus(2.0, 0.5, 8, 6, 0.0, 360.0, true).numVertices);
		}

		[Fact]
		public void TorusWithNegativeSweepStillWindsOutward() {
			ShapeTorus torus = new ShapeTorus(2.0, 0.5, 8, 6, 90.0, -30.0, false);

			Assert.Equal(90.0, torus.angleStart);
			assertOnTubeAndOutward(torus, 2.0, 0.5, -30.0, 90.0);
		}

		[Fact]
		public void RoundEndCapsReachOneTubeRadiusBeyondEachEnd() {
			// Quarter arc from +X to +Y: the start cap bulges to -Y, the end cap to -X.
			ShapeCore s = ShapeTorus.newTorusWithEndCaps(2.0, 0.5, 8, 8, 0.0, 90.0, ShapeCore.ShapeCaps.roundFull, ShapeCore.ShapeCaps.roundFull);
			double minX = 0, minY = 0;
			for (int i = 0; i < s.numVertices; i++) {
				minX = Math.Min(minX, s.locArray[i * 3]);
				minY = Math.Min(minY, s.locArray[i * 3 + 1]);
			}
			Assert.Equal(-0.5, minX, 4);
			Assert.Equal(-0.5, minY, 4);
			Assert.True(s.numVertices > new ShapeTorus(2.0, 0.5, 8, 8, 0.0, 90.0).numVertices);
			assertOnTubeAndOutward(s, 2.0, 0.5, 0.0, 90.0);

			ShapeCore open = ShapeTorus.newTorusWithEndCaps(2.0, 0.5, 8, 8, 0.0, 90.0, ShapeCore.ShapeCaps.none, 0);
			Assert.Equal(9 * 8, open.numVertices);
		}
	}
}
