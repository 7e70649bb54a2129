/*
 * Lets the state go on only on the master client, which finishes this action on entry; other
 * clients stay waiting here.
 */
using ExitGames.Client.Photon;
using Photon.Pun;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.Network )]
	public class BlockClientAction : FsmStateAction
	{
		public override void OnEnter()
		{
			if ( GGWPUNRoomManager.IsMasterClient )
			{
				Finish();
			}
		}
	}
}
