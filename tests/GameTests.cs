using System;
using System.Threading;
using UnityEngine;
using Xunit;

// The copies of the game share the port 25000 and the master server: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
    static NetworkSystem Load() {
        Engine.Load(Program.Build);
        Engine.Frame();
        return UnityEngine.Object.FindObjectsOfType<NetworkSystem>()[0];
    }

    static void FramesUntil(Func<bool> p_done) {
        for (int i = 0; i < 300 && !p_done(); i++) {
            Engine.Frame();
            Thread.Sleep(20);
        }
    }

    [Fact]
    public void AnEmptyNameKeepsTheNameScreenAndANameOpensTheConnectMenu() {
        NetworkSystem network = Load();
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
        network.m_playerCountNeed = 1;
        Program.Type("name Guard");
        Program.Type("create");
        try {
            Engine.Frame();
            Assert.Equal(GameState.Choice, GameSystem.State);
            Assert.All(GameSystem.AllRooms(), r => Assert.Equal(r.m_type, r.m_typeSelected.m_type));
            Assert.All(GameSystem.AllRooms(), r => Assert.Contains(r.m_typeSelected, GameSystem.AllRoomsContent));
        } finally {
            Network.Disconnect(200);
        }
    }
}
