using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.DataFileTypes;
using ExtensionMethods;

/*
    CubeEnvironmentManager
    This class is used for creating, loading and positioning the 3D panorama images. It creates an 
    environment of cube faces, 6 per eye (12 in total), representing the back, left, front, right, top 
    and bottom viewpoints. The first level of detail (LOD0) is loaded and cached first, which gives the 
    viewer something to look at before the more detailed view is downloaded. The second level of detail 
    (LOD1) is then loaded and each face blends over to its higher resolution image.
*/
public class CubeEnvironmentManager : MonoBehaviour 
{
    #region Public Members

    /// <summary>
    /// Public accessor of the 3D environment's loaded flag.
    /// This is used to control loading to determine when all parts of a room (such as 3D environment, 3D Motion, detailed hotspots, room hotspots) have loaded.
    /// </summary>
    public bool LoadedEnvironment { get; set; }

    /// <summary>
    /// Public accessor of the 3D environment's temporary loaded flag, set when all first level of detail faces have been cached.
    /// </summary>
    public bool TempLoadedEnvironment { get; set; }

    /// <summary>
    /// Accessor for the current look at fill amount (0 to 1).
    /// </summary>
    public float CurrentFill { get { return currentFill; } set { currentFill = value; } }

    /// <summary>
    /// Static instance of CubeEnvironmentManager which allows it to be accessed by any other script.
    /// </summary>
    public static CubeEnvironmentManager Inst { get { return _inst; } }

    /// <summary>
    /// Public accessor of the pedestal's loaded flag, set when all pedestal images have loaded.
    /// </summary>
    public bool LoadedPedestal { get; set; }
    #endregion

    #region Private Serialized Variables

    /// <summary>
    /// The prefab for creating the 3D cube faces. 
    /// A prefab is a reference to a GameObject which can be instantiated and used by any script. It is set in the Unity Inspector.
    /// </summary>
    [SerializeField]
    private MeshRenderer cubeFacePrefab;

    /// <summary>
    /// The prefab for creating the pedestal.
    /// A prefab is a reference to a GameObject which can be instantiated and used by any script. It is set in the Unity Inspector.
    /// </summary>
    [SerializeField]
    private MeshRenderer pedestalPrefab;

    /// <summary>
    /// The transform of the stereo left scene (holds all left eye cube faces).
    /// </summary>
    [SerializeField]
    private Transform stereoLeftSceneRoot;

    /// <summary>
    /// The transform of the stereo right scene (holds all right eye cube faces).
    /// </summary>
    [SerializeField]
    private Transform stereoRightSceneRoot;

    /// <summary>
    /// The transform of the pedestal (holds a left and right pedestal).
    /// </summary>
    [SerializeField]
    private Transform pedestalRoot;

    /// <summary>
    /// The transform of the VR Floor Plan cube faces.
    /// </summary>
    [SerializeField]
    private Transform vrFloorPlanRoot;

    /// <summary>
    /// The layer mask for the stereoLeftSceneRoot.
    /// </summary>
    [SerializeField]
    private LayerMask stereoLeftLayer;

    /// <summary>
    /// The layer mask for the stereoRightSceneRoot.
    /// </summary>
    [SerializeField]
    private LayerMask stereoRightLayer;

    /// <summary>
    /// The layer mask for the Pedestal.
    /// </summary>
    [SerializeField]
    private LayerMask pedestalLayer;

    /// <summary>
    /// The layer mask for the vrFloorPlanRoot.
    /// </summary>
    [SerializeField]
    private LayerMask vrFloorPlanLayer;

    /// <summary>
    /// The layer mask for the area around the floor plan spot used to show the reticle.
    /// </summary>
    [SerializeField]
    private LayerMask lookAtFloorPlanLayer;

    /// <summary>
    /// The layer mask for the floor plan spot.
    /// </summary>
    [SerializeField]
    private LayerMask floorPlanLayer;

    /// <summary>
    /// The layer mask for the area around the meta data spot used to show the reticle.
    /// </summary>
    [SerializeField]
    private LayerMask lookAtMetaDataLayer;

    /// <summary>
    /// The layer mask for the meta data spot.
    /// </summary>
    [SerializeField]
    private LayerMask metaDataSpotLayer;

    /// <summary>
    /// A reference to the Navigation script which is marked as SerializeField for accessing it quickly within the Unity Inspector.
    /// </summary>
    [SerializeField]
    private Navigation navigation = null;

    /// <summary>
    /// A reference to the DownloadManager script which is marked as SerializeField for accessing it quickly within the Unity Inspector.
    /// </summary>
    [SerializeField]
    private DownloadManager downloadManager = null;

    /// <summary>
    /// A reference to the FloorPlanManager script which is marked as SerializeField for accessing it quickly within the Unity Inspector.
    /// </summary>
    [SerializeField]
    private FloorPlanManager floorPlanManager = null;

    /// <summary>
    /// A reference to the MetaDataManager script which is marked as SerializeField for accessing it quickly within the Unity Inspector.
    /// </summary>
    [SerializeField]
    private MetaDataManager metaDataManager = null;

    /// <summary>
    /// A reference to the ViewerManager script which is marked as SerializeField for accessing it quickly within the Unity Inspector.
    /// </summary>
    [SerializeField]
    private ViewerManager viewerManager = null;
    #endregion

    #region Private Variables

    /// <summary>
    /// Mock value used to calculate geometry layout.
    /// </summary>
    private const int numScenes = 2;

    /// <summary>
    /// Mock value used to calculate geometry layout.
    /// </summary>
    private const int numSides = 6;

    /// <summary>
    /// Mock value used to calculate geometry layout.
    /// </summary>
    private const int imagesPerSide = 1;

    /// <summary>
    /// List of Created Mesh objects.
    /// </summary>
    private List<MeshRenderer> createdMeshes = new List<MeshRenderer>();

    /// <summary>
    /// List of created materials.
    /// </summary>
    private List<Material> createdMeshMaterials = new List<Material>();

    /// <summary>
    /// Maximum number of faces.
    /// </summary>
    private float maxNumFaces = 0f;

    /// <summary>
    /// Current number of loaded faces.
    /// </summary>
    private int loadedFaces = 0;

    /// <summary>
    /// The material for VR Floorplan.
    /// </summary>
    [SerializeField]
    private Material vrSingleMaterial;

    /// <summary>
    /// List of Created VR Floor plan Mesh objects.
    /// </summary>
    private List<MeshRenderer> createdVRFloorPlanMeshes = new List<MeshRenderer>();

    /// <summary>
    /// List of created VR Floor plan materials.
    /// </summary>
    private List<Material> createdVRFloorPlanMaterials = new List<Material>();

    /// <summary>
    /// List of VR Floor plan textures.
    /// </summary>
    private List<Texture2D> createdVRFloorPlanTextures = new List<Texture2D>();

    /// <summary>
    /// The created pedestal texture.
    /// </summary>
    private Texture2D createdPedestalTexture = null;

    /// <summary>
    /// The created pedestal material.
    /// </summary>
    private Material pedestalMaterial = null;

    /// <summary>
    /// The created pedestal Texture Data.
    /// </summary>
    private byte[] createdPedestalTextureData = null;

    /// <summary>
    /// The created pedestal off Texture Data.
    /// </summary>
    private byte[] createdPedestalInfoOffTexture = null;

    /// <summary>
    /// The created pedestal on Texture Data.
    /// </summary>
    private byte[] createdPedestalInfoOnTexture = null;

    /// <summary>
    /// The created pedestal on highlight Texture Data.
    /// </summary>
    private byte[] createdPedestalInfoOnHighlightTexture = null;

    /// <summary>
    /// The created pedestal off highlight Texture Data.
    /// </summary>
    private byte[] createdPedestalInfoOffHighlightTexture = null;

    /// <summary>
    /// The created pedestal off floor highlight Texture Data.
    /// </summary>
    private byte[] createdPedestalInfoOffHighlightFloorTexture = null;

    /// <summary>
    /// The created pedestal on floor highlight Texture Data.
    /// </summary>
    private byte[] createdPedestalInfoOnHighlightFloorTexture = null;

    /// <summary>
    /// The created pedestal no info Texture Data.
    /// </summary>
    private byte[] createdPedestalInfoNoneTexture = null;

    /// <summary>
    /// The created pedestal no info floor highlight Texture Data.
    /// </summary>
    private byte[] createdPedestalInfoNoneHighlightFloorTexture = null;

    /// <summary>
    /// The pedestal mesh render.
    /// </summary>
    private MeshRenderer pedestal = null;

    /// <summary>
    /// Whether this is stopping transecting into different scenes.
    /// </summary>
    private bool stopTransition = false;

    /// <summary>
    /// The material to use for dual lod 1 transition.
    /// </summary>
    [SerializeField]
    private Material vrDualMaterial;

    /// <summary>
    /// The current material in use. This is used for correct asset cleanup.
    /// </summary>
    private List<Material> currentMaterial = new List<Material>();

    /// <summary>
    /// The per face single and dual (transition) materials.
    /// </summary>
    private List<Material> createdVRSingleMeshMaterials = new List<Material>();
    private List<Material> createdVRDualMeshMaterials = new List<Material>();

    /// <summary>
    /// The per face textures for each level of detail.
    /// </summary>
    private List<Texture2D> createdLod0Textures = new List<Texture2D>();
    private List<Texture2D> createdLod1Textures = new List<Texture2D>();

    /// <summary>
    /// Whether each face is transitioning.
    /// </summary>
    private List<bool> cubeTransition = new List<bool>();

    /// <summary>
    /// The transition time of each face.
    /// </summary>
    private List<float> cubeTransitionTime = new List<float>();

    /// <summary>
    /// Lock for the loaded faces counter.
    /// </summary>
    private object loadedFacesLock = new object();

    /// <summary>
    /// List of items waiting to be downloaded.
    /// </summary>
    private List<DownloadWait> downloadWait = new List<DownloadWait>();

    /// <summary>
    /// List of items to be data switched on a per frame basis.
    /// </summary>
    private List<DataSwitch> dataSwitch = new List<DataSwitch>();

    /// <summary>
    /// HashSet containining all the outstanding loaded textures.
    /// </summary>
    private HashSet<int> outstandingLoads = new HashSet<int>();

    /// <summary>
    /// The view point cache, which caches view points for quick transitioning.
    /// </summary>
    private List<ViewPointCache> viewPointCache = new List<ViewPointCache>();

