/*
 * Loops a one-second pulse: scale moves from scl_start to scl_end times the starting scale while
 * alpha fades from 1 to 0, then restarts.
 */
using UnityEngine;

public class RingAnm : MonoBehaviour
{

    public float scl_start;
    public float scl_end;
    float timer;

    Vector3 baseScale;
    SpriteRenderer sr;

    // Use this for initialization
    void Start()
    {
        baseScale = transform.localScale;
        sr = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the ring animating while Time.timeScale is zero; subtracting 1
        // instead of zeroing keeps the leftover fraction.
        timer += Time.unscaledDeltaTime;
        if (timer > 1)
        {
            timer--;
        }
        // Example: scl_start 1, scl_end 2 and timer 0.5 give 1.5 times the base scale and alpha
        // 0.5.
        transform.localScale = baseScale * (scl_start * (1 - timer) + scl_end * (timer));

        Color clr = sr.color;
        clr.a = 1 - timer;

        sr.color = clr;
    }
}
