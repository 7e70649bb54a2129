// Stand-in for PlayMaker's NamedVariable (HutongGames.PlayMaker): the base of every FSM variable.
// A variable is "None" when it is marked to use a variable but names none.
namespace HutongGames.PlayMaker
{
    public class NamedVariable
    {
        public string Name { get; set; }

        public bool UseVariable { get; set; }

        public bool NetworkSync { get; set; }

        public bool IsNone
        {
            get { return UseVariable && string.IsNullOrEmpty(Name); }
        }

        public virtual object RawValue
        {
            get { return null; }
            set { }
        }

        // A copy that shares nothing with this one (FsmVariables copies, template instances).
        internal virtual NamedVariable Clone()
        {
            return (NamedVariable)MemberwiseClone();
        }
    }
}
