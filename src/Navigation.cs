/*
 * Runs a tour: fetches tourData.json from the tour's base URL, hands the parsed data to each
 * manager, finds the starting viewpoint and loads it. A move has two stages. CacheViewPoint has
 * the environment and feature-spot managers load into temporary state, and once
 * CheckViewPointCached finds all of them ready, a Transition runs whose mid-point swaps the scene
 * in and sets the camera yaw. Hotspot actions arrive through LoadFeatureSpot. Viewpoint and yaw
 * overrides from the menu or a tour URL wait in fields until the next load uses and clears them.
 */
using Assets.Scripts.DataFileTypes;
using UnityEngine;

public class Navigation : MonoBehaviour {
    [SerializeField]
    private string tourURLHeader = "http://192.168.2.125:8080/";

    [SerializeField]
    private DownloadManager downloadManager;

    [SerializeField]
    private CubeEnvironmentManager cubeEnvironmentManager;

    [SerializeField]
    private FeatureSpotManager featureSpotManager;

    [SerializeField]
    private MetaDataManager metaDataManager;

    [SerializeField]
    private TransitionManager transitionManager;

    [SerializeField]
    private FloorPlanManager floorPlanManager;

    [SerializeField]
    private ViewerManager viewerManager;

    [SerializeField]
    private WaterMarkManager waterMarkManager;

    public TourData tourData;

    /// <summary>
    /// Local cache folder; after a tour loads it becomes Cache/&lt;vp_hash&gt;/ under the
    /// persistent data path, so each tour caches separately.
    /// </summary>
    private string persistantDataLocation = string.Empty;
    private static Navigation _inst = null;

    /// <summary>
    /// The viewpoint last handed to a transition; RemoteConnectionManager reads it to notice moves.
    /// </summary>
    internal ViewPointData currentViewPoint;

    /// <summary>
    /// True until the first transition completes, so the startup steps in TransitionCompleted run
    /// once.
    /// </summary>
    private bool startup = true;

    private string currentTourBase;

    /// <summary>
    /// One-shot overrides from the menu or a tour URL; each is cleared once a load has used it.
    /// </summary>
    private string currentOverrideViewPoint;
    private string currentOverrideYaw;

    /// <summary>
    /// Tracks whether the VR floor plan is up. ShowFloorPlan sets it, any move clears it, and
    /// RemoteConnectionManager polls it.
    /// </summary>
    internal bool showVRFloorPlan;

    public static Navigation Inst {
        get {
            return _inst;
        }
    }

    private void Awake() {
        persistantDataLocation = Application.persistentDataPath;        
    }

    // Use this for initialization
    void Start () {
        // Inst is set in Start, so any component reading Navigation.Inst earlier sees null.
        _inst = this;

        if (MenuLauncher.Inst.launchedFromMenu) {
            tourURLHeader = MenuLauncher.Inst.baseURI;
            currentOverrideViewPoint = MenuLauncher.Inst.startViewPoint;
            currentOverrideYaw = MenuLauncher.Inst.startYaw;
            
            ViewerMenu.ShowBackground(true);
            if (MenuLauncher.Inst.in2D) {
                viewerManager.Set2D();
            } else {
                viewerManager.Set3D();
                viewerManager.EnableVRMode(false);
            }
        } else {
            viewerManager.Set2D();
        }

        // Read on both launch paths, so a MenuLauncher instance must exist.
        viewerManager.SetAgentURL(MenuLauncher.Inst.baseURI);

        LoadTourData();
    }
	
	// Update is called once per frame
	void Update () {

    }

    private void LoadTourData() {
        string url = tourURLHeader + "tourData.json";
        // The result may arrive after this component is destroyed, which LoadedTourData checks
        // for.
        WWWLoader.Inst.LoadString(url, (t) => {
            LoadedTourData(t);
        });
    }

