/*
 * Builds the table of fluid prototypes, one per FluidPrototypeId, and keeps it in an array indexed
 * by the id's byte value. The constructor lists every prototype, places each in the slot for its
 * id, and then checks the table at startup. Each defined id must have exactly one entry, and only
 * gaps in the enum may stay empty. Lookups go through the indexer, usually via the static
 * instance.
 */
using System;
using System.Linq;


public class FluidPrototypes {
    /// <summary>
    /// Shared table read by callers; the constructor does not assign it, so it stays null until
    /// something stores a built instance here.
    /// </summary>
    public static FluidPrototypes instance;
    
    /// <summary>
    /// Slot n holds the prototype whose id has byte value n; slots for values missing from the enum
    /// stay null.
    /// </summary>
    private readonly FluidPrototype[] fluidPrototypes;

    /// <summary>
    /// The id is cast to byte and used directly as the slot index, so an enum gap returns null and
    /// a value past the array end throws IndexOutOfRangeException.
    /// </summary>
    public FluidPrototype this[FluidPrototypeId id] => fluidPrototypes[(byte)id];
    
    public FluidPrototypes() {
        // List order does not matter because each entry is stored by its own id below; colour
        // channels are 0..1 floats, written as value/255f so the division is float, e.g. 204/255f
        // ≈ 0.8.
        var protos = new[] {
            new FluidPrototype(FluidPrototypeId.None, new Vec3f(0, 0), new Vec3f(0.7f, 0.7f, 0.7f)) {
                englishName = "Empty"
            },
            new FluidPrototype(FluidPrototypeId.Aether, new Vec3f(1, 1, 1)) {
                englishName = "Aether",
                glassWidth = 0.04f,
                fluidTexture = UnityEngine.Resources.Load<UnityEngine.Texture>("FluidTextures/sludge")
            },
            new FluidPrototype(FluidPrototypeId.Fulgurite, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.Dynamite, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.Flux, new Vec3f(204 / 255f, 42 / 255f, 215 / 255f)) {
                englishName = "Flux",
                glassWidth = 0.04f,
                emissionMod = 1.5f,
                fluidTexture = UnityEngine.Resources.Load<UnityEngine.Texture>("FluidTextures/sludge")
            },
            new FluidPrototype(FluidPrototypeId.Data, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.Optics, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.Spark, new Vec3f(39 / 255f, 212 / 255f, 188 / 255f)) {
                englishName = "Spark",
                glassWidth = 0.04f,
                emissionMod = 3f
            },
            new FluidPrototype(FluidPrototypeId.Infographite, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.Matter, new Vec3f(211f / 255f, 248f / 255f, 0)) {
                englishName = "Matter",
                glassWidth = 0.04f,
                fluidTexture = UnityEngine.Resources.Load<UnityEngine.Texture>("FluidTextures/matter")
            },
            new FluidPrototype(FluidPrototypeId.Sludge, new Vec3f(165 / 255f, 88 / 255f, 0)) {
                englishName = "Sludge"
            },
            new FluidPrototype(FluidPrototypeId.Chunks, new Vec3f(1, 137 / 255f, 0)) {
                englishName = "Chunks"
            },
            new FluidPrototype(FluidPrototypeId.Gel, new Vec3f(1, 167 / 255f, 0)) {
                englishName = "Gel"
            },
            new FluidPrototype(FluidPrototypeId.Filament, new Vec3f(1, 183 / 255f, 47f / 255f)) {
                englishName = "Filament"
            },
            new FluidPrototype(FluidPrototypeId.Nanites, new Vec3f(0f, 209 / 255f, 13 / 255f)) {
                englishName = "Nanites"
            },
            new FluidPrototype(FluidPrototypeId.Endo, new Vec3f(10 / 255f, 18 / 255f, 189 / 255f)) {
                englishName = "Endo"
            },
            new FluidPrototype(FluidPrototypeId.Exo, new Vec3f(1, 7 / 255f, 0 / 255f)) {
                englishName = "Exo"
            },
            new FluidPrototype(FluidPrototypeId.ResearchData, new Vec3f(0.5f, 0.9f, 1f)) {
                englishName = "Data"
            },
            new FluidPrototype(FluidPrototypeId.S2pOpportunitySample, new Vec3f(1f, 0.5f, 0.9f)),
            new FluidPrototype(FluidPrototypeId.P2sOpportunitySample, new Vec3f(1f, 0.9f, 0.5f)),
            new FluidPrototype(FluidPrototypeId.S2pOpportunityHint, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.P2sOpportunityHint, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.FixerFoam, new Vec3f(1, 1, 1)) {
                englishName = "FixFoam"
            },
            new FluidPrototype(FluidPrototypeId.Operium, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.SpookyMatter, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.NuclearMatter, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.Hydroxide, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.FragileMatter, new Vec3f(1, 1, 1)),
            new FluidPrototype(FluidPrototypeId.UnstableMatter, new Vec3f(1, 1, 1)),
        };
        
        // setup array
        var maxItemIndex = Enum.GetValues(typeof(FluidPrototypeId)).Cast<FluidPrototypeId>().Select(x => (int)x).Max();
        // Sized from the largest enum value rather than the member count, so gaps still get a
        // slot; if the largest value were 29, the array would have 30 slots.
        fluidPrototypes = new FluidPrototype[maxItemIndex + 1];
        foreach (var proto in protos) {
            // Two entries with the same id would overwrite each other, so a second one stops
            // startup here.
            SUtil.ReleaseAssert(fluidPrototypes[(byte)proto.id] == null, "");
            fluidPrototypes[(byte)proto.id] = proto;
        }
        
        // check that all protos are defined
        for (byte i = 0; i <= maxItemIndex; i++) {
            // Passing a byte to Enum.IsDefined only works when the enum's underlying type is byte;
            // otherwise that call throws ArgumentException.
            if (!Enum.IsDefined(typeof(FluidPrototypeId), i)) continue; // skip if it's a gap in the enum fields (due to deletion from the enum)
            // Adding an enum member without a matching entry in the list above makes this
            // assertion fail on construction.
            SUtil.ReleaseAssert(fluidPrototypes[i] != null, "");
        }
    }
}
