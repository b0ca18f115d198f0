/*
 * Refreshes a vending machine prop's buttons on a staggered 12-tick cycle. When the prop still
 * resolves as a VendingMachine, every recipe button's owner recipe is cleared and
 * updateVisualisation runs.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class VendingMachineBehaviour : PropBehaviour, IAmMovable {
    public RecipeSelector[] recipeButtons;

    public VendingMachineBehaviour() : base(PropPrototypeId.VendingMachine) {}

    #region TargetBehaviour
    //cooldown so last interacter stays on screen after going to inventory
    public unsafe override void Update() {
        const ulong cooldown = 12; 
        // The instance ID sets a fixed phase: an ID of 25 gives 25 mod 12 = 1, so the refresh runs
        // on ticks 1, 13, 25 and so on. A negative ID wraps when cast to ulong and still gives a
        // fixed phase.
        if ((ulong)gameObject.GetInstanceID() % cooldown == PiperMain.p.game.world.data.currentTick % cooldown) {
            Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.VendingMachine);
            if (prop != null) {
                foreach (RecipeSelector button in recipeButtons) {
                    button.setOwnerRecipe(InventoryItemPrototypeId.None);
                }
                updateVisualisation();
            }
        }
    }
    
    #endregion
    
    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
