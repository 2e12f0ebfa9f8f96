/*
 * Prints one cheque page through the installed Windows driver: PrintAsync runs Print on its own
 * STA thread and reports the outcome through a task. Print makes sure the printer has a
 * cheque-sized form, registering one through winspool when missing, and uses that form or a custom
 * paper size as a portrait page whose width is the cheque height. DrawCheque rotates the drawing
 * so the landscape draft's millimetre positions land on that page, then draws each preset field.
 * Positions are millimetres converted to hundredths of an inch, the Display unit on a printer.
 */
namespace PrintChequePro.Desktop.Printing;

using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Domain;

/// <summary>
/// Prints through the standard Windows Print Spooler rather than any printer-language SDK. The app
/// draws one exact cheque page through the installed Windows printer driver and lets Windows submit
/// the page through the spooler.
/// </summary>
public static class DirectPrinter
{
    /// <summary>
    /// The default comes from a freshly built PrinterSettings; each installed name is flagged by a
    /// case-insensitive match against it, and the list is sorted by name ignoring case.
    /// </summary>
    public static IReadOnlyList<LocalPrinter> GetInstalledPrinters()
    {
        string defaultPrinter = new PrinterSettings().PrinterName;
        return PrinterSettings.InstalledPrinters
            .Cast<string>()
            .OrderBy(static name => name, StringComparer.OrdinalIgnoreCase)
            .Select(name => new LocalPrinter(name, string.Equals(name, defaultPrinter, StringComparison.OrdinalIgnoreCase)))
            .ToList();
    }

    public static Task<string> PrintAsync(string printerName, BankTemplate template, AlignmentPreset preset, ChequeDraft draft)
    {
        // RunContinuationsAsynchronously keeps code awaiting the task from running inline on the
        // printer thread when the result or exception is set.
        var completion = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The print runs on a dedicated thread so the caller is not blocked while the driver
        // works; every exception from Print faults the task instead of escaping the thread.
        var thread = new Thread(() =>
        {
            try
            {
                Print(printerName, template, preset, draft);
                completion.SetResult($"Cheque sent directly to {printerName}.");
            }
            catch (Exception exception)
            {
                completion.SetException(exception);
            }
        })
        {
            // A background thread does not keep the process alive if the app exits mid-print.
            IsBackground = true,
            Name = "Cheque Print Pro printer",
        };
        // The apartment state can only be set before Start.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return completion.Task;
    }

    // WinForms printing follows the installed printer driver's paper and coordinate mapping. The
    // reserved norlera.lk form gives the driver the exact cheque size.
    private static void Print(string printerName, BankTemplate template, AlignmentPreset preset, ChequeDraft draft)
    {
        using var document = new PrintDocument();
        document.DocumentName = "Cheque Print Pro - " + template.Name;
        document.PrinterSettings = new PrinterSettings { PrinterName = printerName, Copies = 1 };
        // IsValid is false when no installed printer has this name, so nothing is registered or
        // spooled.
        if (!document.PrinterSettings.IsValid)
        {
            throw new InvalidOperationException($"The printer '{printerName}' is not available.");
        }

        // Width and height are swapped because the page is portrait: its width is the cheque's
        // height. For an 89 by 178 mm cheque this asks for 350 by 701 hundredths of an inch.
        int requestedWidth = MmToHundredths(template.HeightMm);
        int requestedHeight = MmToHundredths(template.WidthMm);
        // Registration may silently do nothing, which is why the lookup below has a fallback.
        ChequePaperForm.EnsureAvailable(printerName, requestedWidth, requestedHeight);
        // Recreated after registration so the paper-size lookup below reads the printer's list
        // after any form was added.
        document.PrinterSettings = new PrinterSettings { PrinterName = printerName, Copies = 1 };
        // Prefers the driver's form of this name within 3 hundredths of an inch; otherwise a
        // custom paper size of the same portrait dimensions is used.
        PaperSize? paperSize = FindPrinterPaperSize(document.PrinterSettings, ChequePaperForm.FormName, requestedWidth, requestedHeight)
            ?? ChequePaperForm.CreateCustomPaperSize(template.HeightMm, template.WidthMm);
        // Portrait with zero margins, because DrawCheque applies its own 90-degree rotation and
        // hard-margin correction.
        document.DefaultPageSettings = new PageSettings(document.PrinterSettings)
        {
            PaperSize = paperSize,
            Landscape = false,
            Margins = new Margins(0, 0, 0, 0),
        };
        // With OriginAtMargins false the graphics origin is the printable area's corner, which
        // DrawCheque shifts back by the hard margins.
        document.OriginAtMargins = false;

        // Reapplies the chosen paper, orientation and margins as each page starts, so the page
        // settings match the defaults above.
        document.QueryPageSettings += (_, args) =>
        {
            args.PageSettings.PaperSize = paperSize;
            args.PageSettings.Landscape = false;
            args.PageSettings.Margins = new Margins(0, 0, 0, 0);
        };
        // The whole cheque is one page; HasMorePages false ends the job after it.
        document.PrintPage += (_, args) =>
        {
            DrawCheque(
                args.Graphics ?? throw new InvalidOperationException("Windows did not provide a print surface."),
                args.PageSettings,
                template,
                preset,
                draft);
            args.HasMorePages = false;
        };
        // Blocks this thread until the page has been rendered and spooled; exceptions from the
        // handlers surface here.
        document.Print();
    }

