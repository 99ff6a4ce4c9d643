using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its world in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of ../shared/JOBS.md, through the play host's scene, then the rules they rest on.</summary>
public class JobTests {
	private readonly Scene scene = Scene.Build();

	private Vector2 ClockAt => scene.clock.transform.position;
	private GameObject[] Bricks => Engine.objects.Where(o => o.tag == "Brick").ToArray();

	private bool Heard(string clip) {
		return Engine.heard.Any(c => c.name == clip);
	}

	private void PlayUntil(System.Func<bool> done, int frames = 400) {
		for (int i = 0; i < frames && !done(); i++) {
			scene.Play("none", 1);
		}
		Assert.True(done());
	}

	/// <summary>Past the intro and the bars' fill, with the ball parked at the side.</summary>
	private void Attack() {
		scene.Play("none", 110);
		scene.ball.ResetBall(new Vector2(-4.3f, -2f), Vector2.zero);
		Engine.heard.Clear();
	}

	private void HitClock() {
		scene.ball.ResetBall(ClockAt - new Vector2(0f, 0.8f), new Vector2(0f, 1f));
		PlayUntil(() => Heard("clock"), 20);
	}

	private GameObject DropBrickOnPaddle() {
		return Object.Instantiate(scene.brick, new Vector3(scene.paddle.transform.position.x, -4f, 0f), Quaternion.identity);
	}

	private void LoseThePaddle() {
		Attack();
		scene.paddle.healthCurrent = 1;
		DropBrickOnPaddle();
		PlayUntil(() => scene.gameOverText.enabled, 100);
	}

	[Fact]
	public void IntroPlaysBeforeTheBarsFillAndTheClockAttacks() {
		scene.Play("none", 45);
		Assert.False(scene.clock.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsTag("None"));
		Assert.Equal(0f, scene.clock.img.fillAmount);
		Assert.False(scene.ball.IsVisible() || Heard("clock fill"));
		scene.Play("none", 65);
		Assert.True(Heard("clock fill") && Heard("paddle fill"));
		Assert.Equal(1f, scene.clock.img.fillAmount);
		Assert.Equal(1f, scene.paddle.img.fillAmount);
		Assert.True(scene.ball.IsVisible());
	}

	[Fact]
	public void BallLaunchesBelowTheClockKeepsItsVelocityAndTurnsAtTheLimits() {
		PlayUntil(() => scene.ball.GetVelocity().y < 0f);
		Assert.Equal(ClockAt.y - 1.25f, scene.ball.GetY(), 3);
		Assert.False(scene.ball.IsVisible());
		scene.Play("none", 1);
		Assert.True(scene.ball.IsVisible());
		Rigidbody2D body = scene.ball.GetComponent<Rigidbody2D>();
		body.velocity = Vector2.one;
		scene.Play("none", 1);
		Assert.Equal(new Vector2(0f, -3f), body.velocity);

		scene.ball.ResetBall(new Vector2(4.4f, 0f), new Vector2(1f, 0f));
		scene.Play("none", 2);
		Assert.Equal(-3f, scene.ball.GetVelocity().x);

		scene.ball.ResetBall(new Vector2(0f, 4.3f), new Vector2(0.6f, 0.8f));
		PlayUntil(() => Heard("wall"), 10);
		Assert.Equal(1.8f, scene.ball.GetVelocity().x, 4);
		Assert.Equal(-2.4f, scene.ball.GetVelocity().y, 4);
	}

	[Fact]
	public void PaddleStopsAtTheWallsAndMovesAwayFromThem() {
		scene.Play("right", 60);
		float x = scene.paddle.transform.position.x;
		Assert.InRange(x, 3.99f, 4.17f);
		scene.Play("right", 5);
		Assert.Equal(x, scene.paddle.transform.position.x);
		scene.Play("left", 1);
		Assert.Equal(x - 0.16f, scene.paddle.transform.position.x, 3);
		scene.Play("left", 80);
		Assert.InRange(scene.paddle.transform.position.x, -4.17f, -3.99f);
	}

	[Fact]
	public void BallLeavesThePaddleAlongTheLineFromItsCentre() {
		Attack();
		scene.ball.ResetBall(new Vector2(0.5f, -3.9f), new Vector2(0f, -1f));
		PlayUntil(() => Heard("paddle"), 20);
		Vector2 expected = (scene.ball.transform.position - scene.paddle.transform.position).normalized * 3f;
		Assert.Equal(expected.x, scene.ball.GetVelocity().x, 4);
		Assert.Equal(expected.y, scene.ball.GetVelocity().y, 4);
	}

