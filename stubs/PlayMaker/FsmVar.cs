// Stand-in for PlayMaker's FsmVar (HutongGames.PlayMaker): a slot that refers to a variable of any type
// and reads or writes it as an object.
namespace HutongGames.PlayMaker
{
    public class FsmVar
    {
        public NamedVariable NamedVar;

        public FsmVar()
        {
        }

        public FsmVar(NamedVariable variable)
        {
            NamedVar = variable;
        }

        public object GetValue()
        {
            return NamedVar == null ? null : NamedVar.RawValue;
        }

        public void SetValue(object value)
        {
            if (NamedVar != null)
            {
                NamedVar.RawValue = value;
            }
        }
    }
}
