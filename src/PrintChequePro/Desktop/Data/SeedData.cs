/*
 * Seeds and repairs the bank cheque templates and their printer alignment presets so the database
 * matches the built-in bank list and the JSON position files shipped with the app. EnsureSeeded
 * loads the ink tank and laser position files once, then walks every seeded bank. For each bank it
 * creates or resizes the template, adds or fixes the two built-in presets, keeps the two editable
 * presets, and deletes any other preset. Built-in presets have their field positions overwritten
 * from the files on every run. Editable presets keep whatever positions they already hold.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using PrintChequePro.Desktop.Domain;

namespace PrintChequePro.Desktop.Data;

public static class SeedData
{
    /// <summary>
    /// Built-in preset names double as printer names; matching against stored names is
    /// case-insensitive.
    /// </summary>
    public const string InkTankPresetName = "Ink tank printer";
    public const string LaserPresetName = "Laser printer";
    /// <summary>
    /// Editable presets are created once with the ink tank positions and are never overwritten
    /// afterwards.
    /// </summary>
    public static readonly string[] EditablePresetNames = ["Preset 1", "Preset 2"];
    /// <summary>
    /// Must stay below EditablePresetNames: static fields initialise in textual order, so the
    /// spread would otherwise read null. Any stored preset whose name is not in this list is
    /// deleted during seeding.
    /// </summary>
    public static readonly string[] PresetNames = [InkTankPresetName, LaserPresetName, .. EditablePresetNames];

    /// <summary>
    /// Shape of one JSON file under Assets/PrinterPresets/&lt;printer folder&gt;;
    /// ValidatePresetFields accepts only schema 1.
    /// </summary>
    private sealed record PrinterPresetFile(
        [property: JsonPropertyName("schema")] int Schema,
        [property: JsonPropertyName("bankName")] string BankName,
        [property: JsonPropertyName("fields")] List<PrinterPresetField> Fields);

    /// <summary>
    /// One field placement read from JSON; a missing alignment becomes "Left".
    /// </summary>
    private sealed record PrinterPresetField(
        [property: JsonPropertyName("key")] string Key,
        [property: JsonPropertyName("xMm")] decimal XMm,
        [property: JsonPropertyName("yMm")] decimal YMm,
        [property: JsonPropertyName("alignment")] string? Alignment);

    /// <summary>
    /// Idempotent: running it twice on an up-to-date database writes nothing. It throws if a
    /// position folder is missing, if a file is invalid, or if a seeded bank has no ink tank file.
    /// </summary>
    public static void EnsureSeeded(PrintChequeProDbContext database)
    {
        // Runs before the first query, and IF NOT EXISTS makes it harmless on every later start.
        database.Database.ExecuteSqlRaw("CREATE TABLE IF NOT EXISTS AppSettings (\"Key\" TEXT NOT NULL PRIMARY KEY, \"Value\" TEXT NOT NULL)");

        // Presets and their fields are loaded with the templates so the synchronising code can
        // compare them in memory. Lookup by name ignores case, so ToDictionary throws if two
        // stored templates differ only in case.
        var banks = database.BankTemplates
            .Include(template => template.Presets)
            .ThenInclude(preset => preset.Fields)
            .ToDictionary(template => template.Name, StringComparer.OrdinalIgnoreCase);
        // Both folders must exist even if the laser one is empty; a missing folder throws before
        // anything changes.
        var printerPresetPositions = LoadPrinterPresetPositions("InkTank");
        var printerPresetPositionsLaser = LoadPrinterPresetPositions("Laser");

        var changed = false;

        foreach (var seed in FirebaseEpsonPresetSnapshot)
        {
            // New templates are added to the dictionary too, so the dictionary keeps matching what
            // is tracked.
            if (!banks.TryGetValue(seed.Name, out var template))
            {
                template = new BankTemplate
                {
                    Name = seed.Name,
                    WidthMm = seed.WidthMm,
                    HeightMm = seed.HeightMm
                };
                database.BankTemplates.Add(template);
                banks.Add(seed.Name, template);
                changed = true;
            }
            else
            {
                // An existing template is only resized; its name already matches and its presets
                // are handled below.
                changed |= SynchronizeTemplate(template, seed);
            }

            // An ink tank file is mandatory for every seeded bank, but a laser file is optional.
            // Without one, the laser preset falls back to the ink tank positions.
            var printerPositions = RequiredPositions(printerPresetPositions, seed.Name);
            var laserPositions = printerPresetPositionsLaser.TryGetValue(NormalizePresetBankName(seed.Name), out var laserPos)
                ? laserPos
                : printerPositions;
            changed |= EnsureBuiltInPreset(template, InkTankPresetName, InkTankPresetName, printerPositions);
            changed |= EnsureBuiltInPreset(template, LaserPresetName, LaserPresetName, laserPositions);

            // A preset still named "Custom preset" is taken over as "Preset 1", so its positions
            // carry over instead of being deleted below as legacy.
            var legacyCustomPreset = template.Presets.FirstOrDefault(preset => preset.Name == "Custom preset");

            foreach (var presetName in EditablePresetNames)
            {
                // Matching here is exact and case-sensitive, unlike the built-in lookup.
                var preset = template.Presets.FirstOrDefault(item => item.Name == presetName)
                    ?? (presetName == "Preset 1" ? legacyCustomPreset : null);

                if (preset is null)
                {
                    template.Presets.Add(CreatePreset(presetName, "This PC", false, template, printerPositions));
                    changed = true;
                }
                else if (preset.Name != presetName || preset.PrinterName != "This PC" || preset.IsBuiltIn)
                {
                    preset.Name = presetName;
                    preset.PrinterName = "This PC";
                    preset.IsBuiltIn = false;
                    changed = true;
                }
            }

            // Runs after the renames above, so a taken-over "Custom preset" is already called
            // "Preset 1" and survives.
            var legacyPresets = template.Presets
                .Where(preset => !PresetNames.Contains(preset.Name, StringComparer.OrdinalIgnoreCase))
                .ToList();

            if (legacyPresets.Count > 0)
            {
                // ExecuteDelete sends its SQL at once, outside the later SaveChanges. Field
                // positions go first because they point at the presets being removed.
                var legacyPresetIds = legacyPresets.Select(preset => preset.Id).ToList();
                database.FieldPositions
                    .Where(field => legacyPresetIds.Contains(field.AlignmentPresetId))
                    .ExecuteDelete();
                database.AlignmentPresets
                    .Where(preset => legacyPresetIds.Contains(preset.Id))
                    .ExecuteDelete();
                changed = true;
            }
        }

        // A single save covers all additions and updates for every bank.
        if (changed)
        {
            database.SaveChanges();
        }
    }

    /// <summary>
    /// Finds the preset by name ignoring case, then restores the exact name, printer and built-in
    /// flag. It returns true if it added the preset or changed anything.
    /// </summary>
    private static bool EnsureBuiltInPreset(BankTemplate template, string name, string printerName, IReadOnlyList<FieldSeed> fields)
    {
        var preset = template.Presets.FirstOrDefault(item =>
            string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        if (preset is null)
        {
            template.Presets.Add(CreatePreset(name, printerName, true, template, fields));
            return true;
        }

        var changed = false;
        if (preset.Name != name || preset.PrinterName != printerName || !preset.IsBuiltIn)
        {
            preset.Name = name;
            preset.PrinterName = printerName;
            preset.IsBuiltIn = true;
            changed = true;
        }

        // SynchronizePreset is placed before `||` so it always runs; with the operands swapped,
        // short-circuiting would skip the position sync whenever the identity had already been
        // fixed.
        return SynchronizePreset(preset, fields) || changed;
    }

    /// <summary>
    /// Resolves a bank's ink tank positions under the same name normalisation used as dictionary
    /// keys. It throws instead of returning null, so a missing file stops seeding.
    /// </summary>
    private static IReadOnlyList<FieldSeed> RequiredPositions(
        IReadOnlyDictionary<string, IReadOnlyList<FieldSeed>> positions, string bankName)
    {
        if (!positions.TryGetValue(NormalizePresetBankName(bankName), out var bankPositions))
        {
            throw new InvalidOperationException($"The printer preset positions for {bankName} are missing.");
        }

        return bankPositions;
    }

    /// <summary>
    /// Builds a map from normalised bank name to validated fields, one entry per JSON file.
    /// Malformed JSON throws from the serializer, a file that deserialises to null throws here, and
    /// two files for the same bank throw from ToDictionary.
    /// </summary>
    private static IReadOnlyDictionary<string, IReadOnlyList<FieldSeed>> LoadPrinterPresetPositions(string printerFolder)
    {
        var presetDirectory = Path.Combine(AppContext.BaseDirectory, "Assets", "PrinterPresets", printerFolder);
        if (!Directory.Exists(presetDirectory))
        {
            throw new InvalidOperationException($"The {printerFolder} printer preset folder is missing.");
        }

        return Directory.EnumerateFiles(presetDirectory, "*.json")
            .Select(path => JsonSerializer.Deserialize<PrinterPresetFile>(File.ReadAllText(path))
                ?? throw new InvalidOperationException($"The printer preset file {Path.GetFileName(path)} is invalid."))
            .ToDictionary(preset => NormalizePresetBankName(preset.BankName), ValidatePresetFields, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Replaces one fixed character sequence with a curly apostrophe. JSON bank names and seed
    /// names spelled either way then map to the same key as the seed name with the apostrophe.
    /// </summary>
    private static string NormalizePresetBankName(string bankName) =>
        bankName.Replace("â€™", "’");

    /// <summary>
    /// Requires schema 1, a non-blank bank name and exactly six fields with six distinct keys,
    /// ignoring case. For example, five fields, or six with "date" twice, both throw. The keys are
    /// not checked against the known names, so an unknown key gets the default width and font size.
    /// </summary>
    private static IReadOnlyList<FieldSeed> ValidatePresetFields(PrinterPresetFile preset)
    {
        if (preset.Schema != 1 || string.IsNullOrWhiteSpace(preset.BankName) || preset.Fields is null)
        {
            throw new InvalidOperationException($"The printer preset for {preset.BankName} is incomplete.");
        }

        var fields = preset.Fields
            .Select(field => new FieldSeed(field.Key, field.XMm, field.YMm, field.Alignment ?? "Left"))
            .ToList();
        if (fields.Count != 6 ||
            fields.Select(field => field.Key).Distinct(StringComparer.OrdinalIgnoreCase).Count() != 6)
        {
            throw new InvalidOperationException($"The printer preset for {preset.BankName} has incomplete positions.");
        }

        return fields;
    }

    /// <summary>
    /// Width and font size are not read from the seed but derived from the field key by
    /// CreateFieldPosition.
    /// </summary>
    private static AlignmentPreset CreatePreset(
        string name,
        string printerName,
        bool isBuiltIn,
        BankTemplate template,
        IEnumerable<FieldSeed> fields) =>
        new()
        {
            Name = name,
            PrinterName = printerName,
            IsBuiltIn = isBuiltIn,
            BankTemplate = template,
            Fields = fields.Select(CreateFieldPosition).ToList()
        };

    /// <summary>
    /// Returns false when both dimensions already match, so an unchanged template does not mark the
    /// run as changed.
    /// </summary>
    private static bool SynchronizeTemplate(BankTemplate template, BankSeed seed)
    {
        if (template.WidthMm == seed.WidthMm && template.HeightMm == seed.HeightMm)
        {
            return false;
        }

        template.WidthMm = seed.WidthMm;
        template.HeightMm = seed.HeightMm;
        return true;
    }

    /// <summary>
    /// Adds missing fields and overwrites mismatched ones, matching by exact, case-sensitive key.
    /// Stored fields whose key is absent from the seed are left untouched. SingleOrDefault throws
    /// if a preset holds two fields with the same key.
    /// </summary>
    private static bool SynchronizePreset(AlignmentPreset preset, IEnumerable<FieldSeed> fields)
    {
        var changed = false;
        foreach (var field in fields)
        {
            var existing = preset.Fields.SingleOrDefault(item => item.FieldKey == field.Key);
            if (existing is null)
            {
                preset.Fields.Add(CreateFieldPosition(field));
                changed = true;
                continue;
            }

            // Building the expected row through CreateFieldPosition means width and font size are
            // reset too, even when only the key decided them.
            var expected = CreateFieldPosition(field);
            if (existing.XMm == expected.XMm
                && existing.YMm == expected.YMm
                && existing.WidthMm == expected.WidthMm
                && existing.FontSizePt == expected.FontSizePt
                && existing.Alignment == expected.Alignment)
            {
                continue;
            }

            existing.XMm = expected.XMm;
            existing.YMm = expected.YMm;
            existing.WidthMm = expected.WidthMm;
            existing.FontSizePt = expected.FontSizePt;
            existing.Alignment = expected.Alignment;
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Applies the per-key defaults, e.g. "payee" at x 20, y 23 becomes width 88.5 mm and font 11
    /// pt.
    /// </summary>
    private static FieldPosition CreateFieldPosition(FieldSeed field) => new()
    {
        FieldKey = field.Key,
        XMm = field.XMm,
        YMm = field.YMm,
        WidthMm = WidthFor(field),
        FontSizePt = FontSizeFor(field.Key),
        Alignment = field.Alignment
    };

    /// <summary>
    /// Widths in millimetres by field key; any other key gets 50.
    /// </summary>
    private static decimal WidthFor(FieldSeed field) => field.Key switch
    {
        "date" => 40.5m,
        "payee" => 88.5m,
        "amountFigures" => 50.6m,
        "bearer" => 24m,
        "amountWords" => 88.5m,
        "crossing" => 54m,
        _ => 50m
    };

    /// <summary>
    /// Font sizes in points by field key; any other key gets 10.
    /// </summary>
    private static decimal FontSizeFor(string key) => key switch
    {
        "date" => 9.5m,
        "payee" or "amountFigures" => 11m,
        "bearer" => 9m,
        "amountWords" => 10m,
        "crossing" => 6.5m,
        _ => 10m
    };

    /// <summary>
    /// Alignment defaults to "Left"; in the list below only amounts and one date pass another
    /// value.
    /// </summary>
    private static FieldSeed Field(string key, decimal xMm, decimal yMm, string alignment = "Left") =>
        new(key, xMm, yMm, alignment);

    /// <summary>
    /// Every seeded bank uses the same 178 by 89 mm template size.
    /// </summary>
    private static BankSeed Bank(string name, params FieldSeed[] fields) =>
        new(name, 178m, 89m, fields);

    private sealed record BankSeed(string Name, decimal WidthMm, decimal HeightMm, IReadOnlyList<FieldSeed> Fields);
    private sealed record FieldSeed(string Key, decimal XMm, decimal YMm, string Alignment);

    /// <summary>
    /// Seventeen banks, each with the same six field keys. Seeding reads only each entry's name and
    /// size here; the presets take their positions from the JSON files.
    /// </summary>
    private static readonly IReadOnlyList<BankSeed> FirebaseEpsonPresetSnapshot =
    [
        Bank("Amana Bank",
            Field("date", 122m, 9m),
            Field("payee", 20m, 23m),
            Field("amountFigures", 114m, 37m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 21m, 33m),
            Field("crossing", -5m, 29m)),
        Bank("Bank of Ceylon",
            Field("date", 122m, 8m),
            Field("payee", 13.7m, 21.5m),
            Field("amountFigures", 121m, 39.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 32.6m),
            Field("crossing", -3m, 29m)),
        Bank("Cargills Bank",
            Field("date", 121.7m, 9m),
            Field("payee", 13.7m, 21.5m),
            Field("amountFigures", 120m, 39.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 32.6m),
            Field("crossing", -3m, 29m)),
        Bank("Citi Bank",
            Field("date", 122.5m, 10m),
            Field("payee", 14.5m, 23m),
            Field("amountFigures", 120m, 39.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 18m, 34m),
            Field("crossing", -3m, 29m)),
        Bank("Commercial Bank",
            Field("date", 122m, 8m),
            Field("payee", 13.7m, 20.5m),
            Field("amountFigures", 120m, 39.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 32m),
            Field("crossing", -3m, 29m)),
        Bank("DFCC Bank",
            Field("date", 123.6m, 9m),
            Field("payee", 14.4m, 21.5m),
            Field("amountFigures", 121m, 39.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 17m, 32.6m),
            Field("crossing", -3m, 29m)),
        Bank("HSBC",
            Field("date", 123.5m, 8.8m),
            Field("payee", 15.8m, 21m),
            Field("amountFigures", 121.8m, 39m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 19m, 31m),
            Field("crossing", -3m, 29m)),
        Bank("Hatton National Bank (HNB)",
            Field("date", 121m, 7m),
            Field("payee", 13.7m, 21.5m),
            Field("amountFigures", 121m, 39.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 32.6m),
            Field("crossing", -3m, 29m)),
        Bank("National Development Bank (NDB)",
            Field("date", 121.7m, 8m),
            Field("payee", 13.7m, 21.5m),
            Field("amountFigures", 121m, 39.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 32.6m),
            Field("crossing", -3m, 29m)),
        Bank("National Savings Bank (NSB)",
            Field("date", 121.7m, 5.6m),
            Field("payee", 13.7m, 21.5m),
            Field("amountFigures", 124.3m, 39.7m, "Right"),
            Field("bearer", 105m, 22.2m),
            Field("amountWords", 16.2m, 32.6m),
            Field("crossing", 5.9m, 19.2m)),
        Bank("Nations Trust Bank",
            Field("date", 122.5m, 9.8m),
            Field("payee", 13.7m, 22.5m),
            Field("amountFigures", 120m, 39m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 32.6m),
            Field("crossing", -4m, 29m)),
        Bank("Pan Asia Bank",
            Field("date", 122.7m, 8m),
            Field("payee", 16m, 20.8m),
            Field("amountFigures", 119m, 37m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 31.5m),
            Field("crossing", -4m, 29m)),
        Bank("People’s Bank",
            Field("date", 121.7m, 8.5m),
            Field("payee", 14.7m, 21.5m),
            Field("amountFigures", 120m, 37.8m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 18m, 32.6m),
            Field("crossing", -4m, 29m)),
        Bank("Public Bank",
            Field("date", 121m, 7m, "Center"),
            Field("payee", 20.2m, 22.2m),
            Field("amountFigures", 115m, 36.8m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 20.2m, 32m),
            Field("crossing", -3m, 29m)),
        Bank("Sampath Bank",
            Field("date", 121.7m, 7m),
            Field("payee", 13.7m, 21.5m),
            Field("amountFigures", 121m, 38m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 32.6m),
            Field("crossing", -4m, 29m)),
        Bank("Seylan Bank",
            Field("date", 121.7m, 8m),
            Field("payee", 13.7m, 21.5m),
            Field("amountFigures", 121m, 39.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 16.2m, 32.6m),
            Field("crossing", -4m, 29m)),
        Bank("Union Bank",
            Field("date", 121.7m, 12m),
            Field("payee", 18m, 26m),
            Field("amountFigures", 120m, 41.7m, "Right"),
            Field("bearer", 154m, 27m),
            Field("amountWords", 20m, 38.6m),
            Field("crossing", -4m, 29m))
    ];
}
