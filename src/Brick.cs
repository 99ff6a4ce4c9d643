/*
 * Brick falls at a constant speed set once in Awake. It destroys itself when it drops below y -6,
 * or when the ball or paddle hits it, playing its break sound.
 */
using UnityEngine;

public class Brick : MonoBehaviour {
	private Rigidbody2D rb;
	private AudioSource aud;

	private Vector2 velocity;

	public AudioClip clipBreak;

	public float moveSpeed;

	private void Awake() {
		rb = GetComponent<Rigidbody2D>();
		aud = GetComponent<AudioSource>();

		velocity = new Vector2(0.0f, -1.0f) * moveSpeed;
		rb.velocity = velocity;
	}

	private void FixedUpdate() {
		if (rb.position.y < -6.0f) {
			Destroy(gameObject);
		}
	}
	void OnCollisionEnter2D(Collision2D other) {
		if(other.gameObject.tag == "Ball" || other.gameObject.tag == "Player") {
			// PlayClipAtPoint plays on a separate temporary source, so the sound outlasts the
			// Destroy on the next line.
			AudioSource.PlayClipAtPoint(clipBreak, transform.position);
			Destroy(gameObject);
		}
	}
}
