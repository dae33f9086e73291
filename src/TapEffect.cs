using UnityEngine;

public class TapEffect : MonoBehaviour
{
    Vector3 baseScale;
    float timer;

    // Use this for initialization
	void Start () 
    {
        baseScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
        // Pulses ±1/30 around the starting scale at 4 radians per second, about 0.64 cycles per
        // second.
        transform.localScale = baseScale + Vector3.one * Mathf.Cos(timer)/30f;
        timer += Time.deltaTime * 4;
	}
}
