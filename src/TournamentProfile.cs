/*
 * Unity component holding only a player's integer tournament score.
 */
using UnityEngine;

public class TournamentProfile : MonoBehaviour
{
    public int TournamentScore;
}