    public void LoadedTourData(string tourData) {
        // Unity's bool test on a destroyed component is false, so a late download result is
        // dropped.
        if (!this) {
            return;
        }

        if (!string.IsNullOrEmpty(tourData)) {
            this.tourData = JsonUtility.FromJson<TourData>(tourData);

            persistantDataLocation = Application.persistentDataPath + "/Cache/" + this.tourData.property.vp_hash + "/";

            // Messages to the remote viewer stay off while loading; TransitionCompleted turns them
            // on if the tour asks.
            viewerManager.SendMessages(false);

            // Defaults must be filled in before the managers read the options.
            SetDefaultOptions();
            downloadManager.Initialise(this.tourData, tourURLHeader);
            cubeEnvironmentManager.Initialise(this.tourData, tourURLHeader);
            featureSpotManager.Initialise(this.tourData);
            metaDataManager.Initialise(this.tourData);
            waterMarkManager.Initialise(this.tourData, tourURLHeader);
            floorPlanManager.Initialise(this.tourData, tourURLHeader, persistantDataLocation);

            string startingViewPoint = this.tourData.property.startingViewPoint;
            // A menu or URL override wins over the tour's own start, once.
            if (!string.IsNullOrEmpty(currentOverrideViewPoint)) {
                startingViewPoint = currentOverrideViewPoint;
                currentOverrideViewPoint = string.Empty;
            }

            // Searches every floor plan for a viewpoint whose id as a string equals the start id.
            // If none matches, a fresh ViewPointData is loaded instead.
            bool found = false;
            ViewPointData currentViewPoint = new ViewPointData();
            foreach (var floorPlan in this.tourData.floorplans) {
                foreach (var viewPoint in floorPlan.viewpoints) {
                    if (viewPoint.fpv_id.ToString() == startingViewPoint) {
                        currentViewPoint = viewPoint;
                        found = true;
                        break;
                    }
                }
                if (found) {
                    break;
                }
            }

            CacheViewPoint(currentViewPoint);
        } else {
            TourLoadingError();
        }
    }

    private void SetDefaultOptions() {
        // An empty appLaunchPosition is taken to mean the options are absent, and every option
        // listed is then set, overwriting any value already there.
        if (string.IsNullOrEmpty(tourData.options.appLaunchPosition)) {
            tourData.options.lengthOfSide = 3.06f;
            tourData.options.featureSize = 0.5f;
            tourData.options.featureDistance = 50;
            tourData.options.floorSize = 80f;
            tourData.options.floorIconSize = 0.1f;
            tourData.options.pedestalHeight = 1.53f;
            tourData.options.pedestalScale = 1.2f;
            tourData.options.waterMarkPosition = "TopLeft";
            tourData.options.floorPlanPosition = "BottomLeft";
            tourData.options.appLaunchPosition = "BottomRight";
            tourData.options.appLaunchData = "viewer://launch";
            tourData.options.guiScale = 0.35f;
            tourData.options.guiBorderHeight = 10f;
            tourData.options.guiBorderWidth = 10f;
            tourData.options.highPitch = 35f;
            tourData.options.lowPitch = -35f;
            tourData.options.cacheStorageTime = 28;
        }
    }

    /// <summary>
    /// Same as the one-argument form, but also stores a yaw that LoadScene applies and clears.
    /// </summary>
    private void CacheViewPoint(ViewPointData vpd, string yaw) {
        currentOverrideYaw = yaw;

        cubeEnvironmentManager.ClearTempSettings();
        featureSpotManager.ClearTempSettings();
        // Both loads report through CheckViewPointCached, and the move goes ahead on a callback
        // that finds all three temporary flags set.
        cubeEnvironmentManager.Load(persistantDataLocation + "viewpoints/", vpd, tourData.floorplans, (a) => { CheckViewPointCached(a); });
        featureSpotManager.Load(persistantDataLocation, vpd, vpd.flipX, (a) => { CheckViewPointCached(a); });
    }

    private void CacheViewPoint(ViewPointData vpd) {
        cubeEnvironmentManager.ClearTempSettings();
        featureSpotManager.ClearTempSettings();
        cubeEnvironmentManager.Load(persistantDataLocation + "viewpoints/", vpd, tourData.floorplans, (a)=> {CheckViewPointCached(a); });
        featureSpotManager.Load(persistantDataLocation, vpd, vpd.flipX, (a) => {CheckViewPointCached(a); });
    }

    private void CheckViewPointCached(ViewPointData vpd) {
        if (cubeEnvironmentManager.TempLoadedEnvironment && cubeEnvironmentManager.LoadedPedestal &&
            featureSpotManager.TempLoadedFeatureSpots) {
            
            LoadViewPoint(vpd);
        }
    }

    private void LoadViewPoint(ViewPointData viewPoint) {
        currentViewPoint = viewPoint;

        // LoadScene runs at the mid-point and hands the check and completion callbacks to the
        // managers. LoadSceneComplete finishes only when both managers report loaded.
        var transition = new Transition();
        transition.onBeginTransition = OnBegin;
        transition.onMidTransition = LoadScene;
        transition.checkMidTransitionDone = LoadSceneComplete;
        transition.onMidTransitionDone = SceneLoaded;
        transition.onTransitionDone = TransitionCompleted;

        transitionManager.DoTransition(transition);
    }

