/*
 * Downloads tour imagery and caches it under Cache/<vp_hash> in persistent data: the brand image,
 * floor plan JPEGs, three icon variants per hotspot (normal, hover, click), and cube face images
 * for each viewpoint, LOD and eye. It tracks a DownloadStatus for each item in dictionaries keyed
 * by id. Initialise must run before anything else, because it sets the base URL and cache path,
 * marks files already on disk as downloaded and queues the rest through WWWLoader. Each
 * Loaded*Bytes callback writes the bytes to the cache, updates the status and passes the bytes to
 * the cube environment, feature spot or floor plan manager; on failure it passes the PNG of the
 * fail texture instead. The Get*Status methods answer STATUS_UNKNOWN for ids they do not know, and
 * the Load* methods request single items again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using Assets.Scripts.DataFileTypes;

public class DownloadManager : MonoBehaviour
{
	[SerializeField]
	private CubeEnvironmentManager cubeEnvironmentManager;

	[SerializeField]
	private FeatureSpotManager featureSpotManager;

	[SerializeField]
	private FloorPlanManager floorPlanManager;

	[SerializeField]
	private Texture2D downloadFail;

	/// <summary>
	/// Keyed by fpv_id as a string. Each value holds a status for every LOD, face and eye of that
	/// viewpoint.
	/// </summary>
	private Dictionary<string, ViewPointImageStatus> viewpointMap = new Dictionary<string, ViewPointImageStatus>();

	/// <summary>
	/// Status of the normal (type 0) icon per hotspot vh_id. The next two maps hold the hover (type
	/// 1) and click (type 2) icons.
	/// </summary>
	private Dictionary<string, DownloadStatus> featureSpotMap = new Dictionary<string, DownloadStatus>();

	private Dictionary<string, DownloadStatus> featureSpotHoverMap = new Dictionary<string, DownloadStatus>();

	private Dictionary<string, DownloadStatus> featureSpotClickMap = new Dictionary<string, DownloadStatus>();

	/// <summary>
	/// Relative icon file name per hotspot, such as "icons/3.png". LoadFeatureSpot uses it to
	/// rebuild the URL; the next two maps do the same for hover and click.
	/// </summary>
	private Dictionary<string, string> featureSpotMapIcon = new Dictionary<string, string>();

	private Dictionary<string, string> featureSpotHoverMapIcon = new Dictionary<string, string>();

	private Dictionary<string, string> featureSpotClickMapIcon = new Dictionary<string, string>();

	/// <summary>
	/// Floor plan status keyed by fpl_id.
	/// </summary>
	private Dictionary<string, DownloadStatus> floorPlans = new Dictionary<string, DownloadStatus>();

	/// <summary>
	/// Serialises the floor plan and feature spot file writes in their callbacks.
	/// </summary>
	private object fileWriteLock = new object();

	/// <summary>
	/// One per cube face. Face ids 0 to 5 appear in the image file names.
	/// </summary>
	private int numFaces = 6;

	/// <summary>
	/// Only this many LOD levels are built into each status tree. File names number LODs from 1, so
	/// LOD 0 is stored as "...1_face.jpg".
	/// </summary>
	private int numLods = 1;

	/// <summary>
	/// PNG bytes of downloadFail, set in Start. A failed download delivers these bytes in place of
	/// the real image.
	/// </summary>
	private byte[] downloadBytes;

	/// <summary>
	/// URLs are joined by plain concatenation, as in "{base}floorplans/12.jpg", so the base URL
	/// must end with a separator.
	/// </summary>
	private string tourDataBaseURL = string.Empty;

	/// <summary>
	/// After Initialise this is persistentDataPath/Cache/&lt;vp_hash&gt;, the folder every callback
	/// writes into.
	/// </summary>
	private string persistantDataPath = string.Empty;

	private void Awake()
	{
	}

	private void Start()
	{
		downloadBytes = downloadFail.EncodeToPNG();
	}

	private void OnDestroy()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// Call order matters: the cache path is fixed first, then the brand image, floor plans,
	/// hotspot icons and viewpoint faces are queued, and stale tour folders are pruned last.
	/// </summary>
	public void Initialise(TourData tourData, string tourDataBaseURL)
	{
		this.tourDataBaseURL = tourDataBaseURL;
		persistantDataPath = Application.persistentDataPath + "/" + "Cache";
		if (!Directory.Exists(persistantDataPath))
		{
			Directory.CreateDirectory(persistantDataPath);
		}
		string cacheRoot = persistantDataPath;
		persistantDataPath = persistantDataPath + "/" + tourData.property.vp_hash;
		// A hash that resolves outside Cache, for example one holding ".." segments, is rejected
		// before any folder is created for it.
		if (!IsInsideFolder(persistantDataPath, cacheRoot))
		{
			throw new ArgumentException("Invalid tour hash: " + tourData.property.vp_hash);
		}
		// Both branches rewrite active.txt. Its last write time is the age RemoveOldDirectories
		// checks, so opening a tour keeps its folder alive.
		if (!Directory.Exists(persistantDataPath))
		{
			Directory.CreateDirectory(persistantDataPath);
			string path = string.Format("{0}/active.txt", persistantDataPath);
			File.WriteAllText(path, "keep");
		}
		else
		{
			string path = string.Format("{0}/active.txt", persistantDataPath);
			File.WriteAllText(path, "keep");
		}
		string brandImage = tourData.property.brandImage;
		if (string.IsNullOrEmpty(brandImage))
		{
			brandImage = "default";
		}
		// After the fallback above this test always passes. "default" loads the bundled image from
		// streamingAssets instead of the server.
		if (!string.IsNullOrEmpty(brandImage))
		{
			string brandImageURL = brandImage != "default" ? string.Format("{0}{1}", tourDataBaseURL, brandImage) : Application.streamingAssetsPath + "/Textures/Global/brandimage.png";
			WWWLoader.Inst.LoadBytes(brandImageURL, LoadedBrandImageBytes);
		}
		// A floor plan found on disk is marked downloaded and not requested. overwriteFiles is not
		// consulted for floor plans or icons. iconImage is the path relative to the cache folder
		// that the callback writes to.
		for (int i = 0; i < tourData.floorplans.Count; i++)
		{
			string floorPlanURL = string.Format("{0}floorplans/{1}.jpg", tourDataBaseURL, tourData.floorplans[i].fpl_id);
			string floorPlanPath = string.Format("{0}/floorplans/{1}.jpg", persistantDataPath, tourData.floorplans[i].fpl_id);
			string iconImage = "floorplans/" + tourData.floorplans[i].fpl_id + ".jpg";
			if (File.Exists(floorPlanPath))
			{
				floorPlans[tourData.floorplans[i].fpl_id] = DownloadStatus.STATUS_DOWNLOADED;
				continue;
			}
			floorPlans[tourData.floorplans[i].fpl_id] = DownloadStatus.STATUS_DOWNLOADING;
			WWWLoader.Inst.LoadBytes(floorPlanURL, tourData.floorplans[i].fpl_id, iconImage, 0, LoadedFloorPlanBytes);
		}
		for (int j = 0; j < tourData.floorplans.Count; j++)
		{
			for (int k = 0; k < tourData.floorplans[j].viewpoints.Count; k++)
			{
				// Viewpoints with a null hotspot list are skipped.
				if (tourData.floorplans[j].viewpoints[k].hotspots == null)
				{
					continue;
				}
				for (int l = 0; l < tourData.floorplans[j].viewpoints[k].hotspots.Count; l++)
				{
					// For vh_icon 3 the three files are icons/3.png, icons/3_hover.png and
					// icons/3_click.png, requested as types 0, 1 and 2. A second hotspot with the
					// same vh_id overwrites the earlier entries.
					string featureSpotId = tourData.floorplans[j].viewpoints[k].hotspots[l].vh_id;
					string iconFilename = "icons/" + tourData.floorplans[j].viewpoints[k].hotspots[l].vh_icon + ".png";
					string hoverFilename = "icons/" + tourData.floorplans[j].viewpoints[k].hotspots[l].vh_icon + "_hover.png";
					string clickFilename = "icons/" + tourData.floorplans[j].viewpoints[k].hotspots[l].vh_icon + "_click.png";
					string iconPath = string.Format("{0}{1}{2}", persistantDataPath, "/", iconFilename);
					if (File.Exists(iconPath))
					{
						featureSpotMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADED;
					}
					else
					{
						featureSpotMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADING;
						string strURL = string.Format("{0}{1}", tourDataBaseURL, iconFilename);
						WWWLoader.Inst.LoadBytes(strURL, featureSpotId, iconFilename, 0, LoadedFeatureSpotBytes);
					}
					featureSpotMapIcon[featureSpotId] = iconFilename;
					iconPath = string.Format("{0}{1}{2}", persistantDataPath, "/", hoverFilename);
					if (File.Exists(iconPath))
					{
						featureSpotHoverMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADED;
					}
					else
					{
						featureSpotHoverMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADING;
						string strURL = string.Format("{0}{1}", tourDataBaseURL, hoverFilename);
						WWWLoader.Inst.LoadBytes(strURL, featureSpotId, hoverFilename, 1, LoadedFeatureSpotBytes);
					}
					featureSpotHoverMapIcon[featureSpotId] = hoverFilename;
					iconPath = string.Format("{0}{1}{2}", persistantDataPath, "/", clickFilename);
					if (File.Exists(iconPath))
					{
						featureSpotClickMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADED;
					}
					else
					{
						featureSpotClickMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADING;
						string strURL = string.Format("{0}{1}", tourDataBaseURL, clickFilename);
						WWWLoader.Inst.LoadBytes(strURL, featureSpotId, clickFilename, 2, LoadedFeatureSpotBytes);
					}
					featureSpotClickMapIcon[featureSpotId] = clickFilename;
				}
			}
		}
		for (int m = 0; m < tourData.floorplans.Count; m++)
		{
			for (int n = 0; n < tourData.floorplans[m].viewpoints.Count; n++)
			{
				string viewPointId = tourData.floorplans[m].viewpoints[n].fpv_id.ToString();
				ViewPointImageStatus viewPointImageStatus = new ViewPointImageStatus();
				// Builds a tree of numLods × numFaces × 2 eyes. Status starts as downloading or
				// downloaded depending on whether the file is already cached.
				for (int lod = 0; lod < numLods; lod++)
				{
					LODStatus lodStatus = new LODStatus();
					for (int face = 0; face < numFaces; face++)
					{
						FaceStatus faceStatus = new FaceStatus();
						faceStatus.faceId = face;
						for (int eye = 0; eye < 2; eye++)
						{
							// Eye 0 maps to L and eye 1 to R, unless fpv_mode is "left" or
							// "right", which gives both eyes the same letter and so the same file.
							// For example, mode "left", eye 1, LOD 0 and face 3 give "L1_3.jpg".
							string eyeLetter = "L";
							if (eye == 1)
							{
								eyeLetter = "R";
							}
							if (tourData.floorplans[m].viewpoints[n].fpv_mode == "left")
							{
								eyeLetter = "L";
							}
							else if (tourData.floorplans[m].viewpoints[n].fpv_mode == "right")
							{
								eyeLetter = "R";
							}
							bool needsDownload = true;
							// With overwriteFiles set, the cache check is skipped and every face
							// is downloaded again.
							if (!tourData.overwriteFiles)
							{
								string imagePath = string.Format("{0}/viewpoints/{1}/{2}{3}_{4}.jpg", persistantDataPath, viewPointId, eyeLetter, lod + 1, face);
								if (File.Exists(imagePath))
								{
									needsDownload = false;
								}
							}
							if (needsDownload)
							{
								if (eye == 0)
								{
									faceStatus.leftStatus = DownloadStatus.STATUS_DOWNLOADING;
								}
								else
								{
									faceStatus.rightStatus = DownloadStatus.STATUS_DOWNLOADING;
								}
								string strURL = string.Format("{0}viewpoints/{1}/{2}{3}_{4}.jpg", tourDataBaseURL, viewPointId, eyeLetter, lod + 1, face);
								// The LOD is passed one-based to match the file name, and
								// LoadedViewpointBytes subtracts 1 to index the status tree.
								WWWLoader.Inst.LoadBytes(strURL, viewPointId, tourData.floorplans[m].viewpoints[n].fpv_mode, lod + 1, face, eye, LoadedViewpointBytes);
							}
							else if (eye == 0)
							{
								faceStatus.leftStatus = DownloadStatus.STATUS_DOWNLOADED;
							}
							else
							{
								faceStatus.rightStatus = DownloadStatus.STATUS_DOWNLOADED;
							}
						}
						lodStatus.faces.Add(faceStatus);
					}
					viewPointImageStatus.lods.Add(lodStatus);
				}
				// A later viewpoint with the same fpv_id replaces this tree.
				viewpointMap[tourData.floorplans[m].viewpoints[n].fpv_id.ToString()] = viewPointImageStatus;
			}
		}
		// Runs after this tour's active.txt was just rewritten, so the current folder is never old
		// enough to be removed here.
		RemoveOldDirectories(tourData.options.cacheStorageTime);
	}

	/// <summary>
	/// lod is zero-based here, while the URL uses lod + 1. The status is set to downloading only
	/// for a known viewpoint, but the request is sent either way.
	/// </summary>
	public void LoadViewpoint(string viewPointId, int lod, int face, int eye, string mode)
	{
		string eyeLetter = "L";
		if (eye == 1)
		{
			eyeLetter = "R";
		}
		if (mode == "left")
		{
			eyeLetter = "L";
		}
		else if (mode == "right")
		{
			eyeLetter = "R";
		}
		if (viewpointMap.ContainsKey(viewPointId))
		{
			viewpointMap[viewPointId].SetStatus(lod, face, eye, DownloadStatus.STATUS_DOWNLOADING);
		}
		string strURL = string.Format("{0}viewpoints/{1}/{2}{3}_{4}.jpg", tourDataBaseURL, viewPointId, eyeLetter, lod + 1, face);
		WWWLoader.Inst.LoadBytes(strURL, viewPointId, mode, lod + 1, face, eye, LoadedViewpointBytes);
	}

	public void LoadedBrandImageBytes(byte[] bytes)
	{
		// Unity's bool conversion is false once this component is destroyed, so a late callback
		// does nothing.
		if (this)
		{
			// The 8×8 size is only a placeholder; LoadImage resizes the texture to the decoded
			// image.
			Texture2D texture2D = new Texture2D(8, 8);
			texture2D.wrapMode = TextureWrapMode.Clamp;
			texture2D.LoadImage(bytes);
			ViewerMenu.SetBrandImage(texture2D);
			ViewerMenu.ShowBrandImage(active: true);
		}
	}

	/// <summary>
	/// Unknown ids and failed downloads both read as STATUS_UNKNOWN.
	/// </summary>
	public DownloadStatus GetFloorPlanStatus(string floorPlanId)
	{
		DownloadStatus result = DownloadStatus.STATUS_UNKNOWN;
		if (floorPlans.ContainsKey(floorPlanId))
		{
			result = floorPlans[floorPlanId];
		}
		return result;
	}

	public void LoadedFloorPlanBytes(byte[] bytes, string floorplanId, string iconImage, int type, bool success)
	{
		if (!this)
		{
			return;
		}
		string path = string.Format("{0}/{1}", persistantDataPath, iconImage);
		if (success)
		{
			lock (fileWriteLock)
			{
				// Bytes are written only when the target stays inside the tour folder. The
				// floorplans subfolder is created on first use.
				if (IsInsideFolder(path, persistantDataPath))
				{
					if (!Directory.Exists(Path.GetDirectoryName(path)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(path));
					}
					File.WriteAllBytes(path, bytes);
				}
			}
			floorPlans[floorplanId] = DownloadStatus.STATUS_DOWNLOADED;
			floorPlanManager.Downloaded(bytes, floorplanId);
		}
		else
		{
			// On failure the status goes back to unknown, and the manager still receives the fail
			// image so it has something to show.
			floorPlans[floorplanId] = DownloadStatus.STATUS_UNKNOWN;
			floorPlanManager.Downloaded(downloadBytes, floorplanId);
		}
	}

	/// <summary>
	/// Both paths are normalised, and a separator is appended to the base so that a sibling such as
	/// "Cache2" does not pass as inside "Cache". For example, base "/d/Cache" becomes "/d/Cache/",
	/// and "/d/Cache/../x" resolves to "/d/x", which fails. The comparison is ordinal and
	/// case-sensitive.
	/// </summary>
	private static bool IsInsideFolder(string path, string baseFolder)
	{
		string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(path);
		return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
	}

	/// <summary>
	/// Checks every tour folder under Cache, including ones from other tours.
	/// </summary>
	public void RemoveOldDirectories(int cacheStorageTime)
	{
		string[] directories = Directory.GetDirectories(Application.persistentDataPath + "/" + "Cache");
		for (int i = 0; i < directories.Length; i++)
		{
			string path = string.Format("{0}/active.txt", directories[i]);
			// A folder without active.txt gets the library's very early fallback time for a
			// missing file, so it counts as expired.
			TimeSpan timeSpan = DateTime.UtcNow - File.GetLastWriteTimeUtc(path);
			// Days counts whole days. With cacheStorageTime 7, a folder 7 days 23 hours old is
			// kept and one 8 days old is deleted.
			if (timeSpan.Days > cacheStorageTime)
			{
				Directory.Delete(directories[i], recursive: true);
			}
		}
	}

	/// <summary>
	/// lod arrives one-based, as passed to WWWLoader, so the status tree and the cube manager get
	/// lod - 1.
	/// </summary>
	public void LoadedViewpointBytes(byte[] bytes, string viewpointId, string mode, int lod, int face, int eye, bool success)
	{
		if (!this)
		{
			return;
		}
		if (success)
		{
			string folder = persistantDataPath + "/" + "viewpoints" + "/" + viewpointId;
			// Uses the same eye letter rule as Initialise, so the file is written under the name
			// it was requested by.
			string eyeLetter = eye != 0 ? "R" : "L";
			if (mode == "left")
			{
				eyeLetter = "L";
			}
			else if (mode == "right")
			{
				eyeLetter = "R";
			}
			string path = string.Format("{0}/{1}{2}_{3}.jpg", folder, eyeLetter, lod, face);
			if (IsInsideFolder(path, persistantDataPath))
			{
				if (!Directory.Exists(folder))
				{
					Directory.CreateDirectory(folder);
				}
				// Unlike the floor plan and icon callbacks, this write does not take
				// fileWriteLock.
				File.WriteAllBytes(path, bytes);
			}
			viewpointMap[viewpointId].SetDownloaded(lod - 1, face, eye);
			cubeEnvironmentManager.Downloaded(bytes, viewpointId, lod - 1, face, eye);
		}
		else
		{
			viewpointMap[viewpointId].SetUnknown(lod - 1, face, eye);
			cubeEnvironmentManager.Downloaded(downloadBytes, viewpointId, lod - 1, face, eye);
		}
	}

	/// <summary>
	/// lod is zero-based and must be below numLods. Otherwise the list index in
	/// ViewPointImageStatus throws instead of returning unknown.
	/// </summary>
	public DownloadStatus GetStatus(string viewPointId, int lod, int face, int eye)
	{
		DownloadStatus result = DownloadStatus.STATUS_UNKNOWN;
		if (viewpointMap.ContainsKey(viewPointId))
		{
			result = viewpointMap[viewPointId].GetStatus(lod, face, eye);
		}
		return result;
	}

	public void LoadedFeatureSpotBytes(byte[] bytes, string featureSpotId, string iconImage, int type, bool success)
	{
		if (!this)
		{
			return;
		}
		string path = string.Format("{0}/{1}", persistantDataPath, iconImage);
		if (success)
		{
			lock (fileWriteLock)
			{
				if (IsInsideFolder(path, persistantDataPath))
				{
					if (!Directory.Exists(Path.GetDirectoryName(path)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(path));
					}
					File.WriteAllBytes(path, bytes);
				}
			}
			// type picks the map: 0 normal, 1 hover, 2 click. Any other type updates no map but is
			// still forwarded to featureSpotManager.
			if (type == 0)
			{
				featureSpotMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADED;
			}
			else if (type == 1)
			{
				featureSpotHoverMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADED;
			}
			else if (type == 2)
			{
				featureSpotClickMap[featureSpotId] = DownloadStatus.STATUS_DOWNLOADED;
			}
			featureSpotManager.Downloaded(bytes, featureSpotId, type);
		}
		else
		{
			if (type == 0)
			{
				featureSpotMap[featureSpotId] = DownloadStatus.STATUS_UNKNOWN;
			}
			else if (type == 1)
			{
				featureSpotHoverMap[featureSpotId] = DownloadStatus.STATUS_UNKNOWN;
			}
			else if (type == 2)
			{
				featureSpotClickMap[featureSpotId] = DownloadStatus.STATUS_UNKNOWN;
			}
			featureSpotManager.Downloaded(downloadBytes, featureSpotId, type);
		}
	}

	/// <summary>
	/// A type outside 0 to 2, or an id Initialise never saw, gives STATUS_UNKNOWN.
	/// </summary>
	public DownloadStatus GetFeatureSpotStatus(string featurePointId, int type)
	{
		DownloadStatus result = DownloadStatus.STATUS_UNKNOWN;
		if (type == 0 && featureSpotMap.ContainsKey(featurePointId))
		{
			result = featureSpotMap[featurePointId];
		}
		if (type == 1 && featureSpotHoverMap.ContainsKey(featurePointId))
		{
			result = featureSpotHoverMap[featurePointId];
		}
		if (type == 2 && featureSpotClickMap.ContainsKey(featurePointId))
		{
			result = featureSpotClickMap[featurePointId];
		}
		return result;
	}

	/// <summary>
	/// Only hotspots registered by Initialise can be requested again. The stored relative file name
	/// rebuilds the URL, and an unknown id or type does nothing.
	/// </summary>
	public void LoadFeatureSpot(string featurePointId, int type)
	{
		if (type == 0 && featureSpotMap.ContainsKey(featurePointId))
		{
			featureSpotMap[featurePointId] = DownloadStatus.STATUS_DOWNLOADING;
			string strURL = string.Format("{0}{1}", tourDataBaseURL, featureSpotMapIcon[featurePointId]);
			WWWLoader.Inst.LoadBytes(strURL, featurePointId, featureSpotMapIcon[featurePointId], 0, LoadedFeatureSpotBytes);
		}
		if (type == 1 && featureSpotHoverMap.ContainsKey(featurePointId))
		{
			featureSpotHoverMap[featurePointId] = DownloadStatus.STATUS_DOWNLOADING;
			string strURL = string.Format("{0}{1}", tourDataBaseURL, featureSpotHoverMapIcon[featurePointId]);
			WWWLoader.Inst.LoadBytes(strURL, featurePointId, featureSpotHoverMapIcon[featurePointId], 1, LoadedFeatureSpotBytes);
		}
		if (type == 2 && featureSpotClickMap.ContainsKey(featurePointId))
		{
			featureSpotClickMap[featurePointId] = DownloadStatus.STATUS_DOWNLOADING;
			string strURL = string.Format("{0}{1}", tourDataBaseURL, featureSpotClickMapIcon[featurePointId]);
			WWWLoader.Inst.LoadBytes(strURL, featurePointId, featureSpotClickMapIcon[featurePointId], 2, LoadedFeatureSpotBytes);
		}
	}
}
