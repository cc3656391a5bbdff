/*
 * Holds one FaceStatus per cube face for a single LOD and routes each call to the entry whose
 * faceId matches. A face with no entry is ignored by the setters and reads as STATUS_UNKNOWN.
 */
using System.Collections.Generic;

public class LODStatus
{
	public List<FaceStatus> faces = new List<FaceStatus>();

	public void SetDownloaded(int face, int eye)
	{
		for (int i = 0; i < faces.Count; i++)
		{
			if (faces[i].faceId == face)
			{
				faces[i].SetDownloaded(eye);
				break;
			}
		}
	}

	public void SetUnknown(int face, int eye)
	{
		for (int i = 0; i < faces.Count; i++)
		{
			if (faces[i].faceId == face)
			{
				faces[i].SetUnknown(eye);
				break;
			}
		}
	}

	public DownloadStatus GetStatus(int face, int eye)
	{
		for (int i = 0; i < faces.Count; i++)
		{
			if (faces[i].faceId == face)
			{
				return faces[i].GetStatus(eye);
			}
		}
		return DownloadStatus.STATUS_UNKNOWN;
	}

	/// <summary>
	/// Unlike the other setters, this loop does not stop at the first match, so every entry with
	/// that faceId is updated.
	/// </summary>
	public void SetStatus(int face, int eye, DownloadStatus status)
	{
		for (int i = 0; i < faces.Count; i++)
		{
			if (faces[i].faceId == face)
			{
				faces[i].SetStatus(eye, status);
			}
		}
	}
}
