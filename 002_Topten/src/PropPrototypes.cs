/*
 * Builds the table of prop prototypes once at startup and serves each one by id. The constructor
 * describes each prop through a fluent Builder that sets its name, text, craft cost and grouped
 * upgrade slots. The Builder's build() loads the prop's prefab from Resources and examines a
 * disabled temporary copy of it to derive pipe connection nodes, wireframe meshes and bounds. The
 * finished prototypes go into an array indexed by the integer value of PropPrototypeId, with
 * assertions that no id appears twice and that every named nonzero id is covered. The static
 * instance must be assigned, as SystemInit.init does, before the indexer or the tooltip helper
 * reach it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class PropPrototypes
{
    /// <summary>
    /// Global table read by AddPropTooltipWithCostAndTech; it is null until SystemInit.init
    /// constructs one.
    /// </summary>
    public static PropPrototypes instance;

    /// <summary>
    /// Indexed by (int)PropPrototypeId, with a length of the largest enum value plus one, so any id
    /// without a Builder entry stays null here.
    /// </summary>
    public PropPrototype[] prototypes { get; private set; }

    /// <summary>
    /// Plain array lookup with no check: an id that has no prototype yields null, and a value above
    /// the largest enum member throws IndexOutOfRangeException.
    /// </summary>
    public PropPrototype this[PropPrototypeId id]
    {
        get { return prototypes[(int)id]; }
    }


    /// <summary>
    /// Every entry's build() runs immediately, so constructing this loads and instantiates every
    /// prop prefab, and any missing or mismatched prefab makes the constructor throw. List order
    /// does not matter, because entries are placed by id afterwards.
    /// </summary>
    public PropPrototypes()
    {
        // Each upgrade().slot(...).build() chain closes one slot group, and the final build()
        // returns the PropPrototype. For example, SourceMultiOperations gets groups 0, 1 and 2
        // with one Socket slot each, and EndGoalSink gets group 0 with a PowerCell slot and group
        // 1 with a PlasmaCell slot. Slots given no text, quantity or research use the defaults of
        // slot(): empty strings, quantity 1 and ResearchId.None.
        var proto = new PropPrototype[]{
            new Builder(PropPrototypeId.CollectableDrone)
                .name("Drone")
                .descriptiveType("Salvageable Object")
                .build(),
            new Builder(PropPrototypeId.CollectableCarbine)
                .name("Carbine")
                .descriptiveType("Salvageable Object")
                .build(),
            new Builder(PropPrototypeId.CollectableRifle)
                .name("Rifle")
                .descriptiveType("Salvageable Object")
                .build(),
            new Builder(PropPrototypeId.IntermediatePipeSphere)
                .build(),
            new Builder(PropPrototypeId.FoamGen)
                .name("Foam Generator")
                .description("Filters FixFoam out of Flux for use in the Consolidator.")
                .descriptiveType("Movable Machine")
                .costs(30)
                .build(),
            new Builder(PropPrototypeId.SourceMultiOperations)
                .name("Aether source")
                .descriptiveType("Machine")
                .upgrade()
                    .slot(InventoryItemPrototypeId.Socket, desc: "Adds an Aether output.", upgradeName: "Aether output")
                .build()
                .upgrade()
                    .slot(InventoryItemPrototypeId.Socket, desc: "Adds an additional Aether output.", upgradeName: "Extra Aether output")
                .build()
                .upgrade()
                    .slot(InventoryItemPrototypeId.Socket, desc: "Adds an additional Aether output.", upgradeName: "Extra Aether output")
                .build()
                .build(),
            new Builder(PropPrototypeId.Congealer)
                .name("Congealer")
                .descriptiveType("Movable Machine")
                .description("Hardens Sludge into Chunks using Endo.")
                .costs(100)
            .build(),
            new Builder(PropPrototypeId.Loom)
                .name("Loom")
                .descriptiveType("Movable Machine")
                .description("Weaves Filament from Chunks and Flux.")
                .costs(100)
            .build(),
            new Builder(PropPrototypeId.BioVat)
                .name("Bio Vat")
                .descriptiveType("Movable Machine")
                .description("Produces Sludge from Matter. Requires Spark but does not consume it.")
                .costs(100)
            .build(),
            new Builder(PropPrototypeId.Cauldron)
                .name("Cauldron")
                .descriptiveType("Movable Machine")
                .description("Combines Flux and Spark then splits it into Exo and Endo.")
                .costs(100)
            .build(),
            new Builder(PropPrototypeId.Refinery)
                .name("Refinery")
                .descriptiveType("Movable Machine")
                .description("A machine that converts Aether into Matter and Flux.")
                .costs(100)
            .build(),
            new Builder(PropPrototypeId.Reducer)
                .name("Reducer")
                .descriptiveType("Movable Machine")
                .description("Produces Gel from Sludge and Exo.")
                .costs(100)
            .build(),
            new Builder(PropPrototypeId.NanitePress)
                .costs(150)
                .description("Produces Nanites from Matter, Filament and Gel.")
                .name("Nanite Press")
                .descriptiveType("Movable Machine").build(),
            new Builder(PropPrototypeId.Fabricator)
                .costs(50)
                .description("Crafts a range of items from Obtainium and Matter.")
                .name("Fabricator")
                .descriptiveType("Movable Crafting station")
            .build(),
            new Builder(PropPrototypeId.SourceSpark)
                .name("Spark source")
                .descriptiveType("Machine")
                .upgrade()
                    .slot(InventoryItemPrototypeId.Socket, desc: "Adds a Spark output.", upgradeName: "Spark output")
                .build()
                .upgrade()
                    .slot(InventoryItemPrototypeId.Socket, desc: "Adds an additional Spark output.", upgradeName: "Extra Spark output")
                .build()
                .build(),
            new Builder(PropPrototypeId.SourceFlux)
                .build(),
            new Builder(PropPrototypeId.SourceMatter)
                .build(),
            new Builder(PropPrototypeId.TeleportPad)
                .name("Teleport Pad")
                .build(),
            new Builder(PropPrototypeId.BrokenPipe)
                .build(),
            new Builder(PropPrototypeId.PipePuzzle)
                .build(),
            new Builder(PropPrototypeId.EndGoalSink)
                .name("Overclocker")
                .description("Takes any fluid and creates Effort.")
                .descriptiveType("Movable Machine")
                .costs(50)
                .upgrade()
                    .slot(InventoryItemPrototypeId.PowerCell, desc: "Doubles the effort output of this Overclocker", upgradeName: "Power Booster")
                .build()
                .upgrade()
                    .slot(InventoryItemPrototypeId.PlasmaCell, desc: "Doubles the effort output of this Overclocker", upgradeName: "Plasma Booster")
                .build()
                .build(),
            new Builder(PropPrototypeId.PipePassThrough)
                .build(),
            new Builder(PropPrototypeId.Platform)
                .build(),
            new Builder(PropPrototypeId.VendingMachine)
                .costs(100)
                .name("Vending Machine")
                .description("Can turn Obtainium into many useful items. New recipes are unlocked by connecting Research Nodes.")
            .build(),
            new Builder(PropPrototypeId.ToolRack)
                .name("Tool Rack")
                .descriptiveType("Respawning salvage")
                .description("A handheld tool that can be refined into Obtainium. The ship will replace it over time.").build(),
            new Builder(PropPrototypeId.CanisterRack)
                .name("Canister Rack")
                .descriptiveType("Respawning salvage")
                .description("Canisters be refined into large amounts of Obtainium. The ship will replace them over time.").build(),
            new Builder(PropPrototypeId.OverheadLocker)
                .name("Overhead Locker")
                .descriptiveType("Respawning salvage")
                .description("Contains equipment that can be refined into Obtainium. The ship will replace it over time.")
                .upgrade().slot(InventoryItemPrototypeId.None).build()
                .build(),
            new Builder(PropPrototypeId.OxyRack)
                .name("Atmo Station")
                .descriptiveType("Respawning salvage")
                .description("The canister can be refined into Obtainium. The ship will replace it over time. ").build(),
            new Builder(PropPrototypeId.LootablePanel)
                .name("Maintenance Panel")
                .descriptiveType("Respawning salvage")
                .description("The tools inside but can be refined into Obtainium. The ship will replace them over time.")
                .upgrade().slot(InventoryItemPrototypeId.None).build()
                .build(),
            new Builder(PropPrototypeId.DoorSingleItem)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.DoorSingleGlass)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.DoorGarageItem)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.DoorMaint)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.DoorTriplePanel)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.BoxCrate)
                .upgrade().slot(InventoryItemPrototypeId.None).build()
                .build(),
            new Builder(PropPrototypeId.Locker)
                .upgrade().slot(InventoryItemPrototypeId.None).build()
                .build(),
            new Builder(PropPrototypeId.DoorHatch)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.SourceMulti)
                .upgrade()
                    .slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .upgrade()
                    .slot(InventoryItemPrototypeId.PowerCell)
                .build()
            .build(),
            new Builder(PropPrototypeId.SourceSmall)
            .build(),
            new Builder(PropPrototypeId.SourceSingle)
            .build(),

            new Builder(PropPrototypeId.CollectableGreenSlate)
                .build(),
            new Builder(PropPrototypeId.CollectablePowerCell)
                .build(),
            new Builder(PropPrototypeId.CollectableGeneric)
                .build(),
            new Builder(PropPrototypeId.CollectableOverrideModule)
                .build(),
            new Builder(PropPrototypeId.CollectableHackSpike)
                .build(),
            new Builder(PropPrototypeId.CollectableComponent)
                .build(),
            new Builder(PropPrototypeId.CollectableStruct)
                .build(),
            new Builder(PropPrototypeId.CollectableCart)
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterLong)
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterShort)
                .build(),
            new Builder(PropPrototypeId.CollectableChairBacked)
                .build(),
            new Builder(PropPrototypeId.CollectableChairControl)
                .build(),
            new Builder(PropPrototypeId.CollectableStool)
                .build(),
            new Builder(PropPrototypeId.CollectableWorkshopTable)
                .build(),
            new Builder(PropPrototypeId.CollectableSlideRack)
                .name("Rack")
                .build(),
            new Builder(PropPrototypeId.CollectableObtainiumTank)
                .name("Tank")
                .build(),
            new Builder(PropPrototypeId.CollectableOrbReactor)
                .name("Reactor")
                .build(),
            new Builder(PropPrototypeId.CollectableControlDeskSingle)
                .name("Workstation")
                .build(),
            new Builder(PropPrototypeId.CollectableControlDeskLong)
                .name("Workstation")
                .build(),
            new Builder(PropPrototypeId.CollectableScreen)
                .name("Screen")
                .build(),
            new Builder(PropPrototypeId.CollectableKeyboard)
                .name("Keyboard")
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterCrate)
                .name("Crate")
                .build(),
            new Builder(PropPrototypeId.CollectableLocker)
                .name("Locker")
                .build(),
            new Builder(PropPrototypeId.CollectablePlasmaCell)
                .build(),
            new Builder(PropPrototypeId.JunkObject)
                .build(),


            new Builder(PropPrototypeId.HabPanel7)
                .name("Contamination Sensor")
                .build(),
            new Builder(PropPrototypeId.HabPanel1).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel2).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel3).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel4).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel5)
                .name("Door Override")
                .upgrade().slot(InventoryItemPrototypeId.PowerCell, upgradeName: "Door Override", researchId: ResearchId.Base)
                .build()
                .build(),
            new Builder(PropPrototypeId.HabPanel6).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel8).name("Service panel").build(),
            new Builder(PropPrototypeId.PlaceableLamp)
                .name("Lamp")
                .costs(10)
            .build(),
            new Builder(PropPrototypeId.SubstrateMaker)
                .name("Substrate Maker")
                .upgrade().slot(InventoryItemPrototypeId.Obtainium, upgradeName: "Overclocker workshop", desc: "Adds an upgrade for building Overclockers.", quantity: 20, researchId: ResearchId.MachineModification)
                .build()
                .build(),
            new Builder(PropPrototypeId.LifeSupport)
                .name("Life Support")
                .build(),
            new Builder(PropPrototypeId.ResearchNode)
                .name("Research Node")
                .upgrade().slot(InventoryItemPrototypeId.Substrate)
                .build()
            .build(),
            new Builder(PropPrototypeId.Consolidator)
                .name("Consolidator")
                .description("Turns FixFoam into itemized Obtainium. A power cell can be added to increase efficiency.")
                .costs(100)
                .upgrade().slot(InventoryItemPrototypeId.PowerCell)
                .build()
                .build(),
            
            new Builder(PropPrototypeId.SecretCompartment)
                .name("Secret Compartment")
                .build(),
            new Builder(PropPrototypeId.DoubleSlideLocker)
                .name("Double Slide Locker")
                .build(),
            new Builder(PropPrototypeId.PumpCapBox)
                .name("Pump Cap Box")
                .build(),
            new Builder(PropPrototypeId.PROP_CHAIR).name("Chair").build(),
            new Builder(PropPrototypeId.PROP_POT).name("Pot").build(),
            new Builder(PropPrototypeId.PROP_TREE).name("Tree").build(),
            new Builder(PropPrototypeId.PROP_ROCK).name("Rock").build(),
            new Builder(PropPrototypeId.PROP_ROCK_STAIRS).name("Rock Stairs").build()
        };

        // The array is sized from the largest defined enum value rather than from the number of
        // entries, so enums with gaps still index directly; a largest value of 90 would give 91
        // slots.
        var maxProtoId = System.Enum.GetValues(typeof(PropPrototypeId)).Cast<PropPrototypeId>().Select(x => (int)x).Max();
        prototypes = new PropPrototype[maxProtoId + 1];

        foreach(var p in proto)
        {
            // Two Builders with the same id would otherwise overwrite each other silently, so the
            // second one fails this assertion.
            SUtil.ReleaseAssert(prototypes[(int)p.id] == null, "");
            prototypes[(int)p.id] = p;
        }

        // sanity testing
        for(byte i = 0; i <= maxProtoId; i++)
        {
            // Value 0 is exempt from the completeness check.
            if(i != 0)
            {
                // Integers that fall in gaps of the enum are skipped, so only named ids must have
                // a prototype.
                if(System.Enum.IsDefined(typeof(PropPrototypeId), i))
                {
                    // Construction fails when a named id was left out of the list above.
                    SUtil.ReleaseAssert(prototypes[i] != null, "");
                }
            }
        }

    }
    /// <summary>
    /// Adds to the tooltip, in this order: a large heading with the prop name, a research
    /// requirement line, a cost line and, when present, the prop description. It reads
    /// PropPrototypes.instance and the live world's research data, so both must exist when it runs.
    /// The cost shown is the argument passed in, not the prototype's craftCost.
    /// </summary>
    public static void AddPropTooltipWithCostAndTech(TooltipElement tooltip, PropPrototypeId propId, ResearchId researchId, int cost)
    {
        var proto = PropPrototypes.instance[propId];

        var header = new Label()
        {
            name = "heading",
            text = proto.name
        };
        header.AddToClassList("hudtext-large");
        tooltip.Add(header);

        // The text uses the enum name of researchId, e.g. "Requires research MachineModification".
        var researchDescription = new Label()
        {
            name = "description",
            text = $"Requires research {researchId}"
        };
        researchDescription.AddToClassList("hudtext");
        // The "incorrect" class is added only while the research is still locked, so styling can
        // mark the unmet requirement.
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(researchId))
        {
            researchDescription.AddToClassList("incorrect");
        }
        tooltip.Add(researchDescription);

        // With a cost of 100 the line reads "Costs 100 Obtainium".
        var costDescription = new Label()
        {
            name = "description",
            text = $"Costs {cost} Obtainium"
        };
        costDescription.AddToClassList("hudtext");
        tooltip.Add(costDescription);

        // Props built without description() keep a null description and get no extra label.
        if (proto.description != null)
        {
            var description = new Label()
            {
                name = "description",
                text = proto.description
            };
            description.AddToClassList("hudtext");
            tooltip.Add(description);
        }
    }



    /// <summary>
    /// Fluent builder that fills one PropPrototype. The name, description, descriptiveType and
    /// costs calls only set fields, while build() does all the prefab-derived work and must be
    /// called last.
    /// </summary>
    private class Builder
    {
        /// <summary>
        /// This is the object that build() returns; UpgradeSlotGroupBuilder also writes its upgrade
        /// slots straight into it.
        /// </summary>
        public PropPrototype prototype = new PropPrototype();

        /// <summary>
        /// Group number stamped on the slots added by the current upgrade().
        /// UpgradeSlotGroupBuilder.build increments it, so groups are numbered 0, 1, 2 in the order
        /// they are declared.
        /// </summary>
        public int nextSlotGroup = 0;

        public Builder(PropPrototypeId id)
        {
            prototype.id = id;
            // No Builder method changes itemId. While it is None, build() skips the
            // placedBuildingId link, and props given no name() take the enum name of itemId.
            prototype.itemId = InventoryItemPrototypeId.None;
        }

        public Builder costs(int craftCost)
        {
            prototype.craftCost = craftCost;
            return this;
        }

        public Builder name(string name)
        {
            prototype.name = name;
            return this;
        }

        public Builder description(string description)
        {
            prototype.description = description;
            return this;
        }

        public Builder descriptiveType(string descriptiveType)
        {
            prototype.descriptiveType = descriptiveType;
            return this;
        }

        /// <summary>
        /// Opens a new slot group. Slots added through the returned builder share nextSlotGroup
        /// until its build() hands control back to this Builder.
        /// </summary>
        public UpgradeSlotGroupBuilder upgrade()
        {
            return new UpgradeSlotGroupBuilder(this);
        }

        /// <summary>
        /// Links the item prototype back to this prop when itemId is set and fills in a missing
        /// name. It then loads the prefab, inspects a disabled temporary instance of it to derive
        /// nodes, wireframe meshes and bounds, and destroys that instance. Any asset problem ends
        /// in a ReleaseAssert exception rather than a partial prototype.
        /// </summary>
        public PropPrototype build()
        {
            if(prototype.itemId != InventoryItemPrototypeId.None)
            {
                // Writes into the shared InventoryItemPrototypes table, so that table must already
                // exist; SystemInit.init creates it before this class.
                InventoryItemPrototypes.instance[prototype.itemId].placedBuildingId = prototype.id;
            }

            if(prototype.name == null)
            {
                // Props given no name() use the enum name of itemId as their display name.
                prototype.name = prototype.itemId.ToString();
             }

            // The prefab path is the id's enum name, e.g. PropPrefabs/Congealer for
            // PropPrototypeId.Congealer.
            var resource = Resources.Load<GameObject>("PropPrefabs/" + prototype.id.ToString());
            SUtil.ReleaseAssert(resource != null, $"couldn't find PropPrefabs/{prototype.id}");

            prototype.prefab = resource.GetComponent<PropBehaviour>();
            SUtil.ReleaseAssert(prototype.prefab, $"PropPrefabs/{prototype.id} is missing PropBehaviour");

            // The instance is parented under this deactivated object so it stays inactive in the
            // hierarchy while it is examined. In Unity this keeps its Awake and OnEnable from
            // running.
            var initializer = new GameObject();
            initializer.SetActive(false);

            var item = Object.Instantiate(prototype.prefab, initializer.transform);
            // Catches a prefab stored under one id whose PropBehaviour declares a different one.
            SUtil.ReleaseAssert(item.PropPrototypeId == prototype.id, $"PropPrefabs/{prototype.id} has incorrect PropPrototypeId");

            // A prop may have at most 6 node bodies.
            SUtil.ReleaseAssert(item.myNodeBodies.Count <= 6, $"{prototype.id} has too many nodes!");

            // Each node body becomes one NodePrototype, in the order of myNodeBodies, with one
            // ConnectionPointPrototype for each of its connection point bodies.
            foreach (var n in item.myNodeBodies)
            {
                var node = new NodePrototype();
                foreach (var c in n.myConnectionPointBodies)
                {
                    // Position and forward direction are converted into the prop root's local
                    // space, so they stay valid wherever the prop is later placed or rotated.
                    var cPos = item.transform.InverseTransformPoint(c.transform.position);
                    var cDir = item.transform.InverseTransformDirection(c.transform.forward);
                    node.connections.Add(new ConnectionPointPrototype
                    {
                        pipeType = c.editorOnly_pipeType,
                        connectionType = c.editorOnly_connectionPointType,
                        staticItemType = c.editorOnly_fluidType,
                        positionRelativeToProp = (Vec3f)cPos,
                        directionRelativeToProp = (Vec3f)cDir
                    });
                }
                prototype.nodes.Add(node);
            }

            // Must run before calculateBounds, because the bounds use the wireframe triangle mesh
            // whenever this step found one.
            fetchBlobMeshData(item.gameObject);
            prototype.bounds = calculateBounds(item.gameObject);
            // Removes the temporary parent and its instance at once; prototype.prefab still refers
            // to the loaded asset, not to this copy.
            Object.DestroyImmediate(initializer);
            return prototype;
        }

        /// <summary>
        /// Copies the triangle mesh and parses the complex mesh text from the WireframeData found
        /// in the instance. When there is none, both wireframe fields are left untouched and the
        /// bounds fall back to the renderers.
        /// </summary>
        private void fetchBlobMeshData(GameObject tempInstance)
        {
            var blobData = tempInstance.GetComponentInChildren<WireframeData>();
            if (blobData == null)
            {
            }
            else
            {
                // A WireframeData must carry both meshes.
                SUtil.ReleaseAssert(blobData.triangleMesh != null && blobData.complexMesh != null, $"Bad wireframe data on prop {prototype.id}!");
                prototype.wireframeTriangleMesh = blobData.triangleMesh;
                prototype.wireframeComplexMesh = new ComplexPolygonMesh();
                prototype.wireframeComplexMesh.loadFromObjString(blobData.complexMesh.text);
            }
        }

        /// <summary>
        /// Wraps PropBounds so a single value can be passed by ref through the recursive walk and
        /// collect every expansion.
        /// </summary>
        internal struct BoundsAccumulator
        {
            public PropBounds bounds;
        }

        /// <summary>
        /// Prefers the vertices of the wireframe triangle mesh, taken in that mesh's own
        /// coordinates. Without one, it unions the transformed vertices of every enabled renderer
        /// in the instance.
        /// </summary>
        private PropBounds calculateBounds(GameObject initialItem)
        {
            BoundsAccumulator accumulator;
            accumulator.bounds = PropBounds.initial();
            if(prototype.wireframeTriangleMesh != null)
            {
                checkMesh(prototype.wireframeTriangleMesh);
                for (int i = 0; i < prototype.wireframeTriangleMesh.vertices.Length; i++)
                {
                    var pos = prototype.wireframeTriangleMesh.vertices[i];
                    accumulator.bounds.expand(pos);
                }
                return accumulator.bounds;
            }
            else
            {
                iterateChildren(initialItem, ref accumulator);
                return accumulator.bounds;
            }
        }

        internal static void checkMesh(Mesh mesh)
        {
        }

        internal static void iterateChildren(GameObject item, ref BoundsAccumulator accumulator)
        {
            // Tests activeSelf rather than activeInHierarchy, because the whole instance sits
            // under an inactive parent where activeInHierarchy is false everywhere. An object
            // disabled on itself is skipped together with all its children.
            if (!item.activeSelf)
                return;

            var meshFilter = item.GetComponent<MeshFilter>();
            var meshRenderer = item.GetComponent<MeshRenderer>();

            // Only objects that have both a MeshFilter and an enabled MeshRenderer add vertices.
            if (meshRenderer != null && meshFilter != null && meshRenderer.enabled)
            {
                checkMesh(meshFilter.sharedMesh);
                for (int i = 0; i < meshFilter.sharedMesh.vertices.Length; i++)
                {
                    // TransformPoint gives each vertex in the world space of the temporary
                    // instance, so the offsets, rotations and scales of child objects are
                    // included.
                    var pos = item.transform.TransformPoint(meshFilter.sharedMesh.vertices[i]);
                    accumulator.bounds.expand(pos);
                }
            }

            // Recurses depth-first into every direct child.
            foreach (Transform t in item.transform)
                iterateChildren(t.gameObject, ref accumulator);
        }
    }

    /// <summary>
    /// Collects the slots of one upgrade group for a Builder. Chain slot() calls, then call build()
    /// to close the group and get the Builder back.
    /// </summary>
    private class UpgradeSlotGroupBuilder
    {
        Builder builder;
        public UpgradeSlotGroupBuilder(Builder builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// Each call adds one slot tagged with the current group number, so several slot() calls
        /// before build() put several slots in the same group.
        /// </summary>
        public UpgradeSlotGroupBuilder slot(InventoryItemPrototypeId itemType, string desc = "", int quantity = 1, string upgradeName = "", ResearchId researchId = ResearchId.None)
        {
            builder.prototype.upgradeSlots.Add(new UpgradeSlotPrototype
            {
                itemType = itemType,
                desc = desc,
                group = builder.nextSlotGroup,
                itemQuantity = quantity,
                upgradeName = upgradeName,
                researchId = researchId,
            });
            return this;
        }

        public PropPrototypes.Builder build()
        { 
            // Closing the group bumps the counter, so the next upgrade() starts a new group
            // number.
            builder.nextSlotGroup++;
            return builder;
        }
    }
}
