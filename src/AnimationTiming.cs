/*
 * Restarts the attached Animation each time it stops, after waiting `time` seconds, and checks
 * again once per frame from the moment the component is enabled.
 */
using System.Collections;
using UnityEngine;

public class AnimationTiming : MonoBehaviour
{
    public float time;

    private Animation anim { get { return GetComponent<Animation>(); } }

    private void OnEnable()
    {
        StartCoroutine(Timer());
    }

    IEnumerator Timer()
    {
        var timing = new WaitForSeconds(time);
        while (true)
        {
            if (!anim.isPlaying)
            {
                yield return timing;
                anim.Play();
            }
              
            yield return null;
        }
    }
}
