/*
 * Switches the viewer between a single mono camera and a stereo cardboard rig, and keeps helper
 * objects aligned with whichever is active. Set2D, Set3D and SwitchViewMode each toggle the same
 * set of cameras, eye objects and manager modes and record the result in CurrentView. Update reads
 * CurrentView every frame to run gaze checks in stereo and to move the eye transforms. A coroutine
 * started in Awake reports the tour position and head rotation to an agent URL over HTTP. If the
 * agent answers "B", the coroutine raises a reload flag and stops reporting; Update then consumes
 * that flag by reloading the tour.
 */
using Assets.Scripts.Enumerations;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ViewerManager : MonoBehaviour
{
    [SerializeField]
    private Transform leftEye;
    [SerializeField]
    private Transform rightEye;

    [SerializeField]
    private FeatureSpotManager featureSpotManager;
    [SerializeField]
    private FloorPlanManager floorPlanManager;
    [SerializeField]
    private MetaDataManager metaDataManager;
    [SerializeField]
    private CubeEnvironmentManager cubeEnvironmentManager;

    [SerializeField]
    private Transform pedestalRoot;
    [SerializeField]
    private Transform vrFloorPlanRoot;
    [SerializeField]
    private Transform metaDataRoot;

    [SerializeField]
    private RemoteConnectionManager remoteConnectionManager;

    private CameraManager cameraManager;

    public ViewMode CurrentView { get; set; }

    private static ViewerManager _inst;
    public static ViewerManager Inst { get { return _inst; } set { _inst = value; } }

    /// <summary>
    /// Reporting to the agent is skipped while this is false; the coroutine also clears it itself
    /// after a "B" reply.
    /// </summary>
    public bool sendMessages = false;
    public string agentURL = String.Empty;
    public string ipAddress = String.Empty;
    /// <summary>
    /// Set by the coroutine and consumed once by Update, which triggers the tour reload.
    /// </summary>
    private bool reload = false;
    
    private void Awake()
    {
        cameraManager = CameraManager.Inst;
        //Send orientation to agent at 15fps
        StartCoroutine(UpdateAgent(1 / 15f, CameraManager.Inst.cardboardMain.transform));
    }
    
    public void SendMessages(Boolean sendMessages)
    {
        this.sendMessages = sendMessages;
    }
    public void SetAgentURL(string agentURL)
    {
        // Values not starting with "http" are ignored and the previous URL is kept; a null
        // argument throws here.
        if (!agentURL.StartsWith("http"))
            return;

        this.agentURL = agentURL;

        // Trailing slashes are stripped so the "{0}/Update" format never produces a doubled slash;
        // a value ending in two slashes loses both.
        while (this.agentURL.EndsWith("/"))
        {
            this.agentURL = this.agentURL.Substring(0, this.agentURL.Length - 1);
        }
    }

    private IEnumerator UpdateAgent(float timeDelay, Transform transformTarget)
    {
        while(true)
        {
            yield return new WaitForSecondsRealtime(timeDelay);
            // Nothing is sent until a viewpoint exists and reporting is enabled, but the loop
            // keeps waiting at the same rate.
            if (Navigation.Inst.currentViewPoint == null || !sendMessages)
                continue;
           
            if(sendMessages)
            {
                var floorPlanIndex = -1;
                var featureSpotIndex = -1;
                var featureSpotMode = -1;
                var floorPlanFeatureSpotIndex = -1;
                var floorPlanFeatureSpotMode = -1;
                var showMetaData = false;

                if(Navigation.Inst.showVRFloorPlan)
                {
                    floorPlanIndex = floorPlanManager.currentFloorIndex;
                    floorPlanFeatureSpotIndex = floorPlanManager.currentFloorPlanSpotIndex;
                    floorPlanFeatureSpotMode = floorPlanManager.currentFloorPlanSpotMode;
                }
                
                featureSpotIndex = featureSpotManager.currentFeatureSpotIndex;
                featureSpotMode = featureSpotManager.currentFeatureSpotMode;
                
                showMetaData = cubeEnvironmentManager.showInfo;
                // InvariantCulture keeps the quaternion components written with a '.' decimal
                // point whatever the device locale, since the fields are comma-separated.
                var data = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/Update?{1},{2},{3},{4},{5},{6},{7},{8}", agentURL, Navigation.Inst.tourData.property.vp_id, Navigation.Inst.currentViewPoint.fpv_id, Navigation.Inst.showVRFloorPlan,
                    transformTarget.rotation.x, transformTarget.rotation.y, transformTarget.rotation.z, transformTarget.rotation.w, SystemInfo.deviceUniqueIdentifier);
            
                using var www = UnityWebRequest.Get(data);
                yield return www.Send();
                // A failed request is dropped and the next report is tried after the usual delay.
                if (www.isError)
                    continue;

                if (www.responseCode == 200)
                {
                    // A "B" body asks for the tour to be reloaded; sending stops so no further
                    // reports go out until SendMessages re-enables it.
                    if (www.downloadHandler.text == "B")
                    {
                        reload = true;
                        sendMessages = false;
                    }
                    else if (www.downloadHandler.text == "A")
                    {
                    }
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // In stereo, the pedestal, feature spots and floor plan spots are tested every frame
        // against a gaze ray from the main cardboard camera's position and forward direction.
        if (CurrentView == ViewMode.ViewMode_Stereo)
        {
            cubeEnvironmentManager.CheckPedestal3D(cameraManager.cardboardMain.transform.position, cameraManager.cardboardMain.transform.forward);
            featureSpotManager.CheckFeatureSpots3D(cameraManager.cardboardMain.transform.position, cameraManager.cardboardMain.transform.forward);
            floorPlanManager.CheckFloorPlanSpots3D(cameraManager.cardboardMain.transform.position, cameraManager.cardboardMain.transform.forward);
            
            leftEye.position = cameraManager.cardboardLeft.transform.position;
            rightEye.position = cameraManager.cardboardRight.transform.position;
        }
        else
            leftEye.position = cameraManager.monoCamera.transform.position;

        // The reload is done here rather than in the coroutine, and the flag is cleared first so
        // it runs once per "B" reply.
        if(reload)
        {
            reload = false;
            ViewerMenu.Inst.ReloadTour();
        }
    }

    /// <summary>
    /// Toggles on CurrentView, also setting gvrViewer.VRModeEnabled, whereas Set2D and Set3D force
    /// a specific mode.
    /// </summary>
    public void SwitchViewMode()
    {
        if (CurrentView == ViewMode.ViewMode_Mono)
        {
            cameraManager.gvrViewer.VRModeEnabled = true;
            CurrentView = ViewMode.ViewMode_Stereo;

            cameraManager.guiCamera.gameObject.SetActive(false);
            cameraManager.monoCamera.gameObject.SetActive(false);
            
            featureSpotManager.HideText();
            featureSpotManager.SetCam(cameraManager.cardboardMain);
            featureSpotManager.SetInVR(true);

            cubeEnvironmentManager.SetCam(cameraManager.cardboardMain);
            cubeEnvironmentManager.SetInVR(true);

            leftEye.gameObject.SetActive(true);
            rightEye.gameObject.SetActive(true);
            floorPlanManager.ShowStereo();

            cameraManager.cardboardMain.gameObject.SetActive(true);
            cameraManager.cardboardLeft.gameObject.SetActive(true);
            cameraManager.cardboardRight.gameObject.SetActive(true);
            cameraManager.gvrViewer.gameObject.SetActive(true);
        }
        else
        {
            cameraManager.gvrViewer.VRModeEnabled = false;
            CurrentView = ViewMode.ViewMode_Mono;

            cameraManager.gvrViewer.gameObject.SetActive(false);
            cameraManager.cardboardMain.gameObject.SetActive(false);
            cameraManager.cardboardLeft.gameObject.SetActive(false);
            cameraManager.cardboardRight.gameObject.SetActive(false);

            // In mono only the left eye object stays active, following the mono camera in Update.
            leftEye.gameObject.SetActive(true);
            rightEye.gameObject.SetActive(false);
            floorPlanManager.ShowMono();
            
            featureSpotManager.ShowText();
            featureSpotManager.SetCam(cameraManager.monoCamera);
            featureSpotManager.SetInVR(false);

            cubeEnvironmentManager.SetCam(cameraManager.monoCamera);
            cubeEnvironmentManager.SetInVR(false);

            cameraManager.monoCamera.gameObject.SetActive(true);
            cameraManager.guiCamera.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Recentres the VR viewer, then applies the same camera yaw to both the mono camera and the VR
    /// camera offset. The pedestal, metadata and VR floor plan roots are all turned to pedestalYaw
    /// about the vertical axis.
    /// </summary>
    public void SetCameraYaw(float yaw, float pedestalYaw)
    {
        CameraManager.Inst.gvrViewer.Recenter();

        //Rotate monocam
        CameraMovement camMovement = cameraManager.monoCamera.GetComponent<CameraMovement>();
        camMovement.SetYaw(yaw);

        //Rotate VR cam
        CameraManager.Inst.gvrViewer.SetCameraOffset(yaw);

        //Rotate Pediestal
        pedestalRoot.eulerAngles = new Vector3(0, pedestalYaw, 0);
        metaDataRoot.eulerAngles = new Vector3(0, pedestalYaw, 0);
        vrFloorPlanRoot.eulerAngles = new Vector3(0, pedestalYaw, 0);
    }
    /// <summary>
    /// Turns the VR floor plan to face the head's current heading, ignoring pitch and roll.
    /// </summary>
    public void SetVRFloorPlanOrientation()
    {
        float yaw = CameraManager.Inst.gvrHead.transform.rotation.eulerAngles.y;
        float pitch = CameraManager.Inst.gvrHead.transform.rotation.eulerAngles.x;
        float roll = CameraManager.Inst.gvrHead.transform.rotation.eulerAngles.z;

        // A rotation can be written in Euler angles with yaw and roll each shifted by 180 degrees;
        // a roll between 90 and 270 is treated as that form, and the yaw is turned back by 180,
        // e.g. yaw 10 with roll 180 becomes 190.
        if (roll > 90 && roll < 270)
            yaw += 180;

        vrFloorPlanRoot.eulerAngles = new Vector3(0, yaw, 0);
    }

    public void Set2D()
    {
        cameraManager.gvrViewer.VRModeEnabled = false;
        cameraManager.gvrViewer.gameObject.SetActive(false);

        cameraManager.monoCamera.gameObject.SetActive(true);
        cameraManager.guiCamera.gameObject.SetActive(true);
        
        floorPlanManager.ShowMono();

        leftEye.gameObject.SetActive(true);
        rightEye.gameObject.SetActive(false);

        cameraManager.cardboardMain.gameObject.SetActive(false);
        cameraManager.cardboardLeft.gameObject.SetActive(false);
        cameraManager.cardboardRight.gameObject.SetActive(false);

        featureSpotManager.ShowText();
        featureSpotManager.SetCam(cameraManager.monoCamera);
        featureSpotManager.SetInVR(false);

        cubeEnvironmentManager.SetCam(cameraManager.monoCamera);
        cubeEnvironmentManager.SetInVR(false);

        CurrentView = ViewMode.ViewMode_Mono;
    }
    /// <summary>
    /// Unlike SwitchViewMode, this leaves gvrViewer.VRModeEnabled as it was; EnableVRMode sets it
    /// separately.
    /// </summary>
    public void Set3D()
    {
        cameraManager.gvrViewer.gameObject.SetActive(true);

        cameraManager.monoCamera.gameObject.SetActive(false);
        cameraManager.guiCamera.gameObject.SetActive(false);

        floorPlanManager.ShowStereo();

        leftEye.gameObject.SetActive(true);
        rightEye.gameObject.SetActive(true);

        cameraManager.cardboardMain.gameObject.SetActive(true);
        cameraManager.cardboardLeft.gameObject.SetActive(true);
        cameraManager.cardboardRight.gameObject.SetActive(true);

        featureSpotManager.HideText();
        featureSpotManager.SetCam(cameraManager.cardboardMain);
        featureSpotManager.SetInVR(true);

        cubeEnvironmentManager.SetCam(cameraManager.cardboardMain);
        cubeEnvironmentManager.SetInVR(true);
        CurrentView = ViewMode.ViewMode_Stereo;
    }

    public void EnableVRMode(bool enabled)
    {
        cameraManager.gvrViewer.VRModeEnabled = enabled;
    }
    /// <summary>
    /// Connects first, then registers the main cardboard camera transform so its rotation is
    /// tracked over that connection.
    /// </summary>
    public void ConnectToRemote(string remoteConnectionString)
    {
        remoteConnectionManager.Connect(remoteConnectionString);
        remoteConnectionManager.TrackRotationOnObject(CameraManager.Inst.cardboardMain.transform);
    }
}
