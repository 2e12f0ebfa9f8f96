/*
 * Builds a one-page PDF that prints cheque fields at positions taken from an alignment preset,
 * writing the PDF syntax directly. Save looks up each field's position by key and has the Add
 * methods append text and drawing operators to one content stream. It then wraps that stream in
 * six fixed objects and a cross-reference table. Positions arrive in millimetres measured from the
 * page's top-left, and are turned into points measured from the bottom-left. Alignment,
 * truncation, wrapping and centring all rest on a width estimate of half the font size per
 * character.
 */
using System.Globalization;
using System.Text;
using PrintChequePro.Desktop.Domain;

namespace PrintChequePro.Desktop.Printing;

public static class ChequePdfExporter
{
    /// <summary>
    /// This is 72 points per inch divided by 25.4 mm per inch, so 10 mm becomes about 28.35 pt.
    /// </summary>
    private const double PointsPerMillimetre = 2.834645669291339;
    /// <summary>
    /// This gap is added between date digits on top of each digit's estimated width; AddDate shows
    /// the resulting advance.
    /// </summary>
    private const decimal DateDigitSpacingMm = 4.5m;
    private const decimal DateDigitSideInsetMm = 0.8m;
    private const decimal AmountFiguresLetterSpacingMm = 0.45m;
    private const decimal AmountWordsLineHeightMm = 6m;
    private const decimal AmountWordsFollowingLineXOffsetMm = 1m;
    /// <summary>
    /// The bearer text is moved down by this many millimetres from its field's Y before it is
    /// drawn.
    /// </summary>
    private const decimal BearerSuperimposeOffsetMm = 3m;
    /// <summary>
    /// Geometry of the crossing block: each text line takes 2.4 mm, the block is at least 6 mm
    /// tall, and its two ruled lines sit 1.2 mm inside its edges.
    /// </summary>
    private const decimal CrossingLineHeightMm = 2.4m;
    private const decimal CrossingMinimumHeightMm = 6m;
    private const decimal CrossingLineInsetMm = 1.2m;
    private const decimal CrossingFontSizePt = 6.5m;

