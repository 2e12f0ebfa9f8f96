/*
 * Records that first-run onboarding finished as a marker file under local application data;
 * completion means only that the file exists.
 */
namespace PrintChequePro.Desktop.Data;

public static class OnboardingStore
{
    private static readonly string CompletedMarkerPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PrintChequePro",
        "onboarding-completed");

    public static bool HasCompleted() => File.Exists(CompletedMarkerPath);

    public static void MarkCompleted()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(CompletedMarkerPath)!);
        // The UTC timestamp is informational, since HasCompleted never reads the contents.
        File.WriteAllText(CompletedMarkerPath, DateTimeOffset.UtcNow.ToString("O"));
    }
}
