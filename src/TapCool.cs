/*
 * Shows a tap tutorial prompt unless "tutorial_finished" is saved. A tap on a "hitbox" object
 * while idle changes the text and starts a 1.5 second wait. When the wait ends, the ring marker
 * moves from left to right to center and the prompt gets a new random tilt. After three completed
 * waits it disables itself and saves the finished flag.
 */
using UnityEngine;

public class TapCool : MonoBehaviour
{
    public TextMesh txt;
    public TextMesh shadow;
    public GameObject ring_left;
    public GameObject ring_right;
    public GameObject ring_center;

    int tapcnt;
    Quaternion rot;
    float waittimer;
    float anmtimer;

    void OnEnable()
    {
        rot = transform.localRotation;
        ring_left.SetActive(false);
        ring_right.SetActive(false);
        ring_center.SetActive(false);
        if (PlayerPrefs.GetInt("tutorial_finished", 0) > 0)
        {
            gameObject.SetActive(false);
        }
        else
        {
            ring_left.SetActive(true);
        }
        txt.text = shadow.text = "HIT COOL here";
        rot.eulerAngles = new Vector3(0, 0, Random.Range(-25f, 25f));
        transform.localRotation = rot;
    }

    // Update is called once per frame
    void Update()
    {
        anmtimer += Time.deltaTime * 4;
        transform.localScale = Vector3.one * (1f + Mathf.Sin(anmtimer) * 0.1f);

        // Taps count only while waittimer is at or below zero, so taps during the 1.5 second wait
        // are ignored.
        if (waittimer <= 0f)
        {
            if (Control.touch_press && Control.touching != null && Control.touching.tag == "hitbox")
            {
                txt.text = shadow.text = "I said cooollll ...";
                waittimer = 1.5f;
            }
        }
        else
        {
            waittimer -= Time.deltaTime;
            if (waittimer <= 0f)
            {
                txt.text = shadow.text = "HIT COOL here";
                ring_left.SetActive(false);
                tapcnt++;
                // tapcnt 1 shows the right ring, 2 the center ring, and 3 shows none and ends the
                // tutorial below.
                ring_right.SetActive(tapcnt == 1);
                ring_center.SetActive(tapcnt == 2);
                rot.eulerAngles = new Vector3(0, 0, Random.Range(-25f, 25f));
                transform.localRotation = rot;
            }
        }

        if (tapcnt >= 3)
        {
            gameObject.SetActive(false);
            PlayerPrefs.SetInt("tutorial_finished", 1);
            PlayerPrefs.Save();
        }
    }
}
