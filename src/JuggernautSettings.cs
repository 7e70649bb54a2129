/*
 * Tuning asset for the juggernaut mode, adding blend time, tint, scale, rage gain, damage
 * multiplier and win rule to the versus settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewVersusSettings", menuName = "Custom/Juggernaut")]
public class JuggernautSettings : VersusSettings
{
    [Header("Juggernaut specific")]
    public float BlendTime=0.5f;
    public ColorControl ColorControl=new ColorControl(1,Color.red);
    public ScaleControl ScaleControl=new ScaleControl(1,1.1f);
    public float WAAAGHGainPerSecond = 10;
    public float JuggernautDamageReduction = 0.6f;
    public bool LastJuggernautTeamWins = true;

}
