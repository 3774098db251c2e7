// Stand-in for Lean Touch: fingers from the engine stand-in's touches (else the pressed mouse), and pinch scaling.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch {
    public class LeanFinger {
        public Vector2 ScreenPosition;
        public Vector2 LastScreenPosition;
    }

    public static class LeanTouch {
        static List<LeanFinger> fingers = new List<LeanFinger>();
        static int frame = -1;

        public static List<LeanFinger> Fingers {
            get {
                if (frame != Host.frameCount) {
                    frame = Host.frameCount;
                    var now = new List<LeanFinger>();
                    for (int i = 0; i < Input.touchCount; i++) {
                        now.Add(new LeanFinger { ScreenPosition = Input.GetTouch(i).position });
                    }
                    if (now.Count == 0 && Input.GetMouseButton(0)) {
                        now.Add(new LeanFinger { ScreenPosition = Input.mousePosition });
                    }
                    for (int i = 0; i < now.Count; i++) {
                        // Fingers are paired with last frame's by list position, unlike Lean
                        // Touch, which follows each finger by its touch index.
                        now[i].LastScreenPosition = i < fingers.Count ? fingers[i].ScreenPosition : now[i].ScreenPosition;
                    }
                    fingers = now;
                }
                return fingers;
            }
        }

        // The stand-in's UI has no screen layout, so no finger is ever over it.
        public static bool GuiInUse => false;
    }

    public class LeanScale : MonoBehaviour {
        public int RequiredFingerCount;
        public bool IgnoreIsOverGui;

        void Update() {
            List<LeanFinger> fingers = LeanTouch.Fingers;
            if (fingers.Count < 2 || (RequiredFingerCount > 0 && fingers.Count != RequiredFingerCount) || (!IgnoreIsOverGui && LeanTouch.GuiInUse)) {
                return;
            }
            float last = Distance(fingers[0].LastScreenPosition, fingers[1].LastScreenPosition);
            if (last > 0) {
                transform.localScale = transform.localScale * (Distance(fingers[0].ScreenPosition, fingers[1].ScreenPosition) / last);
            }
        }

        static float Distance(Vector2 a, Vector2 b) {
            Vector2 d = a - b;
            return System.MathF.Sqrt(d.x * d.x + d.y * d.y);
        }
    }
}
