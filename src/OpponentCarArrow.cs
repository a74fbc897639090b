/*
 * Shows an on-screen arrow at the top or bottom edge pointing at an opponent car that is ahead of
 * or behind the camera, with its distance to the player. A single scene instance stores itself in
 * Awake and stays hidden until both SetCamera and SetTarget have supplied transforms, in either
 * order. Each LateUpdate compares the target's z with the camera's z against two borders, shows
 * the matching arrow and maps the target's world x linearly onto that arrow's anchored x. If
 * either transform becomes null, the object deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpponentCarArrow : MonoBehaviour
{
    private static OpponentCarArrow instance;

    private Transform target;

    private Transform cameraT;
    [SerializeField] private RectTransform topArrow;
    [SerializeField] private RectTransform bottomArrow;
    [SerializeField] private float bottomBorder;
    [SerializeField] private float topBorder;
    [SerializeField] private Text distanceTopField;
    [SerializeField] private Text distanceBottomField;
    [SerializeField] private CanvasGroup topArrowGroup;
    [SerializeField] private CanvasGroup bottomArrowGroup;

    [SerializeField] private Vector2 bottomWorldBorders;
    [SerializeField] private Vector2 topWorldBorders;
    [SerializeField] private Vector2 bottomScreenBorders;
    [SerializeField] private Vector2 topScreenBorders;

    void Awake()
    {
        // SetCamera and SetTarget dereference this static, so Awake must have run before either is
        // called.
        instance = this;
        gameObject.SetActive(false);
        topArrowGroup.alpha = bottomArrowGroup.alpha = 0;
    }

    /// <summary>
    /// Whichever of the two setters is called second activates the object, because only then are
    /// both transforms known.
    /// </summary>
    public static void SetCamera(Transform cam)
    {
        instance.cameraT = cam;
        if (instance.target != null)
        {
            instance.gameObject.SetActive(true);
        }
    }

    public static void SetTarget(Transform target)
    {
        instance.target = target;
        if (instance.cameraT != null)
        {
            instance.gameObject.SetActive(true);
        }
    }

    private void LateUpdate()
    {
        if (target != null && cameraT != null)
        {
            var camPos = cameraT.position;
            var targetPos = target.position;
            // The z tests use the camera, but the distance text uses the player car. With
            // non-negative borders the two arrows cannot show at once, and a target between the
            // borders shows neither.
            if (targetPos.z < camPos.z - bottomBorder)
            {
                bottomArrowGroup.alpha = 1;
                var anchoredPos = bottomArrow.anchoredPosition;
                // Linear map from world x to screen x. With world borders (-5, 5), screen borders
                // (-200, 200) and target x 2.5: -200 + 7.5 * 400 / 10 = 100. Nothing clamps the
                // result, so an x outside the world range lands outside the screen range.
                var screenX = bottomScreenBorders.x + (targetPos.x - bottomWorldBorders.x) *
                              (bottomScreenBorders.y - bottomScreenBorders.x) /
                              (bottomWorldBorders.y - bottomWorldBorders.x);
                anchoredPos.x = screenX;
                bottomArrow.anchoredPosition = anchoredPos;
            }
            else
            {
                bottomArrowGroup.alpha = 0;
            }

            if (targetPos.z > camPos.z + topBorder)
            {
                topArrowGroup.alpha = 1;
                var anchoredPos = topArrow.anchoredPosition;
                var screenX = topScreenBorders.x + (targetPos.x - topWorldBorders.x) *
                              (topScreenBorders.y - topScreenBorders.x) /
                              (topWorldBorders.y - topWorldBorders.x);
                anchoredPos.x = screenX;
                topArrow.anchoredPosition = anchoredPos;
            }
            else
            {
                topArrowGroup.alpha = 0;
            }

            // Absolute z gap to the player car, truncated to whole units. Both labels get the same
            // text because only one arrow is visible at a time.
            var distance = (int) Mathf.Abs(targetPos.z - CarController.Player.transform.position.z);
            distanceBottomField.text = distanceTopField.text = PrecashedStrings.getIntString(distance);
        }
        else
        {
            // Once inactive, LateUpdate stops running until SetCamera or SetTarget activates the
            // object again.
            gameObject.SetActive(false);
        }
    }
}
