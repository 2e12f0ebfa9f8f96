/*
 * Entity for a bank's cheque template: page size in millimetres plus its alignment presets.
 */
namespace PrintChequePro.Desktop.Domain;

public sealed class BankTemplate
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public decimal WidthMm { get; set; }

    public decimal HeightMm { get; set; }

    public List<AlignmentPreset> Presets { get; set; } = [];
}
