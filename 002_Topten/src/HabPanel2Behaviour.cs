/// <summary>
/// Multi-part collectable for HabPanel2 that drives panelRemovedIndicator from whether part 0 is
/// collected. On reset it is initialised and set directly; updates move it with SetState.
/// </summary>
public class HabPanel2Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;
    public HabPanel2Behaviour() : base(PropPrototypeId.HabPanel2)
    {
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        panelRemovedIndicator.SetState(this.propHandle.p->data.multiPart.getCollected(0));
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        panelRemovedIndicator.Init();
        panelRemovedIndicator.OverrideState(this.propHandle.p->data.multiPart.getCollected(0));
    }
}
