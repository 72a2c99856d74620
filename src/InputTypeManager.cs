/*
 * Tracks whether touch input is in use: any touch sets the static flag, and a key or button press
 * clears it.
 */
using UnityEngine;

public class InputTypeManager : Singleton<InputTypeManager> 
{
    public static bool usingTouch = false;

    private void Start()
    {
        Input.simulateMouseWithTouches = false;
    }

    private void Update()
    {
        if(Input.touchCount > 0 && !usingTouch)
            usingTouch = true;
        else if(Input.anyKeyDown)
            usingTouch = false;
    }
}
