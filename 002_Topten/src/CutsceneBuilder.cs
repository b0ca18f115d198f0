/*
 * Records every prop, connection point and pipe on the first update, tears down the part reachable
 * from source outputs, then rebuilds it over later updates. The shared arrays are indexed by
 * record index: a connection point names its prop and segment, and each prop lists its points.
 * takeSnapshot and buildOneStep walk the same graph breadth-first from the same start points
 * through one queue, so the rebuild reaches pipes and props in the order the teardown marked them.
 * Each rebuild step queues at most one action on the InputActionManager. Props placed by a step
 * get their upgrades and data restored at the start of the following doUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Debug cutscene: tears the current factory down, then rebuilds it one step at a time.
public partial class CutsceneBuilder {
	private readonly int stepIntervalTicks;

	/// <summary>
	/// Starts at Snapshot so the first doUpdate snapshots and tears down; nothing moves the phase
	/// back out of Done.
	/// </summary>
	private Phase phase = Phase.Snapshot;
	private int ticksUntilNextStep;

	/// <summary>
	/// Indexed by record number, which counts allocated props in slab order, not the slab index.
	/// </summary>
	private PropRecord[] props;
	private ConnectionPointRecord[] connectionPoints;
	/// <summary>
	/// Segments are the recorded pipes; connectionPoints[i].segmentIndex points here, or is -1 when
	/// the point had no pipe to a recorded prop.
	/// </summary>
	private Segment[] segments;
	/// <summary>
	/// For each prop record, the indices of its connection points in node order, then connection
	/// order.
	/// </summary>
	private List<int>[] propConnectionPoints;

	/// <summary>
	/// FIFO of connection point indices the walk has arrived at; entries are taken from the front,
	/// so the walk is breadth-first.
	/// </summary>
	private readonly List<int> queue = new List<int>();
	/// <summary>
	/// Prop records placed by the last step, waiting for applyPendingRestores to look them up in
	/// the world.
	/// </summary>
	private readonly List<int> pendingRestore = new List<int>();

	/// <summary>
	/// Inventory counts are set to this value, not increased by it.
	/// </summary>
	private const int ITEM_GRANT = 9999;

	public CutsceneBuilder(float stepSeconds) {
		// Converts seconds to updates at 60 per second: 0.25 s gives 15, and anything rounding to
		// 0 is clamped to 1.
		this.stepIntervalTicks = Mathf.Max(1, Mathf.RoundToInt(stepSeconds * 60f));
	}

	public bool isRunning => this.phase != Phase.Done;

	public void doUpdate(World world, InputActionManager inputActionManager) {
		// Runs first on every call, so a prop placed by the previous step is looked up one update
		// after its PlacePropData was queued.
		this.applyPendingRestores(world);

		if (this.phase == Phase.Done) {
			return;
		}

		// Topped up every tick while running, so the factory stays fully stocked during the teardown
		// and the staggered rebuild.
		grantItems(world);

		// Snapshot and teardown share one update; the first rebuild step comes stepIntervalTicks
		// updates later.
		if (this.phase == Phase.Snapshot) {
			this.takeSnapshot(world);
			tearDown(inputActionManager);
			this.phase = Phase.Build;
			this.ticksUntilNextStep = this.stepIntervalTicks;
			return;
		}

		// With an interval of 3 the counter goes 2, 1, then 0 on the third call, which runs one
		// step and reloads 3.
		this.ticksUntilNextStep--;
		if (this.ticksUntilNextStep > 0) {
			return;
		}
		this.ticksUntilNextStep = this.stepIntervalTicks;

		// False means the queue drained without issuing an action, which ends the cutscene.
		if (!buildOneStep(inputActionManager)) {
			this.phase = Phase.Done;
			Debug.Log("CutsceneBuilder: rebuild finished");
		}
	}

	// Records every prop with its connection points and the pipes between them, then walks from the
	// sources' outputs the way the rebuild does: what the walk reaches is torn down and rebuilt,
	// everything else stays as it is.
	private unsafe void takeSnapshot(World world) {
		var propList = new List<PropRecord>();
		var pointList = new List<ConnectionPointRecord>();
		var pointHandles = new List<ConnectionPointHandle>();
		var pointsOfProps = new List<List<int>>();
		// Maps a point's slab index to its record index, so the pipe pass can find the record at
		// the far end.
		var pointIndexBySlab = new Dictionary<int, int>();
		for (int i = 0; i < world.props.slabs.size; i++) {
			Prop* prop = world.props.slabs.get(i);
			if (!prop->slabHeader.allocated) {
				continue;
			}
			// upgraded stays null for prototypes without upgrade slots, and applyPendingRestores
			// then skips the upgrade loop.
			int upgradeSlotCount = PropPrototypes.instance[prop->prototypeId].upgradeSlots.Count;
			bool[] upgraded = null;
			if (upgradeSlotCount > 0) {
				upgraded = new bool[upgradeSlotCount];
				for (int slot = 0; slot < upgradeSlotCount; slot++) {
					upgraded[slot] = prop->getUpgraded(slot);
				}
			}
			var points = new List<int>();
			for (int n = 0; n < prop->nodeCount; n++) {
				Node* node = world.get(prop->getNode(n));
				for (int c = 0; c < node->connectionPointCount; c++) {
					ConnectionPoint* point = world.get(node->getConnectionPoint(c));
					pointIndexBySlab[point->slabHeader.index] = pointList.Count;
					points.Add(pointList.Count);
					// Kept parallel to pointList; the handles are used only to read connectedTo in
					// the pipe pass.
					pointHandles.Add(point->getHandleToSelf());
					pointList.Add(new ConnectionPointRecord {
						propIndex = propList.Count,
						nodeIndex = n,
						connectionIndex = c,
						connectionType = point->connectionType,
						segmentIndex = -1
					});
				}
			}
			pointsOfProps.Add(points);
			propList.Add(new PropRecord {
				prototypeId = prop->prototypeId,
				position = prop->position,
				eulerRotation = prop->eulerRotation,
				data = prop->data,
				upgraded = upgraded,
				placed = true
			});
		}

		var segmentList = new List<Segment>();
		for (int i = 0; i < pointList.Count; i++) {
			ConnectionPoint* other = world.tryGet(world.get(pointHandles[i])->connectedTo);
			// Each pipe is recorded once, from its end recorded first; pipes to points outside any
			// prop are left out.
			if (other == null || !pointIndexBySlab.TryGetValue(other->slabHeader.index, out int j) || j < i) {
				continue;
			}
			// ConnectionPointRecord is a struct, so each record is copied out, changed and written
			// back into the list.
			ConnectionPointRecord a = pointList[i];
			a.segmentIndex = segmentList.Count;
			pointList[i] = a;
			ConnectionPointRecord b = pointList[j];
			b.segmentIndex = segmentList.Count;
			pointList[j] = b;
			segmentList.Add(new Segment { connectionPointA = i, connectionPointB = j, built = true });
		}

		this.props = propList.ToArray();
		this.connectionPoints = pointList.ToArray();
		this.segments = segmentList.ToArray();
		this.propConnectionPoints = pointsOfProps.ToArray();

		// Starts are every Output point on a source prop, in prop order, then point order.
		var starts = new List<int>();
		for (int i = 0; i < this.props.Length; i++) {
			if (!isSource(this.props[i].prototypeId)) {
				continue;
			}
			foreach (int point in this.propConnectionPoints[i]) {
				if (this.connectionPoints[point].connectionType == ConnectionPointType.Output) {
					starts.Add(point);
				}
			}
		}

		// The walk uses the queue as buildOneStep does; built is cleared on every segment it
		// crosses, and the props it reaches, sources aside, are removed.
		this.queue.Clear();
		this.queue.AddRange(starts);
		while (this.queue.Count > 0) {
			int arrived = this.queue[0];
			this.queue.RemoveAt(0);
			int segmentIndex = this.connectionPoints[arrived].segmentIndex;
			// Skipping unpiped points and segments already cleared crosses each segment once, so
			// cycles in the pipe graph end the walk.
			if (segmentIndex < 0 || !this.segments[segmentIndex].built) {
				continue;
			}
			this.segments[segmentIndex].built = false;
			int farConnectionPoint = this.segments[segmentIndex].connectionPointA == arrived ? this.segments[segmentIndex].connectionPointB : this.segments[segmentIndex].connectionPointA;
			int farPropIndex = this.connectionPoints[farConnectionPoint].propIndex;
			// Sources reached through a pipe are kept, but the walk still continues through their
			// outputs.
			if (!isSource(this.props[farPropIndex].prototypeId)) {
				this.props[farPropIndex].willDelete = true;
				this.props[farPropIndex].placed = false;
			}
			enqueueOnward(farConnectionPoint);
		}
		// Refilled with the same starts so buildOneStep begins where the walk began.
		this.queue.AddRange(starts);
	}

	/// <summary>
	/// The seven source prototypes seed both walks and are never marked for deletion.
	/// </summary>
	private static bool isSource(PropPrototypeId id) {
		switch (id) {
			case PropPrototypeId.SourceSpark:
			case PropPrototypeId.SourceFlux:
			case PropPrototypeId.SourceMatter:
			case PropPrototypeId.SourceMulti:
			case PropPrototypeId.SourceSmall:
			case PropPrototypeId.SourceSingle:
			case PropPrototypeId.SourceMultiOperations:
				return true;
		}
		return false;
	}

	private static void grantItems(World world) {
		foreach (InventoryItemPrototypeId prototypeId in Enum.GetValues(typeof(InventoryItemPrototypeId))) {
			// Every other enum value, including ones no prop uses, is set to ITEM_GRANT.
			if (prototypeId == InventoryItemPrototypeId.None || prototypeId == InventoryItemPrototypeId.MAX_VALUE) {
				continue;
			}
			world.data.inventory.setCount(prototypeId, ITEM_GRANT);
		}
	}

	/// <summary>
	/// Only queues actions: a DisconnectPipeData, addressed by end A, for each segment the walk
	/// cleared, then a DeletePropData for each prop marked willDelete.
	/// </summary>
	private void tearDown(InputActionManager inputActionManager) {
		for (int i = 0; i < this.segments.Length; i++) {
			if (this.segments[i].built) {
				continue;
			}
			inputActionManager.add(new DisconnectPipeData {
				point = new ConnectionPointNetworkIdentifier {
					nodeNetworkIdentifier = new NodeNetworkIdentifier {
						propNetworkIdentifier = new PropNetworkIdentifier {
							propPrototypeId = this.props[this.connectionPoints[this.segments[i].connectionPointA].propIndex].prototypeId,
							position = this.props[this.connectionPoints[this.segments[i].connectionPointA].propIndex].position
						},
						nodeIndex = this.connectionPoints[this.segments[i].connectionPointA].nodeIndex
					},
					connectionIndex = this.liveConnectionIndex(this.segments[i].connectionPointA)
				}
			});
		}
		for (int i = 0; i < this.props.Length; i++) {
			if (!this.props[i].willDelete) {
				continue;
			}
			// Spheres are marked but not deleted here; buildOneStep re-creates them by aiming a
			// pipe at their position rather than placing them.
			if (this.props[i].prototypeId == PropPrototypeId.IntermediatePipeSphere) {
				continue;
			}
			inputActionManager.add(new DeletePropData {
				prop = new PropNetworkIdentifier {
					propPrototypeId = this.props[i].prototypeId,
					position = this.props[i].position
				}
			});
		}
	}

	/// <summary>
	/// Returns true after queuing exactly one action and false once the queue is empty; pipes that
	/// were never torn down are crossed without an action.
	/// </summary>
	private bool buildOneStep(InputActionManager inputActionManager) {
		while (this.queue.Count > 0) {
			int arrived = this.queue[0];
			this.queue.RemoveAt(0);
			int segmentIndex = this.connectionPoints[arrived].segmentIndex;
			// traversed marks segments handled in this phase; built alone cannot, because pipes
			// outside the torn-down part stay built from the start.
			if (segmentIndex < 0 || this.segments[segmentIndex].traversed) {
				continue;
			}
			int farConnectionPoint = this.segments[segmentIndex].connectionPointA == arrived ? this.segments[segmentIndex].connectionPointB : this.segments[segmentIndex].connectionPointA;

			if (this.segments[segmentIndex].built) {
				// Already connected: just continue the traversal.
				this.segments[segmentIndex].traversed = true;
				enqueueOnward(farConnectionPoint);
				continue;
			}

			int farPropIndex = this.connectionPoints[farConnectionPoint].propIndex;
			if (!this.props[farPropIndex].placed && this.props[farPropIndex].prototypeId != PropPrototypeId.IntermediatePipeSphere) {
				// The far prop is placed first (its upgrades and data are restored on the next update)
				// and this queue entry is kept, so the pipe is connected on a later step.
				inputActionManager.add(new PlacePropData {
					propPrototypeId = this.props[farPropIndex].prototypeId,
					position = this.props[farPropIndex].position,
					eulerRotation = this.props[farPropIndex].eulerRotation
				});
				this.props[farPropIndex].placed = true;
				this.pendingRestore.Add(farPropIndex);
				// Putting the arrival back at the front makes the next step retry it and find the
				// far prop placed.
				this.queue.Insert(0, arrived);
				return true;
			}

			// Place one pipe: from the connection point the traversal arrived at, to the far point.
			if (!this.props[farPropIndex].placed) {
				// Reaching here with the far prop unplaced means it is an IntermediatePipeSphere,
				// created by aiming the pipe at its recorded position.
				inputActionManager.add(new PlacePipeData {
					from = new PipeTargetNetworkIdentifier {
						isExistingPoint = true,
						u = new PipeTargetNetworkIdentifierUnion {
							connectionPoint = new ConnectionPointNetworkIdentifier {
								nodeNetworkIdentifier = new NodeNetworkIdentifier {
									propNetworkIdentifier = new PropNetworkIdentifier {
										propPrototypeId = this.props[this.connectionPoints[arrived].propIndex].prototypeId,
										position = this.props[this.connectionPoints[arrived].propIndex].position
									},
									nodeIndex = this.connectionPoints[arrived].nodeIndex
								},
								connectionIndex = this.liveConnectionIndex(arrived)
							}
						}
					},
					to = (PipeTargetNetworkIdentifier)this.props[farPropIndex].position
				});
				this.props[farPropIndex].placed = true;
				// From now on this prop's points are addressed through liveConnectionIndex's 0 or
				// 1 numbering.
				this.props[farPropIndex].remapConnectionIndices = true;
				this.props[farPropIndex].entryConnectionIndex = this.connectionPoints[farConnectionPoint].connectionIndex;
			} else {
				// Both ends exist, so the pipe joins two existing points, each named by prop
				// prototype, position, node and live connection index.
				inputActionManager.add(new PlacePipeData {
					from = new PipeTargetNetworkIdentifier {
						isExistingPoint = true,
						u = new PipeTargetNetworkIdentifierUnion {
							connectionPoint = new ConnectionPointNetworkIdentifier {
								nodeNetworkIdentifier = new NodeNetworkIdentifier {
									propNetworkIdentifier = new PropNetworkIdentifier {
										propPrototypeId = this.props[this.connectionPoints[arrived].propIndex].prototypeId,
										position = this.props[this.connectionPoints[arrived].propIndex].position
									},
									nodeIndex = this.connectionPoints[arrived].nodeIndex
								},
								connectionIndex = this.liveConnectionIndex(arrived)
							}
						}
					},
					to = new PipeTargetNetworkIdentifier {
						isExistingPoint = true,
						u = new PipeTargetNetworkIdentifierUnion {
							connectionPoint = new ConnectionPointNetworkIdentifier {
								nodeNetworkIdentifier = new NodeNetworkIdentifier {
									propNetworkIdentifier = new PropNetworkIdentifier {
										propPrototypeId = this.props[this.connectionPoints[farConnectionPoint].propIndex].prototypeId,
										position = this.props[this.connectionPoints[farConnectionPoint].propIndex].position
									},
									nodeIndex = this.connectionPoints[farConnectionPoint].nodeIndex
								},
								connectionIndex = this.liveConnectionIndex(farConnectionPoint)
							}
						}
					}
				});
			}
			this.segments[segmentIndex].built = true;
			this.segments[segmentIndex].traversed = true;
			enqueueOnward(farConnectionPoint);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Queues where the walk goes after arriving at a point: the node's other points for an
	/// intermediate connection, otherwise every Output point of the prop across all its nodes.
	/// </summary>
	private void enqueueOnward(int arrivedAtConnectionPoint) {
		int propIndex = this.connectionPoints[arrivedAtConnectionPoint].propIndex;
		if (this.connectionPoints[arrivedAtConnectionPoint].connectionType == ConnectionPointType.IntermediateConnection) {
			// Intermediate hop: the pipe continues through the other connection points of the same node.
			foreach (int otherConnectionPoint in this.propConnectionPoints[propIndex]) {
				if (otherConnectionPoint == arrivedAtConnectionPoint) {
					continue;
				}
				if (this.connectionPoints[otherConnectionPoint].nodeIndex != this.connectionPoints[arrivedAtConnectionPoint].nodeIndex) {
					continue;
				}
				this.queue.Add(otherConnectionPoint);
			}
			return;
		}
		foreach (int otherConnectionPoint in this.propConnectionPoints[propIndex]) {
			if (this.connectionPoints[otherConnectionPoint].connectionType != ConnectionPointType.Output) {
				continue;
			}
			this.queue.Add(otherConnectionPoint);
		}
	}

	/// <summary>
	/// Each prop is found by prototype and position; a miss fails the release assert instead of
	/// being skipped.
	/// </summary>
	private unsafe void applyPendingRestores(World world) {
		foreach (int i in this.pendingRestore) {
			PropNetworkIdentifier identifier = new PropNetworkIdentifier {
				propPrototypeId = this.props[i].prototypeId,
				position = this.props[i].position
			};
			Prop* prop = identifier.tryGet(world);
			SUtil.ReleaseAssert(prop != null, "CutsceneBuilder: failed to resolve a placed prop to restore");
			if (this.props[i].upgraded != null) {
				for (int slot = 0; slot < this.props[i].upgraded.Length; slot++) {
					PropLogic.trySetUpgradeSlot(world, prop, slot, this.props[i].upgraded[slot]);
				}
			}
			// Extra data is copied back from the snapshot and the world marked dirty.
			prop->data = this.props[i].data;
			world.data.dirty = true;
		}
		// Cleared so each placed prop is restored once.
		this.pendingRestore.Clear();
	}

	// Props whose pipe was placed to their position use 0 for the entry connection and 1 otherwise.
	private int liveConnectionIndex(int connectionPointIndex) {
		PropRecord propRecord = this.props[this.connectionPoints[connectionPointIndex].propIndex];
		if (!propRecord.remapConnectionIndices) {
			return this.connectionPoints[connectionPointIndex].connectionIndex;
		}
		// A sphere recorded with indices 0 and 1 and entered at 1 maps 1 to 0 and 0 to 1.
		return this.connectionPoints[connectionPointIndex].connectionIndex == propRecord.entryConnectionIndex ? 0 : 1;
	}

	/// <summary>
	/// segmentIndex is -1 when the point had no pipe to another recorded prop.
	/// </summary>
	private struct ConnectionPointRecord {
		public int propIndex;
		public int nodeIndex;
		public int connectionIndex;
		public ConnectionPointType connectionType;
		public int segmentIndex;
	}

	private enum Phase {
		Snapshot = 0,
		Build = 1,
		Done = 2,
	}

	/// <summary>
	/// willDelete is set only by the snapshot walk; placed is cleared for those props and set again
	/// when the rebuild places them; entryConnectionIndex is meaningful only when
	/// remapConnectionIndices is set.
	/// </summary>
	private struct PropRecord {
		public PropPrototypeId prototypeId;
		public Vec3f position;
		public Vec3f eulerRotation;
		public PropExtraData data;
		public bool[] upgraded;
		public bool willDelete;
		public bool placed;
		public bool remapConnectionIndices;
		public int entryConnectionIndex;
	}

	/// <summary>
	/// built means the pipe exists or its placement has been queued; traversed means the rebuild
	/// walk has crossed it.
	/// </summary>
	private struct Segment {
		public int connectionPointA;
		public int connectionPointB;
		public bool built;
		public bool traversed;
	}
}
