using System.Reflection;

namespace BrivoRia.DB.Classes
{
    public static class DataCopier
    {
        /// <summary>
        /// Copies each public property of K to the public property of T with the same name; types
        /// are not checked, so a mismatch throws from SetValue.
        /// </summary>
        public static void CopyTo<K,T>(K source, T target)
        {
            PropertyInfo[] sourcePros = typeof(K).GetProperties();
            PropertyInfo[] targetPros = typeof(T).GetProperties();
            foreach (var item in sourcePros)
            {
                foreach (var item1 in targetPros)
                {
                    // Names are compared case-sensitively with ==.
                    if (item1.Name == item.Name)
                    {
                        item1.SetValue(target, item.GetValue(source));
                    }
                }
            }
        }

    }
}
