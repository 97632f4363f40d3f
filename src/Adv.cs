/// <summary>
/// Holds an ad setup with private setters: a listener object name, the names of its show and ready
/// callback methods, and an IAdv controller; AdvBuilder converts into it implicitly.
/// </summary>
public class Adv
{
    public Adv(string listenerName, string showAdListinerMethod, string readyAdListinerMethod, IAdv controller)
    {
        ListenerName = listenerName;
        ShowAdListinerMethod = showAdListinerMethod;
        ReadyAdListinerMethod = readyAdListinerMethod;
        AdvController = controller;
    }

    public string ListenerName { get; private set; }
    public string ShowAdListinerMethod { get; private set; }
    public string ReadyAdListinerMethod { get; private set; }
    public IAdv AdvController { get; private set; }
}
