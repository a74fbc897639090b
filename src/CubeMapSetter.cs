/*
 * Polls once per frame until a reflectionCustom object exists. It then assigns that object's cube
 * maps to the "_CubMap" property of every material on child mesh and skinned mesh renderers, and
 * finally sets each material's night flag. The edits go to sharedMaterials, so every renderer
 * using the same material changes too. updateNightField can be called again later to reapply the
 * night flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CubeMapSetter : MonoBehaviour
{
	private IEnumerator Start()
	{
		Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
	    reflectionCustom refCustom = FindObjectOfType<reflectionCustom>();
	    // The coroutine keeps polling with no limit until such an object appears.
	    while (refCustom == null)
	    {
	        yield return null;
	        refCustom = FindObjectOfType<reflectionCustom>();
	    }
	    Cubemap[] cubeMaps = new Cubemap[0];
        if (refCustom != null) 
		{
			cubeMaps = refCustom.CubeMaps;	
		}
		foreach (Renderer renderer in renderers)
		{
			if (renderer != null)
			{
				if (renderer is SkinnedMeshRenderer || renderer is MeshRenderer)
				{
					Material[] materials = renderer.sharedMaterials;
					foreach (Material mat in materials)
					{
						if (mat != null)
						{
							if (cubeMaps != null && cubeMaps.Length > 0 && mat.HasProperty("_CubMap"))
							{
								// Renderers tagged "Disks" get the second cube map when there is
								// one; every other case uses the first.
								if (renderer.tag == "Disks")
								{
									if (cubeMaps.Length > 1)
									{
										mat.SetTexture("_CubMap", cubeMaps [1]);
									}
									else
									{
										mat.SetTexture("_CubMap", cubeMaps [0]);
									}
								}
								else
								{
									mat.SetTexture("_CubMap", cubeMaps [0]);
								}

                            }
						}
					}
				}
			}
		}

		updateNightField(renderers);
	}

	/// <summary>
	/// When no renderers are passed in, the child renderers are collected again.
	/// </summary>
	public void updateNightField(Renderer[] renderers = null)
	{
		if(renderers == null)
		{
            renderers = GetComponentsInChildren<Renderer>();
         
        }
        foreach (Renderer renderer in renderers)
        {
            if (renderer != null)
            {
                if (renderer is SkinnedMeshRenderer || renderer is MeshRenderer)
                {
                    Material[] materials = renderer.sharedMaterials;
                    foreach (Material mat in materials)
                    {

                        // "_ONNight" is set to 1 only on Night tracks outside the "showroom_test"
                        // scene, and to 0 everywhere else.
                        if (mat != null && mat.HasProperty("_ONNight"))
                            mat.SetFloat("_ONNight", SceneManager.GetActiveScene().name == "showroom_test" || RaceManager.Config.Track != TrackType.Night ? 0 : 1);
                    }
                }
            }
        }
    }
}
