namespace OkSdk.Authorization
{
    /// <summary>
    /// The OK auth type that Api.Initialize sends to the Java side by name.
    /// </summary>
    public enum OkAuthType
    {
    }
}
