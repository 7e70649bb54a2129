/*
 * Shows one entry of Objects at a time, starting with the first. The D key or a new touch steps
 * forward, and A steps back, wrapping at both ends.
 */
using UnityEngine;

namespace BELRARO.MF
{
	public class MF_DemoObjectSwitcher : MonoBehaviour
	{
		public GameObject[] Objects;

		private int _currentIndex;

		private void Awake()
		{
			foreach (GameObject obj in Objects)
			{
				obj.SetActive(false);
			}

			Objects[_currentIndex].SetActive(true);
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.D) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
			{
				_currentIndex++;
			}
			else if (Input.GetKeyDown(KeyCode.A))
			{
				_currentIndex--;
			}
			else
			{
				return;
			}

			// The index wraps in both directions: with 3 objects, stepping past 2 gives 0, and
			// stepping below 0 gives 2.
			if (_currentIndex >= Objects.Length)
			{
				_currentIndex = 0;
			}
			else if (_currentIndex < 0)
			{
				_currentIndex = Objects.Length - 1;
			}

			foreach (GameObject obj in Objects)
			{
				obj.SetActive(false);
			}

			Objects[_currentIndex].SetActive(true);
		}
	}
}
