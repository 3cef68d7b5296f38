using System;
using System.Linq;
using System.Threading;
using Xunit;

public class MultiplayerTests : IDisposable {
    Copy[] _copies;

    void Join() {
        Copy guardian = new Copy("name Guard", "create");
        _copies = new[] { guardian, new Copy("name Ann"), new Copy("name Ben") };
        guardian.WaitFor("Status: Status: Connected as Server");
        foreach (Copy survivor in _copies.Skip(1)) {
            survivor.Type("refresh");
            survivor.WaitFor("Host 0: Guard");
            survivor.Type("join 0");
            survivor.WaitFor("Status: Status: Connected as Client");
        }
        foreach (Copy copy in _copies) {
            copy.WaitFor("Map shown");
        }
    }

    void Move(int p_annRoom, int p_benRoom) {
        foreach ((Copy survivor, int room) in new[] { (_copies[1], p_annRoom), (_copies[2], p_benRoom) }) {
            survivor.Type("room " + room);
            survivor.WaitFor("go enabled");
            survivor.Type("go");
        }
    }

    // The guardian hosts, the survivors join, move once (their hp agree on every copy) and reach the exit.
    [Fact]
    public void ThreeCopiesPlayAGameToItsEnd() {
        Join();
        bool good = _copies[0].WaitFor("Objective: ") == "Objective: Help them";
        Move(1, 5);
        foreach ((string icon, int room, Copy survivor) in new[] { ("Icon: (1, 0, 0) ", 1, _copies[1]), ("Icon: (0, 1, 0) ", 5, _copies[2]) }) {
            survivor.WaitFor("go shown");
            string expected = icon + (_copies[0].Last(l => l.StartsWith("Trap") && l.EndsWith("Room " + room)) != null ? "half" : "alive");
            foreach (Copy copy in _copies) {
                for (int i = 0; i < 100 && copy.Last(l => l.StartsWith(icon)) != expected; i++) {
                    Thread.Sleep(50);
                }
                Assert.Equal(expected, copy.Last(l => l.StartsWith(icon)));
            }
        }
        Move(4, 4);
        _copies[0].WaitFor(good ? "Guardian win screen shown" : "Guardian lose screen shown");
        _copies[1].WaitFor("Survival win screen shown");
        _copies[2].WaitFor("Survival win screen shown");
    }

    public void Dispose() {
        foreach (Copy copy in _copies ?? new Copy[0]) {
            copy.Dispose();
        }
    }
}
