/*
 * Gives this assembly's name and version, read anew on each access, and a shared weight unit that
 * starts as Kg.
 */
namespace Selvaren.Model
{
    public static class Global
    {
        public static string DllName => typeof(Global).Assembly.GetName().Name;

        public static string DllVersion => typeof(Global).Assembly.GetName().Version.ToString();

        public static WeightUnit ActiveWeightUnit { get; set; } = WeightUnit.Kg;
    }
}
