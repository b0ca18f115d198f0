/*
 * Keeps pooled scene objects for pipe bodies and pipeline spline meshes in step with the world's
 * connections and pipelines near the player. Each sync first despawns live entries whose data is
 * gone or that are more than 100 units away, returning them to the per-type pool. It then spawns
 * entries for data within 90 units that have no live object yet. Because of the gap between the
 * two radii, an object is kept until it is 10 units past the spawn radius, so one near the edge is
 * not spawned and despawned on alternating syncs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PipeSyncer {
	Dictionary<PipeType, PipeBody> pipeBodyPrefabs = new();
	Dictionary<PipeType, GameObjectPool<PipeBody>> pipeBodyObjectPools = new();
	Dictionary<PipeKey, PipeBody> livePipeBodies = new();

	Dictionary<PipeType, PipeSplineBehaviour> pipeSplinePrefabs = new();
	Dictionary<PipeType, GameObjectPool<PipeSplineBehaviour>> pipeSplineObjectPools = new();
	Dictionary<PipeLine, PipeSplineBehaviour> livePipeSplines = new();

	private World world;
	public PipeSyncer(World world) {
		this.world = world;

		// Each pipe type needs both prefabs in Resources, named by a fixed prefix plus the enum
		// value's name. The asserts stop construction if either prefab lacks its component.
		foreach (PipeType pipeType in Enum.GetValues(typeof(PipeType))) {
			pipeBodyPrefabs[pipeType] = Resources.Load<GameObject>("PipePrefabReal" + pipeType).GetComponent<PipeBody>();
			SUtil.ReleaseAssert(pipeBodyPrefabs[pipeType] != null, "");
			pipeBodyObjectPools[pipeType] = new GameObjectPool<PipeBody>();

			pipeSplinePrefabs[pipeType] = Resources.Load<GameObject>("PipeSplinePrefab" + pipeType).GetComponent<PipeSplineBehaviour>();
			SUtil.ReleaseAssert(pipeSplinePrefabs[pipeType] != null, "");
			pipeSplineObjectPools[pipeType] = new GameObjectPool<PipeSplineBehaviour>();
		}
	}

	/// <summary>
	/// Distances are compared squared to avoid square roots. A body stays alive while its
	/// connection exists and either endpoint is within 100 units of the player.
	/// </summary>
	unsafe bool isStillAlive(PipeBody liveObject) {
		if (!world.directedConnections.Contains(liveObject.connection)) return false;

		var posA = world.get(liveObject.connection.a);
		var posB = world.get(liveObject.connection.b);
		var distSelectionSq1 = (posA->getPosition(world) - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
		var distSelectionSq2 = (posB->getPosition(world) - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
		var minDist = Math.Min(distSelectionSq1, distSelectionSq2);
		if (minDist > 100.0f * 100.0f) return false;
		return true;
	}

	/// <summary>
	/// Returns true as soon as any point of the line is strictly closer than distance, so a line
	/// with no points is never in range.
	/// </summary>
	unsafe bool isWithinDistanceLimit(PipeLine line, float distance) {
		var playerPos = PiperMain.p.game.playerObject.transform.position;

		var distSq = distance * distance;
		for (int i = 0; i < line.points.Count; i++) {
			if ((playerPos - (*line.points[i].p).getPosition(world)).sqrMagnitude < distSq) return true;
		}
		return false;
	}

	bool isStillAlive(PipeSplineBehaviour liveObject) {
		if (!world.pipeLines.Contains(liveObject.pipeLine)) return false;
		if (!isWithinDistanceLimit(liveObject.pipeLine, 100.0f)) return false;
		return true;
	}

	public void sync(bool isInitialSync) {
		syncPipeBodies(isInitialSync);
		syncPipelineSplineMeshes();
	}

	/// <summary>
	/// Bodies are keyed by connection and pipe type, so changing the type at the same connection
	/// despawns the old body and spawns a new one in the same sync.
	/// </summary>
	struct PipeKey : IEquatable<PipeKey> {
		public ConnectionPair connection;
		public PipeType pipeType;

		public bool Equals(PipeKey other) {
			return connection.Equals(other.connection) && pipeType == other.pipeType;
		}

		public override int GetHashCode() {
			return HashCode.Combine(connection, (int)pipeType);
		}
	}

	/// <summary>
	/// Removals are collected and applied after the loop, because a dictionary cannot be changed
	/// while it is being enumerated. The list is allocated only when something is actually removed.
	/// </summary>
	unsafe void syncPipeBodies(bool isInitialSync) {
		List<PipeKey>? keysToRemove = null;
		foreach (KeyValuePair<PipeKey, PipeBody> item in livePipeBodies) {
			// A body is also removed when the pipe type at endpoint a no longer matches its key.
			// The spawn loop below then creates a body of the new type under a new key.
			if (!isStillAlive(item.Value) || world.get(item.Key.connection.a)->pipeType != item.Key.pipeType) {
				var inWorldObj = item.Value;
				// The body goes back to the pool of the type it was created with, which is held in
				// its key.
				pipeBodyObjectPools[item.Key.pipeType].destroy(inWorldObj);
				keysToRemove ??= new List<PipeKey>();
				keysToRemove.Add(item.Key);
			}
		}

		if (keysToRemove != null) {
			foreach (var k in keysToRemove) livePipeBodies.Remove(k);
		}

		foreach (var connection in world.directedConnections) {
			var posA = world.get(connection.a);
			var posB = world.get(connection.b);
			var distSelectionSq1 = (posA->getPosition(world) - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
			var distSelectionSq2 = (posB->getPosition(world) - PiperMain.p.game.playerObject.transform.position).sqrMagnitude;
			var minDist = Math.Min(distSelectionSq1, distSelectionSq2);
			if (minDist > 90.0f * 90.0f) continue;

			var key = new PipeKey { connection = connection, pipeType = posA->pipeType };
			PipeBody liveObject = null;

			if (!livePipeBodies.TryGetValue(key, out liveObject)) {
				liveObject = pipeBodyObjectPools[key.pipeType].instantiate(pipeBodyPrefabs[key.pipeType]);
				livePipeBodies[key] = liveObject;
				liveObject.transform.SetParent(PiperMain.p.game.liveListObject.transform);

				// After the initial sync, bodies spawned within 50 units ask setup to appear at
				// once. Every body in the first sync, and every farther one, passes false.
				var spawnImmediately = !isInitialSync && minDist < 50.0f * 50.0f;

				liveObject.setup(connection, spawnImmediately);
			}
		}
	}

	/// <summary>
	/// Spline objects are keyed by the PipeLine instance and built only when first spawned, so this
	/// method does not rebuild a live one.
	/// </summary>
	public void syncPipelineSplineMeshes() {
		List<PipeLine>? keysToRemove = null;
		foreach (KeyValuePair<PipeLine, PipeSplineBehaviour> item in livePipeSplines) {
			if (!isStillAlive(item.Value)) {
				var inWorldObj = item.Value;
				pipeSplineObjectPools[item.Key.pipeType].destroy(inWorldObj);
				keysToRemove ??= new List<PipeLine>();
				keysToRemove.Add(item.Key);
			}
		}

		if (keysToRemove != null) {
			foreach (var k in keysToRemove) livePipeSplines.Remove(k);
		}

		foreach (var pipeLine in world.pipeLines) {
			if (!isWithinDistanceLimit(pipeLine, 90.0f)) continue;

			PipeLine key = pipeLine;
			PipeSplineBehaviour liveObject = null;

			if (!livePipeSplines.TryGetValue(key, out liveObject)) {
				liveObject = pipeSplineObjectPools[key.pipeType].instantiate(pipeSplinePrefabs[key.pipeType]);
				livePipeSplines[key] = liveObject;
				liveObject.transform.SetParent(PiperMain.p.game.liveListObject.transform);
				liveObject.setup(pipeLine);
			}
		}
	}
}
