/*
 * Hands out pooled explosion controllers found among its children through the static Explode,
 * which needs Awake to have set instance first. The search for a free controller starts at index
 * 1, so the first child is only used as the template cloned when every other controller is busy.
 * Clones join the pool for later reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExplosionAnimationsManager : MonoBehaviour
{
    private static ExplosionAnimationsManager instance;

    private List<ExplosionAnimationController> controllers;

    private void Awake()
    {
        instance = this;
        controllers = new List<ExplosionAnimationController>(GetComponentsInChildren<ExplosionAnimationController>());
    }

    public static void Explode(Transform obj)
    {
        ExplosionAnimationController controller = getFreeController();
        controller.Activate(obj);
    }

    private static ExplosionAnimationController getFreeController()
    {
        for(int i = 1; i < instance.controllers.Count; i++)
        {
            if(!instance.controllers[i].isBusy)
            {
                return instance.controllers[i];
            }
        }
        ExplosionAnimationController newController = Instantiate(instance.controllers[0], instance.transform);
        instance.controllers.Add(newController);
        return newController;
    }
}
