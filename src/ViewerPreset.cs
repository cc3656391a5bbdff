using Gvr.Internal;
using UnityEngine;

/// <summary>
/// Sits on each preset toggle of the menu: the headset profile it selects and the text shown for it.
/// </summary>
public class ViewerPreset : MonoBehaviour
{
    public GvrDeviceProfile profile;
    public string description;
}
