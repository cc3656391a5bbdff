/*
 * Draws a gaze reticle that fades in while the feature-spot, floor plan or environment manager
 * asks for it. It shows the largest of their fill amounts through the material's _FillAmount
 * value.
 */
using UnityEngine;

public class Reticle : MonoBehaviour {
    private Material copiedMaterial;
    private float alpha = 0f;
    private float currentFill;

    // Use this for initialization
    void Start () {
        transform.localPosition = new Vector3(0f, 0f, 7.65f);
        transform.localRotation = Quaternion.identity;
        Renderer r = GetComponent<Renderer>();
        // Renderer.material makes an instance for this renderer, which OnDestroy destroys; it
        // starts green and fully transparent.
        copiedMaterial = r.material;
        copiedMaterial.color = new Color(0, 1f, 0, 0);
        // A high sorting order draws the reticle after renderers with lower orders.
        r.sortingOrder = 30000;
    }
	
	// Update is called once per frame
	void Update () {
        if (FeatureSpotManager.Inst && FloorPlanManager.Inst && CubeEnvironmentManager.Inst) {
            float curAlpha = 0f;
            if (FeatureSpotManager.Inst.showReticle || FloorPlanManager.Inst.showReticle || CubeEnvironmentManager.Inst.showReticle) {
                curAlpha = 1f;
            }
            // Moves 5 alpha units per second, so a full fade takes 0.2 seconds; at full alpha the
            // colour is (0.5, 1, 0.5, 1).
            alpha = Mathf.MoveTowards(alpha, curAlpha, Time.deltaTime * 5);
            if (copiedMaterial != null) {
                copiedMaterial.color = new Color(0.5f * alpha, 1, 0.5f * alpha, alpha);
            }

            float fill = Mathf.Max(FeatureSpotManager.Inst.CurrentFill, FloorPlanManager.Inst.CurrentFill, CubeEnvironmentManager.Inst.CurrentFill);
            // The shader value is set only when the fill changes.
            if (fill != currentFill) {
                currentFill = fill;
                copiedMaterial.SetFloat("_FillAmount", currentFill);
            }
        }
    }

    private void OnDestroy() {
        Destroy(copiedMaterial);
    }
}
