/*
 * Damageable holds health for the clock and paddle. The bar is animated: healthTick drifts toward
 * healthCurrent over frames, and the image fill is healthTick / healthMax. A hit flashes an
 * overlay that fades out in Update. Invulnerability blinks the sprite and swaps the object's tag
 * so collision handlers ignore hits. isDead is set only once the drain animation ends, so callers
 * see a death a few frames after the hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Damageable : MonoBehaviour {
	public int healthCurrent;
	public int healthMax;
	public float wallWidth = 2.0f;
	public GameObject wallLeft;
	public GameObject wallRight;
	public Image img;
	public CanvasGroup cg;

	public AudioClip clipFillHealth;
	public AudioClip clipTakeDamage;
	public AudioClip clipTakeLethal;
	protected AudioSource aud;
	protected bool flashing;

	public float healthDropRate;
	public float healthGainRate;
	public float invulnDuration;
	public float invulnFlashInterval;
	public bool isInvulnFinished;
	public bool isDead;


	private SpriteRenderer sr;
	private Collider2D col;

	private float healthTick;
	protected virtual void Awake() {
		sr = GetComponent<SpriteRenderer>();
		col = GetComponent<Collider2D>();
		aud = GetComponent<AudioSource>();

		healthTick = 0.0f;
		isInvulnFinished = isDead = flashing = false;
	}
	protected virtual void Update() {
		if(flashing == true) {
			// Fades from full alpha to zero in 1/16 of a second.
			cg.alpha -= Time.deltaTime * 16f;
			if(cg.alpha <= 0f) {
				cg.alpha = 0f;
				flashing = false;
			}
		}
	}

	public IEnumerator FillHealthAtStart() {
		aud.PlayOneShot(clipFillHealth);
		img.fillAmount = healthTick = 0;
		while(healthTick < healthMax) {
			// For example, healthMax 5 with a gain rate of 2.5 fills in about 2 seconds. The last
			// frame can overshoot a fill of 1.
			healthTick += healthGainRate * Time.deltaTime;
			img.fillAmount = healthTick / healthMax;
			yield return null;
		}
	}

	public virtual IEnumerator LoseHealth(int healthLost) {
		// The drain starts from the old health value and stops once it passes the new one.
		healthTick = healthCurrent;
		healthCurrent -= healthLost;
		flashing = true;
		cg.alpha = 1f;
		if (healthCurrent <= 0) {
			aud.PlayOneShot(clipTakeLethal);
		}
		else {
			aud.PlayOneShot(clipTakeDamage);
		}
		while (healthTick > healthCurrent) {
			healthTick -= healthDropRate * Time.deltaTime;
			img.fillAmount = healthTick / healthMax;
			yield return null;
		}

		if(healthCurrent <= 0) {
			isDead = true;
		}
	}

	protected IEnumerator EnterInvuln(string originalTag) {	// pass in the tag that the object will return to after flashing
		gameObject.tag = "Invuln";
		float invulnTime = 0.0f;
		float elapsedTime = 0.0f;
		// The sprite blinks every invulnFlashInterval seconds until invulnDuration has elapsed,
		// then is left visible with the given tag restored.
		while (invulnTime < invulnDuration) {
			elapsedTime += Time.deltaTime;
			invulnTime += Time.deltaTime;
			if (elapsedTime >= invulnFlashInterval) {
				sr.enabled = !sr.enabled;
				elapsedTime = 0.0f;
			}
			yield return null;
		}
		sr.enabled = true;
		invulnTime = 0.0f;
		gameObject.tag = originalTag;
	}
	protected IEnumerator EnterInvuln(string originalTag, Image attachedImg) {	// same as before, but also flashes the given image
		// This overload also blinks the attached image and raises isInvulnFinished, which Clock
		// polls. An object that died during the blink is disabled afterwards.
		isInvulnFinished = false;
		gameObject.tag = "Invuln";
		float invulnTime = 0.0f;
		float elapsedTime = 0.0f;
		while (invulnTime < invulnDuration) {
			elapsedTime += Time.deltaTime;
			invulnTime += Time.deltaTime;
			if (elapsedTime >= invulnFlashInterval) {
				sr.enabled = !sr.enabled;
				attachedImg.enabled = !attachedImg.enabled;
				elapsedTime = 0.0f;
			}
			yield return null;
		}
		sr.enabled = true;
		attachedImg.enabled = true;
		invulnTime = 0.0f;
		gameObject.tag = originalTag;

		isInvulnFinished = true;
		if(isDead == true) {
			Disable();
		}
	}

	public virtual void ResetGame() {
		healthCurrent = healthMax;
		healthTick = 0.0f;
		isInvulnFinished = isDead = flashing = false;
		// An inactive object is reset without being enabled.
		if(gameObject.activeSelf == true) {
			Enable();
		}
	}

	public void Disable() {
		sr.enabled = false;
		col.enabled = false;
	}

	public void Enable() {
		sr.enabled = true;
		col.enabled = true;
	}
}
