/*
 * Runs the controlled modes from within this one: each frame the first unlocked mode, in array
 * order, that has an object of interest under the cursor gets its ModeUpdate. If that update
 * returns true, the mode is flagged cameFromSuperTool and the selector switches to it.
 * lastHighlightMode remembers the mode that last ran so its highlight is refreshed when another
 * mode, or nothing, takes over; with nothing under the cursor the prompts are cleared.
 */
using UnityEngine;

public class SuperTool : InteractionMode
{
    public InteractionMode[] controlledModes;
    public InteractionMode lastHighlightMode;

    //---------------- INTERACTIONMODE ----------------//
    public override ResearchId requiredResearch { get => ResearchId.Base; }

    public override string GetUIID()
    {
        return "super-mode";
    }

    public override string GetEnglishName()
    {
        return "Super interaction mode";
    }

    public override bool ModeUpdate()
    {
        bool somethingIsHighlighted = false;

        foreach (InteractionMode mode in controlledModes)
        {
            if (!PiperMain.p.game.world.data.researchData.getUnlocked(mode.requiredResearch))
                continue;
            if (!mode.ObjectOfInterestUnderCursor())
                continue;
            
            somethingIsHighlighted = true;
            if (lastHighlightMode != null && lastHighlightMode != mode)
            {
                lastHighlightMode.UpdateHighlight();
            }

            lastHighlightMode = mode;
            bool transition = mode.ModeUpdate();
            

            if (transition)
            {
                mode.cameFromSuperTool = true;
                FindObjectOfType<InteractionModeSelector>().SkipToMode(mode);
                return true;
            }
            // Only one mode runs per frame, even if later ones also have something under the
            // cursor.
            break;
        }

        if (!somethingIsHighlighted)
        {
            if (lastHighlightMode != null)
            {
                lastHighlightMode.UpdateHighlight();
                lastHighlightMode = null;
            }

            gameHud.ChangeLeftClickPrompt("");
            gameHud.ChangeRightClickPrompt("");
            gameHud.ChangeScrollWheelPrompt("");
        }

        return false;
    }
}
