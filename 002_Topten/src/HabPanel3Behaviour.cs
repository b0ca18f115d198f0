/*
 * Multi-part collectable for HabPanel3. Its panel-removed indicators follow part 0's collected
 * flag, and a door opens in steps as more of the prop's nodes become satisfied.
 */
using UnityEngine;

public class HabPanel3Behaviour : MultiPartCollectable
{
    public BaseIndicator[] panelRemovedIndicators;
    public Animator doorAnimator;
    public BaseIndicator doorAccessIndicator;
    
    public HabPanel3Behaviour() : base(PropPrototypeId.HabPanel3)
    {
    }


    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        foreach (var indicator in panelRemovedIndicators)
        {
            indicator.SetState(this.propHandle.p->data.multiPart.getCollected(0));
        }

        // openness counts satisfied nodes across all of the prop's nodes and goes to the animator
        // as an integer step.
        int openness = 0;
        for (int i = 0; i < propHandle.p->nodeCount; i++)
        {
            Node* currNode = PiperMain.p.game.world.get(propHandle.p->getNode(i));
            if (currNode->satisfied)
            {
                openness++;
            }
        }

        doorAnimator.SetInteger("openness", openness);
        // The door access indicator is on only when exactly four nodes are satisfied.
        doorAccessIndicator.SetState(openness == 4);

    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        foreach (var indicator in panelRemovedIndicators)
        {
            bool state = this.propHandle.p->data.multiPart.getCollected(0);
            // Each indicator is initialised with the inverse of part 0's collected flag.
            indicator.Init(!state);
        }
        doorAccessIndicator.Init();

        // Same node count as updateVisualisation, so the door shows its current step right after
        // reset.
        int openness = 0;
        for (int i = 0; i < propHandle.p->nodeCount; i++)
        {
            Node* currNode = PiperMain.p.game.world.get(propHandle.p->getNode(i));
            if (currNode->satisfied)
            {
                openness++;
            }
        }

        doorAnimator.SetInteger("openness", openness);
    }
}