    /// <summary>
    /// Builds one transform that maps draft millimetres onto the rotated page, then draws every
    /// field through it.
    /// </summary>
    private static void DrawCheque(
        Graphics graphics,
        PageSettings pageSettings,
        BankTemplate template,
        AlignmentPreset preset,
        ChequeDraft draft)
    {
        // Starts from the identity transform in hundredths of an inch, so MmToDisplay values are
        // page units.
        graphics.ResetTransform();
        graphics.PageUnit = GraphicsUnit.Display;
        graphics.PageScale = 1f;

        // Hard margins are in hundredths of an inch; times 0.254 gives millimetres, negated so
        // drawing is measured from the paper edge instead of the printable area.
        float hardMarginXMm = -pageSettings.HardMarginX * 0.254f;
        float hardMarginYMm = -pageSettings.HardMarginY * 0.254f;
        // Render the application's landscape cheque draft rotated onto the portrait page.
        graphics.RotateTransform(90f, System.Drawing.Drawing2D.MatrixOrder.Append);
        // After the appended 90-degree turn maps (x, y) to (-y, x), this shift gives page x =
        // height - y and page y = x: on an 89 mm cheque, draft point (10, 5) mm lands at page (84,
        // 10) mm.
        graphics.TranslateTransform(MmToDisplay(template.HeightMm), 0f, System.Drawing.Drawing2D.MatrixOrder.Append);

        // Appended last, so the margin shift is in page coordinates rather than draft coordinates.
        graphics.TranslateTransform(MmToDisplay(hardMarginXMm), MmToDisplay(hardMarginYMm), System.Drawing.Drawing2D.MatrixOrder.Append);

        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

        // ToDictionary throws if two fields share a key ignoring case, and each lookup below
        // throws if its key is absent; the crossing field is only looked up when a crossing is
        // drawn.
        var fields = preset.Fields.ToDictionary(static field => field.FieldKey, StringComparer.OrdinalIgnoreCase);
        DrawDate(graphics, fields["date"], draft.Date);
        DrawText(graphics, fields["payee"], draft.Payee, singleLine: true);
        DrawAmountFigures(graphics, fields["amountFigures"], draft.Amount);
        // The bearer mark sits 3 mm below the bearer field's Y; for other crossings BearerText is
        // empty and DrawText draws nothing, though the field must still exist.
        DrawText(graphics, fields["bearer"], BearerText(draft.Crossing), yOffsetMm: BearerSuperimposeOffsetMm);
        DrawAmountWords(graphics, fields["amountWords"], draft.AmountWords);
        // Any crossing other than noCross draws the two bars; CrossingText supplies wording only
        // for recognised codes and an empty line otherwise.
        if (!string.Equals(draft.Crossing, "noCross", StringComparison.OrdinalIgnoreCase))
        {
            DrawCrossing(graphics, fields["crossing"], CrossingText(draft.Crossing));
        }
    }

