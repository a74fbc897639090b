/*
 * An asset holding two pairs of road textures and a list of road materials, which rewrites each
 * material's texture in place to either the lined or the unlined set. A material whose current
 * texture name contains "black" gets the black variant, and every other material gets the plain
 * one.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="RoadTexturesContainer", menuName = "RoadTexturesContainer")]
public class RoadTexturesContainer : ScriptableObject
{
    public Texture road01_withline;
    public Texture road01_black_withline;

    public Texture road01_empty;
    public Texture road01_black_empty;

    public Material[] road01_materials;

    public void swapTexturesToEmpty()
    {
        foreach (var material in road01_materials)
        {
            setTexture(material, road01_black_empty, road01_empty);
        }
    }

    public void swapTexturesToWithLine()
    {
        foreach (var material in road01_materials)
        {
            setTexture(material, road01_black_withline, road01_withline);
        }
    }

    private void setTexture(Material m, Texture black, Texture nonblack)
    {
        // _MainTex takes priority when both properties exist; a material with neither is left
        // unchanged.
        if (m.HasProperty("_MainTex"))
        {
            Texture original = m.GetTexture("_MainTex");

            if (original.name.Contains("black"))
            {
                m.SetTexture("_MainTex", black);
            }
            else
            {
                m.SetTexture("_MainTex", nonblack);
            }
        }
        else if (m.HasProperty("_Texture"))
        {
            Texture original = m.GetTexture("_Texture");

            if (original.name.Contains("black"))
            {
                m.SetTexture("_Texture", black);
            }
            else
            {
                m.SetTexture("_Texture", nonblack);
            }
        }
    }
}
