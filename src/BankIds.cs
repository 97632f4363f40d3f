/// <summary>
/// Bank library ids of the packs that have their own icon (ico_bank_02 to 06); pack 1 keeps the
/// prefab's icon.
/// </summary>
public enum BankIds
{
    good = 2,
    better,
    best,
    premium,
    cheat
}
