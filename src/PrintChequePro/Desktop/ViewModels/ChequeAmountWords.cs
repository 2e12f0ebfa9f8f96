/*
 * Turns a typed amount into cheque text: grouped figures with two decimals, or the amount in words
 * as "Rupees … and Cents … Only". Commas and outer spaces are stripped first, and parsing uses the
 * invariant culture, so only a dot marks decimals. Whole numbers are spelled in billion, million
 * and thousand groups, each spelled from two fixed word tables.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using PrintChequePro.Desktop.Data;
using PrintChequePro.Desktop.Domain;
using PrintChequePro.Desktop.Printing;
using Windows.Graphics.Printing;
using Windows.UI.Popups;
using Windows.ApplicationModel.DataTransfer;
using WinRT.Interop;

namespace PrintChequePro.Desktop.ViewModels;

internal static class ChequeAmountWords
{
    private static readonly string[] Ones = ["", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen"];
    private static readonly string[] Tens = ["", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety"];

    public static string FormatAmount(string amount)
    {
        // Without AllowThousands or AllowLeadingSign, a minus sign or stray text fails to parse,
        // and the trimmed input comes back unchanged; "1234.5" becomes "1,234.50".
        var normalized = amount.Replace(",", "").Trim();
        return decimal.TryParse(normalized, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value)
            ? value.ToString("#,0.00", CultureInfo.InvariantCulture)
            : amount.Trim();
    }

    public static string FromAmount(string amount)
    {
        var normalized = amount.Replace(",", "").Trim();
        // The pattern allows only digits with at most two decimals, so the cents are whole.
        // Anything else, or any amount over 999,999,999,999, gives an empty string.
        if (!Regex.IsMatch(normalized, @"^\d+(\.\d{0,2})?$") ||
            !decimal.TryParse(normalized, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value) ||
            value > 999_999_999_999m)
        {
            return "";
        }
        // "1,250.5" gives 1250 rupees and 50 cents, which reads "Rupees One Thousand Two Hundred
        // Fifty and Cents Fifty Only". Zero cents add no cents phrase.
        var rupees = decimal.ToInt64(decimal.Truncate(value));
        var cents = decimal.ToInt32((value - rupees) * 100);
        return $"Rupees {Words(rupees)}{(cents > 0 ? $" and Cents {Words(cents)}" : "")} Only";
    }

    private static string Words(long value)
    {
        // Zero appears only for the rupees part, since zero cents are never spelled; "0.50" reads
        // "Rupees Zero and Cents Fifty Only".
        if (value == 0)
        {
            return "Zero";
        }

        (long, string)[] scales = [(1_000_000_000, "Billion"), (1_000_000, "Million"), (1_000, "Thousand")];
        var parts = new List<string>();
        foreach (var (size, name) in scales)
        {
            // Each scale takes a quotient that stays below 1000, and the 999,999,999,999 limit
            // keeps this true for billions as well.
            if (value >= size)
            {
                parts.Add($"{BelowThousand(value / size)} {name}");
                value %= size;
            }
        }
        if (value > 0)
        {
            parts.Add(BelowThousand(value));
        }
        return string.Join(" ", parts);
    }

    private static string BelowThousand(long value)
    {
        var parts = new List<string>();
        if (value >= 100)
        {
            parts.Add($"{Ones[(int)(value / 100)]} Hundred");
            value %= 100;
        }
        // Values from 1 to 19 index Ones directly. From 20 up, the tens word is added and only the
        // units digit remains, so 45 becomes "Forty Five".
        if (value >= 20)
        {
            parts.Add(Tens[(int)(value / 10)]);
            value %= 10;
        }
        if (value > 0)
        {
            parts.Add(Ones[(int)value]);
        }
        return string.Join(" ", parts);
    }
}
