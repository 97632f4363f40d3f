/// <summary>
/// A mechanic that stands on a cell (CellData.mechanics): ivy, mouse, good and bad mechanics.
/// </summary>
public interface IMechanics
{
}
