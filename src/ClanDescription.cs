/*
 * Serializable display data for a clan: its localized name and two icon sprites.
 */
using I2.Loc;
using UnityEngine;

[System.Serializable]
public class ClanDescription
{
    public LocalizedString ClanName;
    public Sprite ClanSmallIcon;
    public Sprite ClanLargeIcon;
}
