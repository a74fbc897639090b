/*
 * Lays a shadow flat on the road under its parent. Each late update, when the tagged road exists,
 * it casts rays down 2.5 units ahead of and behind the parent. It sits 0.05 above their average
 * height and tilts to their slope.
 */
using UnityEngine;

public class ShadowFix : MonoBehaviour
{
    public string RoadTag;
    GameObject _road;

    void Start()
    {
        _road = GameObject.FindGameObjectWithTag(RoadTag);
    }

    void LateUpdate()
    {
        if (_road != null)
        {
            CalculatePosition();
        }
    }

    void CalculatePosition()
    {
        RaycastHit hitF;
        // RoadTag is used both as the tag looked up at start and as the layer hit here. The rays
        // start one unit above the parent and reach 100 units.
        Physics.Raycast(transform.parent.position+Vector3.up + (transform.parent.forward*2.5f), -Vector3.up, out hitF, 100f, LayerMask.GetMask(RoadTag));
        RaycastHit hitB;
        Physics.Raycast(transform.parent.position + Vector3.up - (transform.parent.forward * 2.5f), -Vector3.up, out hitB, 100f, LayerMask.GetMask(RoadTag));
        float delt=(hitF.point.y+hitB.point.y)*0.5f;
        Vector3 pos = hitF.point - hitB.point;

        transform.position = new Vector3(transform.parent.position.x, delt + 0.05f, transform.parent.position.z);
        Quaternion rot = Quaternion.LookRotation(pos);
        transform.rotation = Quaternion.Euler((-90 + rot.eulerAngles.x), transform.parent.rotation.eulerAngles.y, rot.eulerAngles.z);
    }
}
