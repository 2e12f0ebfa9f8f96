/*
 * Runs the seeding that every start performs and checks its result: 17 banks, each with the two
 * built-in and two editable presets, all starting from the shipped ink-tank positions; a repeat
 * start changes nothing, built-in positions are restored while editable ones keep edits, and
 * unknown presets are folded into Preset 1 or removed.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using PrintChequePro.Desktop.Data;
using PrintChequePro.Desktop.Domain;

namespace PrintChequePro.Desktop.Tests;

public sealed class SeedDataTests
{
    [Fact]
    public void Start_GivesEveryBankItsFourPresetsWithTheShippedInkTankPositions()
    {
        using var database = new TestDatabase();
        using var context = database.Open();
        var banks = LoadBanks(context);
        // One shipped JSON file per bank, keyed by bankName; ToDictionary throws if two files name
        // the same bank.
        var inkTankFiles = Directory
            .EnumerateFiles(Path.Combine(AppContext.BaseDirectory, "Assets", "PrinterPresets", "InkTank"), "*.json")
            .Select(path => JsonDocument.Parse(File.ReadAllText(path)).RootElement)
            .ToDictionary(file => file.GetProperty("bankName").GetString()!);

        Assert.Equal(17, banks.Count);
        foreach (var bank in banks)
        {
            Assert.Equal((178m, 89m), (bank.WidthMm, bank.HeightMm));
            // Presets are sorted by their index in SeedData.PresetNames; a name missing from that
            // list gets -1 and sorts first, which fails the match.
            Assert.Equal(
                [
                    (SeedData.InkTankPresetName, SeedData.InkTankPresetName, true),
                    (SeedData.LaserPresetName, SeedData.LaserPresetName, true),
                    ("Preset 1", "This PC", false),
                    ("Preset 2", "This PC", false)
                ],
                bank.Presets
                    .OrderBy(preset => Array.IndexOf(SeedData.PresetNames, preset.Name))
                    .Select(preset => (preset.Name, preset.PrinterName, preset.IsBuiltIn)));

            // Only key, X, Y and alignment are compared, sorted by key so the order of fields in
            // the file does not matter.
            var inkTankPositions = inkTankFiles[bank.Name].GetProperty("fields").EnumerateArray()
                .Select(field => (
                    field.GetProperty("key").GetString()!,
                    field.GetProperty("xMm").GetDecimal(),
                    field.GetProperty("yMm").GetDecimal(),
                    field.GetProperty("alignment").GetString()!))
                .OrderBy(field => field.Item1);
            // No laser file ships, so every preset starts from the bank's ink-tank positions.
            Assert.All(bank.Presets, preset => Assert.Equal(
                inkTankPositions,
                preset.Fields
                    .Select(field => (field.FieldKey, field.XMm, field.YMm, field.Alignment))
                    .OrderBy(field => field.FieldKey)));
        }
    }

    [Fact]
    public void SecondStart_ChangesNothing()
    {
        using var database = new TestDatabase();
        // The snapshot includes every row id, so equality also proves a second start recreated no
        // rows.
        var firstStart = Snapshot(database);

        database.Start();

        Assert.Equal(firstStart, Snapshot(database));
    }

    [Fact]
    public void Start_RestoresBuiltInPositionsAndKeepsEditablePresetPositions()
    {
        using var database = new TestDatabase();
        using (var context = database.Open())
        {
            var bank = LoadBanks(context).Single(template => template.Name == "Amana Bank");
            PayeeField(bank, SeedData.InkTankPresetName).XMm = 99m;
            PayeeField(bank, "Preset 1").XMm = 99m;
            context.SaveChanges();
        }

        database.Start();

        using (var context = database.Open())
        {
            var bank = LoadBanks(context).Single(template => template.Name == "Amana Bank");
            // 20 mm is this bank's shipped ink-tank payee X, so the edited built-in value is
            // written back while the editable preset keeps 99.
            Assert.Equal(20m, PayeeField(bank, SeedData.InkTankPresetName).XMm);
            Assert.Equal(99m, PayeeField(bank, "Preset 1").XMm);
        }
    }

    [Fact]
    public void Start_TurnsALegacyCustomPresetIntoPreset1AndRemovesOtherPresets()
    {
        using var database = new TestDatabase();
        Guid customPresetId;
        Guid otherPresetId;
        using (var context = database.Open())
        {
            var bank = LoadBanks(context).Single(template => template.Name == "HSBC");
            var customPreset = bank.Presets.Single(preset => preset.Name == "Preset 1");
            // The renamed preset and the extra one give the start a preset name outside
            // SeedData.PresetNames to fold in and another to remove.
            customPreset.Name = "Custom preset";
            PayeeField(bank, "Custom preset").XMm = 30m;
            var otherPreset = new AlignmentPreset
            {
                Name = "Old office printer",
                PrinterName = "This PC",
                Fields = [new FieldPosition { FieldKey = "payee", XMm = 1m, YMm = 1m, WidthMm = 88.5m, FontSizePt = 11m }]
            };
            bank.Presets.Add(otherPreset);
            context.SaveChanges();
            // The ids are read after SaveChanges, once the keys are set.
            customPresetId = customPreset.Id;
            otherPresetId = otherPreset.Id;
        }

        database.Start();

        using (var context = database.Open())
        {
            var bank = LoadBanks(context).Single(template => template.Name == "HSBC");
            // Exactly the four seeded names remain, and the same Id on Preset 1 shows the custom
            // preset was renamed in place, keeping its edited payee X of 30.
            Assert.Equal(SeedData.PresetNames.Order(), bank.Presets.Select(preset => preset.Name).Order());
            Assert.Equal(customPresetId, bank.Presets.Single(preset => preset.Name == "Preset 1").Id);
            Assert.Equal(30m, PayeeField(bank, "Preset 1").XMm);
            // The removed preset's fields are gone as well.
            Assert.False(context.FieldPositions.Any(field => field.AlignmentPresetId == otherPresetId));
        }
    }

    /// <summary>
    /// Loads tracked banks with presets and fields, so a test can edit them and save through the
    /// same context.
    /// </summary>
    private static List<BankTemplate> LoadBanks(PrintChequeProDbContext context) =>
        context.BankTemplates
            .Include(template => template.Presets)
            .ThenInclude(preset => preset.Fields)
            .ToList();

    /// <summary>
    /// Single throws unless the preset name and the payee key each match exactly one row.
    /// </summary>
    private static FieldPosition PayeeField(BankTemplate bank, string presetName) =>
        bank.Presets.Single(preset => preset.Name == presetName).Fields.Single(field => field.FieldKey == "payee");

    /// <summary>
    /// One sorted line per field, carrying its bank and preset columns and every id, so the
    /// comparison ignores query order.
    /// </summary>
    private static List<string> Snapshot(TestDatabase database)
    {
        using var context = database.Open();
        return LoadBanks(context)
            .SelectMany(bank => bank.Presets.SelectMany(preset => preset.Fields.Select(field =>
                $"{bank.Id} {bank.Name} {bank.WidthMm}x{bank.HeightMm} {preset.Id} {preset.Name} {preset.PrinterName} {preset.IsBuiltIn} " +
                $"{field.Id} {field.FieldKey} {field.XMm} {field.YMm} {field.WidthMm} {field.FontSizePt} {field.Alignment}")))
            .Order()
            .ToList();
    }
}
