/*
 * Serializable target that, depending on selection, either follows Camera.main or holds an
 * assigned GameObject.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	[System.Serializable]
	public class MainCameraTarget
	{
		public CameraSelectionOptions selection;

		[SerializeField] private GameObject _gameObject;
		public Component component;
		public string expectedComponentType;


		public GameObject gameObject
		{
			get
			{
				if (selection == CameraSelectionOptions.MainCamera)
				{
					// Camera.main is read on every access, so this returns whichever camera is
					// main at that moment.
					return Camera.main.gameObject;
				}
				else
				{
					return _gameObject;
				}
			}

			set
			{
				Camera mainCamera = Camera.main;
				// In MainCamera mode, only the current main camera's object, or null when none
				// exists, may be stored; any other value logs an error and is discarded.
				if (selection == CameraSelectionOptions.MainCamera && value != (mainCamera ? mainCamera.gameObject : null))
				{
					Debug.LogError(
						"MainCameraTarget: you are trying to assign a GameObject that is not the MainCamera");
					return;
				}
				_gameObject = value;
			}
		}
	}
}
