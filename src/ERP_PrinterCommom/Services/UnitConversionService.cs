/*
 * Converts centimetres to whole hi, millimetres and pixels. Math.Round on a decimal rounds
 * midpoints to even, so CmToMm(2.45m) gives 24.
 */
using System;

namespace ERP_PrinterCommom.Services;

public class UnitConversionService
{
    /// <summary>
    /// For example, CmToHi(2.54m) gives 100.
    /// </summary>
    public static int CmToHi(decimal cm)
    {
        // 1cm = 39,3700787 hi
        return (int)Math.Round((cm / 2.54m) * 100);
    }

    public static int CmToMm(decimal cm)
    {
        // 1cm = 10 mm
        return (int)Math.Round(cm * 10m);
    }
    
    public static int CmToPx(decimal cm)
    {
        // 1cm = 37,795275591 px
        return (int)Math.Round(cm * 37.795275591m);
    }
}
