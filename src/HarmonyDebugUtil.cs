/*
 * Writes each method the given Harmony instance has patched to the Unity log, one line per method
 * after a header line.
 */
using HarmonyLib;
using UnityEngine;

namespace ellero.ValheimMods.PlayerEnhancement
{
    static class HarmonyDebugUtil
    {
        public static void LogPatchedMethods(Harmony harmony)
        {
            Debug.Log("----------- Patched methods");
            var methods = harmony.GetPatchedMethods();
            foreach (var method in methods)
            {
                Debug.Log("Patched method: " + method.ToString());
            }
        }
    }
}
