/*
 * Runs three game processes through Copy, a host named Guard and two clients, and plays a whole
 * game by typed commands and waits on printed lines. Join connects everyone, Move picks a room and
 * presses go, and Dispose ends every Copy, including when Join stopped part way.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;

public class MultiplayerTests : IDisposable {
    Copy[] _copies;

    /// <summary>
    /// Ann joins, leaves and waits for the host's "Player removed" before both clients join, so a
    /// rejoin is covered; every copy must then print "Map shown".
    /// </summary>
    void Join() {
        Copy guardian = new Copy("name Guard", "create");
        _copies = new[] { guardian, new Copy("name Ann"), new Copy("name Ben") };
        guardian.WaitFor("Status: Status: Connected as Server");
        _copies[1].Type("refresh", "join 0");
        _copies[1].WaitFor("Status: Status: Connected as Client");
        _copies[1].Type("disconnect");
        guardian.WaitFor("Player removed");
        foreach (Copy survivor in _copies.Skip(1)) {
            survivor.Type("refresh", "join 0");
            survivor.WaitFor("Status: Status: Connected as Client");
        }
        foreach (Copy copy in _copies) {
            copy.WaitFor("Map shown");
        }
    }

    /// <summary>
    /// Moves run one after another: pick the room, wait for go to be enabled, then go.
    /// </summary>
    void Move(params (Copy, int)[] p_moves) {
        foreach ((Copy survivor, int room) in p_moves) {
            survivor.Type("room " + room);
            survivor.WaitFor("go enabled");
            survivor.Type("go");
        }
    }

    // Ann joins twice, a third is refused, both move (hp agree everywhere), Ann exits, Ben leaves.
    [Fact]
    public void ThreeCopiesPlayAGameToItsEnd() {
        Join();
        using Copy extra = new Copy("name Cy", "refresh", "join 0");
        extra.WaitFor("Status: Status: Connecting");
        extra.WaitFor("Status: Status: Disconnected");
        // Decides which guardian end screen is awaited at the end.
        bool good = _copies[0].WaitFor("Objective: ") == "Objective: Help them";
        Move((_copies[1], 1), (_copies[2], 5));
        foreach ((string icon, int room, Copy survivor) in new[] { ("Icon: (1, 0, 0) ", 1, _copies[1]), ("Icon: (0, 1, 0) ", 5, _copies[2]) }) {
            survivor.WaitFor("go shown");
            // "half" if the host printed a Trap line ending in that room, else "alive"; for
            // example a trap in room 1 gives "Icon: (1, 0, 0) half".
            string expected = icon + (_copies[0].Last(l => l.StartsWith("Trap") && l.EndsWith("Room " + room)) != null ? "half" : "alive");
            foreach (Copy copy in _copies) {
                // Polls each copy up to 100 times at 50 ms, then asserts so a mismatch shows both
                // values.
                for (int i = 0; i < 100 && copy.Last(l => l.StartsWith(icon)) != expected; i++) {
                    Thread.Sleep(50);
                }
                Assert.Equal(expected, copy.Last(l => l.StartsWith(icon)));
            }
        }
        Move((_copies[1], 4));
        _copies[1].WaitFor("go hidden");
        // After Ann's last move, Ben leaving ends the game: the host's screen follows good, and
        // Ann's is the survival win.
        _copies[2].Type("disconnect");
        _copies[0].WaitFor(good ? "Guardian win screen shown" : "Guardian lose screen shown");
        _copies[1].WaitFor("Survival win screen shown");
    }

    public void Dispose() {
        // _copies is null when Join failed before assigning it.
        foreach (Copy copy in _copies ?? new Copy[0]) {
            copy.Dispose();
        }
    }
}
