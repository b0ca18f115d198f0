/*
 * A prop bound to the SecretCompartment prototype id whose primary verb is always enabled,
 * labelled for opening, with no error message.
 */
using UnityEngine;

public class SecretCompartment : DeconstructableSingleItemBehavior
{
    public SecretCompartment() : base(PropPrototypeId.SecretCompartment) { }

    public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Open Secret Compartment";
        errorMessage = "";
        actionEnabled = true;
    }
}
