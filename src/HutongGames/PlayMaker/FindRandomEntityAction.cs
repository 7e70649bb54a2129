/*
 * Variant of the entity finder that keeps every candidate passing Filter, rather than a single
 * best one, and picks uniformly at random among them; an empty pool yields null.
 */
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Entity/Find")]
    public class FindRandomEntityAction : FindEntityAction
    {
        protected override CoreEntity PickFromFilteredPool(ref List<CoreEntity> filteredPool)
        {
            if (filteredPool.Count <= 0) return null;

            // Unity's integer Range excludes its maximum, so the index stays within 0 to Count-1.
            return filteredPool[UnityEngine.Random.Range(0, filteredPool.Count)];
        }

        protected override void Validate(CoreEntity entity, ref List<CoreEntity> currentBestChoices, ref float distanceSquared)
        {
            float distance;
            if (Filter(entity, distanceSquared, out distance))
            {
                currentBestChoices.Add(entity);
            }
        }
    }
}
