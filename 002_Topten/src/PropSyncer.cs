/*
 * Keeps one pooled Unity PropBehaviour for each prop in the World that lies near the player. Each
 * live object is keyed by the prop's prototype id, position and rotation. sync first returns to
 * the pools every live object whose handle no longer resolves to a prop with that same key. It
 * then walks every allocated prop slab within 90 units of the player and spawns an object for each
 * prop whose key has no live object. A prop that moves, turns or changes prototype therefore gets
 * a fresh object, and its old one is reclaimed on the next sync. tryGet maps a handle back to its
 * object through the same key.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public partial class PropSyncer {
    private readonly World world;
    /// <summary>
    /// One pool per prototype id, created the first time a prop of that prototype is spawned and
    /// kept for the syncer's lifetime.
    /// </summary>
    private Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>> objectPools = new();
    public Dictionary<LiveKey, PropBehaviour> liveObjects = new();

    public PropSyncer(World world) {
        this.world = world;
    }

    public unsafe PropBehaviour tryGet(PropHandle propHandle) {
        Prop* prop = world.tryGet(propHandle);
        // Gives null both for a handle that no longer resolves and for a resolved prop that has no
        // spawned object, such as one beyond the 90-unit range.
        return prop == null ? null : liveObjects.GetValueOrDefault(getLiveKey(prop));
    }

    /// <summary>
    /// Fields are compared with exact equality, so any change at all to position or rotation gives
    /// a different key.
    /// </summary>
    private unsafe LiveKey getLiveKey(Prop* prop) { return new LiveKey { id = prop->prototypeId, position = prop->position, eulerRotation = prop->eulerRotation }; }
    
    public unsafe void sync(bool isInitialSync) {
        // kill the dead
        List<LiveKey> toDestroy = null;
        foreach (KeyValuePair<LiveKey,PropBehaviour> pair in liveObjects) {
            if (!isStillAlive(pair.Value)) {
                PropBehaviour behaviour = pair.Value;
                objectPools[behaviour.PropPrototypeId].destroy(behaviour);
                toDestroy ??= new();
                toDestroy.Add(pair.Key);
            }
        }

        if (toDestroy != null) {
            foreach (LiveKey key in toDestroy) {
                liveObjects.Remove(key);
            }
        }
        
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            // This is a squared distance, so it is compared with squared limits: a prop 100 units
            // away gives 10000, which exceeds 8100 and is skipped. Objects already live are not
            // removed for being out of range.
            float distScreen = ((Vector3)prop->position - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
            if (distScreen > 90*90) continue; // depth culling, any prop further away ignore completely

            // resurrect corpses
            LiveKey liveKey = getLiveKey(prop);
            PropBehaviour behaviour = null;
            if (!liveObjects.TryGetValue(liveKey, out behaviour)) {
                GameObjectPool<PropBehaviour> pool;
                objectPools.TryGetValue(prop->prototypeId, out pool);
                if (pool == null) {
                    pool = new GameObjectPool<PropBehaviour>();
                    objectPools.Add(prop->prototypeId, pool);
                }

                PropBehaviour prefab = PropPrototypes.instance[prop->prototypeId].prefab;
                behaviour = pool.instantiate(prefab);
                liveObjects[liveKey] = behaviour;
                behaviour.GetComponent<Transform>().SetParent(PiperMain.p.game.liveListObject.transform);

                // Compared with 50*50 = 2500, so a prop 40 units away (1600) counts as newly
                // placed on any sync except the initial one.
                bool isNewlyPlacedByPlayer = !isInitialSync && distScreen < 50*50; // avoids doing an animation or running placement logic when loading a world
                
                behaviour.transform.position = prop->position;
                behaviour.transform.eulerAngles = prop->eulerRotation;
                // The stored handle is what isStillAlive resolves on later syncs to decide whether
                // this object survives.
                behaviour.propHandle = prop->getHandleToSelf();
                behaviour.resetVisualisation(isNewlyPlacedByPlayer);
            }
        }
    }

    /// <summary>
    /// A live object stays while its handle resolves to a prop that still has the object's key,
    /// i.e. the prop was not freed, moved or replaced.
    /// </summary>
    private unsafe bool isStillAlive(PropBehaviour behaviour) {
        Prop* prop = world.tryGet(behaviour.propHandle);
        if (prop == null) return false;
        // Besides the key existing, it must map to this very object, not to another object spawned
        // under the same key.
        return liveObjects.TryGetValue(getLiveKey(prop), out var live) && live == behaviour;
    }

    public struct LiveKey : IEquatable<LiveKey> {
        public PropPrototypeId id;
        public Vec3f position;
        public Vec3f eulerRotation;

        public bool Equals(LiveKey other) {
            return id == other.id && position.Equals(other.position) && eulerRotation.Equals(other.eulerRotation);
        }

        public override int GetHashCode() {
            // The enum is cast to int so it hashes the same way as in Equals, and equal keys
            // therefore give equal hashes.
            return HashCode.Combine((int)id, position, eulerRotation);
        }
    }
}
