/*
 * Shows a tour's floor plans in two forms: a 2D image with clickable features on a UI canvas, and
 * a 3D quad with gaze-selected spots and floor buttons. Initialise starts loading the button image
 * and three spot icons. Once all three icons have arrived, LoadFloorPlans fills the per-floor
 * slots, builds menus and buttons, and loads each floor image from local storage or waits for
 * Downloaded. Each loaded image creates that floor's features and spots, and when the load counter
 * reaches three per viewpoint, UpdateFloor shows a floor. Per-floor state sits in parallel lists
 * indexed by position in floorPlanData, and CheckFloorPlanSpots3D and UpdateLookAt together turn a
 * steady gaze into an action after a dwell time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Scripts.DataFileTypes;

using TMPro;

public class FloorPlanManager : MonoBehaviour
{
	[SerializeField]
	private RectTransform floorPlanButton;
	[SerializeField]
	private RectTransform panel;
	[SerializeField]
	private RectTransform floorPlanPanel;
	[SerializeField]
	private RectTransform floorPlan;
	[SerializeField]
	private Canvas menuCanvas;
	[SerializeField]
	private Canvas floorPlanCanvas;
	[SerializeField]
	private RectTransform floorPlanMenuContent;
	[SerializeField]
	private FloorPlanFeature floorPlanFeaturePrefab;
	[SerializeField]
	private FloorPlanMenu floorPlanMenuPrefab;
	[SerializeField]
	private FloorPlanSpot floorPlanSpotPrefab;
	[SerializeField]
	private MeshRenderer floorPlanQuad;
	[SerializeField]
	private Transform vrFloorPlanRoot;

	[SerializeField]
	private TextMeshPro exitButton;
	[SerializeField]
	private MeshRenderer exitButtonBackground;
	[SerializeField]
	private TextMeshPro floorButtonPrefab;
	[SerializeField]
	private MeshRenderer floorButtonBackgroundPrefab;

	/// <summary>
	/// Prefix for locally stored floor images; LoadFloorPlans appends "floorplans/&lt;id&gt;.jpg"
	/// with no separator, so the value must already end with one.
	/// </summary>
	private string persistantDataLocation = string.Empty;

	private List<FloorPlanData> floorPlanData;
	float floorSize = 1.0f;
	/// <summary>
	/// Multiplier for the 3D spot size: LoadedFPFeatureBytes makes each spot 2 × floorIconSize
	/// units high.
	/// </summary>
	float floorIconSize = 1.0f;
	/// <summary>
	/// These six lists are parallel, with one slot per floorPlanData entry, zero-filled by
	/// LoadFloorPlans. Width and height are the image size in pixels and stay 0 until that floor's
	/// image loads, which UpdateFloor uses as its "not loaded" test. MinX, MinY, DiffX and DiffY
	/// map normalised viewpoint offsets to panel coordinates.
	/// </summary>
	private List<float> floorPlanMinX = new List<float>();
	private List<float> floorPlanMinY = new List<float>();
	private List<float> floorPlanDiffX = new List<float>();
	private List<float> floorPlanDiffY = new List<float>();
	private List<float> floorPlanWidth = new List<float>();
	private List<float> floorPlanHeight = new List<float>();
	/// <summary>
	/// Uniform scale last applied to the 2D floor image by UpdateFloorPlanPosition.
	/// </summary>
	float imageScale = 1.0f;
	[SerializeField]
	private DownloadManager downloadManager;
	/// <summary>
	/// Either "default", which selects the bundled button image, or a path that Initialise appends
	/// directly to baseURL.
	/// </summary>
	string floorPlanImage = string.Empty;
	
	[SerializeField]
	Navigation navigation;
	[SerializeField]
	FeatureSpotManager featureSpotManager;
	[SerializeField]
	CubeEnvironmentManager cubeEnvironmentManager;
	
	
	string baseURL = string.Empty;
	/// <summary>
	/// Floor id requested for display; UpdateFloor compares it with currentFloor and switches only
	/// when they differ.
	/// </summary>
	string nextFloor = string.Empty;
	/// <summary>
	/// Id of the viewpoint most recently passed to Load, stored as a string.
	/// </summary>
	internal string currentViewPoint = string.Empty;
	/// <summary>
	/// Floor id that contains the current viewpoint; opening the plan always starts on this floor.
	/// </summary>
	string currentViewPointFloor = string.Empty;
	string currentFloor = string.Empty;
	/// <summary>
	/// Index into floorPlanData of the displayed floor, or -1 before any floor has been shown.
	/// </summary>
	public int currentFloorIndex = -1;
	
	/// <summary>
	/// One of eight anchor names matched in UpdateFloorPlanButtonPosition; any other value centres
	/// the button.
	/// </summary>
	string position = "Center";
	float guiBorderWidth = 10.0f;
	float guiBorderHeight = 10.0f;
	float guiScale = 0.25f;
	bool loadedFloorPlanButton = false;
	bool loadedFloorPlans = false;
	/// <summary>
	/// Load progress: each viewpoint contributes three to the loaded count, and floors count as
	/// ready once the loaded count equals three times numFloorPlanFeaturesToLoad.
	/// </summary>
	int numFloorPlanFeaturesLoaded = 0;
	int numFloorPlanFeaturesToLoad = 0;
	


	/// <summary>
	/// Panel and button sizes cached at the last layout; Update compares the live panel rects with
	/// these to detect a resize.
	/// </summary>
	private float panelWidth;
	private float panelHeight;
	private float floorPlanPanelWidth;
	private float floorPlanPanelHeight;
	private float floorPlanButtonWidth;
	private float floorPlanButtonHeight;

	/// <summary>
	/// Per-floor sprite and texture made from each floor image, at the same index as floorPlanData;
	/// both lists are destroyed in Reset and OnDestroy.
	/// </summary>
	private List<Sprite> createdFloorPlanSprites = new List<Sprite>();
	private List<Texture2D> createdFloorPlanTextures = new List<Texture2D>();
	/// <summary>
	/// Sprite and texture for the floor plan button image.
	/// </summary>
	private Sprite createdSprite;
	private Texture2D createdTexture;

	private List<FloorPlanMenu> createdFloorPlanMenus = new List<FloorPlanMenu>();

	/// <summary>
	/// Outer index is the floor and inner index is the viewpoint. A floor's spot materials line up
	/// one to one with its spots, because LoadFloorPlanFeatures adds them together.
	/// </summary>
	private List<List<FloorPlanSpot>> createdFloorPlanSpots = new List<List<FloorPlanSpot>>();
	private List<List<FloorPlanFeature>> createdFloorPlanFeatures = new List<List<FloorPlanFeature>>();
	private List<List<Material>> createdFloorPlanSpotMaterials = new List<List<Material>>();

	/// <summary>
	/// One VR text button, background and instanced background material per floor, in floorPlanData
	/// order.
	/// </summary>
	private List<TextMeshPro> createdFloorPlanButtons = new List<TextMeshPro>();
	private List<MeshRenderer> createdFloorPlanButtonBackgrounds = new List<MeshRenderer>();
	private List<Material> createdFloorPlanButtonBackgroundMaterials = new List<Material>();
	
	/// <summary>
	/// Spot index under gaze on the current floor, or -1. The mode is -1 for none, 0 while hovered
	/// and 1 once activated.
	/// </summary>
	public int currentFloorPlanSpotIndex = -1;
	public int currentFloorPlanSpotMode = -1;
	/// <summary>
	/// Dwell time in seconds before a gazed spot or button acts.
	/// </summary>
	float floorPlanSpotActivationTime = 1.5f;
	float currentFloorPlanSpotTime;
	/// <summary>
	/// Gazed VR button: 0 is the exit button, i + 1 is floor button i, and -1 is none.
	/// </summary>
	private int currentFloorPlanButtonIndex = -1;
	
	/// <summary>
	/// Spot left showing the click texture after a gaze activation; the next UpdateFloor restores
	/// its normal texture and clears both indices.
	/// </summary>
	int oldFloorIndex = -1;
	int oldSpotIndex = -1;

	/// <summary>
	/// Instance of the quad's material (Renderer.material returns a per-renderer copy), so it is
	/// destroyed by this component.
	/// </summary>
	private Material floorPlanMaterial;
	private Material exitButtonBackgroundMaterial;
	
	/// <summary>
	/// Floor id mapped to floor index for floors whose image was not yet downloaded when
	/// LoadFloorPlans ran; Downloaded consumes each entry once.
	/// </summary>
	private Dictionary<string, int> downloadWait = new Dictionary<string, int>();
	
	/// <summary>
	/// Spot icons for the normal, gazed and activated states, shared by all spots through their
	/// materials.
	/// </summary>
	private Texture2D featureTexture;
	private Texture2D hoverTexture;
	private Texture2D clickTexture;
	private bool loadedFeatureTextureData = false;
	private bool loadedHoverTextureData = false;
	private bool loadedClickTextureData = false;
	
	/// <summary>
	/// Set in Start, so Inst is null until this component's Start has run.
	/// </summary>
	private static FloorPlanManager _inst = null;
	public static FloorPlanManager Inst
	{
		get { return _inst; }
	}
	
	/// <summary>
	/// Highest gaze-to-target cosine found by the last CheckFloorPlanSpots3D, or 0 after an
	/// activation.
	/// </summary>
	public float CurrentDPAngle
	{
		get { return currentDPAngle; }
		set { currentDPAngle = value; }
	}
	
	/// <summary>
	/// Dwell progress from 0 to 1, recomputed every frame by UpdateLookAt.
	/// </summary>
	public float CurrentFill
	{
		get { return currentFill; }
		set { currentFill = value; }
	}
	
	float currentDPAngle = 0.0f;
	float currentFill = 0.0f;
	/// <summary>
	/// Gate for CheckFloorPlanSpots3D; an activation clears it, so gaze testing stops until
	/// SetInteract3D(true).
	/// </summary>
	bool interact3D = false;

	/// <summary>
	/// Selection and reticle cones as half-angles; the cosines let the gaze test compare dot
	/// products of unit vectors directly.
	/// </summary>
	float lookAtAngleRadians = 0.0f;
	float showAngleRadians = 0.0f;
	float cosLookAt = 0.0f;
	float cosShow = 0.0f;
	
	public bool showReticle = false;

	/// <summary>
	/// True in mono mode; HideFloorPlan restores the menu canvas only then.
	/// </summary>
	bool mono = true;
	
	void  Start ()
	{
		_inst = this;

		// A dot product above cos(3°), about 0.99863, means the target is within 3° of the gaze
		// and can be selected. Above cos(4°), about 0.99756, the reticle is shown.
		lookAtAngleRadians = 3.0f * Mathf.Deg2Rad;
		showAngleRadians = 4.0f * Mathf.Deg2Rad;
		
		cosLookAt = Mathf.Cos(lookAtAngleRadians);
		cosShow = Mathf.Cos(showAngleRadians);
		
		// Taking .material instances it, so the colour changes for exit-button highlighting touch
		// only this renderer.
		exitButtonBackgroundMaterial = exitButtonBackground.material;
		exitButtonBackgroundMaterial.color = new Color32(38, 58, 54, 255);
	}

	void  Update ()
	{
		if (loadedFloorPlanButton)
		{
			// The button is re-laid out only when the panel size differs from the size cached at
			// the last layout.
			if (panel.rect.width != panelWidth || panel.rect.height != panelHeight)
			{
				UpdateFloorPlanButtonPosition();
			}
		}
		if (loadedFloorPlans)
		{
			if (floorPlanPanel.rect.width != floorPlanPanelWidth || floorPlanPanel.rect.height != floorPlanPanelHeight)
			{
				// Both updates index the per-floor lists by currentFloorIndex, so they are skipped
				// until a floor is shown.
				if (currentFloorIndex != -1)
				{
					UpdateFloorPlanPositions();
					UpdateFloorPlanFeaturePositions();
				}
			}
		}
		// Runs every frame so the dwell timer advances even when no resize happens.
		UpdateLookAt();
	}
	
	public void Initialise(TourData tourData, string baseURL, string pdl)
	{
		// Stores tour settings, then starts four asynchronous loads: the button image and the
		// normal, hover and click spot icons. The floor plans themselves load only after all three
		// icons have arrived.
		persistantDataLocation = pdl;
		floorSize = tourData.options.floorSize;
		floorIconSize = tourData.options.floorIconSize;
		loadedFloorPlanButton = false;
		floorPlanData = tourData.floorplans;
		floorPlanImage = tourData.property.floorPlanImage;
		position = tourData.options.floorPlanPosition;
		guiBorderWidth = tourData.options.guiBorderWidth;
		guiBorderHeight = tourData.options.guiBorderHeight;
		guiScale = tourData.options.guiScale;
		this.baseURL = baseURL;
		
		// Set again on every Initialise, so a tour without the flag clears a value left by an
		// earlier tour.
		ignoreFloorPlan = false;
		if (tourData.ignoreFloorPlan)
		{
			ignoreFloorPlan = true;
		}

		// An empty image name falls back to "default", so the button image is always requested.
		if (string.IsNullOrEmpty(floorPlanImage))
		{
			floorPlanImage = "default";
		}

		if (!string.IsNullOrEmpty(floorPlanImage))
		{
			string fpLocation = string.Empty;
			
			if (floorPlanImage == "default")
			{
				fpLocation = Application.streamingAssetsPath + "/Textures/Global/floorplan.png";
			}
			else
			{
				fpLocation = string.Format("{0}{1}", baseURL, floorPlanImage);
			}
			WWWLoader.Inst.LoadBytes(fpLocation, LoadedFloorPlanButtonBytes);
		}

		// Taken here, once per Initialise, because Reset destroys the previous instance.
		floorPlanMaterial = floorPlanQuad.material;

		// Cleared before the icon requests, because each callback sets its own flag and whichever
		// arrives last starts LoadFloorPlans; arrival order does not matter.
		loadedFeatureTextureData = false;
		loadedHoverTextureData = false;
		loadedClickTextureData = false;
		
		string location = Application.streamingAssetsPath + "/Textures/Global/viewpoint.png";
		WWWLoader.Inst.LoadBytes(location, LoadedFeatureTextureBytes);
		
		location = Application.streamingAssetsPath + "/Textures/Global/viewpoint_hover.png";
		WWWLoader.Inst.LoadBytes(location, LoadedHoverTextureBytes);
		
		location = Application.streamingAssetsPath + "/Textures/Global/viewpoint_click.png";
		WWWLoader.Inst.LoadBytes(location, LoadedClickTextureBytes);
	}
	
	public void LoadedFeatureTextureBytes(byte[] bytes)
	{
		// UnityEngine.Object's bool conversion is false once the component is destroyed, so a load
		// that finishes after destruction does nothing.
		if (!this)
		{
			return;
		}

		// The 8×8 size is only a placeholder; LoadImage resizes the texture to the decoded image.
		featureTexture = new Texture2D(8, 8);
		featureTexture.wrapMode = TextureWrapMode.Clamp;
		featureTexture.LoadImage(bytes);
		
		lock (this)
		{
		// Whichever of the three icon callbacks completes the set triggers LoadFloorPlans.
		loadedFeatureTextureData = true;
		if (loadedFeatureTextureData && loadedHoverTextureData && loadedClickTextureData)
		{
			LoadFloorPlans();
		}
		}
	}
	
	public void LoadedHoverTextureBytes(byte[] bytes)
	{
		if (!this)
		{
			return;
		}

		hoverTexture = new Texture2D(8, 8);
		hoverTexture.wrapMode = TextureWrapMode.Clamp;
		hoverTexture.LoadImage(bytes);
		
		lock (this)
		{
		loadedHoverTextureData = true;
		if (loadedFeatureTextureData && loadedHoverTextureData && loadedClickTextureData)
		{
			LoadFloorPlans();
		}
		}
	}
	
	public void LoadedClickTextureBytes(byte[] bytes)
	{
		// Same destroyed-component guard as the other load callbacks.
		if (!this)
		{
			return;
		}
		clickTexture = new Texture2D(8, 8);
		clickTexture.wrapMode = TextureWrapMode.Clamp;
		clickTexture.LoadImage(bytes);
		lock (this)
		{
			loadedClickTextureData = true;
			if (loadedFeatureTextureData && loadedHoverTextureData && loadedClickTextureData)
			{
				LoadFloorPlans();
			}
		}
	}
	
	public void LoadedFloorPlanButtonBytes(byte[] bytes)
	{
		if (!this)
		{
			return;
		}
		
		// sizeDelta gets the full pixel size while the layout step scales by guiScale. For
		// example, a 200×160 image with guiScale 0.25 is drawn 50×40, which is the size stored for
		// placement.
		Texture2D tempTexture = new Texture2D(8, 8);
		tempTexture.wrapMode = TextureWrapMode.Clamp;
		tempTexture.LoadImage(bytes);
		// Kept so Reset and OnDestroy can destroy it.
		createdTexture = tempTexture;
		
		Sprite loadedSprite = Sprite.Create(tempTexture, new Rect(0.0f, 0.0f, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
		floorPlanButtonWidth = tempTexture.width * guiScale;
		floorPlanButtonHeight = tempTexture.height * guiScale;
		floorPlanButton.sizeDelta = new Vector2(tempTexture.width, tempTexture.height);
		
		Image imageComponent = floorPlanButton.GetComponent<Image>();
		imageComponent.sprite = loadedSprite;

		loadedFloorPlanButton = true;
		// Layout runs only after loadedFloorPlanButton is set, because
		// UpdateFloorPlanButtonPosition does nothing without it.
		UpdateFloorPlanButtonPosition();

		createdSprite = loadedSprite;

		imageComponent.gameObject.SetActive(true);
	}

	public void UpdateFloorPlanButtonPosition()
	{
		if (loadedFloorPlanButton)
		{
			panelWidth = panel.rect.width;
			panelHeight = panel.rect.height;

			//TopLeft, TopRight, BottomLeft, BottomRight
			float panelHalfWidth = panelWidth / 2.0f;
			float panelHalfHeight = panelHeight / 2.0f;
			// The button centre sits the border plus half the scaled button size in from the
			// chosen edge. For example, with an 800×600 panel, border 10 and a 50×40 button,
			// TopLeft gives x = -400 + 10 + 25 = -365 and y = 300 - (10 + 20) = 270.
			floorPlanButton.localScale = new Vector3(guiScale, guiScale, 1.0f);
			if (position == "TopLeft")
			{
				floorPlanButton.localPosition = new Vector3(-panelHalfWidth + (guiBorderWidth + floorPlanButtonWidth / 2.0f), panelHalfHeight - (guiBorderHeight + floorPlanButtonHeight / 2.0f), 0.0f);
			}
			else if (position == "TopRight")
			{
				floorPlanButton.localPosition = new Vector3(panelHalfWidth - (guiBorderWidth + floorPlanButtonWidth / 2.0f), panelHalfHeight - (guiBorderHeight + floorPlanButtonHeight / 2.0f), 0.0f);
			}
			else if (position == "BottomLeft")
			{
				floorPlanButton.localPosition = new Vector3(-panelHalfWidth + (guiBorderWidth + floorPlanButtonWidth / 2.0f),	-panelHalfHeight + (guiBorderHeight + floorPlanButtonHeight / 2.0f),	0.0f);
			}
			else if (position == "BottomRight")
			{
				floorPlanButton.localPosition = new Vector3(panelHalfWidth - (guiBorderWidth + floorPlanButtonWidth / 2.0f),	-panelHalfHeight + (guiBorderHeight + floorPlanButtonHeight / 2.0f),	0.0f);
			}
			else if (position == "Top")
			{
				floorPlanButton.localPosition = new Vector3(0.0f, panelHalfHeight - (guiBorderHeight + floorPlanButtonHeight / 2.0f), 0.0f);
			}
			else if (position == "Bottom")
			{
				floorPlanButton.localPosition = new Vector3(0.0f, -panelHalfHeight + (guiBorderHeight + floorPlanButtonHeight / 2.0f), 0.0f);
			}
			else if (position == "Left")
			{
				floorPlanButton.localPosition = new Vector3(-panelHalfWidth + (guiBorderWidth + floorPlanButtonWidth / 2.0f), 0.0f, 0.0f);
			}
			else if (position == "Right")
			{
				floorPlanButton.localPosition = new Vector3(panelHalfWidth - (guiBorderWidth + floorPlanButtonWidth / 2.0f), 0.0f, 0.0f);
			}
			else
			{
				floorPlanButton.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			}
		}
	}
	
	void OnDestroy()
	{
		// Releases everything the manager created, in the same order as Reset: icons, per-floor
		// lists, spots and their materials, features, the quad material, floor sprites and
		// textures, menus, the button sprite and texture, and the VR floor buttons.
		loadedFeatureTextureData = false;
		loadedHoverTextureData = false;
		loadedClickTextureData = false;
		
		Destroy(featureTexture);
		Destroy (hoverTexture);
		Destroy (clickTexture);
		
		loadedFloorPlans = false;
		nextFloor = string.Empty;
		currentViewPointFloor = string.Empty;
		currentFloorIndex = -1;
		oldFloorIndex = -1;
		oldSpotIndex = -1;
		numFloorPlanFeaturesLoaded = 0;
		numFloorPlanFeaturesToLoad = 0;
		
		floorPlanMinX.Clear();
		floorPlanMinY.Clear();
		floorPlanDiffX.Clear();
		floorPlanDiffY.Clear();
		floorPlanWidth.Clear();
		floorPlanHeight.Clear();

		// Materials go before the spot objects; both lists are nested per floor, so each inner
		// list is cleared before the outer one.
		for (int i = 0; i < createdFloorPlanSpotMaterials.Count; i++)
		{
			for (int j = 0; j < createdFloorPlanSpotMaterials[i].Count; j++)
			{
				if (createdFloorPlanSpotMaterials[i][j] != null)
				{
					Destroy (createdFloorPlanSpotMaterials[i][j]);
				}
			}
			createdFloorPlanSpotMaterials[i].Clear();
		}
		createdFloorPlanSpotMaterials.Clear();

		for (int i = 0; i < createdFloorPlanSpots.Count; i++)
		{
			for (int j = 0; j < createdFloorPlanSpots[i].Count; j++)
			{
				if (createdFloorPlanSpots[i][j] != null)
				{
					Destroy(createdFloorPlanSpots[i][j].gameObject);
				}
			}
			createdFloorPlanSpots[i].Clear();
		}
		createdFloorPlanSpots.Clear();

		DestroyFloorPlanFeatures();

		// Destroying the instanced material does not affect the quad's shared material.
		Destroy(floorPlanMaterial);
		for (int i = 0; i < createdFloorPlanSprites.Count; i++)
		{
			Destroy(createdFloorPlanSprites[i]);
		}
		createdFloorPlanSprites.Clear();
		for (int i = 0; i < createdFloorPlanTextures.Count; i++)
		{
			Destroy(createdFloorPlanTextures[i]);
		}
		createdFloorPlanTextures.Clear();
		
		for (int i = 0; i < createdFloorPlanMenus.Count; i++)
		{
			if (createdFloorPlanMenus[i] != null)
			{
				Destroy(createdFloorPlanMenus[i].gameObject);
			}
		}
		createdFloorPlanMenus.Clear();

		Destroy(createdSprite);
		Destroy(createdTexture);
		
		for (int i = 0; i < createdFloorPlanButtons.Count; i++)
		{
			Destroy(createdFloorPlanButtons[i]);
		}
		for (int i = 0; i < createdFloorPlanButtonBackgroundMaterials.Count; i++)
		{
			Destroy(createdFloorPlanButtonBackgroundMaterials[i]);
		}
		for (int i = 0; i < createdFloorPlanButtonBackgrounds.Count; i++)
		{
			Destroy(createdFloorPlanButtonBackgrounds[i].gameObject);
		}
	}

	public void Reset()
	{
		// Returns the manager to its pre-Initialise state so another tour can be loaded. Unity
		// objects created with new or Instantiate are destroyed explicitly, and every list is
		// emptied so LoadFloorPlans can refill the slots by index.
		loadedFeatureTextureData = false;
		loadedHoverTextureData = false;
		loadedClickTextureData = false;
		
		Destroy(featureTexture);
		Destroy (hoverTexture);
		Destroy (clickTexture);
		
		loadedFloorPlans = false;
		nextFloor = string.Empty;
		// Clearing currentFloor means the next UpdateFloor treats any requested floor as a change.
		currentFloor = string.Empty;
		currentViewPointFloor = string.Empty;
		currentFloorIndex = -1;
		oldFloorIndex = -1;
		oldSpotIndex = -1;
		numFloorPlanFeaturesLoaded = 0;
		numFloorPlanFeaturesToLoad = 0;
		
		floorPlanMinX.Clear();
		floorPlanMinY.Clear();
		floorPlanDiffX.Clear();
		floorPlanDiffY.Clear();
		floorPlanWidth.Clear();
		floorPlanHeight.Clear();
		
		for (int i = 0; i < createdFloorPlanSpotMaterials.Count; i++)
		{
			for (int j = 0; j < createdFloorPlanSpotMaterials[i].Count; j++)
			{
				if (createdFloorPlanSpotMaterials[i][j] != null)
				{
					Destroy (createdFloorPlanSpotMaterials[i][j]);
				}
			}
			createdFloorPlanSpotMaterials[i].Clear();
		}
		createdFloorPlanSpotMaterials.Clear();
		
		for (int i = 0; i < createdFloorPlanSpots.Count; i++)
		{
			for (int j = 0; j < createdFloorPlanSpots[i].Count; j++)
			{
				if (createdFloorPlanSpots[i][j] != null)
				{
					Destroy(createdFloorPlanSpots[i][j].gameObject);
				}
			}
			createdFloorPlanSpots[i].Clear();
		}
		createdFloorPlanSpots.Clear();

		DestroyFloorPlanFeatures();
		
		// floorPlanMaterial is re-taken from the quad in the next Initialise.
		Destroy(floorPlanMaterial);
		for (int i = 0; i < createdFloorPlanSprites.Count; i++)
		{
			Destroy(createdFloorPlanSprites[i]);
		}
		createdFloorPlanSprites.Clear();
		for (int i = 0; i < createdFloorPlanTextures.Count; i++)
		{
			Destroy(createdFloorPlanTextures[i]);
		}
		createdFloorPlanTextures.Clear();


		for (int i = 0; i < createdFloorPlanMenus.Count; i++)
		{
			Destroy (createdFloorPlanMenus[i].gameObject);
		}
		createdFloorPlanMenus.Clear();

		Destroy(createdSprite);
		Destroy(createdTexture);

		// Buttons, background materials and background objects are three parallel lists, all
		// cleared here.
		for (int i = 0; i < createdFloorPlanButtons.Count; i++)
		{
			Destroy(createdFloorPlanButtons[i].gameObject);
		}
		createdFloorPlanButtons.Clear();
		for (int i = 0; i < createdFloorPlanButtonBackgroundMaterials.Count; i++)
		{
			Destroy(createdFloorPlanButtonBackgroundMaterials[i]);
		}
		createdFloorPlanButtonBackgroundMaterials.Clear();
		for (int i = 0; i < createdFloorPlanButtonBackgrounds.Count; i++)
		{
			Destroy(createdFloorPlanButtonBackgrounds[i].gameObject);
		}
		createdFloorPlanButtonBackgrounds.Clear();
	}
	
	public void HideFloorPlan()
	{
		// In stereo both canvases stay as ShowStereo left them; only clicks are re-enabled.
		if (mono)
		{
			menuCanvas.gameObject.SetActive(true);
			floorPlanCanvas.gameObject.SetActive(false);
			if (CameraMovement.Inst)
			{
				CameraMovement.Inst.canMove = true;
			}
		}
		
		featureSpotManager.AllowClicks();
		cubeEnvironmentManager.AllowClicks();
	}

	// when the button is pressed
	public void OnFloorPlanButtonPressed()
	{
		// Opening the plan always jumps to the floor of the current viewpoint, not to the floor
		// last browsed.
		nextFloor = currentViewPointFloor;
		UpdateFloor();

		menuCanvas.gameObject.SetActive(false);
		floorPlanCanvas.gameObject.SetActive(true);
		
		CameraMovement.Inst.canMove = false;

		// Clicks in the scene are blocked while the plan canvas is open; the exit and hide paths
		// allow them again.
		featureSpotManager.IgnoreClicks();
		cubeEnvironmentManager.IgnoreClicks();
	}

	public void OnFloorPlanMenuExitPressed()
	{
		menuCanvas.gameObject.SetActive(true);
		floorPlanCanvas.gameObject.SetActive(false);
		CameraMovement.Inst.canMove = true;

		featureSpotManager.AllowClicks();
		cubeEnvironmentManager.AllowClicks();
	}
	
	public void Load(ViewPointData viewPointData)
	{
		// Finds the floor that lists this viewpoint's fpv_id. The break leaves only the inner
		// loop, so if several floors list the same id, the last one wins.
		currentViewPoint = viewPointData.fpv_id.ToString();
		
		for (int i = 0; i < floorPlanData.Count; i++)
		{
			for (int j = 0; j < floorPlanData[i].viewpoints.Count; j++)
			{
				if (floorPlanData[i].viewpoints[j].fpv_id == viewPointData.fpv_id)
				{
					currentViewPointFloor = floorPlanData[i].fpl_id;
					nextFloor = floorPlanData[i].fpl_id;
					break;
				}
			}
		}

		// Before the floors finish loading, only nextFloor is recorded; the final load callback
		// then shows it.
		if (loadedFloorPlans)
		{
			UpdateFloor();
		}
	}

	private bool ignoreFloorPlan = false;
	
	private void LoadFloorPlans()
	{
		// Nothing is built when the tour sets ignoreFloorPlan, and the load counters stay at zero.
		if (!string.IsNullOrEmpty(floorPlanImage) && !ignoreFloorPlan)
		{
			numFloorPlanFeaturesLoaded = 0;
			numFloorPlanFeaturesToLoad = 0;

			// Every per-floor slot is created before any image load starts, so the callbacks can
			// write by index in any order.
			for (int i = 0; i < floorPlanData.Count; i++)
			{
				floorPlanMinX.Add(0.0f);
				floorPlanMinY.Add(0.0f);
				floorPlanDiffX.Add(0.0f);
				floorPlanDiffY.Add(0.0f);
				floorPlanWidth.Add(0.0f);
				floorPlanHeight.Add(0.0f);
				createdFloorPlanMenus.Add(null);
				createdFloorPlanSprites.Add(null);
				createdFloorPlanTextures.Add(null);

				createdFloorPlanSpots.Add(new List<FloorPlanSpot>());
				createdFloorPlanFeatures.Add(new List<FloorPlanFeature>());
				createdFloorPlanSpotMaterials.Add(new List<Material>());

				// Total viewpoints over all floors. For example, floors with 3 and 5 viewpoints
				// give 8, so loading completes at 24.
				numFloorPlanFeaturesToLoad += floorPlanData[i].viewpoints.Count;
			}

			for (int i = 0; i < floorPlanData.Count; i++)
			{
				// Floors already downloaded load from local storage with their index passed
				// through to the callback. Others are parked in downloadWait until Downloaded
				// delivers their bytes.
				if (downloadManager.GetFloorPlanStatus(floorPlanData[i].fpl_id) == DownloadStatus.STATUS_DOWNLOADED)
				{
					string localPath = string.Format("{0}floorplans/{1}.jpg", persistantDataLocation, floorPlanData[i].fpl_id);
					WWWLoader.Inst.LoadBytes(localPath, i, LoadedFloorPlanBytes);
				}
				else
				{
					downloadWait[floorPlanData[i].fpl_id] = i;
				}

				// One 2D menu entry per floor, in floorPlanData order. Gaze-activated VR floor
				// buttons call this entry's OnPressed.
				FloorPlanMenu floorPlanMenuInstance = Instantiate(floorPlanMenuPrefab);
				floorPlanMenuInstance.floor = floorPlanData[i].fpl_id;
				floorPlanMenuInstance.text.text = floorPlanData[i].fpl_title;
				floorPlanMenuInstance.transform.SetParent(floorPlanMenuContent, false);
				floorPlanMenuInstance.gameObject.SetActive(true);
				createdFloorPlanMenus[i] = floorPlanMenuInstance;

				TextMeshPro floorButtonInstance = Instantiate(floorButtonPrefab);
				floorButtonInstance.SetText(floorPlanData[i].fpl_title);
				floorButtonInstance.transform.SetParent(vrFloorPlanRoot);
				// VR buttons stack down 0.5 units per floor from y = 2.1675: floor 0 at 2.1675,
				// floor 1 at 1.6675, and so on.
				floorButtonInstance.transform.localPosition = new Vector3(-2.89f, 2.1675f - (i * 0.5f), 4.0f);
				floorButtonInstance.gameObject.SetActive(true);
				createdFloorPlanButtons.Add(floorButtonInstance);

				MeshRenderer floorButtonBackgroundInstance = Instantiate(floorButtonBackgroundPrefab);
				floorButtonBackgroundInstance.transform.SetParent(vrFloorPlanRoot);
				floorButtonBackgroundInstance.transform.localPosition = new Vector3(-2.89f, 2.1675f - (i * 0.5f), 4.0f);
				floorButtonBackgroundInstance.transform.localScale = new Vector3(2.0f, 0.25f, 1.0f);
				floorButtonBackgroundInstance.gameObject.SetActive(true);
				createdFloorPlanButtonBackgrounds.Add(floorButtonBackgroundInstance);
				// Each background keeps its own material instance so one button can be highlighted
				// alone.
				createdFloorPlanButtonBackgroundMaterials.Add(floorButtonBackgroundInstance.material);
				createdFloorPlanButtonBackgroundMaterials[createdFloorPlanButtonBackgroundMaterials.Count - 1].color = new Color32(38, 58, 54, 255);
			}
		}
	}

	private void UpdateFloor()
	{
		// A spot left in the click state by a gaze activation goes back to the normal icon before
		// any floor change.
		if (oldFloorIndex != -1)
		{
			createdFloorPlanSpotMaterials[oldFloorIndex][oldSpotIndex].SetTexture("_MainTex", featureTexture);
			oldFloorIndex = -1;
			oldSpotIndex = -1;
		}

		// Asking for the floor already shown does nothing beyond the reset above.
		if (nextFloor != currentFloor)
		{
			int newFloorIndex = -1;
			for (int i = 0; i < floorPlanData.Count; i++)
			{
				if (floorPlanData[i].fpl_id == nextFloor)
				{
					newFloorIndex = i;
					break;
				}
			}
			// An unknown floor id, or a floor whose image has not loaded yet, leaves the current
			// floor shown.
			if (newFloorIndex != -1 && newFloorIndex < floorPlanHeight.Count && floorPlanHeight[newFloorIndex] > 0)
			{
				// The image is hidden while its sprite, size and scale are swapped, then shown
				// again once the layout is done.
				Image imageComponent = floorPlan.GetComponent<Image>();
				imageComponent.gameObject.SetActive(false);
				
				HideFloorPlanFeatures();

				// The old floor's VR button returns to white text before the new one is tinted.
				if (currentFloorIndex != -1)
				{
					createdFloorPlanButtons[currentFloorIndex].color = new Color32(255, 255, 255, 255);
					createdFloorPlanButtonBackgroundMaterials[currentFloorIndex].color = new Color32(38, 58, 54, 255);
				}

				currentFloorIndex = newFloorIndex;
				currentFloor = nextFloor;

				if (currentFloorIndex != -1)
				{
					createdFloorPlanButtons[currentFloorIndex].color = new Color32(62, 181, 151, 255);
					createdFloorPlanButtonBackgroundMaterials[currentFloorIndex].color = new Color32(38, 58, 54, 255);
				}
				
				// The pixel size goes into sizeDelta here; UpdateFloorPlanPosition then scales it
				// to fit the panel.
				floorPlan.sizeDelta = new Vector2(floorPlanWidth[currentFloorIndex], floorPlanHeight[currentFloorIndex]);
				imageComponent.sprite = createdFloorPlanSprites[currentFloorIndex];
				
				floorPlanMaterial.SetTexture("_MainTex", createdFloorPlanTextures[currentFloorIndex]);
				
				// Floor position must be computed first, because feature placement reads the MinX,
				// MinY, DiffX and DiffY values it writes.
				UpdateFloorPlanPosition(currentFloorIndex);
				UpdateFloorPlanFeaturePositions();
				UpdateVRFloorPlan(currentFloorIndex);
				
				imageComponent.gameObject.SetActive(true);
				
				ShowFloorPlanFeatures();

			}
		}
	}

	public void UpdateVRFloorPlan(int currentFloorIndex)
	{
		// Fits the quad into a fixed square area. The long side is 8 × 0.85 × 0.85 = 5.78 units,
		// which is exactly 2 × 2.89, so the spot bounds match the quad's edges.
		float aspect = floorPlanWidth[currentFloorIndex] / floorPlanHeight[currentFloorIndex];
		float newXMin = -2.89f + 1.0f;
		float newXMax = 3.89f;
		float newYMax = 2.89f;
		float newYMin = -2.89f;

		// A landscape image of 1000×500 (aspect 2) gives a 5.78 × 2.89 quad, y bounds of ±1.445
		// and x from -1.89 to 3.89. A portrait image of 500×1000 gives 2.89 × 5.78, with x from
		// -0.445 to 2.445. The +1 shifts the x range right in both cases.
		if (floorPlanWidth[currentFloorIndex] >= floorPlanHeight[currentFloorIndex])
		{
			floorPlanQuad.transform.localScale = new Vector3(8.0f * 0.85f * 0.85f, 8.0f * 0.85f * 0.85f / aspect, 1.0f);
			newYMax = 2.89f / aspect;
			newYMin = -2.89f / aspect;
		}
		else
		{
			floorPlanQuad.transform.localScale = new Vector3(8.0f * aspect * 0.85f * 0.85f, 8.0f * 0.85f * 0.85f, 1.0f);
			newXMin = -2.89f * aspect + 1.0f;
			newXMax = 2.89f * aspect + 1.0f;
		}

		for (int i = 0; i < createdFloorPlanSpots[currentFloorIndex].Count; i++)
		{
			// Offsets are normalised from the top-left: XOffset 0 is the left edge and YOffset 0
			// is the top (newYMax), so y runs downward. Spots sit at depth 4.0.
			createdFloorPlanSpots[currentFloorIndex][i].transform.localPosition = new Vector3(newXMin + createdFloorPlanSpots[currentFloorIndex][i].XOffset * (newXMax - newXMin),
				newYMax + createdFloorPlanSpots[currentFloorIndex][i].YOffset * (newYMin - newYMax), 4.0f);
		}

	}

	/// <summary>
	/// The index is the one LoadFloorPlans passed to LoadBytes, so the result lands in that floor's
	/// slots. Storing a non-zero height marks the floor as loaded for UpdateFloor.
	/// </summary>
	public void LoadedFloorPlanBytes(byte[] bytes, int index)
	{
		if (!this)
		{
			return;
		}
		
		Texture2D tempTexture = new Texture2D(8, 8);
		tempTexture.wrapMode = TextureWrapMode.Clamp;
		tempTexture.LoadImage(bytes);
		createdFloorPlanTextures[index] = tempTexture;
		
		
		Sprite loadedSprite = Sprite.Create(tempTexture, new Rect(0.0f, 0.0f, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
		floorPlanWidth[index] = tempTexture.width;
		floorPlanHeight[index] = tempTexture.height;
		
		createdFloorPlanSprites[index] = loadedSprite;
		
		// Features are created only once the image exists, so a floor whose image never arrives
		// never adds its share to the load counter.
		LoadFloorPlanFeatures(index);
	}
	
	//called when a floor plan has been downloaded
	public void Downloaded(byte[] bytes, string floorPlanId)
	{
		// Ids not in downloadWait are ignored, including floors that were already stored locally.
		// Removing the entry makes delivery one-shot per floor.
		if (downloadWait.ContainsKey(floorPlanId))
		{
			int i = downloadWait[floorPlanId];
			downloadWait.Remove(floorPlanId);

			Texture2D tempTexture = new Texture2D(8, 8);
			tempTexture.wrapMode = TextureWrapMode.Clamp;
			
			tempTexture.LoadImage(bytes);
			createdFloorPlanTextures[i] = tempTexture;
			
			Sprite loadedSprite = Sprite.Create(tempTexture, new Rect(0.0f, 0.0f, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
			floorPlanWidth[i] = tempTexture.width;
			floorPlanHeight[i] = tempTexture.height;

			createdFloorPlanSprites[i] = loadedSprite;
			
			// From here the path matches a local load: slot filled, then the floor's features
			// created.
			LoadFloorPlanFeatures(i);
		}
	}
	
	private void LoadFloorPlanFeatures(int index)
	{
		// Each viewpoint gets a 2D feature on the panel and a 3D spot under the VR root. Both
		// carry type "move" and the viewpoint id as data, and both keep the normalised fpv_x and
		// fpv_y for placement.
		for (int i = 0; i < floorPlanData[index].viewpoints.Count; i++)
		{

			FloorPlanFeature newFeature = Instantiate(floorPlanFeaturePrefab);
			newFeature.Name = floorPlanData[index].viewpoints[i].fpv_id.ToString();
			newFeature.Type = "move";
			newFeature.Data = floorPlanData[index].viewpoints[i].fpv_id.ToString();
			newFeature.XOffset = floorPlanData[index].viewpoints[i].fpv_x;
			newFeature.YOffset = floorPlanData[index].viewpoints[i].fpv_y;
			newFeature.Index = i;
			newFeature.gameObject.transform.SetParent(floorPlanPanel);
			createdFloorPlanFeatures[index].Add(newFeature);

			FloorPlanSpot newSpot = Instantiate(floorPlanSpotPrefab);
			newSpot.name = floorPlanData[index].viewpoints[i].fpv_id.ToString();
			newSpot.Type = "move";
			newSpot.Data = floorPlanData[index].viewpoints[i].fpv_id.ToString();
			newSpot.XOffset = floorPlanData[index].viewpoints[i].fpv_x;
			newSpot.YOffset = floorPlanData[index].viewpoints[i].fpv_y;
			newSpot.gameObject.transform.SetParent(vrFloorPlanRoot);
			newSpot.transform.localRotation = Quaternion.identity;
			createdFloorPlanSpots[index].Add(newSpot);
			// The spot's material is instanced and stored at the same index as the spot, so
			// texture swaps affect one spot only.
			createdFloorPlanSpotMaterials[index].Add(newSpot.gameObject.GetComponent<MeshRenderer>().material);

		}
		

		
		// The shared icon is already loaded by this point, so every feature is finished
		// synchronously here.
		for (int i = 0; i < floorPlanData[index].viewpoints.Count; i++)
		{
			LoadedFPFeatureBytes(index, i);
		}
		
	}
	
	public void LoadedFPFeatureBytes(int floorPlanIndex, int floorPlanFeatureIndex)
	{
		if (!this)
		{
			return;
		}
			
		// Spot width follows the icon's aspect. For example, a 64×32 icon with floorIconSize 1
		// gives a 4 × 2 spot.
		createdFloorPlanSpotMaterials[floorPlanIndex][floorPlanFeatureIndex].SetTexture("_MainTex", featureTexture);
		float aspectX = (float)featureTexture.width / featureTexture.height;
		createdFloorPlanSpots[floorPlanIndex][floorPlanFeatureIndex].transform.localScale = new Vector3(floorIconSize * 2.0f * aspectX, floorIconSize * 2.0f, 1.0f);

		// Three steps per viewpoint, so the total reaches numFloorPlanFeaturesToLoad × 3 after
		// every viewpoint on every floor is done. That is the same target
		// LoadedFloorPlanFeatureBytes uses when it counts each of its three types once.
		numFloorPlanFeaturesLoaded++;
		numFloorPlanFeaturesLoaded++;
		numFloorPlanFeaturesLoaded++;

		if (numFloorPlanFeaturesLoaded == numFloorPlanFeaturesToLoad * 3)
		{
			loadedFloorPlans = true;
			// With no viewpoint loaded yet, the first floor in the list is shown.
			if (string.IsNullOrEmpty(nextFloor))
			{
				nextFloor = floorPlanData[0].fpl_id;
			}
			UpdateFloor();
		}
	}
	
	public void LoadedFloorPlanFeatureBytes(byte[] bytes, int floorPlanIndex, int floorPlanFeatureIndex, int type)
	{
		if (!this)
		{
			return;
		}
		// Type 0 gives the spot its own texture and size, while types 1 and 2 only count, so one
		// call of each type brings a viewpoint to three.
		if (type == 0)
		{
			Texture2D tempTexture = new Texture2D(8, 8);
			tempTexture.wrapMode = TextureWrapMode.Clamp;
			tempTexture.LoadImage(bytes);

			createdFloorPlanSpotMaterials[floorPlanIndex][floorPlanFeatureIndex].SetTexture("_MainTex", tempTexture);
			float aspectX = (float)tempTexture.width / tempTexture.height;
			createdFloorPlanSpots[floorPlanIndex][floorPlanFeatureIndex].transform.localScale = new Vector3(floorIconSize * 2.0f * aspectX, floorIconSize * 2.0f, 1.0f);
			
			numFloorPlanFeaturesLoaded++;
		}
		else if (type == 1)
		{
			numFloorPlanFeaturesLoaded++;
		}
		else if (type == 2)
		{
			numFloorPlanFeaturesLoaded++;
		}

		if (numFloorPlanFeaturesLoaded == numFloorPlanFeaturesToLoad * 3)
		{
			loadedFloorPlans = true;
			if (string.IsNullOrEmpty(nextFloor))
			{
				nextFloor = floorPlanData[0].fpl_id;
			}
			UpdateFloor();
		}
	}
	
	private void UpdateFloorPlanPositions()
	{
		UpdateFloorPlanPosition(currentFloorIndex);
	}
	
	private void UpdateFloorPlanFeaturePositions()
	{
		for (int i = 0; i < createdFloorPlanFeatures[currentFloorIndex].Count; i++)
		{
			UpdateFloorPlanFeaturePosition(currentFloorIndex, i);
		}
	}
	
	/// <summary>
	/// Fits the image into 80% of the panel width and the full height with one scale, then centres
	/// it 10% of the panel width right of the panel centre. For example, with a 1000×600 panel and
	/// a 2000×1000 image, xScale is 0.4 and yScale is 0.6, so the scale is 0.4 and the image shows
	/// as 800×400. That gives MinX = 100 - 400 = -300, MinY = 200, DiffX = 800 and DiffY = -400.
	/// </summary>
	public void UpdateFloorPlanPosition(int index)
	{
		floorPlanPanelWidth = floorPlanPanel.rect.width;
		floorPlanPanelHeight = floorPlanPanel.rect.height;
		
		float xScale = (floorPlanPanelWidth * 0.8f) / floorPlanWidth[index];
		float yScale = floorPlanPanelHeight / floorPlanHeight[index];
		
		imageScale = Mathf.Min (xScale, yScale);
		
		floorPlan.localScale = new Vector3(imageScale, imageScale, 1.0f);
		floorPlan.localPosition = new Vector3(floorPlanPanelWidth * 0.1f, floorPlanPanelHeight * 0.0f, 0.0f);
		floorPlanMinX[index] = floorPlan.localPosition.x - ((floorPlanWidth[index] * 0.5f) * imageScale);
		floorPlanMinY[index] = floorPlan.localPosition.y + ((floorPlanHeight[index] * 0.5f) * imageScale);
		floorPlanDiffX[index] = (floorPlanWidth[index] * imageScale);
		floorPlanDiffY[index] = -(floorPlanHeight[index] * imageScale);
	}
	
	public void UpdateFloorPlanFeaturePosition(int floorIndex, int featureIndex)
	{
		FloorPlanFeature feature = createdFloorPlanFeatures[floorIndex][featureIndex];
		// With the example values above, a feature at offset (0.5, 0.5) lands at (-300 + 400, 200
		// - 200) = (100, 0). DiffY is negative, so a larger YOffset moves it down.
		feature.transform.localPosition = new Vector3(floorPlanMinX[floorIndex] + feature.XOffset * floorPlanDiffX[floorIndex], floorPlanMinY[floorIndex] + feature.YOffset * floorPlanDiffY[floorIndex], 0.0f);
	}

	private void DestroyFloorPlanFeatures()
	{
		for (int i = 0; i < createdFloorPlanFeatures.Count; i++)
		{
			for (int j = 0; j < createdFloorPlanFeatures[i].Count; j++)
			{
				if (createdFloorPlanFeatures[i][j] != null)
				{
					Destroy(createdFloorPlanFeatures[i][j].gameObject);
				}
			}
			createdFloorPlanFeatures[i].Clear();
		}
		createdFloorPlanFeatures.Clear();
	}

	/// <summary>
	/// Only the displayed floor's spots and features are toggled; other floors stay as they are,
	/// hidden since their creation.
	/// </summary>
	private void HideFloorPlanFeatures()
	{
		if (currentFloorIndex != -1)
		{
			for (int i = 0; i < createdFloorPlanSpots[currentFloorIndex].Count; i++)
			{
				createdFloorPlanSpots[currentFloorIndex][i].gameObject.SetActive(false);
			}
			for (int i = 0; i < createdFloorPlanFeatures[currentFloorIndex].Count; i++)
			{
				createdFloorPlanFeatures[currentFloorIndex][i].gameObject.SetActive(false);
			}
		}
	}

	private void ShowFloorPlanFeatures()
	{
		if (currentFloorIndex != -1)
		{
			for (int i = 0; i < createdFloorPlanSpots[currentFloorIndex].Count; i++)
			{
				createdFloorPlanSpots[currentFloorIndex][i].gameObject.SetActive(true);
			}
			for (int i = 0; i < createdFloorPlanFeatures[currentFloorIndex].Count; i++)
			{
				createdFloorPlanFeatures[currentFloorIndex][i].gameObject.SetActive(true);
			}
		}
	}

	public void ChangeFloor(string floor)
	{
		// A floor id that is unknown or whose image has not loaded leaves the display unchanged.
		nextFloor = floor;
		UpdateFloor();
	}

	public void ShowMono()
	{
		mono = true;
		menuCanvas.gameObject.SetActive(true);
		floorPlanCanvas.gameObject.SetActive(false);
		if (CameraMovement.Inst)
		{
			CameraMovement.Inst.canMove = true;
		}
	}

	public void ShowStereo()
	{
		// Stereo hides both canvases and clears mono, so HideFloorPlan then leaves the canvases
		// alone.
		menuCanvas.gameObject.SetActive(false);
		floorPlanCanvas.gameObject.SetActive(false);
		mono = false;
	}
	
	public void CheckFloorPlanSpots3D(Vector3 cameraPosition, Vector3 cameraDirection)
	{				
		// Tests gazed targets each call, keeping a running best cosine in currentDPAngle. A target
		// is selected only if its cosine beats both cos(3°) and every earlier target, so the
		// closest qualifying target wins, and on a tie the first one wins.
		currentDPAngle = 0.0f;
		if (interact3D)
		{
			currentDPAngle = 0.0f;
			showReticle = false;
			int newFloorPlanSpotIndex = -1;
			// Until a floor has been shown there are no spots to test, only the buttons.
			for (int i = 0; currentFloorIndex != -1 && i < createdFloorPlanSpots[currentFloorIndex].Count; i++)
			{
				if (createdFloorPlanSpots[currentFloorIndex][i].gameObject.activeInHierarchy)
				{
					Vector3 toFeature = (createdFloorPlanSpots[currentFloorIndex][i].transform.position - cameraPosition).normalized;
					float spotDotProduct = Vector3.Dot(cameraDirection, toFeature);
					if (spotDotProduct > cosLookAt && spotDotProduct > currentDPAngle)
					{
						newFloorPlanSpotIndex = i;
					}
					if (spotDotProduct > cosShow && spotDotProduct > currentDPAngle)
					{
						showReticle = true;
					}
					if (spotDotProduct > currentDPAngle)
					{
						currentDPAngle = spotDotProduct;
					}
				}
			}
			
			// When the gazed spot changes, the old spot gets its normal icon back, the dwell timer
			// restarts at the full activation time, and any button highlight is cleared before the
			// new spot shows the hover icon.
			if (currentFloorPlanSpotIndex != newFloorPlanSpotIndex)
			{
				if (currentFloorPlanSpotIndex != -1)
				{
					createdFloorPlanSpotMaterials[currentFloorIndex][currentFloorPlanSpotIndex].SetTexture("_MainTex", featureTexture);
				}
				currentFloorPlanSpotMode = -1;
				
				currentFloorPlanSpotIndex = newFloorPlanSpotIndex;
				currentFloorPlanSpotTime = floorPlanSpotActivationTime;
				
				if (currentFloorPlanButtonIndex == 0)
				{
					exitButton.color = new Color(1.0f, 1.0f, 1.0f);
					exitButtonBackgroundMaterial.color = new Color32(38, 58, 54, 255);
				}
				else if (currentFloorPlanButtonIndex != -1)
				{
					createdFloorPlanButtons[currentFloorPlanButtonIndex - 1].color = new Color(1.0f, 1.0f, 1.0f);
					createdFloorPlanButtonBackgroundMaterials[currentFloorPlanButtonIndex - 1].color = new Color32(38, 58, 54, 255);
				}
				currentFloorPlanButtonIndex = -1;
				
				if (currentFloorPlanSpotIndex != -1)
				{
					createdFloorPlanSpotMaterials[currentFloorIndex][currentFloorPlanSpotIndex].SetTexture("_MainTex", hoverTexture);
					currentFloorPlanSpotMode = 0;
				}
			}
			
			// Buttons are tested only when no spot qualified. currentDPAngle carries over from the
			// spot pass, so a button must also beat the closest spot's cosine.
			if (newFloorPlanSpotIndex == -1)
			{


				if (exitButton.gameObject.activeInHierarchy)
				{
					Vector3 toFeature = (exitButton.transform.position - cameraPosition).normalized;
					float spotDotProduct = Vector3.Dot(cameraDirection, toFeature);
					if (spotDotProduct > cosLookAt && spotDotProduct > currentDPAngle)
					{
						newFloorPlanSpotIndex = 0;
					}
					if (spotDotProduct > cosShow && spotDotProduct > currentDPAngle)
					{
						showReticle = true;
					}
					if (spotDotProduct > currentDPAngle)
					{
						currentDPAngle = spotDotProduct;
					}
				}


				// The current floor's button is skipped, so looking at it cannot re-select the
				// floor already shown.
				for (int i = 0; i < createdFloorPlanButtons.Count; i++)
				{
					if (currentFloorIndex != i)
					{
						Vector3 toFeature = (createdFloorPlanButtons[i].transform.position - cameraPosition).normalized;
						float spotDotProduct = Vector3.Dot(cameraDirection, toFeature);
						if (spotDotProduct > cosLookAt && spotDotProduct > currentDPAngle)
						{
							newFloorPlanSpotIndex = i + 1;
						}
						if (spotDotProduct > cosShow && spotDotProduct > currentDPAngle)
						{
							showReticle = true;
						}
						if (spotDotProduct > currentDPAngle)
						{
							currentDPAngle = spotDotProduct;
						}
					}
				}
				
				// A new button target restarts the dwell timer and clears any spot selection; a
				// highlighted button takes the idle background colour for its text and a different
				// colour for its background.
				if (currentFloorPlanButtonIndex != newFloorPlanSpotIndex)
				{
					if (currentFloorPlanButtonIndex != -1)
					{
						if (currentFloorPlanButtonIndex == 0)
						{
							exitButton.color = new Color(1.0f, 1.0f, 1.0f);
							exitButtonBackgroundMaterial.color = new Color32(38, 58, 54, 255);
						}
						else
						{
							createdFloorPlanButtons[currentFloorPlanButtonIndex - 1].color = new Color(1.0f, 1.0f, 1.0f);
							createdFloorPlanButtonBackgroundMaterials[currentFloorPlanButtonIndex - 1].color = new Color32(38, 58, 54, 255);
						}
					}
					
					currentFloorPlanButtonIndex = newFloorPlanSpotIndex;
					currentFloorPlanSpotTime = floorPlanSpotActivationTime;
					
					currentFloorPlanSpotIndex = -1;
					currentFloorPlanSpotMode = -1;
					
					if (currentFloorPlanButtonIndex == 0)
					{
						exitButton.color = new Color(38.0f/255.0f, 58.0f/255.0f, 54.0f/255.0f);
						exitButtonBackgroundMaterial.color = new Color32(59, 180, 151, 255);
					}
					else if (currentFloorPlanButtonIndex != -1)
					{
						createdFloorPlanButtons[currentFloorPlanButtonIndex - 1].color = new Color(38.0f/255.0f, 58.0f/255.0f, 54.0f/255.0f);
						createdFloorPlanButtonBackgroundMaterials[currentFloorPlanButtonIndex - 1].color = new Color32(59, 180, 151, 255);
					}
				}
			}
		}
	}

	void UpdateLookAt()
	{
		// Counts down the dwell time for the gazed spot or button. Fill is the fraction elapsed;
		// for example, with 0.6 s left of 1.5, the fill is 1 - 0.4 = 0.6.
		currentFill = 0.0f;
		if (currentFloorPlanSpotIndex != -1)
		{
			currentFloorPlanSpotTime -= Time.deltaTime;
			if (currentFloorPlanSpotTime <= 0.0f)
			{                
				currentFill = 1.0f;
				// Turning off 3D interaction stops further gaze tests until SetInteract3D
				// re-enables them.
				interact3D = false;
				
				currentDPAngle = 0.0f;
				showReticle = false;
				
				// Navigates using the spot's type and viewpoint id, then shows the click icon
				// until the next UpdateFloor resets it through oldFloorIndex and oldSpotIndex.
				navigation.LoadFeatureSpot(createdFloorPlanSpots[currentFloorIndex][currentFloorPlanSpotIndex].Type, createdFloorPlanSpots[currentFloorIndex][currentFloorPlanSpotIndex].Data);
				
				createdFloorPlanSpotMaterials[currentFloorIndex][currentFloorPlanSpotIndex].SetTexture("_MainTex", clickTexture);
				currentFloorPlanSpotMode = 1;
				oldFloorIndex = currentFloorIndex;
				oldSpotIndex =  currentFloorPlanSpotIndex;
				currentFloorPlanSpotIndex = -1;
				currentFloorPlanButtonIndex = -1;
			}
			else
			{
				currentFill = 1.0f - (currentFloorPlanSpotTime / floorPlanSpotActivationTime);
			}
		}
		else
		{


			if (currentFloorPlanButtonIndex != -1)
			{
				currentFloorPlanSpotTime -= Time.deltaTime;
				if (currentFloorPlanSpotTime <= 0.0f)
				{
					currentFill = 1.0f;

					// Index 0 is the exit button, which asks navigation to leave the floor plan.
					// Other indices press the matching 2D menu entry at index - 1.
					if (currentFloorPlanButtonIndex == 0)
					{
						showReticle = false;
						currentDPAngle = 0.0f;
						interact3D = false;
						navigation.LoadFeatureSpot("floorplan", "false");
						
						exitButton.color = new Color(1.0f, 1.0f, 1.0f);
						exitButtonBackgroundMaterial.color = new Color32(38, 58, 54, 255);
					}
					else
					{
						showReticle = false;
						currentDPAngle = 0.0f;
						
						createdFloorPlanButtons[currentFloorPlanButtonIndex - 1].color = new Color(1.0f, 1.0f, 1.0f);
						
						createdFloorPlanMenus[currentFloorPlanButtonIndex - 1].OnPressed();
					}
					
					currentFloorPlanSpotIndex = -1;
					currentFloorPlanButtonIndex = -1;
					currentFloorPlanSpotMode = -1;
				}
				else
				{
					currentFill = 1.0f - (currentFloorPlanSpotTime / floorPlanSpotActivationTime);
				}
			}
		}
	}
	
	public void SetInteract3D(bool interact)
	{
		interact3D = interact;
	}
	
	public void EnterFeatureSpot(int index)
	{
	}

	public void ExitFeatureSpot(int index)
	{
	}

	public void ClickFeatureSpot(int index)
	{
		// The index refers to the current floor's 2D features, so it is valid only while a floor
		// is shown.
		navigation.LoadFeatureSpot(createdFloorPlanFeatures[currentFloorIndex][index].Type, createdFloorPlanFeatures[currentFloorIndex][index].Data);
	}

	public void DoFade(float fadeValue)
	{
		// Sets one alpha on every floor's spot materials, the exit button, each floor button and
		// the quad. Spot materials and the quad are reset to white as well, while the buttons keep
		// their current RGB.
		for (int i = 0; i < createdFloorPlanSpotMaterials.Count; i++)
		{
			
			for (int j = 0; j < createdFloorPlanSpotMaterials[i].Count; j++)
			{
				if (createdFloorPlanSpotMaterials[i][j] != null)
				{
					createdFloorPlanSpotMaterials[i][j].color = new Color(1.0f, 1.0f, 1.0f, fadeValue);
				}
			}
		}

		Color tempColor = exitButton.color;
		tempColor.a = fadeValue;
		exitButton.color = tempColor;

		tempColor = exitButtonBackgroundMaterial.color;
		tempColor.a = fadeValue;
		exitButtonBackgroundMaterial.color = tempColor;


		for (int i = 0; i < createdFloorPlanButtons.Count; i++)
		{
			tempColor = createdFloorPlanButtons[i].color;
			tempColor.a = fadeValue;
			createdFloorPlanButtons[i].color = tempColor;

			tempColor = createdFloorPlanButtonBackgroundMaterials[i].color;
			tempColor.a = fadeValue;
			createdFloorPlanButtonBackgroundMaterials[i].color = tempColor;
		}
		
		floorPlanMaterial.color = new Color(1.0f, 1.0f, 1.0f, fadeValue);
	}
}
