/*
 * Spins the object about its local up axis at RotationSpeed degrees per second while the component
 * is enabled.
 */
using UnityEngine;

namespace BELRARO.MF
{
	public class MF_Rotator : MonoBehaviour
	{
		public float RotationSpeed;

		private bool _isEnabled;

		private void OnEnable()
		{
			_isEnabled = true;
		}

		private void OnDisable()
		{
			_isEnabled = false;
		}

		private void Update()
		{
			if (!_isEnabled)
			{
				return;
			}

			transform.Rotate(Vector3.up * (RotationSpeed * Time.deltaTime));
		}
	}
}
