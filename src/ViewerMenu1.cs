/*
 * Drives the menu that starts the tour viewer. It fills MenuLauncher.Inst with a base URI, start
 * viewpoint, start yaw and 2D/3D flag, hides the menu camera and canvas, and adds the "Viewer"
 * scene additively. Menu buttons launch at once. A link, read from the Android intent in Start or
 * passed to OpenFromURL, only sets flags. Update acts on those flags once CameraManager.Inst and
 * its gvrViewer exist. loadedScene records whether the viewer is up, and the back button either
 * unloads it or steps back to the welcome panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using UnityEngine.SceneManagement;

public class ViewerMenu1 : MonoBehaviour {
	[SerializeField] Camera cam;
	[SerializeField] Canvas canvas;
	[SerializeField] RectTransform welcomePanel;
	[SerializeField] RectTransform viewerPanel;
	[SerializeField] RectTransform mainPanel;
	[SerializeField] RectTransform urlPanel;
	[SerializeField] RectTransform dirPanel;
	[SerializeField] InputField url;
	[SerializeField] InputField dir;
	[SerializeField] Canvas backgroundCanvas;
	[SerializeField] RawImage backgroundImage;
	[SerializeField] RawImage mainImage;
	/// <summary>
	/// Set in Start, not Awake, so Inst is null and the static helpers below throw until this
	/// component's Start has run.
	/// </summary>
	private static ViewerMenu1 _inst = null;
	public static ViewerMenu1 Inst{
		get{
			return _inst;
		}
	}

	/// <summary>
	/// True from the moment a Viewer load is requested until back or a relaunch unloads it;
	/// OpenFromURL uses it to choose between a first launch and a relaunch.
	/// </summary>
	private bool loadedScene = false;
	/// <summary>
	/// One-shot requests set by a link and consumed by Update: launchViewer opens the viewer,
	/// relaunchViewer redirects or reloads one already open.
	/// </summary>
	private bool launchViewer = false;
	private bool relaunchViewer = false;
	/// <summary>
	/// Values from the most recent link; baseUrl is stored unescaped, the others exactly as they
	/// appear in the link.
	/// </summary>
	private string startUrl = String.Empty;
	private string startViewPoint = String.Empty;
	private string startYaw = String.Empty;
	private string referer = String.Empty;
	/// <summary>
	/// Starts true so the first Update shows the welcome panel, unless a link has already cleared
	/// it to go straight to the viewer.
	/// </summary>
	private bool showWelcome = true;

	void Start () {
		_inst = this;

		UnityEngine.SceneManagement.SceneManager.LoadScene ("Cameras", LoadSceneMode.Additive);

		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		if(unityPlayer != null)
		{
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			if(currentActivity != null)
			{
				AndroidJavaObject intent = currentActivity.Call<AndroidJavaObject>("getIntent");
				if(intent != null)
				{
					string intentData = intent.Call<String>("getDataString");
					if(!String.IsNullOrEmpty(intentData))
					{
						// The query must follow a single '?'; with none or several, the split does
						// not give two parts and the link is ignored. Pairs are separated by ','
						// rather than '&', so "x?baseUrl=a%2Fb,startYaw=90" gives startUrl "a/b"
						// and startYaw "90".
						string[] arguments = intentData.Split( new Char [] { '?'} );
						if(arguments.Length == 2)
						{
							string[] argSet = arguments[1].Split( new Char [] { ','} );
							for(int i=0; i<argSet.Length; i++)
							{
								// A pair whose value itself contains '=' splits into three parts
								// and is skipped, as are unknown keys.
								string[] paramSet = argSet[i].Split( new Char [] { '='} );
								if(paramSet.Length == 2)
								{
									if(paramSet[0] == "baseUrl")
									{
										startUrl = Uri.UnescapeDataString(paramSet[1]);
									}
									else if(paramSet[0] == "startViewPoint")
									{
										startViewPoint = paramSet[1];
									}
									else if(paramSet[0] == "startYaw")
									{
										startYaw = paramSet[1];
									}
									else if(paramSet[0] == "referer")
									{
										referer = paramSet[1];
									}
								}
							}

							// Set whenever the data has the two-part shape, even if no key
							// matched; the fields then stay empty and the base URI becomes just
							// "/".
							launchViewer = true;
							showWelcome = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the welcome panel once. While CameraManager.Inst and its gvrViewer exist, it then
	/// handles back and any pending launch or relaunch; until then the flags wait across frames.
	/// </summary>
	void Update(){
		if (showWelcome) {
			welcomePanel.gameObject.SetActive (true);
			showWelcome = false;
		}

		if (CameraManager.Inst && CameraManager.Inst.gvrViewer) {
			//---------------------------------------------------------
			// Back Button
			//---------------------------------------------------------
			if ((CameraManager.Inst.gvrViewer.isActiveAndEnabled && CameraManager.Inst.gvrViewer.BackButtonPressed) ||
				(!CameraManager.Inst.gvrViewer.isActiveAndEnabled && Input.GetKeyDown (KeyCode.Escape))) {
				// In VR mode the viewer's back button counts, otherwise Escape. With the viewer
				// loaded, back unloads it, leaves VR mode and restores the menu camera and canvas
				// with the panel that was last active; on the menu it returns to the welcome
				// panel.
				if (loadedScene) {
					// unload viewer and bring in cameras for menu
					SceneManager.UnloadSceneAsync ("Viewer");

					CameraManager.Inst.gvrViewer.VRModeEnabled = false;
					cam.gameObject.SetActive (true);
					canvas.gameObject.SetActive (true);
					loadedScene = false;
				} else {
					mainPanel.gameObject.SetActive (false);
					viewerPanel.gameObject.SetActive (false);
					welcomePanel.gameObject.SetActive (true);
				}
			}
			//---------------------------------------------------------
			// Relaunching Viewer app from URL
			//---------------------------------------------------------
			if (launchViewer) {
				// Cleared first so the launch runs once. The steps match OnSceneUnloaded: "/" is
				// appended to startUrl, the menu camera and canvas are hidden, and mainPanel is
				// left active so the menu reappears there after back.
				launchViewer = false;

				MenuLauncher.Inst.in2D = false;

				//---------------------------------------------------------
				// Setup scenes
				//---------------------------------------------------------
				welcomePanel.gameObject.SetActive (false);
				mainPanel.gameObject.SetActive (true);
				urlPanel.gameObject.SetActive (false);

				MenuLauncher.Inst.baseURI = startUrl + "/";
				MenuLauncher.Inst.startViewPoint = startViewPoint;
				MenuLauncher.Inst.startYaw = startYaw;
				MenuLauncher.Inst.launchedFromMenu = true;
				if (cam != null && cam.gameObject != null) {
					cam.gameObject.SetActive (false);
				}
				if (canvas != null && canvas.gameObject != null) {
					canvas.gameObject.SetActive (false);
				}
				loadedScene = true;

				CameraManager.Inst.gvrViewer.Recenter();

				SceneManager.LoadSceneAsync ("Viewer", LoadSceneMode.Additive);  // Additive should work for additional scenes even in expansion
			}
			if (relaunchViewer) {
				relaunchViewer = false;

				// If the link names the tour already loaded, only the viewpoint changes through
				// Navigation.Inst, with no reload; for example startUrl "a/b" matches a baseURI of
				// "a/b/". Otherwise the viewer is unloaded and OnSceneUnloaded loads it again.
				if (MenuLauncher.Inst.baseURI == startUrl + "/") {
					Navigation.Inst.LoadFeatureSpot("move", startViewPoint);
				}
				else {
					// Subscribed before the unload starts so the completion event cannot be
					// missed.
					SceneManager.sceneUnloaded += OnSceneUnloaded;

					// unload viewer and bring in cameras for menu
					SceneManager.UnloadSceneAsync("Viewer");

					CameraManager.Inst.gvrViewer.VRModeEnabled = false;
					cam.gameObject.SetActive(true);
					canvas.gameObject.SetActive(true);
					loadedScene = false;
				}
			}
		}
	}

	/// <summary>
	/// Runs on the first sceneUnloaded event after subscribing, whichever scene it was, and
	/// unsubscribes at once so it acts only once per relaunch. It then repeats the launch steps
	/// from Update with the current link values.
	/// </summary>
	void OnSceneUnloaded(Scene scene)
	{
		SceneManager.sceneUnloaded -= OnSceneUnloaded;

		MenuLauncher.Inst.in2D = false;

		//---------------------------------------------------------
		// Setup scenes
		//---------------------------------------------------------
		welcomePanel.gameObject.SetActive (false);
		mainPanel.gameObject.SetActive (true);
		urlPanel.gameObject.SetActive (false);

		MenuLauncher.Inst.baseURI = startUrl + "/";
		MenuLauncher.Inst.startViewPoint = startViewPoint;
		MenuLauncher.Inst.startYaw = startYaw;
		MenuLauncher.Inst.launchedFromMenu = true;
		if (cam != null && cam.gameObject != null) {
			cam.gameObject.SetActive (false);
		}
		if (canvas != null && canvas.gameObject != null) {
			canvas.gameObject.SetActive (false);
		}
		loadedScene = true;

		CameraManager.Inst.gvrViewer.Recenter();

		SceneManager.LoadSceneAsync ("Viewer", LoadSceneMode.Additive);  // Additive should work for additional scenes even in expansion
	}

	/// <summary>
	/// The four House and Local handlers differ only in root folder and 2D flag: House reads
	/// "Tour/" under Application.streamingAssetsPath, Local under Application.persistentDataPath.
	/// Viewpoint and yaw become null, not the empty strings a link gives.
	/// </summary>
	public void On2DHouseButtonPressed(){
		//---------------------------------------------------------
		// Setup scenes
		//---------------------------------------------------------
		MenuLauncher.Inst.baseURI = Application.streamingAssetsPath + "/Tour/";
		MenuLauncher.Inst.startViewPoint = null;
		MenuLauncher.Inst.startYaw = null;
		MenuLauncher.Inst.launchedFromMenu = true;
		MenuLauncher.Inst.in2D = true;
		if (cam != null && cam.gameObject != null) {
			cam.gameObject.SetActive (false);
		}
		if (canvas != null && canvas.gameObject != null) {
			canvas.gameObject.SetActive (false);
		}
		loadedScene = true;

		CameraManager.Inst.gvrViewer.Recenter();

		SceneManager.LoadSceneAsync ("Viewer", LoadSceneMode.Additive);  // Additive should work for additional scenes even in expansion
	}

	public void On3DHouseButtonPressed(){
		//---------------------------------------------------------
		// Setup scenes
		//---------------------------------------------------------
		MenuLauncher.Inst.baseURI = Application.streamingAssetsPath + "/Tour/";
		MenuLauncher.Inst.startViewPoint = null;
		MenuLauncher.Inst.startYaw = null;
		MenuLauncher.Inst.launchedFromMenu = true;
		MenuLauncher.Inst.in2D = false;
		if (cam != null && cam.gameObject != null) {
			cam.gameObject.SetActive (false);
		}
		if (canvas != null && canvas.gameObject != null) {
			canvas.gameObject.SetActive (false);
		}
		loadedScene = true;

		CameraManager.Inst.gvrViewer.Recenter();

		SceneManager.LoadSceneAsync ("Viewer", LoadSceneMode.Additive);  // Additive should work for additional scenes even in expansion
	}

	public void On2DLocalButtonPressed(){
		//---------------------------------------------------------
		// Setup scenes
		//---------------------------------------------------------
		MenuLauncher.Inst.baseURI = Application.persistentDataPath + "/Tour/";
		MenuLauncher.Inst.startViewPoint = null;
		MenuLauncher.Inst.startYaw = null;
		MenuLauncher.Inst.launchedFromMenu = true;
		MenuLauncher.Inst.in2D = true;
		if (cam != null && cam.gameObject != null) {
			cam.gameObject.SetActive (false);
		}
		if (canvas != null && canvas.gameObject != null) {
			canvas.gameObject.SetActive (false);
		}
		loadedScene = true;

		CameraManager.Inst.gvrViewer.Recenter();

		SceneManager.LoadSceneAsync ("Viewer", LoadSceneMode.Additive);  // Additive should work for additional scenes even in expansion
	}

	public void On3DLocalButtonPressed(){
		//---------------------------------------------------------
		// Setup scenes
		//---------------------------------------------------------
		MenuLauncher.Inst.baseURI = Application.persistentDataPath + "/Tour/";
		MenuLauncher.Inst.launchedFromMenu = true;
		MenuLauncher.Inst.startViewPoint = null;
		MenuLauncher.Inst.startYaw = null;
		MenuLauncher.Inst.in2D = false;
		if (cam != null && cam.gameObject != null) {
			cam.gameObject.SetActive (false);
		}
		if (canvas != null && canvas.gameObject != null) {
			canvas.gameObject.SetActive (false);
		}
		loadedScene = true;

		CameraManager.Inst.gvrViewer.Recenter();

		SceneManager.LoadSceneAsync ("Viewer", LoadSceneMode.Additive);  // Additive should work for additional scenes even in expansion
	}

	/// <summary>
	/// The Dir and Url buttons only record the 2D/3D choice and open the input panel; the OK
	/// handlers use the in2D set here.
	/// </summary>
	public void On2DDirButtonPressed(){
		MenuLauncher.Inst.in2D = true;
		mainPanel.gameObject.SetActive (false);
		dirPanel.gameObject.SetActive (true);
	}

	public void On3DDirButtonPressed(){
		MenuLauncher.Inst.in2D = false;
		mainPanel.gameObject.SetActive (false);
		dirPanel.gameObject.SetActive (true);
	}

	public void On2DUrlButtonPressed(){
		MenuLauncher.Inst.in2D = true;
		mainPanel.gameObject.SetActive (false);
		urlPanel.gameObject.SetActive (true);
	}

	public void On3DUrlButtonPressed(){
		MenuLauncher.Inst.in2D = false;
		mainPanel.gameObject.SetActive (false);
		urlPanel.gameObject.SetActive (true);
	}

	/// <summary>
	/// Uses the typed text as the base URI exactly as entered, with no "/" appended, unlike the
	/// link path. mainPanel is reactivated first so it is what shows when back restores the canvas.
	/// </summary>
	public void OnUrlOKButtonPressed(){
		mainPanel.gameObject.SetActive (true);
		urlPanel.gameObject.SetActive (false);

		//---------------------------------------------------------
		// Setup scenes
		//---------------------------------------------------------
		MenuLauncher.Inst.baseURI = url.text;
		MenuLauncher.Inst.startViewPoint = null;
		MenuLauncher.Inst.startYaw = null;
		MenuLauncher.Inst.launchedFromMenu = true;
		if (cam != null && cam.gameObject != null) {
			cam.gameObject.SetActive (false);
		}
		if (canvas != null && canvas.gameObject != null) {
			canvas.gameObject.SetActive (false);
		}
		loadedScene = true;

		CameraManager.Inst.gvrViewer.Recenter();

		SceneManager.LoadSceneAsync ("Viewer", LoadSceneMode.Additive);  // Additive should work for additional scenes even in expansion
	}

	public void OnUrlCancelButtonPressed(){
		mainPanel.gameObject.SetActive (true);
		urlPanel.gameObject.SetActive (false);
	}

	/// <summary>
	/// Builds the base URI inside persistentDataPath from the typed folder name; "MyTour" gives
	/// persistentDataPath + "/MyTour/".
	/// </summary>
	public void OnDirOKButtonPressed(){
		mainPanel.gameObject.SetActive (true);
		dirPanel.gameObject.SetActive (false);

		//---------------------------------------------------------
		// Setup scenes
		//---------------------------------------------------------
		MenuLauncher.Inst.baseURI = Application.persistentDataPath + "/" + dir.text + "/";
		MenuLauncher.Inst.startViewPoint = null;
		MenuLauncher.Inst.startYaw = null;
		MenuLauncher.Inst.launchedFromMenu = true;
		if (cam != null && cam.gameObject != null) {
			cam.gameObject.SetActive (false);
		}
		if (canvas != null && canvas.gameObject != null) {
			canvas.gameObject.SetActive (false);
		}
		loadedScene = true;

		CameraManager.Inst.gvrViewer.Recenter();

		SceneManager.LoadSceneAsync ("Viewer", LoadSceneMode.Additive);  // Additive should work for additional scenes even in expansion
	}

	public void OnDirCancelButtonPressed(){
		mainPanel.gameObject.SetActive (true);
		dirPanel.gameObject.SetActive (false);
	}

	public void OnScanButtonPresses(){
		CameraManager.Inst.gvrViewer.VRSelected = true;
		CameraManager.Inst.gvrViewer.ShowSettingsDialog();
		welcomePanel.gameObject.SetActive (false);
		mainPanel.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Opens the panel of device profile buttons; each profile handler below applies its profile
	/// and returns to the main panel.
	/// </summary>
	public void OnViewerButtonPressed(){
		// show device selector
		CameraManager.Inst.gvrViewer.VRSelected = true;
		welcomePanel.gameObject.SetActive (false);
		viewerPanel.gameObject.SetActive(true);
	}
	
	public void OnCallibratedButtonPressed(){
		welcomePanel.gameObject.SetActive (false);
		mainPanel.gameObject.SetActive (true);
	}

	public void OnDefaultCardboardButtonPressed(){
		CameraManager.Inst.gvrViewer.SetDeviceProfile (Gvr.Internal.GvrDeviceProfile.DEVICE_DEFAULT);
		viewerPanel.gameObject.SetActive (false);
		mainPanel.gameObject.SetActive (true);
	}
	
	public void OnCardboardV1ButtonPressed(){
		CameraManager.Inst.gvrViewer.SetDeviceProfile (Gvr.Internal.GvrDeviceProfile.DEVICE_CARDBOARDV1);
		viewerPanel.gameObject.SetActive (false);
		mainPanel.gameObject.SetActive (true);
	}
	
	public void OnCardboardV2ButtonPressed(){
		CameraManager.Inst.gvrViewer.SetDeviceProfile (Gvr.Internal.GvrDeviceProfile.DEVICE_CARDBOARDV2);
		viewerPanel.gameObject.SetActive (false);
		mainPanel.gameObject.SetActive (true);
	}
	
	public void OnPasonoMiButtonPressed(){
		CameraManager.Inst.gvrViewer.SetDeviceProfile (Gvr.Internal.GvrDeviceProfile.DEVICE_PLASTIC);
		viewerPanel.gameObject.SetActive (false);
		mainPanel.gameObject.SetActive (true);
	}
	
	public void OnNoDistortionButtonPressed(){
		CameraManager.Inst.gvrViewer.SetDeviceProfile (Gvr.Internal.GvrDeviceProfile.DEVICE_NODISTORTION);
		viewerPanel.gameObject.SetActive (false);
		mainPanel.gameObject.SetActive (true);
	}

	/// <summary>
	/// Parses the same link format as Start. Only startYaw is reset beforehand, so a link that
	/// omits baseUrl, startViewPoint or referer keeps the earlier value.
	/// </summary>
	public void OpenFromURL(string arguments){
		if(!String.IsNullOrEmpty(arguments))
		{
			string[] parts = arguments.Split( new Char [] { '?'} );
			if(parts.Length == 2)
			{
				// A link without a start yaw starts at the viewpoint's own.
				startYaw = String.Empty;
				string[] argSet = parts[1].Split( new Char [] { ','} );
				for(int i=0; i<argSet.Length; i++)
				{
					string[] paramSet = argSet[i].Split( new Char [] { '='} );
					if(paramSet.Length == 2)
					{
						if(paramSet[0] == "baseUrl")
						{
							startUrl = Uri.UnescapeDataString(paramSet[1]);
						}
						else if(paramSet[0] == "startViewPoint")
						{
							startViewPoint = paramSet[1];
						}
						else if(paramSet[0] == "startYaw")
						{
							startYaw = paramSet[1];
						}
						else if(paramSet[0] == "referer")
						{
							referer = paramSet[1];
						}
					}
				}

				// With the viewer up, the request goes through relaunchViewer so Update can
				// redirect or reload it; otherwise it is a first launch and the welcome panel is
				// skipped.
				if (loadedScene) {
					relaunchViewer = true;
				}
				else {
					launchViewer = true;
					showWelcome = false;
				}
			}
		}
	}
	public static void ShowBackground(bool active){
		_inst.backgroundCanvas.gameObject.SetActive (active);
	}

	/// <summary>
	/// The background's uvRect keeps its x and y but spans one texel: a 256x128 texture gives width
	/// 1/256 ≈ 0.0039 and height 1/128 ≈ 0.0078. The background therefore shows about the colour at
	/// that point, while mainImage shows the whole texture at its pixel size.
	/// </summary>
	public static void SetBrandImage(Texture2D  texture){
		Rect rect = _inst.backgroundImage.uvRect;
		rect.width = 1f / (texture.width);
		rect.height = 1f / (texture.height);
		_inst.backgroundImage.texture = texture;
		_inst.backgroundImage.uvRect = rect;


		_inst.mainImage.texture = texture;
		_inst.mainImage.rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
	}
	public static void ShowBrandImage(bool active){
		_inst.mainImage.gameObject.SetActive (active);
	}
}
