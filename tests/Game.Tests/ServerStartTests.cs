/*
 * Starts a host world and checks that the game scene is loaded and active. The server must hold
 * exactly one room, the casino, and that room must have four networked objects. Each object must
 * carry the match id built from the room's network id and be registered as spawned. The objects
 * come in a fixed order of component types.
 */
using System;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class ServerStartTests
    {
        [Fact]
        public void HostLoadsGameSceneAndSpawnsCasinoRoom()
        {
            using (var world = new World())
            {
                Assert.True(SceneManager.GetSceneByName("GameScene").isLoaded);
                Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
                var casino = world.manager.spisok_room.Single();
                Assert.Same(casino, world.manager.room_casino);
                Assert.Equal(("CASINO", "casino"), (casino.owner, casino.type));
                // Only the first four bytes carry the room number: a network_id of 7 gives the
                // Guid 00000007-0000-0000-0000-000000000000.
                var matchId = new Guid(casino.network_id, 0, 0, new byte[8]);
                Assert.Equal(4, casino.network_objectes.Count);
                Assert.All(casino.network_objectes, o =>
                {
                    Assert.Equal(matchId, o.GetComponent<NetworkMatch>().matchId);
                    Assert.True(NetworkServer.spawned.ContainsKey(o.GetComponent<NetworkIdentity>().netId));
                });
                // i=5, j=5 on the isometric grid: x = (i - j) * 7.07, y = -(i + j) * 3.52
                Assert.Equal(new Vector3(0f, -35.2f, 0f), casino.network_objectes[0].transform.position);
                Assert.NotNull(casino.network_objectes[0].GetComponent<CasinoObject>());
                Assert.NotNull(casino.network_objectes[1].GetComponent<FindParaObject>());
                Assert.NotNull(casino.network_objectes[2].GetComponent<VictorinaObject>());
                Assert.NotNull(casino.network_objectes[3].GetComponent<EnglishObject>());
            }
        }
    }
}
