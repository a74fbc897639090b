using UnityEngine;

/// <summary>
/// One shared component of type T. Instance is the first one that woke, or, when none has woken
/// yet or it was destroyed, the live one found in the scene (null if there is none). Subclasses
/// may override Awake without calling this one.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = this as T;
        }
    }
}
