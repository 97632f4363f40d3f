/// <summary>
/// An ad network as AdvertisementManager drives it.
/// </summary>
public interface IAdv
{
    void ShowAd(AdvTypes advType);
    bool CheckReadyFlag();
    bool CheckReadyFlagByFormat(AdvTypes advType);
}
