/*
 * Holds the five callbacks Navigation fills in and passes to TransitionManager for one transition.
 */
using UnityEngine;

public class Transition {
    public System.Action onBeginTransition;
    public System.Action<System.Action<System.Action>, System.Action> onMidTransition;
    public System.Action<System.Action> checkMidTransitionDone;
    public System.Action onMidTransitionDone;
    public System.Action onTransitionDone;
}
