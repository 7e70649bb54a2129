/*
 * Narrows FindEntityAction to the single closest match: each entity that passes Filter becomes the
 * only list entry, and its squared distance becomes the new limit, so later entities must be
 * strictly closer. Example: squared distances 100, 50 and 80 under a limit of 400 leave only the
 * 50 one.
 */
namespace HutongGames.PlayMaker
{
    [ActionCategory("Entity/Find")]
    public class FindClosestEntityAction : FindEntityAction
    {
        protected override void Validate(CoreEntity entity, ref System.Collections.Generic.List<CoreEntity> currentBestChoices, ref float distanceSquared)
        {
            float sqrdDistance = 0;

            if (Filter(entity, distanceSquared, out sqrdDistance))
            {
                distanceSquared = sqrdDistance;
                
                if(currentBestChoices.Count < 1)
                {
                    currentBestChoices.Add(entity);
                }
                else
                {
                    currentBestChoices[0] = entity;
                }
            }
        }
    }
}
