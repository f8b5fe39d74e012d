// Stand-in for Aspose.BarCode (not served by NuGet here): the members that BarcodeService calls,
// drawing the EAN-13 image with ZXing.Net's writer.
using System.Drawing;
using System.Linq;
using ZXing;
using ZXing.Common;

namespace Aspose.BarCode.Generation
{
    public enum EncodeTypes
    {
        EAN13
    }

    public class BarcodeGenerator
    {
        private readonly string _codeText;

        public BarcodeGenerator(EncodeTypes encodeType, string codeText)
        {
            _codeText = codeText;
        }

        /// <summary>
        /// Draws the bars with the digits under them. The text's digits are padded with zeros on the left
        /// to the 12 digits before the check digit; a 13-digit text keeps its own check digit.
        /// </summary>
        public Bitmap GenerateBarCodeImage()
        {
            var digits = new string((_codeText ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digits.Length < 13)
                digits = digits.PadLeft(12, '0');

            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.EAN_13,
                Options = new EncodingOptions { Width = 190, Height = 80, Margin = 10 }
            };

            return writer.Write(digits);
        }
    }
}
