/*
 * Plays one clip picked at random from sounds as soon as the object wakes.
 */
using UnityEngine;

public class Impact : MonoBehaviour {

	public AudioClip[] sounds;

	private AudioSource audio;

	void Awake () {
		audio = this.GetComponent<AudioSource>();
		audio.clip = sounds[Random.Range(0, sounds.Length)];// Play a random sound.
		audio.Play();
	}
}