    /// <summary>
    /// Draws the eight ddMMyyyy digits one by one at a fixed pitch; the invariant culture keeps
    /// digits and order independent of the machine's locale.
    /// </summary>
    private static void DrawDate(Graphics graphics, FieldPosition field, DateOnly date)
    {
        string digits = date.ToString("ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture);
        // Each digit advances by half the font's em size in millimetres plus the fixed digit spacing.
        decimal digitPitchMm = field.FontSizePt * 0.5m * 25.4m / 72m + DateDigitSpacingMm;

        using var font = new Font("Arial", (float)field.FontSizePt, FontStyle.Regular, GraphicsUnit.Point);
        // For a 10 pt font the pitch is 10 × 0.5 × 25.4 / 72 ≈ 1.76 mm plus 4.5 mm, about 6.26 mm;
        // the first digit starts 0.8 mm inside the field's X.
        float left = MmToDisplay(field.XMm + DateDigitSideInsetMm);
        float top = MmToDisplay(field.YMm);
        for (int index = 0; index < digits.Length; index++)
        {
            graphics.DrawString(
                digits[index].ToString(),
                font,
                Brushes.Black,
                left + MmToDisplay(digitPitchMm * index),
                top);
        }
    }

    /// <summary>
    /// Empty or whitespace values draw nothing. With a positive width the text goes in a box two
    /// amount-words lines (12 mm) tall, clipped to it; otherwise it is drawn unbounded from its
    /// point.
    /// </summary>
    private static void DrawText(Graphics graphics, FieldPosition field, string value, bool singleLine = false, decimal yOffsetMm = 0m)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        float left = MmToDisplay(field.XMm);
        float top = MmToDisplay(field.YMm + yOffsetMm);
        float width = MmToDisplay(field.WidthMm);

        using var font = new Font("Arial", (float)field.FontSizePt, FontStyle.Regular, GraphicsUnit.Point);
        using var format = new StringFormat
        {
            Alignment = Alignment(field.Alignment),
            LineAlignment = StringAlignment.Near,
        };
        if (singleLine)
        {
            format.FormatFlags |= StringFormatFlags.NoWrap;
        }

        // Single-line fields are cut at a word boundary to fit the width; NoWrap stops the box
        // from wrapping what remains.
        string text = singleLine ? TruncateSingleLineText(graphics, value, font, width) : value;

        if (width > 0)
        {
            var bounds = new RectangleF(left, top, width, MmToDisplay(AmountWordsLineHeightMm * 2));
            // Save and Restore confine the clip to this field so later fields are not cut.
            var state = graphics.Save();
            graphics.SetClip(bounds, System.Drawing.Drawing2D.CombineMode.Intersect);
            graphics.DrawString(text, font, Brushes.Black, bounds, format);
            graphics.Restore(state);
        }
        else
        {
            graphics.DrawString(text, font, Brushes.Black, left, top, format);
        }
    }

    /// <summary>
    /// Splitting on any whitespace with empty entries removed collapses runs of spaces to one.
    /// Words are added while the joined text measures within the width; the first word that
    /// overflows ends the line and drops every later word, so a first word that alone is too wide
    /// yields an empty string. Without a usable width the normalised words come back untruncated.
    /// </summary>
    private static string TruncateSingleLineText(Graphics graphics, string value, Font font, float width)
    {
        string[] words = value.Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
        if (width <= 0 || words.Length == 0)
        {
            return string.Join(" ", words);
        }

        // GenericTypographic measures without the default padding around text, so the comparison
        // is closer to the glyphs' own width.
        using var format = (StringFormat)StringFormat.GenericTypographic.Clone();
        var lines = new List<string>();
        foreach (string word in words)
        {
            string candidate = lines.Count == 0 ? word : $"{string.Join(" ", lines)} {word}";
            if (graphics.MeasureString(candidate, font, PointF.Empty, format).Width > width)
            {
                break;
            }

            lines.Add(word);
        }

        return string.Join(" ", lines);
    }

