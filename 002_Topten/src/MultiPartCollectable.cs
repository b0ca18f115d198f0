/*
 * Base for props made of parts the player collects one by one. Collection requests are queued
 * through the input action manager. Each CollectablePart is hidden once its part index is marked
 * collected in the prop's multi-part data.
 */
using System.Collections.Generic;
using System.Linq;

public class MultiPartCollectable : PropBehaviour
{
    public MultiPartCollectable(PropPrototypeId id) : base(id)
    {

    }

    /// <summary>
    /// All parts are activated, then all initialised, then each collected one is hidden, so a reset
    /// brings back parts that later become uncollected.
    /// </summary>
    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        foreach (CollectablePart part in parts.OfType<CollectablePart>())
        {
            part.gameObject.SetActive(true);
        }

        foreach (CollectablePart part in parts.OfType<CollectablePart>())
        {
            part.Init();
        }

        foreach (CollectablePart part in parts.OfType<CollectablePart>())
        {
            part.gameObject.SetActive(!propHandle.p->data.multiPart.getCollected(part.partIndex));
        }
    }

    public string CanCollectPart(CollectablePart part)
    {
        return part.ErrorMessage();
    }

    public void CollectPart(CollectablePart part)
    {
        // An empty error message means the part may be collected; one request is queued for each
        // index the part reports.
        if (CanCollectPart(part) == "")
        {
            List<int> collectedIndexes = part.GetCollectedIndexes();
            foreach (int partIndex in collectedIndexes)
            {
                PiperMain.p.game.inputActionManager.add(new CollectPartData()
                {
                    prop = new PropNetworkIdentifier(this),
                    partIndex = partIndex
                });
            }
        }
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        // Updates only hide parts that became collected; reshowing happens only in
        // resetVisualisation.
        foreach (CollectablePart part in parts.OfType<CollectablePart>())
        {
            if (part.gameObject.activeSelf && propHandle.p->data.multiPart.getCollected(part.partIndex))
            {
                part.gameObject.SetActive(false);
            }
        }
    }
}
