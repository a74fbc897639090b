/*
 * Logs the tournament database as JSON using Newtonsoft serialization.
 */
using Newtonsoft.Json;
using UnityEngine;

public class tournamentJSOn : MonoBehaviour {

    public void GetDataJSON () {
        Debug.Log (JsonConvert.SerializeObject (GetComponent<TournamentManager>().DB));
    }
}
