/*
 * Mirrors the viewer's state to a remote peer over a PubNub channel named by the connect code.
 * Connect builds the client and starts two coroutines. One publishes a heartbeat every 2 seconds.
 * The other checks every 0.3 seconds and publishes the tracked rotation when it moves more than 5
 * degrees, a floor plan toggle when Navigation's flag changes, and a move when Navigation's
 * current viewpoint changes. Messages are small JSON strings built with string.Format, where
 * doubled braces stand for literal braces.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PubNubAPI;
using System;
using Assets.Scripts.DataFileTypes;

public class RemoteConnectionManager : MonoBehaviour {
    private static Action<PNPublishResult, PNStatus> publishCallback;
    private PubNub pubnub;

    private string channelName = string.Empty;
    private Transform rotationTrackTransform = null;

    /// <summary>
    /// True once Connect has built the client; PublishMessage needs it, so nothing publishes before
    /// Connect.
    /// </summary>
    public bool IsConnected { get { return pubnub != null; } }

    private void PublishRotation(float unityYawDeg, float unityPitchDeg)
    {
        // Converts to the remote's convention: yaw becomes 360 minus the Unity yaw and pitch is
        // negated, both in radians. Yaw 90 and pitch 10 give about 4.712 and -0.1745. Invariant
        // culture keeps a dot as the decimal mark in the JSON.
        string strMessage = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{ \"name\":\"rotate\", \"yaw\": {0}, \"pitch\": {1} }}", (360.0f - unityYawDeg) * Mathf.Deg2Rad, (-unityPitchDeg) * Mathf.Deg2Rad);
        PublishMessage(strMessage);
    }

    private void PublishMessage(string message)
    {
        // The result callback ignores both success and failure.
        pubnub.Publish().Channel(channelName).Message(message)
        .Async((result, status) =>
        {
        });
    }

    /// <summary>
    /// Sets the transform whose rotation is published; null stops rotation updates.
    /// </summary>
    public void TrackRotationOnObject(Transform transform)
    {
        rotationTrackTransform = transform;
    }

    public void Connect(string connectionString) {
        PNConfiguration pnConfiguration = new PNConfiguration();
        pnConfiguration.SubscribeKey = "YOUR_API_KEY";
        pnConfiguration.PublishKey = "YOUR_API_KEY";
        pnConfiguration.LogVerbosity = PNLogVerbosity.BODY;
        pnConfiguration.UUID = "PubNubUnityExample";
        pnConfiguration.Origin = "pubnub.ably.io";
        pnConfiguration.Secure = true;
        pubnub = new PubNub(pnConfiguration);
        // The connect code is used directly as the channel name.
        channelName = connectionString;
        StartCoroutine(coPerformSlowUpdates());
        StartCoroutine(coPeriodicMobileNotify());
    }

    private bool AnglesDiffer(float angle1, float angle2, float absoluteDiff)
    {
        return Mathf.Abs(angle1 - angle2) > absoluteDiff;
    }

    private IEnumerator coPeriodicMobileNotify()
    {
        while(true)
        {
            string strMessage = string.Format("{{ \"name\": \"mobileConnectedNotification\" }}");
            PublishMessage(strMessage);
            yield return new WaitForSeconds(2.0f);
        }
    }

    private IEnumerator coPerformSlowUpdates()
	{
        // The rotation baseline starts at zero, and the viewpoint baseline is the current
        // viewpoint, so no move is sent for it.
        float previousYawDeg = 0.0f, previousPitch = 0.0f;
        bool previousFloorPlanActive = false;
        ViewPointData previousViewpoint = Navigation.Inst.currentViewPoint;
		while (true)
		{
            if (rotationTrackTransform != null)
            {
                Vector3 rotationCur = rotationTrackTransform.rotation.eulerAngles;
                float yawCurDeg = rotationCur.y;
                float pitchCur = rotationCur.x;
                // Euler x is between 0 and 360; values above 180 are shifted so pitch reads as
                // signed, with 350 becoming -10.
                if (pitchCur > 180)
                {
                    pitchCur -= 360;
                }
                // Publishes only when yaw or pitch has moved more than 5 degrees from the last
                // published values.
                if (AnglesDiffer(yawCurDeg, previousYawDeg, 5.0f) || AnglesDiffer(pitchCur, previousPitch, 5.0f))
                {
                    PublishRotation(yawCurDeg, pitchCur);
                    previousYawDeg = yawCurDeg;
                    previousPitch = pitchCur;
                }
            }

            if (Navigation.Inst.showVRFloorPlan != previousFloorPlanActive)
            {
                previousFloorPlanActive = Navigation.Inst.showVRFloorPlan;
                string message = string.Format("{{ \"name\": \"floorPlanToggled\", \"floorPlanActive\": {0} }}", previousFloorPlanActive ? "true" : "false");
                PublishMessage(message);
            }

            if (Navigation.Inst.currentViewPoint != previousViewpoint)
            {
                previousViewpoint = Navigation.Inst.currentViewPoint;
                // Carries only the viewpoint id, with yaw and pitch fixed at 0 and
                // ignoreTransition set.
                string message = string.Format("{{ \"name\": \"clickFeatureSpot\", \"action\":\"move\", \"data\":\"{0}\", \"yaw\":{1}, \"pitch\":{2}, \"ignoreTransition\":true  }}", previousViewpoint.fpv_id, 0, 0);
                PublishMessage(message);
            }
            yield return new WaitForSeconds(0.3f);
		}
	}
}
