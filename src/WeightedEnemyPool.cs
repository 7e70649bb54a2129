/*
 * Asset made from the Custom/Enemy Pool menu holding weighted enemy prefabs and a list of
 * PlayMaker events.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

[CreateAssetMenu(fileName = "NewEnemyPool", menuName = "Custom/Enemy Pool")]
public class WeightedEnemyPool : ScriptableObject
{
    public List<WeightedEnemy> Enemies = new List<WeightedEnemy>();
    public List<FsmEvent> InitialEvents = new List<FsmEvent>();
}
