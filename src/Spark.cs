/*
 * Makes a UI image twinkle. A random timer counts down, and its value clamped to 0..1 drives
 * alpha, rotation and scale; when it runs out it restarts at 1 to 5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class Spark : MonoBehaviour {

    float timer;
    Image img;
    float rnd;
    Vector3 euler;
    Quaternion r;
    
	// Use this for initialization
	void Start () {
        img = GetComponent<Image>();
        rnd = Random.Range(0,360f);
        timer = Random.Range(2,5.0f);
        r = transform.localRotation;
    }
	
	// Update is called once per frame
	void Update () {
	    if(timer > 0f)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            timer = Random.Range(1, 5.0f);
        }
        float a = timer;
        if (a > 1f) a = 1f;
        if (a < 0f) a = 0f;

        Color c = Color.white;
        c.a = 0.5f * a;
        euler.z = (a + rnd) * 75;
        r.eulerAngles = euler;
        transform.localRotation = r;
        // sin(π·a) is 0 at a=0 and a=1 and peaks at a=0.5. While the timer is above 1 the spark
        // stays near zero scale, then it grows and shrinks.
        transform.localScale = Vector3.one * (Mathf.Sin(Mathf.PI * a));
        img.color = c;
   }
}
