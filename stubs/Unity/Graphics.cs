// Stand-in for the Unity engine: sprites, textures, renderers, particles and sound with no device
// behind them. Textures keep their pixels; particles count what they emit; audio records what it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Object {
        public readonly int width, height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        readonly Color[] pixels;

        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// format, mipChain and linear are ignored here, unlike Unity, which uses them for the
        /// pixel format, mipmaps and colour space.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height) { }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            // Throws unless the array holds exactly blockWidth*blockHeight colours; Unity also
            // takes a longer one.
            if (colors.Length != blockWidth * blockHeight) { throw new ArgumentException("Array size must be at least width*height"); }
            for (int j = 0; j < blockHeight; j++) {
                for (int i = 0; i < blockWidth; i++) { pixels[(y + j) * width + x + i] = colors[j * blockWidth + i]; }
            }
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) {
                for (int i = 0; i < blockWidth; i++) { block[j * blockWidth + i] = pixels[(y + j) * width + x + i]; }
            }
            return block;
        }

        /// <summary>
        /// Unity's Apply uploads changed pixels to the GPU; this stub keeps no GPU copy, so it does
        /// nothing.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object {
        public Texture2D texture;
        public Rect textureRect;

        /// <summary>
        /// pivot and pixelsPerUnit are ignored in this stub; Unity stores both in the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            return new Sprite { texture = texture, textureRect = rect, name = texture.name };
        }
    }

    public class Renderer : Component {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public class ParticleSystem : Component {
        /// <summary>Particles emitted so far.</summary>
        public int emitted;
        public MinMaxGradient startColor;
        Vector3 shapePosition;

        public struct MinMaxGradient {
            public Gradient gradient;
            public ParticleSystemGradientMode mode;
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient { gradient = g, mode = ParticleSystemGradientMode.Gradient };
        }

        public struct MainModule {
            internal ParticleSystem system;
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        public struct ShapeModule {
            internal ParticleSystem system;
            public Vector3 position { get => system.shapePosition; set => system.shapePosition = value; }
        }

        public MainModule main => new MainModule { system = this };
        public ShapeModule shape => new ShapeModule { system = this };

        public void Emit(int count) {
            emitted += count;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component {
        /// <summary>Every clip played, in order; a destroyed source throws, as in Unity.</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) {
            if (destroyed) { throw new System.InvalidOperationException("The AudioSource " + name + " has been destroyed"); }
            played.Add(clip);
        }
    }

    public class TextAsset : Object {
        public string text;
        public TextAsset(string text) { this.text = text; }
    }

    public class CanvasGroup : Component {
        public float alpha = 1;
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace TMPro {
    public class TextMeshProUGUI : UnityEngine.Component {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}
