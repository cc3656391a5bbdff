/*
 * Runs the app's menu side: a first-run setup flow (welcome, QR-or-preset viewer choice, tutorial
 * pages), a main menu, and the hand-off to an additively loaded "Viewer" scene. Screens are
 * CanvasGroups that SwitchToCanvas cross-fades with a DOTween sequence. A deep-link query, read
 * from the Android intent in Start or passed to OpenFromURL, is parsed by ProcessURLQuery into
 * start fields and sets shouldLaunchViewer. Update copies those fields into MenuLauncher and calls
 * SetUIActive(false) once setup and tutorial are both done. SetUIActive swaps between menu and
 * viewer, and PlayerPrefs keep setup, tutorial and viewer-profile state across runs.
 */
using Gvr.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Net.Sockets;
using System.Net;
using TMPro;

/// <summary>
/// Start stores the instance in _inst, and the static loading-screen helpers near the end of the
/// class reach the menu's fields through it.
/// </summary>
public class ViewerMenu : MonoBehaviour
{
    [SerializeField]
    private Camera UICamera;

    [SerializeField]
    private Canvas UICanvas;

    [Header("UI Canvas Groups")]
    [SerializeField]
    private CanvasGroup welcome;
    [SerializeField]
    private CanvasGroup qrQuestion;
    [SerializeField]
    private CanvasGroup presetSelect;
    [SerializeField]
    private CanvasGroup gotoCardboard;
    [SerializeField]
    private CanvasGroup iOSInfo;
    [SerializeField]
    private CanvasGroup yourViewer;
    [SerializeField]
    private CanvasGroup yourViewerNoQR;
    [SerializeField]
    private CanvasGroup mainMenu;
    /// <summary>
    /// Tutorial pages in order. Start and several handlers index tutorial[0] directly, so the list
    /// needs at least one entry.
    /// </summary>
    [SerializeField]
    private List<CanvasGroup> tutorial;
    [SerializeField]
    private CanvasGroup tutorialIos;

    [SerializeField]
    private Button presetSelectNextButton;
    [SerializeField]
    private ToggleGroup presetToggleGroup;
    [SerializeField]
    private TextMeshProUGUI viewerDescription;
    [SerializeField]
    private TextMeshProUGUI viewerChosen;
    [SerializeField]
    private Image plastic;
    [SerializeField]
    private Image google;
    [SerializeField]
    private Image defaultCardboard;

    [SerializeField]
    private TextMeshProUGUI userErrorMessage;

    [Header("Welcome Screen")]
    [SerializeField]
    private TextMeshProUGUI refererText;
    [SerializeField]
    private TextMeshProUGUI referer3DText;
    [SerializeField]
    private TextMeshProUGUI nonReferer3DText;

    [Header("Loading Background")]
    [SerializeField]
    private Canvas backgroundCanvas;
    [SerializeField]
    private RawImage backgroundImage;
    [SerializeField]
    private RawImage mainImage;
    [SerializeField]
    private RawImage loadingImage;
    [SerializeField]
    private TextMeshProUGUI loadingText;

    [SerializeField]
    private Image backgroundColour;

    [Header("UI References")]
    [SerializeField]
    private float transitionTime = 1.0F;

    /// <summary>
    /// Start sets this to the Tour folder under streaming assets, and a baseUrl in a deep link
    /// overwrites it. A "/" is appended when it is handed to MenuLauncher.baseURI.
    /// </summary>
    internal string startUrl = string.Empty;
    internal string startViewPoint = string.Empty;
    internal string startYaw = string.Empty;
    /// <summary>
    /// Set only from a connectCode query value, with whitespace trimmed, and exposed read-only
    /// through RemoteConnectCode.
    /// </summary>
    private string remoteConnectCode = string.Empty;

    /// <summary>
    /// -1 means no pending preset. Otherwise it holds a GvrDeviceProfile number, as written by
    /// PresetSelect_Done or read back from the "configuredViewer" pref.
    /// </summary>
    public int viewer = -1;
    private string _referer = string.Empty;
    public string ipAddress = string.Empty;

    public string RemoteConnectCode => remoteConnectCode;

