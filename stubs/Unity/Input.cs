// Stand-in for the Unity engine: input fed by the host instead of a device.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public static class Input {
        static readonly HashSet<string> held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> down = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> releaseAfterFrame = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Host: the named buttons or keys go down for the next frame and are released after it.</summary>
        public static void Press(IEnumerable<string> names) {
            foreach (string n in names) { Hold(n); releaseAfterFrame.Add(n); }
        }

        /// <summary>Host: the named button or key goes down and stays held until Release.</summary>
        public static void Hold(string name) {
            if (held.Add(name)) { down.Add(name); }
        }

        public static void Release(string name) { held.Remove(name); }

        internal static void EndFrame() {
            down.Clear();
            foreach (string n in releaseAfterFrame) { held.Remove(n); }
            releaseAfterFrame.Clear();
        }

        public static bool GetButton(string name) => held.Contains(name);
        public static bool GetButtonDown(string name) => down.Contains(name);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());
    }
}
