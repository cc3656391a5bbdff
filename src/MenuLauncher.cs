using UnityEngine;

/// <summary>
/// Hands the tour to open from the menus to Navigation. First access creates a dedicated
/// GameObject, like WWWLoader, so it lives across loads of the viewer scene.
/// </summary>
public class MenuLauncher : MonoBehaviour
{
    private static MenuLauncher _inst = null;
    public static MenuLauncher Inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new GameObject("MenuLauncher").AddComponent<MenuLauncher>();
            }

            return _inst;
        }
    }

    public bool in2D = true;
    public string baseURI = string.Empty;
    public string startViewPoint = string.Empty;
    public string startYaw = string.Empty;
    public bool launchedFromMenu = false;
}
