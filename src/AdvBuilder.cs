/// <summary>
/// Collects ad settings through chained setters that each return the builder, then becomes an Adv
/// when assigned to an Adv variable; any setting never given stays null in the result.
/// </summary>
public class AdvBuilder
{
    private string _listenerName;
    private string _showAdListinerMethod;
    private string _readyAdListinerMethod;
    private IAdv _advController;

    public AdvBuilder()
    {
    }

    public AdvBuilder SetListeners(string listenerObjectName, string showListinerMethod, string readyListinerMethod)
    {
        _listenerName = listenerObjectName;
        _showAdListinerMethod = showListinerMethod;
        _readyAdListinerMethod = readyListinerMethod;
        return this;
    }

    /// <summary>
    /// Overwrites only the ready method name, so calling it after SetListeners replaces the value
    /// SetListeners set.
    /// </summary>
    public AdvBuilder SetReadyAdListener(string methodName)
    {
        _readyAdListinerMethod = methodName;
        return this;
    }

    public AdvBuilder WithContoller(IAdv controller)
    {
        _advController = controller;
        return this;
    }

    public static implicit operator Adv(AdvBuilder advBuilder)
    {
        return new Adv(advBuilder._listenerName, advBuilder._showAdListinerMethod, advBuilder._readyAdListinerMethod, advBuilder._advController);
    }
}
