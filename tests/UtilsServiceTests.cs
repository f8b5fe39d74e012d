/*
 * Tests UtilsService text helpers. BreakLine wraps text to a pixel width and adds the line height
 * to a ref counter for each added line. SimpleEscapeText strips accents and escapes quotes and
 * backslashes.
 */
using System.Drawing;
using System.Linq;
using ERP_PrinterCommom.Services;
using Xunit;

namespace ERP_PrintIntegrator.Tests
{
    public class UtilsServiceTests
    {
        /// <summary>
        /// The small bitmap only provides a Graphics to measure with. The tests measure with the
        /// same Graphics and Font that BreakLine receives.
        /// </summary>
        private static readonly Graphics Graphics = Graphics.FromImage(new Bitmap(10, 10));
        private static readonly Font Font = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);

        [Fact]
        public void BreakLine_WrapsBetweenWords_AndGrowsHeightByLineHeightPerAddedLine()
        {
            var text = "RUA DAS ACACIAS AMARELAS, 1234 - JARDIM PRIMAVERA, CAMPO GRANDE, MS - CEP : 79000-000";
            var height = 7;

            // The arguments are a width of 120 and a line height of 10. Height starts at 7 and is
            // passed by ref.
            var result = UtilsService.BreakLine(Graphics, text, Font, 120, 10, ref height);

            var lines = result.Split('\n');
            Assert.True(lines.Length > 1);
            Assert.All(lines, line => Assert.True(Graphics.MeasureString(line, Font).Width <= 120, line));
            // Joining with single spaces gives back the input, so each break replaces exactly one
            // space.
            Assert.Equal(text, string.Join(" ", lines));
            // For example, a result of 3 lines gives 7 + 2 × 10 = 27.
            Assert.Equal(7 + (lines.Length - 1) * 10, height);
        }

        [Fact]
        public void BreakLine_CutsAWordWiderThanTheWidth()
        {
            // This 44-digit run has no spaces, so BreakLine can only cut it inside the word.
            var accessKey = "50240112345678000199650010000012341000012345";
            var height = 0;

            var result = UtilsService.BreakLine(Graphics, accessKey, Font, 80, 10, ref height);

            var lines = result.Split('\n');
            Assert.True(lines.Length > 1);
            Assert.All(lines, line => Assert.True(Graphics.MeasureString(line, Font).Width <= 80, line));
            // Plain concatenation restores the key, so cuts add no separator and drop no
            // character.
            Assert.Equal(accessKey, string.Concat(lines));
            // Height starts at 0, so 4 lines would leave it at 30.
            Assert.Equal((lines.Length - 1) * 10, height);
        }

        [Fact]
        public void BreakLine_KeepsATextThatFits()
        {
            var height = 3;

            Assert.Equal("CONSUMIDOR", UtilsService.BreakLine(Graphics, "CONSUMIDOR", Font, 280, 10, ref height));
            // A null text comes back as null. Both calls leave height at 3 because no line was
            // added.
            Assert.Null(UtilsService.BreakLine(Graphics, null, Font, 280, 10, ref height));
            Assert.Equal(3, height);
        }

        [Fact]
        public void SimpleEscapeText_RemovesAccentsAndEscapesQuoteAndBackslash()
        {
            Assert.Equal("Acucar cristal pe de moleque", UtilsService.SimpleEscapeText("Açúcar cristal pé de moleque"));
            // The quote and the backslash each get a preceding backslash. The slash in 1/2 is kept
            // as it is.
            Assert.Equal("Tubo 1/2\\\" \\\\ PVC", UtilsService.SimpleEscapeText("Tubo 1/2\" \\ PVC"));
            // A null input yields an empty string, not null.
            Assert.Equal(string.Empty, UtilsService.SimpleEscapeText(null));
        }
    }
}
