/*
 * Defines the item prototypes that inventory items are made from, and builds and checks the table
 * of them. Optional fields are set through a small private fluent builder. Each prototype may
 * carry a recipe with an Obtainium cost and a research gate. addItemTooltip turns one prototype
 * into UI Toolkit labels, in the order title, research requirement, cost, description, and reads
 * the world's research state to decide whether the requirement line is shown.
 */
using System;
using UnityEngine.UIElements;

// have recipe here
public class ItemRecipePrototype {
    /// <summary>
    /// Price in Obtainium, shown in the tooltip's cost line.
    /// </summary>
    public int cost;
    /// <summary>
    /// Base counts as no requirement: the tooltip never shows a research line for it.
    /// </summary>
    public ResearchId requiredResearch = ResearchId.Base;
}

/// <summary>
/// Static data describing one inventory item type.
/// </summary>
public class InventoryItemPrototype {
    public InventoryItemPrototypeId id;
    public InventoryItemCategory category;
    public string name;
    /// <summary>
    /// Null means the item has no recipe, and the tooltip then shows neither the research line nor
    /// the cost line.
    /// </summary>
    public ItemRecipePrototype recipe;
    /// <summary>
    /// No builder method sets this, so every prototype built in this table keeps None.
    /// </summary>
    public PropPrototypeId placedBuildingId = PropPrototypeId.None;
    /// <summary>
    /// Only a value above 1 shows in the tooltip title, as " xN".
    /// </summary>
    public int stackMod = 1;
    /// <summary>
    /// An empty string means no description; the tooltip skips the line by comparing against "".
    /// </summary>
    public string description = "";
}

public class InventoryItemPrototypes {
    public static InventoryItemPrototypes instance;
    
    /// <summary>
    /// Slot n holds the prototype whose id has byte value n; unlisted ids stay null.
    /// </summary>
    private readonly InventoryItemPrototype[] itemPrototypes;

    /// <summary>
    /// Returns null for an id with no entry; an id whose byte value is above 24 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public InventoryItemPrototype this[InventoryItemPrototypeId id] => itemPrototypes[(byte)id];
    
