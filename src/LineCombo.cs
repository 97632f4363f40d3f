/// <summary>
/// Bundles a cell with two flags, vertical and full, for one queued line blast.
/// </summary>
public class LineCombo
{
	public CellData cell;
	public bool isVertical;
	public bool isFull;

	public LineCombo(CellData cell, bool isVertical, bool isFull)
	{
		this.cell = cell;
		this.isVertical = isVertical;
		this.isFull = isFull;
	}
}
