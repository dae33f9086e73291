/*
 * Records timed face-animation cues while an audio clip plays and replays them on a later run.
 * Each Record call stores "Name-seconds" in both lists. Update advances the timer, plays and
 * removes due cues from the front of anim_temp, and stops once the timer reaches the clip length.
 * PlayRecord refills anim_temp from anim_record, so the cues fire again in step with the restarted
 * audio.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MainController : MonoBehaviour
{
	public GameObject triggers;
	public GameObject btn_play;
	public AudioSource audio_src;
	public Animator face_animator;

	private List<string> anim_record;
	/// <summary>
	/// A cue recorded now already has a time at or below the timer, so Update plays it on the next
	/// frame while recording.
	/// </summary>
	private List<string> anim_temp;
	private bool started;
	private float timer;
	private string new_anim_rec;
	private int idx;

	public void RecordLeftEarAnim()
	{
		new_anim_rec = string.Format("{0}-{1}","Ears", this.timer);
		this.anim_record.Add(new_anim_rec);
		this.anim_temp.Add(new_anim_rec);
	}

	public void RecordRigthEarAnim()
	{
		// Stores the same "Ears" cue as the left version; which side was used is not kept.
		new_anim_rec = string.Format("{0}-{1}","Ears", this.timer);
		this.anim_record.Add(new_anim_rec);
		this.anim_temp.Add(new_anim_rec);
	}

	public void RecordLeftEyeAnim()
	{
		new_anim_rec = string.Format("{0}-{1}","Eyes", this.timer);
		this.anim_record.Add(new_anim_rec);
		this.anim_temp.Add(new_anim_rec);
	}

	public void RecordRigthEyeAnim()
	{
		new_anim_rec = string.Format("{0}-{1}","Eyes", this.timer);
		this.anim_record.Add(new_anim_rec);
		this.anim_temp.Add(new_anim_rec);
	}

	public void RecordLipsAnim()
	{
		new_anim_rec = string.Format("{0}-{1}","Mouth", this.timer);
		this.anim_record.Add(new_anim_rec);
		this.anim_temp.Add(new_anim_rec);
	}

	public void RecordJawsAnim()
	{
		new_anim_rec = string.Format("{0}-{1}","Jaw", this.timer);
		this.anim_record.Add(new_anim_rec);
		this.anim_temp.Add(new_anim_rec);
	}

	private void Start()
	{
		this.anim_record = new List<string>();
		this.anim_temp = new List<string>();
		this.triggers.SetActive(false);
		this.btn_play.SetActive (false);
	}

	public void StartRecord()
	{
		this.anim_record = new List<string>();
		this.anim_temp = new List<string>();
		this.timer = 0f;
		this.started = true;
		this.triggers.SetActive(true);
		this.btn_play.SetActive (false);
		this.audio_src.Play ();
	}

	private void StopRecordOrPlay()
	{
		this.started = false;
		this.triggers.SetActive(false);
		this.btn_play.SetActive (true);
	}

	public void PlayRecord()
	{
		this.anim_temp = new List<string>(this.anim_record);
		this.timer = 0f;
		this.started = true;
		this.btn_play.SetActive (false);
		this.audio_src.Play ();
	}

	private void Update()
	{
		if (this.started) {
			this.timer += Time.deltaTime;
			if (this.timer >= this.audio_src.clip.length) {
				this.StopRecordOrPlay ();
			}
			// The loop stops at the first cue that is not yet due, which depends on cues being
			// stored in rising time order, as they are when recorded against a growing timer.
			for (int i = 0; i < anim_temp.Count; i++) {
				// "Eyes-1.25" splits into "Eyes" and 1.25.
				string[] anim_arr = anim_temp [i].Split ('-');
				if (float.Parse(anim_arr [1]) <= this.timer) {
					PlayAnim (anim_arr [0]);
					// After RemoveAt the next entry moves to index i, so i steps back to check it next.
					anim_temp.RemoveAt (i--);
				} else {
					break;
				}
			}
		}
	}

	private void PlayAnim(string anim_name)
	{
		int index = 0;

		// Eyes go to "Main Layer" and ears and mouth to "Secondary Layer"; any other name, such as
		// "Jaw", plays on layer 0.
		if (anim_name.ToLower().Contains ("eyes")) {
			index = face_animator.GetLayerIndex ("Main Layer"); 
		} else if(anim_name.ToLower().Contains ("ears")) {
			index = face_animator.GetLayerIndex ("Secondary Layer"); 
		} else if (anim_name.ToLower().Contains ("mouth")) {
			index = face_animator.GetLayerIndex ("Secondary Layer"); 
		} 
		face_animator.Play (anim_name, index);
	}
}