    /// <summary>
    /// Draws the amount one character at a time, each advanced by its measured width plus 0.45 mm,
    /// giving even letter spacing; empty values draw nothing.
    /// </summary>
    private static void DrawAmountFigures(Graphics graphics, FieldPosition field, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        using var font = new Font("Arial", (float)field.FontSizePt, FontStyle.Regular, GraphicsUnit.Point);
        using var format = (StringFormat)StringFormat.GenericTypographic.Clone();
        // Without MeasureTrailingSpaces a lone space measures zero width and its gap would vanish.
        format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

        float[] characterWidths = value.Select(character => graphics.MeasureString(character.ToString(), font, PointF.Empty, format).Width).ToArray();
        float spacing = MmToDisplay(AmountFiguresLetterSpacingMm);
        // Spacing counts only the gaps between characters: five characters 4 mm wide give 20 mm
        // plus 4 × 0.45 = 21.8 mm.
        float lineWidth = characterWidths.Sum() + (spacing * Math.Max(0, characterWidths.Length - 1));
        // Right and center alignment need a field width; Math.Max keeps an overlong amount from
        // starting left of X. A 30 mm field holding 21.8 mm right-aligned starts 8.2 mm in.
        // Anything else starts at X.
        float left = field.Alignment.ToLowerInvariant() switch
        {
            "right" when field.WidthMm > 0 => MmToDisplay(field.XMm) + Math.Max(0, MmToDisplay(field.WidthMm) - lineWidth),
            "center" when field.WidthMm > 0 => MmToDisplay(field.XMm) + Math.Max(0, (MmToDisplay(field.WidthMm) - lineWidth) / 2),
            _ => MmToDisplay(field.XMm),
        };
        float top = MmToDisplay(field.YMm);
        for (int index = 0; index < value.Length; index++)
        {
            graphics.DrawString(value[index].ToString(), font, Brushes.Black, new PointF(left, top), format);
            // Moves past the character just drawn plus the spacing.
            left += characterWidths[index] + spacing;
        }
    }

