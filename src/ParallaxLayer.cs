/*
 * Each frame places the layer at the main camera's position scaled per axis: power 1 follows the
 * camera exactly, 0 stays at the origin, and z is always 0.
 */
using UnityEngine;

public class ParallaxLayer : MonoBehaviour
{
	public float HorizontalParallaxPower = 1f;
	public float VerticalParallaxPower = 1f;

	void Awake()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (GameCamera.MainCamera == null)
		{
			return;
		}

		transform.position = Vector3.Scale(
			GameCamera.MainCamera.transform.position,
			new Vector3(HorizontalParallaxPower, VerticalParallaxPower, 0));
	}
}
