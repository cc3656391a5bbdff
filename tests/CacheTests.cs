/*
 * Two engine tests of the tour cache under the app's Data/Cache folder. The first fills the cache
 * from one open, ages marker files to test expiry, and shows that a second open fetches no image.
 * With overwriteFiles set, a third open fetches all 48 viewpoint images again. The second gives
 * the tour a hash of "../x" and checks that nothing is written outside the cache and nothing is
 * fetched.
 */
using Xunit;

[Collection("engine")]
public class CacheTests
{
    /// <summary>
    /// This counts the server's image requests across the three image folders, so it measures
    /// fetches and not cache hits.
    /// </summary>
    static int Images(TourServer server) => server.Count("/viewpoints/") + server.Count("/icons/") + server.Count("/floorplans/");

    static string Cache(TestApp app, string path = "") => Path.Combine(app.Data, "Cache", path);

    [Fact]
    public void AnOpenCachesEveryImageAndTheNextFetchesNoneUnlessOverwriteFiles()
    {
        using var server = new TourServer(TourServer.BundledTour);
        string link = Steps.Link(server, 1);
        using var app = new TestApp(link);
        app.Onboard();
        app.WaitFor(app.ViewpointShown);
        string tour = Cache(app, "sampletour");
        // Every image of the tour plus active.txt must be cached: 48 + 6 + 2 + 1 = 57 files.
        app.WaitFor(() => Directory.GetFiles(tour, "*", SearchOption.AllDirectories).Length == 48 + 6 + 2 + 1);
        Assert.True(File.Exists(Path.Combine(tour, "active.txt")));
        Assert.True(File.Exists(Path.Combine(tour, "viewpoints", "4", "R1_5.jpg")));
        Assert.True(File.Exists(Path.Combine(tour, "icons", "2_click.png")));
        Assert.True(File.Exists(Path.Combine(tour, "floorplans", "first.jpg")));

        // A folder unused for longer than cacheStorageTime (30 days) goes; this tour's active.txt is rewritten.
        foreach (var (name, days) in new[] { ("old", 31), ("recent", 29), ("sampletour", 29) })
        {
            Directory.CreateDirectory(Cache(app, name));
            File.WriteAllText(Path.Combine(Cache(app, name), "active.txt"), "keep");
            // The extra half day keeps each age off the 30-day boundary: 31.5 days is expired,
            // while 29.5 days is not.
            File.SetLastWriteTimeUtc(Path.Combine(Cache(app, name), "active.txt"), DateTime.UtcNow.AddDays(-days - 0.5));
        }
        int fetched = Images(server);
        app.Start(link);
        app.WaitFor(app.ViewpointShown);
        app.Player.Wait(2);
        // An equal count means the second open was served entirely from the cache.
        Assert.Equal(fetched, Images(server));
        Assert.False(Directory.Exists(Cache(app, "old")));
        Assert.True(Directory.Exists(Cache(app, "recent")));
        // The sampletour marker was set 29.5 days back, so a time within the last minute proves
        // that the open rewrote it.
        Assert.True(File.GetLastWriteTimeUtc(Path.Combine(tour, "active.txt")) > DateTime.UtcNow.AddMinutes(-1));

        string json = Steps.TourData("\"overwriteFiles\": false", "\"overwriteFiles\": true");
        server.Answer = p => p == "/tour/tourData.json" ? json : null;
        int faces = server.Count("/viewpoints/");
        app.Start(link);
        // With overwriteFiles true the third open must fetch all 48 viewpoint images again,
        // despite the cache.
        app.WaitFor(() => app.ViewpointShown() && server.Count("/viewpoints/") == faces + 48);
    }

    [Fact]
    public void AHashThatWouldLeaveTheCacheIsRefused()
    {
        using var server = new TourServer(TourServer.BundledTour);
        // A hash of "../x" would place the tour folder at Data/x, beside the Cache folder and
        // outside it.
        string json = Steps.TourData("\"sampletour\"", "\"../x\"");
        server.Answer = p => p == "/tour/tourData.json" ? json : null;
        using var app = new TestApp(Steps.Link(server, 1));
        app.Onboard();
        // Waiting for the Cache folder, then two more seconds, gives the app time to act on the
        // hash before the checks.
        app.WaitFor(() => Directory.Exists(Cache(app)));
        app.Player.Wait(2);
        Assert.False(Directory.Exists(Path.Combine(app.Data, "x")));
        Assert.Empty(Directory.GetFileSystemEntries(Cache(app)));
        Assert.Equal(0, Images(server));
    }
}
