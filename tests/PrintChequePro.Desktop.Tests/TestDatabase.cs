/*
 * Gives each test its own SQLite file at a unique temporary path, seeded on construction; Start
 * can run again to mimic a relaunch on the same file, and Dispose removes the file.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PrintChequePro.Desktop.Data;

namespace PrintChequePro.Desktop.Tests;

/// <summary>
/// A SQLite file at a temporary path, created and seeded as App.OnLaunched does.
/// </summary>
internal sealed class TestDatabase : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"printchequepro-{Guid.NewGuid():N}.db");

    public TestDatabase()
    {
        Options = new DbContextOptionsBuilder<PrintChequeProDbContext>()
            .UseSqlite($"Data Source={_path}")
            .Options;
        Start();
    }

    public DbContextOptions<PrintChequeProDbContext> Options { get; }

    public PrintChequeProDbContext Open() => new(Options);

    public void Start()
    {
        using var context = Open();
        context.Database.EnsureCreated();
        SeedData.EnsureSeeded(context);
    }

    public void Dispose()
    {
        // Pooled connections keep the file open, which would make File.Delete fail; clearing the
        // pools first releases it.
        SqliteConnection.ClearAllPools();
        File.Delete(_path);
    }
}
