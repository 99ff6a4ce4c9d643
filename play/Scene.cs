using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds the scene's objects with their settings as Unity would load them, feeds
/// keys, runs frames and shows what a player would see and hear.
/// </summary>
public class Scene {
	public Clock clock;
	public Paddle paddle;
	public Ball ball;
	public GameObject brick;
	public ClockFace clockFace;
	public CanvasGroup cgGray;
	public Text gameOverText;

	/// <summary>Each line is a key (left, right, none, r, escape) and a count of frames.</summary>
	public static void Main() {
		Scene scene = Build();
		string line;
		while (!Application.isQuitting && (line = Console.ReadLine()) != null) {
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || !new[] { "left", "right", "none", "r", "escape" }.Contains(words[0])) {
				Console.WriteLine("keys: left, right, none, r or escape, then a count of frames");
				continue;
			}
			scene.Play(words[0], words.Length > 1 && int.TryParse(words[1], out int frames) ? frames : 1);
			Console.WriteLine(scene.Describe());
		}
	}

	public static Scene Build() {
		Engine.Reset();
		Scene scene = new Scene();
		Camera camera = Make("Main Camera", "MainCamera", 0f, 0f).AddComponent<Camera>();
		camera.orthographicSize = 6f;
		camera.aspect = 4f / 3f;

		GameObject canvas = Make("Canvas", "Untagged", 0f, 0f);
		canvas.AddComponent<RectTransform>().rect = new Rect { width = 800f, height = 600f };
		canvas.AddComponent<Canvas>();
		scene.cgGray = OnCanvas<CanvasGroup>("Gray", canvas);
		scene.cgGray.alpha = 0f;
		scene.gameOverText = OnCanvas<Text>("GameOverText", canvas);
		scene.clockFace = OnCanvas<ClockFace>("ClockFace", canvas);
		scene.clockFace.img = scene.clockFace.gameObject.AddComponent<Image>();

		GameObject wallLeft = Box("WallLeft", "Wall", -5.75f, 0f, new Vector2(2f, 14f));
		GameObject wallRight = Box("WallRight", "Wall", 5.75f, 0f, new Vector2(2f, 14f));
		Box("WallTop", "Wall", 0f, 5.5f, new Vector2(14f, 2f));

		GameObject paddle = Body("Paddle", "Player", 0f, -4.5f, new Vector2(1.5f, 0.3f));
		scene.paddle = paddle.AddComponent<Paddle>();
		scene.paddle.width = 1.5f;
		scene.paddle.moveSpeed = 8f;
		scene.paddle.wallLeft = wallLeft;
		scene.paddle.wallRight = wallRight;
		Health(scene.paddle, "paddle", canvas, 1f);

		GameObject ball = Make("Ball", "Ball", 0f, 1.75f);
		ball.AddComponent<Rigidbody2D>();
		ball.AddComponent<SpriteRenderer>();
		ball.AddComponent<CircleCollider2D>().radius = 0.15f;
		ball.AddComponent<AudioSource>();
		scene.ball = ball.AddComponent<Ball>();
		scene.ball.moveSpeed = 3f;
		scene.ball.moveSpeedIncrease = 0.5f;
		scene.ball.clipHitWall = Clip("wall");
		scene.ball.clipHitBrick = Clip("brick");
		scene.ball.clipHitPaddle = Clip("paddle");
		scene.ball.clipHitClock = Clip("clock");

		// The prefab is not in play: only its copies are.
		scene.brick = Body("Brick", "Brick", 0f, 0f, new Vector2(0.9f, 0.4f));
		Engine.objects.Remove(scene.brick);
		Brick brick = scene.brick.AddComponent<Brick>();
		brick.moveSpeed = 1.5f;
		brick.clipBreak = Clip("break");

		GameObject clock = Body("Clock", "Clock", 0f, 3f, Vector2.one);
		AudioSource music = clock.AddComponent<AudioSource>();
		music.Play();
		clock.AddComponent<Animator>().clipLength = 1f;
		scene.clock = clock.AddComponent<Clock>();
		scene.clock.brick = scene.brick;
		scene.clock.clockFace = scene.clockFace.gameObject;
		scene.clock.paddle = scene.paddle;
		scene.clock.ball = scene.ball;
		scene.clock.gameOverText = scene.gameOverText;
		scene.clock.cgGray = scene.cgGray;
		scene.clock.clipSpawnBricks = Clip("spawn");
		scene.clock.clipGameOverWin = Clip("win");
		scene.clock.clipGameOverLoss = Clip("loss");
		scene.clock.spawnRate = 5f;
		scene.clock.spawnRateIncrease = 0.5f;
		Health(scene.clock, "clock", canvas, 1.5f);
		scene.clockFace.clock = clock.transform;
		return scene;
	}

	/// <summary>Holds the key for the given frames; r and escape are pressed on the first.</summary>
	public void Play(string key, int frames) {
		Input.horizontal = key == "left" ? -1f : key == "right" ? 1f : 0f;
		for (int i = 0; i < frames && !Application.isQuitting; i++) {
			if (i == 0 && (key == "r" || key == "escape")) {
				Input.PressKey(key == "r" ? KeyCode.R : KeyCode.Escape);
			}
			Engine.Frame();
		}
	}

	/// <summary>One line of what a player sees, and the sounds played since the last line.</summary>
	public string Describe() {
		Vector2 clockPosition = clock.transform.position, face = clockFace.transform.localPosition, ballPosition = ball.transform.position, velocity = ball.GetVelocity();
		Vector2[] bricks = Engine.objects.Where(o => o.tag == "Brick").Select(o => (Vector2)o.transform.position).ToArray();
		string line = $"t={Engine.frameCount * Time.deltaTime:0.00} | clock ({clockPosition.x:0.00},{clockPosition.y:0.00}) {Shown(clock.gameObject)} {clock.gameObject.tag} health {clock.healthCurrent}/{clock.healthMax} bar {clock.img.fillAmount:0.00} flash {clock.cg.alpha:0.00}"
			+ $" | face ({face.x:0},{face.y:0}) fill {clockFace.img.fillAmount:0.00}{(clockFace.img.enabled ? "" : " hidden")}"
			+ $" | paddle x={paddle.transform.position.x:0.00} {Shown(paddle.gameObject)} {paddle.gameObject.tag} health {paddle.healthCurrent}/{paddle.healthMax} bar {paddle.img.fillAmount:0.00} flash {paddle.cg.alpha:0.00}"
			+ $" | ball ({ballPosition.x:0.00},{ballPosition.y:0.00}) v({velocity.x:0.00},{velocity.y:0.00}) {(ball.IsVisible() ? "shown" : "hidden")}"
			+ $" | bricks {bricks.Length}: {string.Join(" ", bricks.Select(b => $"({b.x:0.0},{b.y:0.00})"))} | overlay {cgGray.alpha:0.00}{(gameOverText.enabled ? " " + gameOverText.text : "")}"
			+ $" | music {(clock.aud2.isPlaying ? "on" : "off")} | heard: {string.Join(", ", Engine.heard.Select(c => c.name))}{(Application.isQuitting ? " | quit" : "")}";
		Engine.heard.Clear();
		return line;
	}

	private static string Shown(GameObject o) {
		return o.GetComponent<SpriteRenderer>().enabled ? "shown" : "hidden";
	}

	private static GameObject Make(string name, string tag, float x, float y) {
		GameObject o = new GameObject(name) { tag = tag };
		o.transform.position = new Vector3(x, y, 0f);
		return o;
	}

	private static GameObject Box(string name, string tag, float x, float y, Vector2 size) {
		GameObject o = Make(name, tag, x, y);
		o.AddComponent<BoxCollider2D>().size = size;
		return o;
	}

	/// <summary>A moving sprite with a box collider and a sound source.</summary>
	private static GameObject Body(string name, string tag, float x, float y, Vector2 size) {
		GameObject o = Box(name, tag, x, y, size);
		o.AddComponent<Rigidbody2D>();
		o.AddComponent<SpriteRenderer>();
		o.AddComponent<AudioSource>();
		return o;
	}

	private static T OnCanvas<T>(string name, GameObject canvas) where T : Component, new() {
		GameObject o = Make(name, "Untagged", 0f, 0f);
		o.transform.parent = canvas.transform;
		return o.AddComponent<T>();
	}

	/// <summary>Full health, an empty bar and a clear damage flash on the canvas.</summary>
	private static void Health(Damageable d, string who, GameObject canvas, float invulnDuration) {
		d.healthCurrent = d.healthMax = 5;
		d.img = OnCanvas<Image>(who + " bar", canvas);
		d.img.fillAmount = 0f;
		d.cg = OnCanvas<CanvasGroup>(who + " flash", canvas);
		d.cg.alpha = 0f;
		d.healthDropRate = 2f;
		d.healthGainRate = 5f;
		d.invulnFlashInterval = 0.1f;
		d.invulnDuration = invulnDuration;
		d.clipFillHealth = Clip(who + " fill");
		d.clipTakeDamage = Clip(who + " damage");
		d.clipTakeLethal = Clip(who + " lethal");
	}

	private static AudioClip Clip(string name) {
		return new AudioClip { name = name };
	}
}
