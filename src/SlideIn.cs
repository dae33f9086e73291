using UnityEngine;

/// <summary>
/// SlideIn - slide to default position after setup from were it comes: up, down, right or left...
/// </summary>
public class SlideIn : MonoBehaviour
{
    public AudioClip[] sfx_enable;
    Vector3 def;

    AudioSource audio_source;

    Transform cachedTransform;
    float sync;
    Vector3 p;

    void Awake()
    {
        this.cachedTransform = this.transform;
        // The rest position is captured once in Awake, so later moves do not change where the
        // object slides back to.
        this.def = this.cachedTransform.localPosition;
        this.audio_source = this.GetComponent<AudioSource>();
    }

    void OnEnable()
    {
        // Every enable starts the object 1000 units below its rest position and plays a random
        // clip from sfx_enable if any are set.
        p = def;
        p.y -= 1000;
        cachedTransform.localPosition = p;

        if (audio_source != null && sfx_enable != null && sfx_enable.Length > 0)
        {
            audio_source.clip = sfx_enable[UnityEngine.Random.Range(0, sfx_enable.Length)];
            audio_source.Play();
        }
    }

    // Update is called once per frame
    void Update()
    {
        p = cachedTransform.localPosition;
        // Closes 10 × deltaTime of the gap each frame, capped at 1 so a long frame snaps into
        // place; at 60 fps that is about a sixth.
        sync = Time.deltaTime * 10;
        if (sync > 1.0f) sync = 1.0f;
        p.y += (def.y - p.y) * sync;

        cachedTransform.localPosition = p;
    }
}
