/*
 * Bobs a UI element back and forth around the anchored position it had when enabled, and puts it
 * back there when disabled.
 */
using UnityEngine;
using HitchLib;

public class UIBob : MonoBehaviour
{
    public float xAmount, yAmount;
    public float period;
    RectTransform rect;
    Vector2 basePos;
    float timer = 0.0f;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        basePos = rect.anchoredPosition;
    }

    void OnDisable()
    {
        rect.anchoredPosition = basePos;
    }

    void Update()
    {
        timer += Time.deltaTime;
        
        if (timer > period)
        {
            timer = 0.0f; // Don't accidentally skip any early outs.
        }

        // time runs 0 to 2 over one period: the first half eases from basePos + amount to basePos
        // - amount, the second half eases back.
        float time = timer * 2.0f / period;

        if (time > 1.0f)
        {
            time = 2.0f * Easing.EASE_QUAD_IN_OUT(time - 1.0f) - 1.0f;
            rect.anchoredPosition = basePos + time * new Vector2(xAmount, yAmount);
        }
        else
        {
            time = 2.0f * Easing.EASE_QUAD_IN_OUT(time) - 1.0f;
            rect.anchoredPosition = basePos - time * new Vector2(xAmount, yAmount);
        }
    }
}
