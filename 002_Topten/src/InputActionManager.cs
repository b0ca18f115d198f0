using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues the local player's actions. Each gets the next sequence number (from 1), which the
/// server acknowledges. apply carries out a list of actions on a world.
/// </summary>
public unsafe class InputActionManager
{
    public List<BoxStruct<InputAction>> myInputActions = new();
    private int nextSequenceNumber = 1;

    public void add(InputAction action)
    {
        action.sequenceNumber = nextSequenceNumber++;
        myInputActions.Add(new BoxStruct<InputAction>(action));
    }

    public ConnectionPointNetworkIdentifier addMultiplePipes(ConnectionPoint* from, List<Vector3> interiorWaypoints, PipeTargetNetworkIdentifier end)
    {
        throw new NotImplementedException("World simulation: player actions, machines, research and goals");
    }

    public static int calculatePipeCost(Vector3 a, Vector3 b)
    {
        throw new NotImplementedException("World simulation: player actions, machines, research and goals");
    }

    /// <summary>
    /// Actions on a prop that no longer exists are dropped.
    /// </summary>
    public static void apply(World world, List<BoxStruct<InputAction>> actions)
    {
        foreach (var box in actions)
        {
            var action = box.v;
            Prop* prop;
            switch (action.type)
            {
                case InputActionType.Invalid:
                    break;
                case InputActionType.BuyItem:
                    PropLogic.tryBuyItem(world, action.u.buyItem.itemToBuy);
                    break;
                case InputActionType.CollectPart:
                    prop = action.u.collectPart.prop.tryGet(world);
                    if (prop != null) PropLogic.tryCollectPart(world, prop, action.u.collectPart.partIndex);
                    break;
                case InputActionType.SetPropUpgradeSlot:
                    prop = action.u.setPropUpgradeSlot.prop.tryGet(world);
                    if (prop != null) PropLogic.trySetUpgradeSlot(world, prop, action.u.setPropUpgradeSlot.index, action.u.setPropUpgradeSlot.upgraded);
                    break;
                case InputActionType.SlotCrafterChangeRecipe:
                    prop = action.u.slotCrafterChangeRecipe.prop.tryGet(world);
                    if (prop != null) PropLogic.trySetSlotCrafterRecipe(world, prop, action.u.slotCrafterChangeRecipe.recipe);
                    break;
                case InputActionType.CollectMakerOutput:
                    prop = action.u.collectMakerOutput.prop.tryGet(world);
                    if (prop != null) PropLogic.tryCollectItems(world, prop);
                    break;
                default:
                    throw new NotImplementedException("World simulation: player actions, machines, research and goals");
            }
        }
    }
}
