/*
 * Floating score number: it shows a value with ImageDigit, tweens up 30 units from where it is
 * placed and destroys itself when the tween ends.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZalmeNex;
using TALTETRA;

public class ScorePopup : MonoBehaviour
{
    [SerializeField]
    private TweenPosition tweenPosition;

    [SerializeField]
    private ImageDigit imageDigit;

    private void Awake()
    {
        // The tween reports its end by calling "OnTweenEnd" by name on its own GameObject, which
        // destroys the popup.
        tweenPosition.eventReceiver = tweenPosition.gameObject;
        tweenPosition.callWhenFinished = "OnTweenEnd";
    }

    private void Start()
    {
    }

    public void Load(int score)
    {
        imageDigit.Load(score, true);
    }

    public void SetPosition(Vector3 position)
    {
        transform.localPosition = position;
        tweenPosition.from = position;
        // The tween runs from the placed position to 30 units above it, so SetPosition must come
        // before the tween plays.
        tweenPosition.to = position + new Vector3(0, 30f, 0);
    }

    public void OnTweenEnd()
    {
        Destroy(this.gameObject);
    }
}
