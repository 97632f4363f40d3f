namespace OkSdk.Authorization
{
    /// <summary>
    /// Sent to the Java side by name (Api.Initialize).
    /// </summary>
    public enum OkAuthType
    {
        ANY,
        TRAFFIC
    }
}
