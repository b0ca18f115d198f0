using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mirrors every remote player slot in the world data as a spawned avatar; avatars are created on
/// first sight, reused afterwards, matched by player id, and destroyed once their slot is empty.
/// </summary>
public class OtherPlayerSyncer
{
    private struct LivePlayer
    {
        public NetUid playerId;
        public OtherPlayerBehaviour playerGameObject;
    }

    private World world;
    private List<LivePlayer> livePlayers;
    private OtherPlayerBehaviour otherPlayerPrefab;
    
    public bool showOtherPlayers = true;

    public OtherPlayerSyncer(World world)
    {
        this.world = world;
        livePlayers = new List<LivePlayer>();
        otherPlayerPrefab = Resources.Load<OtherPlayerBehaviour>("OtherPlayer");
        SUtil.ReleaseAssert(otherPlayerPrefab != null, "");
    }

    public void sync()
    {
        var data = world.data;

        // Scans all 32 player slots each call; empty slots and the local player's own slot never
        // get an avatar.
        for (var i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            var playerData = data.players.get(i);

            if (playerData.id.Equals(NetUid.Empty))
                continue;

            if (playerData.id.Equals(PiperMain.p.game.playerId))
                continue;

            //
            // Find / create LivePlayer
            //

            var livePlayerIndex = -1;

            for(var j = 0; j < livePlayers.Count; j++)
            {
                var lp = livePlayers[j];

                if (lp.playerId.Equals(playerData.id))
                {
                    livePlayerIndex = j;
                    break;
                }
            }

            // No avatar exists yet for this id, so one is instantiated under the live list object
            // and its index becomes the new list end.
            if (livePlayerIndex == -1)
            {
                livePlayerIndex = livePlayers.Count;

                livePlayers.Add(new LivePlayer
                {
                    playerId = playerData.id,
                    playerGameObject = UnityEngine.Object.Instantiate(otherPlayerPrefab, PiperMain.p.game.liveListObject.transform)
                });
            }

            //
            // Set position
            //

            OtherPlayerBehaviour playerGameObject = livePlayers[livePlayerIndex].playerGameObject;

            // NOTE: Position should not reference positions as we may have 'prediction' enabled on
            // local player, so we may need to compensate for the compelte rigidbody in order not to
            // see a delayed update
            var playerGameObjectBodyTransform = playerGameObject.transform;
            playerGameObjectBodyTransform.transform.position = playerData.position;

            playerGameObject.playerText.setText(playerData.getName());

            var rotation = playerGameObject.head.transform.rotation;
            // Euler angles are written onto a copy of the head rotation and assigned back, since
            // the rotation is a value type.
            rotation.eulerAngles = playerData.rotation;
            playerGameObject.head.transform.rotation = rotation;
        }

        // An avatar whose id no longer holds a slot is destroyed and dropped from the list.
        for (var j = livePlayers.Count - 1; j >= 0; j--)
        {
            if (data.players.indexOf(livePlayers[j].playerId) != -1)
                continue;

            UnityEngine.Object.Destroy(livePlayers[j].playerGameObject.gameObject);
            livePlayers.RemoveAt(j);
        }
    }
}