    public InventoryItemPrototypes() {
        // Each Builder chain produces one finished prototype; the order in this list is irrelevant
        // because entries are placed by id below.
        var itemProtos = new[] {
            new Builder(InventoryItemPrototypeId.Obtainium, InventoryItemCategory.SpecialBuilding, "Obtainium")
                .description("The most useful material in the universe. Made of everything you can get.")
                .stackMod(5).recipe(new ItemRecipePrototype() { cost = 1, requiredResearch=ResearchId.VendingMachinesFluid}).build(),
            new Builder(InventoryItemPrototypeId.Platform, InventoryItemCategory.SpecialBuilding, "Platform").stackMod(5).recipe(new ItemRecipePrototype() { cost = 1, requiredResearch=ResearchId.FixFoamHarvestingUnlock}).build(),
            new Builder(InventoryItemPrototypeId.LightUnit, InventoryItemCategory.Building, "Light Unit")
                .description("A placeable and self powered emergency lighting solution.").recipe(new ItemRecipePrototype() { cost = 5, requiredResearch=ResearchId.LightMakerUnlock}).build(),
            new Builder(InventoryItemPrototypeId.GreenSlate, InventoryItemCategory.UpgradeSlate, "Green upgrade slate").build(),
            new Builder(InventoryItemPrototypeId.Socket, InventoryItemCategory.UpgradeSlate, "Fluid Socket")
                .description("An upgrade for various machines to output whichever fluids are inside. Made in the Fabricator.")
                .recipe(new ItemRecipePrototype() { cost = 100, requiredResearch=ResearchId.WorkbenchAccess}).build(),
            new Builder(InventoryItemPrototypeId.OverrideModule, InventoryItemCategory.UpgradeSlate, "Override Module")
                .description("A hacking tool for opening high security things.").recipe(new ItemRecipePrototype() { cost = 100, requiredResearch=ResearchId.OverrideModuleUnlock}).build(),
            new Builder(InventoryItemPrototypeId.HackSpike, InventoryItemCategory.UpgradeSlate, "Hack Spike")
                .description("A simple hacking tool for opening things. Made in the Fabricator.").recipe(new ItemRecipePrototype() { cost = 60, requiredResearch=ResearchId.HackSpikeUnlock}).build(),
            new Builder(InventoryItemPrototypeId.PowerCell, InventoryItemCategory.UpgradeSlate, "Power Cell")
                .description("Used to upgrade machines.").recipe(new ItemRecipePrototype() { cost = 100, requiredResearch=ResearchId.PowerCellMakerUnlock}).build(),
            new Builder(InventoryItemPrototypeId.CapacityBottle, InventoryItemCategory.UpgradeSlate, "Capacity bottle").build(),
            new Builder(InventoryItemPrototypeId.DisintegratorCharge, InventoryItemCategory.SpecialBuilding, "Disintegrator Charge")
                .description("Packaged nanites which can recycle hardened objects. made in the Fabricator.").recipe(new ItemRecipePrototype() { cost = 10, requiredResearch=ResearchId.DisintegrationToolUnlock}).build(),
            new Builder(InventoryItemPrototypeId.PlasmaCell, InventoryItemCategory.UpgradeSlate, "Plasma Cell").build(),
            new Builder(InventoryItemPrototypeId.Substrate, InventoryItemCategory.UpgradeSlate, "Tech Substrate").description("Unlocks new capabilities when placed into a Research Node.").build(),
        };
        
        // setup array
        int maxItemIndex = 24;
        // The table size is fixed at 25 slots (0..24) and is not derived from the enum, so an id
        // above 24 would throw here while the table is filled.
        itemPrototypes = new InventoryItemPrototype[maxItemIndex + 1];
        foreach (var proto in itemProtos) {
            // A duplicate id fails the assertion instead of silently replacing the first entry.
            SUtil.ReleaseAssert(itemPrototypes[(byte)proto.id] == null, "");
            itemPrototypes[(byte)proto.id] = proto;
        }
        
        // check that all protos are defined
        for (byte i = 0; i <= maxItemIndex; i++) {
            // Value 0 is exempt along with enum gaps, so it may stay null while every other
            // defined id up to 24 needs an entry.
            if (!Enum.IsDefined(typeof(InventoryItemPrototypeId), i) || i == 0) continue; // skip if it's a gap in the enum fields (due to deletion from the enum)
            SUtil.ReleaseAssert(itemPrototypes[i] != null, "");
        }
    }
    
    
    /**
     * Standard name = Title \n Research requirement \n Cost \n Description
     */
    public void addItemTooltip(TooltipElement tooltip, InventoryItemPrototypeId itemId, bool includeRecipe=false, bool includeMod=false, bool includeDescription=true) {
        // Reads through the static instance, not this object, so instance must already be set
        // before any tooltip is built.
        var itemProto = instance[itemId];
        
        string name = itemProto.name;
        // The stack size is added only when the caller asks for it; Obtainium with stackMod 5 and
        // includeMod true reads "Obtainium x5".
        if (itemProto.stackMod > 1 && includeMod)
            name += $" x{itemProto.stackMod}";
        
        var titleElement = new Label {
            name = "heading",
            text = name
        };
        titleElement.AddToClassList("hudtext-large");
        tooltip.Add(titleElement);

        // The world's research lookup is the last condition, so it is reached only for items whose
        // recipe is gated and only when includeRecipe is true; the line disappears once that
        // research is unlocked.
        if (itemProto.recipe != null && itemProto.recipe.requiredResearch != ResearchId.Base && includeRecipe && !PiperMain.p.game.world.data.researchData.getUnlocked(itemProto.recipe.requiredResearch)) {
            var researchLine = new Label {
                name = "description",
                text = $"Requires research {itemProto.recipe.requiredResearch}"
            };
            researchLine.AddToClassList("hudtext");
            // The extra class marks the unmet requirement so it can be styled differently from the
            // other lines.
            researchLine.AddToClassList("incorrect");
            tooltip.Add(researchLine);
        }
        
        // The cost line is shown whenever a recipe exists and includeRecipe is true, whether or
        // not its research is unlocked.
        if (itemProto.recipe != null && includeRecipe) {
            var costline = new Label {
                name = "description",
                text = $"Costs {itemProto.recipe.cost} Obtainium"
            };
            costline.AddToClassList("hudtext");
            tooltip.Add(costline);
        }
        
        if (itemProto.description != "" && includeDescription) {
            var descriptionLabel = new Label {
                name = "description",
                text = itemProto.description
            };
            descriptionLabel.AddToClassList("hudtext");
            tooltip.Add(descriptionLabel);
        }
    }

    /// <summary>
    /// Each setter changes the one prototype it holds and returns the same builder so calls can be
    /// chained; build hands out that same object, so one builder makes exactly one item.
    /// </summary>
    private class Builder {
        private InventoryItemPrototype prototype = new InventoryItemPrototype();
        
        public Builder(InventoryItemPrototypeId id, InventoryItemCategory category, string name) {
            prototype.id = id;
            prototype.category = category;
            prototype.name = name;
        }

        public Builder stackMod(int stackMod) {
            prototype.stackMod = stackMod;
            return this;
        }

        public Builder recipe(ItemRecipePrototype recipe) {
            prototype.recipe = recipe;
            return this;
        }

        public Builder description(string description) {
            prototype.description = description;
            return this;
        }
        
        public InventoryItemPrototype build() {
            return prototype;
        }
    }
}
