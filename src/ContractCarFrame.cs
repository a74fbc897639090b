/*
 * MonoBehaviour that holds three UI Images and two Texts as public fields for showing a car frame,
 * with no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContractCarFrame : MonoBehaviour
{
    public Image ContentImage;
    public Image FrameImage;
    public Image RatingImage;

    public Text StateText;
    public Text RatingText;
}
