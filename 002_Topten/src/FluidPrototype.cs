/*
 * Defines one fluid type: its display name is the lowercased id, and it holds colors, a glass
 * width and an emission modifier of 1. It also loads a shared default texture and a per-fluid icon
 * sprite from Resources.
 */
using UnityEngine;

public class FluidPrototype {
    public FluidPrototypeId id;
    public string englishName;
    public Vec3f color;
    public Vec3f pipeViewColor;
    public float glassWidth;
    public float emissionMod;
    public Texture fluidTexture;
    public Sprite sprite;

    public FluidPrototype(FluidPrototypeId id, Vec3f color, Vec3f? pipeViewColor = null, float glassWidth = 0.05f) {
        this.id = id;
        englishName = id.ToString().ToLower();
        this.color = color;
        // Without an explicit pipe-view color, the pipe view reuses the fluid color.
        this.pipeViewColor = pipeViewColor ?? color;
        this.glassWidth = glassWidth;
        emissionMod = 1;
        fluidTexture = Resources.Load<Texture>("FluidTextures/" + "default");

        // The icon path comes from the lowercased id, so each fluid id needs a matching icon-<id>
        // sprite under Sprites.
        sprite = Resources.Load<Sprite>("Sprites/icon-" + this.id.ToString().ToLower());
        SUtil.ReleaseAssert(sprite != null, "Can't find icon-" + this.id.ToString().ToLower());
    }
}
