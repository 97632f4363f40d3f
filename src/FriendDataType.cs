/// <summary>
/// Which friends list a friends window shows: none yet, friends in the game, or all friends.
/// </summary>
public enum FriendDataType
{
    NULL,
    IN,
    ALL
}
