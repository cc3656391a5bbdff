using UnityEngine;
using UnityEngine.UI;

public class FloorPlanMenu : MonoBehaviour {

    [SerializeField] private FloorPlanManager floorPlanManager;

    [SerializeField] public Text text;
    [SerializeField] public string floor;

    // Use this for initialization
    void Start () {

    }
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Forwards this button's floor key unchanged to the floor plan manager; the key must match one
    /// that manager knows.
    /// </summary>
    public void OnPressed() {
        floorPlanManager.ChangeFloor(floor);
    }
}
