/// <summary>
/// One bank pack as the bank window shows it: store id, store price, amount and library id.
/// </summary>
public class WindowBankItem
{
    public string identifier;
    public string price;
    public int amount;
    public int libID;
}
