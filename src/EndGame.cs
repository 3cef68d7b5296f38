/// <summary>
/// Four named outcomes that can end a game.
/// </summary>
public enum EndGame {
    TimerEnd,
    EvilGuardianWin,
    EvilGuardianLose,
    GoodGuardianWin
}
