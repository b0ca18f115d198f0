/// <summary>
/// Multi-part collectable for the HabPanel1 prototype that drives terminalRemovedIndicator from
/// whether part 1 is collected. On reset the indicator is initialised and set directly; updates
/// move it with SetState.
/// </summary>
public class HabPanel1Behaviour : MultiPartCollectable
{
    public BaseIndicator terminalRemovedIndicator;
    
    public HabPanel1Behaviour() : base(PropPrototypeId.HabPanel1)
    {
        
    }
    
    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        terminalRemovedIndicator.SetState(this.propHandle.p->data.multiPart.getCollected(1));
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        terminalRemovedIndicator.Init();
        terminalRemovedIndicator.OverrideState(this.propHandle.p->data.multiPart.getCollected(1));
    }
}
