/*
 * On each enable, copies the configured offset into the Animator's Offset float parameter, if this
 * object has an Animator.
 */
using UnityEngine;

public class SetPrlAnimationOffset : MonoBehaviour {
    [SerializeField]
    private float offset;

    void OnEnable() {
        var animator = GetComponent<Animator>();
        if (animator != null) {
            animator.SetFloat("Offset", offset);
        }
    }
}
