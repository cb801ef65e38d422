/*
 * Copies values between objects by reflection, pairing public properties by name and using the
 * declared types K and T rather than the objects' runtime types.
 */
using System.Reflection;

namespace BrivoRia.DB.Classes
{
    public static class DataCopier
    {
        public static void CopyTo<K,T>(K source, T target)
        {
            PropertyInfo[] sourceProperties = typeof(K).GetProperties();
            PropertyInfo[] targetProperties = typeof(T).GetProperties();
            foreach (var sourceProperty in sourceProperties)
            {
                foreach (var targetProperty in targetProperties)
                {
                    // Same-named properties with incompatible types, or a target property without
                    // a setter, make SetValue throw.
                    if (targetProperty.Name == sourceProperty.Name)
                    {
                        targetProperty.SetValue(target, sourceProperty.GetValue(source));
                    }
                }
            }
        }

    }
}
