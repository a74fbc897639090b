/*
 * Shuffles an array in place by swapping each position with a random position at or after it, in
 * the Fisher–Yates style.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Utils : MonoBehaviour {
    public static void reshuffle<T>(T[] arr) {
        for (int index = 0; index < arr.Length; index++) {
            T temp = arr[index];
            // The integer Random.Range excludes arr.Length, so the chosen index stays within the
            // array.
            int randomIndex = UnityEngine.Random.Range(index, arr.Length);
            arr[index] = arr[randomIndex];
            arr[randomIndex] = temp;
        }
    }
 }
