/// <summary>
/// Holds the download status of one cube face for the left eye (0) and the right eye. Any eye value
/// other than 0 reads and writes the right status. LODStatus finds these objects by faceId, not by
/// list position.
/// </summary>
public class FaceStatus
{
	public int faceId;

	public DownloadStatus leftStatus;

	public DownloadStatus rightStatus;

	public void SetDownloaded(int eye)
	{
		if (eye == 0)
		{
			leftStatus = DownloadStatus.STATUS_DOWNLOADED;
		}
		else
		{
			rightStatus = DownloadStatus.STATUS_DOWNLOADED;
		}
	}

	public void SetUnknown(int eye)
	{
		if (eye == 0)
		{
			leftStatus = DownloadStatus.STATUS_UNKNOWN;
		}
		else
		{
			rightStatus = DownloadStatus.STATUS_UNKNOWN;
		}
	}

	public DownloadStatus GetStatus(int eye)
	{
		if (eye == 0)
		{
			return leftStatus;
		}
		return rightStatus;
	}

	public void SetStatus(int eye, DownloadStatus status)
	{
		if (eye == 0)
		{
			leftStatus = status;
		}
		else
		{
			rightStatus = status;
		}
	}
}
