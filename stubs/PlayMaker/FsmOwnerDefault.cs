// Stand-in for PlayMaker's FsmOwnerDefault (HutongGames.PlayMaker): either the FSM's own GameObject or
// one given in a GameObject variable; Fsm.GetOwnerDefaultTarget resolves it.
namespace HutongGames.PlayMaker
{
    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject
    }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }

        public FsmGameObject GameObject { get; set; } = new FsmGameObject();

        internal FsmOwnerDefault Clone()
        {
            FsmOwnerDefault copy = (FsmOwnerDefault)MemberwiseClone();
            if (GameObject != null)
            {
                copy.GameObject = (FsmGameObject)GameObject.Clone();
            }
            return copy;
        }
    }
}
