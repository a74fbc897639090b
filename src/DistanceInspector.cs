using UnityEngine;

public class DistanceInspector : MonoBehaviour
{
    Card _card;

    public bool IsActive = true;

    [SerializeField] float _speed = 3;

    // Start is called before the first frame update
    void Start()
    {
        _card = GetComponentInChildren<Card>();
    }

    /// <summary>
    /// When the player leaves this zone while it is still active, the card is moved, so a missed
    /// card reappears further ahead. The exit that follows a pickup only makes the zone active again.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (IsActive)
                _card.NewPosition();
            IsActive = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Moves forward at _speed units per second.
        transform.position += Vector3.forward * Time.deltaTime * _speed;
    }
}
