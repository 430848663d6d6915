using BoekhoudenApp.Core;

namespace BoekhoudenApp.Tests;

/// <summary>
/// A repository on a fresh database in its own temporary folder, removed afterwards.
/// </summary>
public sealed class TestDatabase : IDisposable
{
    public TestDatabase()
    {
        Folder = Path.Combine(Path.GetTempPath(), "boekhouden-tests", Guid.NewGuid().ToString("N"));
        Repository = new BookkeepingRepository(Path.Combine(Folder, "boekhouding.db"));
        Repository.Initialize();
    }

    public string Folder { get; }

    public BookkeepingRepository Repository { get; }

    public void Dispose() => Directory.Delete(Folder, true);
}
