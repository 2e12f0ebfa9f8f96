/*
 * Entity for one printer's field layout on a bank template, linked by BankTemplateId and holding
 * one FieldPosition per field.
 */
namespace PrintChequePro.Desktop.Domain;

public sealed class AlignmentPreset
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string PrinterName { get; set; } = string.Empty;

    public bool IsBuiltIn { get; set; }

    public Guid BankTemplateId { get; set; }

    public BankTemplate? BankTemplate { get; set; }

    public List<FieldPosition> Fields { get; set; } = [];
}
