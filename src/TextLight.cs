/*
 * Every frame, in edit mode too, moves this RectTransform onto target's world position and sets
 * its size to target's size multiplied component-wise by scale.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class TextLight : MonoBehaviour
{
    [SerializeField]
    private RectTransform target;
    private RectTransform me;
    [SerializeField]
    private Vector2 scale = Vector2.one;
   
    void Update()
    {
        if (target == null) return;
        if (me == null) me = transform as RectTransform;
        me.position = target.position;
        Vector2 s = target.sizeDelta;
        // A scale of (1.2, 1) turns a 100×40 target into 120×40.
        s.Scale(scale);
        me.sizeDelta = s;
    }
}
