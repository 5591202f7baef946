// Stand-in for the Unity engine: transforms without rotation or scale maths (nothing is drawn).
namespace UnityEngine {
    public class Transform : Component {
        public Transform parent;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent) {
            Vector3 world = position;
            parent = newParent;
            position = world;
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchoredPosition;
    }
}
