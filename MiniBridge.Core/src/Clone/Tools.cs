/*
 * Uses reflection to set every public instance delegate-typed property of an object to null,
 * leaving fields untouched.
 */
using System.Reflection;

namespace MiniBridge.Core.Clone
{
    public static class Tools
    {
        public static void ClearPublicActions(object o)
        {
            //Delegates;
            var cpi = o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo pi in cpi)
            {
                // Matches property types deriving directly from MulticastDelegate, such as Action.
                if (pi.PropertyType.BaseType == typeof(System.MulticastDelegate))
                {
                    pi.SetValue(o, null);
                }
            }
            return;
        }
    }
}
