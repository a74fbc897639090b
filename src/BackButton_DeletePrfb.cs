/*
 * Destroys the object two parent levels above this button when clicked.
 */
using UnityEngine;

public class BackButton_DeletePrfb : MonoBehaviour
{
    public void BackButton()
    {
        DestroyObject(transform.parent.gameObject.transform.parent.gameObject);
    }
}
