using UnityEngine;

public class ModelLock : MonoBehaviour {
	public GameObject target;
	public Vector3 offset;
	[HideInInspector]
	public Vector3 offset_original;	//システムで使う
	Transform cachedTransform;
	Transform trgCachedTransform;
	Vector3 p=new Vector3();

	// Use this for initialization
	void Start () {
		cachedTransform=transform;
		// target must be assigned before Start runs, or this throws.
		trgCachedTransform=target.transform;
		offset_original=offset;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		p=trgCachedTransform.position;
		p+=offset;
		cachedTransform.position=p;
	}
}
