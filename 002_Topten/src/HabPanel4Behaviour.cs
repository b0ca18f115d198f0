/// <summary>
/// Multi-part collectable for HabPanel4 that drives panelRemovedIndicator from whether part 1 is
/// collected. On reset it is initialised and set directly; updates move it with SetState.
/// </summary>
public class HabPanel4Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;
    public HabPanel4Behaviour() : base(PropPrototypeId.HabPanel4)
    {
        
    }
    
    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        panelRemovedIndicator.SetState(this.propHandle.p->data.multiPart.getCollected(1));
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        panelRemovedIndicator.Init();
        panelRemovedIndicator.OverrideState(this.propHandle.p->data.multiPart.getCollected(1));
    }
}
