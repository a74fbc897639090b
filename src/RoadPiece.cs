/*
 * A reusable road segment whose start and finish child transforms let pieces be chained end to
 * end. SetActivePiece marks it busy or free and toggles its renderers, PlaceTo puts its start
 * child onto a given world point, and Show changes only visibility.
 */
using UnityEngine;

public class RoadPiece : MonoBehaviour
{
    public bool IsBusy { get; set; }

    private Transform startPoint;
    private Transform finishPoint;
    private Renderer[] childRenderers;
    private bool _showing = true;

    private void Awake()
    {
        childRenderers = GetComponentsInChildren<Renderer>(true);
        startPoint = transform.Find("start");
        finishPoint = transform.Find("finish");
        Transform propse = transform.Find("Propse");

        if (propse != null)
        {
            propse.gameObject.SetActive(false);
        }
    }

    public void SetActivePiece(bool active)
    {
        if (!active)
        {
            transform.position = new Vector3(-999, -999, -999);
        }

        Show(active);

        IsBusy = active;
    }

    public void Show(bool active)
    {
        // Skips the renderer loop when the state already matches; since the field starts true, a
        // first Show(true) does nothing.
        if (_showing != active)
        {
            foreach (Renderer renderer in childRenderers)
            {
                renderer.enabled = active;
            }

            _showing = active;
        }
    }

    public void PlaceTo(Vector3 startPosition)
    {
        SetActivePiece(true);
        // With the root unrotated and unscaled, a start child at local (0,0,-10) and a target of
        // (0,0,50) puts the root at (0,0,60).
        transform.position = startPosition - startPoint.localPosition;
    }

    public Vector3 GetFinishWorldPoint()
    {
        return finishPoint.position;
    }
}
