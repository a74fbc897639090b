/*
 * Plays a one-shot explosion animation on a bot. Activate parents the given transform under the
 * animated first child, picks a side from its x position and fires the animation. Update then
 * counts down two seconds: after 0.4 seconds the transform goes back to its old parent, and at
 * zero the controller marks itself free and disables itself.
 */
using UnityEngine;

public class ExplosionAnimationController : MonoBehaviour
{
    public bool isBusy { get; private set; }

    private Animator anim;
    private Transform pivot;
    private float timer;
    private Transform botT;
    private Transform oldBotParentT;

    private void Awake()
    {
        pivot = transform.GetChild(0);
        anim = pivot.GetComponent<Animator>();
        enabled = false;
    }

    public void Activate(Transform t)
    {
        botT = t;
        oldBotParentT = botT.parent;
        transform.position = t.position;       
        t.SetParent(pivot);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        // Side is 0 for a transform left of x = 0, otherwise 1.
        anim.SetInteger("side", t.position.x < 0 ? 0 : 1);
        anim.SetTrigger("go");
        enabled = true;
        timer = 2;
        isBusy = true;
    }

    private void Update()
    {
        timer -= Time.deltaTime;
        if(timer < 1.6f && botT != null)
        {
            botT.SetParent(oldBotParentT);
            botT = null;
        }
        else if(timer < 0)
        {
            isBusy = false;
            enabled = false;
        }
    }
}
