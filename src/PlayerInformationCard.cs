/*
 * Manages the information cards for one player slot. There is a default card, created on first
 * use, whose text follows a stack of messages tagged by source, plus any number of cards created
 * ahead of time and stored by integer id. Showing a card pushes or activates it and plays the
 * slide animation forward from its start. Removing the last entry plays the animation backward
 * from its end. Update pauses each active id card once the forward slide completes, and
 * deactivates it once the reverse slide reaches its start. Linking a player passes the player's
 * character to the owned-entity UI under this object and unlinks them on death.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerInformationCard : MonoBehaviour
{
	/// <summary>
	/// One pushed message and the object that pushed it, so that source can later remove its own
	/// entry.
	/// </summary>
	public struct InfoCardStackEntry
	{
		public Object Source;

		public string message;
	}

	/// <summary>
	/// Value type: copies share the GameObject, components and list by reference. List edits made
	/// through a copy are therefore visible everywhere, but reassigning a field on a copy is not.
	/// </summary>
	public struct InformationCard
	{
		public GameObject _instantiatedInformationCard;

		public PlayerInfoCardMessage _infoCardMessage;

		public List<InfoCardStackEntry> _playerInfoCardStack;

		public Animator _cardAnimator;
	}

	[Header("Player cards")]
	[SerializeField]
	protected GameObject _playerCharacterInformationPrefab;

	/// <summary>
	/// Cards made by EarlyInstantiatePlayerCard, keyed by the id handed back to callers. No code in
	/// this class removes entries.
	/// </summary>
	protected Dictionary<uint, InformationCard> _informationCardStack = new Dictionary<uint, InformationCard>();

	/// <summary>
	/// Id of the card last shown through RegisterCardOnStack, with -1 meaning the default card.
	/// </summary>
	protected int _activeCardId = -1;

	/// <summary>
	/// Created on the first ShowInformationCard call without an id. Until then its fields are null
	/// and RemoveInformationCard returns early for it.
	/// </summary>
	protected InformationCard _defaultCard;

	public ZENMERENPlayer LinkedPlayer { get; protected set; }

	private void Update()
	{
		foreach (KeyValuePair<uint, InformationCard> entry in _informationCardStack)
		{
			// Inactive cards are skipped, so a card hidden after its reverse slide is not checked
			// again until it is reactivated.
			if (entry.Value._instantiatedInformationCard.activeSelf)
			{
				HandleAnimationPause((int)entry.Key);
				HandleCardDestroyBasedOnAnimation((int)entry.Key);
			}
		}
	}

	private void OnDestroy()
	{
		if (LinkedPlayer)
		{
			UnlinkPlayer();
		}
	}

	private void InstantiateDefaultPlayerCard(GameObject cardPrefab)
	{
		_defaultCard = InstantiatePlayerCard(cardPrefab);
	}

	public int EarlyInstantiatePlayerCard(GameObject cardPrefab, Object source, string message)
	{
		// Starts at the current count and steps up past taken keys. For example, with keys 0 and 2
		// the count 2 is taken, so id 3 is used.
		uint cardId = (uint)_informationCardStack.Count;
		while (_informationCardStack.ContainsKey(cardId))
		{
			cardId++;
		}
		_informationCardStack.Add(cardId, InstantiatePlayerCard(cardPrefab));
		_informationCardStack[cardId]._infoCardMessage.SetMessage(message);
		// Created hidden with its message already on its stack. RegisterCardOnStack activates it
		// when it is shown by id.
		_informationCardStack[cardId]._instantiatedInformationCard.SetActive(value: false);
		_informationCardStack[cardId]._playerInfoCardStack.Add(new InfoCardStackEntry
		{
			message = message,
			Source = source
		});
		return (int)cardId;
	}

	public InformationCard InstantiatePlayerCard(GameObject cardPrefab)
	{
		GameObject cardObject = UnityEngine.Object.Instantiate(cardPrefab, base.transform);
		if (cardObject == null)
		{
			Debug.LogWarning("Unable to spawn player information card");
			return default(InformationCard);
		}
		InformationCard result = default(InformationCard);
		result._instantiatedInformationCard = cardObject;
		result._infoCardMessage = cardObject.GetComponent<PlayerInfoCardMessage>();
		result._cardAnimator = cardObject.GetComponent<Animator>();
		result._playerInfoCardStack = new List<InfoCardStackEntry>();
		// A card spawned after the player's character exists has its owned-entity UI linked
		// immediately.
		if (LinkedPlayer && LinkedPlayer.PlayerCharacter)
		{
			IOwnedEntityUI[] componentsInChildren = cardObject.GetComponentsInChildren<IOwnedEntityUI>();
			foreach (IOwnedEntityUI ownedEntityUI in componentsInChildren)
			{
				if (ownedEntityUI != null)
				{
					ownedEntityUI.SetOwner(LinkedPlayer.PlayerCharacter);
				}
			}
		}
		return result;
	}

	public void ShowInformationCard(GameObject informationCardPrefab, Object source, string message, int id = -1)
	{
		if (informationCardPrefab)
		{
			// Before showing, this clears the shown card's entry for this source. If the default
			// card was last shown, repeated calls from one source replace that source's earlier
			// entry instead of stacking.
			RemoveInformationCard(source, _activeCardId);
			// The prefab is used only the first time the default card is needed, and later prefabs
			// are ignored for it.
			if (id < 0 && _defaultCard._instantiatedInformationCard == null)
			{
				InstantiateDefaultPlayerCard(informationCardPrefab);
			}
			RegisterCardOnStack(message, source, id);
		}
	}

	public void SetCardType(bool noBackground, int id = -1)
	{
		if (id < 0)
		{
			_defaultCard._infoCardMessage.SetCardType(noBackground);
		}
		else
		{
			_informationCardStack[(uint)id]._infoCardMessage.SetCardType(noBackground);
		}
	}

	public T ShowInformationCard<T>(T informationCardPrefab, Object source, string message, int id = -1) where T : MonoBehaviour
	{
		if (!informationCardPrefab)
		{
			return null;
		}
		ShowInformationCard(informationCardPrefab.gameObject, source, message);
		InformationCard informationCard = default(InformationCard);
		informationCard = ((id >= 0) ? _informationCardStack[(uint)id] : _defaultCard);
		return informationCard._instantiatedInformationCard.GetComponent<T>();
	}

	public void RegisterCardOnStack(string message, Object source, int id = -1)
	{
		InformationCard informationCard = default(InformationCard);
		if (id >= 0)
		{
			// An id card's message was set when it was created, so it only needs activating and
			// nothing is pushed onto its stack.
			informationCard = _informationCardStack[(uint)id];
			_informationCardStack[(uint)id]._instantiatedInformationCard.SetActive(value: true);
		}
		else
		{
			informationCard = _defaultCard;
			// The newest entry's message is displayed, so the default card shows the top of its
			// stack.
			informationCard._playerInfoCardStack.Add(new InfoCardStackEntry
			{
				message = message,
				Source = source
			});
			if (informationCard._infoCardMessage)
			{
				informationCard._infoCardMessage.SetMessage(informationCard._playerInfoCardStack.Last().message);
			}
		}
		// Speed 1 plays the animation forward. Together with restarting at normalized time 0, this
		// slides the card in from the start.
		ChangeAnimationSpeed(1f, id);
		if (informationCard._cardAnimator)
		{
			informationCard._cardAnimator.Play("Base Layer.OnboardingCardSlide", 0, 0f);
		}
		_activeCardId = id;
	}

	public void RemoveInformationCard(Object source, int id = -1)
	{
		// A negative id picks the default card. A non-negative id must exist in the dictionary, or
		// the indexer throws.
		InformationCard informationCard = ((id < 0) ? _defaultCard : _informationCardStack[(uint)id]);
		if (informationCard._instantiatedInformationCard == null)
		{
			return;
		}
		if (id < 0)
		{
			// Removes only the first entry whose source matches. If nothing matches, the stack is
			// unchanged and the checks below still run.
			for (int i = 0; i < informationCard._playerInfoCardStack.Count; i++)
			{
				if (informationCard._playerInfoCardStack[i].Source == source)
				{
					informationCard._playerInfoCardStack.RemoveAt(i);
					break;
				}
			}
		}
		else if (informationCard._playerInfoCardStack.Count > 0)
		{
			// Id cards ignore source and drop their newest entry.
			informationCard._playerInfoCardStack.RemoveAt(informationCard._playerInfoCardStack.Count - 1);
		}
		if (informationCard._playerInfoCardStack.Count == 0)
		{
			// An empty stack plays the slide backward from its end, so the card slides out. Update
			// later deactivates id cards once the slide reaches its start.
			ChangeAnimationSpeed(-1f, id);
			if (informationCard._cardAnimator)
			{
				informationCard._cardAnimator.Play("Base Layer.OnboardingCardSlide", 0, 1f);
			}
		}
		else if (informationCard._playerInfoCardStack.Count > 0 && informationCard._infoCardMessage)
		{
			// Otherwise the card falls back to the message now on top. For example, after removing
			// the newer of two entries, the older one shows again.
			informationCard._infoCardMessage.SetMessage(informationCard._playerInfoCardStack.Last().message);
		}
	}

	private void OnPlayerCharacterSpawned(CoreEntity playerCharacter)
	{
		// The !this check stops a destroyed card that is still subscribed to the player's event
		// from running this.
		if (!_playerCharacterInformationPrefab || !playerCharacter || !this)
		{
			return;
		}
		IOwnedEntityUI[] componentsInChildren = GetComponentsInChildren<IOwnedEntityUI>();
		foreach (IOwnedEntityUI ownedEntityUI in componentsInChildren)
		{
			ownedEntityUI.SetOwner(playerCharacter);
		}
	}

	private void OnPlayerCharacterDied(ZENMERENPlayer player)
	{
		IOwnedEntityUI[] componentsInChildren = GetComponentsInChildren<IOwnedEntityUI>();
		foreach (IOwnedEntityUI ownedEntityUI in componentsInChildren)
		{
			ownedEntityUI.UnlinkOwner();
		}
	}

	public void LinkPlayer(ZENMERENPlayer player)
	{
		if (!player)
		{
			return;
		}
		LinkedPlayer = player;
		// Subscribes before the immediate check so a character assigned later is also picked up. A
		// character already present is linked at once.
		LinkedPlayer.OnAssignedPlayerCharacter += OnPlayerCharacterSpawned;
		if (LinkedPlayer.PlayerCharacter)
		{
			OnPlayerCharacterSpawned(LinkedPlayer.PlayerCharacter);
		}
		LinkedPlayer.OnPlayerCharacterDied += OnPlayerCharacterDied;
	}

	public void UnlinkPlayer()
	{
		IOwnedEntityUI[] componentsInChildren = GetComponentsInChildren<IOwnedEntityUI>();
		foreach (IOwnedEntityUI ownedEntityUI in componentsInChildren)
		{
			ownedEntityUI.UnlinkOwner();
		}
		LinkedPlayer.OnAssignedPlayerCharacter -= OnPlayerCharacterSpawned;
		LinkedPlayer.OnPlayerCharacterDied -= OnPlayerCharacterDied;
		LinkedPlayer = null;
	}

	private void ChangeAnimationSpeed(float animationSpeed, int id = -1)
	{
		InformationCard informationCard = ((id < 0) ? _defaultCard : _informationCardStack[(uint)id]);
		if (informationCard._cardAnimator)
		{
			informationCard._cardAnimator.SetFloat("AnimationSpeed", animationSpeed);
		}
	}

	private void HandleAnimationPause(int id = -1)
	{
		InformationCard informationCard = ((id < 0) ? _defaultCard : _informationCardStack[(uint)id]);
		if (!informationCard._cardAnimator)
		{
			return;
		}
		AnimatorStateInfo currentAnimatorStateInfo = informationCard._cardAnimator.GetCurrentAnimatorStateInfo(0);
		// Acts only when the speed is not negative. Once a forward slide reaches its end, the
		// speed drops to 0 so the card holds its slid-in pose.
		if (!(informationCard._cardAnimator.GetFloat("AnimationSpeed") < 0f))
		{
			if ((double)currentAnimatorStateInfo.normalizedTime >= 1.0)
			{
				ChangeAnimationSpeed(0f, id);
			}
		}
	}

	private void HandleCardDestroyBasedOnAnimation(int id = -1)
	{
		InformationCard informationCard = ((id < 0) ? _defaultCard : _informationCardStack[(uint)id]);
		if (!informationCard._cardAnimator || !(informationCard._cardAnimator.GetFloat("AnimationSpeed") < 0f))
		{
			return;
		}
		AnimatorStateInfo currentAnimatorStateInfo = informationCard._cardAnimator.GetCurrentAnimatorStateInfo(0);
		// During a reverse slide, reaching normalized time 0 means the card has fully slid out. It
		// is then deactivated rather than destroyed, so the instance is kept.
		if ((double)currentAnimatorStateInfo.normalizedTime <= 0.0)
		{
			informationCard._instantiatedInformationCard.SetActive(value: false);
		}
	}
}
