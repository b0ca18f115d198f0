/*
 * An item-making machine. It counts as connected when any of its nodes is satisfied, and as
 * satisfied while its stored items are below capacity. createTooltips adds four named labels;
 * updateTooltips then finds them by name and fills in the connection count, the stock, an
 * estimated time until full and the time until the next item. The last label is hidden while
 * production is idle.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class ConsolidatorBehaviour : AnimatedMachineBehaviour, IAmMovable {
	public StackOutputSlotContinuous outputSlot;
	public BaseIndicator workingIndicator;
	public ConsolidatorBehaviour() : base(PropPrototypeId.Consolidator) { }

	public PropHandle GetHandle() {
		return propHandle;
	}

	public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		// The working indicator starts off on each reset, if one is assigned.
		if (workingIndicator != null) workingIndicator.Init(false);
	}

	protected override unsafe bool IsConnected() {
		// The loop stops at the first satisfied node; a prop with zero nodes is never connected.
		for (int i = 0; i < propHandle.p->nodeCount; i++) {
			Node* node = propHandle.p->getNode(i).p;
			if (node->satisfied) return true;
		}
		return false;
	}

	protected override unsafe bool IsSatisfied() {
		return propHandle.p->data.itemMaker.storedCount < propHandle.p->data.itemMaker.maxStored;
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	public override List<VisualElement> createTooltips() {
		List<VisualElement> tooltips = base.createTooltips();
		// These label names must match the Q lookups in updateTooltips.
		var connectedCount = new Label {name = "count"};
		connectedCount.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(connectedCount);
		var currentStored = new Label {name = "stored"};
		currentStored.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(currentStored);
		var timeToFull = new Label {name = "full"};
		timeToFull.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(timeToFull);
		var timeToNext = new Label {name = "next"};
		timeToNext.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(timeToNext);
		return tooltips;
	}

	public override unsafe void updateTooltips() {
		base.updateTooltips();
		World world = PiperMain.p.game.world;
		Prop* prop = propHandle.p;
		int connectedCount = prop->data.itemMaker.connectionCount;
		_propTooltip.Q<Label>("count").text = $"Connected: {connectedCount} / {prop->nodeCount}";
		_propTooltip.Q<Label>("stored").text = $"Stored: {prop->data.itemMaker.storedCount} / {prop->data.itemMaker.maxStored}";
		// Production counts as active only with space left and at least one connection; this flag
		// also decides whether the next-item label is shown.
		bool productionActive = prop->data.itemMaker.storedCount < prop->data.itemMaker.maxStored && connectedCount > 0;
		string fullText = "Time until full: Never";
		// With no connections the text stays "Never", even when the store is already full.
		if (connectedCount > 0) {
			int numLeftInStore = prop->data.itemMaker.maxStored - prop->data.itemMaker.storedCount;
			int timeUntilNextTicks = (int)(prop->data.itemMaker.nextMakeTick - world.data.currentTick);
			// The per-item interval is 1800 ticks split by integer division across the
			// connections, then scaled by 0.8. For example, 3 connections give 600, then 480
			// ticks, or 384 when upgrade 0 is set.
			int timeUntilNextTicksCalc = (int)(1800 / connectedCount * 0.8f);
			if (prop->getUpgraded(0)) timeUntilNextTicksCalc = (int)(timeUntilNextTicksCalc * 0.8f);
			// The item in progress finishes at nextMakeTick, and each of the remaining
			// numLeftInStore minus 1 items takes a full interval. For example, a 480-tick
			// interval, 5 free slots and 100 ticks to the next item give 480*4+100 = 2020 ticks.
			int totalTicks = timeUntilNextTicksCalc * (numLeftInStore - 1) + timeUntilNextTicks;
			// A negative estimate is clamped to zero before the ticks are turned into seconds.
			fullText = prop->data.itemMaker.storedCount == prop->data.itemMaker.maxStored
				? "Output Full"
				: $"Time until full: {Utils.formatSecondsAsTime((ulong) Mathf.Max(totalTicks, 0) / Constants.TICKS_PER_SECOND)}";
		}

		_propTooltip.Q<Label>("full").text = fullText;
		Label timeToNextLabel = _propTooltip.Q<Label>("next");
		timeToNextLabel.style.display = productionActive ? DisplayStyle.Flex : DisplayStyle.None;
		if (!productionActive) return;
		timeToNextLabel.text =
			$"Time until next: {Utils.formatSecondsAsTime((prop->data.itemMaker.nextMakeTick - world.data.currentTick) / Constants.TICKS_PER_SECOND)}";
	}
}
