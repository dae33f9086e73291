/*
 * Animates the mesh each frame by rebuilding a per-object copy from the shared original mesh's
 * vertices. LateUpdate calls FirstMeshAnim while isFirst is true. It pushes vertices lying below y
 * -0.41 further down by one minus a cosine of a time ping-pong. The wave's frequency shrinks as a
 * vertex's squared x/z distance from (0,0,2) grows.
 */
using UnityEngine;

public class MorphAnim : MonoBehaviour {

	MeshFilter filter;
	Mesh origMesh;

	Vector3[] vertices;
	Mesh currMesh;
	int len;
	Vector3[] tmpVertices;
	bool isFirst = true;

	float scale = 0.1f;
	float speed = 1.0f;
	float noiseStrength = 1.0f;
	float noiseWalk = 1.0f;

	// Use this for initialization
	void Start () {
		filter = GetComponent<MeshFilter>();
		origMesh = filter.sharedMesh;

		// Reading filter.mesh makes the per-object copy, leaving origMesh as the unchanged source.
		currMesh = filter.mesh;
		vertices = origMesh.vertices;

	}
	
	// Update is called once per frame
	void LateUpdate () {
		if (isFirst) {
			FirstMeshAnim();
		} else {
			SecondMeshAnim();
		}
	}

	void SecondMeshAnim () {
		tmpVertices = origMesh.vertices;

		Vector3[] morphed = new Vector3[tmpVertices.Length];
		for (int i = 0; i < morphed.Length; i++)
		{
			Vector3 vertex = tmpVertices[i];
			vertex.y += Mathf.Sin(Time.time * speed + tmpVertices[i].x + tmpVertices[i].y + tmpVertices[i].z) * scale;
			vertex.y += Mathf.PerlinNoise(tmpVertices[i].x + noiseWalk, tmpVertices[i].y + Mathf.Sin(Time.time*0.1f)) * noiseStrength;

			morphed[i] = vertex;
		}
		currMesh.vertices = morphed;
		currMesh.RecalculateNormals();
	}

	void FirstMeshAnim () {
		len = vertices.Length;

		// A fresh copy from the original is taken each frame, so the offsets never accumulate.
		tmpVertices = origMesh.vertices;
		for (int i = 0;i < len; i++) {

			Vector3 dist = tmpVertices[i];
			dist.z -= 2f;
			dist.y = 0;

			if (tmpVertices[i].y < -0.41f) {
				tmpVertices[i].y -= 1f - Mathf.Cos(Mathf.PingPong(Time.time,1)*(2f - dist.sqrMagnitude));
			}
		}

		currMesh.vertices = tmpVertices;
		currMesh.RecalculateNormals();
		filter.sharedMesh = currMesh;
	}    

	// The per-object copy made in Start is released with this component.
	void OnDestroy () {
		Destroy(currMesh);
	}
}
