/*
 * Runs the game's start-up: loads the first scene and steps frames until the garage scene is
 * active. It then prints the player's level, money and current car. The backend runs for the whole
 * run and is stopped on every exit path.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start program: plays the engine's part for the first scene, runs frames, and stops when the
/// game asks for its first game scene.
/// </summary>
public static class Program
{
    public static int Main()
    {
        // An FIREBASE_DB_FILE already set is kept; otherwise the database is copied once from the
        // file beside the program and reused on later runs.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FIREBASE_DB_FILE")))
        {
            string tree = Path.Combine(Application.persistentDataPath, "firebase.json");
            if (!File.Exists(tree))
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.Copy(Path.Combine(AppContext.BaseDirectory, "firebase.json"), tree);
            }
            Environment.SetEnvironmentVariable("FIREBASE_DB_FILE", tree);
        }
        StandIn.Backend.Start();
        try
        {
            // Set before loading, so each scene's objects are built as it loads.
            SceneManager.Builder = Scenes.Build;
            SceneManager.LoadScene(Scenes.First);
            for (int frame = 0; SceneManager.GetActiveScene().name != Loader.GARAGE_SCENE; frame++)
            {
                // More than 60 * 120 = 7200 frames, or a failed initialization, ends the run with
                // 1.
                if (frame > 60 * 120 || InitializationManager.currentState == InitializationManager.InitializationState.FAILED)
                {
                    Console.WriteLine("Start-up stopped at " + SceneManager.GetActiveScene().name + ", state " + InitializationManager.currentState);
                    return 1;
                }
                Engine.Frames(1);
            }
            var player = ProfileData.Instance.PlayerData;
            Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
            Console.WriteLine("Level: " + player.PlayerLevel + ", silver: " + player.PlayerSilver + ", gold: " + player.PlayerGold + ", current car: " + player.IdCurrentCar);
            // Reaching the garage still fails if the engine recorded any exception.
            return Engine.Exceptions.Count == 0 ? 0 : 1;
        }
        finally
        {
            StandIn.Backend.Stop();
        }
    }
}
