/*
 * One table row whose visible content lives in a child container that can sit offset from the
 * row's slot. TableController reads and writes its world position to freeze content during a
 * reorder, then uses the zero-position methods to slide it home. An animated row leaves its score
 * text untouched when initialized.
 */
using UnityEngine;
using UnityEngine.UI;

public class TableRowController : MonoBehaviour {

    [SerializeField]
    private Text nameField;
    [SerializeField]
    private Text scoreField;
    [SerializeField]
    private RectTransform contentContainer;

    public void initialize(string name, int score, bool animated = false) {
        nameField.text = name;
        if (!animated) scoreField.text = score.ToString();
    }

    public void clear() {
        nameField.text = string.Empty;
        scoreField.text = string.Empty;
    }

    public void setContentPosition(Vector3 position) {
        contentContainer.position = position;
    }

    public Vector3 getContentPosition() {
        return contentContainer.position;
    }


    public void moveToZeroPosition(float speedFactor) {
        if (contentContainer.localPosition.y != 0) {
            // The content moves toward local y 0 at 300 units per second times speedFactor. At 60
            // fps with factor 1 a step is 5, so an offset of 3 snaps to zero. Snapping also zeroes
            // x and z.
            float shift = 300f * Time.deltaTime * speedFactor;
            if (Mathf.Abs(contentContainer.localPosition.y) < shift) {
                contentContainer.localPosition = Vector3.zero;
            } else {
                contentContainer.localPosition += new Vector3(0, shift * Mathf.Sign(contentContainer.localPosition.y) * (-1), 0f);
            }
        }
    }

    public bool isZeroPosition() {
        return contentContainer.localPosition.y == 0;
    }

    public bool isUnder(float y) {
        float rectY = (transform as RectTransform).rect.y;
        // rect.y is the bottom edge relative to the pivot. For a 35-high row with a centred pivot
        // it is -17.5, so the test holds once the content is no more than 26.25 above y.
        return getContentPosition().y + rectY * 1.5f <= y;
    }

}
