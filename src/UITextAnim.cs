/*
 * Gathers one Text per child at Start, hides them all, and runs ActivateAnimText with a fixed
 * string and the AAA type. ActivateAnimText puts one character in each child and shows it. The
 * first 1, 2 or 3 characters, depending on the type, keep their place. Every later character is
 * resized and moved left by a growing step. All of it happens within one frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITextAnim : MonoBehaviour
{

    public Text[] TextCombo;

    void Start()
    {
        // Replaces any array assigned in the inspector with the children found in hierarchy order.
        TextCombo = new Text[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            TextCombo[i] = transform.GetChild(i).GetComponent<Text>();
            TextCombo[i].gameObject.SetActive(false);
        }

            StartCoroutine(ActivateAnimText("sssensational!", UITextAnim.TypeGoodness.AAA));
    }
    
    public IEnumerator ActivateAnimText(string text, TypeGoodness Type)
    {
        int count = 0;
        
        for (int i = 0; i < text.Length; i++) {
            // The text must not be longer than the number of children, since character i uses
            // child i.
            TextCombo[i].gameObject.SetActive(true);
            TextCombo[i].text = text[i].ToString();
            if (i < 3) {
                switch (Type) {
                    case TypeGoodness.A:
                        if (i < 1) {
                            continue;
                        }
                        break;
                    case TypeGoodness.AA:
                        if (i < 2) {
                            continue;
                        }
                        break;
                    case TypeGoodness.AAA:
                        // AAA keeps the first three characters as they are.
                        if (i < 3) {
                            continue;
                        }
                        break;
                    default:
                        break;
                }
            }
            Debug.Log(i);
            count++;
            TextCombo[i].rectTransform.sizeDelta = new Vector3(70, 120);
            // The step grows with each moved character: with AAA, character 3 moves 20 left and
            // character 4 moves 40 left of where it started.
            TextCombo[i].rectTransform.anchoredPosition -= new Vector2(20 * count, 0);
        }
        yield return null; 
    }

    public enum TypeGoodness
    {
        A, AA, AAA
    }

}
