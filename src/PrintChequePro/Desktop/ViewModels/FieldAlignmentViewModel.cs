/*
 * Holds one cheque field's editable position together with a saved snapshot, so a view can tell
 * whether X or Y has moved since the snapshot. XMm and YMm are generated observable properties
 * over _xMm and _yMm, and every other value is fixed at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrintChequePro.Desktop.ViewModels;

public partial class FieldAlignmentViewModel : ObservableObject
{
    private decimal _savedXMm;
    private decimal _savedYMm;

    public string Key { get; }
    public string Label { get; }
    public decimal EpsonX { get; }
    public decimal EpsonY { get; }
    public decimal FontSize { get; }
    public string Alignment { get; }
    public bool IsReadOnly { get; }
    /// <summary>
    /// This is an exact decimal comparison, so moving a value back to its saved number clears the
    /// flag.
    /// </summary>
    public bool HasUnsavedChanges => XMm != _savedXMm || YMm != _savedYMm;

    public FieldAlignmentViewModel(
        string key,
        string label,
        decimal xMm,
        decimal yMm,
        decimal epsonX,
        decimal epsonY,
        decimal fontSize,
        string alignment,
        bool isReadOnly)
    {
        Key = key;
        Label = label;
        // Setting the backing fields directly makes the snapshot equal the start values and raises
        // no change notifications.
        _xMm = _savedXMm = xMm;
        _yMm = _savedYMm = yMm;
        EpsonX = epsonX;
        EpsonY = epsonY;
        FontSize = fontSize;
        Alignment = alignment;
        IsReadOnly = isReadOnly;
    }

    /// <summary>
    /// Copying the current position into the snapshot makes HasUnsavedChanges false until X or Y
    /// changes again.
    /// </summary>
    public void MarkAsSaved()
    {
        _savedXMm = XMm;
        _savedYMm = YMm;
    }

    [ObservableProperty]
    private decimal _xMm;

    [ObservableProperty]
    private decimal _yMm;
}
