/*
 * Singleton bar that holds per-player information card slots in a top and a bottom layout group,
 * indexed by player index. On Start it registers itself as the instance and collects the cards
 * under each group. It then links cards to players as they join or leave, and to players already
 * present, before raising OnCreated. The static methods route create, show, set-type and clear
 * calls to the card at the player's index in the chosen bar, and do nothing when no instance
 * exists. An id from CreateNewPlayerInformationCard targets that specific card, and -1 targets the
 * slot's default card.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInformationBar : MonoBehaviour
{
	public delegate void CreationEvent();

	[SerializeField]
	protected LayoutGroup TopBarLayoutGroup;

	[SerializeField]
	protected LayoutGroup BottomBarLayoutGroup;

	public static PlayerInformationBar.CreationEvent OnCreated;

	/// <summary>
	/// Placeholder arrays of four. Start replaces both with the cards actually found under each
	/// layout group, so their lengths follow the scene.
	/// </summary>
	protected PlayerInformationCard[] _playerInformationCardsBottom { get; set; } = new PlayerInformationCard[4];

	protected PlayerInformationCard[] _playerInformationCardsTop { get; set; } = new PlayerInformationCard[4];

	public static PlayerInformationBar Instance { get; protected set; }

	private void Start()
	{
		Instance = this;
		_playerInformationCardsTop = TopBarLayoutGroup.GetComponentsInChildren<PlayerInformationCard>();
		_playerInformationCardsBottom = BottomBarLayoutGroup.GetComponentsInChildren<PlayerInformationCard>();
		// If either group has no cards, the bar subscribes to no join or leave events and never
		// raises OnCreated, although Instance is already set.
		if (_playerInformationCardsBottom.Length == 0 || _playerInformationCardsTop.Length == 0)
		{
			return;
		}
		GameManager.OnPlayerJoined += LinkPlayerCard;
		GameManager.OnPlayerLeft += UnlinkPlayerCard;
		// Players who joined before this bar started never raise OnPlayerJoined for it, so they
		// are linked here. Null entries in the player array are skipped.
		if (GameManager.Initialized)
		{
			ZENMERENPlayer[] players = GameManager.Players;
			foreach (ZENMERENPlayer player in players)
			{
				if (player)
				{
					LinkPlayerCard(player);
				}
			}
		}
		// Raised last, so listeners see Instance set and the existing players linked.
		if (OnCreated != null)
		{
			OnCreated();
		}
	}

	private void LinkPlayerCard(ZENMERENPlayer player)
	{
		if (!player)
		{
			return;
		}
		// Each group is checked separately because the two may hold different numbers of cards. A
		// player index beyond a group's count just gets no card in that group.
		if (player.PlayerIndex < _playerInformationCardsBottom.Length)
		{
			_playerInformationCardsBottom[player.PlayerIndex].LinkPlayer(player);
		}
		if (player.PlayerIndex < _playerInformationCardsTop.Length)
		{
			_playerInformationCardsTop[player.PlayerIndex].LinkPlayer(player);
		}
	}

	private void UnlinkPlayerCard(ZENMERENPlayer player)
	{
		if (!player)
		{
			return;
		}
		if (player.PlayerIndex < _playerInformationCardsBottom.Length)
		{
			_playerInformationCardsBottom[player.PlayerIndex].UnlinkPlayer();
		}
		if (player.PlayerIndex < _playerInformationCardsTop.Length)
		{
			_playerInformationCardsTop[player.PlayerIndex].UnlinkPlayer();
		}
	}

	public static void CreateNewPlayerInformationCard(ZENMERENPlayer player, GameObject prefab, Object source, string message, out int id, InformationBarPosition informationBarPosition = InformationBarPosition.Bottom)
	{
		// Stays -1 when there is no instance or the position is neither Top nor Bottom. Elsewhere,
		// -1 means the default card.
		id = -1;
		switch (informationBarPosition)
		{
		case InformationBarPosition.Top:
			if (Instance)
			{
				id = Instance._playerInformationCardsTop[player.PlayerIndex].EarlyInstantiatePlayerCard(prefab, source, message);
			}
			break;
		case InformationBarPosition.Bottom:
			if (Instance)
			{
				id = Instance._playerInformationCardsBottom[player.PlayerIndex].EarlyInstantiatePlayerCard(prefab, source, message);
			}
			break;
		}
	}

	/// <summary>
	/// A negative id targets the slot's default card. A non-negative id targets a card made earlier
	/// by CreateNewPlayerInformationCard at the same position.
	/// </summary>
	public static void ShowPlayerInformationCard(ZENMERENPlayer player, GameObject cardPrefab, Object source, string message, int id = -1, InformationBarPosition informationBarPosition = InformationBarPosition.Bottom)
	{
		switch (informationBarPosition)
		{
		case InformationBarPosition.Top:
			Instance?._playerInformationCardsTop[player.PlayerIndex].ShowInformationCard(cardPrefab, source, message, id);
			break;
		case InformationBarPosition.Bottom:
			Instance?._playerInformationCardsBottom[player.PlayerIndex].ShowInformationCard(cardPrefab, source, message, id);
			break;
		}
	}

	/// <summary>
	/// Returns the component of type T on the shown card, or null when there is no instance, the
	/// position is unknown, or the card rejects a missing prefab. No id is passed, so this always
	/// works with the default card.
	/// </summary>
	public static T ShowPlayerInformationCard<T>(ZENMERENPlayer player, T cardPrefab, Object source, string message, InformationBarPosition informationBarPosition = InformationBarPosition.Bottom) where T : MonoBehaviour
	{
		switch (informationBarPosition)
		{
		case InformationBarPosition.Top:
			return Instance?._playerInformationCardsTop[player.PlayerIndex].ShowInformationCard(cardPrefab, source, message);
		case InformationBarPosition.Bottom:
			return Instance?._playerInformationCardsBottom[player.PlayerIndex].ShowInformationCard(cardPrefab, source, message);
		default:
			return null;
		}
	}

	public static void SetPlayerInformationCardType(ZENMERENPlayer player, bool noBackground, int id = -1, InformationBarPosition informationBarPosition = InformationBarPosition.Bottom)
	{
		switch (informationBarPosition)
		{
		case InformationBarPosition.Top:
			Instance?._playerInformationCardsTop[player.PlayerIndex].SetCardType(noBackground, id);
			break;
		case InformationBarPosition.Bottom:
			Instance?._playerInformationCardsBottom[player.PlayerIndex].SetCardType(noBackground, id);
			break;
		}
	}

	/// <summary>
	/// For the default card this removes the entry pushed by source. For an id card it drops the
	/// newest entry; see RemoveInformationCard.
	/// </summary>
	public static void ClearPlayerInformationCard(ZENMERENPlayer player, Object source, int id = -1, InformationBarPosition informationBarPosition = InformationBarPosition.Bottom)
	{
		switch (informationBarPosition)
		{
		case InformationBarPosition.Top:
			Instance?._playerInformationCardsTop[player.PlayerIndex].RemoveInformationCard(source, id);
			break;
		case InformationBarPosition.Bottom:
			Instance?._playerInformationCardsBottom[player.PlayerIndex].RemoveInformationCard(source, id);
			break;
		}
	}

	/// <summary>
	/// Removes the static GameManager subscriptions so those events stop calling into this
	/// destroyed bar.
	/// </summary>
	private void OnDestroy()
	{
		GameManager.OnPlayerJoined -= LinkPlayerCard;
		GameManager.OnPlayerLeft -= UnlinkPlayerCard;
	}
}