	[Fact]
	public void RowsDropAtDistinctSlotsFallAndLeaveBelowTheFloor() {
		Attack();
		PlayUntil(() => Bricks.Length > 0, 300);
		Assert.Equal(3, Bricks.Select(b => b.transform.position.x).Distinct().Count());
		Assert.All(Bricks, b => Assert.Contains(b.transform.position.x + 3.5f, Enumerable.Range(0, 8).Select(k => (float)k)));
		Assert.All(Bricks, b => Assert.Equal(1.5f, b.transform.position.y));
		scene.Play("none", 1);
		Assert.All(Bricks, b => Assert.Equal(1.47f, b.transform.position.y, 4));

		scene.clock.bricksPerRow = 8;
		PlayUntil(() => Bricks.Length > 3, 300);
		Assert.Equal(8, Bricks.Where(b => b.transform.position.y == 1.5f).Select(b => b.transform.position.x).Distinct().Count());

		GameObject low = Object.Instantiate(scene.brick, new Vector3(0f, -5.99f, 0f), Quaternion.identity);
		scene.Play("none", 2);
		Assert.DoesNotContain(low, Engine.objects);
	}

	[Fact]
	public void BallBreaksABrickAndBouncesOffIt() {
		Attack();
		GameObject brick = Object.Instantiate(scene.brick, new Vector3(-2f, 0f, 0f), Quaternion.identity);
		scene.ball.ResetBall(new Vector2(-2f, -0.5f), new Vector2(0f, 1f));
		PlayUntil(() => Heard("break"), 20);
		Assert.True(Heard("brick"));
		Assert.Equal(new Vector2(0f, -3f), scene.ball.GetVelocity());
		Assert.DoesNotContain(brick, Engine.objects);
	}

	[Fact]
	public void BrickHurtsThePaddleOnceUntilItsInvulnerabilityEnds() {
		Attack();
		GameObject brick = DropBrickOnPaddle();
		PlayUntil(() => Heard("paddle damage"), 20);
		Assert.DoesNotContain(brick, Engine.objects);
		Assert.Equal(4, scene.paddle.healthCurrent);
		Assert.Equal("Invuln", scene.paddle.gameObject.tag);
		Assert.InRange(scene.paddle.cg.alpha, 0.01f, 1f);
		scene.Play("none", 3);
		Assert.Equal(0f, scene.paddle.cg.alpha);
		scene.Play("none", 7);
		Assert.Equal(1f - 11 * 0.04f / 5f, scene.paddle.img.fillAmount, 3);

		Engine.heard.Clear();
		DropBrickOnPaddle();
		scene.Play("none", 30);
		Assert.Equal(4, scene.paddle.healthCurrent);
		Assert.False(Heard("paddle damage"));
		Assert.Equal(0.8f, scene.paddle.img.fillAmount, 1);
		Assert.Equal("Invuln", scene.paddle.gameObject.tag);
		scene.Play("none", 12);
		Assert.Equal("Player", scene.paddle.gameObject.tag);
		Assert.True(scene.paddle.GetComponent<SpriteRenderer>().enabled);
	}

	[Fact]
	public void LostBallCostsThePaddleTwoAndClearsTheBricks() {
		Attack();
		PlayUntil(() => Bricks.Length > 0, 300);
		scene.ball.ResetBall(new Vector2(3f, -5.95f), new Vector2(0f, -1f));
		scene.Play("none", 2);
		Assert.Equal(3, scene.paddle.healthCurrent);
		Assert.Empty(Bricks);
		Assert.False(scene.ball.IsVisible());
		Assert.Equal(ClockAt.y - 1.25f, scene.ball.GetY(), 3);
		scene.Play("none", 1);
		Assert.True(scene.ball.IsVisible());
	}

	[Fact]
	public void ClockHitCostsOneThenTheClockRefocusesDropsTheBufferRowAndAttacks() {
		Attack();
		HitClock();
		Assert.Equal(4, scene.clock.healthCurrent);
		Assert.True(Heard("clock damage"));
		Assert.Equal("Invuln", scene.clock.gameObject.tag);
		Assert.Equal(4.5f, scene.clock.spawnRate);
		Assert.Equal(3.5f, scene.ball.moveSpeed);
		scene.Play("none", 1);
		Assert.False(scene.ball.IsVisible());
		PlayUntil(() => !scene.clockFace.img.enabled, 10);

		PlayUntil(() => Bricks.Length > 0, 500);
		Assert.Equal(new float[] { -4, -3, -2, -1, 1, 2, 3, 4 }, Bricks.Select(b => b.transform.position.x).OrderBy(x => x));
		Assert.InRange(ClockAt.x, -0.2f, 0.2f);
		Assert.InRange(ClockAt.y, 2.8f, 3.2f);
		Assert.Equal(4, scene.clock.bricksPerRow);
		Assert.Equal("Clock", scene.clock.gameObject.tag);
		scene.Play("none", 2);
		Assert.True(scene.ball.IsVisible());
	}

