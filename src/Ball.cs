/*
 * Ball keeps its own velocity and writes it onto the Rigidbody2D every FixedUpdate, so the stored
 * value always overrides whatever the physics step produced. Collisions only change that stored
 * value, and ResetBall moves the body directly. Clock reads the ball's state and drives it through
 * ResetBall and the visibility and collider switches. The deferred setters make the sprite and
 * collider switch on at the end of the next FixedUpdate, after the reset position has been
 * written.
 */
using UnityEngine;

public class Ball : MonoBehaviour {
	private Rigidbody2D rb;
	private SpriteRenderer sr;
	private CircleCollider2D col;
	private AudioSource aud;

	private Vector2 velocity;
	private Vector2 position;

	public AudioClip clipHitWall;
	public AudioClip clipHitBrick;
	public AudioClip clipHitPaddle;
	public AudioClip clipHitClock;

	private bool makeVisibleAfterReset;
	private bool makeCollideableAfterReset;

	public float moveSpeed;
	public float moveSpeedIncrease;

	private void Awake() {
		rb = GetComponent<Rigidbody2D>();
		sr = GetComponent<SpriteRenderer>();
		col = GetComponent <CircleCollider2D>();
		aud = GetComponent<AudioSource>();

		// Uses moveSpeed as it is at Awake; later changes to moveSpeed only reach the ball through
		// ResetBall or a paddle hit.
		velocity = new Vector2(0.0f, -1.0f) * moveSpeed;
		position = new Vector2(0.0f, -2.0f);
		makeVisibleAfterReset = false;
	}

	private void FixedUpdate() {
		// Keeps the body inside the box from x -4.43 to 4.43 and y -7 to 4.5.
		position = new Vector2(Mathf.Clamp(rb.position.x, -4.43f, 4.43f), Mathf.Clamp(rb.position.y, -7.0f, 4.5f));

		// Exact float comparison works because Clamp returns the bound itself for any value past
		// it. For example, x 4.6 clamps to 4.43 and is nudged to 4.41, and vx 2 becomes -2, so the
		// next step does not start on the bound again.
		if(position.x == -4.43f) {
			position.x += 0.02f;
			velocity.x = -1.0f * velocity.x;
		}
		else if(position.x == 4.43f) {
			position.x -= 0.02f;
			velocity.x = -1.0f * velocity.x;
		}
		

		rb.velocity = velocity;
		// Velocity and position are written before the deferred flags, so a reset ball appears
		// already at its new place.
		rb.position = position;

		if(makeVisibleAfterReset == true) {
			sr.enabled = true;
			makeVisibleAfterReset = false;
		}

		if (makeCollideableAfterReset == true) {
			col.enabled = true;
			makeCollideableAfterReset = false;
		}
	}

	void OnCollisionEnter2D(Collision2D other) {
		if (other.gameObject.tag == "Player") {
			// Direction runs from the paddle's centre to the ball, so a hit near a paddle end
			// sends the ball off at a steep sideways angle. Speed is the current moveSpeed, so it
			// picks up the increases the clock makes.
			velocity = (transform.position - other.transform.position).normalized * moveSpeed;
			aud.PlayOneShot(clipHitPaddle);
		}
		else {
			// Other surfaces mirror the stored velocity about the first contact normal, keeping
			// its speed.
			velocity = Vector2.Reflect(velocity, other.contacts[0].normal);
			switch (other.gameObject.tag) {
				case "Wall":
					aud.PlayOneShot(clipHitWall);
					break;
				case "Brick":
					aud.PlayOneShot(clipHitBrick);
					break;
				case "Clock":
					aud.PlayOneShot(clipHitClock);
					break;
			}
		}
	}

	/// <summary>
	/// A zero newDir leaves the ball at rest, which is how Clock parks it.
	/// </summary>
	public void ResetBall(Vector2 origin, Vector2 newDir) {
		rb.position = origin;
		velocity = newDir * moveSpeed;
	}

	public void SetVisibleDuringNextFixedUpdate() {
		makeVisibleAfterReset = true;
	}

	public void SetCollideableDuringNextFixedUpdate() {
		makeCollideableAfterReset = true;
	}
	public void SetVisible(bool isVisible) {
		sr.enabled = isVisible;
	}

	public void SetCollideable(bool isCollideable) {
		col.enabled = isCollideable;
	}

	public bool IsVisible() {
		return sr.enabled;
	}

	public Vector2 GetVelocity() {
		return velocity;
	}

	public float GetY() {
		return rb.position.y;
	}
}
