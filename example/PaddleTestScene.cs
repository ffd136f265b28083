using UnityEngine;
using static SceneBuilder;

/// <summary>
/// The paddle test scene: one test paddle on the left driven by screen touches through the input
/// controller, a ball served by the paddle's script, and walls on both ends to bounce from.
/// </summary>
public static class PaddleTestScene
{
	public static PudxBehaviour Build()
	{
		var camera = Create("MainCamera");
		camera.transform.position = new Vector3(0f, 0f, -10f);
		camera.AddComponent<Camera>().orthographicSize = 3.2f;

		Create("WallLeft", -5.5f, 0f).AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 8f);
		Create("WallRight", 5.5f, 0f).AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 8f);

		var ball = Create("Ball", 0f, 0f);
		ball.AddComponent<Rigidbody2D>();
		ball.AddComponent<CircleCollider2D>().radius = 0.25f;

		var pud = Create("Pudx", -4.3f, 0f);
		pud.AddComponent<Rigidbody2D>().isKinematic = true;
		pud.AddComponent<PolygonCollider2D>().points = new[]
		{
			new Vector2(-0.2f, -0.84f), new Vector2(0.2f, -0.84f), new Vector2(0.2f, 0.84f), new Vector2(-0.2f, 0.84f)
		};
		var pudx = pud.AddComponent<PudxBehaviour>();
		pudx.sliderObject = pud;
		pudx.facingVector = Vector2.right;
		pudx.ballObject = ball;

		var inputObject = Create("InputController");
		var input = inputObject.AddComponent<InputControllerBehaviour>();
		input.touchableObjects = new[] { pud };
		input.touchableObjectsControllers = new[] { 0 };

		Create("TestScene").AddComponent<TestScenePBBehaviour>().inputController = inputObject;
		return pudx;
	}
}
