/*
 * Turns a networked trigger into a press or hold interaction synchronised through Photon RPCs.
 * Entities that enter subscribe their owner's interact input. Pressing sends RPCInteract to all
 * clients, and each client records the interactor and either completes at once or starts a hold
 * timer. Movement, weapon and damage hooks are linked only on the interactor's own client, and
 * that client's Update sends RPCCompleteInteraction once Progress reaches 1. Releasing the input,
 * taking damage, starting WAAAGH or leaving the trigger sends RPCReleaseInteract instead.
 */
using System.Linq;
using FMOD.Studio;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(PhotonView))]
public class InteractableComponent : NetworkedEntityTrigger
{
	public delegate void OnTrigger(CoreEntity Interactor);

	public delegate void OnChangeActiveEvent();

	[Tooltip("If false, it will not fire until set to true, this is not buffered. Will be enabled by using the InteractTriggerAction in the FSM")]
	[FormerlySerializedAs("Active")]
	[SerializeField]
	protected bool _active = true;

	public OnTrigger InteractionStoppedEvent;

	public OnTrigger InteractionStartedEvent;

	public OnTrigger InteractionCompleteEvent;

	public OnTrigger SecondaryInteractionEvent;

	public OnChangeActiveEvent OnChangeActive;

	public bool DamageInteruptsAction = true;

	public bool StopFxStartOnComplete = true;

	[Header("UI")]
	[Tooltip("This object will be active when close enough to interact with")]
	[FormerlySerializedAs("InteractPossibleInformation")]
	public GameObject InteractableActivePopup;

	public GameObject InteractorInRangePopup;

	public float TimeToHoldUntillTriggered;

	public Weapon HoldInteractAnimationPlaceholder;

	[Header("Fx")]
	public FXDescription FxOnStart;

	public FXDescription FxOnStopped;

	private EventInstance _startSFX;

	private GameObject _startVFX;

	/// <summary>
	/// The Time.time value when the hold started on this client.
	/// </summary>
	protected float _interactionStartedTimestamp;

	[SerializeField]
	protected bool _listenToSecondaryInteract;

	/// <summary>
	/// There is at most one interactor at a time; null means the interactable is free.
	/// </summary>
	private CoreEntity _interactor;

	public bool Active
	{
		get
		{
			return _active;
		}
		set
		{
			_active = value;
			if (InteractableActivePopup)
			{
				InteractableActivePopup.SetActive(value);
			}
			if (InteractorInRangePopup)
			{
				// The in-range popup shows only while the component is active and something is
				// inside.
				InteractorInRangePopup.SetActive(_active && _enteredEntities.Count > 0);
			}
			OnChangeActive?.Invoke();
		}
	}

	public float Progress
	{
		get
		{
			if (!_active || !_interactor)
			{
				return 0f;
			}
			// Example: a hold time of 2 started at 10 gives 0.5 at time 11. The value is not
			// clamped, so it can exceed 1 until completion clears the interactor.
			return (Time.time - _interactionStartedTimestamp) / TimeToHoldUntillTriggered;
		}
	}

	public bool Interacted { get; protected set; }

	protected override void Awake()
	{
		base.Awake();
		if (InteractableActivePopup)
		{
			InteractableActivePopup.SetActive(Active);
		}
		if (InteractorInRangePopup)
		{
			InteractorInRangePopup.SetActive(Active && _enteredEntities.Count > 0);
		}
		// The FX handlers keep the start FX instances so that stopping or completing can end them.
		InteractionStartedEvent += delegate
		{
			if (FxOnStart != null && FxOnStart.HasContent())
			{
				FxOnStart.SpawnFX(base.transform.position, Quaternion.identity, out _startVFX, out _startSFX, base.transform);
			}
		};
		InteractionStoppedEvent += delegate
		{
			StopStartFX();
			if (FxOnStopped != null && FxOnStopped.HasContent())
			{
				FxOnStopped.SpawnFX(base.transform.position, Quaternion.identity, base.transform);
			}
		};
		InteractionCompleteEvent += delegate
		{
			if (StopFxStartOnComplete)
			{
				StopStartFX();
			}
		};
	}

