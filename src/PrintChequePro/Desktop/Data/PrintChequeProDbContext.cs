/*
 * Defines the Entity Framework Core model for the desktop app. It exposes sets for bank templates,
 * alignment presets, field positions, payees and settings. It adds unique indexes on template
 * names and normalized payee names, and keys settings by Key.
 */
using Microsoft.EntityFrameworkCore;
using PrintChequePro.Desktop.Domain;

namespace PrintChequePro.Desktop.Data;

public sealed class PrintChequeProDbContext(DbContextOptions<PrintChequeProDbContext> options) : DbContext(options)
{
    public DbSet<BankTemplate> BankTemplates => Set<BankTemplate>();

    public DbSet<AlignmentPreset> AlignmentPresets => Set<AlignmentPreset>();

    public DbSet<FieldPosition> FieldPositions => Set<FieldPosition>();

    public DbSet<Payee> Payees => Set<Payee>();

    public DbSet<AppSetting> AppSettings => Set<AppSetting>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<BankTemplate>()
            .HasIndex(template => template.Name)
            .IsUnique();

        // Uniqueness applies to NormalizedName rather than the display name, so duplicate
        // detection depends on callers filling it.
        modelBuilder.Entity<Payee>()
            .HasIndex(payee => payee.NormalizedName)
            .IsUnique();

        modelBuilder.Entity<AppSetting>()
            .HasKey(setting => setting.Key);

        // WithOne() has no navigation back to the preset. Deleting a preset also deletes its field
        // positions.
        modelBuilder.Entity<AlignmentPreset>()
            .HasMany(preset => preset.Fields)
            .WithOne()
            .HasForeignKey(field => field.AlignmentPresetId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
