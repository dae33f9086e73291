/*
 * Editor helper that copies per-child settings from one hierarchy to another when the setup box is
 * ticked. CopyAttribs matches direct children by name and copies sort layer and order, shared
 * materials, layer, tag and active state. Destination children with no same-named source child get
 * an asterisk prepended to their name.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CopySettings : MonoBehaviour {

	public bool setup;
	public GameObject source;
	public GameObject dest;

	void OnGUI () {
		if (setup) {
			// Cleared before copying so one tick runs the copy once, since OnGUI fires repeatedly,
			// in the editor too.
			setup = false;
			CopyAttribs(source.transform,dest.transform);
		}
	}

	// copies layer attribs
	void CopyAttribs(Transform input, Transform output) {
		// Only direct children are visited; the method does not recurse into grandchildren.
		for (int j=0; j<output.childCount; j++) {
			Transform destChild = output.GetChild(j);
			bool doesExist = false;
			for (int i=0; i<input.childCount; i++) {
				Transform sourceChild = input.GetChild(i);
				// With duplicate source names, each match is applied in turn, so the last one
				// wins.
				if (sourceChild.name == destChild.name) {
					doesExist = true;
					ForceSortLayer sourceSort = sourceChild.GetComponent<ForceSortLayer>();
					if (sourceSort != null) {
						ForceSortLayer destSort = destChild.GetComponent<ForceSortLayer>();
						if (destSort == null)
							destSort = destChild.gameObject.AddComponent<ForceSortLayer>();
						destSort.sortLayer = sourceSort.sortLayer;
						destSort.layerorder = sourceSort.layerorder;
					}

					Renderer sourceRenderer = sourceChild.GetComponent<Renderer>();
					if (sourceRenderer!=null) {
						Renderer destRenderer = destChild.GetComponent<Renderer>();
						if (destRenderer != null)
							destRenderer.sharedMaterials = sourceRenderer.sharedMaterials;
					}

					destChild.gameObject.layer = sourceChild.gameObject.layer;
					destChild.gameObject.tag = sourceChild.gameObject.tag;
					// Uses the source's activeInHierarchy, so a child under an inactive parent is
					// copied as inactive.
					destChild.gameObject.SetActive(sourceChild.gameObject.activeInHierarchy);
					
				}
			}
			if (!doesExist)
				destChild.name = "*"+destChild.name;
		}
	}
}
