/*
 * Stacks the active children of this RectTransform top to bottom as 35-high rows with a 2-unit
 * gap, and resizes its own height to fit them.
 */
using UnityEngine;

public class CustomLayout : MonoBehaviour {

    private RectTransform me;

    void Awake() {
        me = transform as RectTransform;
    }

    public void Recalculate() {
        int childs = 0;
        foreach (RectTransform rect in transform) {
            if (rect.gameObject.activeInHierarchy) {
                Vector2 size = rect.sizeDelta;
                size.y = 35f;
                rect.sizeDelta = size;

                Vector2 mySize = me.sizeDelta;
                // After the last of n active children the height is (n+1)*35 + (n-1)*2, one row
                // more than the rows use; three rows give 144. With no active children the height
                // is unchanged.
                mySize.y = (childs + 2) * 35f + childs * 2f;
                me.sizeDelta = mySize;

                rect.anchoredPosition = new Vector2(0f, (-(35f * childs + childs * 2)));

                childs++;
            }
            
        }
    }

}
