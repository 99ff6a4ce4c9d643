/*
 * ClockFace places a UI image over the clock's on-screen position every frame and shows the spawn
 * timer as its fill fraction.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClockFace : MonoBehaviour {
	public Image img;
	public Transform clock;

	private RectTransform canvas;

	public Vector2 localOffset;
	public Vector2 screenOffset;

	private void Awake() {
		canvas = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
		img.fillAmount = 0.0f;
	}

	private void LateUpdate() {
		Vector2 worldPosition = clock.TransformPoint(localOffset);
		Vector2 viewportPosition = Camera.main.WorldToViewportPoint(worldPosition);
		// Shifting by 0.5 makes the result relative to the canvas centre. For example, viewport x
		// 0.75 on an 800-wide canvas gives local x 200.
		viewportPosition -= 0.5f * Vector2.one;

		Rect canvasSize = canvas.rect;
		viewportPosition.x *= canvasSize.width;
		viewportPosition.y *= canvasSize.height;

		transform.localPosition = viewportPosition + screenOffset;
	}

	public void UpdateTime(double timeCurrent, double timeMax) {
		// For example, 2.5 of 5 seconds gives a fill of 0.5.
		img.fillAmount = (float)timeCurrent / (float)timeMax;
	}
}