    /// <summary>
    /// Places wrapped line i at i × 6 mm below Y and i × 1 mm right of X, so the second line starts
    /// 1 mm in and 6 mm down.
    /// </summary>
    private static void DrawAmountWords(Graphics graphics, FieldPosition field, string value)
    {
        using var font = new Font("Arial", (float)field.FontSizePt, FontStyle.Regular, GraphicsUnit.Point);
        using var format = new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Near,
            FormatFlags = StringFormatFlags.NoWrap,
        };
        foreach ((string line, int index) in WrapAmountWords(graphics, value, font, format, field).Select((line, index) => (line, index)))
        {
            decimal indentMm = index * AmountWordsFollowingLineXOffsetMm;
            float left = MmToDisplay(field.XMm + indentMm);
            float top = MmToDisplay(field.YMm + (index * AmountWordsLineHeightMm));
            // Value is in hundredths of an inch; once the indent consumes the field width, the
            // line is drawn unbounded from its point.
            float lineWidthMm = Math.Max(0f, MmToDisplay(field.WidthMm - indentMm));
            if (lineWidthMm > 0)
            {
                // The box is one line tall, and with NoWrap text running past it is clipped rather
                // than wrapped.
                graphics.DrawString(line, font, Brushes.Black, new RectangleF(left, top, lineWidthMm, MmToDisplay(AmountWordsLineHeightMm)), format);
            }
            else
            {
                graphics.DrawString(line, font, Brushes.Black, left, top, format);
            }
        }
    }

    /// <summary>
    /// Greedy word wrap of each '\n'-separated paragraph. The width for the line being built is the
    /// field width less 1 mm per line already emitted, matching DrawAmountWords' indent. A line's
    /// first word is kept even if it alone is too wide, and a zero or negative width turns wrapping
    /// off.
    /// </summary>
    private static List<string> WrapAmountWords(Graphics graphics, string value, Font font, StringFormat format, FieldPosition field)
    {
        var lines = new List<string>();
        string[] paragraphs = value.Split('\n');
        for (int paragraphIndex = 0; paragraphIndex < paragraphs.Length; paragraphIndex++)
        {
            string current = "";
            foreach (string word in paragraphs[paragraphIndex].Split((char[])null!, StringSplitOptions.RemoveEmptyEntries))
            {
                string candidate = current.Length == 0 ? word : $"{current} {word}";
                decimal indentMm = lines.Count * AmountWordsFollowingLineXOffsetMm;
                float availableWidthMm = MmToDisplay(field.WidthMm - indentMm);
                if (current.Length > 0 && availableWidthMm > 0 &&
                    graphics.MeasureString(candidate, font, PointF.Empty, format).Width > availableWidthMm)
                {
                    lines.Add(current);
                    current = word;
                }
                else
                {
                    current = candidate;
                }
            }

            if (current.Length > 0)
            {
                lines.Add(current);
            }
            else if (paragraphs[paragraphIndex].Length == 0)
            {
                lines.Add("");
            }
        }

        // At least one line is always returned, so an empty value gives one empty line.
        return lines.Count > 0 ? lines : [""];
    }

    private static void DrawCrossing(Graphics graphics, FieldPosition field, string text)
    {
        string[] lines = text.Split('\n');
        decimal lineHeightMm = Math.Max(6m, lines.Length * CrossingLineHeightMm + 2m);
        // Bars default to 54 mm when the field has no width.
        float barLengthMm = MmToDisplay(field.WidthMm > 0 ? field.WidthMm : 54m);
        float barGapMm = MmToDisplay(lineHeightMm);
        float barOffsetMm = MmToDisplay(1.2m);
        using var pen = new Pen(Color.Black, MmToDisplay(0.25m));
        using var font = new Font("Arial", CrossingFontSizePt, FontStyle.Bold, GraphicsUnit.Point);
        using var format = new StringFormat
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Near,
        };
        var state = graphics.Save();
        // These transforms are prepended, so they act in draft millimetres under the page
        // rotation; Restore removes them afterwards.
        graphics.TranslateTransform(MmToDisplay(field.XMm), MmToDisplay(field.YMm));
        // A negative angle turns the local axes counterclockwise on the y-down surface, so the
        // bars rise to the right.
        graphics.RotateTransform(CrossingTiltDegrees);
        // The top bar sits 1.2 mm above the origin, the bottom one the gap below it: 4.8 mm below
        // the origin for one line.
        graphics.DrawLine(pen, 0, -barOffsetMm, barLengthMm, -barOffsetMm);
        graphics.DrawLine(pen, 0, barGapMm - barOffsetMm, barLengthMm, barGapMm - barOffsetMm);
        for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
        {
            // Rows start at the origin, 2.4 mm apart, each centred along the bar; two lines span 0
            // to 4.8 mm, between bars at -1.2 and 5.6 mm.
            graphics.DrawString(lines[lineIndex], font, Brushes.Black, new RectangleF(0, MmToDisplay(lineIndex * CrossingLineHeightMm), barLengthMm, MmToDisplay(CrossingLineHeightMm)), format);
        }
        graphics.Restore(state);
    }

    /// <summary>
    /// Matches crossing codes exactly; the two-line wording is split on '\n' by DrawCrossing, and
    /// unknown codes give an empty string.
    /// </summary>
    private static string CrossingText(string crossing) => crossing switch
    {
        "crossAcPayee" or "crossAcPayeeBearer" => "A/C PAYEE ONLY",
        "crossAcPayeeNotNegotiableBearer" => "NOT NEGOTIABLE\nA/C PAYEE ONLY",
        _ => string.Empty,
    };

    /// <summary>
    /// Only the two bearer crossing codes produce the mark drawn at the bearer field; other codes
    /// give an empty string that DrawText skips.
    /// </summary>
    private static string BearerText(string crossing) =>
        crossing is "crossAcPayeeBearer" or "crossAcPayeeNotNegotiableBearer" ? "XXXX" : string.Empty;

    /// <summary>
    /// Null or unrecognised values fall back to Near; right maps to Far.
    /// </summary>
    private static StringAlignment Alignment(string? value) => value?.ToLowerInvariant() switch
    {
        "center" => StringAlignment.Center,
        "right" => StringAlignment.Far,
        _ => StringAlignment.Near,
    };

    /// <summary>
    /// Matches by name and within 3 hundredths of an inch per side, absorbing rounding when the
    /// driver converts the form's thousandths of a millimetre back; null when none match.
    /// </summary>
    private static PaperSize? FindPrinterPaperSize(PrinterSettings settings, string name, int width, int height) =>
        settings.PaperSizes.Cast<PaperSize>().FirstOrDefault(size =>
            string.Equals(size.PaperName, name, StringComparison.OrdinalIgnoreCase) &&
            Math.Abs(size.Width - width) <= 3 && Math.Abs(size.Height - height) <= 3);

    /// <summary>
    /// Rounds halves away from zero: 89 mm is 350.39 hundredths of an inch, so 350.
    /// </summary>
    private static int MmToHundredths(decimal millimetres) =>
        (int)Math.Round(millimetres / 25.4m * 100m, MidpointRounding.AwayFromZero);

    private const float CrossingTiltDegrees = -35;
    private const float CrossingFontSizePt = 6.5f;
    private static readonly decimal DateDigitSpacingMm = 4.5m;
    private static readonly decimal DateDigitSideInsetMm = 0.8m;
    private static readonly decimal AmountFiguresLetterSpacingMm = 0.45m;
    /// <summary>
    /// Also sets the height of DrawText's two-line box.
    /// </summary>
    private static readonly decimal AmountWordsLineHeightMm = 6m;
    private static readonly decimal AmountWordsFollowingLineXOffsetMm = 1m;
    private static readonly decimal BearerSuperimposeOffsetMm = 3m;
    private static readonly decimal CrossingLineHeightMm = 2.4m;

    /// <summary>
    /// 25.4 mm gives 100; left unrounded so positions keep fractional precision.
    /// </summary>
    private static float MmToDisplay(decimal millimetres) =>
        (float)(millimetres / 25.4m * 100m);

    /// <summary>
    /// Float overload taking the hard-margin values already converted to millimetres.
    /// </summary>
    private static float MmToDisplay(float millimetres) => millimetres / 25.4f * 100f;
}

