// Stand-in for the COM reference counting that Marshal.ReleaseComObject/FinalReleaseComObject do on Outlook's
// objects: a Harmony prefix answers for the stand-in's own objects (which are not COM objects, so Mono would throw)
// and leaves every other object to the runtime.
using System;
using System.Runtime.InteropServices;
using HarmonyLib;

namespace Microsoft.Office.Interop.Outlook
{
    static class ReleaseComObjectPatch
    {
        static readonly object Gate = new object();
        static bool _installed;

        internal static void Install()
        {
            lock (Gate)
            {
                if (_installed) return;
                var harmony = new Harmony("Microsoft.Office.Interop.Outlook.ReleaseComObject");
                var prefix = new HarmonyMethod(typeof(ReleaseComObjectPatch).GetMethod(nameof(Prefix), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
                harmony.Patch(typeof(Marshal).GetMethod(nameof(Marshal.ReleaseComObject), new[] { typeof(object) }), prefix);
                harmony.Patch(typeof(Marshal).GetMethod(nameof(Marshal.FinalReleaseComObject), new[] { typeof(object) }), prefix);
                _installed = true;
            }
        }

        /// <summary>A stand-in object has no runtime callable wrapper: nothing holds a COM reference, so the count left is 0.</summary>
        static bool Prefix(object o, ref int __result)
        {
            if (o == null || o.GetType().Assembly != typeof(ReleaseComObjectPatch).Assembly) return true;
            __result = 0;
            return false;
        }
    }
}