    public static void Save(
        string path,
        BankTemplate template,
        AlignmentPreset preset,
        ChequeDraft draft)
    {
        // Keys match case-insensitively, and ToDictionary throws if two keys differ only in case.
        // The indexers below throw KeyNotFoundException on a missing key, so the preset needs
        // date, payee, amountFigures, amountWords and bearer, plus crossing unless the crossing is
        // noCross.
        var fields = preset.Fields.ToDictionary(
            field => field.FieldKey,
            StringComparer.OrdinalIgnoreCase);
        var pageWidth = Points(template.WidthMm);
        var pageHeight = Points(template.HeightMm);
        var content = new StringBuilder();

        // Each field is placed at absolute page coordinates, so this call order only sets the
        // order of operators in the stream.
        AddDate(content, fields["date"], draft.Date, pageHeight);
        AddText(content, fields["payee"], draft.Payee, pageHeight, singleLine: true);
        AddAmountFigures(content, fields["amountFigures"], draft.Amount, pageHeight);
        AddAmountWords(content, fields["amountWords"], draft.AmountWords, pageHeight);
        // The bearer text is empty, and AddText skips it, unless the crossing is one of the two
        // bearer variants; it is printed without single-line truncation.
        AddText(
            content,
            fields["bearer"],
            BearerText(draft.Crossing),
            pageHeight,
            singleLine: false,
            yOffsetMm: BearerSuperimposeOffsetMm);
        // noCross is matched case-insensitively and leaves out the whole crossing block.
        if (!string.Equals(draft.Crossing, "noCross", StringComparison.OrdinalIgnoreCase))
        {
            AddCrossing(content, fields["crossing"], CrossingText(draft.Crossing), pageHeight);
        }

        // Length is counted in ASCII bytes. Escape keeps every character of drawn text printable
        // ASCII, so the character and byte counts agree.
        var stream = content.ToString();
        // Each object number is its array position plus one, so this order must match the
        // references: catalog 1, page tree 2, page 3, Helvetica as F1 in 4, Helvetica-Bold as F2
        // in 5, content stream 6.
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {Number(pageWidth)} {Number(pageHeight)}] /Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents 6 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold >>",
            $"<< /Length {Encoding.ASCII.GetByteCount(stream)} >>\nstream\n{stream}\nendstream"
        };
        var pdf = new StringBuilder("%PDF-1.4\n%ChequePro\n");
        var offsets = new List<int>();
        for (var index = 0; index < objects.Length; index++)
        {
            // The offset is taken before appending, so it is the byte where "N 0 obj" starts,
            // which the xref table needs.
            offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
            pdf.Append($"{index + 1} 0 obj\n{objects[index]}\nendobj\n");
        }
        var xref = Encoding.ASCII.GetByteCount(pdf.ToString());
        // Entry 0 is the required free-list head, and /Size counts it, hence Length + 1, which is
        // 7 here.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
        {
            // Each xref entry is exactly 20 bytes: a ten-digit offset, a space, a five-digit
            // generation, a space, "n", a space and a newline.
            pdf.Append($"{offset:D10} 00000 n \n");
        }
        // startxref holds the byte where "xref" begins, which was measured before that keyword was
        // appended.
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF");
        // ASCII encoding keeps the file's bytes identical to the counted characters, so every
        // recorded offset stays correct.
        File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
    }

    private static void AddDate(
        StringBuilder content,
        FieldPosition field,
        DateOnly date,
        double pageHeight)
    {
        // The result is always eight digits, day then month then year, and each digit is drawn as
        // its own glyph.
        var value = date.ToString("ddMMyyyy", CultureInfo.InvariantCulture);
        var xPoints = Points(field.XMm + DateDigitSideInsetMm);
        // PDF y grows upward, so the top-down Y is subtracted from the page height and the font
        // size is dropped further to place the baseline. For example, a 90 mm page (255.12 pt)
        // with Y 10 mm (28.35 pt) and a 12 pt font gives y 214.77.
        var yPoints = pageHeight - Points(field.YMm) - (double)field.FontSizePt;
        // The advance is the estimated glyph width plus the fixed gap; at 12 pt that is 6 + 12.76
        // = 18.76 pt per digit.
        var digitAdvance = (double)field.FontSizePt * 0.5 + Points(DateDigitSpacingMm);
        foreach (var character in value)
        {
            AddTextAt(content, character.ToString(), xPoints, yPoints, field.FontSizePt, false);
            xPoints += digitAdvance;
        }
    }

    private static void AddText(
        StringBuilder content,
        FieldPosition field,
        string value,
        double pageHeight,
        bool singleLine = false,
        decimal yOffsetMm = 0m)
    {
        // Null, empty or whitespace-only values draw nothing, and empty bearer text relies on
        // this.
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }
        // Payee is a physical input line: only print the part that fits rather
        // than letting a long name print beyond the bank's cheque artwork.
        var displayed = singleLine ? TruncateSingleLineText(value, field) : value;
        var x = TextX(field, displayed);
        // yOffsetMm is added in millimetres before conversion, so a positive offset moves the text
        // down the page.
        var y = pageHeight - Points(field.YMm + yOffsetMm) - (double)field.FontSizePt;
        AddTextAt(content, displayed, x, y, field.FontSizePt, false);
    }

    private static void AddAmountFigures(
        StringBuilder content,
        FieldPosition field,
        string value,
        double pageHeight)
    {
        // Only null or empty values are skipped here; whitespace is drawn as spaced blank glyphs.
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        var characterSpacing = Points(AmountFiguresLetterSpacingMm);
        // The estimated width counts the gap between characters but not after the last one;
        // "1,250.00" at 12 pt is 8×6 + 7×1.28 ≈ 56.93 pt.
        var totalWidth = EstimatedTextWidth(value, field.FontSizePt) + characterSpacing * Math.Max(0, value.Length - 1);
        var physicalX = Points(field.XMm);
        var physicalWidth = Points(field.WidthMm);
        // Right and center apply only when the field has a positive width; any other alignment
        // text, or a width of 0, starts at the left edge. In a 40 mm (113.39 pt) right-aligned
        // field, the example above starts 56.46 pt in. Math.Max keeps over-wide text at the left
        // edge, so it runs past the right side.
        var x = field.Alignment.ToLowerInvariant() switch
        {
            "right" when physicalWidth > 0 => physicalX + Math.Max(0, physicalWidth - totalWidth),
            "center" when physicalWidth > 0 => physicalX + Math.Max(0, (physicalWidth - totalWidth) / 2),
            _ => physicalX
        };
        var y = pageHeight - Points(field.YMm) - (double)field.FontSizePt;
        foreach (var character in value)
        {
            AddTextAt(content, character.ToString(), x, y, field.FontSizePt, false);
            // Each step matches the width estimate above, so right-aligned figures end at the
            // field's right edge.
            x += (double)field.FontSizePt * 0.5 + characterSpacing;
        }
    }

    private static void AddAmountWords(
        StringBuilder content,
        FieldPosition field,
        string value,
        double pageHeight)
    {
        // This is the same half-font-size estimate expressed in mm. At 12 pt a character is about
        // 2.117 mm, so a 100 mm field holds floor(47.24) = 47 characters per line.
        var characterWidthMm = field.FontSizePt * 0.5m * 25.4m / 72m;
        // Each line holds at least one character, and a width of zero or less turns off wrapping
        // so only explicit newlines split lines.
        var maxCharactersPerLine = field.WidthMm > 0
            ? Math.Max(1, (int)Math.Floor(field.WidthMm / characterWidthMm))
            : int.MaxValue;
        var lines = WrapChequeText(value, maxCharactersPerLine);
        foreach (var (line, index) in lines.Select((line, index) => (line, index)))
        {
            // Line n moves right by n mm and down by 6n mm, so each continuation line sits
            // slightly indented below the first.
            var x = Points(field.XMm + index * AmountWordsFollowingLineXOffsetMm);
            var y = pageHeight - Points(field.YMm + index * AmountWordsLineHeightMm) - (double)field.FontSizePt;
            AddTextAt(content, line, x, y, field.FontSizePt, false);
        }
    }

    private static void AddCrossing(
        StringBuilder content,
        FieldPosition field,
        string text,
        double pageHeight)
    {
        var lines = text.Split('\n');
        // Without a positive field width, the ruled lines are 54 mm long.
        var lineWidth = Points(field.WidthMm > 0 ? field.WidthMm : decimal.One * 54);
        // One text line gives 2.4 + 2 = 4.4 mm, which is raised to the 6 mm minimum; two lines
        // give 6.8 mm.
        var rectangleHeight = Points(Math.Max(CrossingMinimumHeightMm, lines.Length * CrossingLineHeightMm + 2m));
        var originX = Points(field.XMm);
        // The origin is the field's top-left corner in bottom-up page coordinates, and everything
        // up to Q is drawn relative to it.
        var originY = pageHeight - Points(field.YMm);
        var angle = 0.6108652381980153;
        // q and Q save and restore the graphics state, so the rotation set by cm does not carry
        // into later text.
        content.AppendLine("q");
        // The matrix [cos sin −sin cos] turns the local axes counter-clockwise by the angle in
        // radians, and its translation moves the local origin onto the field.
        content.AppendLine($"{Number(Math.Cos(angle))} {Number(Math.Sin(angle))} {Number(-Math.Sin(angle))} {Number(Math.Cos(angle))} " +
            $"{Number(originX)} {Number(originY)} cm");
        var line = Points(CrossingLineInsetMm);
        // The upper rule sits one inset above the origin, and the lower rule sits rectangleHeight
        // − inset below it.
        content.AppendLine($"0 {Number(line)} m {Number(lineWidth)} {Number(line)} l S");
        content.AppendLine($"0 {Number(-(rectangleHeight - line))} m {Number(lineWidth)} {Number(-(rectangleHeight - line))} l S");
        for (var index = 0; index < lines.Length; index++)
        {
            var textWidth = EstimatedTextWidth(lines[index], CrossingFontSizePt);
            // Each line is centred along the rule using the estimated width, and text that is too
            // wide starts at 0.
            var localX = Math.Max(0, (lineWidth - textWidth) / 2);
            // The first baseline is 6.5 pt below the origin, and each further line is 2.4 mm
            // (about 6.8 pt) lower.
            var localY = -6.5 - index * Points(CrossingLineHeightMm);
            // This uses F2 (Helvetica-Bold), while every AddTextAt call in this class passes bold
            // false and so uses F1.
            content.AppendLine($"BT /F2 {Number(CrossingFontSizePt)} Tf 0 g 1 0 0 1 {Number(localX)} {Number(localY)} Tm ({Escape(lines[index])}) Tj ET");
        }
        content.AppendLine("Q");
    }

    private static string TruncateSingleLineText(string value, FieldPosition field)
    {
        // Null separators split on any whitespace and empty entries are dropped, so runs of
        // spaces, tabs or newlines collapse to single spaces.
        var words = value.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries);
        // A width of zero or less means no limit, and the whole space-collapsed text is returned.
        if (field.WidthMm <= 0 || words.Length == 0) return string.Join(" ", words);
        var width = Points(field.WidthMm);
        var printed = new List<string>();
        foreach (var word in words)
        {
            var candidate = printed.Count == 0 ? word : string.Join(" ", printed) + " " + word;
            // The loop stops at the first word that does not fit, so later words are never tried.
            // If the first word alone is too wide, the result is empty and an empty string is
            // drawn. At 12 pt, a 50 mm field (141.7 pt) fits up to 23 characters.
            if (EstimatedTextWidth(candidate, field.FontSizePt) > width) break;
            printed.Add(word);
        }
        return string.Join(" ", printed);
    }

    // Cheque words do not break a physical print line in the middle of a word.
    private static List<string> WrapChequeText(string value, int maximumCharacters)
    {
        var lines = new List<string>();
        // An explicit newline always starts a new line, and wrapping happens only within each one.
        var hardLines = value.Split('\n');

        foreach (var hardLine in hardLines)
        {
            var current = "";
            foreach (var word in hardLine.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries))
            {
                var candidate = current.Length == 0 ? word : $"{current} {word}";
                // The current.Length check lets a word longer than the limit stand alone on its
                // own line instead of being split. With a limit of 10, "Rupees One Thousand" gives
                // "Rupees One" and then "Thousand".
                if (current.Length > 0 && candidate.Length > maximumCharacters)
                {
                    lines.Add(current);
                    current = word;
                }
                else
                {
                    current = candidate;
                }
            }
            // An empty hard line is kept as a blank line, but a hard line holding only whitespace
            // produces no line.
            if (current.Length > 0)
            {
                lines.Add(current);
            }
            else if (hardLine.Length == 0)
            {
                lines.Add("");
            }
        }
        // Empty or whitespace-only input still yields one empty line, so callers always get at
        // least one.
        if (lines.Count == 0) lines.Add("");
        return lines;
    }

    /// <summary>
    /// This applies the same alignment rules as AddAmountFigures without letter spacing, and
    /// over-wide text keeps its left edge.
    /// </summary>
    private static double TextX(FieldPosition field, string value)
    {
        var physicalX = Points(field.XMm);
        var width = Points(field.WidthMm);
        var estimated = EstimatedTextWidth(value, field.FontSizePt);
        return field.Alignment.ToLowerInvariant() switch
        {
            "right" when width > 0 => physicalX + Math.Max(0, width - estimated),
            "center" when width > 0 => physicalX + Math.Max(0, (width - estimated) / 2),
            _ => physicalX
        };
    }

    private static double EstimatedTextWidth(string value, decimal fontSizePt)
    {
        // Every character counts as half the font size whatever its glyph, so "W" and "i" are
        // treated as equally wide.
        return value.Length * (double)fontSizePt * 0.5;
    }

    private static void AddTextAt(
        StringBuilder content,
        string value,
        double x,
        double y,
        decimal fontSize,
        bool bold)
    {
        var font = bold ? 2 : 1;
        // "0 g" sets a black fill, and the Tm matrix has unit scale, so x and y are absolute page
        // positions in points.
        content.AppendLine($"BT /F{font} {Number(fontSize)} Tf 0 g 1 0 0 1 {Number(x)} {Number(y)} Tm ({Escape(value)}) Tj ET");
    }

    /// <summary>
    /// Matching is case-sensitive. An unrecognised value gives an empty string, which AddCrossing
    /// still draws as two rules around an empty text line.
    /// </summary>
    private static string CrossingText(string crossing) => crossing switch
    {
        "crossAcPayee" or "crossAcPayeeBearer" => "A/C PAYEE ONLY",
        "crossAcPayeeNotNegotiableBearer" => "NOT NEGOTIABLE\nA/C PAYEE ONLY",
        _ => ""
    };

    private static string BearerText(string crossing) =>
        crossing is "crossAcPayeeBearer" or "crossAcPayeeNotNegotiableBearer" ? "XXXX" : "";

    private static double Points(decimal millimetres) =>
        (double)millimetres * PointsPerMillimetre;

    /// <summary>
    /// The invariant culture and "0.###" give a dot decimal point, no grouping and at most three
    /// decimals, so 28.3464566 becomes "28.346".
    /// </summary>
    private static string Number(double value) =>
        value.ToString("0.###", CultureInfo.InvariantCulture);

    private static string Number(decimal value) =>
        value.ToString("0.###", CultureInfo.InvariantCulture);

    private static string Escape(string value)
    {
        // Normalize composes characters first, so a letter followed by a combining accent becomes
        // one character and one "?". This keeps the stream pure ASCII for the byte counts in Save.
        var printable = new string(value.Normalize().Select(character => character is >= ' ' and <= '~' ? character : '?').ToArray());
        // Backslashes are escaped first, or the ones added for the parentheses would be doubled;
        // "A(B)" becomes "A\(B\)".
        return printable.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