    private void OnBegin() {

    }

    private void LoadScene(System.Action<System.Action> checkLoadComplete, System.Action onLoadComplete) {
        cubeEnvironmentManager.Replace(persistantDataLocation + "viewpoints/" + currentViewPoint.fpv_id, currentViewPoint, checkLoadComplete, onLoadComplete);
        featureSpotManager.Replace(currentViewPoint.flipX, checkLoadComplete, onLoadComplete);
        featureSpotManager.ShowNormalIcons();
        floorPlanManager.Load(currentViewPoint);
        metaDataManager.Load(currentViewPoint);

        // fpv_o is a fraction of a turn mapped onto degrees from -180: 0.25 gives -90 and 0.75
        // gives 90.
        float yawY = -180f + (currentViewPoint.fpv_o * 360f);
        // yawBase keeps the viewpoint's own yaw even when an override replaces yawY.
        float yawBase = yawY;

        if (!string.IsNullOrEmpty(currentOverrideYaw)) {
            // Read as links write it, whatever the device's locale; a yaw that does not read keeps
            // the viewpoint's own.
            float overrideYaw;
            if (float.TryParse(currentOverrideYaw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out overrideYaw)) {
                yawY = overrideYaw;
            }
            currentOverrideYaw = string.Empty;
        }

        // A mirrored viewpoint sets the root scale to -1 and negates both yaws to match.
        if (currentViewPoint.flipX) {
            cubeEnvironmentManager.SetRootScales(-1f);
            viewerManager.SetCameraYaw(-yawY, -yawBase);
        } else {
            cubeEnvironmentManager.SetRootScales(1f);
            viewerManager.SetCameraYaw(yawY, yawBase);
        }
    }

    private void LoadSceneComplete(System.Action onLoadComplete) {
        // Calls onLoadComplete only once both the feature spots and the environment have finished
        // replacing; otherwise it does nothing.
        if (featureSpotManager.LoadedFeatureSpots  && cubeEnvironmentManager.LoadedEnvironment) {
            onLoadComplete();
        }
    }

    private void SceneLoaded() {
       
    }

    private void TransitionCompleted() {
        // Runs once: hides the menu background, enables VR, reports success, turns on remote
        // updates if the tour asks, and connects to a remote when a code was entered.
        if (startup) {
            startup = false;
            ViewerMenu.ShowBackground(false);
            viewerManager.EnableVRMode(true);
            TourLoadingSuccess();
            viewerManager.SendMessages(tourData.sendUpdates);

            // The older menu (ViewerMenu1) has no ViewerMenu and no connect code.
            if (ViewerMenu.Inst != null && ViewerMenu.Inst.RemoteConnectCode != null && ViewerMenu.Inst.RemoteConnectCode.Length > 0) {
                viewerManager.ConnectToRemote(ViewerMenu.Inst.RemoteConnectCode);
            }
        }
    }

    // Calls from UI
    public void LoadFeatureSpot(string type, string data) {
        // For "move", data is a viewpoint id; the caption is hidden and the floor plan flag
        // cleared. An id that matches nothing loads a fresh ViewPointData.
        if (type == "move") {
            showVRFloorPlan = false;
            metaDataManager.HideMetaData();
            ViewPointData viewPoint = new ViewPointData();
            bool found = false;
            foreach (var floorPlan in this.tourData.floorplans) {
                foreach (var candidate in floorPlan.viewpoints) {
                    if (candidate.fpv_id.ToString() == data) {
                        viewPoint = candidate;
                        found = true;
                        break;
                    }
                }
                if (found) {
                    break;
                }
            }

            CacheViewPoint(viewPoint);
        } else if (type == "moveandyaw") {
            showVRFloorPlan = false;
            string[] split = data.Split(',');
            metaDataManager.HideMetaData();
            ViewPointData viewPoint = new ViewPointData();
            bool found = false;
            foreach (var floorPlan in this.tourData.floorplans) {
                foreach (var candidate in floorPlan.viewpoints) {
                    if (candidate.fpv_id.ToString() == split[0]) {
                        viewPoint = candidate;
                        found = true;
                        break;
                    }
                }
                if (found) {
                    break;
                }
            }

            CacheViewPoint(viewPoint, split[1]);
        } else if (type == "URL") {
            showVRFloorPlan = false;
            string baseUrl = string.Empty;
            string viewPoint = string.Empty;
            string yaw = string.Empty;
            string[] splitPath = data.Split('?');
            baseUrl = splitPath[0];
            int index = baseUrl.LastIndexOf('/');
            baseUrl = baseUrl.Substring(0, index + 1);
            if (splitPath.Length == 2) {
                string[] args = splitPath[1].Split('&');
                for (int i = 0; i < args.Length; i++) {
                    var nameValue = args[i].Split('=');
                    if (nameValue.Length == 2) {
                        if (nameValue[0] == "startViewPoint") {
                            viewPoint = nameValue[1];
                        } else if (nameValue[0] == "startYaw") {
                            yaw = nameValue[1];
                        }
                    }
                }
            }

            LoadTour(baseUrl, viewPoint, yaw);
        } else if (type == "floorplan") {
            // Only the text False opens the floor plan; any other value closes it.
            if (data == "False") {
                ShowFloorPlan(true);
            } else {
                ShowFloorPlan(false);
            }

        }
    }

