/*
 * Entity placing one field, named by FieldKey, within a preset: millimetre offset and width, font
 * size in points, and alignment, Left by default.
 */
namespace PrintChequePro.Desktop.Domain;

public sealed class FieldPosition
{
    public Guid Id { get; set; }

    public Guid AlignmentPresetId { get; set; }

    public string FieldKey { get; set; } = string.Empty;

    public decimal XMm { get; set; }

    public decimal YMm { get; set; }

    public decimal WidthMm { get; set; }

    public decimal FontSizePt { get; set; }

    public string Alignment { get; set; } = "Left";
}
