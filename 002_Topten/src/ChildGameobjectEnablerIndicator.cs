/*
 * Shows or hides every direct child GameObject of this transform to match the indicator state,
 * after forwarding the state to child indicators.
 */
using UnityEngine;

public class ChildGameobjectEnablerIndicator : BaseIndicator
{
    /// <summary>
    /// At Start the children are forced to the off look, or the on look when inverted. Calling the
    /// handlers directly bypasses the stored state and latching.
    /// </summary>
    public override void Start()
    {
        base.Start();

        //Set the initial state
        if (inverted)
        {
            SetStateOn(false);
        }
        else
            SetStateOff(false);
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(false);
        
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(false);

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }
}
