using System.Collections;
using UnityEngine;

public class PoliceCPInspector : MonoBehaviour
{
    private Coroutine UpdateRoutine;
    private Vector3 CenterPosition;

    private void OnEnable()
    {
        this.UpdateRoutine = this.StartCoroutine(this.Inspector());
    }

    /// <summary>
    /// The loop only yields every frame and does no work. The handle is kept so it can be stopped.
    /// </summary>
    private IEnumerator Inspector()
    {
        while (true)
            yield return null;
    }
}
