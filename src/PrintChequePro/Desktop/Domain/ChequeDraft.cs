/*
 * Cheque contents for one print, with the amount and its words as text.
 */
namespace PrintChequePro.Desktop.Domain;

public sealed record ChequeDraft(string Payee, string Amount, string AmountWords, DateOnly Date, string Crossing);
