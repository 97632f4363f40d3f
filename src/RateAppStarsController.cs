/*
 * Turns star presses into a mark and a timed fill animation. A press hides every gold star and
 * reads the mark from the pressed object's name. StartAnimation then lights one star per 0.2
 * second step. It raises a start event on every step, and for a mark of 5 it raises a finish event
 * once all five stars are lit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RateAppStarsController : MonoBehaviour
{
    public Action onStartFiveStarsAnimation;

    public Action onFinishFiveStarsAnimation;

    public Action onStartLessFiveStarsAnimation;

    /// <summary>
    /// Set from the pressed star's name; stays 0 until a star is pressed.
    /// </summary>
    public int MarkValue{get; private set;}

    private const float DILAY_TIME = 0.2f;

    /// <summary>
    /// Each star must have an empty_star child holding a gold_star child with a TweenAlpha, as the
    /// lookups below require.
    /// </summary>
    [SerializeField]
    private List<GameObject> stars;

    private void Start()
    {
        foreach(GameObject star in stars)
        {
            UIEventListener.Get(star).onPress += OnStarClick;
        }
    }

    private void OnStarClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            for (var i = 0; i < stars.Count; i++)
            {
                stars[i].transform.Find("empty_star").Find("gold_star").gameObject.SetActive(false);
                stars[i].transform.Find("empty_star").Find("gold_star").GetComponent<TweenAlpha>().enabled = false;
            }

            // Convert.ToInt32 throws FormatException if the pressed object's name is not a number.
            MarkValue = Convert.ToInt32(btn.name);
            StartAnimation();
        }
    }

    /// <summary>
    /// Recursive through delayed Invoke, where star counts the stars already lit. For a mark of 3,
    /// the calls with star 0, 1 and 2 light three stars, and the call with star 3 only fires the
    /// start event again. A mark of 5 ends at star 5 with the finish event.
    /// </summary>
    private void StartAnimation(int star = 0)
    {
        if (MarkValue == 5)
        {
            onStartFiveStarsAnimation();
        } else
        {
            onStartLessFiveStarsAnimation();
        }

        if (star < MarkValue)
        {           
            stars[star].transform.Find("empty_star").Find("gold_star").gameObject.SetActive(true);

            var star_anim = stars[star].transform.Find("empty_star").Find("gold_star").GetComponent<TweenAlpha>();
            star_anim.enabled = true;
            // ResetToBeginning after enabling makes each gold star fade in from the tween's start.
            star_anim.ResetToBeginning();

            // Incremented before the lambda is built, so the next call receives the following
            // index.
            star++;
            
            this.Invoke(DILAY_TIME, () => { StartAnimation(star);});
        } else if (MarkValue == 5)
        {
            onFinishFiveStarsAnimation();
        }
    }
}
