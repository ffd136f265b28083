/*
 * Test scene driver that registers one screen touch source with world coordinates and enables
 * analysis, in that order. Each frame, it then passes every object's touch state to that object's
 * PudxBehaviour.
 */
using UnityEngine;

public class TestScenePBBehaviour : MonoBehaviour
{
	public GameObject inputController;
 
	private InputControllerBehaviour _inputControllerBehaviour;
 
private void Start()
	{
		_inputControllerBehaviour = inputController.GetComponent<InputControllerBehaviour>();
		_inputControllerBehaviour.RegisterTouchSources(new ITouchSource[] { new ScreenTouchSource(0, TouchInfoCoordinateType.World) });
		_inputControllerBehaviour.EnableInputAnalysis();
	}
 
	private void Update()
	{
		// Every touchable object needs a PudxBehaviour component for this call.
		foreach (GameObjectTouch got in _inputControllerBehaviour.GameObjectTouches)
			got.GameObject.GetComponent<PudxBehaviour>().ApplyTouch(got.IsActive, got.TouchPosition, got.TouchVelocity);
	}
}
