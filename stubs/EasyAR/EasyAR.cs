// Stand-in for EasyAR's image tracking: the host hands the tracker camera frames; a bound, enabled target whose image has the frame's pixels is found.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EasyAR {
    public enum StorageType { Absolute }

    public class TargetAbstractBehaviour : MonoBehaviour {
        public event Action<TargetAbstractBehaviour> TargetFound;
        public event Action<TargetAbstractBehaviour> TargetLost;
        public bool GameObjectActiveControl = true;

        protected virtual void Awake() {
        }

        protected virtual void Start() {
            if (GameObjectActiveControl) {
                gameObject.SetActive(false);
            }
        }

        internal void Track(bool found) {
            if (GameObjectActiveControl) {
                gameObject.SetActive(found);
            }
            (found ? TargetFound : TargetLost)?.Invoke(this);
        }
    }

    public class ImageTargetBehaviour : TargetAbstractBehaviour {
        internal Texture2D image;

        public void Bind(ImageTrackerBehaviour tracker) {
            tracker.targets.Add(this);
        }

        public void SetupWithImage(string path, StorageType storageType, string name, Vector2 size) {
            image = new Texture2D(2, 2);
            image.LoadImage(File.ReadAllBytes(path));
        }
    }

    public class ImageTrackerBehaviour : MonoBehaviour {
        public static Texture2D cameraFrame;
        internal readonly List<ImageTargetBehaviour> targets = new List<ImageTargetBehaviour>();
        ImageTargetBehaviour tracked;

        void Update() {
            ImageTargetBehaviour seen = cameraFrame == null ? null : targets.Find(t => t.enabled && t.image != null && t.image.SamePixels(cameraFrame));
            if (seen == tracked) {
                return;
            }
            tracked?.Track(false);
            tracked = seen;
            seen?.Track(true);
        }
    }
}
