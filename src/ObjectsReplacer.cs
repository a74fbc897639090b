/*
 * Holds Inspector-set pairs of GameObjects to replace from and to, with byName and replace flags;
 * [ExecuteInEditMode] makes Unity run it in the editor as well as in play mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ObjectsReplacer : MonoBehaviour
{
    [SerializeField]
    private ObjectsReplacer.ReplacerObject[] objects;
    [SerializeField]
    private bool byName;
    [SerializeField]
    private bool replace;

    private List<GameObject> FindAllObjectsWithName(string name)
    {
        List<GameObject> gameObjectList = new List<GameObject>();
        GameObject[] objectsOfType = (GameObject[]) UnityEngine.Object.FindObjectsOfType(typeof (GameObject));
        return gameObjectList;
    }

    private List<GameObject> FindAllPrefabInstances(UnityEngine.Object myPrefab)
    {
        List<GameObject> gameObjectList = new List<GameObject>();
        GameObject[] objectsOfType = (GameObject[]) UnityEngine.Object.FindObjectsOfType(typeof (GameObject));
        return gameObjectList;
    }

    /// <summary>
    /// [Serializable] lets Unity save and edit each pair as an element of the objects array.
    /// </summary>
    [Serializable]
    public class ReplacerObject
    {
        public GameObject replaceFrom;
        public GameObject replaceTo;
    }
}