/// <summary>
/// Printer name plus whether it matched the default printer name.
/// </summary>
public sealed record LocalPrinter(string Name, bool IsDefault);

/// <summary>Registers the exact cheque size as a Windows printer form.</summary>
internal static class ChequePaperForm
{
    /// <summary>
    /// Both HasForm and FindPrinterPaperSize match this name ignoring case.
    /// </summary>
    public const string FormName = "norlera.lk";
    /// <summary>
    /// RawKind marking the fallback paper size as user-defined rather than a standard paper.
    /// </summary>
    private const int WindowsUserPaperKind = 256;

    /// <summary>
    /// Returns at once when the printer already lists the form at this size. Otherwise it tries to
    /// add it; if the printer cannot be opened with administer access or AddForm fails, it returns
    /// quietly and Print falls back to a custom paper size. Throws only for an unknown printer.
    /// </summary>
    public static void EnsureAvailable(string printerName, int widthHundredthsInch, int heightHundredthsInch)
    {
        var settings = new PrinterSettings { PrinterName = printerName };
        if (!settings.IsValid)
        {
            throw new InvalidOperationException($"The printer '{printerName}' is not available.");
        }

        if (HasForm(settings.PaperSizes, widthHundredthsInch, heightHundredthsInch))
        {
            return;
        }

        var defaults = new PrinterDefaults { DesiredAccess = PrinterAccessAdminister };
        if (!OpenPrinter(printerName, out nint handle, ref defaults))
        {
            return;
        }

        try
        {
            // FORM_INFO_1 uses thousandths of a millimetre: 350 hundredths of an inch become
            // 88,900, i.e. 88.9 mm.
            int widthMm = HundredthsInchToThousandthsMm(widthHundredthsInch);
            int heightMm = HundredthsInchToThousandthsMm(heightHundredthsInch);
            // Flags stays 0, a user form, and the imageable area covers the whole form.
            var form = new FormInfo1
            {
                Name = FormName,
                Size = new SizeL { Width = widthMm, Height = heightMm },
                ImageableArea = new RectL { Left = 0, Top = 0, Right = widthMm, Bottom = heightMm },
            };

            if (!AddForm(handle, 1, ref form))
            {
                // The exact registration is optional; ordinary printing remains usable if the driver rejects it.
                _ = Marshal.GetLastWin32Error();
            }
        }
        finally
        {
            // In finally so the handle is released whether or not AddForm succeeds.
            ClosePrinter(handle);
        }
    }

