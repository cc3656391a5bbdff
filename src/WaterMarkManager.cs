/*
 * Shows a watermark image inside a panel, sized by the tour's GUI scale and pinned to a named
 * corner, an edge or the centre, with a border gap. Initialise queues the image bytes through the
 * shared WWWLoader. LoadedBytes turns them into a texture and sprite, sizes the image and places
 * it. After that, Update places it again whenever the panel's size changes. The texture and sprite
 * it creates are destroyed on Reset and OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaterMarkManager : MonoBehaviour
{
    [SerializeField]
    RectTransform waterMark;
    [SerializeField]
    RectTransform panel;

    /// <summary>
    /// Gates both Update's resize check and UpdateWaterMarkPosition; set only once an image has
    /// been built.
    /// </summary>
    private bool loadedWaterMark = false;
    private string waterMarkImage = string.Empty;
    /// <summary>
    /// Compared against eight fixed names during placement; any other value centres the image.
    /// </summary>
    private string position = "Center";
    private float guiBorderWidth = 10.0f;
    private float guiBorderHeight = 10.0f;
    private float guiScale = 0.25f;
    /// <summary>
    /// Panel size at the last placement, compared every frame to detect a resize.
    /// </summary>
    private float panelWidth;
    private float panelHeight;
    /// <summary>
    /// On-screen size: texture size times guiScale, matching the localScale applied during
    /// placement.
    /// </summary>
    private float waterMarkWidth;
    private float waterMarkHeight;
    private Sprite createdSprite = null;
    private Texture2D createdTexture = null;

    void Start()
    {
    }

    void Update()
    {
        if (loadedWaterMark)
        {
            // check the panel is the same size
            if (panel.rect.width != panelWidth || panel.rect.height != panelHeight)
            {
                UpdateWaterMarkPosition();
            }
        }
    }
	
    /// <summary>
    /// Takes the image, position, scale and borders from the tour and loads the image from the
    /// base URL; a tour that names no image shows none. The watermark stays out of the resize check
    /// until the bytes arrive.
    /// </summary>
    public void Initialise(Assets.Scripts.DataFileTypes.TourData tourData, string baseURL)
    {
        this.loadedWaterMark = false;
        this.waterMarkImage = tourData.property.waterMarkImage;
        this.position = tourData.options.waterMarkPosition;
        this.guiScale = tourData.options.guiScale;
        this.guiBorderWidth = tourData.options.guiBorderWidth;
        this.guiBorderHeight = tourData.options.guiBorderHeight;

        if (!string.IsNullOrEmpty(this.waterMarkImage))
        {
            WWWLoader.Inst.LoadBytes(string.Format("{0}{1}", baseURL, this.waterMarkImage), LoadedBytes);
        }
	}

    public void LoadedBytes(byte[] bytes)
    {
        // Unity's bool conversion is false for a destroyed component, so a load that finishes
        // after this manager is gone does nothing.
        if (!this)
        {
            return;
        }

        // A second load replaces the image, so the previous sprite and texture go first.
        Reset();
        Texture2D tex = new Texture2D(8, 8);		//Set size to 8,8 because that's the default size the image will be when it is loaded anyway according to the API documentation. Setting a size isn't mandatory but does prevent a warning.
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.LoadImage(bytes);
        createdTexture = tex;

        Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        // For example, a 200 x 100 image at guiScale 0.25 takes 50 x 25 units, which is what the
        // placement math uses.
        this.waterMarkWidth = tex.width * this.guiScale;
        this.waterMarkHeight = tex.height * this.guiScale;

        // Full texture size here; the guiScale localScale set during placement shrinks it to the
        // size computed above.
        this.waterMark.sizeDelta = new Vector2(tex.width, tex.height);
        Image image = this.waterMark.GetComponent<Image>();
        image.sprite = sprite;

        // Must be set before UpdateWaterMarkPosition, which does nothing while this is false.
        this.loadedWaterMark = true;
        this.UpdateWaterMarkPosition();

        this.createdSprite = sprite;
        image.gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        GameObject.Destroy(this.createdSprite);
        GameObject.Destroy(this.createdTexture);
    }

    public void Reset()
    {
        GameObject.Destroy(this.createdSprite);
        GameObject.Destroy(this.createdTexture);
    }

    public void UpdateWaterMarkPosition()
    {
        if (loadedWaterMark)
        {
            this.panelWidth = panel.rect.width;
            this.panelHeight = panel.rect.height;

            float halfWidth = panelWidth / 2.0f;
            float halfHeight = panelHeight / 2.0f;
            this.waterMark.localScale = new Vector3(this.guiScale, this.guiScale, 1);
            if (position == "TopLeft")
            {
                // Offsets are measured from (0,0) as the panel's centre. In an 800 x 600 panel
                // with 10-unit borders and a 50 x 25 watermark, x = -400 + (10 + 25) = -365 and y
                // = 300 - (10 + 12.5) = 277.5, so the image sits one border in from the corner.
                this.waterMark.localPosition = new Vector3(0 - halfWidth + (guiBorderWidth + waterMarkWidth / 2), halfHeight - (guiBorderHeight + waterMarkHeight / 2), 0);
            }
            else if (position == "TopRight")
            {
                this.waterMark.localPosition = new Vector3(halfWidth - (guiBorderWidth + waterMarkWidth / 2), halfHeight - (guiBorderHeight + waterMarkHeight / 2), 0);
            }
            else if (position == "BottomLeft")
            {
                this.waterMark.localPosition = new Vector3(0 - halfWidth + (guiBorderWidth + waterMarkWidth / 2), 0 - halfHeight + (guiBorderHeight + waterMarkHeight / 2), 0);
            }
            else if (position == "BottomRight")
            {
                this.waterMark.localPosition = new Vector3(halfWidth - (guiBorderWidth + waterMarkWidth / 2), 0 - halfHeight + (guiBorderHeight + waterMarkHeight / 2), 0);
            }
            else if (position == "Top")
            {
                // Edge positions keep the other axis at 0, centring the image along that edge.
                this.waterMark.localPosition = new Vector3(0, halfHeight - (guiBorderHeight + waterMarkHeight / 2), 0);
            }
            else if (position == "Bottom")
            {
                this.waterMark.localPosition = new Vector3(0, 0 - halfHeight + (guiBorderHeight + waterMarkHeight / 2), 0);
            }
            else if (position == "Left")
            {
                this.waterMark.localPosition = new Vector3(0 - halfWidth + (guiBorderWidth + waterMarkWidth / 2), 0, 0);
            }
            else if (position == "Right")
            {
                this.waterMark.localPosition = new Vector3(halfWidth - (guiBorderWidth + waterMarkWidth / 2), 0, 0);
            }
            else
            {
                // Any other value, including the default "Center" and misspelt names, lands at the
                // centre.
                this.waterMark.localPosition = new Vector3(0, 0, 0);
            }
        }
    }
}
