/*
 * Turns a barcode string into an EAN-13 image with the Aspose generator and returns the resulting
 * Bitmap.
 */
using System.Drawing;
using Aspose.BarCode.Generation;

namespace ERP_PrinterCommom.Services
{
    public class BarcodeService
    {
        public static Bitmap GenerateEan13Img(string barcode)
        {
            BarcodeGenerator generator = new BarcodeGenerator(EncodeTypes.EAN13, barcode);

            var image = generator.GenerateBarCodeImage();

            return image;
        }
    }
}
