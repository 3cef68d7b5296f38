/// <summary>
/// Kind of room; Program builds room 4 as the only Exit.
/// </summary>
public enum RoomType {
    Room,
    Exit
}
