/*
 * Deforms the mesh on this object by shifting the x coordinates of its first four vertices by skew
 * times skewPower while a play is running. Play starts either an Animator state through its "Init"
 * bool or, in Animation mode, a ping-pong position tween together with a legacy clip that animates
 * the skew field itself. Each frame, Update calls UpdateSkewState, which decides when to replay,
 * stop or finish, and then UpdateVerts, which rebuilds the vertices from origVerts. origVerts is
 * read again in OnEnable, and when needResetToStartVerts is set, OnDisable puts startVerts back on
 * the mesh.
 */
using UnityEngine;

public class Skew : MonoBehaviour {
    [System.Serializable]
    public class AnimatorSection
    {
        public AnimationClip animationClip;
        public bool Loop;

        public bool useLocalOffset;
        public float offsetFactor = 1f;
    }
    [System.Serializable]
    public class AnimationSection
    {
        public float duration=0.4f;
        public float accuracy = 20f;

        public AnimationCurve tweenPosCurve;
        public AnimationCurve effectCurve;

        public Vector3 toPositionOffset;
    }
    //Choose which Animation component(Animation or Animator) you want to use to make Skew Animation,if you choose Animator, 
    //   remember to set inspector value in "Animator Section",[Animation Clip ]1 ,if you choose Animation , just play it 
    //   with the parameters defined into the "Animation Section"
   public enum AnimationComponent { Animator,Animation}

    //Skew Animation Type.
    //if you choose Jelly ,then you need to set value for parameter "skew"
    //if you choose Bubble , it will auto play the animaion with the parameter defined into the "Animation Section".
    public enum AnimationType { Jelly, Bubble }


    public AnimationComponent playUse;

    public AnimationType type;

    public AnimatorSection animatorSection;
    public AnimationSection animationSection;

    [Range(-20f, 20f)]
    public float skew;

    //skewPower can modify skew factor.
    public float skewPower=0.01f;


   //if true , every time you disable object,will auto reset vertices point 
    public bool needResetToStartVerts = true;

    MeshFilter meshFilter;
    /// <summary>
    /// Jelly and Bubble always offset from these cached positions, so the deformation never builds
    /// up from one frame to the next.
    /// </summary>
    public Vector3[] origVerts;
    /// <summary>
    /// If this is empty when the component is enabled, it takes the same array as origVerts.
    /// </summary>
    public Vector3[] startVerts;
    Vector3[] newVerts;

    bool isPlaying;

    Animator animator;
    TweenPosition tweenPosition;
    /// <summary>
    /// Play sets this and Stop clears it in Animation mode. While it is set, UpdateSkewState may
    /// replay the clip; once it is cleared, the tween is left to finish and then the play ends.
    /// </summary>
    bool isAnimationSectionPlay;
    /// <summary>
    /// Seconds counted while a Bubble play runs; it goes back to zero only when that play finishes.
    /// </summary>
    float animDelay;



    void Awake()
    {
        // Runs before the mesh is cached. In Animator mode a missing Animator or clip disables the
        // component, and in Animation mode it makes sure an Animation component exists before
        // Start looks for one.
        AnimationComHandler(playUse);

        meshFilter = GetComponent<MeshFilter>();
        origVerts = meshFilter.mesh.vertices;
        newVerts = new Vector3[origVerts.Length];
    }

    void Start()
    {
        if (GetComponent<Animation>())
        {
            // The curve drives this component's skew field from effectCurve, so playing
            // "Bubble_touch" changes the deformation amount rather than a transform.
            AnimationClip bubbleClip = new AnimationClip();
            bubbleClip.legacy = true;
            bubbleClip.SetCurve("", typeof(Skew), "skew", animationSection.effectCurve);
            GetComponent<Animation>().AddClip(bubbleClip, "Bubble_touch");
        }
    }

    void OnEnable()
    {
        meshFilter = GetComponent<MeshFilter>();
        origVerts = meshFilter.mesh.vertices;
        if (startVerts == null || startVerts.Length==0)
            startVerts = origVerts;
        newVerts = new Vector3[origVerts.Length];
    }

    void OnDisable()
    {
        if (!needResetToStartVerts) return;
        if (startVerts != null && startVerts.Length > 0)
            this.meshFilter.mesh.vertices = startVerts;
        this.origVerts = startVerts;
    }

    void Update()
    {

        // The state is updated before the vertices, so a play that ends in this frame still gets
        // one last vertex rebuild.
        if (isPlaying)
        {
            UpdateSkewState(type);
            UpdateVerts(type);
        }

    }

    void LateUpdate()
    {
        // This multiplies instead of assigning, so any factor other than 1 compounds every frame:
        // with 1.01 the local position grows about 1% per frame, and the default of 1 leaves it
        // unchanged.
        if (animatorSection.useLocalOffset)
            gameObject.transform.localPosition *= animatorSection.offsetFactor;
    }

    /// <summary>
    /// Set the new rect's vertices tamplate , default it will use the old rect's vertices
    /// </summary>
    /// <param name="verts"></param>
    public void SetStartVerts(Vector3[] verts)
    {
        startVerts = verts;
    }

    /// <summary>
    /// Play any animation
    /// </summary>
    public void Play()
    {
        if (isPlaying)
            return;

        // Stop disables the component, so turning it back on here is what lets Update run again.
        if (playUse == AnimationComponent.Animator)
        { animator.SetBool("Init", true); this.enabled = true; }
        else if (playUse == AnimationComponent.Animation)
        {

            // The tween ping-pongs between the current local position and that position plus
            // toPositionOffset. AddTweenPosition decides whether these endpoints are actually
            // applied.
            Vector3 tweenPosTo = transform.localPosition + animationSection.toPositionOffset;
            AddTweenPosition(transform.localPosition, tweenPosTo, animationSection.duration, UITweener.Style.PingPong, animationSection.tweenPosCurve);

            isAnimationSectionPlay = true;
        }
            

        isPlaying = true;

    }