    /// <summary>
    /// Runs the floor plan switch inside a transition; the mid-point overload below does the
    /// switching.
    /// </summary>
    private void ShowFloorPlan(bool showVRFloorPlan) {
        this.showVRFloorPlan = showVRFloorPlan;
        var transition = new Transition();
        transition.onBeginTransition = OnBegin;
        transition.onMidTransition = ShowFloorPlan;
        transition.checkMidTransitionDone = ShowFloorPlanComplete;
        transition.onMidTransitionDone = FloorPlanLoaded;
        transition.onTransitionDone = TransitionCompleted;

        transitionManager.DoTransition(transition);
    }

    /// <summary>
    /// Both icon calls toggle rather than set, so each floor plan switch must pass through here
    /// once to keep them in step.
    /// </summary>
    private void ShowFloorPlan(System.Action<System.Action> checkLoadComplete, System.Action onLoadComplete) {
        cubeEnvironmentManager.ShowVRFloorPlan(showVRFloorPlan, checkLoadComplete, onLoadComplete);
        featureSpotManager.SwitchIcons();
        metaDataManager.SwitchIcon();
    }

    /// <summary>
    /// Calls the completion at once without checking any load flag.
    /// </summary>
    private void ShowFloorPlanComplete(System.Action onFloorPlanChange) {
        onFloorPlanChange();
    }

    private void FloorPlanLoaded() {

    }

    /// <summary>
    /// Stores the base and overrides first, because the mid-point LoadTour and LoadedTourData read
    /// them from these fields.
    /// </summary>
    private void LoadTour(string tourBase, string overrideViewPoint, string overrideYaw) {
        this.currentTourBase = tourBase;
        this.currentOverrideViewPoint = overrideViewPoint;
        this.currentOverrideYaw = overrideYaw;
        var transition = new Transition();
        transition.onBeginTransition = OnBegin;
        transition.onMidTransition = LoadTour;
        transition.checkMidTransitionDone = LoadSceneComplete;
        transition.onMidTransitionDone = SceneLoaded;
        transition.onTransitionDone = TransitionCompleted;

        transitionManager.DoTransition(transition);
    }

    private void LoadTour(System.Action<System.Action> checkLoadComplete, System.Action onLoadComplete) {
        // Managers are reset before the new tour's data arrives; captions are replaced when
        // LoadedTourData re-initialises MetaDataManager.
        cubeEnvironmentManager.Reset();
        featureSpotManager.Reset();
        waterMarkManager.Reset();
        floorPlanManager.Reset();
        LoadTourData(currentTourBase, checkLoadComplete, onLoadComplete);
    }

    private void LoadTourData(string tourBase, System.Action<System.Action> checkLoadComplete, System.Action onLoadComplete) {
        // Builds the URL from currentTourBase rather than the tourBase argument; on the path from
        // LoadTour both hold the same value.
        string url = currentTourBase + "tourData.json";
        // This LoadString overload carries the transition callbacks through to the result handler.
        WWWLoader.Inst.LoadString(url, checkLoadComplete, onLoadComplete, (string t, System.Action<System.Action> aa, System.Action a) => {
            LoadedTourData(t, aa, a);
        });
    }

    public void LoadedTourData(string tourData, System.Action<System.Action> checkLoadComplete, System.Action onLoadComplete) {
        // The new tour loads as a first open does; the starting viewpoint's own transition takes
        // the place of the one waiting faded out.
        tourURLHeader = currentTourBase;
        LoadedTourData(tourData);
    }

    public void TourLoadingError() {
        viewerManager.EnableVRMode(false);
        ViewerMenu.ReportLoadingError();
    }

    public void TourLoadingSuccess() {
        ViewerMenu.ReportLoadingSuccess();
    }
}
