/*
 * Key-value row for application settings, both stored as text.
 */
namespace PrintChequePro.Desktop.Domain;

public sealed class AppSetting
{
    public string Key { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}
