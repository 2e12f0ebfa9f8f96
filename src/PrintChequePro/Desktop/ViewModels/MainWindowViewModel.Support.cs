/*
 * Plain data types for the main window view model: option records for banks, crossings, printers
 * and alignment presets, event arguments carrying an amount, a selectable payee, one preview
 * field's layout, and the shapes used to export an alignment preset.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;

namespace PrintChequePro.Desktop.ViewModels;

public sealed record BankOption(Guid Id, string Name);

public sealed record CrossingOption(string Key, string Label);

public sealed record PrinterOption(string Name, string DisplayName);

public sealed record AlignmentPresetOption(Guid Id, string Name, bool IsBuiltIn);

public sealed class UpgradeRequiredEventArgs(decimal amount) : EventArgs
{
    public decimal Amount { get; } = amount;
}

public partial class PayeeOption(Guid id, string displayName, DateTimeOffset createdAt) : ObservableObject
{
    public Guid Id { get; } = id;
    public string DisplayName { get; } = displayName;
    public DateTimeOffset CreatedAt { get; } = createdAt;

    /// <summary>
    /// The toolkit's source generator turns this field into an IsSelected property that raises
    /// change notifications, which is why the class is partial.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;
}

public sealed record ChequePreviewFieldViewModel(
    string Key,
    string Value,
    double Left,
    double Top,
    double Width,
    double FontSize,
    TextAlignment Alignment,
    Windows.UI.Text.FontWeight Weight,
    double Rotation);

public sealed record AlignmentPresetExport(int Schema, string BankName, string PresetName, List<AlignmentPresetFieldExport> Fields);
public sealed record AlignmentPresetFieldExport(string Key, decimal XMm, decimal YMm, string Alignment);
