using UnityEngine;

public class Overlappos : MonoBehaviour {
	public bool upper;
	ImageLoader iml;
	// Use this for initialization
	void Start () {
		iml=ImageLoader.prev_loader;
	}
	
	// Update is called once per frame
	void Update () {
		if(iml!=null)
		{
			Vector3 pos=iml.transform.position;
			// The offset is half of the loader height plus 10. For example, height 20 gives 15
			// above or below its centre.
			if(upper)pos.y+=(iml.transform.localScale.y+10f)/2;
			else pos.y-=(iml.transform.localScale.y+10f)/2;
			pos.z=-2;
			transform.position=pos;
			// Runs once and then disables itself. Without a loader the whole object is hidden
			// instead.
			enabled=false;
		}else gameObject.SetActive(false);
	}
}
