/*
 * Single-player update driver that can also play a replay. Each frame runs a number of simulation
 * ticks set by updateRate. Each tick updates the local player, lets an active replay add its
 * recorded actions, applies, records and clears the queued actions, and then steps the world.
 */
using System;
using UnityEngine;

public class SingleplayerNetworkManager : NetworkManager
{
  ReplayPlayer replayPlayer;
  public float updateRate = 1.0f; // 1.0 = normal rate, 0.5 = half a simulation step per frame
  float updateAccumulatorTicks = 0;

  public SingleplayerNetworkManager()
  {
    Debug.Log("starting singleplayer network manager");
  }

  public void startPlayingReplay(string path)
  {
    replayPlayer = new ReplayPlayer(path);
    replayPlayer.readInitialWorld(PiperMain.p.game.world);
  }

  public void stopPlayingReplay()
  {
    Debug.Log("stopping replay");
    replayPlayer.Dispose();
    replayPlayer = null;
  }

  public bool isPlayingReplay()
  {
    return replayPlayer != null;
  }

  public override void update(World world, InputActionManager inputActionManager)
  {
    // accumulate fractional ticks and run the whole ones
    int ticksToRun = 1;
    // Fractional rates carry the remainder forward. At 0.5, frames alternate between 0 and 1
    // ticks. At 2.5, the first frame runs 2 ticks and keeps 0.5, and the next runs 3. A frame with
    // 0 ticks leaves queued actions in place for the next tick that runs.
    if (updateRate != 1.0f)
    {
      updateAccumulatorTicks += updateRate;
      ticksToRun = (int)Math.Floor(updateAccumulatorTicks);
      updateAccumulatorTicks -= ticksToRun;
    }

    for (int tickIdx = 0; tickIdx < ticksToRun; tickIdx++)
    {
      var localPlayer = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
      updatePlayerData(world, localPlayer);
      loadAllocatorStateIfNeeded(world);

      if (replayPlayer != null)
      {
        if (replayPlayer.update(world, inputActionManager.myInputActions) == false)
          stopPlayingReplay();
      }

      InputActionManager.apply(world, inputActionManager.myInputActions);

      if (PiperMain.p.game.replayRecorder != null)
        PiperMain.p.game.replayRecorder.update(world, inputActionManager.myInputActions);

      inputActionManager.myInputActions.Clear();

      world.update();
    }
  }

  public override void Dispose()
  {
    // for a singleplayer game, dispose stops the game/if you're playing a replay, it'll stop the replay.
    if (isPlayingReplay())
      stopPlayingReplay();
  }
}
