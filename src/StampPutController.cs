using UnityEngine;

public class StampPutController : MonoBehaviour {

    public Fight fightScr;

	// Use this for initialization
    void OnEnable()
    {
        // Runs on every enable, not only the first; fightScr must be assigned.
        fightScr.StampPut();
    }
}