	[Fact]
	public void ClockTakesNoHitBeforeItAttacks() {
		scene.Play("none", 10);
		HitClock();
		Assert.Equal(5, scene.clock.healthCurrent);
		Assert.False(Heard("clock damage"));
	}

	[Fact]
	public void ClockFaceFollowsTheClockAndFillsTowardTheNextRow() {
		Attack();
		scene.Play("none", 50);
		Vector2 face = scene.clockFace.transform.localPosition;
		Assert.Equal(ClockAt.x * 50f, face.x, 0.01);
		Assert.Equal(ClockAt.y * 50f, face.y, 0.01);
		float fill = scene.clockFace.img.fillAmount;
		scene.Play("none", 10);
		Assert.Equal(fill + 10 * 0.02f / 5f, scene.clockFace.img.fillAmount, 4);
	}

	[Fact]
	public void ClockAtZeroHealthWins() {
		Attack();
		PlayUntil(() => Bricks.Length > 0, 300);
		scene.Play("none", 20);
		scene.clock.healthCurrent = 1;
		HitClock();
		PlayUntil(() => scene.gameOverText.enabled, 100);
		Assert.Equal("YOU WIN", scene.gameOverText.text);
		Assert.Equal(1f, scene.cgGray.alpha);
		Assert.True(Heard("win") && Heard("clock lethal"));
		Assert.Empty(Bricks);
		Assert.False(scene.clock.aud2.isPlaying);
		scene.Play("none", 80);
		Assert.False(scene.clock.GetComponent<SpriteRenderer>().enabled);
	}

	[Fact]
	public void PaddleAtZeroHealthLosesWhileTheClockWeavesOn() {
		LoseThePaddle();
		Assert.Equal("YOU LOSE", scene.gameOverText.text);
		Assert.True(Heard("loss") && Heard("paddle lethal"));
		Assert.False(scene.clock.aud2.isPlaying);
		scene.Play("none", 60);
		Assert.False(scene.paddle.GetComponent<SpriteRenderer>().enabled || scene.paddle.GetComponent<Collider2D>().enabled);
		Vector2 before = ClockAt;
		Engine.heard.Clear();
		PlayUntil(() => Heard("spawn"), 300);
		Assert.NotEmpty(Bricks);
		Assert.NotEqual(before, ClockAt);
	}

	[Fact]
	public void RestartResetsTheGameAndReplaysTheIntro() {
		Attack();
		HitClock();
		PlayUntil(() => !scene.clockFace.img.enabled, 10);
		scene.Play("r", 1);
		Assert.Equal("Clock", scene.clock.gameObject.tag);
		Assert.True(scene.clockFace.img.enabled);

		LoseThePaddle();
		scene.clock.spawnRate = 2f;
		scene.ball.moveSpeed = 9f;
		scene.Play("r", 1);
		Assert.Equal(new Vector2(0f, 3f), ClockAt);
		Assert.Equal(0f, scene.paddle.transform.position.x);
		Assert.Equal(5, scene.clock.healthCurrent);
		Assert.Equal(5, scene.paddle.healthCurrent);
		Assert.Equal(0f, scene.paddle.img.fillAmount);
		Assert.False(scene.gameOverText.enabled || scene.ball.IsVisible());
		Assert.Equal(0f, scene.cgGray.alpha);
		Assert.True(scene.clock.aud2.isPlaying && scene.paddle.GetComponent<SpriteRenderer>().enabled);
		Assert.Equal(5f, scene.clock.spawnRate);
		Assert.Equal(3f, scene.ball.moveSpeed);
		Assert.Empty(Bricks);
		scene.Play("none", 40);
		Assert.False(scene.ball.IsVisible());
		PlayUntil(() => scene.ball.IsVisible(), 30);
		Assert.True(Heard("clock fill"));
	}

	[Fact]
	public void EscapeQuits() {
		scene.Play("escape", 5);
		Assert.True(Application.isQuitting);
		Assert.Equal(1, Engine.frameCount);
	}
}
