/*
 * Singleton wrapper over one particle system: Awake stores the component in a static instance, and
 * static Emit recolors and moves it before each burst. Emit needs a ParticleController to have
 * woken, and the last one to wake receives every burst.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleController : MonoBehaviour
{

    private ParticleSystem particles;

    private static ParticleController instance;

    void Awake () {
        instance = this;
        particles = GetComponent<ParticleSystem>();
    }

    public static void Emit(Vector2Int pos, int count, Gradient colors) {
        ParticleSystem.MainModule particleMain = instance.particles.main;
        // Each particle takes a random color sampled from the gradient.
        ParticleSystem.MinMaxGradient colorwise = colors;
        colorwise.mode = ParticleSystemGradientMode.RandomColor;
        particleMain.startColor = colorwise;

        ParticleSystem.ShapeModule particleShape = instance.particles.shape;
        // Centres the shape on the tile by adding 0.5 to x and y, and pulls it to z -5.
        particleShape.position = Vec2To3(pos) + new Vector3(0.5f, 0.5f, -5);

        instance.particles.Emit(count);
    }

    private static Vector3Int Vec2To3(Vector2Int vec) {
        return new Vector3Int(vec.x, vec.y, vec.y);
    }
}
