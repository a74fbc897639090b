/*
 * Runs the first scene with Android READ_EXTERNAL_STORAGE permission withheld. If the permission
 * is granted on request, FirstSceneManager asks only once and then loads the Initialization scene.
 * If the user refuses, it stays put and shows its permissionRequiredView child.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LaunchTests : World
{
    [Fact]
    public void MissingPermissionIsAskedOnceThenInitializationLoads()
    {
        UniAndroidPermission.Missing.Add(AndroidPermission.READ_EXTERNAL_STORAGE);
        Add<FirstSceneManager>();

        RunUntil(() => SceneManager.GetActiveScene().name == "Initialization", 10f);

        Assert.Single(UniAndroidPermission.Requests);
        Assert.True(UniAndroidPermission.IsPermitted(AndroidPermission.READ_EXTERNAL_STORAGE));
    }

    [Fact]
    public void RefusedPermissionHoldsTheGateOnTheRequiredView()
    {
        UniAndroidPermission.Missing.Add(AndroidPermission.READ_EXTERNAL_STORAGE);
        UniAndroidPermission.StandInUserRefuses = true;
        var gate = Add<FirstSceneManager>();

        // 600 frames give the gate time to move on if it were going to.
        Engine.Frames(600);

        Assert.NotEqual("Initialization", SceneManager.GetActiveScene().name);
        Assert.True(gate.transform.Find("permissionRequiredView").gameObject.activeSelf);
    }
}