	private void StopStartFX()
	{
		if (_startSFX.isValid())
		{
			_startSFX.stop(STOP_MODE.IMMEDIATE);
		}
		if (_startVFX != null)
		{
			Object.Destroy(_startVFX);
		}
	}

	protected override void TriggerEntered(CoreEntity entity)
	{
		base.TriggerEntered(entity);
		if (entity.HasOwner || entity.IsLocalPlayer)
		{
			// Release is subscribed only when an interaction starts, in OnInteract.
			entity.Owner.InputComponent.OnPressedInteract += OnInteract;
			if (_listenToSecondaryInteract)
			{
				entity.Owner.InputComponent.OnSecondaryInteraction += OnSecondaryInteract;
			}
			if (InteractorInRangePopup)
			{
				InteractorInRangePopup.SetActive(_active);
			}
		}
	}

	protected override void TriggerLeft(CoreEntity entity)
	{
		base.TriggerLeft(entity);
		if (_interactor == entity)
		{
			// Leaving mid-interaction releases the interaction on every client.
			PhotonView.RPC("RPCReleaseInteract", RpcTarget.All, entity);
		}
		if (entity && (entity.HasOwner || entity.IsLocalPlayer))
		{
			entity.Owner.InputComponent.OnPressedInteract -= OnInteract;
			entity.Owner.InputComponent.OnReleaseInteract -= OnReleaseInteract;
			if (_listenToSecondaryInteract)
			{
				entity.Owner.InputComponent.OnSecondaryInteraction -= OnSecondaryInteract;
			}
			if (InteractorInRangePopup)
			{
				// Stays visible while any local player is still inside.
				InteractorInRangePopup.SetActive(_active && _enteredEntities.Any((CoreEntity ce) => ce.IsLocalPlayer));
			}
		}
	}

	private void Update()
	{
		// Only the interactor's own client sends the completion RPC; other clients wait for it.
		if (TimeToHoldUntillTriggered > 0f && _interactor && _active && _interactor.IsLocal && Progress >= 1f)
		{
			PhotonView.RPC("RPCCompleteInteraction", RpcTarget.All, _interactor);
		}
	}

	private void OnInteract(ZENMERENPlayer player)
	{
		// Ignored while another interaction is running.
		if (_active && _interactor == null)
		{
			player.InputComponent.OnReleaseInteract += OnReleaseInteract;
			PhotonView.RPC("RPCInteract", RpcTarget.All, player.PlayerCharacter);
		}
	}

	private void OnReleaseInteract(ZENMERENPlayer player)
	{
		player.InputComponent.OnReleaseInteract -= OnReleaseInteract;
		if (_interactor == player.PlayerCharacter)
		{
			PhotonView.RPC("RPCReleaseInteract", RpcTarget.All, player.PlayerCharacter);
		}
	}

	private void OnSecondaryInteract(ZENMERENPlayer inputPlayer)
	{
		SecondaryInteractionEvent?.Invoke(inputPlayer.PlayerCharacter);
	}

	[PunRPC]
	private void RPCInteract(CoreEntity interactor)
	{
		// Every client runs this, so these checks reject a second interactor and an interactor
		// whose weapon trigger is locked.
		if (_interactor != null)
		{
			Debug.Log("Tried to interact with an interactable that already had an interactor");
			return;
		}
		if (interactor == null)
		{
			return;
		}
		if (interactor.HasWeaponManagerComponent && interactor.WeaponManagerComponent.TriggerIsLocked)
		{
			return;
		}
		_interactor = interactor;
		InteractionStartedEvent?.Invoke(interactor);
		// A zero or negative hold time completes immediately, without linking events or setting
		// the timestamp.
		if (TimeToHoldUntillTriggered <= 0f)
		{
			RPCCompleteInteraction(interactor);
			return;
		}
		_interactionStartedTimestamp = Time.time;
		LinkEvents(interactor);
	}

