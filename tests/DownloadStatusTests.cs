/*
 * Checks the download-status bookkeeping without the engine. A LODStatus holds a list of
 * FaceStatus entries that are looked up by faceId. A ViewPointImageStatus reaches those entries
 * through its lods list, and the first argument 0 picks its only LOD.
 */
using System.Collections.Generic;
using Xunit;

public class DownloadStatusTests
{
    static LODStatus Lod(params int[] faceIds)
    {
        var lod = new LODStatus();
        foreach (int id in faceIds) lod.faces.Add(new FaceStatus { faceId = id });
        return lod;
    }

    [Fact]
    public void AFaceIsFoundByItsIdNotItsPlace()
    {
        var status = new ViewPointImageStatus { lods = new List<LODStatus> { Lod(5, 3) } };
        // The one LOD holds faces 5 then 3. Only side 1 of face 3 is set, so side 0 of that face
        // and side 1 of face 5 still read unknown.
        status.SetDownloaded(0, 3, 1);
        Assert.Equal(DownloadStatus.STATUS_DOWNLOADED, status.GetStatus(0, 3, 1));
        Assert.Equal(DownloadStatus.STATUS_UNKNOWN, status.GetStatus(0, 3, 0));
        Assert.Equal(DownloadStatus.STATUS_UNKNOWN, status.GetStatus(0, 5, 1));
    }

    [Fact]
    public void AnUnknownFaceReadsUnknownAndAFailedOneCanBeFetchedAgain()
    {
        var lod = Lod(0);
        // Face 9 is not in the list, so the lookup finds nothing and reads unknown.
        Assert.Equal(DownloadStatus.STATUS_UNKNOWN, lod.GetStatus(9, 0));
        lod.SetStatus(0, 0, DownloadStatus.STATUS_DOWNLOADING);
        lod.SetUnknown(0, 0);
        // The viewer starts a download only on none: a face put back to unknown must read as none.
        Assert.Equal(DownloadStatus.STATUS_NONE, lod.GetStatus(0, 0));
    }

    [Fact]
    public void SetStatusReachesEveryFaceWithThatId()
    {
        var lod = Lod(2, 2);
        lod.SetStatus(2, 0, DownloadStatus.STATUS_DOWNLOADING);
        Assert.All(lod.faces, f => Assert.Equal(DownloadStatus.STATUS_DOWNLOADING, f.leftStatus));
        // Unlike SetStatus, SetDownloaded changes only the first face with id 2 and leaves the
        // second one downloading.
        lod.SetDownloaded(2, 0);
        Assert.Equal(new[] { DownloadStatus.STATUS_DOWNLOADED, DownloadStatus.STATUS_DOWNLOADING }, lod.faces.ConvertAll(f => f.leftStatus));
    }
}
