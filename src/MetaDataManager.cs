/*
 * Shows a text caption for each viewpoint that has one. Initialise turns each caption's markup
 * into TextMeshPro size tags and stores it by viewpoint id. Load puts the current viewpoint's
 * caption on screen and sizes its background, and Update fades a first-visit caption out after a
 * fixed time. Three dictionaries share the same id-string keys: one holds the text, one whether
 * the caption is switched on, and one whether it has ever been shown. Visibility changes go
 * through UpdateMetaDataDisplay, and Load and the end of a fade also report the state to
 * CubeEnvironmentManager.
 */
using Assets.Scripts.DataFileTypes;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaDataManager : MonoBehaviour {

    private static MetaDataManager _inst = null;

    public static MetaDataManager Inst {
        get {
            return _inst;
        }
    }

    /// <summary>
    /// Holds caption text after ParseText, keyed by viewpoint id as a string; a viewpoint with
    /// empty text gets no entry.
    /// </summary>
    private Dictionary<string, string> metaData = new Dictionary<string, string>();
    /// <summary>
    /// Records whether each caption is switched on; UpdateMetaDataDisplay reads it and
    /// UpdateMetaData toggles it.
    /// </summary>
    private Dictionary<string, bool> showMetaData = new Dictionary<string, bool>();
    /// <summary>
    /// Records whether a caption has been shown once; Load starts the timed display only while this
    /// is false.
    /// </summary>
    private Dictionary<string, bool> shownMetaData = new Dictionary<string, bool>();
    private Dictionary<string, string> replacementText = new Dictionary<string, string>();

    [SerializeField]
    private Transform metaDataRoot;

    [SerializeField]
    private TextMeshPro textMeshPro;

    [SerializeField]
    private MeshRenderer textBackground;

    /// <summary>
    /// Set by Load only when metaData has the current id, which also guarantees a showMetaData
    /// entry for the reads in UpdateMetaDataDisplay and UpdateMetaData.
    /// </summary>
    public bool hasInfo = false;

    private bool currentView = false;

    private string currentViewPoint = string.Empty;
    private float currentTime = 0f;
    private bool showIcon = true;

    /// <summary>
    /// A caption stays fully visible for viewTime seconds, then fades out over fadeTime seconds.
    /// </summary>
    private float viewTime = 4f;
    private float fadeTime = 1f;
    /// <summary>
    /// Set once a fade has lowered alpha, so alpha is put back if Load restarts the timer before
    /// the fade ends.
    /// </summary>
    private bool reset = false;

    private Material material;

    // Use this for initialization
    void Start () {
        _inst = this;
        // Heading tags become size tags, so <h2>Hall</h2> becomes <size=3>Hall</size>; paragraph
        // and break tags become line breaks.
        replacementText["\n"] = string.Empty;
        replacementText["<h1>"] = "<size=4>";
        replacementText["</h1>"] = "</size>";
        replacementText["<h2>"] = "<size=3>";
        replacementText["</h2>"] = "</size>";
        replacementText["<h3>"] = "<size=2.375>";
        replacementText["</h3>"] = "</size>";
        replacementText["<h4>"] = "<size=2>";
        replacementText["</h4>"] = "</size>";
        replacementText["<h5>"] = "<size=1.75>";
        replacementText["</h5>"] = "</size>";
        replacementText["<h6>"] = "<size=1.625>";
        replacementText["</h6>"] = "</size>";
        replacementText["<p>"] = "\n";
        replacementText["</p>"] = "\n";
        replacementText["<br>"] = "\n";
        replacementText["<br/>"] = "\n";

        // Renderer.material gives this renderer its own material instance, so the alpha changes in
        // Update affect only this background.
        material = textBackground.material;
    }

    // Update is called once per frame
    void Update () {
		if (currentView) {
            currentTime += Time.deltaTime;

            if (currentTime >= viewTime) {

                // Fades linearly from 1 to 0 over fadeTime. With viewTime 4 and fadeTime 1, at 4.5
                // seconds the text alpha is 0.5 and the background, which rests at half alpha, is
                // 0.25.
                float alpha = 1f - ((currentTime - viewTime) / fadeTime);
                float backAlpha = 0.5f * alpha;

                Color color = textMeshPro.color;
                color.a = alpha;
                textMeshPro.color = color;

                color = material.color;
                color.a = backAlpha;
                material.color = color;
                reset = true;
            
                // At the end of the fade the shown flag is turned off, so a caption hidden meanwhile
                // stays hidden, then full alpha is restored so the next show starts opaque.
                if (currentTime >= (viewTime + fadeTime)) {
                    currentView = false;
                    currentTime = 0f;
                    showMetaData[currentViewPoint] = false;
                    UpdateMetaDataDisplay();
                    color = textMeshPro.color;
                    color.a = 1f;
                    textMeshPro.color = color;

                    color = material.color;
                    color.a = 0.5f;
                    material.color = color;
                    reset = false;
                    CubeEnvironmentManager.Inst.ShowInfo(showMetaData[currentViewPoint]);
                }
            } else if (reset) {
                // Reached when Load reset the timer mid-fade: this restores full text alpha and
                // the background's half alpha.
                reset = false;
                Color color = textMeshPro.color;
                color.a = 1f;
                textMeshPro.color = color;

                color = material.color;
                color.a = 0.5f;
                material.color = color;                
            }
        }
	}

    private void OnDestroy() {

    }

    public void Initialise(TourData tourData) {

        // A tour opened from a hotspot brings its own captions; the last tour's must not stay
        // under the same viewpoint ids.
        metaData.Clear();
        // Only viewpoints with non-empty text get entries; each starts switched on and not yet
        // shown.
        foreach (var fp in tourData.floorplans) {
            foreach (var vp in fp.viewpoints) {
                if (!string.IsNullOrEmpty(vp.fpv_text)) {
                    string parsedText = ParseText(vp.fpv_text);
                    metaData[vp.fpv_id.ToString()] = parsedText;
                    showMetaData[vp.fpv_id.ToString()] = true;
                    shownMetaData[vp.fpv_id.ToString()] = false;
                }
            }
        }
    }

    public void Load(ViewPointData currenViewPoint) {
        currentViewPoint = currenViewPoint.fpv_id.ToString();
        showIcon = true;
        if (metaData.ContainsKey(currenViewPoint.fpv_id.ToString())) {
            textMeshPro.SetText(metaData[currenViewPoint.fpv_id.ToString()]);
            hasInfo = true;

            // Sizes the background to the text and pins it at the text's top-left corner (-1.5,
            // 2). A 2 by 1 caption puts it at (-0.5, 1.41) with scale (2.1, 1, 1).
            float sizeX = textMeshPro.preferredWidth;
            float sizeY = textMeshPro.preferredHeight;

            float posX = -1.5f + (sizeX / 2f);
            float posY = 2f - (sizeY / 2f);

            textBackground.transform.localPosition = new Vector3(posX, posY - 0.09f, 0f);
            textBackground.transform.localScale = new Vector3(sizeX + 0.1f, sizeY, 1f);

            // Only the first visit starts the timed display; on later visits the caption starts
            // switched off until UpdateMetaData turns it on.
            if (!shownMetaData[currentViewPoint]) {
                shownMetaData[currentViewPoint] = true;
                currentView = true;
                currentTime = 0f;
            } else {
                showMetaData[currentViewPoint] = false;
            }

            CubeEnvironmentManager.Inst.ShowInfo(showMetaData[currentViewPoint]);
            CubeEnvironmentManager.Inst.NoInfo(false);
        } else {
            // With no caption, the icon is off and NoInfo(true) tells the environment there is
            // nothing to show.
            hasInfo = false;
            showIcon = false;
            CubeEnvironmentManager.Inst.ShowInfo(false);
            CubeEnvironmentManager.Inst.NoInfo(true);
        }

        UpdateMetaDataDisplay();
    }

    /// <summary>
    /// Applies each replacement to the whole string in turn, so a later entry also sees text
    /// produced by an earlier one.
    /// </summary>
    private string ParseText(string text) {
        string newText = text;
        foreach (var kvp in replacementText) {
            newText = newText.Replace(kvp.Key, kvp.Value);
        }

        return newText;
    }

    /// <summary>
    /// Flips the icon state; turning it back on goes through UpdateMetaDataDisplay, so the caption
    /// returns as its flags say.
    /// </summary>
    public void SwitchIcon() {
        showIcon = !showIcon;
        if (!showIcon) {
            metaDataRoot.gameObject.SetActive(false);
        } else {
            UpdateMetaDataDisplay();
        }
    }

    private void UpdateMetaDataDisplay() {
        if (hasInfo) {
            if (showMetaData[currentViewPoint]) {
                textMeshPro.gameObject.SetActive(true);
                textBackground.gameObject.SetActive(true);
            } else {
                textMeshPro.gameObject.SetActive(false);
                textBackground.gameObject.SetActive(false);
            }
            metaDataRoot.gameObject.SetActive(true);
        } else {
            metaDataRoot.gameObject.SetActive(false);
            // A viewpoint without a caption stops any running timer, so a fade cannot carry over
            // to it.
            currentView = false;
            currentTime = 0f;
        }
    }

    /// <summary>
    /// Toggles the current caption by hand; does nothing when the viewpoint has no caption.
    /// </summary>
    public void UpdateMetaData() {
        if (hasInfo) {
            showMetaData[currentViewPoint] = !showMetaData[currentViewPoint];
            UpdateMetaDataDisplay();
        }
    }

    /// <summary>
    /// Hides the root without changing any flag; the next Load brings it back through
    /// UpdateMetaDataDisplay.
    /// </summary>
    public void HideMetaData() {
        metaDataRoot.gameObject.SetActive(false);
    }
}
