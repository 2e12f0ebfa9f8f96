/*
 * Saved payee entity; the database refuses a second row with the same NormalizedName, while
 * DisplayName keeps the typed form.
 */
namespace PrintChequePro.Desktop.Domain;

public sealed class Payee
{
    public Guid Id { get; set; }

    public string DisplayName { get; set; } = string.Empty;

    public string NormalizedName { get; set; } = string.Empty;

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}
