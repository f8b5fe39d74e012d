/*
 * Layout of a tag sheet: paper size, spacing, tag size, margins, column and line counts, barcode
 * height, and optional zoom and font sizes.
 */
namespace ERP_PrinterCommom.Models;

public class TagPattern
{
    public decimal PaperHeight { get; set; }
    public decimal PaperWidth { get; set; }
    public decimal HorizontalSpace { get; set; }
    public decimal VerticalSpace { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal MarginLeft { get; set; }
    public decimal MarginTop { get; set; }
    public int Columns { get; set; }
    public int Lines { get; set; }
    /// <summary>
    /// Zoom, FontSize and PriceSize are nullable, so an absent value stays distinct from zero.
    /// </summary>
    public decimal? Zoom { get; set; }
    public decimal HeightEAN { get; set; }
    public int? FontSize { get; set; }
    public int? PriceSize { get; set; }
}
