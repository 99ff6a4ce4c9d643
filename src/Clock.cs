/*
 * Clock runs the game as a state machine: initialise, start animation, attack, lose health,
 * refocus, game over. Update handles the transitions and brick spawning, and FixedUpdate moves the
 * body for the current state. Each ball hit on the clock costs it health, hides the ball during
 * invulnerability, returns the clock to (0, 3) and resumes the attack. A ball that falls past the
 * paddle costs the paddle 2 health. Paddle and Ball are driven from here, and health, death and
 * invulnerability come from Damageable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Clock : Damageable {
	public GameObject brick;
	public GameObject clockFace;

	public Damageable paddle;
	public Ball ball;

	public Text gameOverText;
	public CanvasGroup cgGray;

	public AudioClip clipSpawnBricks;
	public AudioClip clipGameOverWin;
	public AudioClip clipGameOverLoss;

	public AudioSource aud2;

	public float spawnRate;
	public float spawnRateIncrease;
	public int bricksPerRow = 3;

	private Rigidbody2D rb;

	private Animator anim;

	private ClockFace clockFaceScript;
	private Image clockFaceImg;

	private Vector2 velocity;

	private List<GameObject> bricks;

	private enum ClockState { INITIALIZING = -1, STARTING = 0, ATTACKING = 1, LOSING_HEALTH = 2, REFOCUSING = 3, GAME_OVER = 4 };
	private ClockState state;

	private float attackStateTimer;
	private double timeElapsed;

	protected override void Awake() {
		base.Awake();

		AudioSource[] auds = GetComponents<AudioSource>();
		// Expects two AudioSources. The first replaces the inherited one-shot source, and the
		// second loops and is restarted by ResetGame.
		aud = auds[0];
		aud2 = auds[1];

		aud2.loop = true;

		rb = GetComponent<Rigidbody2D>();

		anim = GetComponent<Animator>();

		clockFaceScript = clockFace.GetComponent<ClockFace>();
		clockFaceImg = clockFace.GetComponent<Image>();

		velocity = new Vector2(0.0f, 0.0f);

		bricks = new List<GameObject>();

		state = ClockState.INITIALIZING;

		attackStateTimer = 0.0f;
		timeElapsed = 0.0;

		ball.SetVisible(false);

		gameOverText.enabled = false;
	}
	protected override void Update() {
		base.Update();
		if(Input.GetKeyDown(KeyCode.R)) {
			ResetGame();
		}
		else if(Input.GetKeyDown(KeyCode.Escape)) {
			Application.Quit();
		}



		switch (state) {
			case ClockState.GAME_OVER:
				if(isDead == true) {
					// The enabled text acts as a once-only guard, so the end screen and its sound
					// are set up a single time.
					if(gameOverText.enabled == false) {
						cgGray.alpha = 1.0f;
						gameOverText.text = "YOU WIN";
						gameOverText.enabled = true;
						aud.PlayOneShot(clipGameOverWin);
						ClearBricks();
					}
				}
				else if(paddle.isDead == true) {
					if(gameOverText.enabled == false) {
						cgGray.alpha = 1.0f;
						gameOverText.text = "YOU LOSE";
						gameOverText.enabled = true;
						aud.PlayOneShot(clipGameOverLoss);
					}
					// After a loss, brick rows keep spawning on the same timer.
					timeElapsed += Time.deltaTime;
					if (timeElapsed >= spawnRate) {
						timeElapsed = 0.0;
						SpawnBrickRow();
						aud.PlayOneShot(clipSpawnBricks);
					}
					clockFaceScript.UpdateTime(timeElapsed, spawnRate);
				}
				break;
			case ClockState.REFOCUSING:
				// Waits until the clock is within 0.2 of (0, 3), where FixedUpdate is steering it.
				if (rb.position.x > -0.2f && rb.position.x < 0.2f && rb.position.y > 2.8f && rb.position.y < 3.2f) {
					SpawnBrickRowBuffer();
					state = ClockState.ATTACKING;
				}
				break;
			case ClockState.LOSING_HEALTH:
				// Runs once per hit: it empties the face and restarts the spawn timer.
				if(clockFaceImg.fillAmount != 0.0f) {
					clockFaceImg.fillAmount = 0.0f;
					timeElapsed = 0.0;
				}
				if (ball.IsVisible() == true) {
					ball.SetVisible(false);
					ball.SetCollideable(false);
				}
				// isInvulnFinished is set by EnterInvuln when blinking ends. Clearing it here
				// keeps the transition from firing again on a later hit.
				if(isInvulnFinished == true) {
					state = ClockState.REFOCUSING; 
					isInvulnFinished = false;
					ball.ResetBall(new Vector2(0.0f, 1.75f), Vector2.zero);
				}
				break;
			case ClockState.ATTACKING:
				// The ball starts 1.25 below the clock heading down. It is shown only on the next
				// FixedUpdate, after its new position has been written.
				if (ball.IsVisible() == false) {
					ball.ResetBall(new Vector2(rb.position.x, rb.position.y - 1.25f), new Vector2(0.0f, -1.0f));
					ball.SetVisibleDuringNextFixedUpdate();
					ball.SetCollideableDuringNextFixedUpdate();
				}
				timeElapsed += Time.deltaTime;
				if (timeElapsed >= spawnRate) {
					timeElapsed = 0.0;
					SpawnBrickRow();
				}
				// Hiding the ball here makes the IsVisible check above relaunch it on the next
				// frame.
				if (ball.GetY() < -6.0f) {
					StartCoroutine(paddle.LoseHealth(2));
					ClearBricks();
					ball.SetVisible(false);
					ball.SetCollideable(false);
					ball.ResetBall(new Vector2(rb.position.x, rb.position.y - 1.25f), new Vector2(0.0f, -1.0f));
				}
				clockFaceScript.UpdateTime(timeElapsed, spawnRate);
				break;
			case ClockState.STARTING:
				// Waits until animator layer 0 reaches a state tagged "None", then both health
				// bars fill together.
				if(anim.GetCurrentAnimatorStateInfo(0).IsTag("None") == true) {
					StartCoroutine(FillHealthAtStart());
					StartCoroutine(paddle.FillHealthAtStart());
					state = ClockState.ATTACKING;
					anim.SetBool("restarting", false);
				}
				break;
			case ClockState.INITIALIZING:
				// Lasts exactly one frame: it parks the ball under the clock at rest and starts
				// the restart animation.
				ball.ResetBall(new Vector2(rb.position.x, rb.position.y - 1.25f), new Vector2(0.0f, 0.0f));
				state = ClockState.STARTING;
				anim.SetBool("restarting", true);
				break;
		}

		// Runs after the switch, so a death overrides any state set above in the same frame.
		if(isDead == true ||paddle.isDead == true) {
			if(aud2.isPlaying == true) {
				aud2.Stop();
			}
			state = ClockState.GAME_OVER;
			if(paddle.isDead == true) {
				paddle.Disable();
			}
		}
	}
	private void FixedUpdate() {
		switch(state) {
			case ClockState.GAME_OVER:
				if(paddle.isDead == true) {
					attackStateTimer += Time.deltaTime;
					// The sine with a half-pi phase equals 1.75·cos(0.5t). At t = 0 the velocity
					// is (1.75, 0.5), so the clock sways sideways over a slower vertical bob.
					velocity.x = 1.75f * Mathf.Sin(0.5f * attackStateTimer + 0.5f * Mathf.PI);
					velocity.y = Mathf.Clamp(0.5f * Mathf.Cos(attackStateTimer), -4, 4f);
					rb.velocity = velocity;
				}
				break;
			case ClockState.REFOCUSING:
				// Each step covers a deltaTime fraction of the remaining offset, so the approach
				// slows as it nears. For example, from x = 2 with a 0.02 step, it moves 0.04.
				Vector2 displacement = new Vector2(-rb.position.x, 3.0f - rb.position.y) * Time.deltaTime;
				rb.position += displacement;
				velocity = Vector2.zero;
				rb.velocity = velocity;
				break;
			case ClockState.LOSING_HEALTH:
				if(attackStateTimer != 0.0f) {
					// Restarts the sway from t = 0 for the next attack.
					attackStateTimer = 0.0f;
				}
				velocity = Vector2.zero;
				rb.velocity = velocity;
				break;
			case ClockState.ATTACKING:
				attackStateTimer += Time.deltaTime;
				velocity.x = 1.75f * Mathf.Sin(0.5f * attackStateTimer + 0.5f * Mathf.PI);
				velocity.y = Mathf.Clamp(0.5f * Mathf.Cos(attackStateTimer), -4, 4f);
				rb.velocity = velocity;
				break;
			case ClockState.STARTING:
				break;
			case ClockState.INITIALIZING:
				break;
		}
	}

	void OnCollisionEnter2D(Collision2D other) {
		// The tag check ignores hits while EnterInvuln has the tag set to "Invuln".
		if(other.gameObject.tag == "Ball" && gameObject.tag == "Clock" && state == ClockState.ATTACKING && !paddle.isDead) {
			StartCoroutine(LoseHealth(1));
			if(isDead == false) {
				state = ClockState.LOSING_HEALTH;
				StartCoroutine(EnterInvuln("Clock", clockFaceImg));
				// Each hit shortens the brick interval and speeds up the ball.
				spawnRate -= spawnRateIncrease;
				ball.moveSpeed += ball.moveSpeedIncrease;
			}
		}
	}

	/// <summary>
	/// bricksPerRow grows only after the health bar has finished draining.
	/// </summary>
	public override IEnumerator LoseHealth(int healthLost) {
		yield return StartCoroutine(base.LoseHealth(healthLost));
		bricksPerRow++;
		if(isDead == true) {
			state = ClockState.GAME_OVER;
		}
	}


	public override void ResetGame() {
		base.ResetGame();
		// Reactivated first, because Damageable.ResetGame calls Enable only on an active object.
		paddle.gameObject.SetActive(true);
		paddle.ResetGame();
		ClearBricks();
		bricksPerRow = 3;
		spawnRate = 5.0f;
		attackStateTimer = 0.0f;
		timeElapsed = 0.0;
		rb.position = new Vector2(0.0f, 3.0f);
		clockFaceImg.fillAmount = 0.0f;
		clockFaceImg.enabled = true;
		gameObject.tag = "Clock";
		gameOverText.enabled = false;
		cgGray.alpha = 0.0f;
		ball.SetVisible(false);
		ball.moveSpeed = 3.0f;
		velocity = new Vector2(0.0f, 0.0f);
		rb.velocity = velocity;
		img.fillAmount = paddle.img.fillAmount = 0.0f;

		// This also stops the paddle's fill coroutine, since it was started on this clock. The
		// paddle's own invulnerability coroutine keeps running.
		StopAllCoroutines();
		aud.Stop();
		aud2.Stop();
		aud2.Play();
		// Toggling false then true retriggers the restart animation even if the flag was already
		// true.
		anim.SetBool("restarting", false);
		anim.SetBool("restarting", true);
		
		state = ClockState.INITIALIZING;
	}

	private void SpawnBrickRow() {
		System.Random r = new System.Random();
		List<int> slots = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7};
		List<int> chosenSlots = new List<int>();
		int i = 0;
		// Picks bricksPerRow distinct slots from 0 to 7. Each draw's bound equals the number of
		// slots left; for a row of 3, the bounds are 8, 7 and then 6.
		for(int j = bricksPerRow - 1; j >= 0; j--) {
			i = r.Next(9 - (bricksPerRow - j));
			chosenSlots.Add(slots[i]);
			slots.RemoveAt(i);
		}
		foreach(int k in chosenSlots) {
			// Slot k maps to x = -3.5 + k, covering -3.5 to 3.5.
			bricks.Add(Instantiate(brick, new Vector3(-3.5f + k, 1.5f, 0.0f), Quaternion.identity));
		}
	}

	private void SpawnBrickRowBuffer() {	// Spawn bricks at a predetermined row
		// Eight bricks at x -4 to -1 and 1 to 4 leave an opening at x = 0, under the recentred
		// clock.
		for (int i = 0; i < 4; i++) {
			bricks.Add(Instantiate(brick, new Vector3(-4.0f + i, 1.5f, 0.0f), Quaternion.identity));
			bricks.Add(Instantiate(brick, new Vector3(1.0f + i, 1.5f, 0.0f), Quaternion.identity));
		}
	}

	private void ClearBricks() {
		// Destroys every brick this clock has instantiated, including the rows spawned on the
		// losing screen.
		foreach (GameObject brick in bricks) {
			Destroy(brick);
		}
	}
}
