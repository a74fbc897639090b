/*
 * Rewrites the attached Text every frame, in edit mode too. Each character of the Text strings is
 * wrapped in its own size tag.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class RichTextFix : MonoBehaviour
{

    public string[] Text;
    public bool IsMirror;
    void Update()
    {
        GetComponent<Text>().text = RichText(Text, GetComponent<Text>().fontSize);
    }

    private string RichText(string[] text,int minFontSize)
    {
        string result = string.Empty;
        int sizeStep = 0;
        for (int k = 0; k < text.Length; k++)
        {
            char[] arrChar = text[k].ToCharArray();
            for (int i = 0; i < arrChar.Length; i++)
            {
                    result += "<size=" + (minFontSize+sizeStep) + ">" + arrChar[i] + "</size>";
                    // The size changes by one per character across all strings. For example, with
                    // font size 20 and strings "ab" and "c", the sizes are 20, 21, 22, or 20, 19,
                    // 18 when IsMirror is set.
                    sizeStep += (IsMirror == false)?1:-1;
            }
        }
        return result;
    }
}
