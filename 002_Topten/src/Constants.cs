using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using UnityEngine;

public static class Constants {
    public const ulong TICKS_PER_SECOND = 60;
    public const double timeAlreadyUnderway = 3.405997728E+09;
    public const double originalTripDistance = 163;
    public const double minAcceleration = 0.005;
    public const double maxAcceleration = 0.045;
    public const double minSpeed = 0.5;
    public const double maxSpeed = 0.800000011920929;
    public static Dictionary<FluidPrototypeId, int> goalSinkNodeValues = new Dictionary<FluidPrototypeId, int>
    {
        {FluidPrototypeId.Operium, 20},
        {FluidPrototypeId.Nanites, 10},
        {FluidPrototypeId.Aether, 15},
        {FluidPrototypeId.Spark, 30},
        {FluidPrototypeId.SpookyMatter, 150},
        {FluidPrototypeId.NuclearMatter, 150},
        {FluidPrototypeId.Matter, 150},
        {FluidPrototypeId.Hydroxide, 300},
        {FluidPrototypeId.FragileMatter, 225},
        {FluidPrototypeId.UnstableMatter, 300}
    };
    public const int juicePerSubstrate = 1000;
    public static Dictionary<PipeType, float> pipeTypeRadii = new Dictionary<PipeType, float>() { { PipeType.Normal, 1f / 4f }, { PipeType.Small, 1f / 10f } };
    public static Dictionary<ResearchId, ResearchInfo> researchDescriptions = new Dictionary<ResearchId, ResearchInfo>
    {
        { ResearchId.VendingMachinesFluid, new ResearchInfo {
            name = "Pipe Network",
            description = "Unlocks the ability to construct pipe networks throughout the ship. Pipes are fabricated from Obtainium."
        }},
        { ResearchId.HackSpikeUnlock, new ResearchInfo {
            name = "Hack Spikes",
            description = "Vending Machines can now produce Hack Spikes — tools for forcing open locked doors, chests, and lockers."
        }},
        { ResearchId.OverrideModuleUnlock, new ResearchInfo {
            name = "Override Modules",
            description = "Vending Machines can now produce Override Modules, which bypass the security on special restricted doors."
        }},
        { ResearchId.SlackUnlock, new ResearchInfo {
            name = "Machine Relocation",
            description = "Grants the ability to pick up and reposition certain machines to better suit your pipe network layout."
        }},
        { ResearchId.DisintegrationToolUnlock, new ResearchInfo {
            name = "Disintegration Tool",
            description = "Unlocks a handheld tool that breaks down large objects directly into your inventory, bypassing manual deconstruction."
        }},
        { ResearchId.PowerCellMakerUnlock, new ResearchInfo {
            name = "Power Cell Manufacture",
            description = "Vending Machines can now produce Power Cells. Power Cells are required to install upgrades into machines."
        }},
        { ResearchId.LightMakerUnlock, new ResearchInfo {
            name = "Light Placement",
            description = "Vending Machines can now produce Light Units. These can be installed anywhere on a surface to illuminate dark areas.",
            unlockedProps = new List<PropPrototypeId>{ PropPrototypeId.PlaceableLamp }
        }},
        { ResearchId.FixFoamHarvestingUnlock, new ResearchInfo {
            name = "Platform Construction",
            description = "Unlocks the ability to construct walkable platforms on walls and other surfaces. Platforms are fabricated from Obtainium."
        }},
        { ResearchId.SludgeScrubberMakerUnlock, new ResearchInfo {
            name = "Organics Processing",
            description = "Unlocks machines that process the Sludge output from the BioVat into more refined organic materials.",
            unlockedProps = new List<PropPrototypeId>{ PropPrototypeId.Congealer }
        }},
        { ResearchId.NaniteMakerUnlock, new ResearchInfo {
            name = "Nanite Synthesis",
            description = "Unlocks the production of Nanites — a highly versatile fluid used as a catalyst in advanced manufacturing processes.",
            unlockedProps = new List<PropPrototypeId>{ PropPrototypeId.NanitePress }
        }},
        { ResearchId.ScrapFixFoamHarvestingUnlock, new ResearchInfo {
            name = "Scrap Recovery",
            description = "Streamlines the collection of Scrap material from the ship's structural foam and abandoned objects."
        }},
        { ResearchId.MaintenanceAccess, new ResearchInfo {
            name = "Maintenance Access",
            description = "Grants clearance to enter maintenance corridors and service areas throughout the ship.",
            accessLevels = new List<string>{ "Maintenance Corridors", "Service Areas" }
        }},
        { ResearchId.StorageRoomAccess, new ResearchInfo {
            name = "Storage Access",
            description = "Grants clearance to open storage rooms and locked lockers distributed throughout the ship.",
            accessLevels = new List<string>{ "Storage Rooms", "Locked Lockers" }
        }},
        { ResearchId.WorkbenchAccess, new ResearchInfo {
            name = "Workshop Access",
            description = "Grants clearance to enter workshop areas and use workbenches for advanced crafting operations.",
            accessLevels = new List<string>{ "Workshop Areas", "Workbenches" }
        }},
        { ResearchId.LifeSupportUnlock, new ResearchInfo {
            name = "Life Support Access",
            description = "Grants clearance to access and interface with the ship's life support infrastructure.",
            accessLevels = new List<string>{ "Life Support Systems" }
        }},
        { ResearchId.AetherExtractionUnlock, new ResearchInfo {
            name = "Aether Extraction",
            description = "Increases the Aether yield from compatible source machines found throughout the ship."
        }},
        { ResearchId.SparkExtractionUnlock, new ResearchInfo {
            name = "Spark Extraction",
            description = "Increases the Spark yield from compatible source machines found throughout the ship."
        }},
        { ResearchId.CanisterRecycling, new ResearchInfo {
            name = "Canister Recycling",
            description = "Allows the pressurised red canisters found throughout the ship to be broken down into usable Obtainium."
        }},
        { ResearchId.OrbRecycling, new ResearchInfo {
            name = "Orb Processing",
            description = "Allows the glowing energy orbs inside micro-reactors to be safely extracted and converted into Power Cells."
        }},
        { ResearchId.ElectronicsRecycling, new ResearchInfo {
            name = "Electronics Recycling",
            description = "Allows circuit boards and wiring to be salvaged from the ship's computer systems and integrated electronics."
        }},
        { ResearchId.ConsoleDeconstruction, new ResearchInfo {
            name = "Console Deconstruction",
            description = "Allows computers, control desks, and display screens to be deconstructed into recoverable materials."
        }},
        { ResearchId.MachineModification, new ResearchInfo {
            name = "Machine Modification",
            description = "Allows adding functionality to existing machines. Useless parts may also be salvaged from machines to gain resources.",
            accessLevels = new List<string>{ "Substrate Maker mods", "Part removal" }
        }}
    };

