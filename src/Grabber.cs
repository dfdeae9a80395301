/*
 * Passes its object's trigger enter, exit and stay events to the PlayerController found on this
 * object or a parent in Awake, so the player can react to them.
 */
using UnityEngine;

public class Grabber : MonoBehaviour
{
    public PlayerController _PlayerController;

    private void Awake()
    {
        _PlayerController = GetComponentInParent<PlayerController>();
    }
    private void OnTriggerEnter(Collider collider)
    {
        _PlayerController.OnChildTriggerEnter(collider);
    }
    private void OnTriggerExit(Collider collider)
    {
        _PlayerController.OnChildTriggerExit(collider);
    }
    private void OnTriggerStay(Collider collider)
    {
        _PlayerController.OnChildTriggerStay(collider);
    }
}
