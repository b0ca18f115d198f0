/*
 * Registers a paint mode with UI id "paint-mode", available from base research; its per-frame
 * update does nothing and returns false, so it never asks for a mode switch.
 */
using UnityEngine;

public class PipePaintTool : InteractionMode
{
    public LayerMask pipeLayer;
    public float interactionRange = 10;



    //------------------ INTERACTIONMODE ------------------//
    public override ResearchId requiredResearch { get => ResearchId.Base; }

    public override string GetUIID()
    {
        return "paint-mode";
    }

    public override string GetEnglishName()
    {
        return "Paint mode";
    }

    public override bool ModeUpdate()
    {
        return false;
    }
}