    /// <summary>
    /// The current view point.
    /// </summary>
    private string currentViewPoint = "-1";

    /// <summary>
    /// The current view point mode.
    /// </summary>
    private string currentViewPointMode = "stereo";

    /// <summary>
    /// The duration of a face transition in seconds.
    /// </summary>
    private float faceTransitionTime = 2;

    /// <summary>
    /// Boolean for deciding if we are replacing viewpoint info.
    /// </summary>
    private bool replaced = false;

    /// <summary>
    /// Used to track the temporary loaded faces
    /// </summary>
    private int tempLoadedFaces = 0;

    /// <summary>
    /// Boolean for checking polling for info. Uses this in combination with timers.
    /// </summary>
    private bool checkInfo = true;

    /// <summary>
    /// Time left before floor plan can be accessed.
    /// </summary>
    private float currentFloorPlanTime = 1.5f;

    /// <summary>
    /// Time left before floor plan can be accessed.
    /// </summary>
    private float floorPlanActivationTime = 1.5f;

    /// <summary>
    /// Time left before info can be accessed.
    /// </summary>
    private float currentInfoTime = 1.5f;

    /// <summary>
    /// Time left before info can be accessed.
    /// </summary>
    private float infoActivationTime = 1.5f;

    /// <summary>
    /// Time left before activation can be reaccessed to prevent double access.
    /// </summary>
    private float currentActivateInfoTime = 3;

    /// <summary>
    /// Time left before activation can be reaccessed to prevent double access.
    /// </summary>
    private float activateInfoTime = 3;

    /// <summary>
    /// The per view base URL
    /// </summary>
    private string perViewBase = "";

    /// <summary>
    /// Whether we are in VR or not.
    /// </summary>
    private bool inVR = false;

    /// <summary>
    /// Whether we are interacting in a 3D scene.
    /// </summary>
    private bool interact3D = false;

    /// <summary>
    /// The camera being used for calculation.
    /// </summary>
    private Camera cam = null;

    /// <summary>
    /// The current look at filling from 0 to 1.
    /// </summary>
    private float currentFill = 0f;

    /// <summary>
    /// Clicking allowed flag.
    /// </summary>
    private bool allowClicks = true;
    #endregion

    #region Public Variables

    /// <summary>
    /// Whether to show reticle.
    /// </summary>
    public bool showReticle = false;

    /// <summary>
    /// Whether to show info.
    /// </summary>
    public bool showInfo = false;

    /// <summary>
    /// Whether show no info.
    /// </summary>
    public bool noInfo = false;

    /// <summary>
    /// Whether to update the pedestal image.
    /// </summary>
    public bool updatePedestalImage = false;
    #endregion

    #region Private Methods

    /// <summary>
    /// Whether the current pedestal is being highlighted from an Info visit.
    /// </summary>
    private bool highlightInfo = false;

    /// <summary>
    /// Whether the current pedestal is being highlighted from a floor plan visit.
    /// </summary>
    private bool highlightFloorPlan = false;

    /// <summary>
    /// Instance of the CubeEnvironmentManager.
    /// </summary>
    private static CubeEnvironmentManager _inst = null;

    /// <summary>
    /// The loaded count.
    /// </summary>
    private int loadedCount = 0;

    /// <summary>
    /// The start lod0copy flag.
    /// </summary>
    private bool startLod0Copy = false;

    /// <summary>
    /// The lod0copy index
    /// </summary>
    private int lod0Index = 0;

    /// <summary>
    /// The start index.
    /// </summary>
    private int startIndex = 0;

    /// <summary>
    /// The start check load complete callback.
    /// </summary>
    private Action<Action> startCheckLoadComplete = null;

    /// <summary>
    /// The start on load complete.
    /// </summary>
    private Action startOnLoadComplete = null;

    /// <summary>
    /// The check cache complete.
    /// </summary>
    private Action<ViewPointData> checkCacheComplete = null;

    /// <summary>
    /// View point data description.
    /// </summary>
    private ViewPointData loadVpd;

    /// <summary>
    /// The time to wait before doing data switch. This allows for smooth framerate due to texture loading.
    /// </summary>
    private int doDataSwitch = 0;

    /// <summary>
    /// Unique per view load request.
    /// </summary>
    private int currentLoadRequest = 0;

    /// <summary>
    /// Removes LOD1 viewpoint ids from cached not required by LOD0(main) viewpoint
    /// </summary>
    /// <param name="fpd">floorplan data</param>
    /// <param name="vpd">viewpoint data</param>
    /// <returns>A list of ids which require loading, e.g. the second level of detail</returns>
    private List<LoadIds> RemoveFromCache(List<FloorPlanData> fpd, ViewPointData vpd)
    {
        List<LoadIds> loadIds = new List<LoadIds>();
        List<string> assignedCached = new List<string>();
        List<string> assignedPaths = new List<string>();
        List<bool> assignedToCached = new List<bool>();
        List<int> removeIndices = new List<int>();

        // build a list of LOD1 viewpoints
        if (vpd.hotspots != null)
        {
            // Only hotspots whose action is "move" lead to neighbouring viewpoints. Their ids are
            // the ones worth keeping in the cache.
            for (int i = 0; i < vpd.hotspots.Count; i++)
            {
                if (vpd.hotspots[i].vh_action == "move")
                {
                    bool foundPath = false;
                    for (int j = 0; j < fpd.Count; j++)
                    {
                        for (int k = 0; k < fpd[j].viewpoints.Count; k++)
                        {
                            // The floor plans are searched for the viewpoint to build its relative
                            // path. The search stops at the first match across all floor plans.
                            if (fpd[j].viewpoints[k].fpv_id.ToString() == vpd.hotspots[i].vh_data)
                            {
                                assignedPaths.Add("viewpoints/" + fpd[j].viewpoints[k].fpv_id);
                                foundPath = true;
                                break;
                            }
                        }

                        if (foundPath)
                        {
                            break;
                        }
                    }    
                    // A viewpoint that no floor plan lists has no path and is not cached.
                    if (foundPath)
                    {
                        assignedCached.Add(vpd.hotspots[i].vh_data);
                        assignedToCached.Add(false);
                    }
                }
            }
        }

        // loop through the cache and see if it is required
        for (int i = viewPointCache.Count - 1; i >= 0; i--)
        {
            bool assigned = false;
            string cachedId = viewPointCache[i].id;

            // lod 0 count should always be 12 so if it isn't it has not loaded (glitch probably)
            if (viewPointCache[i].lods[0].textures.Count == 12)
            {
                // check if this id is required
                for (int j = 0; j < assignedCached.Count; j++)
                {
                    if (cachedId == assignedCached[j])
                    {
                        assigned = true;
                        assignedToCached[j] = true;
                        break;
                    }
                }
            }

            // keep the ids, so they can be removed from cache
            if (!assigned && cachedId != vpd.fpv_id.ToString() && cachedId != currentViewPoint)
            {
                removeIndices.Add(i);
            }
        }

        // loop through and remove indices
        for (int i = 0; i < removeIndices.Count; i++)
        {
            int removeIndex = removeIndices[i];
            viewPointCache[removeIndex].DestroyTextures();
            viewPointCache.RemoveAt(removeIndex);
        }

        // assignedCached and assignedToCached are parallel lists indexed by j. Every hotspot id
        // that matched no cached entry is returned for loading.
        for (int j = 0; j < assignedCached.Count; j++)
        {
            if (!assignedToCached[j])
            {
                LoadIds li = new LoadIds();
                li.id = assignedCached[j];
                li.path = assignedPaths[j];
                loadIds.Add(li);
            }
        }
        return loadIds;
    }

