/*
 * Exports a cheque from a freshly seeded template to a temporary PDF and reads the raw file as
 * text, so each assertion checks the page box, the drawn strings or the crossing strokes for one
 * crossing style.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using PrintChequePro.Desktop.Data;
using PrintChequePro.Desktop.Domain;
using PrintChequePro.Desktop.Printing;

namespace PrintChequePro.Desktop.Tests;

public sealed class ChequePdfExporterTests
{
    [Fact]
    public void Save_WritesTheChequeOnAPageOfTheTemplateSize()
    {
        // crossAcPayeeBearer draws the A/C PAYEE ONLY text together with the XXXX mark.
        var pdf = Export("crossAcPayeeBearer");

        // Page width check: 178 mm ÷ 25.4 × 72 = 504.567 pt.
        Assert.StartsWith("%PDF-1.4", pdf);
        // 178 × 89 mm in points.
        Assert.Contains("/MediaBox [0 0 504.567 252.283]", pdf);
        var text = Text(pdf);
        Assert.Contains("John Smith", text);
        Assert.Contains("80,000.00", text);
        Assert.Contains("13122026", text);
        Assert.Contains("Rupees Eighty Thousand Only", text);
        Assert.Contains("A/C PAYEE ONLY", text);
        Assert.Contains("XXXX", text);
    }

    [Fact]
    public void Save_PrintsTheCrossingWithoutTheBearerMarkForACrossingWithoutBearer()
    {
        var pdf = Export("crossAcPayee");
        var text = Text(pdf);

        Assert.Contains("A/C PAYEE ONLY", text);
        // The 1.2 mm offset becomes 1.2 ÷ 25.4 × 72 ≈ 3.402 pt, the y matched in the move-to and
        // line-to of the stroke.
        Assert.DoesNotContain("XXXX", text);
        // The top bar sits 1.2 mm above the origin in the rotated frame, above the text.
        Assert.Matches(@"\n0 3\.402 m [\d.]+ 3\.402 l S\r?\n", pdf);
    }

    [Fact]
    public void Save_DrawsNoCrossingForNoCrossing()
    {
        var pdf = Export("noCross");

        Assert.DoesNotContain("A/C PAYEE ONLY", Text(pdf));
        Assert.DoesNotContain("XXXX", Text(pdf));
        // The crossing is the only rotated drawing on the page.
        Assert.DoesNotContain(" cm", pdf);
    }

    /// <summary>
    /// Prints against one bank's seeded ink-tank preset, reads the PDF back as text and deletes the
    /// file even when the export throws.
    /// </summary>
    private static string Export(string crossing)
    {
        // Each export gets its own seeded database, disposed before the caller inspects the text.
        using var database = new TestDatabase();
        using var context = database.Open();
        var template = context.BankTemplates
            .Include(item => item.Presets)
            .ThenInclude(preset => preset.Fields)
            .Single(item => item.Name == "Sampath Bank");
        var preset = template.Presets.Single(item => item.Name == SeedData.InkTankPresetName);
        var path = Path.Combine(Path.GetTempPath(), $"cheque-{Guid.NewGuid():N}.pdf");
        try
        {
            ChequePdfExporter.Save(path, template, preset, new ChequeDraft(
                "John Smith",
                "80,000.00",
                "Rupees Eighty Thousand Only",
                new DateOnly(2026, 12, 13),
                crossing));
            return File.ReadAllText(path);
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Every shown string in page order; figures and date digits are shown one character each.
    /// </summary>
    private static string Text(string pdf) =>
        string.Concat(Regex.Matches(pdf, @"\((.*?)\) Tj").Select(match => match.Groups[1].Value));
}
