using UnityEngine;

/// <summary>
/// Viewpoint marker on the flat floor plan: its name, action type and data, its offsets on the plan
/// and its index on its floor.
/// </summary>
public class FloorPlanFeature : MonoBehaviour
{
    public string Name { get; set; }
    public string Type { get; set; }
    public string Data { get; set; }
    public float XOffset { get; set; }
    public float YOffset { get; set; }
    public int Index { get; set; }

    /// <summary>
    /// A tap on the marker hands its index on the floor to the floor plan manager.
    /// </summary>
    public void OnPressed() {
        FloorPlanManager.Inst.ClickFeatureSpot(Index);
    }
}
