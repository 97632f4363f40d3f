/// <summary>
/// Saved in the user data by number, so the order stays.
/// </summary>
public enum SpecialOfferState
{
    show,
    hide,
    hideAfterAccept,
    hideAfterCancel
}
