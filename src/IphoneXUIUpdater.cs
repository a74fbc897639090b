/*
 * Holds serialized per-orientation Setting entries, each a set of RectTransforms with layout
 * adjustments. Calling init records each transform's local position. Calling apply then adds the
 * offset to those recorded positions and overwrites scale, offsetMin, grid cell size and layout
 * padding. A zero vector, or padding with all four sides zero, leaves that property untouched.
 * Either resetPosition or apply must come after init, because both read initialPositions.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IphoneXUIUpdater : MonoBehaviour
{
    [SerializeField]
    private Setting[] settings;
    private bool inited = false;

    [Serializable]
    public class Setting
    {
        public ScreenOrientation ViewType;
        public Vector2 anchoredPositionOffset;
        public Vector3 scale;
        public Vector2 deltaSize;
        public Vector2 cellSize;
        public RectOffset padding;
        public RectTransform[] transforms;
        Vector2[] initialPositions;


        public void init()
        {
            // Null transforms are skipped, so their slots keep a zero position.
            initialPositions = new Vector2[transforms.Length];
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i] != null)
                    initialPositions[i] = transforms[i].localPosition;
            }
        }

        public void resetPosition()
        {
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i] != null)
                    transforms[i].localPosition = initialPositions[i];
            }
        }
        public void apply()
        {
            for (int i = 0; i < transforms.Length; i++)
            {

                // The offset is added to the recorded start position, not the current one, so
                // calling apply repeatedly does not accumulate movement.
                if (anchoredPositionOffset != Vector2.zero && transforms[i] != null)
                    transforms[i].localPosition = initialPositions[i] + anchoredPositionOffset;
                if (scale != Vector3.zero && transforms[i] != null)
                    transforms[i].localScale = scale;
                // deltaSize is written to offsetMin, which moves the lower-left corner rather than
                // setting the size.
                if (deltaSize != Vector2.zero && transforms[i] != null)
                    transforms[i].offsetMin = deltaSize;
                if (cellSize != Vector2.zero && transforms[i] != null)
                {
                    GridLayoutGroup glg = transforms[i].GetComponent<GridLayoutGroup>();
                    if (glg != null)
                        glg.cellSize = cellSize;
                }
                if (padding.bottom != 0 || padding.top != 0 || padding.left != 0 || padding.right != 0)
                {
                    if (transforms[i] != null)
                    {
                        LayoutGroup lg = transforms[i].GetComponent<LayoutGroup>();
                        if (lg != null)
                        {
                            lg.padding = padding;
                        }
                    }
                }
            }
        }

    }
}
