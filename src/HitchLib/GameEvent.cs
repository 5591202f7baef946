using System.Collections.Generic;
using UnityEngine;

namespace HitchLib {
    public interface IGameEventListener {
        void OnEventRaised();
    }

    /// <summary>
    /// An asset event: listeners register, and Raise calls them in the order they registered.
    /// </summary>
    [CreateAssetMenu(menuName = "Game Event")]
    public class GameEvent : ScriptableObject {
        private readonly List<IGameEventListener> listeners = new List<IGameEventListener>();

        public void RegisterListener(IGameEventListener listener) {
            if (!listeners.Contains(listener)) {
                listeners.Add(listener);
            }
        }

        public void UnregisterListener(IGameEventListener listener) {
            listeners.Remove(listener);
        }

        /// <summary>
        /// Walks a copy, so listeners may register or unregister while it is raised; one removed
        /// before its turn is skipped, and one added is called from the next raise on.
        /// </summary>
        public void Raise() {
            foreach (IGameEventListener listener in listeners.ToArray()) {
                if (listeners.Contains(listener)) {
                    listener.OnEventRaised();
                }
            }
        }
    }
}
