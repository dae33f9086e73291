using UnityEngine;

[ExecuteInEditMode]
public class CopySettings : MonoBehaviour {

	public bool setup;
	public GameObject source;
	public GameObject dest;

	/// <summary>
	/// Used as an inspector button: ticking setup runs one copy, then unticks it.
	/// </summary>
	void OnGUI () {
		if (setup) {
			setup = false;
			CopyAttribs(source.transform,dest.transform);
		}
	}

	// copies layer attribs
	void CopyAttribs(Transform input, Transform output) {
		for (int j=0; j<output.childCount; j++) {
			Transform tInput = output.GetChild(j);
			bool doesExist = false;
			for (int i=0; i<input.childCount; i++) {
				Transform tOutput = input.GetChild(i);
				if (tOutput.name == tInput.name) {
					doesExist = true;
					ForceSortLayer fo = tOutput.GetComponent<ForceSortLayer>();
					if (fo != null) {
						ForceSortLayer fi = tInput.GetComponent<ForceSortLayer>();
						if (fi == null)
							fi = tInput.gameObject.AddComponent<ForceSortLayer>();
						fi.sortLayer = fo.sortLayer;
						fi.layerorder = fo.layerorder;
					}

					Renderer ro = tOutput.GetComponent<Renderer>();
					if (ro!=null) {
						Renderer ri = tInput.GetComponent<Renderer>();
						if (ri != null)
							ri.sharedMaterials = ro.sharedMaterials;
					}

					tInput.gameObject.layer = tOutput.gameObject.layer;
					tInput.gameObject.tag = tOutput.gameObject.tag;
					tInput.gameObject.SetActive(tOutput.gameObject.activeInHierarchy);
					
				}
			}
			// Children with no same-named source are prefixed with "*" to flag them, and each
			// rerun adds another prefix.
			if (!doesExist)
				tInput.name = "*"+tInput.name;
		}
	}
}
