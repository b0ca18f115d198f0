/// <summary>
/// Multi-part collectable for HabPanel7 whose panelRemovedIndicator is on only while part 0 is
/// collected and part 2 is not. On reset the indicator is initialised and set directly; updates
/// move it with SetState.
/// </summary>
public class HabPanel7Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;

    public HabPanel7Behaviour() : base(PropPrototypeId.HabPanel7)
    {
        
    }
    
    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        panelRemovedIndicator.SetState(this.propHandle.p->data.multiPart.getCollected(0) && !this.propHandle.p->data.multiPart.getCollected(2));
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        panelRemovedIndicator.Init();
        panelRemovedIndicator.OverrideState(this.propHandle.p->data.multiPart.getCollected(0) && !this.propHandle.p->data.multiPart.getCollected(2));
    }
}
