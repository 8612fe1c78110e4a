/*
 * Counts a pickup once: the first trigger entry by a collider on layer 9 increments the shared
 * chip count, plays the sound and starts the collect animation.
 */
using UnityEngine;

public class ChipScript : MonoBehaviour {

    private bool _collected;
    private Animator _animator;
    private AudioSource _collectedSound;

    void Start()
    {
        _animator = gameObject.GetComponent<Animator>();
        _collectedSound = gameObject.GetComponent<AudioSource>();
    }

    void OnTriggerEnter2D (Collider2D other)
    {
        if (other.gameObject.layer != 9 || _collected) {
            return;
        }

        GameState.sharedInstance().collectedChips++;
        _collected = true;
        _collectedSound.Play();
        _animator.SetBool("collect", true);
    }
}
