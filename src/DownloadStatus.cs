/// <summary>
/// Download state of one image. Unknown shares the value of none, so a face put back to unknown
/// after a failed download is fetched again by callers that start a download on none.
/// </summary>
public enum DownloadStatus
{
	STATUS_NONE = 0,
	STATUS_UNKNOWN = STATUS_NONE,
	STATUS_DOWNLOADING,
	STATUS_DOWNLOADED
}
