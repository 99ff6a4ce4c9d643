/*
 * Paddle moves on horizontal input by setting its body position directly, and stops at the walls.
 * A brick hit costs 1 health and starts invulnerability, which restores the "Player" tag
 * afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Paddle : Damageable {
	public float width = 1.5f;
	private Rigidbody2D rb;

	private Vector2 displacement;

	public float moveSpeed;
	protected override void Awake() {
		base.Awake();
		rb = GetComponent<Rigidbody2D>();
		displacement = new Vector2(0.0f, 0.0f);
	}

	private void FixedUpdate() {
		displacement.Set(Input.GetAxisRaw("Horizontal") * moveSpeed * Time.deltaTime, 0.0f);
		// Blocks only movement toward the wall being touched. With width 1.5, wallWidth 2 and the
		// right wall at x 5, its inner face is at 4, so moving right stops once x exceeds 3.25.
		if ((rb.position.x + width/2.0f > wallRight.transform.position.x - wallWidth/2.0f && displacement.x > 0) || (rb.position.x - width/2.0f < wallLeft.transform.position.x + wallWidth/2.0f && displacement.x < 0)) {
			displacement.x = 0.0f;
		}
		rb.position += displacement;
	}

	void OnCollisionEnter2D(Collision2D other) {
		// Bricks are ignored while the tag is "Invuln".
		if (other.gameObject.tag == "Brick" && gameObject.tag == "Player") {
			StartCoroutine(LoseHealth(1));
			StartCoroutine(EnterInvuln("Player"));
		}

	}

	public override IEnumerator LoseHealth(int healthLost) {
		yield return StartCoroutine(base.LoseHealth(healthLost));
	}

	public override void ResetGame() {
		base.ResetGame();
		rb.position = new Vector2(0.0f, -4.5f);
	}
}
