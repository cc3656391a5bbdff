/*
 * Runs a two-phase fade transition across the cube environment, feature spot and floor plan
 * managers. DoTransition starts a fade from 1 down to 0, and Update advances it every frame,
 * pushing each value through DoFade. At the midpoint, control passes to the Transition's
 * callbacks, and a fade back up to 1 then ends it. The fields carry this state between frames, so
 * only one transition runs at a time and a new DoTransition call restarts from the fade-out.
 */
using UnityEngine;

public class TransitionManager : MonoBehaviour
{
    [SerializeField]
    private CubeEnvironmentManager cubeEnvironmentManager;
    [SerializeField]
    private FeatureSpotManager featureSpotManager;
    [SerializeField]
    private FloorPlanManager floorPlanManager;

    private Transition currentTransition;
    private bool transitionInProgress = false;
    private bool transitionPaused = false;
    /// <summary>
    /// Seconds since the current phase began, counting the wait before the fade; reset to 0 by
    /// DoTransition and again at the midpoint.
    /// </summary>
    private float currentFadeTime;
    private float fadeDuration = 0.1f;
    private float waitDuration;
    private bool isFadingOut = true;

    /// <summary>
    /// Fade value applied on the previous frame; the end-of-phase check compares against it so a
    /// callback fires only once the final 0 or 1 has already been shown for a frame.
    /// </summary>
    private float lastFade = 0.5f;

    void Start()
    {

    }

    void Update()
    {
        var deltaTime = Time.deltaTime;
        // While paused, time does not advance, so the fade-in resumes from its start once
        // MidTransitionDone clears the pause.
        if (transitionInProgress && !transitionPaused)
        {
            currentFadeTime += deltaTime;

            //Wait time before starting the transition
            if (currentFadeTime < waitDuration)
                return;
            
            //Currently fading
            if (currentFadeTime < fadeDuration + waitDuration)
            {
                // Linear progress through the fade, e.g. fadeDuration 0.1 and 0.03 s past the wait
                // gives 0.3, flipped to 0.7 when fading out; a zero duration jumps straight to 1.
                float fade = fadeDuration==0 ? 1 : (currentFadeTime - waitDuration) / fadeDuration;
                if (isFadingOut)
                    fade = 1 - fade;
                
                lastFade = fade;

                DoFade(fade);
            }
            //Done with fading 
            else
            {
                DoFade(isFadingOut ? 0 : 1);

                //We need to make sure the last large change happens when we are transitions from 0.0f or 1.0f so we dont see it if fadeDuration is too small
                if (lastFade == (isFadingOut ? 0 : 1))
                {
                    if (isFadingOut)
                        DoMidTransition();
                    else
                        DoFinishTransition();
                }
                else
                    lastFade = isFadingOut ? 0 : 1;
            }
        }
    }
    
    public void DoTransition(Transition transition)
    {
        currentTransition = transition;
        
        if (currentTransition.onBeginTransition != null)
            currentTransition.onBeginTransition();

        currentFadeTime = 0;
        transitionInProgress = true;
        transitionPaused = false;
        isFadingOut = true;

        floorPlanManager.HideFloorPlan();
    }
    private void DoFade(float fadeValue)
    {
        cubeEnvironmentManager.DoFade(fadeValue);
        
        featureSpotManager.DoFade(fadeValue);

        floorPlanManager.DoFade(fadeValue);
    }
    
    private void DoMidTransition()
    {
        isFadingOut = false;
        
        currentFadeTime = 0;

        // Only when both callbacks exist does the transition pause and hand MidTransitionDone to
        // onMidTransition as the way to resume; otherwise the fade-in starts on the next frame.
        if (currentTransition.onMidTransition != null && currentTransition.checkMidTransitionDone != null)
        {
            transitionPaused = true;
            currentTransition.onMidTransition(currentTransition.checkMidTransitionDone, MidTransitionDone);
        }
    }
    private void MidTransitionDone()
    {
        if(currentTransition.onMidTransitionDone != null)
            currentTransition.onMidTransitionDone();

        transitionPaused = false;
    }
    private void DoFinishTransition()
    {
        if (currentTransition.onTransitionDone != null)
            currentTransition.onTransitionDone();

        // Clearing this stops Update from touching the managers until the next DoTransition.
        transitionInProgress = false; 
    }
}
