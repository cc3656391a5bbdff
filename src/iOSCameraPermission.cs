/*
 * Holds a static camera-permission method, taking a game object name and a callback name, whose
 * body runs nothing.
 */
using UnityEngine;


public static class iOSCameraPermission
{
    public static void VerifyPermission(string gameObjectName, string callbackName)
    {
    }
}
