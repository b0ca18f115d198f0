/*
 * A loot prop that refills over time. Its refreshable data holds maxAmount slots, each with a
 * collected flag, plus an amount per pull and the tick of the next refill. The tooltip is built
 * once with time, next and ready labels. updateTooltips counts the flagged slots to show or hide
 * those labels and to estimate the remaining wait in whole seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class RefreshableLootBehavior : PropBehaviour
{
    public ItemSocket openSocket;

    public BaseStep readyIndicator;

    protected override bool showVerbose => true;

    [FormerlySerializedAs("itemGiven")]
    public InventoryItemPrototypeId editorOnly_itemGiven = InventoryItemPrototypeId.Obtainium;

    [FormerlySerializedAs("maxAmount")]
    public int editorOnly_maxAmount = 1;

    [FormerlySerializedAs("amountPerPull")]
    public int editorOnly_amountPerPull = 1;

    public ResearchId editorOnly_requiredId = ResearchId.Base;

    public RefreshableLootBehavior(PropPrototypeId id) : base(id)
    {
    }

    /// <summary>
    /// readyIndicator is optional; when it is unassigned only the base reset runs.
    /// </summary>
    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        if (readyIndicator == null)
            return;
        readyIndicator.Init();
    }

    public override unsafe List<VisualElement> createTooltips()
    {
        List<VisualElement> roots = base.createTooltips();

        // Time until full
        Label propUiTime = new Label()
        {
            name = "time"
        };
        propUiTime.AddToClassList("hudtext");
        // With a single slot, the time until full equals the time until the next item, so the
        // full-time label starts hidden.
        if ((*propHandle.p).data.refreshable.maxAmount == 1)
            propUiTime.style.display = DisplayStyle.None;
        _propTooltip.extraContent.Add(propUiTime);

        // Time until next item
        Label propUiNext = new Label()
        {
            name = "next"
        };
        propUiNext.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(propUiNext);

        Label propUiReady = new Label()
        {
            name = "ready",
            text = "Ready for Collection"
        };
        propUiReady.AddToClassList("hudtext");
        propUiReady.AddToClassList("correct");
        _propTooltip.extraContent.Add(propUiReady);
        
        return roots;
    }

    public override unsafe void updateTooltips()
    {
        base.updateTooltips();
        Prop* prop = propHandle.p;

        // Counts the slots whose collected flag is set and treats them as ready items; full means
        // every slot is set.
        int readyItems = 0;
        for (int i = 0; i < prop->data.refreshable.maxAmount; i++)
        {
            if (prop->data.refreshable.getCollected(i))
                readyItems++;
        }

        bool full = readyItems == prop->data.refreshable.maxAmount;

        var hide = new StyleEnum<DisplayStyle>(DisplayStyle.None);
        var show = new StyleEnum<DisplayStyle>(DisplayStyle.Flex);
        var propUiTime = _propTooltip.Q<Label>("time");
        var propUiNext = _propTooltip.Q<Label>("next");
        var propUiReady = _propTooltip.Q<Label>("ready");

        // Ready shows whenever at least one slot is set. Next shows until full, and the full-time
        // label shows only when not full and there is more than one slot.
        propUiReady.style.display = readyItems > 0 ? show : hide;

        propUiNext.style.display = full ? hide : show;
        propUiTime.style.display = (!full && prop->data.refreshable.maxAmount != 1) ? show : hide;

        if (full)
        {
            return;
        }

        // Example: with period P = respawnTicksPerScrap × amountPerPull, 3 missing items and 40
        // ticks until the scheduled refill, next shows 40 ticks and full shows 40 + 2P. With no
        // refill scheduled (ulong.MaxValue), next is P and full is 3P.
        var itemsMissing = prop->data.refreshable.maxAmount - readyItems;
        var refreshTickTotal = Constants.respawnTicksPerScrap * prop->data.refreshable.amountPerPull;

        var refreshTick = refreshTickTotal;
        var totalTick = refreshTickTotal * itemsMissing;
        if (prop->data.refreshable.nextRefreshTick < ulong.MaxValue)
        {
            refreshTick = (int)(prop->data.refreshable.nextRefreshTick - PiperMain.p.game.world.data.currentTick);
            totalTick = refreshTick + refreshTickTotal * (itemsMissing - 1);
        }

        // Integer division truncates to whole seconds, so less than one second left shows as zero.
        propUiTime.text = "Full in " + Utils.formatSecondsAsTime(totalTick / (int)Constants.TICKS_PER_SECOND);
        propUiNext.text = "Next item in " + Utils.formatSecondsAsTime(refreshTick / (int)Constants.TICKS_PER_SECOND);
    }
}
