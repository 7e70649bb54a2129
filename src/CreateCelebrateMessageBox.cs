/*
 * Shows the end-of-match message box for versus games. Start hooks CreateMessageBox to the
 * game-ended event, and OnDestroy unhooks it. CreateMessageBox picks one of three text paths: a
 * draw, a local match with more than one local player, or an online match. Each path fills the
 * shared _title and _message fields, and MessageBox.Create reads them right after. The master
 * client gets play-again, lobby and main-menu buttons, other clients get only main menu, and
 * closing the box unpauses the level in both cases.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public class CreateCelebrateMessageBox : MonoBehaviour
{
    /// <summary>
    /// Written by one of the Assign methods and read at once by CreateMessageBox; they keep the
    /// previous match's text until overwritten.
    /// </summary>
    protected string _title, _message;

    [Header("Titles")] 
    
    [SerializeField]
    protected I2.Loc.LocalizedString _drawTitle;

    [SerializeField]
    protected I2.Loc.LocalizedString _victory;
    
    [SerializeField]
    protected I2.Loc.LocalizedString _defeat;
    
    [Header("Messages")]
    
    [SerializeField]
    protected I2.Loc.LocalizedString _drawMessage;

    [SerializeField]
    protected I2.Loc.LocalizedString _wonTheGame;
    
    [SerializeField]
    protected I2.Loc.LocalizedString _playerOrTeamWonTheGame;
    
    [Header("Interactable")]
    
    [SerializeField]
    protected I2.Loc.LocalizedString _backToLobby;

    [SerializeField]
    protected I2.Loc.LocalizedString _playAgain, _toMainMenu;

    private void Start()
    {
        VersusManagerExtension.OnGameEnded += CreateMessageBox;
    }

    public void CreateMessageBox(CharacterClanId winningTeam)
    {
        // Worked out before branching because both the local and the online path depend on it.
        bool playersInSameTeam = PlayersInSameTeam(GameManager.Players);
        // CharacterClanId.Count marks a draw; the King of the Hill manager returns it when no team
        // has scored any time.
        if (winningTeam == CharacterClanId.Count)
        {
            AssignDrawLocalizedStrings();
        }
        else if (GameManager.LocalPlayerCount > 1)
        {
            AssignLocalLocalizedStrings(winningTeam, playersInSameTeam);
        }
        else
        {
            AssignOnlineLocalizedStrings(winningTeam, playersInSameTeam);
        }

        if (PhotonNetwork.IsMasterClient)
        {
            MessageBox.Create(
                _title,
                _message,
                new Dictionary<I2.Loc.LocalizedString, UnityAction>
                {
                    {
                        _playAgain, () =>
                        {
                            // Play again resets the level only while more than one clan is
                            // present; with a single clan it returns to the lobby.
                            if (GameManager.GetClanCount() > 1)
                            {
                                LevelManager.Instance.ResetLevel();
                            }
                            else
                            {
                                GGWPUNLevelLoadManager.ReturnToLobby();
                            }
                        }
                    },
                    { _backToLobby, () => GGWPUNLevelLoadManager.ReturnToLobby() },
                    { _toMainMenu, () => GGWPUNLevelLoadManager.ReturnToMainMenu() }
                },
                () =>
                {
                    LevelManager.UnPause();
                }
            );
        }
        else
        {
            MessageBox.Create(
                _title,
                _message,
                new Dictionary<I2.Loc.LocalizedString, UnityAction>
                {
                    { _toMainMenu, () => GGWPUNLevelLoadManager.ReturnToMainMenu() }
                },
                () =>
                {
                    LevelManager.UnPause();
                }
            );
        }
    }

    private void AssignDrawLocalizedStrings()
    {
        // The localized strings convert implicitly to string here, so the text is fixed in the
        // current language at this point.
        _title = _drawTitle;
        _message = _drawMessage;
    }
    
    private void AssignLocalLocalizedStrings(CharacterClanId winningTeam, bool playersInSameTeam)
    {
        // When every player shares one clan and the winning team has at least one entity, the
        // title is the first entity owner's player name; otherwise it is the clan name.
        if (playersInSameTeam && CoreEntity.All[VersusLevelManager.ClanToTeam(winningTeam)].Count > 0)
        {
            _title = CoreEntity.All[VersusLevelManager.ClanToTeam(winningTeam)].First().Owner.PlayerName;
        }
        else
        {
            _title = GlobalReferences.CharacterClanDescriptions[winningTeam].ClanName;
        }
        _message = _wonTheGame;
    }
    
    private void AssignOnlineLocalizedStrings(CharacterClanId winningTeam, bool playersInSameTeam)
    {
        // Victory or defeat is judged only from the first local player's clan.
        if (GameManager.FirstLocalPlayer.Loadout.Clan == winningTeam)
        {
            _title = _victory;
        }
        else
        {
            _title = _defeat;
        }
        _message = GetTeamPlayerMessage(winningTeam, playersInSameTeam);
    }

    private string GetTeamPlayerMessage(CharacterClanId winningTeam, bool playersInSameTeam)
    {
        // The localized text needs at least one '>' and only the piece right after the first '>'
        // is used, so "X>won the game" gives "won the game".
        string[] split = _playerOrTeamWonTheGame.ToString().Split('>');
        string message = null;
        // Unlike the local path, the player's name is used here only when the players are not all
        // in one team.
        if (!playersInSameTeam && CoreEntity.All[VersusLevelManager.ClanToTeam(winningTeam)].Count > 0)
        {
            message = CoreEntity.All[VersusLevelManager.ClanToTeam(winningTeam)].First().Owner.PlayerName + " " + split[1];
        }
        else
        {
            message = GlobalReferences.CharacterClanDescriptions[winningTeam].ClanName.ToString() + " " + split[1];
        }
        return message;
    }

    protected bool PlayersInSameTeam(ZENMERENPlayer[] players)
    {
        // An empty array or a null first slot counts as not in the same team.
        if (players.Length == 0 || players[0] == null)
            return false;

        var team = players[0].Loadout.Clan;
        // Null slots are skipped and a missing loadout gives false; clans [A, null, A] give true,
        // [A, B] give false.
        return players.All(player => !player || player.Loadout && player.Loadout.Clan == team);
    }

    protected void OnDestroy()
    {
        VersusManagerExtension.OnGameEnded -= CreateMessageBox;
    }
}
