using UnityEngine;

// Does 2 things;
// If player is local they need to be immediately informed that they have waaagh so they can use it they know
// But these shouldn't show up if spawning in as an extra player for coop, so when the first fires, each individual player's waaaghactivate event needs to unsubscribe
public class HandleFirstTimeWaaaghPrompt : MonoBehaviour
{
    [SerializeField]
    private GameObject _objectToEnableGamepad;
    
    [SerializeField]
    private GameObject _objectToEnableKeyBoard;
    private void Awake()
    {
        _objectToEnableGamepad.SetActive(false);
        _objectToEnableKeyBoard.SetActive(false);
    }

    public void Initialize()
    {
        // Pausing hides the prompt and resuming shows it again. Both handlers are removed in
        // OnDestroy.
        LevelManager.Instance.OnPause += SetInactiveSelf;
        LevelManager.Instance.OnResume += SetActiveSelf;
        
        foreach (var player in GameManager.LocalPlayers)
        {
            if (!player)
            {
                // A null entry stops the whole loop, so local players after it are never hooked
                // up.
                return;
            }

            if (player.PlayerCharacter)
            {
                AssignWaaaghActivated(player.PlayerCharacter);
            }

            // Catches characters assigned later, such as after a respawn.
            player.OnAssignedPlayerCharacter += AssignWaaaghActivated;
            
            if (player.InputComponent)
            {
                // The gamepad or keyboard prompt is picked per player. With mixed devices, both
                // can end up shown.
                PromptToActivate(player.InputComponent.IsUsingGamepad ? _objectToEnableGamepad : _objectToEnableKeyBoard);
            }
        }
    }

    private void AssignWaaaghActivated(CoreEntity playerCharacter)
    {
        if (playerCharacter && playerCharacter.HasWaaaghComponent)
        {
            playerCharacter.WaaaghComponent.OnWaaaghStart += OnWaaaghActivated;
            playerCharacter.OnEntityDestroy += OnEntityDeath;
        }
    }

    protected void SetActiveSelf()
    {
        gameObject.SetActive(true);
    }

    protected void SetInactiveSelf()
    {
        gameObject.SetActive(false);
    }

    private void PromptToActivate(GameObject prompt)
    {
        prompt.SetActive(true);
    }

    private void OnWaaaghActivated(WAAAGHComponent discard)
    {
        // The first activation by any local player removes the prompt for all of them.
        Destroy(gameObject);
    }

    protected void OnEntityDeath(CoreEntity entity)
    {
        // we only need to establish at least one player remaining to stop this thing
        // this will account for all splitscreen configurations
        // because we will only open this if there are no players lol
        if (LevelManager.LocalPlayerCharacters.Count == 0)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        LevelManager.Instance.OnPause -= SetInactiveSelf;
        LevelManager.Instance.OnResume -= SetActiveSelf;
        
        foreach (var player in GameManager.LocalPlayers)
        {
            if (!player)
            {
                return;
            }
            player.OnAssignedPlayerCharacter -= AssignWaaaghActivated;
            if (player.PlayerCharacter && player.PlayerCharacter.HasWaaaghComponent)
            {
                player.PlayerCharacter.WaaaghComponent.OnWaaaghStart -= OnWaaaghActivated;
                player.PlayerCharacter.OnEntityDestroy -= OnEntityDeath;
            }
        }
    }
}