    /// <summary>
    /// Used when no registered form matches; Print passes the cheque height as width for the
    /// portrait page.
    /// </summary>
    public static PaperSize CreateCustomPaperSize(decimal widthMm, decimal heightMm) => new(
        FormName,
        MillimetresToHundredthsInch(widthMm),
        MillimetresToHundredthsInch(heightMm))
    {
        RawKind = WindowsUserPaperKind,
    };

    /// <summary>
    /// The same name and ±3 tolerance test as FindPrinterPaperSize, deciding whether registration
    /// is needed.
    /// </summary>
    private static bool HasForm(PrinterSettings.PaperSizeCollection paperSizes, int width, int height) =>
        paperSizes.Cast<PaperSize>().Any(size =>
            string.Equals(size.PaperName, FormName, StringComparison.OrdinalIgnoreCase) &&
            Math.Abs(size.Width - width) <= 3 && Math.Abs(size.Height - height) <= 3);

    private static int MillimetresToHundredthsInch(decimal millimetres) =>
        (int)Math.Round(millimetres / 25.4m * 100m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// One hundredth of an inch is 254 thousandths of a millimetre.
    /// </summary>
    private static int HundredthsInchToThousandthsMm(int hundredthsInch) =>
        (int)Math.Round(hundredthsInch * 254d, MidpointRounding.AwayFromZero);

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error read the failure code; a handle from OpenPrinter
    /// must go back through ClosePrinter.
    /// </summary>
    [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool OpenPrinter(string printerName, out nint printerHandle, ref PrinterDefaults defaults);

    [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool AddForm(nint printerHandle, int level, ref FormInfo1 form);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(nint printerHandle);

    private const int ErrorFileExists = 80;
    /// <summary>
    /// The Win32 administer access right requested when opening the printer to add the form.
    /// </summary>
    private const int PrinterAccessAdminister = 0x00000004;

    /// <summary>
    /// Mirrors PRINTER_DEFAULTS; the pointer fields stay zero, so no data type or device mode is
    /// passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PrinterDefaults { public nint DataType; public nint DevMode; public int DesiredAccess; }

    /// <summary>
    /// Mirrors FORM_INFO_1 for AddForm level 1, with Name marshalled as a wide string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct FormInfo1
    {
        public int Flags;
        [MarshalAs(UnmanagedType.LPWStr)] public string Name;
        public SizeL Size;
        public RectL ImageableArea;
    }

    /// <summary>
    /// SIZEL and RECTL counterparts, holding thousandths of a millimetre here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] private struct SizeL { public int Width; public int Height; }
    [StructLayout(LayoutKind.Sequential)] private struct RectL { public int Left; public int Top; public int Right; public int Bottom; }
}
