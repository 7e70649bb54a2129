/*
 * Two actions open a UI window: the default store window, or the UIWindow on a given prefab.
 * Without a RespawnPosOnWindowClose object they finish at once. With one, they stay active until
 * the LevelManager next raises OnResume, then unsubscribe and finish.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.UI )]
	public class OpenStoreWindow : FsmStateAction
	{
		public FsmGameObject RespawnPosOnWindowClose;

		public override void OnEnter()
		{
			UIWindow.OpenWindow( GlobalReferences.DefaultStoreWindowPrefab );

			if ( RespawnPosOnWindowClose.Value != null )
			{
				LevelManager.Instance.OnResume += Spawn;
			}
			else
			{
				Finish();
			}
		}

		public void Spawn()
		{
			// Unsubscribing before finishing keeps this handler from running again on a later
			// resume.
			LevelManager.Instance.OnResume -= Spawn;
			Finish();
		}
	}

	public class OpenWindowAction : FsmStateAction
	{
		public FsmGameObject WindowPrefab;

		public FsmGameObject RespawnPosOnWindowClose;

		public override void OnEnter()
		{
			UIWindow.OpenWindow(WindowPrefab.Value.GetComponent<UIWindow>() );

			if ( RespawnPosOnWindowClose.Value != null )
			{
				LevelManager.Instance.OnResume += OnResume;
			}
			else
			{
				Finish();
			}
		}

		public void OnResume()
		{
			LevelManager.Instance.OnResume -= OnResume;
			Finish();
		}
	}
}
