using UnityEngine;

/// <summary>
/// Holds the type and data of a floor plan spot plus its position offsets, which default to zero.
/// </summary>
public class FloorPlanSpot : MonoBehaviour {

    public string Type { get; set; }
    public string Data { get; set; }

    private float xOffset = 0f;
    public float XOffset {
        get { return xOffset; }
        set { xOffset = value; } }
    private float yOffset = 0f;
    public float YOffset {
        get { return yOffset; }
        set { yOffset = value; } }

    // Use this for initialization
    void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
