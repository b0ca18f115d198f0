/*
 * Subclass of FullScreenPassRendererFeature marked obsolete as a compile error, with an upgrade
 * redirect to the base type, and an empty explicit after-deserialize callback.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Experimental.Rendering;
using System;

[Obsolete("Kept for migration purpose only. Do not use (see script for more info) #from(6000.0) (UnityUpgradable) -> FullScreenPassRendererFeature", true)]
class FullScreenPassRendererFeature_OldGUID : FullScreenPassRendererFeature, ISerializationCallbackReceiver
{
    void ISerializationCallbackReceiver.OnAfterDeserialize() { }
}