    public const int consolidatorStorage = 100;
    public const int consolidatorStorageUpgradeMod = 3;
    public const float consolidatorSpeedUpgradeMod = 0.8f;
    public const int respawnTicksPerScrap = (int)TICKS_PER_SECOND * 30;
    public const int refreshableAutoCloseTime = (int)TICKS_PER_SECOND * 60;
    public const int fabricatorCycleTime = (int)TICKS_PER_SECOND * 45;
    public static Dictionary<InventoryItemPrototypeId, SlotCrafterRecipe> fabricatorRecipes = new Dictionary<InventoryItemPrototypeId, SlotCrafterRecipe>
    {
        {
            InventoryItemPrototypeId.HackSpike, new SlotCrafterRecipe {
                outputId = InventoryItemPrototypeId.HackSpike,
                outputAmount = 1,
                inputId = InventoryItemPrototypeId.Obtainium,
                inputAmount = 20,
                craftTime = fabricatorCycleTime,
                requiredFluid = FluidPrototypeId.Matter,
                slotsAvailable = 3
            }
        },
        {
            InventoryItemPrototypeId.Socket, new SlotCrafterRecipe {
                outputId = InventoryItemPrototypeId.Socket,
                outputAmount = 1,
                inputId = InventoryItemPrototypeId.Obtainium,
                inputAmount = 40,
                craftTime = (int)TICKS_PER_SECOND * 135,
                requiredFluid = FluidPrototypeId.Matter,
                slotsAvailable = 1
            }
        },
        {
            InventoryItemPrototypeId.DisintegratorCharge, new SlotCrafterRecipe {
                outputId = InventoryItemPrototypeId.DisintegratorCharge,
                outputAmount = 1,
                inputId = InventoryItemPrototypeId.Obtainium,
                inputAmount = 40,
                craftTime = (int)TICKS_PER_SECOND * 225,
                requiredFluid = FluidPrototypeId.Matter,
                slotsAvailable = 2
            }
        }
    };

