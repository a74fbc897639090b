/*
 * Stacks the active children top to bottom, sets this object's height to their total, then asks
 * the nearest ancestor of the same type to do the same. A height change therefore ripples up
 * through nested layouts. It runs once at Start, and other code calls Recalculate after showing or
 * hiding children.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class CustomLayoutImproved : MonoBehaviour
{
    private RectTransform me;
   
    void Awake()
    {
        me = transform as RectTransform;
    }
 
    void Start()
    {
        Recalculate();
    }
 
    public void Recalculate()
    {
        int index = 0;
        float yShift = 0;
        foreach(RectTransform r in transform)
        {
            if(r.gameObject.activeInHierarchy)
            {
                r.anchoredPosition = new Vector2(0, -yShift);
                // Each active child sits at minus the summed heights of the active children before
                // it. For heights 40, 60 (inactive) and 30, the positions are 0 and -40 and the
                // total is 70.
                yShift += r.sizeDelta.y;
                index++;
            }

            // With no children the loop body never runs, so this object's height is left
            // unchanged.
            Vector2 s = me.sizeDelta;
            s.y = yShift;
            me.sizeDelta = s;
        }

        CustomLayoutImproved p = transform.parent.GetComponentInParent<CustomLayoutImproved>();
        if (p != null)
        {
            p.Recalculate();
        }
    }
}
