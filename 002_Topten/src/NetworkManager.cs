/*
 * Shared base for the game's per-frame update drivers. A subclass's update places player records
 * into the world's fixed-size player table through updatePlayerData, then calls
 * loadAllocatorStateIfNeeded. Once the local player's slot is known, that method seeds the
 * per-player id counters from the slabs the player already owns. A stopwatch started at
 * construction supplies the millisecond clock that subclasses read through getTimeMs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public abstract class NetworkManager : IDisposable
{
  protected Thread networkThread;
  readonly Stopwatch stopwatch;
  public int playerIndex = 0;
  protected volatile bool done = false;
  bool disposed = false;

  public AllocatorContextData allocatorContextData;

  protected NetworkManager()
  {
    stopwatch = new Stopwatch();
    stopwatch.Start();

    allocatorContextData = new AllocatorContextData();
    // -1 means the local player's slot has not been found yet, and loadAllocatorStateIfNeeded uses
    // it as its run-once guard.
    allocatorContextData.playerIndex = -1;
  }

  protected long getTimeMs()
  {
    return stopwatch.ElapsedMilliseconds;
  }

  /// <summary>
  /// Slots are chosen in this order: the slot already holding this id, then the spectator slot for
  /// the spectator id, then the first empty slot. With ids [A, Empty, B, Empty] and a new id C, C
  /// goes to slot 1. A second call with C finds slot 1 and overwrites it rather than taking slot 3.
  /// A full table with no match fails the release assert.
  /// </summary>
  protected static void updatePlayerData(World world, PlayerData playerData)
  {
    int playersContainingThisGuidIndex = -1;
    int firstAvailablePlayersIndex = -1;

    for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
    {
      var player = world.data.players.get(i);

      // find the index of this player in the world's players list
      if (player.id.Equals(playerData.id))
        playersContainingThisGuidIndex = i;

      // find the first available slot in the world's players list
      if (firstAvailablePlayersIndex == -1 && player.id.Equals(NetUid.Empty))
        firstAvailablePlayersIndex = i;
    }

    // if this player doesn't exist in the world's players list, but the player's guid matches
    // the special spectator guid, put them in the spectator slot.
    if (playersContainingThisGuidIndex == -1 && playerData.id.Equals(Constants.spectatorGuid))
      playersContainingThisGuidIndex = Constants.SPECTATOR_PLAYER_INDEX;

    if (playersContainingThisGuidIndex == -1)
      playersContainingThisGuidIndex = firstAvailablePlayersIndex;

    if (playersContainingThisGuidIndex == -1)
      SUtil.ReleaseAssert(false);

    world.data.players.set(playersContainingThisGuidIndex, playerData);
  }

  public abstract void update(World world, InputActionManager inputActionManager);
  public abstract void Dispose();

  protected unsafe void loadAllocatorStateIfNeeded(World world)
  {
    if (allocatorContextData.playerIndex != -1)
      return;

    // If the local player id is not in the table yet, the early return below leaves playerIndex at
    // -1, so a later call tries again.
    for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
    {
      if (world.data.players.get(i).id == PiperMain.p.game.playerId)
      {
        allocatorContextData.playerIndex = i;
        Debug.Log("Allocator context data loaded, player index:" + i);
        break;
      }
    }

    if (allocatorContextData.playerIndex == -1)
      return;

    // get all slabs in the world
    // find the max generation of all slabs that belong to this player
    // assign that value to the props
    {
      // The same scan runs for props, nodes and connection points. Each counter starts one past
      // the highest per-player generation among allocated slabs owned by this player: generations
      // 3 and 7 give 8, and no owned slabs give 1.
      uint maxProp = 0;
      for (int i = 0; i < world.props.slabs.size; i++)
      {
        var p = (Prop*)world.props.slabs.get(i);

        if (p->slabHeader.allocated == false || p->slabHeader.playerIndex != allocatorContextData.playerIndex)
          continue;

        maxProp = Math.Max(maxProp, p->slabHeader.perPlayerGeneration);
      }

      allocatorContextData.nextPropId = maxProp + 1;
    }

    {
      uint maxNode = 0;
      for (int i = 0; i < world.nodes.slabs.size; i++)
      {
        var p = (Node*)world.nodes.slabs.get(i);

        if (p->slabHeader.allocated == false || p->slabHeader.playerIndex != allocatorContextData.playerIndex)
          continue;

        maxNode = Math.Max(maxNode, p->slabHeader.perPlayerGeneration);
      }
      allocatorContextData.nextNodeId = maxNode + 1;
    }

    {
      uint maxConnectionPoint = 0;
      for (int i = 0; i < world.connectionPoints.slabs.size; i++)
      {
        var p = (ConnectionPoint*)world.connectionPoints.slabs.get(i);

        if (p->slabHeader.allocated == false || p->slabHeader.playerIndex != allocatorContextData.playerIndex)
          continue;

        maxConnectionPoint = Math.Max(maxConnectionPoint, p->slabHeader.perPlayerGeneration);
      }
      allocatorContextData.nextConnectionPointId = maxConnectionPoint + 1;
    }
  }
}
