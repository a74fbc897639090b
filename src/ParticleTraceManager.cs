using UnityEngine;

public class ParticleTraceManager : MonoBehaviour {

    public GameObject[] ParticleFinish;

	// Use this for initialization
	void Start () 
    {
        if (QuestSystem.QuestManager.Instance.IsTraceTutorial)
            QuestSystem.QuestManager.Instance.ParticleManager = this;// Subscribe For Play Farticle In QuestManager//-------------------
	}

    public void ActiveFihishParticles( int indexTutorial )
    {
        for (int i = 0; i < ParticleFinish.Length; i++ )
        {
            ParticleFinish[i].SetActive(false);
        }
        ParticleFinish[indexTutorial].SetActive(true);

    }
	
	// Update is called once per frame
	void Update () 
    {
		
	}
}
