using UnityEngine;

namespace HitchLib {
    /// <summary>
    /// An asset holding one shared value, so scenes and tiles can read and write it without a
    /// reference to each other.
    /// </summary>
    public class AssetVariable<T> : ScriptableObject {
        public T value;
    }

    [CreateAssetMenu(menuName = "Variable/Int")]
    public class IntVariable : AssetVariable<int> {
        public static implicit operator int(IntVariable variable) {
            return variable.value;
        }
    }

    [CreateAssetMenu(menuName = "Variable/Bool")]
    public class BoolVariable : AssetVariable<bool> {}

    /// <summary>
    /// An int set in the inspector either as a constant or as a shared IntVariable.
    /// </summary>
    [System.Serializable]
    public class IntReference {
        public bool useConstant = true;
        public int constantValue;
        public IntVariable variable;

        public static implicit operator int(IntReference reference) {
            return reference.useConstant ? reference.constantValue : reference.variable.value;
        }
    }

    public enum ColorEnum { WHITE, BLACK, RED, GREEN, BLUE, YELLOW }
}