    /// <summary>
    /// Setting this switches the welcome screen between its referer and non-referer texts. Start
    /// assigns an empty string so the non-referer variant shows until a link supplies a referer.
    /// </summary>
    internal string referer
    {
        get
        {
            return _referer;
        }
        set
        {
            _referer = value;
            if (!string.IsNullOrEmpty(_referer))
            {
                refererText.SetText(_referer);

                refererText.gameObject.SetActive(true);
                referer3DText.gameObject.SetActive(true);
                nonReferer3DText.gameObject.SetActive(false);
            }
            else
            {
                refererText.gameObject.SetActive(false);
                referer3DText.gameObject.SetActive(false);
                nonReferer3DText.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The group that the next SwitchToCanvas fades out. It is updated only when a transition
    /// finishes or is killed, not when one starts.
    /// </summary>
    private CanvasGroup currentCanvas;
    /// <summary>
    /// The running cross-fade, kept so that a new switch can kill it first.
    /// </summary>
    private Sequence currentTransition;

    public bool configuredViewer = false;
    public bool openedQR = false;

    /// <summary>
    /// Set by a deep link or Continue_Click. Update consumes it, but only once
    /// hasRunSetupAndTutorial is true, so a link opened during first-run setup waits until setup
    /// ends.
    /// </summary>
    private bool shouldLaunchViewer;
    /// <summary>
    /// Asks Update to unload the current Viewer scene and then load it again with the current start
    /// fields.
    /// </summary>
    private bool shouldRelaunchViewer;
    /// <summary>
    /// True while the viewer is showing. SetUIActive sets it to the opposite of its argument.
    /// </summary>
    private bool hasLoadedScene;
    /// <summary>
    /// Set by ReportLoadingError and cleared by Update when it brings the menu back.
    /// </summary>
    private bool hasEncouteredErrorLoadingTour;


    /// <summary>
    /// Null until Start runs, so every static helper checks it and does nothing before then.
    /// </summary>
    private static ViewerMenu _inst;

    public static ViewerMenu Inst
    {
        get
        {
            return _inst;
        }

        set
        {
            _inst = value;
        }
    }

    /// <summary>
    /// Cached AND of both prefs, used to gate launches. Both setters recompute it, so it stays in
    /// step with whichever pref changed last.
    /// </summary>
    private bool hasRunSetupAndTutorial = false;

    internal bool PlayerPref_HasDoneSetup
    {
        get
        {
            // Stored as an int. Any nonzero value reads as true.
            return PlayerPrefs.GetInt("HasDoneSetup", 0) == 0 ? false : true;
        }
        set
        {
            PlayerPrefs.SetInt("HasDoneSetup", (value == false) ? 0 : 1);
            // For example, setting setup to true while HasDoneTutorial is still 0 leaves this
            // false, so launches stay blocked until the tutorial is finished.
            hasRunSetupAndTutorial = PlayerPref_HasDoneTutorial && value;
        }
    }

    internal bool PlayerPref_HasDoneTutorial
    {
        get
        {
            return PlayerPrefs.GetInt("HasDoneTutorial", 0) == 0 ? false : true;
        }
        set
        {
            PlayerPrefs.SetInt("HasDoneTutorial", (value == false) ? 0 : 1);
            hasRunSetupAndTutorial = value && PlayerPref_HasDoneSetup;
        }
    }

    // Use this for initialization
    private void Start()
    {
        // One-shot flag: it becomes openIOSQR for this run and is deleted, so the next start does
        // not see it again.
        if (PlayerPrefs.HasKey("OpenedQR"))
        {
            openIOSQR = true;
            PlayerPrefs.DeleteKey("OpenedQR");
        }

        // Only the presence of the key sets configuredViewer. A stored -1 still counts as
        // configured here.
        configuredViewer = PlayerPrefs.HasKey("configuredViewer");
        if (configuredViewer) { viewer = PlayerPrefs.GetInt("configuredViewer"); }

        _inst = this;

        // Loaded additively alongside the menu scene. Update guards on CameraManager.Inst before
        // touching the viewer.
        SceneManager.LoadScene("Cameras", LoadSceneMode.Additive);

        startUrl = $"{Application.streamingAssetsPath}/Tour";
        referer = string.Empty;

        // Reads the Android intent's data string, the URI the activity was launched with.
        var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        if (actClass != null)
        {
            var act = actClass.GetStatic<AndroidJavaObject>("currentActivity");

            if (act != null)
            {
                var intent = act.Call<AndroidJavaObject>("getIntent");

                if (intent != null)
                {
                    var dataString = intent.Call<string>("getDataString");

                    if (!string.IsNullOrEmpty(dataString))
                    {
                        // Exactly one '?' is expected. A URI with no query, or with a second '?',
                        // splits into some other count and is ignored.
                        var parts = dataString.Split('?');

                        if (parts.Length == 2)
                        {
                            ProcessURLQuery(parts);

                            // Only flags the launch. Update performs it once setup and tutorial
                            // are complete.
                            shouldLaunchViewer = true;
                        }
                    }
                }
            }
        }

        // Picks the first screen: welcome if setup was never done, the first tutorial page if only
        // the tutorial is pending, otherwise the main menu.
        if (!PlayerPref_HasDoneSetup)
        {
            SetInvisibleAndInactive(qrQuestion,
                                    presetSelect,
                                    gotoCardboard,
                                    iOSInfo,
                                    yourViewer,
                                    mainMenu);

            SetInvisibleAndInactive(tutorial);

            SetInvisibleAndInactive(tutorialIos);

            SetVisibleAndActive(welcome);

            UICanvas.gameObject.SetActive(true);

            currentCanvas = welcome;

            hasRunSetupAndTutorial = false;
        }
        else if (!PlayerPref_HasDoneTutorial)
        {
            SetInvisibleAndInactive(welcome,
                                    qrQuestion,
                                    presetSelect,
                                    gotoCardboard,
                                    iOSInfo,
                                    yourViewer,
                                    mainMenu);

            SetInvisibleAndInactive(tutorial);

            SetInvisibleAndInactive(tutorialIos);

            SetVisibleAndActive(tutorial[0]);

            UICanvas.gameObject.SetActive(true);

            currentCanvas = tutorial[0];

            hasRunSetupAndTutorial = false;
        }
        else
        {
            SetInvisibleAndInactive(welcome,
                                    qrQuestion,
                                    presetSelect,
                                    gotoCardboard,
                                    iOSInfo,
                                    yourViewer);

            SetInvisibleAndInactive(tutorial);

            SetInvisibleAndInactive(tutorialIos);

            SetVisibleAndActive(mainMenu);

            // With a deep link pending and setup done, the menu canvas starts hidden so the tour
            // opens without flashing the menu.
            UICanvas.gameObject.SetActive(!shouldLaunchViewer);

            currentCanvas = mainMenu;

            hasRunSetupAndTutorial = true;
        }
    }

    /// <summary>
    /// Recenters the viewer and loads the Viewer scene additively, the same two steps that end
    /// SetUIActive(false).
    /// </summary>
    private void OnPermission(string permissionWasGranted)
    {
        CameraManager.Inst.gvrViewer.Recenter();
        SceneManager.LoadSceneAsync("Viewer", LoadSceneMode.Additive);
    }

    /// <summary>
    /// Re-reads the stored viewer choice into configuredViewer and viewer, exactly as Start does.
    /// </summary>
    public void StorePlayerPref(string argument)
    {
        configuredViewer = PlayerPrefs.HasKey("configuredViewer");
        if (configuredViewer) { viewer = PlayerPrefs.GetInt("configuredViewer"); }
    }

    public void OpenFromURL(string arguments)
    {
        StartCoroutine(coOpenFromURL(arguments));
    }

    /// <summary>
    /// Processing waits one frame. After that, a query such as "?baseUrl=x" splits into "" and
    /// "baseUrl=x", giving the two parts ProcessURLQuery expects.
    /// </summary>
    private IEnumerator coOpenFromURL(string arguments)
    {
        yield return 0;

        if (!string.IsNullOrEmpty(arguments))
        {
            var parts = arguments.Split('?');

            if (parts.Length == 2)
            {
                ProcessURLQuery(parts);

                shouldLaunchViewer = true;

                // When setup is done and a tour is already open, the request becomes a relaunch so
                // Update unloads the current Viewer first. Otherwise it stays a plain launch.
                if (hasRunSetupAndTutorial)
                {
                    if (hasLoadedScene)
                    {
                        shouldRelaunchViewer = true;
                        shouldLaunchViewer = false;
                    }

                    UICanvas.gameObject.SetActive(false);
                }
            }
        }
        Debug.Log("DONE CALLING CODE");
    }

    /// <summary>
    /// Keeps startUrl but clears the start viewpoint and yaw, so MenuLauncher receives empty values
    /// for both on the relaunch.
    /// </summary>
    public void ReloadTour()
    {
        shouldRelaunchViewer = true;
        startViewPoint = string.Empty;
        startYaw = string.Empty;
    }

    private void ProcessURLQuery(string[] parts)
    {
        // Pairs are separated by commas, not '&'. A pair is used only if it splits into exactly
        // two parts at '='. A value that itself holds '=' is dropped, and unknown keys are
        // skipped. If a key repeats, the later value wins.
        // A link without a start yaw starts at the viewpoint's own.
        startYaw = string.Empty;
        var args = parts[1].Split(',');

        for (int i = 0; i < args.Length; i++)
        {
            var vals = args[i].Split('=');

            if (vals.Length == 2)
            {
                if (vals[0] == "baseUrl")
                {
                    // Only baseUrl and referer are percent-decoded. startViewPoint, startYaw and
                    // connectCode are stored as written. startViewPoint is not reset, so a link
                    // without it keeps the previous link's value.
                    startUrl = Uri.UnescapeDataString(vals[1]);
                }
                else if (vals[0] == "startViewPoint")
                {
                    startViewPoint = vals[1];
                }
                else if (vals[0] == "startYaw")
                {
                    startYaw = vals[1];
                }
                else if (vals[0] == "referer")
                {
                    referer = Uri.UnescapeDataString(vals[1]);
                }
                else if (vals[0] == "connectCode")
                {
                    remoteConnectCode = vals[1].Trim();
                }
            }
        }
    }

    /// <summary>
    /// Runs in this order each frame: return-to-menu checks, then a pending launch, then a pending
    /// relaunch, then debug keys and the spinner.
    /// </summary>
    private void Update()
    {
        if (CameraManager.Inst && CameraManager.Inst.gvrViewer)
        {
            if(hasLoadedScene)
            {
                // A reported loading error returns to the menu, where userErrorMessage shows the
                // text set by ReportLoadingError.
                if (CameraManager.Inst.gvrViewer.isActiveAndEnabled && hasEncouteredErrorLoadingTour)
                {
                    hasEncouteredErrorLoadingTour = false;
                    SetUIActive(true);
                }
                else if (CameraManager.Inst.gvrViewer.isActiveAndEnabled && CameraManager.Inst.gvrViewer.BackButtonPressed)
                {
                    SetUIActive(true);
                }
                else if (!CameraManager.Inst.gvrViewer.isActiveAndEnabled && Input.GetKeyDown(KeyCode.Escape))
                {
                    SetUIActive(true);
                }
            }

            // Hands the start fields to MenuLauncher, then SetUIActive(false) hides the menu and
            // starts loading the Viewer scene.
            if (shouldLaunchViewer && hasRunSetupAndTutorial)
            {
                shouldLaunchViewer = false;

                MenuLauncher.Inst.in2D = false;
                MenuLauncher.Inst.baseURI = startUrl + "/";
                MenuLauncher.Inst.startViewPoint = startViewPoint;
                MenuLauncher.Inst.startYaw = startYaw;

                MenuLauncher.Inst.launchedFromMenu = true;

                SetUIActive(false);
            }
            if (shouldRelaunchViewer && hasRunSetupAndTutorial)
            {
                shouldRelaunchViewer = false;

                // Subscribed before SetUIActive(true) begins unloading Viewer, so the unload event
                // cannot be missed. OnSceneUnloaded then launches again.
                SceneManager.sceneUnloaded += OnSceneUnloaded;

                SetUIActive(true);
            }
        }

        // Debug keys: N and O clear the setup and tutorial prefs, and W feeds a sample deep link
        // through OpenFromURL.
        if (Input.GetKeyDown(KeyCode.N))
        {
            PlayerPref_HasDoneSetup = false;
        }
        if (Input.GetKeyDown(KeyCode.O))
        {
            PlayerPref_HasDoneTutorial = false;
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            OpenFromURL("?baseUrl=https://tours.example/builds/20180830_SampleTour_18238297/,startViewPoint=3,startYaw=0,referer=TESTING,connectCode=CONNECT_CODE_PLACEHOLDER");
        }

        // 360 / 4 = 90 degrees per second, one turn every four seconds. At 60 fps, deltaTime of
        // about 0.0167 gives about 1.5 degrees per frame, and the negative z turns the spinner
        // clockwise.
        const float degreesPerSecond = (360F / 4F);
        float rotationSpeedModifier = Time.deltaTime * degreesPerSecond;
        loadingImage.rectTransform.Rotate(new Vector3(0, 0, -rotationSpeedModifier));
    }

    /// <summary>
    /// Fires for the next scene unload of any kind. It unsubscribes first so that it runs once per
    /// relaunch, then repeats the launch steps from Update.
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;

        MenuLauncher.Inst.in2D = false;
        MenuLauncher.Inst.baseURI = startUrl + "/";
        MenuLauncher.Inst.startViewPoint = startViewPoint;
        MenuLauncher.Inst.startYaw = startYaw;

        MenuLauncher.Inst.launchedFromMenu = true;

        SetUIActive(false);
    }

    /// <summary>
    /// Calling this mid-switch, for example A→B then C, kills the first sequence. Its OnKill hides
    /// A and sets currentCanvas to B. C then fades in from 0 while B fades out from its partial
    /// alpha.
    /// </summary>
    internal void SwitchToCanvas(CanvasGroup newCanvas)
    {
        if (currentTransition != null)
        {
            currentTransition.Kill();
            currentTransition = null;
        }

        newCanvas.alpha = 0.0F;
        newCanvas.gameObject.SetActive(true);

        // Captured before the sequence is built, so both callbacks act on the group that was
        // current when this call began.
        CanvasGroup canv = currentCanvas;

        currentTransition = DOTween.Sequence();

        currentTransition.Insert(0.0F, newCanvas.DOFade(1.0F, transitionTime));

        if (canv)
        {
            currentTransition.Insert(0.0F, canv.DOFade(0.0F, transitionTime));
        }

        // Runs when the fades complete. OnKill also runs if the sequence is killed early, and both
        // set the same end state.
        currentTransition.AppendCallback(() =>
        {
            if (canv)
            {
                canv.gameObject.SetActive(false);
            }
            currentCanvas = newCanvas;
        });

        currentTransition.OnKill(() =>
        {
            if (canv)
            {
                canv.alpha = 0.0f;
                canv.gameObject.SetActive(false);
            }
            currentCanvas = newCanvas;
        });

    }

    /// <summary>
    /// Zeroes alpha as well as deactivating, so a later fade-in starts from fully transparent.
    /// </summary>
    private void SetInvisibleAndInactive(List<CanvasGroup> items)
    {
        foreach (CanvasGroup item in items)
        {
            item.alpha = 0.0F;
            item.gameObject.SetActive(false);
        }
    }

    private void SetInvisibleAndInactive(params CanvasGroup[] items)
    {
        foreach (CanvasGroup item in items)
        {
            item.alpha = 0.0F;
            item.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows groups instantly with no fade, which Start uses for the first screen.
    /// </summary>
    private void SetVisibleAndActive(params CanvasGroup[] items)
    {
        foreach (CanvasGroup item in items)
        {
            item.alpha = 1.0F;
            item.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Recolours every setup screen and tutorial page, but not tutorialIos or yourViewerNoQR. The
    /// error message is always reset to red.
    /// </summary>
    private void SetColourScheme(Color background, Color textColor, Color buttonColor, Color buttonTextColor)
    {
        SetColourScheme(background, textColor, buttonColor, buttonTextColor, welcome, qrQuestion, presetSelect, gotoCardboard, iOSInfo, yourViewer, mainMenu);
        SetColourScheme(background, textColor, buttonColor, buttonTextColor, tutorial);

        backgroundColour.color = background;
        userErrorMessage.color = Color.red;
    }

    private void SetColourScheme(Color background, Color textColor, Color buttonColor, Color buttonTextColor, params CanvasGroup[] items)
    {
        SetColourScheme(background, textColor, buttonColor, buttonTextColor, new List<CanvasGroup>(items));
    }

    private void SetColourScheme(Color background, Color textColor, Color buttonColor, Color buttonTextColor, List<CanvasGroup> items)
    {
        items.ForEach(t => { SetColourScheme(t, background, textColor, buttonColor, buttonTextColor); });
    }

    /// <summary>
    /// Each group needs an Image on its own object, and each Button needs an Image and a
    /// TextMeshProUGUI child, or the lookups come back null.
    /// </summary>
    private void SetColourScheme(CanvasGroup cg, Color background, Color textColor, Color buttonColor, Color buttonTextColor)
    {
        cg.GetComponent<Image>().color = background;
        var texts = cg.GetComponentsInChildren<TextMeshProUGUI>();
        foreach(var text in texts)
        {
            text.color = textColor;
        }

        var buttons = cg.GetComponentsInChildren<Button>();
        foreach(var button in buttons)
        {
            button.GetComponent<Image>().color = buttonColor;
            button.GetComponentInChildren<TextMeshProUGUI>().color = buttonTextColor;
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
    }

    /// <summary>
    /// True shows the menu: VR mode off, Viewer unloaded, background hidden. False shows the tour:
    /// menu camera and canvas off, cardboard rig on, Viewer loaded.
    /// </summary>
    internal void SetUIActive(bool visible)
    {
        if (visible)
        {
            CameraManager.Inst.gvrViewer.VRModeEnabled = false;

            SceneManager.UnloadSceneAsync("Viewer");

            ShowBackground(false);
        }

        CameraManager.Inst.cardboardMain.gameObject.SetActive(!visible);

        if (UICamera && UICamera.gameObject)
        {
            UICamera.gameObject.SetActive(visible);
        }

        if (UICanvas && UICanvas.gameObject)
        {
            UICanvas.gameObject.SetActive(visible);
        }

        hasLoadedScene = !visible;

        // re-enable the gvrviewer once we have completed the deed
        if (!visible)
        {
            // A viewer re-read from prefs in Start or StorePlayerPref is written back (unless -1)
            // and applied, then cleared, so later launches use the stored-pref branch below.
            if (configuredViewer)
            {
                if (viewer != -1) { PlayerPrefs.SetInt("configuredViewer", viewer); }

                CameraManager.Inst.gvrViewer.VRSelected = true;
                CameraManager.Inst.gvrViewer.SetDeviceProfile((GvrDeviceProfile)viewer);

                configuredViewer = false;
                viewer = -1;
            }
            else if (PlayerPrefs.HasKey("configuredViewer"))
            {
                CameraManager.Inst.gvrViewer.VRSelected = true;
                CameraManager.Inst.gvrViewer.SetDeviceProfile((GvrDeviceProfile)PlayerPrefs.GetInt("configuredViewer"));
            }

            // One-shot: the settings dialog opens on the first launch after a start that found the
            // OpenedQR pref.
            if (openIOSQR)
            {
                CameraManager.Inst.gvrViewer.VRSelected = true;
                CameraManager.Inst.gvrViewer.ShowSettingsDialog();
                openIOSQR = false;
            }

            CameraManager.Inst.gvrViewer.Recenter();
            SceneManager.LoadSceneAsync("Viewer", LoadSceneMode.Additive);
        }
    }

    /// <summary>
    /// Welcome Setup Screen
    /// </summary>
    public void Welcome_Continue()
    {
        SwitchToCanvas(qrQuestion);
    }

    /// <summary>
    /// Welcome Setup Screen
    /// </summary>
    public void QR_No()
    {
        // Clears the chosen-viewer text and all three viewer images so nothing from an earlier
        // choice shows on the next screens.
        viewerChosen.text = string.Empty;
        plastic.gameObject.SetActive(false);
        google.gameObject.SetActive(false);
        defaultCardboard.gameObject.SetActive(false);

        SwitchToCanvas(presetSelect);
    }

    /// <summary>
    /// Welcome Setup Screen
    /// </summary>
    public void QR_Yes()
    {
        viewerChosen.text = string.Empty;
        plastic.gameObject.SetActive(false);
        google.gameObject.SetActive(false);
        defaultCardboard.gameObject.SetActive(false);

        SwitchToCanvas(gotoCardboard);
    }

    /// <summary>
    /// Welcome Setup Screen
    /// </summary>
    public void Open_QRScanner()
    {
        // Forces VR selected, opens the viewer settings dialog and sets the phone profile. -1 is
        // stored as the configured viewer instead of a preset's profile number.
        CameraManager.Inst.gvrViewer.VRSelected = true;
        CameraManager.Inst.gvrViewer.ShowSettingsDialog();
        CameraManager.Inst.gvrViewer.SetDeviceProfile(GvrDeviceProfile.DEVICE_PHONE);
        PlayerPrefs.SetInt("configuredViewer", -1);
        configuredViewer = false;
        viewer = -1;

        SwitchToCanvas(yourViewer);
    }

    /// <summary>
    /// Welcome Setup Screen
    /// </summary>
    public void PresetSelect_Done()
    {
        // Only the first active toggle that carries a ViewerPreset is used, because of the break.
        // With none, nothing happens and the screen stays.
        foreach (var toggle in presetToggleGroup.ActiveToggles())
        {
            var vp = toggle.GetComponent<ViewerPreset>();

            if (vp)
            {
                CameraManager.Inst.gvrViewer.VRSelected = true;
                CameraManager.Inst.gvrViewer.SetDeviceProfile(vp.profile);
                PlayerPrefs.SetInt("configuredViewer", Convert.ToInt32(vp.profile));

                // add the text display for the chosen configuration
                viewerChosen.text = vp.description;

                // The picture shown depends on an exact match of the preset's description text.
                // Any other description gets the default image.
                if (vp.description == "Generic plastic viewer")
                {
                    plastic.gameObject.SetActive(true);
                    google.gameObject.SetActive(false);
                    defaultCardboard.gameObject.SetActive(false);
                }
                else if (vp.description == "Google Cardboard")
                {
                    plastic.gameObject.SetActive(false);
                    google.gameObject.SetActive(true);
                    defaultCardboard.gameObject.SetActive(false);
                }
                else
                {
                    plastic.gameObject.SetActive(false);
                    google.gameObject.SetActive(false);
                    defaultCardboard.gameObject.SetActive(true);
                }

                // viewer holds the profile, but configuredViewer is false, so SetUIActive applies
                // the pref written above rather than this field.
                configuredViewer = false;
                viewer = Convert.ToInt32(vp.profile);

                openedQR = false;

                SwitchToCanvas(yourViewerNoQR);

                break;
            }
        }
    }

    /// <summary>
    /// Welcome Setup Screen
    /// </summary>
    public void BackNoQR_Click()
    {
        SwitchToCanvas(presetSelect);
    }

    public void Back_Click()
    {
        SwitchToCanvas(qrQuestion);
    }

    public void Preset_Selection_Toggle_Changed()
    {
        // Any toggle change enables Next. Nothing here disables it again.
        presetSelectNextButton.interactable = true;
    }

    public void Open_QRScannerIOS()
    {
        CameraManager.Inst.gvrViewer.VRSelected = true;
        CameraManager.Inst.gvrViewer.ShowSettingsDialog();
        CameraManager.Inst.gvrViewer.SetDeviceProfile(GvrDeviceProfile.DEVICE_PHONE);
        PlayerPrefs.SetInt("configuredViewer", -1);
        configuredViewer = false;
        viewer = -1;
        // Unlike Open_QRScanner, this also marks setup as done and moves straight on to the menu
        // or tutorial.
        openedQR = true;

        PlayerPref_HasDoneSetup = true;

        if (PlayerPref_HasDoneTutorial)
        {
            SwitchToCanvas(mainMenu);
        }
        else
        {
            SwitchToCanvas(tutorial[0]);
        }
    }

    public void QRSelect_Done()
    {
        PlayerPref_HasDoneSetup = true;

        if (PlayerPref_HasDoneTutorial)
        {
            SwitchToCanvas(mainMenu);
        }
        else
        {
            SwitchToCanvas(tutorial[0]);
        }
    }

    public void Setup_Click()
    {
        // Clearing the setup pref also clears hasRunSetupAndTutorial, which blocks launches until
        // setup and tutorial are completed again.
        PlayerPref_HasDoneSetup = false;
        SwitchToCanvas(qrQuestion);
    }

    public void Tutorial_Click()
    {
        PlayerPref_HasDoneTutorial = false;
        SwitchToCanvas(tutorial[0]);
    }

    public void Continue_Click()
    {
        // Update starts the launch on the next frame, but only if setup and tutorial are both
        // done.
        shouldLaunchViewer = true;
    }

    public void Goto_Tutorial_Page(CanvasGroup page)
    {
        SwitchToCanvas(page);
    }

    public void Finished_Tutorial()
    {
        // Completes the gate: with setup already done, hasRunSetupAndTutorial becomes true and a
        // waiting deep-link launch proceeds on the next Update.
        PlayerPref_HasDoneTutorial = true;

        SwitchToCanvas(mainMenu);
    }

    public void GoTo_MainMenu()
    {
        SwitchToCanvas(mainMenu);
    }

    public void OnTourClick()
    {
        Application.OpenURL("http://product-site.example");
    }

    /// <summary>
    /// Toggles the loading-background canvas. SetUIActive(true) hides it when returning to the
    /// menu.
    /// </summary>
    public static void ShowBackground(bool active)
    {
        if (_inst)
        {
            _inst.backgroundCanvas.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// The texture must be non-null. For a 512×256 texture, uvRect becomes 1/512 by 1/256, so the
    /// background stretches a one-texel area from the rect's current x and y. mainImage is sized to
    /// 512×256 pixels.
    /// </summary>
    public static void SetBrandImage(Texture2D texture)
    {
        if (_inst)
        {
            var rect = _inst.backgroundImage.uvRect;

            rect.width = 1.0F / texture.width;
            rect.height = 1.0F / texture.height;

            _inst.backgroundImage.texture = texture;
            _inst.backgroundImage.uvRect = rect;

            _inst.mainImage.texture = texture;
            _inst.mainImage.rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    /// <summary>
    /// The brand image, spinner and loading text are always shown or hidden together.
    /// </summary>
    public static void ShowBrandImage(bool active)
    {
        if (_inst)
        {
            _inst.mainImage.gameObject.SetActive(active);
            _inst.loadingImage.gameObject.SetActive(active);
            _inst.loadingText.gameObject.SetActive(active);
        }
    }

    public static void SetLoadingText(string text)
    {
        if (_inst)
        {
            _inst.loadingText.SetText(text);
        }
    }

    /// <summary>
    /// Sets the flag Update uses to return to the menu. With an empty referer, the message ends
    /// with "from ".
    /// </summary>
    public static void ReportLoadingError()
    {
        if (_inst)
        {
            _inst.hasEncouteredErrorLoadingTour = true;
            _inst.userErrorMessage.text = "There was an error loading the tour from " + _inst.referer;
        }
    }

    public static void ReportLoadingSuccess()
    {
        if (_inst)
        {
            _inst.userErrorMessage.text = string.Empty;
        }
    }

    public static bool continueListening = true;
    public static UdpClient listener;
    public static IPEndPoint groupEP;

    /// <summary>
    /// Set in Start from the OpenedQR pref and consumed by SetUIActive(false).
    /// </summary>
    public bool openIOSQR = false;

    [SerializeField]
    Orient iOSOrientationHackHandler;
}
