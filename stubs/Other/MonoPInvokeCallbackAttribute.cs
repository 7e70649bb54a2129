// Stand-in for the AOT compiler's MonoPInvokeCallbackAttribute (plain: marks a static method passed to native code; .NET needs nothing more).
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