    /// <summary>
    /// Check if a view point is already cached. Regardless if it is LOD0 or LOD1
    /// </summary>
    /// <param name="id">the viewpoint id</param>
    /// <returns>the index in the view point cache, -1 if it is not cached</returns>
    private int ViewPointDataCached(string id)
    {
        // check the cache for this id
        int index = -1;
        for (int i = 0; i < viewPointCache.Count; i++)
        {
            // check if this id is required and the first level of detail has loaded
            if (viewPointCache[i].id == id && viewPointCache[i].lods.Count > 0 && viewPointCache[i].lods[0].textures.Count == 12)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// Check if an index is loaded for level of detail 1. If not assume we require LOD1
    /// </summary>
    /// <param name="index">the index to check (cache index)</param>
    /// <returns>whether to load level of detail 1 or not</returns>
    private bool RequireLOD1(int index)
    {
        // Returns true when LOD1 must be downloaded. It returns false only when a second LOD
        // already holds all 12 textures.
        bool loadedLod1 = true;
        if (viewPointCache[index].lods.Count == 2 && viewPointCache[index].lods[1].textures.Count == 12)
        {
            loadedLod1 = false;
        }
        else if (viewPointCache[index].lods.Count == 2)
        {
            // A partial LOD1 entry is discarded so that LoadLOD1 can append a fresh one at index
            // 1.
            viewPointCache[index].lods[1].DestroyTextures();
            viewPointCache[index].lods.RemoveAt(1);
        }

        return loadedLod1;
    }

    /// <summary>
    /// Starts the recaching of LOD1 textures after the main LOD0 has been cached
    /// </summary>
    /// <param name="index">the index in the viewpoint cache</param>
    private void StartLod1Cache(int index)
    {
        int lodIndex = 1;
        // The entry only has LOD1 data when it holds two LODs.
        if (viewPointCache[index].lods.Count == 2)
        {
            // for each texture
            for (int i = 0; i < viewPointCache[index].lods[lodIndex].textures.Count; i++)
            {
                // Maps a cached face to its slot in the per-face lists. Those lists were filled
                // eye by eye and face by face with one image per side, so face 4 of eye 1 is slot
                // 4 + 1 * 6 = 10.
                int textureId = viewPointCache[index].lods[lodIndex].textures[i].faceId + viewPointCache[index].lods[lodIndex].textures[i].eye * numSides;

                // reset these values
                cubeTransition[textureId] = false;
                // Each face moves to its dual material with weight 0. The fade from LOD0 to LOD1
                // then starts from the LOD0 image.
                createdMeshes[textureId].material = createdVRDualMeshMaterials[textureId];
                createdLod1Textures[textureId].LoadImage(viewPointCache[index].lods[lodIndex].textures[i].textureData);
                createdVRDualMeshMaterials[textureId].SetFloat("_Color", createdVRDualMeshMaterials[textureId].GetFloat("_Color"));
                createdVRDualMeshMaterials[textureId].SetFloat("_Weight", 0);
                StartFaceTransition(textureId);
            }
        }
    }

    /// <summary>
    /// Removes a cached viewpoint from the cache
    /// </summary>
    /// <param name="index">the index in the viewpoint cache</param>
    private void RemoveFromCache(int index)
    {
        viewPointCache[index].DestroyTextures();
        viewPointCache.RemoveAt(index);
    }

    /// <summary>
    /// Deals with the copy of the cached LOD0 textures to the main texture loads when a new LOD0 has been loaded
    /// </summary>
    /// <param name="index">the cache index</param>
    private void CopyLod0Cache(int index)
    {
        int lodIndex = 0;
        // for each texture
        for (int i = 0; i < viewPointCache[index].lods[lodIndex].textures.Count; i++)
        {
            int textureId = viewPointCache[index].lods[lodIndex].textures[i].faceId + viewPointCache[index].lods[lodIndex].textures[i].eye * numSides;

            // reset these values
            cubeTransition[textureId] = false;
            // Puts each face back on its single material so the LOD0 image shows without a blend.
            createdMeshes[textureId].material = createdVRSingleMeshMaterials[textureId];

            // Passing true marks the texture non-readable. The cached bytes are dropped after
            // upload.
            createdLod0Textures[textureId].LoadImage(viewPointCache[index].lods[lodIndex].textures[i].textureData, true);
            viewPointCache[index].lods[lodIndex].textures[i].textureData = null;
            createdVRSingleMeshMaterials[textureId].SetFloat("_Color", 0);
            createdVRSingleMeshMaterials[textureId].SetTexture("_MainTex", createdLod0Textures[textureId]);
        }
    }

    /// <summary>
    /// Loads the first level of detail of the given viewpoint ids into the cache.
    /// </summary>
    /// <param name="persistantViewPointBaseURL">the base URL (found in new data structure on tour load)</param>
    /// <param name="loadIds">The ids to load.</param>
    /// <param name="mode">Whether we are in stereo, left or right.</param>
    private void LoadCache(string persistantViewPointBaseURL, List<LoadIds> loadIds, string mode)
    {
        // load these ids
        for (int j = 0; j < loadIds.Count; j++)
        {
            ViewPointCache vpc = new ViewPointCache();
            vpc.id = loadIds[j].id;
            LodCache lc = new LodCache();
            lc.id = 0;
            vpc.lods.Add(lc);
            viewPointCache.Add(vpc);
            // The new entry's index is handed to the loader callbacks, so it must stay at this
            // position until those callbacks have run.
            int cacheIndex = viewPointCache.Count - 1;

            // the base URL of the image files
            string baseURL = string.Empty;
            for (int i = 0; i < CubeEnvironmentManager.numScenes; i++)
            {
                switch (i)
                {
                    case 0: baseURL = persistantViewPointBaseURL + loadIds[j].id + "/L1_"; break;
                    case 1: baseURL = persistantViewPointBaseURL + loadIds[j].id + "/R1_"; break;
                }

                // In "left" or "right" mode both passes use the same eye's images, so one image
                // set serves both eyes. In stereo mode, pass 0 uses L1_ and pass 1 uses R1_.
                if (mode == "left")
                {
                    baseURL = persistantViewPointBaseURL + loadIds[j].id + "/L1_";
                }
                else if (mode == "right")
                {
                    baseURL = persistantViewPointBaseURL + loadIds[j].id + "/R1_";
                }

                for (int j2 = 0; j2 < CubeEnvironmentManager.numSides; j2++)
                {
                    // this is a unique identifier for files being downloaded which allows for ignoring LOD0 file if it comes too late
                    int loadRequest = currentLoadRequest;
                    outstandingLoads.Add(loadRequest);

                    if (downloadManager.GetStatus(loadIds[j].id, 0, j2, i) == DownloadStatus.STATUS_DOWNLOADED)
                    {
                        // The file name is the base path plus the face number, for example
                        // ".../L1_3.jpg" for face 3.
                        string filePath = string.Format("{0}{1}.jpg", baseURL, j2);

                        // load the downloaded image
                        WWWLoader.Inst.LoadBytes(filePath , loadRequest, cacheIndex, 0, j2, i, LoadedLod0CacheBytes);
                    }
                    else
                    {
                        // A new download starts only if none is running. In both cases the face
                        // waits in downloadWait until Downloaded delivers it.
                        if (downloadManager.GetStatus(loadIds[j].id, 0, j2, i) == DownloadStatus.STATUS_NONE)
                        {
                            // start loading the image
                            downloadManager.LoadViewpoint(loadIds[j].id, 0, j2, i, mode);
                        }

                        // it is currently loading so add it to the download wait list with correct identifier to re-enter correct texture
                        DownloadWait dw = new DownloadWait();
                        dw.viewPointId = loadIds[j].id;
                        dw.lod = 0;
                        dw.face = j2;
                        dw.eye = i;
                        dw.id = loadRequest;
                        dw.lod0Load = false;
                        dw.lod1Load = false;
                        downloadWait.Add(dw);
                    }
                    currentLoadRequest++;
                }
            }
        }
    }

    /// <summary>
    /// Loads many textures for a given viewpoint id. This is a check in the cache so this is for level of detail 1 of viewpoints
    /// </summary>
    /// <param name="persistantViewPointBaseURL">the base URL (found in new data structure on tour load)</param>
    /// <param name="cacheIndex">the cache index to deal with</param>
    /// <param name="id">the id</param>
    /// <param name="mode">the mode</param>
    private void LoadLOD1(string persistantViewPointBaseURL, int cacheIndex, string id, string mode)
    {
        LodCache lc = new LodCache();
        lc.id = 1;
        viewPointCache[cacheIndex].lods.Add(lc);

        string baseURL = string.Empty;
        for (int i = 0; i < CubeEnvironmentManager.numScenes; i++)
        {
            switch (i)
            {
                case 0: baseURL = persistantViewPointBaseURL + id + "/L1_"; break;
                case 1: baseURL = persistantViewPointBaseURL + id + "/R1_"; break;
            }

            if (mode == "left")
            {
                baseURL = persistantViewPointBaseURL + id + "/L1_";
            }
            else if (mode == "right")
            {
                baseURL = persistantViewPointBaseURL + id + "/R1_";
            }

            for (int j = 0; j < CubeEnvironmentManager.numSides; j++)
            {
                // this is a unique identifier for files being downloaded which allows for ignoring LOD0 file if it comes too late
                int loadRequest = currentLoadRequest;
                outstandingLoads.Add(loadRequest);
                
                if (downloadManager.GetStatus(id, 1, j, i) == DownloadStatus.STATUS_DOWNLOADED)
                {
                    string filePath = string.Format("{0}{1}.jpg", baseURL, j);
                    // load the downloaded image
                    WWWLoader.Inst.LoadBytes(filePath , loadRequest, cacheIndex, 1, j, i, LoadedLod1CacheBytes);
                }
                else
                {
                    if (downloadManager.GetStatus(id, 1, j, i) == DownloadStatus.STATUS_NONE)
                    {
                        // start loading the image
                        downloadManager.LoadViewpoint(id, 1, j, i, mode);
                    }

                    // it is currently loading so add it to the download wait list with correct identifier to re-enter correct texture
                    DownloadWait dw = new DownloadWait();
                    dw.viewPointId = id;
                    dw.lod = 1;
                    dw.face = j;
                    dw.eye = i;
                    dw.id = loadRequest;
                    dw.lod0Load = false;
                    dw.lod1Load = true;
                    downloadWait.Add(dw);
                }
                currentLoadRequest++;
            }
        }
    }

    /// <summary>
    /// The main function to call loaded the view point first level of detail (LOD0).
    /// </summary>
    /// <param name="persistantViewPointBaseURL">the base URL (found in new data structure on tour load)</param>
    /// <param name="id">the viewpoint id to load</param>
    /// <param name="mode">the mode 3d type</param>
    private int LoadLOD0(string persistantViewPointBaseURL, string id, string mode)
    {
        // create the viewpoint cache
        int cacheId = -1;
        ViewPointCache vpc = new ViewPointCache();
        vpc.id = id;
        LodCache lc = new LodCache();
        lc.id = 0;
        vpc.lods.Add(lc);
        viewPointCache.Add(vpc);
        cacheId = viewPointCache.Count - 1;

        string baseURL = string.Empty;
        for (int i = 0; i < CubeEnvironmentManager.numScenes; i++)
        {
            switch (i)
            {
                case 0: baseURL = persistantViewPointBaseURL + id + "/L1_"; break;
                case 1: baseURL = persistantViewPointBaseURL + id + "/R1_"; break;
            }

            if (mode == "left")
            {
                baseURL = persistantViewPointBaseURL + id + "/L1_";
            }
            else if (mode == "right")
            {
                baseURL = persistantViewPointBaseURL + id + "/R1_";
            }

            for (int j = 0; j < CubeEnvironmentManager.numSides; j++)
            {
                for (int j2 = 0; j2 < CubeEnvironmentManager.imagesPerSide; j2++)
                {
                    for (int j3 = 0; j3 < CubeEnvironmentManager.imagesPerSide; j3++)
                    {
                        // this is a unique identifier for files being downloaded which allows for ignoring LOD0 file if it comes too late
                        int loadRequest = currentLoadRequest;
                        outstandingLoads.Add(loadRequest);
                        
                        if (downloadManager.GetStatus(id, 0, j, i) == DownloadStatus.STATUS_DOWNLOADED)
                        {
                            string filePath = string.Format("{0}{1}.jpg", baseURL, j);
                            // load the downloaded image
                            WWWLoader.Inst.LoadBytes(filePath , loadRequest, cacheId, 0, j, i, LoadedCacheBytes);
                        }
                        else
                        {
                            if (downloadManager.GetStatus(id, 0, j, i) == DownloadStatus.STATUS_NONE)
                            {
                                // start loading the image
                                downloadManager.LoadViewpoint(id, 0, j, i,mode);
                            }

                            // it is currently loading so add it to the download wait list with correct identifier to re-enter correct texture
                            DownloadWait dw = new DownloadWait();
                            dw.viewPointId = id;
                            dw.lod = 0;
                            dw.face = j;
                            dw.eye = i;
                            dw.id = loadRequest;
                            dw.lod0Load = true;
                            dw.lod1Load = false;
                            downloadWait.Add(dw);
                        }
                        currentLoadRequest++;
                    }
                }
            }
        }
        return cacheId;
    }

    /// <summary>
    /// Checks whether this loading and texture application is valid or not.
    /// </summary>
    /// <param name="loadRequest">the current load request</param>
    /// <returns>whether this texture is valid or not</returns>
    private bool ValidRequest(int loadRequest)
    {
        bool valid = false;
        // Removing the id consumes it, so each request is accepted at most once, whether it
        // arrives through the loader callback or through Downloaded.
        if (outstandingLoads.Contains(loadRequest))
        {
            valid = true;
            outstandingLoads.Remove(loadRequest);
        }
        return valid;
    }

    /// <summary>
    /// The callback when the level of detail 0 parts are loaded as cached
    /// </summary>
    /// <param name="bytes">the bytes of the texture</param>
    /// <param name="loadRequest">is this valid now</param>
    /// <param name="cachedIndex">the cache index</param>
    /// <param name="lod">the lod (0-1)</param>
    /// <param name="face">the face (0-5)</param>
    /// <param name="eye">the eye (0-1)</param>
    private void LoadedCacheBytes(byte[] bytes, int loadRequest, int cachedIndex, int lod, int face, int eye)
    {
        // A Unity object compares equal to null once destroyed. Loader callbacks can arrive after
        // this component is gone, so they return early.
        if (!this)
        {
            return;
        }

        // check if valid
        if (ValidRequest(loadRequest))
        {
            // Loaded bytes are queued rather than applied here. UpdateDataSwitch then handles one
            // entry per frame, which keeps cache insertion on the frame loop.
            DataSwitch ds = new DataSwitch();
            ds.data = bytes;
            ds.cachedIndex = cachedIndex;
            ds.lod = lod;
            ds.face = face;
            ds.eye = eye;
            ds.lod0Load = true;
            ds.lod1Load = false;
            dataSwitch.Add(ds);
        }
    }

    /// <summary>
    /// The callback when the level of detail 0 parts are loaded from the cache
    /// </summary>
    /// <param name="bytes">the bytes of the texture</param>
    /// <param name="loadRequest">is this valid now</param>
    /// <param name="cachedIndex">the cache index</param>
    /// <param name="lod">the lod (0-1)</param>
    /// <param name="face">the face (0-5)</param>
    /// <param name="eye">the eye (0-1)</param>
    private void LoadedLod0CacheBytes(byte[] bytes, int loadRequest, int cachedIndex, int lod, int face, int eye)
    {
        if (!this)
        {
            return;
        }

        // check if valid
        if (ValidRequest(loadRequest))
        {
            DataSwitch ds = new DataSwitch();
            ds.data = bytes;
            ds.cachedIndex = cachedIndex;
            ds.lod = lod;
            ds.face = face;
            ds.eye = eye;
            ds.lod0Load = false;
            ds.lod1Load = false;
            dataSwitch.Add(ds);
        }
    }

    /// <summary>
    /// The callback when the level of detail 1 are loaded from the cache
    /// </summary>
    /// <param name="bytes">the bytes of the texture</param>
    /// <param name="loadRequest">is this valid now</param>
    /// <param name="cachedIndex">the cache index</param>
    /// <param name="lod">the lod (0-1)</param>
    /// <param name="face">the face (0-5)</param>
    /// <param name="eye">the eye (0-1)</param>
    private void LoadedLod1CacheBytes(byte[] bytes, int loadRequest, int cachedIndex, int lod, int face, int eye)
    {
        if (!this)
        {
            return;
        }

        // check if valid
        if (ValidRequest(loadRequest))
        {
            DataSwitch ds = new DataSwitch();
            ds.data = bytes;
            ds.cachedIndex = cachedIndex;
            ds.lod = lod;
            ds.face = face;
            ds.eye = eye;
            ds.lod0Load = false;
            ds.lod1Load = true;
            dataSwitch.Add(ds);
        }
    }

    /// <summary>
    /// Starts a cube face transition for a given index.
    /// </summary>
    /// <param name="faceIndex">the face index</param>
    private void StartFaceTransition(int faceIndex)
    {
        // While transitions are stopped during a viewpoint change, a face is never marked as
        // transitioning.
        if (!stopTransition)
        {
            cubeTransition[faceIndex] = true;
            cubeTransitionTime[faceIndex] = 0;
        }
    }
    #endregion

    #region Mono Behaviour Methods

    /// <summary>
    /// The Awake method called on script initialisation.
    /// </summary>
    private void Awake()
    {

    }

    /// <summary>
    /// The Start method called on script initialisation.
    /// </summary>
    private void Start()
    {
        // Inst stays null until Start runs, so other scripts must not use it in their Awake.
        _inst = this;
        LoadedEnvironment = false;
        TempLoadedEnvironment = false;
        LoadedPedestal = false;
        // Holds the frame rate at 60 and keeps the screen awake for long viewing sessions.
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// A method called when the script is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // clean up
        for (int i = 0; i < createdMeshes.Count; i++)
        {
            if (createdMeshes[i] != null)
            {
                Destroy(createdMeshes[i].gameObject);
            }
        }
        createdMeshes.Clear();
        cubeTransition.Clear();
        cubeTransitionTime.Clear();

        for (int i = 0; i < createdMeshMaterials.Count; i++)
        {
            if (createdMeshMaterials[i] != null)
            {
                createdMeshMaterials[i].mainTexture = null;
                Destroy(createdMeshMaterials[i]);
            }
        }
        createdMeshMaterials.Clear();

        for (int i = 0; i < createdVRDualMeshMaterials.Count; i++)
        {
            if (createdVRDualMeshMaterials[i] != null)
            {
                createdVRDualMeshMaterials[i].mainTexture = null;
                Destroy(createdVRDualMeshMaterials[i]);
            }
        }
        createdVRDualMeshMaterials.Clear();

        for (int i = 0; i < createdVRSingleMeshMaterials.Count; i++)
        {
            if (createdVRSingleMeshMaterials[i] != null)
            {
                createdVRSingleMeshMaterials[i].mainTexture = null;
                Destroy(createdVRSingleMeshMaterials[i]);
            }
        }
        createdVRSingleMeshMaterials.Clear();
        currentMaterial.Clear();

        for (int i = 0; i < createdLod1Textures.Count; i++)
        {
            Destroy(createdLod1Textures[i]);
        }
        createdLod1Textures.Clear();

        for (int i = 0; i < createdLod0Textures.Count; i++)
        {
            Destroy(createdLod0Textures[i]);
        }
        createdLod0Textures.Clear();

        if (pedestalMaterial != null)
        {
            pedestalMaterial.mainTexture = null;
            Destroy(pedestalMaterial);
        }
        Destroy(createdPedestalTexture);

        for (int i = 0; i < viewPointCache.Count; i++)
        {
            viewPointCache[i].DestroyTextures();
        }
        viewPointCache.Clear();

        for (int i = 0; i < createdVRFloorPlanMeshes.Count; i++)
        {
            if (createdVRFloorPlanMeshes[i] != null)
            {
                Destroy(createdVRFloorPlanMeshes[i].gameObject);
            }
        }
        createdVRFloorPlanMeshes.Clear();

        for (int i = 0; i < createdVRFloorPlanMaterials.Count; i++)
        {
            if (createdVRFloorPlanMaterials[i] != null)
            {
                createdVRFloorPlanMaterials[i].mainTexture = null;
                Destroy(createdVRFloorPlanMaterials[i]);
            }
        }
        createdVRFloorPlanMaterials.Clear();

        for (int i = 0; i < createdVRFloorPlanTextures.Count; i++)
        {
            Destroy(createdVRFloorPlanTextures[i]);
        }
        createdVRFloorPlanTextures.Clear();
    }

    /// <summary>
    /// Sets if view can be in VR mode.
    /// </summary>
    /// <param name="inVR">Whether the view is in VR mode.</param>
    public void SetInVR(bool inVR)
    {
        this.inVR = inVR;
    }

    /// <summary>
    /// Ignore click model behaviour
    /// </summary>
    public void IgnoreClicks()
    {
        allowClicks = false;
    }

    /// <summary>
    /// Allow click model behaviour
    /// </summary>
    public void AllowClicks()
    {
        allowClicks = true;
    }

    /// <summary>
    /// The Update method called every frame.
    /// </summary>
    private void Update()
    {
        if (startLod0Copy)
        {
            int lodIndex = 0;
            // Copies one cached LOD0 face per frame, which spreads the twelve LoadImage decodes
            // over twelve frames. The index is faceId + eye * 6, the same left-eye-then-right-eye
            // order in which CreateCubeFaces filled the lists. For example, face 2 of the right
            // eye (eye 1) maps to 2 + 6 = 8.
            int textureId = viewPointCache[startIndex].lods[lodIndex].textures[lod0Index].faceId + viewPointCache[startIndex].lods[lodIndex].textures[lod0Index].eye * numSides;

            // reset these values
            cubeTransition[textureId] = false;
            createdMeshes[textureId].material = createdVRSingleMeshMaterials[textureId];

            // Passing true makes the texture non-readable after upload. The cached byte array is
            // then cleared so the encoded image is not held twice.
            createdLod0Textures[textureId].LoadImage(viewPointCache[startIndex].lods[lodIndex].textures[lod0Index].textureData, true);
            viewPointCache[startIndex].lods[lodIndex].textures[lod0Index].textureData = null;
            lod0Index++;
            createdVRSingleMeshMaterials[textureId].SetFloat("_Color", 0);
            createdVRSingleMeshMaterials[textureId].SetTexture("_MainTex", createdLod0Textures[textureId]);
            // There are 12 faces: 2 eyes times 6 sides. Only after the last one does the
            // environment count as loaded and the completion callback run.
            if (lod0Index == 12)
            {
                startLod0Copy = false;
                lod0Index = 0;
                LoadedEnvironment = true;
                loadedFaces = 12;
                replaced = true;
                startCheckLoadComplete(startOnLoadComplete);
            }
        }

        // check if the pedestal image needs to be updated
        UpdatePedestalImage();

        if (inVR)
        {
            // look at pedestal to pop up floor plan and metadata
            UpdateLookAt();
        }
        else if (allowClicks)
        {
            // check if the pedestal has been clicked
            CheckCollision();
        }

        // update the data switch logic every frame
        UpdateDataSwitch();

        // update the cube faces transition every frame
        if (!stopTransition)
        {
            // for each face
            for (int i = 0; i < cubeTransition.Count; i++)
            {
                // check if it is transitioning 
                if (cubeTransition[i])
                {
                    // The blend weight runs from 0 to 1 over faceTransitionTime. For example, 0.5
                    // s into a 2 s transition sets _Weight to 0.25.
                    cubeTransitionTime[i] += Time.deltaTime;

                    // finish the transition and get timing right
                    if (cubeTransitionTime[i] >= faceTransitionTime)
                    {
                        // The time is clamped at the end. The face then switches back to its
                        // single material, now showing the LOD1 texture, and keeps the dual
                        // material's current _Color fade so there is no visible jump.
                        cubeTransitionTime[i] = faceTransitionTime;
                        cubeTransition[i] = false;
                        
                        // update the material to the single one
                        createdVRSingleMeshMaterials[i].SetTexture("_MainTex", createdLod1Textures[i]);
                        createdVRSingleMeshMaterials[i].SetFloat("_Color", createdVRDualMeshMaterials[i].GetFloat("_Color"));
                        createdMeshes[i].material = createdVRSingleMeshMaterials[i];
                    }
                    else
                    {
                        // set the Weight property
                        createdVRDualMeshMaterials[i].SetFloat("_Weight", (cubeTransitionTime[i] / faceTransitionTime));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the cube manager by destroying mesh renderers.
    /// </summary>
    public void Reset()
    {
        // Pending data switches, outstanding loads and download waits are dropped first, because
        // they refer to cache entries destroyed below.
        dataSwitch.Clear();
        outstandingLoads.Clear();
        downloadWait.Clear();

        // clean up
        for (int i = 0; i < createdMeshes.Count; i++)
        {
            Destroy(createdMeshes[i].gameObject);
        }
        createdMeshes.Clear();
        cubeTransition.Clear();
        cubeTransitionTime.Clear();

        for (int i = 0; i < createdMeshMaterials.Count; i++)
        {
            if (createdMeshMaterials[i] != null)
            {
                createdMeshMaterials[i].mainTexture = null;
                Destroy(createdMeshMaterials[i]);
            }
        }
        createdMeshMaterials.Clear();

        for (int i = 0; i < createdVRDualMeshMaterials.Count; i++)
        {
            if (createdVRDualMeshMaterials[i] != null)
            {
                createdVRDualMeshMaterials[i].mainTexture = null;
                Destroy(createdVRDualMeshMaterials[i]);
            }
        }
        createdVRDualMeshMaterials.Clear();

        for (int i = 0; i < createdVRSingleMeshMaterials.Count; i++)
        {
            if (createdVRSingleMeshMaterials[i] != null)
            {
                createdVRSingleMeshMaterials[i].mainTexture = null;
                Destroy(createdVRSingleMeshMaterials[i]);
            }
        }
        createdVRSingleMeshMaterials.Clear();
        currentMaterial.Clear();

        for (int i = 0; i < createdLod1Textures.Count; i++)
        {
            Destroy(createdLod1Textures[i]);
        }
        createdLod1Textures.Clear();

        for (int i = 0; i < createdLod0Textures.Count; i++)
        {
            Destroy(createdLod0Textures[i]);
        }
        createdLod0Textures.Clear();

        // A tour without a pedestal image has no pedestal.
        if (pedestal != null)
        {
            Destroy(pedestal.gameObject);
            pedestalMaterial.mainTexture = null;
            Destroy(pedestalMaterial);
            Destroy(createdPedestalTexture);
        }
        loadedCount = 0;
        LoadedPedestal = false;

        for (int i = 0; i < viewPointCache.Count; i++)
        {
            viewPointCache[i].DestroyTextures();
        }
        viewPointCache.Clear();

        for (int i = 0; i < createdVRFloorPlanMeshes.Count; i++)
        {
            if (createdVRFloorPlanMeshes[i] != null)
            {
                Destroy(createdVRFloorPlanMeshes[i].gameObject);
            }
        }
        createdVRFloorPlanMeshes.Clear();

        for (int i = 0; i < createdVRFloorPlanMaterials.Count; i++)
        {
            if (createdVRFloorPlanMaterials[i] != null)
            {
                createdVRFloorPlanMaterials[i].mainTexture = null;
                Destroy(createdVRFloorPlanMaterials[i]);
            }
        }
        createdVRFloorPlanMaterials.Clear();

        for (int i = 0; i < createdVRFloorPlanTextures.Count; i++)
        {
            Destroy(createdVRFloorPlanTextures[i]);
        }
        createdVRFloorPlanTextures.Clear();
    }

    /// <summary>
    /// Initializes the cube manager, i.e., creates cube and VRFloor Plan faces.
    /// </summary>
    public void Initialise(TourData tourData, string tourDataBaseURL)
    {
        float quadDimension = tourData.options.lengthOfSide / CubeEnvironmentManager.imagesPerSide;

        // The face total is 2 scenes * 6 sides * 1 * 1 = 12. It is kept as a float for the
        // percentage calculation.
        maxNumFaces = CubeEnvironmentManager.numScenes * CubeEnvironmentManager.numSides * CubeEnvironmentManager.imagesPerSide * CubeEnvironmentManager.imagesPerSide;

        // create the cube faces
        CreateCubeFaces(tourData.options.lengthOfSide, quadDimension);

        // create the vr floor plan cube faces
        CreateVRFloorPlanCubeFaces(tourData.options.lengthOfSide);

        // create pedestal
        if (!string.IsNullOrEmpty(tourData.property.pedestalImage))
        {
            string imageString = tourData.property.pedestalImage;
            string name = string.Empty;
            string[] split;

            string baseURL = string.Empty;
            if (imageString == "default")
            {
                baseURL = Application.streamingAssetsPath + "/Textures/Global/";
                name = "baseplate.png";
            }
            else
            {
                baseURL = tourDataBaseURL;
                name = imageString;
            }

            // The image name needs at least one dot. Only the first two parts are used, so
            // "baseplate.png" yields names such as "baseplate_off.png".
            split = name.Split('.');

            float pedestalScale = tourData.options.pedestalScale;

            float scale = 10f;

            float yOffset = tourData.options.pedestalHeight;

            // The height is scaled by the same factor of 10 as the scene. For example, a height of
            // 1.5 places the pedestal 15 units below the origin.
            yOffset = yOffset * scale;

            pedestal = Instantiate<MeshRenderer>(pedestalPrefab);
            pedestal.gameObject.layer = pedestalLayer.GetGameObjectLayer();
            pedestal.transform.localPosition = new Vector3(0f, -yOffset, 0f);
            pedestal.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
            // The 0.7 factor shrinks the pedestal's face relative to the configured scale, while
            // the depth keeps the plain scene scale.
            pedestal.transform.localScale = new Vector3(scale * pedestalScale * 0.7f, scale * pedestalScale * 0.7f, scale);
            // The transform is set before parenting. SetParent keeps world values by default, so
            // these values stay as set regardless of the parent's own transform.
            pedestal.transform.SetParent(pedestalRoot);
            pedestalMaterial = pedestal.material;
            pedestalMaterial.SetFloat("_Color", 0);
            pedestal.gameObject.SetActive(false);

            // The tags 0 to 8 choose which slot LoadedPedestalBytes fills. Tag 0 is the base image
            // and 1 to 8 are the state variants.
            WWWLoader.Inst.LoadBytes(baseURL + name, 0, LoadedPedestalBytes);

            string name_off_cap = split[0] + "_off." + split[1];
            string name_on_cap = split[0] + "_on." + split[1];
            string name_off_cap_hover = split[0] + "_off_hover." + split[1];
            string name_on_cap_hover = split[0] + "_on_hover." + split[1];
            string name_off_floor_cap_hover = split[0] + "_off_floor_hover." + split[1];
            string name_on_floor_cap_hover = split[0] + "_on_floor_hover." + split[1];
            string name_off_none_floor_cap_hover = split[0] + "_none_floor_hover." + split[1];
            string name_off_none = split[0] + "_none." + split[1];

            WWWLoader.Inst.LoadBytes(baseURL + name_off_cap , 1, LoadedPedestalBytes);
            WWWLoader.Inst.LoadBytes(baseURL + name_on_cap , 2, LoadedPedestalBytes);
            WWWLoader.Inst.LoadBytes(baseURL + name_off_cap_hover , 3, LoadedPedestalBytes);
            WWWLoader.Inst.LoadBytes(baseURL + name_on_cap_hover , 4, LoadedPedestalBytes);
            WWWLoader.Inst.LoadBytes(baseURL + name_off_floor_cap_hover , 5, LoadedPedestalBytes);
            WWWLoader.Inst.LoadBytes(baseURL + name_on_floor_cap_hover , 6, LoadedPedestalBytes);
            WWWLoader.Inst.LoadBytes(baseURL + name_off_none_floor_cap_hover , 7, LoadedPedestalBytes);
            WWWLoader.Inst.LoadBytes(baseURL + name_off_none , 8, LoadedPedestalBytes);
        }
        else
        {
            LoadedPedestal = true;
        }
    }

    /// <summary>
    /// Loaded Pedestal Bytes callback.
    /// </summary>
    /// <param name="bytes">The bytes of the file.</param>
    /// <param name="index">The index of the pedestal image.</param>
    private void LoadedPedestalBytes(byte[] bytes, int index)
    {
        if (!this)
        {
            return;
        }

        loadedCount += 1;
        // Counts arrivals from all 9 pedestal requests, whatever their index. The ninth arrival
        // marks the pedestal ready and requests an image refresh on the next Update.
        if (loadedCount == 9)
        {
            LoadedPedestal = true;
            updatePedestalImage = true;
            pedestalMaterial.SetFloat("_Color", 0);

            if (checkCacheComplete != null)
            {
                checkCacheComplete(loadVpd);
            }
        }

        switch (index)
        {
            case 0:
                // The 8x8 size is only a placeholder, because LoadImage resizes the texture to the
                // decoded image. Apply(false, true) uploads the texture and makes it non-readable.
                Texture2D texture = new Texture2D(8, 8, TextureFormat.RGB24, false);
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.LoadImage(bytes);
                texture.Apply(false, true);
                pedestalMaterial.mainTexture = texture;
                createdPedestalTexture = texture;
                createdPedestalTextureData = bytes;
                break;

            case 1:
                createdPedestalInfoOffTexture = bytes;
                break;

            case 2:
                createdPedestalInfoOnTexture = bytes;
                break;

            case 3:
                createdPedestalInfoOffHighlightTexture = bytes;
                break;

            case 4:
                createdPedestalInfoOnHighlightTexture = bytes;
                break;

            case 5:
                createdPedestalInfoOffHighlightFloorTexture = bytes;
                break;

            case 6:
                createdPedestalInfoOnHighlightFloorTexture = bytes;
                break;

            case 7:
                createdPedestalInfoNoneHighlightFloorTexture = bytes;
                break;

            case 8:
                createdPedestalInfoNoneTexture = bytes;
                break;
        }
    }

    /// <summary>
    /// Creates the cube faces for the 3D environment.
    /// </summary>
    private void CreateCubeFaces(float lengthOfSide, float quadDimension)
    {
        float scale = 10f;

        float lOS = lengthOfSide / 2;
        // mVal is the centre of the first tile along a side. With one image per side,
        // quadDimension equals lengthOfSide, so mVal is 0. For example, a side of 2 gives lOS = 1
        // * 10 = 10 and mVal = 0.
        float mVal = -(lengthOfSide / 2) + quadDimension / 2;

        lOS = lOS * scale;
        mVal = mVal * scale;
        quadDimension = quadDimension * scale;

        Vector3 vecPer = new Vector3(0f, 0f, 0f);
        Vector3 vecRight = new Vector3(0f, 0f, 0f);
        Vector3 vecPos = new Vector3(0f, 0f, 0f);
        Vector3 vecRot = new Vector3(0f, 0f, 0f);
        Vector3 scaleVec = new Vector3(scale * lengthOfSide, scale * lengthOfSide, scale * lengthOfSide);

        Transform currentRoot = stereoLeftSceneRoot;
        LayerMask layer = stereoLeftLayer;
        for (int i = 0; i < CubeEnvironmentManager.numScenes; i++)
        {
            switch (i)
            {
                case 0:
                    currentRoot = stereoLeftSceneRoot;
                    layer = stereoLeftLayer;
                    break;
                case 1:
                    currentRoot = stereoRightSceneRoot;
                    layer = stereoRightLayer;
                    break;
            }

            for (int j = 0; j < CubeEnvironmentManager.numSides; j++)
            {
                switch (j)
                {
                    // back
                    case 0:
                        vecPer = new Vector3(-lOS, mVal, mVal);
                        vecRight = new Vector3(0f, 0f, quadDimension);
                        vecPos = new Vector3(0f, quadDimension, 0f);
                        vecRot = new Vector3(0, -90f, 0f);
                        break;

                    // left
                    case 1:
                        vecPer = new Vector3(mVal, mVal, lOS);
                        vecRight = new Vector3(quadDimension, 0f, 0f);
                        vecPos = new Vector3(0f, quadDimension, 0f);
                        vecRot = new Vector3(0f, 0f, 0f);
                        break;

                    // front
                    case 2:
                        vecPer = new Vector3(lOS, mVal, -mVal);
                        vecRight = new Vector3(0f, 0f, -quadDimension);
                        vecPos = new Vector3(0f, quadDimension, 0f);
                        vecRot = new Vector3(0f, +90f, 0f);
                        break;

                    // right
                    case 3:
                        vecPer = new Vector3(-mVal, mVal, -lOS);
                        vecRight = new Vector3(-quadDimension, 0f, 0f);
                        vecPos = new Vector3(0f, quadDimension, 0f);
                        vecRot = new Vector3(0f, 180f, 0f);
                        break;

                    // top
                    case 4:
                        vecPer = new Vector3(mVal, lOS, -mVal);
                        vecRight = new Vector3(quadDimension, 0f, 0f);
                        vecPos = new Vector3(0f, 0f, -quadDimension);
                        vecRot = new Vector3(-90f, 0f, 0f);
                        break;

                    // bottom
                    case 5:
                        vecPer = new Vector3(mVal, -lOS, mVal);
                        vecRight = new Vector3(quadDimension, 0f, 0f);
                        vecPos = new Vector3(0f, 0f, quadDimension);
                        vecRot = new Vector3(90f, 0f, 0f);
                        break;

                    default:
                        break;
                }

                Vector3 position = vecPer;
                for (int j2 = 0; j2 < CubeEnvironmentManager.imagesPerSide; j2++)
                {
                    for (int j3 = 0; j3 < CubeEnvironmentManager.imagesPerSide; j3++)
                    {
                        // Tiles step along vecPos for rows and vecRight for columns. With one
                        // image per side only the j2 = j3 = 0 tile exists, placed at vecPer.
                        position = vecPer + (vecPos * j2) + (vecRight * j3);

                        MeshRenderer _3dMesh = Instantiate(cubeFacePrefab);

                        // add this to the list
                        createdMeshes.Add(_3dMesh);

                        cubeTransition.Add(false);
                        cubeTransitionTime.Add(0);
                        // Null placeholders keep every per-face list the same length and indexed
                        // by slot.
                        createdMeshMaterials.Add(null);
                        currentMaterial.Add(null);
                        createdVRSingleMeshMaterials.Add(Instantiate(vrSingleMaterial));
                        createdVRDualMeshMaterials.Add(Instantiate(vrDualMaterial));

                        // The LOD0 texture is shared by the single and dual materials as _MainTex.
                        // Filling it updates both without rebinding.
                        Texture2D tex = new Texture2D(8, 8, TextureFormat.RGB24, false);
                        tex.wrapMode = TextureWrapMode.Clamp;
                        createdLod0Textures.Add(tex);
                        createdVRSingleMeshMaterials[createdVRSingleMeshMaterials.Count - 1].SetTexture("_MainTex", tex);
                        createdVRDualMeshMaterials[createdVRDualMeshMaterials.Count - 1].SetTexture("_MainTex", tex);

                        // The LOD1 texture is the dual material's second image, blended in by _Weight.
                        Texture2D lod1Tex = new Texture2D(8, 8, TextureFormat.RGB24, false);
                        lod1Tex.wrapMode = TextureWrapMode.Clamp;
                        createdLod1Textures.Add(lod1Tex);
                        createdVRDualMeshMaterials[createdVRDualMeshMaterials.Count - 1].SetTexture("_BlendTex", lod1Tex);

                        _3dMesh.gameObject.layer = layer.GetGameObjectLayer();
                        _3dMesh.transform.localPosition = position;
                        _3dMesh.transform.localRotation = Quaternion.Euler(vecRot);
                        _3dMesh.transform.localScale = scaleVec;
                        // The object is parented after its transform is set, as with the pedestal,
                        // so the world placement is kept.
                        _3dMesh.transform.SetParent(currentRoot);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the cube faces for the 3D VR Floor Plan environment.
    /// </summary>
    private void CreateVRFloorPlanCubeFaces(float lengthOfSide)
    {
        float scale = 10f;

        float lOS = lengthOfSide / 2;

        lOS = lOS * scale;

        Vector3 position = new Vector3(0f, 0f, 0f);
        Vector3 rot = new Vector3(0f, 0f, 0f);
        Vector3 scaleVec = new Vector3(scale * lengthOfSide, scale * lengthOfSide, scale * lengthOfSide);

        Transform existingRoot = vrFloorPlanRoot;
        LayerMask layer = vrFloorPlanLayer;

        for (int j = 0; j < CubeEnvironmentManager.numSides; j++)
        {
            switch (j)
            {
                // back
                case 0:
                    position = new Vector3(-lOS, 0f, 0f);
                    rot = new Vector3(0, -90f, 0f);
                    break;

                // left
                case 1:
                    position = new Vector3(0f, 0f, lOS);
                    rot = new Vector3(0f, 0f, 0f);
                    break;

                // front
                case 2:
                    position = new Vector3(lOS, 0f, 0f);
                    rot = new Vector3(0f, +90f, 0f);
                    break;

                // right
                case 3:
                    position = new Vector3(0f, 0f, -lOS);
                    rot = new Vector3(0f, 180f, 0f);
                    break;

                // top
                case 4:
                    position = new Vector3(0f, lOS, 0f);
                    rot = new Vector3(-90f, 0f, 0f);
                    break;

                // bottom
                case 5:
                    position = new Vector3(0f, -lOS, 0f);
                    rot = new Vector3(90f, 0f, 0f);
                    break;

                default:
                    break;
            }

            MeshRenderer _3dMesh = Instantiate(cubeFacePrefab);

            // add this to the list
            createdVRFloorPlanMeshes.Add(_3dMesh);

            createdVRFloorPlanMaterials.Add(Instantiate(vrSingleMaterial));
            _3dMesh.material = createdVRFloorPlanMaterials[j];

            _3dMesh.gameObject.layer = layer.GetGameObjectLayer();
            _3dMesh.transform.localPosition = position;
            _3dMesh.transform.localRotation = Quaternion.Euler(rot);
            _3dMesh.transform.localScale = scaleVec;
            _3dMesh.transform.SetParent(existingRoot);
        }

        string vrFloorPlanPath = Application.streamingAssetsPath + "/Textures/Global/VRFloorPlanImage.png";

        WWWLoader.Inst.LoadBytes(vrFloorPlanPath, LoadedVRFloorPlanBytes);
    }

    /// <summary>
    /// Loaded VR Floor Plan Bytes callback.
    /// </summary>
    /// <param name="bytes">The bytes of the file.</param>
    private void LoadedVRFloorPlanBytes(byte[] bytes)
    {
        if (!this)
        {
            return;
        }

        // Bytes that come after a Reset find no materials until the next Initialise.
        for (int i = 0; i < createdVRFloorPlanMaterials.Count; i++)
        {
            // Each side gets its own texture decoded from the same bytes.
            Texture2D texture = new Texture2D(8, 8);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.LoadImage(bytes);
            createdVRFloorPlanMaterials[i].SetTexture("_MainTex", texture);
            createdVRFloorPlanTextures.Add(texture);
        }
    }

    /// <summary>
    /// Clears any temporary settings including outstanding loads and data switches.
    /// </summary>
    public void ClearTempSettings()
    {
        // Stops face fades until Replace sets stopTransition back to false. Cleared loads and
        // switches mean late results for the old viewpoint are ignored.
        stopTransition = true;
        dataSwitch.Clear();
        if (outstandingLoads.Count > 0)
        {
            outstandingLoads.Clear();
        }
        replaced = false;
        TempLoadedEnvironment = false;
        tempLoadedFaces = 0;
    }

    /// <summary>
    /// Loads a new environment.
    /// </summary>
    public void Load(string persistantViewPointBaseURL, ViewPointData vpd, List<FloorPlanData> fpd, Action<ViewPointData> checkCacheComplete)
    {
        this.checkCacheComplete = checkCacheComplete;
        loadVpd = vpd;

        stopTransition = true;
        dataSwitch.Clear();
        if (outstandingLoads.Count > 0)
        {
            outstandingLoads.Clear();
        }
        // Waits for the cleared loads would take the downloads that new waits are for.
        downloadWait.Clear();
        replaced = false;
        TempLoadedEnvironment = false;
        tempLoadedFaces = 0;

        // remove unnecessary viewpoints from the cache, e.g., LOD1 viewpoints
        // first return a list of LOD1 ids
        List<LoadIds> loadIds = RemoveFromCache(fpd, vpd);
        // A cached copy of the target, whole or partly loaded, is dropped, so its LOD0 is loaded
        // again through LoadLOD0 and counted for the loading percentage.
        int index = GetCacheId(vpd.fpv_id.ToString());
        if (index != -1)
        {
            RemoveFromCache(index);
        }

        // start with level of detail 0 first
        index = LoadLOD0(persistantViewPointBaseURL, vpd.fpv_id.ToString(), vpd.fpv_mode);

        // then the first level of detail of the neighbours
        LoadCache(persistantViewPointBaseURL, loadIds, vpd.fpv_mode);
    }

    /// <summary>
    /// After LOD0 has been loaded replace the main loaded arrays with the textures from LOD0
    /// </summary>
    /// <param name="persistantViewPointBaseURL">the base URL (found in new data structure on tour load)</param>
    /// <param name="vpd">ViewPointData</param>
    /// <param name="checkLoadComplete">Callback when check load is complete.</param>
    /// <param name="onLoadComplete">Callback when load is complete.</param>
    public void Replace(string persistantViewPointBaseURL, ViewPointData vpd, Action<Action> checkLoadComplete, Action onLoadComplete)
    {
        // The pedestal exists only if Initialise found a pedestal image.
        if (pedestal != null && !pedestal.gameObject.activeSelf)
        {
            pedestal.gameObject.SetActive(true);
        }

        perViewBase = persistantViewPointBaseURL;
        stereoLeftSceneRoot.gameObject.SetActive(true);
        stereoRightSceneRoot.gameObject.SetActive(true);
        vrFloorPlanRoot.gameObject.SetActive(false);
        floorPlanManager.SetInteract3D(false);
        interact3D = true;

        stopTransition = false;

        LoadedEnvironment = false;
        // Starts from the faces already counted during Load. A full cached LOD0 then overrides
        // this to 12.
        loadedFaces = tempLoadedFaces;
        currentViewPoint = vpd.fpv_id.ToString();
        currentViewPointMode = vpd.fpv_mode;
        int index = ViewPointDataCached(vpd.fpv_id.ToString());
        if (index != -1)
        {
            // When LOD0 is cached, its textures go straight onto the faces and the view counts as
            // fully loaded before the completion check.
            CopyLod0Cache(index);
            LoadedEnvironment = true;
            loadedFaces = 12;
            replaced = true;
        }
        checkLoadComplete(onLoadComplete);
    }

    /// <summary>
    /// Do the fade on the materials.
    /// </summary>
    /// <param name="fadeValue">The fade value from 0 to 1.</param>
    public void DoFade(float fadeValue)
    {
        for (int j = 0; j < createdMeshMaterials.Count; j++)
        {
            if (createdMeshMaterials[j] != null)
            {
                createdMeshMaterials[j].SetFloat("_Color", fadeValue);
            }
        }

        for (int j = 0; j < createdVRDualMeshMaterials.Count; j++)
        {
            if (createdVRDualMeshMaterials[j] != null)
            {
                createdVRDualMeshMaterials[j].SetFloat("_Color", fadeValue);
            }
        }

        for (int j = 0; j < createdVRSingleMeshMaterials.Count; j++)
        {
            if (createdVRSingleMeshMaterials[j] != null)
            {
                createdVRSingleMeshMaterials[j].SetFloat("_Color", fadeValue);
            }
        }

        if (pedestalMaterial)
        {
            pedestalMaterial.SetFloat("_Color", fadeValue);
        }

        for (int j = 0; j < createdVRFloorPlanMaterials.Count; j++)
        {
            if (createdVRFloorPlanMaterials[j] != null)
            {
                createdVRFloorPlanMaterials[j].SetFloat("_Color", fadeValue);
            }
        }
    }

    /// <summary>
    /// Sets the root scales. Used to flip the scene before starting 3D sound.
    /// </summary>
    /// <param name="scale">the scale, -1 or +1</param>
    public void SetRootScales(float scale)
    {
        // An x scale of -1 mirrors both eye scenes horizontally, and +1 restores them.
        Vector3 newScale = new Vector3(scale, 1, 1);
        stereoLeftSceneRoot.localScale = newScale;
        stereoRightSceneRoot.localScale = newScale;
    }

    /// <summary>
    /// Callback for a new download
    /// </summary>
    /// <param name="bytes">the bytes for the image</param>
    /// <param name="viewpointId">the id of the viewpoint</param>
    /// <param name="lod">the level of detail</param>
    /// <param name="face">the face of the cube</param>
    /// <param name="eye">the stereoscopic eye</param>
    public void Downloaded(byte[] bytes, string viewpointId, int lod, int face, int eye)
    {
        // loop through the downloads and check if any were waiting for this image
        int index = -1;
        int cacheId = -1;
        bool lod0Load = false;
        bool lod1Load = false;
        for (int i = 0; i < downloadWait.Count; i++)
        {
            // Only the first matching wait entry is consumed. Its id then decides whether the
            // bytes are still wanted.
            if (downloadWait[i].viewPointId == viewpointId && downloadWait[i].lod == lod && downloadWait[i].face == face && downloadWait[i].eye == eye)
            {
                index = downloadWait[i].id;
                lod0Load = downloadWait[i].lod0Load;
                lod1Load = downloadWait[i].lod1Load;
                downloadWait.RemoveAt(i);
                break;
            }
        }

        if (index != -1)
        {
            // check if valid, i.e. not loading old stuff
            if (ValidRequest(index))
            {
                // get the right cache
                cacheId = GetCacheId(viewpointId);
                TextureCache tc = new TextureCache();
                tc.faceId = face;
                // Raw bytes are kept in the cache for every face, as UpdateDataSwitch keeps them.
                // LOD1 bytes arriving here are also applied directly when the viewpoint is live.
                tc.textureData = bytes;
                tc.eye = eye;
                viewPointCache[cacheId].lods[lod].textures.Add(tc);
                if (lod0Load)
                {
                    // The counter is updated under loadedFacesLock, the same lock UpdateDataSwitch
                    // takes.
                    lock(loadedFacesLock)
                    {
                        tempLoadedFaces++;
                    }
                    int percentage = (int)((tempLoadedFaces / maxNumFaces) * 100f);
                    ViewerMenu.SetLoadingText(string.Format("{0}%", percentage));
                    if (tempLoadedFaces == maxNumFaces)
                    {
                        TempLoadedEnvironment = true;
                        checkCacheComplete(loadVpd);
                    }
                }
                else if (lod1Load)
                {
                    // check if we need to do replacement as well as tight case of replacement before TempLoadedEnvironment
                    if (replaced && !stopTransition)
                    {
                        // Same face-plus-eye slot mapping as the cache copy, for example face 5 of
                        // eye 1 is slot 11.
                        int textureId = face + (eye * numSides);

                        // reset these values
                        cubeTransition[textureId] = false;
                        createdMeshes[textureId].material = createdVRDualMeshMaterials[textureId];

                        createdLod1Textures[textureId].LoadImage(bytes);
                        createdVRDualMeshMaterials[textureId].SetFloat("_Color", createdVRDualMeshMaterials[textureId].GetFloat("_Color"));
                        createdVRDualMeshMaterials[textureId].SetFloat("_Weight", 0);
                        StartFaceTransition(textureId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Performs the data switching per update frame.
    /// </summary>
    private void UpdateDataSwitch()
    {
        // An entry is taken only when the delay counter is zero. A positive doDataSwitch skips
        // that many frames first.
        if (doDataSwitch == 0)
        {
            if (dataSwitch.Count > 0)
            {
                doDataSwitch = 0;
                DataSwitch ds = dataSwitch[0];
                dataSwitch.RemoveAt(0);
                TextureCache tc = new TextureCache();
                tc.faceId = ds.face;
                tc.textureData = ds.data;
                tc.eye = ds.eye;
                // cachedIndex was captured when the request was issued, so it relies on the cache
                // list not having been reordered since.
                viewPointCache[ds.cachedIndex].lods[ds.lod].textures.Add(tc);

                // Only the main viewpoint's LOD0 faces count toward the loading percentage and the
                // TempLoadedEnvironment flag. Neighbour caching does not.
                if (ds.lod0Load)
                {
                    lock (loadedFacesLock)
                    {
                        tempLoadedFaces++;
                    }
                    // maxNumFaces is a float, so the division is not truncated. For example, 3 of
                    // 12 faces gives (3 / 12) * 100 = 25%.
                    int percentage = (int)((tempLoadedFaces / maxNumFaces) * 100f);
                    ViewerMenu.SetLoadingText(string.Format("{0}%", percentage));
                    // Comparing the int counter with the float total is exact at these small
                    // values. The callback fires once, when the twelfth face arrives.
                    if (tempLoadedFaces == maxNumFaces)
                    {
                        TempLoadedEnvironment = true;
                        checkCacheComplete(loadVpd);
                    }
                }
                else if (ds.lod1Load)
                {
                    // check if we need to do replacement as well as tight case of replacement before TempLoadedEnvironment
                    if (replaced && !stopTransition)
                    {
                        int textureId = ds.face + (ds.eye * numSides);

                        // reset these values
                        cubeTransition[textureId] = false;
                        createdMeshes[textureId].material = createdVRDualMeshMaterials[textureId];

                        createdLod1Textures[textureId].LoadImage(ds.data);
                        createdVRDualMeshMaterials[textureId].SetFloat("_Color", createdVRDualMeshMaterials[textureId].GetFloat("_Color"));
                        createdVRDualMeshMaterials[textureId].SetFloat("_Weight", 0);
                        StartFaceTransition(textureId);
                    }
                }
            }
        }
        else
        {
            doDataSwitch--;
        }
    }

    /// <summary>
    /// Gets the ViewPoint cache ID for a given viewpoint id
    /// </summary>
    /// <param name="viewpointId">the id to find</param>
    /// <returns>the cache id</returns>
    private int GetCacheId(string viewpointId)
    {
        int cacheId = -1;
        for (int i = 0; i < viewPointCache.Count; i++)
        {
            if (viewPointCache[i].id == viewpointId)
            {
                return i;
            }
        }
        return cacheId;
    }

    /// <summary>
    /// Shows the VR floor plan enviroment.
    /// </summary>
    /// <param name="showVRFloorPlan">True to show the VR floor plan environment, false otherwise.</param>
    public void ShowVRFloorPlan(bool showVRFloorPlan, Action<Action> checkLoadComplete, Action onLoadComplete)
    {
        if (showVRFloorPlan)
        {
            stereoLeftSceneRoot.gameObject.SetActive(false);
            stereoRightSceneRoot.gameObject.SetActive(false);
            vrFloorPlanRoot.gameObject.SetActive(true);
            floorPlanManager.SetInteract3D(true);
            interact3D = false;
        }
        else
        {
            stereoLeftSceneRoot.gameObject.SetActive(true);
            stereoRightSceneRoot.gameObject.SetActive(true);
            vrFloorPlanRoot.gameObject.SetActive(false);
            floorPlanManager.SetInteract3D(false);
            interact3D = true;
        }
        updatePedestalImage = true;
        checkLoadComplete(onLoadComplete);
    }

    /// <summary>
    /// Hides the VR floor plan enviroment.
    /// </summary>
    public void HideVRFloorPlanEnvironment()
    {
        vrFloorPlanRoot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the caching of LOD for the second level of detail, only if the environment is loaded.
    /// </summary>
    public void StartLod1Load()
    {
        // check if the level of detail 0 has been loaded fine
        int index = ViewPointDataCached(currentViewPoint);
        // LOD1 is started only after the current viewpoint has a complete LOD0 in the cache.
        if (index != -1)
        {
            if (RequireLOD1(index))
            {
                // we need to do lod1
                LoadLOD1(perViewBase, index, currentViewPoint, currentViewPointMode);
            }
            else
            {
                // we already have the lod1 version cached so start the cache
                StartLod1Cache(index);
            }
        }
    }

    /// <summary>
    /// Sets the cam used for collision calculation.
    /// </summary>
    /// <param name="cam">The camera to use.</param>
    public void SetCam(Camera cam)
    {
        this.cam = cam;
    }

    /// <summary>
    /// Checks whether we are looking at the pedestal in VR.
    /// </summary>
    /// <param name="cameraPosition">current camera position of VR view</param>
    /// <param name="cameraDirection">current camera direction of VR view</param>
    public void CheckPedestal3D(Vector3 cameraPosition, Vector3 cameraDirection)
    {
        if (interact3D)
        {
            RaycastHit hit;
            // Casts 100 units against the wide look-at area first, to show the reticle. Then it
            // tests the smaller floor plan spot, which starts the dwell timer.
            if (Physics.Raycast(cameraPosition, cameraDirection, out hit, 100f, lookAtFloorPlanLayer))
            {
                showReticle = true;
                if (Physics.Raycast(cameraPosition, cameraDirection, out hit, 100f, floorPlanLayer))
                {
                    highlightInfo = false;
                    if (!highlightFloorPlan)
                    {
                        highlightFloorPlan = true;
                        currentFloorPlanTime = floorPlanActivationTime;
                        updatePedestalImage = true;
                    }
                }
                else
                {
                    if (highlightFloorPlan)
                    {
                        highlightFloorPlan = false;
                        updatePedestalImage = true;
                    }
                }
            }
            else if (checkInfo)
            {
                if (metaDataManager.hasInfo)
                {
                    if (Physics.Raycast(cameraPosition, cameraDirection, out hit, 100f, lookAtMetaDataLayer))
                    {
                        showReticle = true;
                        if (Physics.Raycast(cameraPosition, cameraDirection, out hit, 100f, metaDataSpotLayer))
                        {
                            if (!highlightInfo)
                            {
                                highlightInfo = true;
                                currentInfoTime = infoActivationTime;
                                updatePedestalImage = true;
                            }
                        }
                    }
                    else
                    {
                        showReticle = false;
                        if (highlightFloorPlan)
                        {
                            highlightFloorPlan = false;
                            updatePedestalImage = true;
                        }
                        else if (highlightInfo)
                        {
                            highlightInfo = false;
                            updatePedestalImage = true;
                        }
                    }
                }
                else
                {
                    showReticle = false;
                    if (highlightFloorPlan)
                    {
                        highlightFloorPlan = false;
                        updatePedestalImage = true;
                    }
                    else
                    {
                        highlightInfo = false;
                        updatePedestalImage = true;
                    }
                }
            }
            else
            {
                showReticle = false;
                if (highlightFloorPlan)
                {
                    highlightFloorPlan = false;
                    updatePedestalImage = true;
                }
                else
                {
                    highlightInfo = false;
                    updatePedestalImage = true;
                }
            }
        }
    }

    /// <summary>
    /// Checks whether we are looking and clicking at the pedestal in basic view.
    /// </summary>
    private void CheckCollision()
    {
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            // cam must be set through SetCam before clicks are checked.
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 100f, metaDataSpotLayer))
            {
                highlightInfo = false;
                // A click on the info spot flips showInfo and refreshes the metadata once per
                // press.
                showInfo = !showInfo;
                updatePedestalImage = true;
                metaDataManager.UpdateMetaData();
            }
        }
        else
        {
            RaycastHit hit;
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 100f, metaDataSpotLayer))
            {
                if (!highlightInfo)
                {
                    highlightInfo = true;
                    updatePedestalImage = true;
                }
            } 
            else
            {
                if (highlightInfo)
                {
                    highlightInfo = false;
                    updatePedestalImage = true;
                }
            }
        }
    }

    /// <summary>
    /// Updates the pedestal image.
    /// </summary>
    private void UpdatePedestalImage()
    {
        if (updatePedestalImage && createdPedestalTexture != null)
        {
            updatePedestalImage = false;

            // Image priority runs as follows: floor plan view, floor plan highlight (info on,
            // none, off), info highlight (on, off), and then the plain states.
            if (vrFloorPlanRoot.gameObject.activeInHierarchy)
            {
                createdPedestalTexture.LoadImage(createdPedestalTextureData);
            }
            else if (highlightFloorPlan && showInfo)
            {
                createdPedestalTexture.LoadImage(createdPedestalInfoOnHighlightFloorTexture);
            }
            else if (highlightFloorPlan && noInfo)
            {
                createdPedestalTexture.LoadImage(createdPedestalInfoNoneHighlightFloorTexture);
            }
            else if (highlightFloorPlan)
            {
                createdPedestalTexture.LoadImage(createdPedestalInfoOffHighlightFloorTexture);
            }
            else if (highlightInfo && showInfo)
            {
                createdPedestalTexture.LoadImage(createdPedestalInfoOnHighlightTexture);
            }
            else if (highlightInfo)
            {
                createdPedestalTexture.LoadImage(createdPedestalInfoOffHighlightTexture);
            }
            else if (showInfo)
            {
                createdPedestalTexture.LoadImage(createdPedestalInfoOnTexture);
            }
            else if (noInfo)
            {
                createdPedestalTexture.LoadImage(createdPedestalInfoNoneTexture);
            }
            else
            {
                createdPedestalTexture.LoadImage(createdPedestalInfoOffTexture);
            }
        }
    }

    /// <summary>
    /// Updates the look at logic in VR for when we are looking at the pedestal.
    /// </summary>
    private void UpdateLookAt()
    {
        // The fill resets each frame and only rises while a highlight is held. For example, 0.5 s
        // left of 1.5 s gives 1 - 0.5 / 1.5 ≈ 0.67.
        currentFill = 0;
        if (highlightFloorPlan)
        {
            currentFloorPlanTime -= Time.deltaTime;
            if (currentFloorPlanTime <= 0)
            {
                currentFill = 1f;
                highlightFloorPlan = false;
                updatePedestalImage = true;
                showReticle = false;
                // Interaction is switched off before the floor plan spot loads, so the gaze cannot
                // trigger it again.
                interact3D = false;
                viewerManager.SetVRFloorPlanOrientation();
                navigation.LoadFeatureSpot("floorplan", "False");
            }
            else
            {
                currentFill = 1f - currentFloorPlanTime / floorPlanActivationTime;
            }
        }
        else if (highlightInfo)
        {
            currentInfoTime -= Time.deltaTime;
            if (currentInfoTime <= 0)
            {
                currentFill = 1f;
                highlightInfo = false;
                showInfo = !showInfo;
                updatePedestalImage = true;
                showReticle = false;
                metaDataManager.UpdateMetaData();
                // After an info toggle, checkInfo stays false for activateInfoTime (3 s), so a
                // steady gaze cannot toggle the info back immediately.
                checkInfo = false;
                currentActivateInfoTime = activateInfoTime;
            }
            else
            {
                currentFill = 1f - currentInfoTime / infoActivationTime;
            }
        }
        else 
        {
            if (!checkInfo)
            {
                currentActivateInfoTime -= Time.deltaTime;
                if (currentActivateInfoTime <= 0)
                {
                    checkInfo = true;
                }
            }
        }
    }

    /// <summary>
    /// Sets whether to show or hide the info.
    /// </summary>
    /// <param name="showInfo">Whether to show the info (true=show, false=hide).</param>
    public void ShowInfo(bool showInfo)
    {
        // The pedestal image is refreshed only on a real change.
        if (this.showInfo != showInfo)
        {
            this.showInfo = showInfo;
            updatePedestalImage = true;
        }
    }

    /// <summary>
    /// Sets whether to show or hide no info.
    /// </summary>
    /// <param name="noInfo">Whether to show no info (true=show, false=hide).</param>
    public void NoInfo(bool noInfo)
    {
        if (this.noInfo != noInfo)
        {
            this.noInfo = noInfo;
            updatePedestalImage = true;
        }
    }
    #endregion
}
