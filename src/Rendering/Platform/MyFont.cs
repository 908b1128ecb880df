/*
 * Builds a GDI+ font and string format from a language code, a region code, a size and a bold
 * flag, then measures text in that font. createFont lazily creates one static 8x8 bitmap and its
 * Graphics, and every MyFont and MyTextMeasure shares them for height and string measurement.
 * Measuring therefore relies on at least one MyFont having been created first. MyTextMeasure reads
 * the font's internal fields and returns a text span plus margins that are padded by one unit on
 * each side.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
#pragma warning disable 1591

namespace Rendering.Platform
{
    public class MyFont
    {
        public double fontSize;
        /// <summary>
        /// Height in the font's units, taken from Font.GetHeight on the shared graphics.
        /// Measurement counts lines in multiples of this value.
        /// </summary>
        public double fullHeight; // nominal line height

        internal Font textFont;
        internal StringFormat textFormat;
        internal bool textIsRightToLeft;

        /// <summary>
        /// Set to true before the constructor calls createFont, so a new format starts with centre
        /// alignment.
        /// </summary>
        internal bool centered; // normally true

        public MyFont(string languageCode, string regionCode, double fontSize, bool bold)
        {
            textFont = null;
            textFormat = null;
            textIsRightToLeft = false;
            centered = true;
            createFont(languageCode, regionCode, fontSize, bold);
        }
        private static FontFamily getFontFamily(string familyName)
        {
            // Returns null when the family can't be created, which lets the caller try the next
            // name in a chain.
            try { return new FontFamily(familyName); } catch { return null; }
        }
        public void dispose()
        {
            if (textFormat != null)
            { textFormat.Dispose(); textFormat = null; }
            if (textFont != null)
            { textFont.Dispose(); textFont = null; }
            textIsRightToLeft = false;
        }
        /// <summary>
        /// Used only as a measuring surface. It is created once per process and never drawn to.
        /// </summary>
        private static Bitmap textDudImage = null;
        private static Graphics textDudGraphics = null;
        public void createFont(string languageCode, string regionCode, double fontSize, bool bold)
        {
            if (textDudGraphics == null)
            {
                textDudImage = new Bitmap(8, 8);
                textDudGraphics = Graphics.FromImage(textDudImage);
                textDudGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            }
            this.fontSize = fontSize;
            // Only the codes ar, fa, he and ur switch the format to right-to-left. The comparison
            // is exact and case-sensitive.
            textIsRightToLeft =
                 languageCode.Equals("ar") || languageCode.Equals("fa") || languageCode.Equals("he") || languageCode.Equals("ur");
            if (textIsRightToLeft)
                textFormat = new StringFormat(StringFormatFlags.DirectionRightToLeft | StringFormatFlags.NoClip);
            else if (centered)
                textFormat = new StringFormat(StringFormatFlags.NoClip);
            else
                textFormat = new StringFormat(StringFormatFlags.NoClip);
            if (centered && (textFormat != null))
                textFormat.Alignment = StringAlignment.Center;
            FontFamily alternateFontFamily = null;
            FontStyle alternateFontStyle = bold ? FontStyle.Bold : FontStyle.Regular;
            if (languageCode.Equals("zh"))
            {
                // These region codes get a single candidate family. Every other zh region tries up
                // to four families in order and stops at the first one that can be created.
                if (regionCode.Equals("Hant") || regionCode.Equals("TW") || regionCode.Equals("HK") || regionCode.Equals("MO") || regionCode.Equals("CHT"))
                {
                    // Choosing this family forces Regular style, so bold is dropped here.
                    if (alternateFontFamily == null) { alternateFontFamily = getFontFamily("Microsoft YaHei"); alternateFontStyle = FontStyle.Regular; }
                }
                else
                {
                    if (alternateFontFamily == null) { alternateFontFamily = getFontFamily("Microsoft YaHei"); alternateFontStyle = FontStyle.Regular; }
                    if (alternateFontFamily == null) { alternateFontFamily = getFontFamily("SimSun"); }
                    if (alternateFontFamily == null) { alternateFontFamily = getFontFamily("SimHei"); }
                    if (alternateFontFamily == null) { alternateFontFamily = getFontFamily("KaiTi"); }
                }
            }
            // Non-Chinese text, or Chinese text with no usable family, falls back to the generic
            // sans-serif family.
            if (alternateFontFamily != null)
                textFont = new Font(alternateFontFamily.Name, (float)(fontSize), alternateFontStyle);
            else
                textFont = new Font(FontFamily.GenericSansSerif, (float)(fontSize), alternateFontStyle);
            fullHeight = textFont.GetHeight(textDudGraphics);
        }
        public void setCentered(bool centered)
        {
            // The alignment is touched only on a real change. If no format exists yet, only the
            // flag is recorded.
            if (centered != this.centered)
            {
                if ((textFormat != null))
                {
                    if (centered)
                        textFormat.Alignment = StringAlignment.Center;
                    else
                        textFormat.Alignment = StringAlignment.Near;
                }
            }
            this.centered = centered;
        }
        public class MyTextMeasure
        {
            /// <summary>
            /// Origin point for unbounded measurement, so a line is not wrapped.
            /// </summary>
            private static PointF textZeroPoint = new PointF(0, 0);
            public double spanX;
            public double spanY;

            public double marginL;
            public double marginB;
            public double marginR;
            public double marginT;
            public double maxLineWidth;

            public MyTextMeasure(string theText, MyFont fontSpecs, double maxLineWidth)
            {
                measureText(theText, fontSpecs, maxLineWidth);
            }
            public void measureText(string theText, MyFont fontSpecs, double maxLineWidth)
            {
                this.maxLineWidth = maxLineWidth;
                double marginX = 0;
                double marginY = 0;
                // A width of zero means no wrapping. Any other value makes GDI+ wrap the text at
                // that width.
                if (maxLineWidth != 0)
                { // figure out how this text will be broken using the given line width and then measure
                    SizeF textSize;
                    if (fontSpecs.textFormat != null)
                        textSize = textDudGraphics.MeasureString(theText, fontSpecs.textFont, (int)(maxLineWidth + 0.5), fontSpecs.textFormat);
                    else
                        textSize = textDudGraphics.MeasureString(theText, fontSpecs.textFont, (int)(maxLineWidth + 0.5));
                    // Rounds to the nearest whole line. For example, a height of 47 with a
                    // fullHeight of 15 gives 3.13 + 0.5, which truncates to 3 lines, so spanY is
                    // 45 and marginY is 2.
                    int Lines = (int)(textSize.Height / fontSpecs.fullHeight + 0.5);
                    spanX = maxLineWidth;
                    spanY = fontSpecs.fullHeight * Lines;
                    // Because spanX now equals the measured width, marginX works out to 0.
                    spanX = textSize.Width;
                    marginX = textSize.Width - spanX;
                    marginY = textSize.Height - spanY;
                }
                else if (theText.Contains("\n"))
                { // break the text on embedded line breaks and measure text in each piece
                    string[] Lines = theText.Split('\n');
                    int N = Lines.Length;
                    spanX = 0;
                    // Each piece counts as a full line, empty ones included. "ab\n\ncd" gives
                    // three lines, and a trailing "\n" adds one.
                    spanY = fontSpecs.fullHeight * N;
                    for (int k = 0; k < N; k++)
                    {
                        if (Lines[k].Length > 0)
                        {
                            SizeF textSize = textDudGraphics.MeasureString(Lines[k], fontSpecs.textFont, textZeroPoint, fontSpecs.textFormat);
                            if (textSize.Width > spanX) spanX = textSize.Width;
                            // Overwritten for each non-empty piece, so the last non-empty line
                            // sets the vertical margin.
                            marginY = textSize.Height - fontSpecs.fullHeight;
                        }
                    }
                }
                else
                { // measure the size of the single line of text with no longer then one line
                    SizeF textSize = textDudGraphics.MeasureString(theText, fontSpecs.textFont, textZeroPoint, fontSpecs.textFormat);
                    spanX = textSize.Width;
                    spanY = fontSpecs.fullHeight;
                    marginY = textSize.Height - spanY;
                }
                // The same vertical excess applies to both top and bottom, while the horizontal
                // excess is split between left and right.
                marginB = marginY;
                marginT = marginY;
                marginL = marginX / 2;
                marginR = marginL;
                marginB = marginB + 1; // pad a bit in all directions to allow for anomalies caused by font aliasing
                marginT = marginT + 1;
                marginL = marginL + 1;
                marginR = marginR + 1;
            }
        }

    }
}
