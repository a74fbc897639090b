/*
 * Fades the attached Image out. Awake forces alpha to 1, then the Start coroutine lowers it by 2
 * per second, so the fade takes about half a second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TraceDepthImage : MonoBehaviour
{
    public TraceDepthImage()
    {

    }
    void Awake()
    {
        var color = GetComponent<Image>().color;
        color.a = 1;        
        GetComponent<Image>().color = color;
    }

    IEnumerator Start()
    {
        var col = GetComponent<Image>().color;
        while (col.a>0)
        {
            col.a -= Time.deltaTime * 2;
            GetComponent<Image>().color = col;
            yield return null;
        }
    }
}
