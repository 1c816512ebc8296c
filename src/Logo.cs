/*
 * Spins its RectTransform clockwise at RotSpeed degrees per second, independent of frame rate.
 */
using UnityEngine;

public class Logo : MonoBehaviour
{
	public float RotSpeed = 20f;

	private RectTransform _Trans;

	private void Start()
	{
		_Trans = GetComponent<RectTransform>();
	}

	private void Update()
	{
		float angle = Time.deltaTime * RotSpeed;
		_Trans.Rotate(0f, 0f, -angle);
	}
}
