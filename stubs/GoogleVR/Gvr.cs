// Stand-in for the Google VR SDK (GvrViewer, GvrHead, Gvr.Internal.GvrDeviceProfile): a headset
// is a device and is not rebuilt. The host sets the head's orientation and presses the back button;
// GvrHead turns its transform to it, recentred by Recenter and turned by the camera offset.
using UnityEngine;

namespace Gvr.Internal
{
    public enum GvrDeviceProfile
    {
        DEVICE_DEFAULT, DEVICE_CARDBOARDV1, DEVICE_CARDBOARDV2, DEVICE_PLASTIC, DEVICE_NODISTORTION, DEVICE_PHONE
    }
}

public class GvrViewer : MonoBehaviour
{
    /// <summary>The host's head orientation in degrees (yaw, pitch), as the phone's sensors give it.</summary>
    public static float HeadYaw, HeadPitch;
    static int backFrame = -1;
    /// <summary>The host presses the headset's back button: BackButtonPressed for the next frame.</summary>
    public static void PressBack() => backFrame = Time.frameCount + 1;

    internal static float recenterYaw, cameraOffset;
    /// <summary>For a host that tells which head turn faces a point.</summary>
    public static float recenterForHost => recenterYaw;
    public static float cameraOffsetForHost => cameraOffset;
    public static GvrViewer Instance { get; private set; }

    public bool VRModeEnabled { get; set; }
    public bool VRSelected { get; set; }
    public bool BackButtonPressed => backFrame == Time.frameCount;
    public Gvr.Internal.GvrDeviceProfile DeviceProfile { get; private set; }

    void Awake() { Instance = this; backFrame = -1; }

    public void Recenter() { recenterYaw = HeadYaw; }
    public void SetCameraOffset(float yaw) { cameraOffset = yaw; }
    public void SetDeviceProfile(Gvr.Internal.GvrDeviceProfile profile)
    {
        DeviceProfile = profile;
        Debug.Log("GvrViewer profile " + profile);
    }
    public void ShowSettingsDialog() { Debug.Log("GvrViewer settings dialog"); }
}

public class GvrHead : MonoBehaviour
{
    void Update()
    {
        transform.localRotation = Quaternion.Euler(-GvrViewer.HeadPitch, GvrViewer.HeadYaw - GvrViewer.recenterYaw + GvrViewer.cameraOffset, 0);
    }
}
