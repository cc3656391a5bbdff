/*
 * Places clickable feature-spot icons, each with a text label and label background, on a sphere
 * around the camera for the current viewpoint, and reacts when one is clicked with the mouse or
 * gazed at in VR. It keeps two parallel sets of lists. Load builds the next viewpoint's spots
 * hidden in the temp lists and collects three icon images per spot, either from cached files
 * through WWWLoader or from DownloadManager callbacks into Downloaded. When every image has
 * arrived it calls checkCacheComplete. Replace then destroys the current objects, moves the temp
 * ones into the created lists, shows them and calls checkLoadComplete. Update keeps spots facing
 * the camera's direction and runs either the gaze dwell timer or mouse hover and click checks;
 * CheckFeatureSpots3D is called from outside with the camera pose.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.DataFileTypes;
using UnityEngine;
using TMPro;

public class FeatureSpotManager : MonoBehaviour
{
    [SerializeField]
    Navigation navigation;

    [SerializeField]
    Transform sceneRoot;

    [SerializeField]
    MeshRenderer featureSpotMeshPrefab;

    [SerializeField]
    TextMeshPro featureSpotLabelPrefab2;

    [SerializeField]
    MeshRenderer textBackgroundPrefab;

    [SerializeField]
    private LayerMask featureSpotLayer;

    [SerializeField]
    DownloadManager downloadManager;

    /// <summary>
    /// Set by Initialise; GetFeatureSpotName searches its floorplans, so Initialise must run before
    /// Load.
    /// </summary>
    private TourData tourData;
    /// <summary>
    /// Distance from a spot's centre to its label, from Initialise; the label is placed half this
    /// far along the spot's up axis.
    /// </summary>
    private float labelOffset;
    /// <summary>
    /// Radius of the sphere the spots sit on, from Initialise.
    /// </summary>
    private float radialDistance;
    private int loadedImages;
    /// <summary>
    /// Counts icon images received for the pending viewpoint, one for each of the regular, hover
    /// and click images of each temp spot; loading is complete at three times the temp spot count.
    /// </summary>
    private int tempLoadedImages;
    private float lookAtAngleRadians;
    private float showTextAngleRadians;
    private float showIconAngleRadians;
    /// <summary>
    /// Cosines of the 2, 5 and 4 degree angles, compared against dot products of unit vectors in
    /// CheckFeatureSpots3D, so a larger dot product means a smaller angle off the view direction.
    /// </summary>
    private float cosLookAt;
    private float cosShowText;
    private float cosShowIcon;
    public bool showReticle;
    private MeshRenderer currentFeatureSpot;
    private float currentFeatureSpotTime;
    private float currentDPAngle;
    private float currentFill;
    private bool hideText;
    private bool interact3D;
    private bool hideIcons;
    /// <summary>
    /// Stored by Replace; Replace calls it with onLoadComplete once the new spots are shown.
    /// </summary>
    private Action<Action> checkLoadComplete;
    private Action onLoadComplete;
    /// <summary>
    /// Stored by Load and called with loadVPD when every icon image for that viewpoint has arrived,
    /// or at once when it has no spots.
    /// </summary>
    private Action<ViewPointData> checkCacheComplete;
    private ViewPointData loadVPD;
    private Camera cam;
    private bool inVR;
    private bool allowCheckFeatureSpots;
    private float featureSpotScale = 1f;
    private float featureSpotLabelScale = 1f;
    private float cubeScale = 10f;
    private object loadedImagesLock = new object();
    /// <summary>
    /// Hotspot data for the shown spots; Replace assigns the temp list reference to it.
    /// </summary>
    private List<HotSpotData> featureSpotData = new List<HotSpotData>();
    private List<HotSpotData> tempFeatureSpotData = new List<HotSpotData>();
    /// <summary>
    /// The created lists are parallel and indexed by spot index, which is also FeatureSpot.Index.
    /// The texture lists hold the live Texture2D per spot, and the byte lists hold the encoded
    /// regular, hover and click images that get reloaded into that texture.
    /// </summary>
    private List<Texture2D> createdTextures = new List<Texture2D>();
    private List<byte[]> createdTexturesData = new List<byte[]>();
    private List<byte[]> createdHoverTextures = new List<byte[]>();
    private List<byte[]> createdClickTextures = new List<byte[]>();
    private List<MeshRenderer> createdFeatureSpots = new List<MeshRenderer>();
    private List<Material> createdFeatureSpotsMaterial = new List<Material>();
    private List<TextMeshPro> createdLabels = new List<TextMeshPro>();
    private List<Material> createdLabelMaterials = new List<Material>();
    private List<MeshRenderer> createdBackgrounds = new List<MeshRenderer>();
    private List<Material> createdBackgroundMaterials = new List<Material>();
    /// <summary>
    /// Filled by Load for the next viewpoint, with objects inactive, and emptied into the created
    /// lists by Replace. Image slots start as null and are filled by index as loads finish.
    /// </summary>
    private List<Texture2D> tempCreatedTextures = new List<Texture2D>();
    private List<byte[]> tempCreatedTexturesData = new List<byte[]>();
    private List<byte[]> tempCreatedHoverTextures = new List<byte[]>();
    private List<byte[]> tempCreatedClickTextures = new List<byte[]>();
    private List<MeshRenderer> tempCreatedFeatureSpots = new List<MeshRenderer>();
    private List<Material> tempCreatedFeatureSpotsMaterial = new List<Material>();
    private List<TextMeshPro> tempCreatedLabels = new List<TextMeshPro>();
    private List<Material> tempCreatedLabelMaterial = new List<Material>();
    private List<MeshRenderer> tempBackgrounds = new List<MeshRenderer>();
    private List<Material> tempBackgroundMaterials = new List<Material>();
    /// <summary>
    /// Map a hotspot id to its spot index for regular, hover and click downloads still awaited.
    /// Downloaded ignores ids absent from these maps, and a second spot with the same id overwrites
    /// the first index.
    /// </summary>
    private Dictionary<string, int> downloadWait = new Dictionary<string, int>();
    private Dictionary<string, int> downloadWaitHover = new Dictionary<string, int>();
    private Dictionary<string, int> downloadWaitClick = new Dictionary<string, int>();
    /// <summary>
    /// Seconds a spot must stay gazed at in VR before it activates.
    /// </summary>
    private float featureSpotActivationTime = 1.5f;
    public int currentFeatureSpotIndex = -1;
    /// <summary>
    /// -1 when no spot is gazed at, 0 while its hover image shows, and 1 once it has been activated
    /// and shows its click image.
    /// </summary>
    public int currentFeatureSpotMode = -1;
    /// <summary>
    /// Index of the spot whose label is currently shown by gaze, or -1 when none is.
    /// </summary>
    private int currentFeatureSpotTextIndex = -1;
    private float highPitch = 35f;
    private float lowPitch = -35f;
    private bool checkHover = true;
    /// <summary>
    /// Spot under the mouse in the previous hover check, or -1; used to restore its regular image
    /// when the mouse leaves it.
    /// </summary>
    private int currentIndexHit = -1;
    private bool allowClicks = true;

    /// <summary>
    /// Assigned in Start, so Inst is null until this component has started, and the last instance
    /// to start replaces any earlier one.
    /// </summary>
    private static FeatureSpotManager _inst = null;

    public static FeatureSpotManager Inst
    {
        get
        {
            return FeatureSpotManager._inst;
        }
    }

    public bool LoadedFeatureSpots { get; set; }
    public bool TempLoadedFeatureSpots { get; set; }

    /// <summary>
    /// Resets the load flags and precomputes the gaze angle thresholds as radians and then as
    /// cosines.
    /// </summary>
    void Start ()
    {
        FeatureSpotManager._inst = this;

        LoadedFeatureSpots = false;
        TempLoadedFeatureSpots = false;

        // Degrees to radians as 2π·d/360; for 2 degrees that is about 0.0349 rad, giving cosLookAt
        // ≈ 0.99939, while 4 and 5 degrees give about 0.99756 and 0.99619.
        lookAtAngleRadians = 2.0f * Mathf.PI * (2.0f / 360.0f);		// 2.0 degrees
        showTextAngleRadians = 2.0f * Mathf.PI * (5.0f / 360.0f);	// 5 degrees
        showIconAngleRadians = 2.0f * Mathf.PI * (4.0f / 360.0f);	// 4 degrees

        cosLookAt = Mathf.Cos(lookAtAngleRadians);
        cosShowText = Mathf.Cos(showTextAngleRadians);
        cosShowIcon = Mathf.Cos(showIconAngleRadians);
    }

    /// <summary>
    /// Orientation needs a camera from SetCam. Input then goes either to the VR dwell timer or,
    /// when clicks are allowed, to the mouse raycast, never both in one frame.
    /// </summary>
    void Update()
    {
        if (cam != null)
        {
            UpdateOrientation();
        }

        if (inVR)
        {
            UpdateLookAt();
        }
        else
        {
            if (allowClicks)
            {
                CheckCollision();
            }
        }
    }

    /// <summary>
    /// Releases everything in the created lists, but not the temp lists; unlike Reset, each entry
    /// is null-checked first because the objects may already be gone.
    /// </summary>
    void OnDestroy()
    {
        // Textures made with new Texture2D are not destroyed with any GameObject, so each one is
        // destroyed explicitly.
        for (int i=0; i<createdTextures.Count; i++)
        {
            Destroy(createdTextures[i]);
        }
        createdTextures.Clear();

        createdTexturesData.Clear();

        createdHoverTextures.Clear();

        createdClickTextures.Clear();

        for (int i = 0; i < createdFeatureSpots.Count; i++)
        {
            if (createdFeatureSpots[i] != null)
            {
                createdFeatureSpots[i].transform.SetParent(null);
                // The mesh is cleared and destroyed by hand before its filter, renderer and
                // GameObject are destroyed.
                createdFeatureSpots[i].GetComponent<MeshFilter>().sharedMesh.Clear();
                Destroy(createdFeatureSpots[i].GetComponent<MeshFilter>().sharedMesh);
                Destroy(createdFeatureSpots[i].GetComponent<MeshFilter>());
                Destroy(createdFeatureSpots[i]);
                Destroy(createdFeatureSpots[i].gameObject);
            }
        }
        createdFeatureSpots.Clear();

        for (int i = 0; i < createdFeatureSpotsMaterial.Count; i++)
        {
            if (createdFeatureSpotsMaterial[i] != null)
            {
                Destroy(createdFeatureSpotsMaterial[i]);
            }
        }
        createdFeatureSpotsMaterial.Clear();

        for (int i = 0; i < createdLabels.Count; i++)
        {
            if (createdLabels[i] != null)
            {
                createdLabels[i].transform.SetParent(null);
                Destroy(createdLabels[i].gameObject);
            }
        }
        createdLabels.Clear();

        for (int i = 0; i < createdLabelMaterials.Count; i++)
        {
            if (createdLabelMaterials[i] != null)
            {
                Destroy(createdLabelMaterials[i]);
            }
        }
        createdLabelMaterials.Clear();

        for (int i = 0; i < createdBackgrounds.Count; i++)
        {
            if (createdBackgrounds[i] != null)
            {
                createdBackgrounds[i].transform.SetParent(null);
                Destroy(createdBackgrounds[i].gameObject);

                // These component lookups run after Destroy on the GameObject, which still works
                // because Unity delays actual destruction until the end of the current frame.
                createdBackgrounds[i].GetComponent<MeshFilter>().sharedMesh.Clear();
                Destroy(createdBackgrounds[i].GetComponent<MeshFilter>().sharedMesh);
                Destroy(createdBackgrounds[i].GetComponent<MeshFilter>());
                Destroy(createdBackgrounds[i]);
            }
        }
        createdBackgrounds.Clear();

        for (int i = 0; i < createdBackgroundMaterials.Count; i++)
        {
            if (createdBackgroundMaterials[i] != null)
            {
                Destroy(createdBackgroundMaterials[i]);
            }
        }
        createdBackgroundMaterials.Clear();

        // Clears gaze selection so no index points into the now empty lists.
        currentFeatureSpot = null;
        currentFeatureSpotIndex = -1;
        currentFeatureSpotTextIndex = -1;
        currentFeatureSpotMode = -1;
    }

    /// <summary>
    /// Does the same teardown as OnDestroy for the shown spots, without null checks, so every list
    /// entry must still exist; temp lists and flags are left as they are.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < createdTextures.Count; i++)
        {
            Destroy(createdTextures[i]);
        }
        createdTextures.Clear();

        createdTexturesData.Clear();

        createdHoverTextures.Clear();

        createdClickTextures.Clear();


        // Unlike the background loop, the list is cleared only after the materials are destroyed.
        for (int i=0; i<createdFeatureSpots.Count; i++)
        {
            createdFeatureSpots[i].transform.SetParent(null);
            createdFeatureSpots[i].GetComponent<MeshFilter>().sharedMesh.Clear();
            Destroy(createdFeatureSpots[i].GetComponent<MeshFilter>().sharedMesh);
            Destroy(createdFeatureSpots[i].GetComponent<MeshFilter>());
            Destroy(createdFeatureSpots[i]);
            Destroy(createdFeatureSpots[i].gameObject);
        }

        for (int i = 0; i < createdFeatureSpotsMaterial.Count; i++)
        {
            if (createdFeatureSpotsMaterial[i] != null)
            {
                Destroy(createdFeatureSpotsMaterial[i]);
            }
        }
        createdFeatureSpotsMaterial.Clear();

        createdFeatureSpots.Clear();

        for (int i = 0; i < createdLabels.Count; i++)
        {
            createdLabels[i].transform.SetParent(null);
            Destroy(createdLabels[i].gameObject);
        }
        createdLabels.Clear();

        for (int i = 0; i < createdLabelMaterials.Count; i++)
        {
            if (createdLabelMaterials[i] != null)
            {
                Destroy(createdLabelMaterials[i]);
            }
        }
        createdLabelMaterials.Clear();


        // The GameObject is destroyed before its components are read, which relies on Unity
        // deferring destruction to the end of the frame.
        for (int i = 0; i < createdBackgrounds.Count; i++)
        {
            createdBackgrounds[i].transform.SetParent(null);
            Destroy(createdBackgrounds[i].gameObject);

            createdBackgrounds[i].GetComponent<MeshFilter>().sharedMesh.Clear();
            Destroy(createdBackgrounds[i].GetComponent<MeshFilter>().sharedMesh);
            Destroy(createdBackgrounds[i].GetComponent<MeshFilter>());
            Destroy(createdBackgrounds[i]);
        }
        createdBackgrounds.Clear();

        for (int i = 0; i < createdBackgroundMaterials.Count; i++)
        {
            if (createdBackgroundMaterials[i] != null)
            {
                Destroy(createdBackgroundMaterials[i]);
            }
        }
        createdBackgroundMaterials.Clear();

        currentFeatureSpot = null;
        currentFeatureSpotIndex = -1;
        currentFeatureSpotTextIndex = -1;
        currentFeatureSpotMode = -1;
    }

    /// <summary>
    /// Derives sizes from the tour options and must run before Load. For example, featureSize 0.6
    /// gives labelOffset 0.6/6·10 = 1.0, a spot scale of 0.6 and a label scale of 1.8.
    /// </summary>
    public void Initialise(TourData tourData)
    {
        this.tourData = tourData;

        labelOffset = 1.0f * tourData.options.featureSize / 6.0f * cubeScale;

        featureSpotScale = tourData.options.featureSize;
        featureSpotLabelScale = featureSpotScale * 3;

        // With lengthOfSide 2 and featureDistance 50 the radius is 2·10·50/200 = 5 units.
        radialDistance = tourData.options.lengthOfSide * cubeScale * tourData.options.featureDistance / 200.0f;

        highPitch = tourData.options.highPitch;
        lowPitch = tourData.options.lowPitch;
    }

    /// <summary>
    /// Drops the pending-load state so a later Load starts counting from zero.
    /// </summary>
    public void ClearTempSettings()
    {
        TempLoadedFeatureSpots = false;
        tempLoadedImages = 0;
    }

    /// <summary>
    /// Builds hidden spots, labels and backgrounds for the given viewpoint in the temp lists and
    /// starts loading all three icon images for each. The flipX argument is not read here. cam must
    /// already be set by SetCam, because each spot is turned using the camera's forward vector.
    /// </summary>
    public void Load(string persistantViewPointBaseURL, ViewPointData viewPointData, bool flipX, Action<ViewPointData> checkCacheComplete)
    {
        this.checkCacheComplete = checkCacheComplete;

        loadVPD = viewPointData;

        TempLoadedFeatureSpots = false;
        tempLoadedImages = 0;

        // The viewpoint's own list is kept by reference and later becomes featureSpotData in
        // Replace.
        tempFeatureSpotData = viewPointData.hotspots;

        if (tempFeatureSpotData != null)
        {

            for (int fs = 0; fs < tempFeatureSpotData.Count; fs++)
            {
                // Each spot carries its action, data and index in a FeatureSpot component so that
                // raycast hits can be mapped back to list entries.
                MeshRenderer mr = Instantiate<MeshRenderer>(featureSpotMeshPrefab);
                FeatureSpot featureSpot = mr.GetComponent<FeatureSpot>();
                featureSpot.Type = tempFeatureSpotData[fs].vh_action;
                featureSpot.Data = tempFeatureSpotData[fs].vh_data;
                featureSpot.Index = fs;

				float latitude;
				float longitude;
                Vector3 pos;

				// Maps normalised image coordinates to a sphere. vh_y 0 gives latitude 90, the
				// top; vh_y 0.5 gives 0. vh_x 0.5 gives longitude 0.
				latitude = 90.0f - tempFeatureSpotData[fs].vh_y * 180.0f;
				longitude = -180.0f + tempFeatureSpotData[fs].vh_x * 360.0f;

				float latitudeRadians = latitude * Mathf.Deg2Rad;
				float longitudeRadians = longitude * Mathf.Deg2Rad;

				// Longitude 0 and latitude 0 put the spot at (0, 0, r) on +z. vh_x 0.75 and vh_y
				// 0.5 give longitude 90 and the position (r, 0, 0).
				float x = (radialDistance * Mathf.Sin(longitudeRadians) * Mathf.Cos(latitudeRadians));
				float y = (radialDistance * Mathf.Sin(latitudeRadians));
				float z = (radialDistance * Mathf.Cos(longitudeRadians) * Mathf.Cos(latitudeRadians));
				pos = new Vector3(x, y, z);

                mr.transform.localPosition = pos;

                mr.transform.localScale = new Vector3(featureSpotScale * 0.8f, featureSpotScale * 0.8f, featureSpotScale * 0.8f);

                // Faces the spot along the camera's forward direction, so it lies parallel to the
                // view plane rather than pointing at the camera.
                mr.transform.LookAt(mr.transform.localPosition + cam.transform.forward);

                mr.transform.SetParent(sceneRoot);
                // Kept inactive until Replace so the new viewpoint's spots do not appear over the
                // old one.
                mr.gameObject.SetActive(false);
                tempCreatedFeatureSpots.Add(mr);
                // Renderer.material gives this renderer its own material instance; it is kept so
                // textures and fade values can be set per spot and destroyed later.
                tempCreatedFeatureSpotsMaterial.Add(mr.material);

                // Placeholder slots keep every temp list the same length so that image callbacks
                // can write by index in any order.
                tempCreatedTextures.Add(null);
                tempCreatedTexturesData.Add(null);
                tempCreatedHoverTextures.Add(null);
                tempCreatedClickTextures.Add(null);

                // The label text is the title of the viewpoint whose id matches the spot's data,
                // or empty if none matches.
                TextMeshPro featureSpotLabel = Instantiate<TextMeshPro>(featureSpotLabelPrefab2);
                featureSpotLabel.text = GetFeatureSpotName(tempFeatureSpotData[fs].vh_data);
                featureSpotLabel.transform.position = mr.transform.position + labelOffset * 0.5f * mr.transform.up;
                featureSpotLabel.transform.localScale = new Vector3(featureSpotLabelScale * 0.8f, featureSpotLabelScale * 0.8f, featureSpotLabelScale * 0.8f);
                featureSpotLabel.transform.rotation = mr.transform.rotation;

                featureSpotLabel.transform.SetParent(sceneRoot);
                featureSpotLabel.gameObject.SetActive(false);

                // Forces TextMeshPro to lay out the new text now, so the preferred size read below
                // reflects it.
                featureSpotLabel.ForceMeshUpdate();

                tempCreatedLabels.Add(featureSpotLabel);

                MeshRenderer textBackground = Instantiate<MeshRenderer>(textBackgroundPrefab);
                textBackground.transform.SetParent(featureSpotLabel.transform);
                textBackground.transform.localPosition = new Vector3(0, 0, 0);

                // The background is sized to the text's preferred width capped at the label rect
                // width, plus 0.1 padding on each axis.
                float xAxis = Mathf.Min(featureSpotLabel.rectTransform.rect.width, featureSpotLabel.preferredWidth);
                textBackground.transform.localScale = new Vector3(xAxis + 0.1f, featureSpotLabel.preferredHeight + 0.1f, 1);
                textBackground.transform.rotation = mr.transform.rotation;
                textBackground.transform.SetParent(featureSpotLabel.transform);
                textBackground.gameObject.SetActive(false);

                tempBackgrounds.Add(textBackground);
                tempBackgroundMaterials.Add(textBackground.GetComponent<Renderer>().material);

                // Every icon has regular, hover and click variants under icons/, using the
                // suffixes _hover and _click.
                string iconFilename = "icons/" + tempFeatureSpotData[fs].vh_icon + ".png";
                string hoverFilename = "icons/" + tempFeatureSpotData[fs].vh_icon + "_hover.png";
                string clickFilename = "icons/" + tempFeatureSpotData[fs].vh_icon + "_click.png";

                // Image types 0, 1 and 2 are regular, hover and click. Cached files are read from
                // the persistent base path and arrive in LoadedCacheBytes; others are requested
                // from DownloadManager and arrive in Downloaded.
                if (downloadManager.GetFeatureSpotStatus(tempFeatureSpotData[fs].vh_id, 0) == DownloadStatus.STATUS_DOWNLOADED)
                {
                    string downloadFilePath = string.Format("{0}{1}", persistantViewPointBaseURL, iconFilename);
                    WWWLoader.Inst.LoadBytes(downloadFilePath, fs, 0, LoadedCacheBytes);
                }
                else
                {
                    downloadManager.LoadFeatureSpot(tempFeatureSpotData[fs].vh_id, 0);
                    // Records which spot index the download for this id belongs to, so Downloaded
                    // can fill the right slot.
                    downloadWait[tempFeatureSpotData[fs].vh_id] = fs;
                }

                if (downloadManager.GetFeatureSpotStatus(tempFeatureSpotData[fs].vh_id, 1) == DownloadStatus.STATUS_DOWNLOADED)
                {
                    string downloadFilePath = string.Format("{0}{1}", persistantViewPointBaseURL, hoverFilename);
                    WWWLoader.Inst.LoadBytes(downloadFilePath, fs, 1, LoadedCacheBytes);
                }
                else
                {
                    downloadManager.LoadFeatureSpot(tempFeatureSpotData[fs].vh_id, 1);
                    downloadWaitHover[tempFeatureSpotData[fs].vh_id] = fs;
                }

                if (downloadManager.GetFeatureSpotStatus(tempFeatureSpotData[fs].vh_id, 2) == DownloadStatus.STATUS_DOWNLOADED)
                {
                    string downloadFilePath = string.Format("{0}{1}", persistantViewPointBaseURL, clickFilename);
                    WWWLoader.Inst.LoadBytes(downloadFilePath, fs, 2, LoadedCacheBytes);
                }
                else
                {
                    downloadManager.LoadFeatureSpot(tempFeatureSpotData[fs].vh_id, 2);
                    downloadWaitClick[tempFeatureSpotData[fs].vh_id] = fs;
                }
            }
        }

        // With no spots no image callback will ever fire, so completion is reported here directly.
        if (tempFeatureSpotData == null || tempFeatureSpotData.Count == 0)
        {
            TempLoadedFeatureSpots = true;
            interact3D = true;
            checkCacheComplete(viewPointData);
        }
    }

    /// <summary>
    /// Swaps the loaded temp spots in as the shown ones. It should follow Load's completion,
    /// because the moved lists are taken as they stand. The flipX argument is not read.
    /// </summary>
    public void Replace(bool flipX, Action<Action> checkLoadComplete, Action onLoadComplete)
    {
        this.checkLoadComplete = checkLoadComplete;
        this.onLoadComplete = onLoadComplete;

        LoadedFeatureSpots = false;
        // Copies the count of images that have already been received; it is not reset here.
        loadedImages = tempLoadedImages;

        // From here on featureSpotData and the created lists must describe the same spots in the
        // same order.
        featureSpotData = tempFeatureSpotData;

        createdClickTextures.Clear();

        createdHoverTextures.Clear();

        createdTexturesData.Clear();

        for (int i = 0; i < createdTextures.Count; i++)
        {
            Destroy(createdTextures[i]);
        }
        createdTextures.Clear();

        // Tears down the old viewpoint's objects first, using the same deferred destruction as
        // Reset.
        for (int i = 0; i < createdFeatureSpots.Count; i++)
        {
            createdFeatureSpots[i].transform.SetParent(null);
            createdFeatureSpots[i].GetComponent<MeshFilter>().sharedMesh.Clear();
            Destroy(createdFeatureSpots[i].GetComponent<MeshFilter>().sharedMesh);
            Destroy(createdFeatureSpots[i].GetComponent<MeshFilter>());
            Destroy(createdFeatureSpots[i]);
            Destroy(createdFeatureSpots[i].gameObject);
        }
        createdFeatureSpots.Clear();

        for (int i = 0; i < createdFeatureSpotsMaterial.Count; i++)
        {
            if (createdFeatureSpotsMaterial[i] != null)
            {
                Destroy(createdFeatureSpotsMaterial[i]);
            }
        }
        createdFeatureSpotsMaterial.Clear();

        for (int i = 0; i < createdLabels.Count; i++)
        {
            createdLabels[i].transform.SetParent(null);
            Destroy(createdLabels[i].gameObject);
        }
        createdLabels.Clear();

        for (int i = 0; i < createdLabelMaterials.Count; i++)
        {
            if (createdLabelMaterials[i] != null)
            {
                Destroy(createdLabelMaterials[i]);
            }
        }
        createdLabelMaterials.Clear();

        // Background teardown is null-checked here, unlike the other loops in this method.
        for (int i = 0; i < createdBackgrounds.Count; i++)
        {
            if (createdBackgrounds[i] != null)
            {
                Destroy(createdBackgrounds[i].gameObject);
                createdBackgrounds[i].GetComponent<MeshFilter>().sharedMesh.Clear();
                Destroy(createdBackgrounds[i].GetComponent<MeshFilter>().sharedMesh);
                Destroy(createdBackgrounds[i].GetComponent<MeshFilter>());
                Destroy(createdBackgrounds[i]);
            }
        }
        createdBackgrounds.Clear();

        for (int i = 0; i < createdBackgroundMaterials.Count; i++)
        {
            if (createdBackgroundMaterials[i] != null)
            {
                Destroy(createdBackgroundMaterials[i]);
            }
        }
        createdBackgroundMaterials.Clear();

        // replace
        for (int i = 0; i < tempBackgroundMaterials.Count; i++)
        {
            createdBackgroundMaterials.Add(tempBackgroundMaterials[i]);
        }
        tempBackgroundMaterials.Clear();

        // Backgrounds are children of their labels, so activating them only matters once the
        // labels below are active too.
        for (int i = 0; i < tempBackgrounds.Count; i++)
        {
            tempBackgrounds[i].gameObject.SetActive(true);
            createdBackgrounds.Add(tempBackgrounds[i]);
        }
        tempBackgrounds.Clear();

        for (int i = 0; i < tempCreatedLabelMaterial.Count; i++)
        {
            createdLabelMaterials.Add(tempCreatedLabelMaterial[i]);
        }
        tempCreatedLabelMaterial.Clear();

        // Labels go back under sceneRoot and are shown; their alpha is left as set at creation
        // until DoFade, ShowText or gaze changes it.
        for (int i = 0; i < tempCreatedLabels.Count; i++)
        {
            tempCreatedLabels[i].transform.SetParent(sceneRoot);
            tempCreatedLabels[i].gameObject.SetActive(true);
            createdLabels.Add(tempCreatedLabels[i]);
        }
        tempCreatedLabels.Clear();

        for (int i = 0; i < tempCreatedFeatureSpotsMaterial.Count; i++)
        {
            createdFeatureSpotsMaterial.Add(tempCreatedFeatureSpotsMaterial[i]);
        }
        tempCreatedFeatureSpotsMaterial.Clear();

        for (int i = 0; i < tempCreatedFeatureSpots.Count; i++)
        {
            tempCreatedFeatureSpots[i].transform.SetParent(sceneRoot);
            tempCreatedFeatureSpots[i].gameObject.SetActive(true);
            createdFeatureSpots.Add(tempCreatedFeatureSpots[i]);
        }
        tempCreatedFeatureSpots.Clear();


        for (int i = 0; i < tempCreatedTextures.Count; i++)
        {
            createdTextures.Add(tempCreatedTextures[i]);
        }
        tempCreatedTextures.Clear();

        for (int i = 0; i < tempCreatedTexturesData.Count; i++)
        {
            createdTexturesData.Add(tempCreatedTexturesData[i]);
        }
        tempCreatedTexturesData.Clear();

        for (int i = 0; i < tempCreatedHoverTextures.Count; i++)
        {
            createdHoverTextures.Add(tempCreatedHoverTextures[i]);
        }
        tempCreatedHoverTextures.Clear();

        for (int i = 0; i < tempCreatedClickTextures.Count; i++)
        {
            createdClickTextures.Add(tempCreatedClickTextures[i]);
        }
        tempCreatedClickTextures.Clear();

        // Re-enables gaze and hover handling that a previous activation switched off.
        LoadedFeatureSpots = true;
        interact3D = true;
        checkHover = true;

        // The completion callback runs before allowCheckFeatureSpots is set, so clicks and gaze
        // stay blocked until it returns.
        checkLoadComplete(onLoadComplete);

        allowCheckFeatureSpots = true;
    }

    /// <summary>
    /// Linear search over every floorplan's viewpoints, comparing each numeric viewpoint id as a
    /// string with the given id; returns the first matching title or an empty string.
    /// </summary>
    private string GetFeatureSpotName(string id)
    {
        string name = string.Empty;
        for (int fp = 0; fp < tourData.floorplans.Count; fp++)
        {
            for (int vp = 0; vp < tourData.floorplans[fp].viewpoints.Count; vp++)
            {
                if (tourData.floorplans[fp].viewpoints[vp].fpv_id.ToString() == id)
                {
                    name = tourData.floorplans[fp].viewpoints[vp].fpv_title;
                    break;
                }
            }

            // The inner break leaves only the viewpoint loop, so this check also stops the
            // floorplan loop once a non-empty title is found.
            if (!string.IsNullOrEmpty(name))
                break;
        }

        return name;
    }

    /// <summary>
    /// WWWLoader callback for a cached icon file, where id is the spot index and type is 0, 1 or 2.
    /// It stores the image in the temp slot and reports completion when all images are in.
    /// </summary>
    private void LoadedCacheBytes(byte[] bytes, int id, int type)
    {
        // Unity's overloaded bool check is false once this component is destroyed, so late
        // callbacks are dropped.
        if (!this)
            return;

        // 0 = regular
        // 1 = hover
        // 2 = click

        if (type == 0)
        {
            lock (loadedImagesLock)
            {
                // The 8×8 size is only a starting value; LoadImage resizes the texture to the
                // decoded image.
                Texture2D tempTexture = new Texture2D(8, 8);
                tempTexture.wrapMode = TextureWrapMode.Clamp;
                tempTexture.LoadImage(bytes);
                tempCreatedTextures[id] = tempTexture;
                tempCreatedTexturesData[id] = bytes;

                tempCreatedFeatureSpotsMaterial[id].SetTexture("_MainTex", tempTexture);
                // The material's _Color float starts at 0 here; DoFade raises it for shown spots.
                tempCreatedFeatureSpotsMaterial[id].SetFloat("_Color", 0.0f);

                tempLoadedImages++;
            }
        }
        else if (type == 1)
        {
            tempCreatedHoverTextures[id] = bytes;

            tempLoadedImages++;
        }
        else if (type == 2)
        {
            tempCreatedClickTextures[id] = bytes;

            tempLoadedImages++;
        }

        // Completion needs three images per spot; with 4 spots that is the 12th callback,
        // whichever order they arrive in.
        if (tempLoadedImages == tempCreatedFeatureSpots.Count * 3)
        {
            TempLoadedFeatureSpots = true;
            interact3D = true;

            checkCacheComplete(loadVPD);
        }
    }

    /// <summary>
    /// Applies a 0 to 1 fade to every shown spot. Icons take the value directly, labels get alpha
    /// fade·255 and backgrounds fade·128, so backgrounds top out at half opacity. For example 0.5
    /// gives label alpha 127 and background alpha 64. While text is hidden, only the gazed label
    /// keeps the fade.
    /// </summary>
    public void DoFade(float fadeValue)
    {
        for (int i = 0; i < createdFeatureSpots.Count; i++)
        {
            createdFeatureSpotsMaterial[i].SetFloat("_Color", fadeValue);
        }

        for (int i = 0; i < createdLabels.Count; i++)
        {
            float textFadeValue = fadeValue;
            if (hideText)
            {
                if (i != currentFeatureSpotTextIndex)
                {
                    textFadeValue = 0;
                }
            }
            Color32 col = createdLabels[i].color;
            col.a = (byte)(textFadeValue * 255.0f);
            createdLabels[i].color = col;
        }

        for (int i = 0; i < createdBackgroundMaterials.Count; i++)
        {
            float textFadeValue = fadeValue;
            if (hideText)
            {
                if (i != currentFeatureSpotTextIndex)
                {
                    textFadeValue = 0;
                }
            }

            Color32 col = createdBackgroundMaterials[i].color;
            col.a = (byte)(textFadeValue * 128.0f);
            createdBackgroundMaterials[i].color = col;
        }
    }

    /// <summary>
    /// Loops over featureSpotData.Count, so it relies on the created lists having at least that
    /// many entries, which Replace ensures.
    /// </summary>
    public void HideNormalIcons()
    {
        hideIcons = true;

        for (int i=0; i<featureSpotData.Count; i++)
        {
            createdFeatureSpots[i].gameObject.SetActive(false);
            createdLabels[i].gameObject.SetActive(false);
            createdBackgrounds[i].gameObject.SetActive(false);
        }
    }

    public void ShowNormalIcons()
    {
        hideIcons = false;

        for (int i=0; i<featureSpotData.Count; i++)
        {
            createdFeatureSpots[i].gameObject.SetActive(true);
            createdLabels[i].gameObject.SetActive(true);
            createdBackgrounds[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs every frame while a camera is set, re-facing spots as the view turns and moving each
    /// label to sit above its spot with the same rotation.
    /// </summary>
    void UpdateOrientation()
    {
        // Skipped while the spot and label lists differ in length, so label i always pairs with
        // spot i.
        if (createdFeatureSpots.Count == createdLabels.Count)
        {
            for (int i = 0; i < createdFeatureSpots.Count; i++)
            {
                createdFeatureSpots[i].transform.LookAt(createdFeatureSpots[i].transform.position + cam.transform.forward);
            }
            for (int i = 0; i < createdLabels.Count; i++)
            {
                createdLabels[i].transform.position = createdFeatureSpots[i].transform.position + labelOffset * 0.5f * createdFeatureSpots[i].transform.up;
                createdLabels[i].transform.rotation = createdFeatureSpots[i].transform.rotation;
            }
        }
    }

    /// <summary>
    /// Mouse handling when not in VR. A left click on a spot shows its click image, navigates, and
    /// blocks further checks until the next Replace. Otherwise the hover image follows the mouse.
    /// </summary>
    void CheckCollision()
    {
        int currentIndex = -1;

        if (Input.GetMouseButtonDown(0) && allowCheckFeatureSpots)
        {
            RaycastHit hit;
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);

            // Only colliders on featureSpotLayer within 100 units of the camera count.
            if (Physics.Raycast(ray, out hit, 100.0f, featureSpotLayer))
            {
                FeatureSpot fs = hit.transform.GetComponent<FeatureSpot>();

                // LoadImage rewrites the existing texture, which the material already uses, so the
                // click image shows without reassigning it.
                createdTextures[fs.Index].LoadImage(createdClickTextures[fs.Index]);

                navigation.LoadFeatureSpot(fs.Type, fs.Data);
                checkHover = false;
                currentIndexHit = -1;
                // Hover is also switched off, so this spot keeps its click image while navigation
                // proceeds.
                allowCheckFeatureSpots = false;
            }
        }
        else if (checkHover)
        {
            RaycastHit hit;
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);

            if (Physics.Raycast(ray, out hit, 100.0f, featureSpotLayer))
            {
                FeatureSpot fs = hit.transform.GetComponent<FeatureSpot>();
                currentIndex = fs.Index;
            }

            // Work happens only when the hovered spot changes; for example moving from spot 2 to
            // empty space restores spot 2's regular image and leaves currentIndexHit at -1.
            if (currentIndex != currentIndexHit)
            {
                if (currentIndexHit != -1)
                {
                    createdTextures[currentIndexHit].LoadImage(createdTexturesData[currentIndexHit]);
                    createdFeatureSpotsMaterial[currentIndexHit].SetTexture("_MainTex", createdTextures[currentIndexHit]);
                }
                
                currentIndexHit = currentIndex;

                if (currentIndexHit != -1)
                {
                    createdTextures[currentIndexHit].LoadImage(createdHoverTextures[currentIndexHit]);
                }
            }
        }
    }

    /// <summary>
    /// Gaze selection in VR, called with the camera pose. Among active spots it compares each
    /// direction's dot product with the view direction against the 5, 2 and 4 degree cosines to
    /// choose the label to show, the spot to dwell on and whether to show the reticle. Changes swap
    /// label alpha and icon images.
    /// </summary>
    public void CheckFeatureSpots3D(Vector3 cameraPosition, Vector3 cameraDirection)
    {
        if (interact3D && allowCheckFeatureSpots)
        {
            // Doubles as the running best dot product for the loop and is afterwards the largest
            // dot product found, exposed through CurrentDPAngle.
            currentDPAngle = 0.0f;
            MeshRenderer closest = null;
            int closestIndex = -1;
            int textIndex = -1;

            showReticle = false;

            for (int i = 0; i < createdFeatureSpots.Count; i++)
            {
                if (createdFeatureSpots[i].gameObject.activeSelf)
                {
                    Vector3 normalToFeatureSpot = (createdFeatureSpots[i].transform.position - cameraPosition).normalized;
                    float dp = Vector3.Dot(cameraDirection, normalToFeatureSpot);

                    // Each test also requires beating the best dot product of the spots checked
                    // before it, so a spot is picked only if it is the most direct seen so far and
                    // lies within the threshold angle.
                    if (dp > cosShowText && dp > currentDPAngle)
                    {
                        textIndex = i;
                    }

                    if (dp > cosLookAt && dp > currentDPAngle)
                    {
                        closest = createdFeatureSpots[i];
                        closestIndex = i;
                    }

                    if (dp > cosShowIcon && dp > currentDPAngle)
                    {
                        showReticle = true;
                    }

                    if (dp > currentDPAngle)
                    {
                        currentDPAngle = dp;
                    }
                }
            }

            // Only the change is applied. The old label and background go fully transparent, and
            // the new label gets alpha 255 and its background 128.
            if (currentFeatureSpotTextIndex != textIndex)
            {
                if (currentFeatureSpotTextIndex != -1)
                {
                    Color32 col = createdLabels[currentFeatureSpotTextIndex].color;
                    col.a = 0;
                    createdLabels[currentFeatureSpotTextIndex].color = col;

                    col = createdBackgroundMaterials[currentFeatureSpotTextIndex].color;
                    col.a = 0;
                    createdBackgroundMaterials[currentFeatureSpotTextIndex].color = col;
                }

                currentFeatureSpotTextIndex = textIndex;

                if (currentFeatureSpotTextIndex != -1)
                {
                    Color32 col = createdLabels[currentFeatureSpotTextIndex].color;
                    col.a = 255;
                    createdLabels[currentFeatureSpotTextIndex].color = col;

                    col = createdBackgroundMaterials[currentFeatureSpotTextIndex].color;
                    col.a = 128;
                    createdBackgroundMaterials[currentFeatureSpotTextIndex].color = col;
                }
            }

            // When the dwell target changes, the old spot gets its regular image back, the new one
            // shows its hover image, and the dwell timer restarts at the full activation time.
            if (currentFeatureSpotIndex != closestIndex)
            {
                if (currentFeatureSpotIndex >= 0)
                {
                    createdFeatureSpotsMaterial[currentFeatureSpotIndex].SetTexture("_MainTex", createdTextures[currentFeatureSpotIndex]);
                    createdTextures[currentFeatureSpotIndex].LoadImage(createdTexturesData[currentFeatureSpotIndex]);
                    currentFeatureSpotMode = -1;
                }

                currentFeatureSpot = closest;
                currentFeatureSpotIndex = closestIndex;
                currentFeatureSpotTime = featureSpotActivationTime;

                if (currentFeatureSpotIndex >= 0)
                {
                    createdTextures[currentFeatureSpotIndex].LoadImage(createdHoverTextures[currentFeatureSpotIndex]);
                    currentFeatureSpotMode = 0;
                }
            }
        }
    }

    /// <summary>
    /// Dwell timer for VR gaze, called each frame. currentFill rises from 0 to 1 over the
    /// activation time. On expiry the spot shows its click image, all other spots and all labels
    /// are hidden, and navigation starts.
    /// </summary>
    void UpdateLookAt()
    {
        // Fill falls back to 0 on frames with no gazed spot.
        currentFill = 0;

        if (currentFeatureSpotIndex != -1)
        {
            currentFeatureSpotTime -= Time.deltaTime;

            // The hotspot data is read before the selection indices are reset below.
            if (currentFeatureSpotTime <= 0)
            {
                currentFill = 1;
                currentDPAngle = 0;

                HotSpotData fsd = featureSpotData[currentFeatureSpotIndex];

                createdTextures[currentFeatureSpotIndex].LoadImage(createdClickTextures[currentFeatureSpotIndex]);
                currentFeatureSpotMode = 1;

                // The activated spot stays visible with its click image while every other spot is
                // hidden.
                for (int i = 0; i < createdFeatureSpots.Count; i++)
                {
                    if (i != currentFeatureSpotIndex)
                    {
                        createdFeatureSpots[i].gameObject.SetActive(false);
                    }
                }

                for (int i = 0; i < createdLabels.Count; i++)
                {
                    createdLabels[i].gameObject.SetActive(false);
                }

                for (int i = 0; i < createdBackgrounds.Count; i++)
                {
                    createdBackgrounds[i].gameObject.SetActive(false);
                }

                currentFeatureSpotIndex = -1;
                currentFeatureSpotTextIndex = -1;
                currentFeatureSpot = null;

                interact3D = false;
                showReticle = false;

                navigation.LoadFeatureSpot(fsd.vh_action, fsd.vh_data);

                // Blocks further gaze and click handling until Replace shows a new set of spots.
                allowCheckFeatureSpots = false;
            }
            else
            {
                // After 0.6 seconds of a 1.5 second dwell, 0.9 remains, so the fill is 1 − 0.9/1.5
                // = 0.4.
                currentFill = 1.0f - (currentFeatureSpotTime / featureSpotActivationTime);
            }
        }
    }

    /// <summary>
    /// Makes every label and background transparent and sets hideText, so DoFade keeps all but the
    /// gazed label hidden.
    /// </summary>
    public void HideText()
    {
        hideText = true;
        for (int i = 0; i < createdLabels.Count; i++)
        {
            Color32 col = createdLabels[i].color;
            col.a = 0;
            createdLabels[i].color = col;
        }

        for (int i = 0; i < createdBackgroundMaterials.Count; i++)
        {
            Color32 col = createdBackgroundMaterials[i].color;
            col.a = 0;
            createdBackgroundMaterials[i].color = col;
        }
    }

    /// <summary>
    /// Restores full label alpha 255 and the half-opacity background alpha 128 for every label.
    /// </summary>
    public void ShowText()
    {
        hideText = false;
        for (int i = 0; i < createdLabels.Count; i++)
        {
            Color32 col = createdLabels[i].color;
            col.a = 255;
            createdLabels[i].color = col;
        }

        for (int i = 0; i < createdBackgroundMaterials.Count; i++)
        {
            Color32 col = createdBackgroundMaterials[i].color;
            col.a = 128;
            createdBackgroundMaterials[i].color = col;
        }
    }

    /// <summary>
    /// Must be called before Load, which reads the camera's forward vector, and it enables
    /// per-frame orientation and input handling.
    /// </summary>
    public void SetCam(Camera cam)
    {
        this.cam = cam;
    }

    /// <summary>
    /// DownloadManager callback, where type 0, 1 and 2 are the regular, hover and click images.
    /// Each branch claims the awaited spot index for the id, stores the image in the temp slot,
    /// counts it, and reports completion when three images per temp spot have arrived.
    /// </summary>
    public void Downloaded(byte[] bytes, string featureSpotId, int type)
    {
        // 0 = regular
        // 1 = hover
        // 2 = click

        if (type == 0)
        {
            // if we are not waiting for this one, we have exited this scene
            if (!downloadWait.ContainsKey(featureSpotId))
                return;

            // The entry is removed once read, so a repeated callback for the same id is ignored.
            int fs = downloadWait[featureSpotId];

            downloadWait.Remove(featureSpotId);

            // The texture is decoded outside the lock, and only the shared temp slots and the
            // counter are updated inside it.
            Texture2D tempTexture = new Texture2D(8, 8);
            tempTexture.wrapMode = TextureWrapMode.Clamp;
            tempTexture.LoadImage(bytes);
            lock (loadedImagesLock)
            {
                tempCreatedTextures[fs] = tempTexture;
                tempCreatedTexturesData[fs] = bytes;

                tempCreatedFeatureSpotsMaterial[fs].SetTexture("_MainTex", tempTexture);
                tempCreatedFeatureSpotsMaterial[fs].SetFloat("_Color", 0.0f);

                tempLoadedImages++;
            }

            // Same completion rule as LoadedCacheBytes, shared through the single tempLoadedImages
            // counter.
            if (tempLoadedImages == tempCreatedFeatureSpots.Count * 3)
            {
                TempLoadedFeatureSpots = true;
                interact3D = true;

                checkCacheComplete(loadVPD);
            }
        }
        else if (type == 1)
        {
            // if we are not waiting for this one, we have exited this scene
            if (!downloadWaitHover.ContainsKey(featureSpotId))
                return;

            int fsH = downloadWaitHover[featureSpotId];

            downloadWaitHover.Remove(featureSpotId);

            lock (loadedImagesLock)
            {
                tempCreatedHoverTextures[fsH] = bytes;
                tempLoadedImages++;
            }

            if (tempLoadedImages == tempCreatedFeatureSpots.Count * 3)
            {
                TempLoadedFeatureSpots = true;
                interact3D = true;

                checkCacheComplete(loadVPD);
            }
        }
        else if (type == 2)
        {
            // if we are not waiting for this one, we have exited this scene
            if (!downloadWaitClick.ContainsKey(featureSpotId))
                return;

            int fsClick = downloadWaitClick[featureSpotId];

            downloadWaitClick.Remove(featureSpotId);

            lock (loadedImagesLock)
            {
                tempCreatedClickTextures[fsClick] = bytes;
                tempLoadedImages++;
            }

            if (tempLoadedImages == tempCreatedFeatureSpots.Count * 3)
            {
                TempLoadedFeatureSpots = true;
                interact3D = true;

                checkCacheComplete(loadVPD);
            }
        }
    }

    /// <summary>
    /// Flips icon visibility and turns gaze interaction back on.
    /// </summary>
    public void SwitchIcons()
    {
        interact3D = true;
        hideIcons = !hideIcons;
        if (hideIcons)
        {
            HideNormalIcons();
        }
        else
        {
            ShowNormalIcons();
        }
    }

    public void SetInVR(bool inVR)
    {
        this.inVR = inVR;
    }

    /// <summary>
    /// Disables only the mouse path in Update; VR gaze is unaffected.
    /// </summary>
    public void IgnoreClicks()
    {
        allowClicks = false;
    }

    public void AllowClicks()
    {
        allowClicks = true;
    }

    /// <summary>
    /// Largest dot product from the last CheckFeatureSpots3D, also reset to 0 when a gazed spot
    /// activates.
    /// </summary>
    public float CurrentDPAngle
    {
        get { return currentDPAngle; }
        set { currentDPAngle = value; }
    }

    /// <summary>
    /// Dwell progress from 0 to 1 computed by UpdateLookAt each frame in VR.
    /// </summary>
    public float CurrentFill
    {
        get { return currentFill; }
        set { currentFill = value; }
    }
}
