using UnityEngine;

/// <summary>
/// The scene's reflection cube maps, which CubeMapSetter gives to the car materials: the first for
/// bodies, the second (when there is one) for disks.
/// </summary>
public class reflectionCustom : MonoBehaviour
{
    public Cubemap[] CubeMaps;
}
