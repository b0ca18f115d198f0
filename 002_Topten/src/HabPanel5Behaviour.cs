/*
 * Multi-part collectable for HabPanel5 whose visuals follow part 0 and upgrade group 0. The
 * removed-panel indicator shows only while part 0 is collected and the upgrade is not applied.
 * Once the upgrade is applied, the replacement cell object and the power cell indicators show
 * instead.
 */
using UnityEngine;

public class HabPanel5Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;
    public GameObject replacedCell;
    public BaseIndicator[] powerCellWorkingIndicator;
    public HabPanel5Behaviour() : base(PropPrototypeId.HabPanel5)
    {
        
    }
    
    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        panelRemovedIndicator.SetState(this.propHandle.p->data.multiPart.getCollected(0) && !this.propHandle.p->getUpgraded(0));

        replacedCell.SetActive(this.propHandle.p->getUpgraded(0));
        foreach (var curr in powerCellWorkingIndicator)
        {
            curr.SetState(this.propHandle.p->getUpgraded(0));  
        }
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        panelRemovedIndicator.Init();
        
        foreach (var curr in powerCellWorkingIndicator)
        {
            // Each power cell indicator is initialised with, and then overridden to, the upgrade 0
            // state.
            curr.Init(this.propHandle.p->getUpgraded(0));  
            curr.OverrideState(this.propHandle.p->getUpgraded(0));  
        }
        // The same condition as updateVisualisation, applied during reset.
        panelRemovedIndicator.SetState(this.propHandle.p->data.multiPart.getCollected(0) && !this.propHandle.p->getUpgraded(0), true);
        replacedCell.SetActive(this.propHandle.p->getUpgraded(0));
    }
}
