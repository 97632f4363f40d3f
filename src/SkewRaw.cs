/*
 * Shears the first four vertices of the object's mesh every frame by skew/100 along x, always
 * starting from the vertices cached in Awake, so a skew of 20 moves them 0.2 units. Pressing P
 * sets the Animator's "Init" bool.
 */
using UnityEngine;
 
[RequireComponent(typeof(Animator))]
public class SkewRaw : MonoBehaviour
{
    [Range(-20f,20f)]
    public float skew;
 
    MeshFilter meshFilter;
    Vector3[] origVerts;
    Vector3[] newVerts;
 
    Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
        meshFilter = GetComponent<MeshFilter>();
        origVerts = meshFilter.mesh.vertices;
        newVerts = new Vector3[origVerts.Length];
    }

    void Start()
    {
    }

    void Update()
    {

        if (Input.GetKeyDown(KeyCode.P))
            Play();

        newVerts[0] = origVerts[0] + new Vector3(-skew / 100f, 0, 0);
        newVerts[1] = origVerts[1] + new Vector3(-skew / 100f, 0, 0);
        newVerts[2] = origVerts[2] + new Vector3(skew / 100f, 0, 0);
        newVerts[3] = origVerts[3] + new Vector3(skew / 100f, 0, 0);
        meshFilter.mesh.vertices = newVerts;

        if (animator.GetCurrentAnimatorStateInfo(0).IsName("IdleGem"))
        {
            // Clearing "Init" once "IdleGem" passes 99% of its time means each press of P plays
            // that state only once.
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.99f && animator.GetBool("Init") == true)
            {
                animator.SetBool("Init", false);
            }
        }


    }

    public void Play()
    {
        animator.SetBool("Init", true);
    }
}
