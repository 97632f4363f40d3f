using UnityEngine;

using Assets.Base.Scripts.Model;
using Assets.Game.Scripts.Model.Library;
using Assets.Base.Scripts.View.Service;
using DG.Tweening;
using Assets.Game.Scripts.Model.Drops;
using Assets.Game.Scripts.View;
using Assets.Game.Scripts.View.Map;
using Assets.Game.Scripts.Model;
using Assets.Game.Scripts.Controller.Messages;
using Assets.Base.Scripts.Controller.Messages;
using Assets.Game.Scripts.Controller.Map;

public class BaseWindowController : MonoBehaviour
{
    [SerializeField]
    private UILabel titleText;
    [SerializeField]
    private UISprite titleBackground;

    void Start()
    {
        // Widens the title background to the title text plus 60 pixels of padding, e.g. text 200
        // wide gives a 260 background.
        this.titleBackground.width = this.titleText.width + 60;
    }

    private void Update()
    {
    }
}
