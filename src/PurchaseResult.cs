/// <summary>
/// The outcome of a store purchase that IAPManager reports.
/// </summary>
public enum PurchaseResult
{
    success,
    cancel,
    failure
}
