/*
 * Holds inspector references to the mono, GUI and stereo cameras and viewer objects, exposing one
 * instance statically.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{

    #region "Singleton Instance"
    /// <summary>
    /// Null until an instance's Start runs, so Awake code elsewhere sees null.
    /// </summary>
    public static CameraManager Inst {
        get {
            return _inst;
        }
    }

    [SerializeField]
    public GvrViewer gvrViewer = null;

    [SerializeField]
    public GvrHead gvrHead = null;

    [SerializeField]
    public GameObject gvrPostRender = null;

    [SerializeField]
    public Camera monoCamera = null;

    [SerializeField]
    public Camera guiCamera = null;

    [SerializeField]
    public Camera cardboardMain = null;

    [SerializeField]
    public Camera cardboardLeft = null;

    [SerializeField]
    public Camera cardboardRight = null;

    static CameraManager _inst = null;
    #endregion

    void Start()
    {
        // A later-starting instance overwrites this, so the last to start wins.
        _inst = this;
    }

    void Update()
    {
        
    }

}
