// Stand-in for HarmonyX, BepInEx's fork of Harmony: its UnpatchSelf() handed on to Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