    /// <summary>
    /// Stop any animation
    /// </summary>
    public void Stop()
    {
        // In Animation mode Stop leaves isPlaying true, so the Bubble logic in UpdateSkewState can
        // let the tween come back and end the play itself.
        if (playUse == AnimationComponent.Animator)
        {
            this.isPlaying = false;

            animator.SetBool("Init", false);
            this.enabled = false;
        }
        else if (playUse == AnimationComponent.Animation)
        {
            isAnimationSectionPlay = false;
        }

    }

 
    public void Clear()
    {
        startVerts = null;
    }

    public void UpdateSkewState(AnimationType skewType)
    {

        if (skewType == AnimationType.Bubble)
        {
            if (isPlaying)
            {
                animDelay += Time.deltaTime;
            }

            if (isAnimationSectionPlay)
            {
                if (GetComponent<Animation>())
                {
                    // The clip is replayed only when the tween is near its start, the clip is not
                    // already running and more than one duration has passed. Example: an offset y
                    // of 2 and an accuracy of 20 put the threshold 0.1 above from.y.
                    if ((tweenPosition.value.y < tweenPosition.from.y + animationSection.toPositionOffset.y / animationSection.accuracy) 
                        && !GetComponent<Animation>()["Bubble_touch"].enabled && animDelay > animationSection.duration)
                    {
                        GetComponent<Animation>().Play("Bubble_touch");

                    }
                }

            }
            else
            {
                if (playUse == AnimationComponent.Animation)
                {
                    // After Stop, while the tween is still above the threshold, the clip is
                    // replayed once more than twice the duration has passed. When the tween drops
                    // back below it, the tween is disabled and the play ends with animDelay reset.
                    if (tweenPosition.value.y > tweenPosition.from.y + animationSection.toPositionOffset.y / animationSection.accuracy)
                    {
                        if (animDelay > animationSection.duration * 2)
                        {
                            GetComponent<Animation>().Play("Bubble_touch");
                        }                           
                    }
                    else
                    {
                        GetComponent<TweenPosition>().enabled = false;
                        isPlaying = false;
                        animDelay = 0f;
                    }
                       
                }


            }

        }
        else if (skewType == AnimationType.Jelly && playUse == AnimationComponent.Animator)
        {
            // A non-looping Jelly play stops once the layer 0 state named after the clip reaches a
            // normalizedTime of 1 while "Init" is still true.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(this.animatorSection.animationClip.name))
            {
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f && animator.GetBool("Init") && !this.animatorSection.Loop)
                {
                    Stop();
                }
            }
        }
           
    }

    void UpdateVerts(AnimationType animType)
    {

        if (animType == AnimationType.Bubble)
            Bubble();
        else if (animType == AnimationType.Jelly)
            Jelly();
    }

    void Jelly()
    {
        // Vertices 0 and 1 move left and 2 and 3 move right by the same amount, which shears the
        // quad. With skew 10 and skewPower 0.01 each vertex moves 0.1 units. The mesh needs at
        // least four vertices.
        newVerts[0] = origVerts[0] + new Vector3(-skew * skewPower, 0, 0);
        newVerts[1] = origVerts[1] + new Vector3(-skew * skewPower, 0, 0);
        newVerts[2] = origVerts[2] + new Vector3(skew * skewPower, 0, 0);
        newVerts[3] = origVerts[3] + new Vector3(skew * skewPower, 0, 0);
        meshFilter.mesh.vertices = newVerts;
    }

    void Bubble()
    {
        // Unlike Jelly, vertices 0 and 2 shift by minus the amount and 1 and 3 by plus it.
        newVerts[0] = origVerts[0] - new Vector3(skew * skewPower, 0, 0);
        newVerts[1] = origVerts[1] + new Vector3(skew * skewPower, 0, 0);
        newVerts[2] = origVerts[2] - new Vector3(skew * skewPower, 0, 0);
        newVerts[3] = origVerts[3] + new Vector3(skew * skewPower, 0, 0);
        meshFilter.mesh.vertices = newVerts;
    }


    void AnimationComHandler(AnimationComponent animComType)
    {
        if (animComType == AnimationComponent.Animator)
        {
            // Without an Animator or a clip, the component disables itself and animator stays
            // unset.
            if (!GetComponent<Animator>())
            {
                Debug.LogError("Please first add Animator Component and set Animator Runtime Controller");
                enabled = false;
            }
            else if (!animatorSection.animationClip)
            {
                Debug.LogError("Please set inspector value for Animation Clip in 'Animator Section' ");
                enabled = false;
            }
            else
                animator = GetComponent<Animator>();

        }
        else if (animComType == AnimationComponent.Animation)
        {
            if (!gameObject.GetComponent<Animation>())
            {
                gameObject.AddComponent<Animation>();
            }
        }
    }

    void AddTweenPosition(Vector3 from, Vector3 to, float duration, UITweener.Style style, AnimationCurve animCurve)
    {
        // Endpoints, duration, style and curve are set only when the tween is first created. Later
        // calls reuse the existing TweenPosition and just enable it again, so the from and to
        // passed then are not applied.
        if (!GetComponent<TweenPosition>())
        {
            tweenPosition = gameObject.AddComponent<TweenPosition>();
            tweenPosition.from = from;
            tweenPosition.to = to;
            tweenPosition.duration = duration;
            tweenPosition.style = style;
            tweenPosition.animationCurve = animCurve;
        }
        else
        {
            tweenPosition = GetComponent<TweenPosition>();
            tweenPosition.enabled = true;
        }
    }
}
