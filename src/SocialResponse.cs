/// <summary>
/// The outcome of a request, invite or notification sent to one friend.
/// </summary>
public class SocialResponse
{
    public string friendId;
    public SocialResponseState state;
}

public enum SocialResponseState
{
    Success,
    Fail,
    Cancel
}
