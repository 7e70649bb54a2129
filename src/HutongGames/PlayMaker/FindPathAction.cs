/*
 * Asks the target's PathfinderComponent for a path, either to PlayerTarget's position when that
 * object is set or else to the Target vector. It asks again every UpdatePathInterval seconds while
 * running. A successful request sends FoundPath and finishes, and a delayed one waits for the next
 * retry. Any other result sends DidNotFindPath and, unless EveryFrame is set, clears
 * MoveAsCloseAsPossible and finishes.
 */
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FindPathAction : AbstractEntityAction<PathfinderComponent>
    {
        public FsmVector2 Target;
        public FsmGameObject PlayerTarget;
        public FsmEvent FoundPath;
        public FsmEvent DidNotFindPath;
        public bool EveryFrame;
        public FsmFloat UpdatePathInterval = 0.2f;

        public FsmBool MoveAsCloseAsPossible = false;
        public FsmFloat Offset;
         protected float _lastUpdateTimeStamp;

        protected override void OnValidatedEnter()
        {
            _component.MoveAsCloseAsPossible = MoveAsCloseAsPossible.Value;
            FindPath();
        }

        public override void OnUpdate()
        {
            // Example: with the default 0.2 interval, a request at time 5.0 is repeated on the
            // first update after 5.2. FindPath stamps the time before asking, so a delayed result
            // also waits a full interval.
            if (Time.time - _lastUpdateTimeStamp > UpdatePathInterval.Value)
            {
                    FindPath();
            }
        }

        /// <summary>
        /// Finds the path to the target
        /// </summary>
        protected void FindPath()
        {
            _lastUpdateTimeStamp = Time.time;
            PathResult result;
            if (PlayerTarget.Value != null)
            {
                result = _component.FindPath(PlayerTarget.Value.transform.position);
                switch (result)
                {
                    case PathResult.Succeeded:
                    {
                        Fsm.Event(FoundPath);
                        this.Finish();
                        return;
                    }
                    case PathResult.Delayed:
                        return;
                }
            }
            else if (Target != null)
            {
                // Offset is applied only for vector targets; player targets keep whatever
                // OnFailClosestOffset was last set.
                _component.OnFailClosestOffset = Offset.Value;
                    result = _component.FindPath(Target.Value);
                switch (result)
                {
                    case PathResult.Succeeded:
                    {
                        Fsm.Event(FoundPath);
                        this.Finish();
                        return;
                    }
                    case PathResult.Delayed:
                        return;
                }
            }

            FailedToFindPath();
        }

        protected void FailedToFindPath()
        {
            Fsm.Event(DidNotFindPath);
            if (!EveryFrame)
            {
                _component.MoveAsCloseAsPossible = false;
                this.Finish();
            }
        }
    }
}
