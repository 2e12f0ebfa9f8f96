/*
 * Checks rules that the database itself enforces rather than the entity classes: a unique
 * normalized payee name, cascading deletion of a preset's fields, and that a settings table
 * recreated at start matches the AppSetting mapping.
 */
using Microsoft.EntityFrameworkCore;
using PrintChequePro.Desktop.Domain;

namespace PrintChequePro.Desktop.Tests;

public sealed class DatabaseRulesTests
{
    [Fact]
    public void Payees_ASecondPayeeWithTheSameNormalizedNameIsRefused()
    {
        using var database = new TestDatabase();
        using var context = database.Open();
        context.Payees.Add(new Payee { DisplayName = "John Smith", NormalizedName = "JOHN SMITH" });
        context.SaveChanges();

        // NormalizedName is set by hand, so the refusal comes from the database's unique rule, not
        // from any normalising code; only DisplayName differs.
        context.Payees.Add(new Payee { DisplayName = "john  smith", NormalizedName = "JOHN SMITH" });

        Assert.Throws<DbUpdateException>(() => context.SaveChanges());
    }

    [Fact]
    public void AlignmentPresets_DeletingAPresetDeletesItsFields()
    {
        using var database = new TestDatabase();
        Guid presetId;
        using (var context = database.Open())
        {
            // The fields are not loaded, so only the database can delete them.
            var preset = context.AlignmentPresets.First(item => item.Name == "Preset 2");
            presetId = preset.Id;
            context.AlignmentPresets.Remove(preset);
            context.SaveChanges();
        }

        using (var context = database.Open())
        {
            Assert.False(context.FieldPositions.Any(field => field.AlignmentPresetId == presetId));
            // Fields of other presets survive, so the cascade reaches only the removed preset.
            Assert.True(context.FieldPositions.Any());
        }
    }

    [Fact]
    public void AppSettings_TheTableThatSeedingCreatesStoresTheSettingsEntity()
    {
        using var database = new TestDatabase();
        using (var context = database.Open())
        {
            context.Database.ExecuteSqlRaw("DROP TABLE AppSettings");
        }

        // EnsureCreated does nothing on a database that already exists, so the dropped table must
        // come back through SeedData.EnsureSeeded.
        database.Start();

        using (var context = database.Open())
        {
            context.AppSettings.Add(new AppSetting { Key = "successful-print-count", Value = "3" });
            context.SaveChanges();
        }

        using (var context = database.Open())
        {
            // Reading back in a new context proves the row was stored, not just tracked.
            Assert.Equal("3", context.AppSettings.Single(setting => setting.Key == "successful-print-count").Value);
        }
    }
}