	protected void LinkEvents(CoreEntity interactor)
	{
		// Only the interactor's own client changes that interactor's movement, weapons and damage
		// handling.
		if (!interactor || !interactor.IsLocal)
		{
			return;
		}
		if (interactor.HasMovementController)
		{
			// The movement modifier is keyed to this component so that UnLinkEvents can remove it.
			interactor.MovementController.AddMovementModifier(this, Vector2.zero, allowInfiniteJumps: false, 0f, 1f);
		}
		if (interactor.HasHealthComponent && DamageInteruptsAction)
		{
			interactor.HealthComponent.OnTakeDamageEvent += InteractorTookDamage;
		}
		if (interactor.HasWaaaghComponent)
		{
			interactor.WaaaghComponent.OnWaaaghStart += InteractorStartedWAAAGH;
		}
		if (interactor.HasWeaponManagerComponent)
		{
			// Equips the placeholder weapon for the hold and locks weapon swapping until
			// UnLinkEvents re-equips the current weapon.
			interactor.WeaponManagerComponent.EquipWeapon(HoldInteractAnimationPlaceholder, 0);
			interactor.WeaponManagerComponent.LockWeaponSwap = true;
		}
	}

	protected void UnLinkEvents(CoreEntity interactor)
	{
		if (!interactor || !interactor.IsLocal)
		{
			return;
		}
		if (interactor.HasMovementController)
		{
			interactor.MovementController.RemoveMovementModifier(this);
		}
		if (interactor.HasWeaponManagerComponent)
		{
			interactor.WeaponManagerComponent.ReEquipCurrentWeapon();
			interactor.WeaponManagerComponent.LockWeaponSwap = false;
		}
		if (interactor.HasWaaaghComponent)
		{
			interactor.WaaaghComponent.OnWaaaghStart -= InteractorStartedWAAAGH;
		}
		if (interactor.HasHealthComponent && DamageInteruptsAction)
		{
			interactor.HealthComponent.OnTakeDamageEvent -= InteractorTookDamage;
		}
	}

	private void InteractorStartedWAAAGH(WAAAGHComponent component)
	{
		// Releases only when the WAAAGH belongs to the current interactor.
		if (!(component.CoreEntity != _interactor))
		{
			PhotonView.RPC("RPCReleaseInteract", RpcTarget.All, _interactor);
		}
	}

	private void InteractorTookDamage(TakeDamageDescription description)
	{
		// Damage with no context, or whose context is the interactor itself, releases the
		// interaction.
		if (description.Context != null && description.Context.CoreEntity != _interactor)
		{
			Debug.Log("We took interupting damage for an entity that is not the current interactor?");
		}
		else
		{
			PhotonView.RPC("RPCReleaseInteract", RpcTarget.All, _interactor);
		}
	}

	[PunRPC]
	private void RPCReleaseInteract(CoreEntity interactor)
	{
		if (interactor != _interactor || interactor == null)
		{
			Debug.Log("Entity tried to release interact but was not the interactor");
			return;
		}
		// Events are linked only for hold interactions, so only those are unlinked.
		if (TimeToHoldUntillTriggered > 0f)
		{
			UnLinkEvents(interactor);
		}
		// Stopped handlers run while _interactor is still set.
		InteractionStoppedEvent?.Invoke(interactor);
		_interactor = null;
	}

	[PunRPC]
	private void RPCCompleteInteraction(CoreEntity interactor)
	{
		if (interactor != _interactor)
		{
			Debug.Log("Entity tried to complete interact but was not the interactor");
			return;
		}
		// The interactor is cleared before the complete event, so handlers see Progress at 0 and
		// the component free for a new interaction.
		UnLinkEvents(interactor);
		_interactor = null;
		InteractionCompleteEvent?.Invoke(interactor);
	}

	private void OnDisable()
	{
		// Disabling hides the popups and raises OnChangeActive through the setter.
		Active = false;
	}
}
