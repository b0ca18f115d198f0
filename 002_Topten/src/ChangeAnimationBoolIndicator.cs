/*
 * Mirrors the resolved on/off state into a named Animator bool after passing that state to child
 * indicators; skip is not forwarded.
 */
using UnityEngine;

public class ChangeAnimationBoolIndicator : BaseIndicator
{
    public string animBoolName = "default";
    public Animator target;

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(false);

        target.SetBool(animBoolName, true);
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(false);

        target.SetBool(animBoolName, false);
    }
}
