/*
 * Declares CustomLipSync, a MonoBehaviour with no fields and empty Start and Update bodies, so
 * attaching it to an object changes nothing when the scene runs.
 */
using System;
using UnityEngine;
using AnimationClip = UnityEngine.AnimationClip;
using AudioSource = UnityEngine.AudioSource;
using Color = UnityEngine.Color;
using GL = UnityEngine.GL;
using Graphics = UnityEngine.Graphics;
using Input = UnityEngine.Input;
using KeyCode = UnityEngine.KeyCode;
using Mathf = UnityEngine.Mathf;
using Random = UnityEngine.Random;
using RaycastHit = UnityEngine.RaycastHit;
using Vector3 = UnityEngine.Vector3;

public class CustomLipSync : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
