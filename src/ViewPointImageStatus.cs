/*
 * Holds the LODStatus entries indexed by zero-based LOD position. An index beyond the list throws
 * instead of reading as unknown, so callers must pass a value below lods.Count.
 */
using System.Collections.Generic;

public class ViewPointImageStatus
{
	public List<LODStatus> lods = new List<LODStatus>();

	public void SetDownloaded(int lod, int face, int eye)
	{
		lods[lod].SetDownloaded(face, eye);
	}

	public void SetUnknown(int lod, int face, int eye)
	{
		lods[lod].SetUnknown(face, eye);
	}

	public DownloadStatus GetStatus(int lod, int face, int eye)
	{
		return lods[lod].GetStatus(face, eye);
	}

	public void SetStatus(int lod, int face, int eye, DownloadStatus status)
	{
		lods[lod].SetStatus(face, eye, status);
	}
}
