/// <summary>
/// Phases of a game; RoomLayout lets the local client pick a room only during Choice.
/// </summary>
public enum GameState {
    None,
    Init,
    Choice,
    Waiting,
    Movement,
    GameOver
}
