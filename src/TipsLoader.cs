/*
 * On each enable, puts a random localized tip from the game database into this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class TipsLoader : MonoBehaviour
{
 
    void OnEnable()
    {
        // With no tips, the text keeps its previous content.
        if(GameData.Instance.GameDataBase.Tips != null && GameData.Instance.GameDataBase.Tips.Length > 0) {
            // The integer Random.Range excludes its upper bound, so the index stays within the
            // array.
            int index = UnityEngine.Random.Range(0, GameData.Instance.GameDataBase.Tips.Length);
            Text text = gameObject.GetComponent<Text>();
            text.text = Localizator.Get(GameData.Instance.GameDataBase.Tips[index]);
        }
    }
}