    public static FluidPrototypeId[] goalSinkNodeFluidTypes = goalSinkNodeValues.Keys.OrderBy(id => (int)id).ToArray();
    public static Dictionary<PropPrototypeId, PropPlacementSettings> propPlacementSettings = new Dictionary<PropPrototypeId, PropPlacementSettings>
    {
        {
            PropPrototypeId.EndGoalSink, new PropPlacementSettings
            {
                anchorId = PropPrototypeId.SubstrateMaker,
                anchorMaxDistance = 25f,
                avoidId = PropPrototypeId.EndGoalSink,
                avoidMinDistance = 4f,
                avoidDetectionRange = 6f,
                anchorDetectionRange = 30f
            }
        }
    };
    public static Dictionary<PropPrototypeId, CollectablePartData[]> multiPartCollectableMap = new Dictionary<PropPrototypeId, CollectablePartData[]> {
        {
            PropPrototypeId.CollectableControlDeskSingle, new CollectablePartData[] {
                new CollectablePartData { name =  "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "terminal", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.VendingMachine, new CollectablePartData[] {
                new CollectablePartData { name =  "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel3, new CollectablePartData[] {
                new CollectablePartData { name =  "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableControlDeskLong, new CollectablePartData[] {
                new CollectablePartData { name =  "table", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel2, new CollectablePartData[] {
                new CollectablePartData { name =  "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "broken cell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel5, new CollectablePartData[] {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "lock", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData
                {
                    name = "cell",
                    obtainedItem = InventoryItemPrototypeId.PowerCell,
                    obtainedAmount = 1,
                    requiredResearchId = ResearchId.Base
                }
            }

        },
        {
            PropPrototypeId.HabPanel1, new CollectablePartData[] {
                new CollectablePartData { name =  "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }

        },
        {
            PropPrototypeId.CollectableObtainiumTank, new CollectablePartData[] {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.FixFoamHarvestingUnlock },
                new CollectablePartData { name = "contents", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = consolidatorStorage, requiredResearchId = ResearchId.Base }
            }

        },
        {
            PropPrototypeId.CollectableLocker, new CollectablePartData[] {
                new CollectablePartData { name =  "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.FixFoamHarvestingUnlock },
                new CollectablePartData { name =  "door", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "suit", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.CanisterRecycling }
            }

        },
        {
            PropPrototypeId.CollectableCanisterCrate, new CollectablePartData[] {
                new CollectablePartData { name =  "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.FixFoamHarvestingUnlock },
                new CollectablePartData { name =  "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
                new CollectablePartData { name =  "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
                new CollectablePartData { name =  "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
                new CollectablePartData { name =  "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
                new CollectablePartData { name =  "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
                new CollectablePartData { name =  "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling }
            }

        },
        {
            PropPrototypeId.HabPanel7, new CollectablePartData[] {
                new CollectablePartData { name =  "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.FixFoamHarvestingUnlock },
                new CollectablePartData { name =  "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name =  "blades", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.ElectronicsRecycling }
            }

        },
        {
            PropPrototypeId.HabPanel4, new CollectablePartData[] {
                new CollectablePartData { name =  "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.FixFoamHarvestingUnlock },
                new CollectablePartData { name =  "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name =  "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name =  "blades", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.ElectronicsRecycling },
                new CollectablePartData { name =  "blades", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.ElectronicsRecycling }

            }

        },
        {
            PropPrototypeId.CollectableOrbReactor, new CollectablePartData[] {
                new CollectablePartData { name =  "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
                new CollectablePartData
                {
                    name = "orb",
                    obtainedItem = InventoryItemPrototypeId.PowerCell,
                    obtainedAmount = 1,
                    requiredResearchId = ResearchId.OrbRecycling
                },
                new CollectablePartData { name =  "container", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "controls", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }

            }

        },
        {
            PropPrototypeId.CollectableSlideRack, new CollectablePartData[] {
                new CollectablePartData { name =  "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount =  25, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "head", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "cables", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name =  "tank1", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.CanisterRecycling },
                new CollectablePartData { name =  "tank2", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.CanisterRecycling }

            }

        },
        {
            PropPrototypeId.CollectableWorkshopTable, new CollectablePartData[] {
                new CollectablePartData { name =  "table", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.CanisterRecycling },
                new CollectablePartData { name =  "carbine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base }
            }

        },
        {
            PropPrototypeId.CollectableRifle, new CollectablePartData[] {
                new CollectablePartData { name =  "body", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.NaniteMakerUnlock },
                new CollectablePartData { name =  "clip", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "scope", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 1, requiredResearchId = ResearchId.NaniteMakerUnlock }
            }

        },
        {
            PropPrototypeId.CollectableCarbine, new CollectablePartData[] {
                new CollectablePartData { name = "body", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 8, requiredResearchId = ResearchId.NaniteMakerUnlock },
                new CollectablePartData { name =  "shell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base }
            }

        },
        {
            PropPrototypeId.CollectableDrone, new CollectablePartData[] {
                new CollectablePartData { name = "body", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 8, requiredResearchId = ResearchId.NaniteMakerUnlock },
                new CollectablePartData { name =  "power cell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "chassis", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.NaniteMakerUnlock },
                new CollectablePartData { name =  "engine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "engine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "optics", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base }
            }

        },
        {
            PropPrototypeId.SourceMultiOperations, new CollectablePartData[] {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 30, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "plate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.AetherExtractionUnlock, neededItem = InventoryItemPrototypeId.HackSpike},
                new CollectablePartData { name =  "inner plate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.AetherExtractionUnlock, neededItem = InventoryItemPrototypeId.DisintegratorCharge }
            }

        },
        {
            PropPrototypeId.SourceSpark, new CollectablePartData[] {
                new CollectablePartData { name =  "top cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name =  "bottom cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.SparkExtractionUnlock, neededItem = InventoryItemPrototypeId.DisintegratorCharge }
            }

        }
    };
    public static NetUid spectatorGuid = new NetUid(Guid.Parse("695569e9-7f9e-4df8-b6c1-2da4ae7d20c8"));
    public static int SPECTATOR_PLAYER_INDEX = 31;
#if UNITY_EDITOR
    public static string profileFolder => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PipeGameInEditor");
#else
    public static string profileFolder => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PipeGame");
#endif
    public static string saveGameFolder => Path.Join(profileFolder, "Saves");
    public static string replaysFolder => Path.Join(profileFolder, "Replays");
    public static string screenshotsFolder => Path.Join(profileFolder, "Screenshots");


    public const long lifeSupportMaxRequiredGoalJuice = 2000000;
    public const double lifeSupportMaxPossibleTime = 12614400000;
    public const double lifeSupportInitialTimeRemaining = 2592000;
    public const double lifeSupportFirstThresholdTime = 3153600000;

    public const int LAYER_DEFAULT = 1 << 0;
    public const int LAYER_TRANSPARENT_FX = 1 << 1;
    public const int LAYER_IGNORE_RAYCAST = 1 << 2;
    public const int LAYER_PLAYER = 1 << 3;
    public const int LAYER_WATER = 1 << 4;
    public const int LAYER_UI = 1 << 5;
    public const int LAYER_TERRAIN = 1 << 6;
    public const int LAYER_ATTACHSURFACE = 1 << 7;
    public const int LAYER_PIPE_END = 1 << 8;
    public const int LAYER_HOLOGRAM = 1 << 9;
    public const int LAYER_FURNITURE = 1 << 10;
    public const int LAYER_PIPE_ATTACH_ONLY = 1 << 11;
    public const int LAYER_PLAYER_BLOCKING_ONLY = 1 << 12;
    public const int LAYER_UNUSED = 1 << 13;
    public const int LAYER_INTERACTION_ONLY = 1 << 14;
    public const int LAYER_LEVEL_CHUNK = 1 << 15;
    public const int LAYER_ALL = ~0;
    public const int LAYER_NORMAL_COLLISION = ~(LAYER_PLAYER_BLOCKING_ONLY | LAYER_INTERACTION_ONLY);
    public const int MAX_PLAYER_NAME_LENGTH_UTF8_BYTES = 63;
    public const int MAX_PLAYER_COUNT = 32;
    public const int MULTIPLAYER_AUTH_KEY_LENGTH = 32;
}
