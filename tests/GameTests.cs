/*
 * Tests that run the game in this process through Engine and Program, drive it with typed commands
 * and stepped frames, and check the state of its Unity objects. Load builds the game and runs one
 * frame before the NetworkSystem is looked up, and FramesUntil steps frames until a condition
 * holds. The last test starts a hosting Copy so that the in-process game can join it as a client.
 */
using System;
using System.Threading;
using UnityEngine;
using Xunit;

// The copies share a port: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
    /// <summary>
    /// One frame runs before the search; index 0 throws if no NetworkSystem exists.
    /// </summary>
    static NetworkSystem Load() {
        Engine.Load(Program.Build);
        Engine.Frame();
        return UnityEngine.Object.FindObjectsOfType<NetworkSystem>()[0];
    }

    /// <summary>
    /// At most 300 frames with 20 ms pauses, about 6 seconds; it returns silently on timeout, so
    /// callers assert afterwards.
    /// </summary>
    static void FramesUntil(Func<bool> p_done) {
        for (int i = 0; i < 300 && !p_done(); i++) {
            Engine.Frame();
            Thread.Sleep(20);
        }
    }

    [Fact]
    public void AnEmptyNameKeepsTheNameScreenAndANameOpensTheConnectMenu() {
        NetworkSystem network = Load();
        // "name" with no argument is the empty-name case.
        Program.Type("name");
        Assert.True(network.m_enterName.activeInHierarchy);
        Assert.False(network.m_menuConnect.activeInHierarchy);
        Program.Type("name Ann");
        Assert.False(network.m_enterName.activeInHierarchy);
        Assert.True(network.m_menuConnect.activeInHierarchy);
    }

    [Fact]
    public void AHostedGameDrawsEachRoomsContentFromTheDataOfItsType() {
        NetworkSystem network = Load();
        // Set before "create" is typed, since the host is the only player in this test.
        network.m_playerCountNeed = 1;
        Program.Type("name Guard");
        Program.Type("create");
        try {
            Engine.Frame();
            // Every room's selected content must have the room's own type and be one of
            // AllRoomsContent.
            Assert.All(GameSystem.AllRooms(), r => Assert.Equal(r.m_type, r.m_typeSelected.m_type));
            Assert.All(GameSystem.AllRooms(), r => Assert.Contains(r.m_typeSelected, GameSystem.AllRoomsContent));
        } finally {
            // Disconnects even when an assertion fails, so the next test can use the port.
            Network.Disconnect(200);
        }
    }

    [Theory]
    [InlineData("Exit", true)]
    [InlineData("Trap", false)]
    public void ASurvivorsLastRoomShowsTheSurvivalEndScreen(string p_content, bool p_win) {
        NetworkSystem network = Load();
        PlayerMove player = ((GameObject)UnityEngine.Object.Instantiate(network.m_playerPrefab)).GetComponent<PlayerMove>();
        player.m_audioHurt = null;
        player.m_hp = 1;
        player.m_room = GameSystem.AllRooms().Find(r => r.m_type == RoomType.Exit);
        player.m_room.SetContent(p_content);
        player.ResolveDestinationRoom();
        Assert.True((p_win ? GameSystem._instance.m_survivalWin : GameSystem._instance.m_survivalLose).activeInHierarchy);
    }

    [Fact]
    public void ASurvivorsOwnArrivalResolvesWhenTheServersRefreshOfItCameFirst() {
        using Copy guardian = new Copy("name Guard", "create");
        // The host must report itself as server before this game refreshes, so that "join 0" has
        // an entry to pick.
        guardian.WaitFor("Status: Status: Connected as Server");
        NetworkSystem network = Load();
        Program.Type("name Ann");
        Program.Type("refresh");
        Engine.Frame();
        Program.Type("join 0");
        try {
            FramesUntil(() => NetworkSystem.Players.ContainsKey(Network.player));
            PlayerMove player = NetworkSystem.Players[Network.player].GetComponent<PlayerMove>();
            player.m_destination = player.m_room.m_neighbours[0];
            player.m_destination.SetContent("Empty");
            // MoveToDestination and then RefreshPlayer, both for the same destination and hp,
            // after which the state must reach Choice.
            network.MoveToDestination(Network.player);
            network.RefreshPlayer(Network.player, player.m_destination.m_id, player.m_hp);
            // FramesUntil never fails by itself, hence the assertion after it.
            FramesUntil(() => GameSystem.State == GameState.Choice);
            Assert.Equal(GameState.Choice, GameSystem.State);
        } finally {
            Network.Disconnect(200);
        }
    }
}
