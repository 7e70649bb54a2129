// Stand-in for GOG Galaxy's GalaxyID (plain: the id the sign-in stand-in gives its one user).
namespace Galaxy.Api
{
    public class GalaxyID
    {
        private readonly ulong _value;

        internal GalaxyID(ulong value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
