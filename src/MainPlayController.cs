/*
 * Drives the face scene: it plays an animation clip with the audio clip at the same index, counts
 * the audio length down in Update, shows the stamp near the end and then restarts playback. Before
 * the ears are placed, Update instead lets the user drag the ear objects by touch, and EarsPlaced
 * starts a loop that turns the VoiceMouthSync and VoiceRepeater components back on. Fight, found
 * when the component is enabled, supplies the stamp object and the popup state. Mouth and ear
 * items, masks, one-shot yawn and question sounds, and a layer-1 deformation weight are also set
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LocalizationSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainPlayController : MonoBehaviour
{
    /// <summary>
    /// Serializable, so the Inspector can fill in each pairing of one animation clip with its list
    /// of audio clips.
    /// </summary>
    [Serializable]
    public class RandomAnimationWithSounds
    {
        public AnimationClip animationClip;
        public List<AudioClip> audioClips;
    }

    /// <summary>
    /// Seconds left of the current clip; Update counts it down, shows the stamp at 0.7 and calls
    /// EndAnim at zero.
    /// </summary>
    private float clipLength;
    private GameObject current_move;
    public AudioClip[] audioClips;
    public AudioSource audioSrc;
    public AudioClip[] randomClips;

    public AnimationClip[] animClips;

    public Animator animator;

    public GameObject FullMask;
    public GameObject leftEarGameObject;
    public Material[] lipsMats;
    public Texture2D[] Masks;

    public RandomAnimationWithSounds[] randomAnimationWithSounds;
    public GameObject rightEarGameObject;

    public GameObject actionsBlocker;

    public Material defaultBotTeethMaterial;
    public Material defaultEarsMaterial;
    public Material defaultTopTeethMaterial;
    private Vector3 dlEar;
    private Vector3 drEar;
    public Renderer eyeLRenderer;
    public Renderer eyeRRenderer;
    private int frameCnt;

    public Renderer mouthRenderer;
    public Renderer noseRenderer;
    public bool SoundEnabled;
    private Fight mainCtrl;
    private int oldRndAIdx;
    private bool startedPlay;
    private bool wasSetupStart;
    private bool idlePlay;
    private Vector3 touch_prev;
    private int aIdx;
    private int rndAIdx = -1;
    private int recordAnimIdx = -1;


    public VoiceMouthSync vms;
    public VoiceRepeater vRepeater;
    private bool HideTeeth;
    public Renderer fullMask2;
    public GameObject[] mouthStuff;
    public GameObject[] earStuff;
    /// <summary>
    /// Target weight for animator layer 1. Update moves the weight toward it at up to 2 per second,
    /// so a drop from 0.8 to 0 takes 0.4 s.
    /// </summary>
    private float _deformWeight = 0.8f;
    /// <summary>
    /// Update handles ear dragging only while both this and isEarsStarted are false.
    /// </summary>
    public bool isEarsPlaced = true;
    public bool isEarsStarted;
    public bool isStartRecordRepeatLoop;
    /// <summary>
    /// When false, the next EndAnim switches to clip 1 with sound off and sets this back to true.
    /// </summary>
    public bool needRepeat = true;
    private string currAnimation = String.Empty;
    private bool isVoice;
    public int Aidx
    {
        get { return aIdx; }
    }

    private bool _hideMouth;

    public bool HideMouth
    {
        get
        {
            return _hideMouth;
        }
        set
        {
            _hideMouth = value;
        }
    }



    /// <summary>
    /// Resets to clip 0 and stops everything. A Fight must exist in the scene, because its stampGo
    /// is used right away, and animClips and audioClips each need at least one entry.
    /// </summary>
    private void OnEnable()
    {
        
        this.mainCtrl = FindObjectOfType<Fight>();
        this.audioSrc.volume = 1f;
        this.frameCnt = 0;
        this.aIdx = 0;
        this.currAnimation = this.animClips[this.aIdx].name;
        this.clipLength = this.audioClips[this.aIdx].length;
        this.startedPlay = false;
        this.mainCtrl.stampGo.SetActive(false);
        if (this.vms == null)
        {
            this.vms = GetComponent<VoiceMouthSync>();
        }

        if (this.vRepeater == null)
        {
            this.vRepeater = GetComponent<VoiceRepeater>();
        }
        StopPlay();
    }

    /// <summary>
    /// Runs over several frames: the ear UV conversion happens two frames after Start begins, and
    /// the loader object is hidden one frame later.
    /// </summary>
    private IEnumerator Start()
    {
        HideMouth = false;
        
        yield return 0;

        this.dlEar = Vector3.zero;
        this.drEar = Vector3.zero;

        yield return 0;//do not remove need to load only

        // Without a previous ImageLoader the coroutine ends here, so no ear conversion happens.
        if (ImageLoader.prev_loader != null)
        {
            ImageLoader.prev_loader.ConvertUVToWorld(ImageLoader.prev_loader.lEar);
            ImageLoader.prev_loader.ConvertUVToWorld(ImageLoader.prev_loader.rEar);
        }
        else
            yield break;

        yield return 0;//do not remove need to update

        if (ImageLoader.prev_loader != null)
            ImageLoader.prev_loader.gameObject.SetActive(false);
        
    }

    /// <summary>
    /// isEarsStarted is set on every call, but isStartRecordRepeatLoop makes the repeat loop start
    /// only on the first.
    /// </summary>
    public void EarsPlaced()
    {
        isEarsStarted = true;
        if (isStartRecordRepeatLoop) return;
        StartRecordRepeatLoop();
        isStartRecordRepeatLoop = true;
    }
    public void StartPlay()
    {
        this.audioSrc.volume = 1f;
        this.PlaySelectedAnim();
    }

    public void StopPlay()
    {
	    actionsBlocker.SetActive(false);
        this.startedPlay = false;
        this.mainCtrl.stampGo.SetActive(false);
        this.audioSrc.Stop();
        this.animator.Rebind();
        this.animator.Stop();
    }

    /// <summary>
    /// Plays audio only; startedPlay is cleared, so the Update countdown does not run and no stamp
    /// or EndAnim follows.
    /// </summary>
    public void PlayOnlyMusicWithIdx(int musicIdx)
    {
        this.startedPlay = false;
        this.mainCtrl.stampGo.SetActive(false);
        this.audioSrc.clip = this.audioClips[musicIdx];
        this.audioSrc.pitch = 1f;
        this.audioSrc.Play();
        this.animator.Rebind();
        this.animator.Stop();
    }

    /// <summary>
    /// The new aIdx picks both the animation and the audio in PlaySelectedAnim.
    /// </summary>
    public void PlaySelectedMusicAndAnimationWithIdx(int musicIdx)
    {
        this.aIdx = musicIdx;
        this.PlaySelectedAnim();
    }

    public void ClearAllItems()
    {
        // Index 0 is the empty slot in ShowStuff, so this hides every mouth and ear item.
        this.SelectMouthStuff(0);
        this.SelectEarStuff(0);
    }

    public void SelectMouthStuff(int stuffIdx)
    {
        ShowStuff(mouthStuff, stuffIdx);
    }

    public void SelectEarStuff(int stuffIdx)
    {
        ShowStuff(earStuff, stuffIdx);
    }

    // Slot 0 is "none"; slot k shows item k and hides the others.
    private static void ShowStuff(GameObject[] items, int stuffIdx)
    {
        // With stuffIdx 2 only items[1] is active; 0 or an index past the end hides every item.
        for (int i = 0; i < items.Length; i++)
            items[i].SetActive(i == stuffIdx - 1);
    }

    public int GetAnimTime()
    {
        // The cast truncates, so a 12.9-second clip reports 12.
        return (int) this.audioClips[this.aIdx].length;
    }

    /// <summary>
    /// Selects a clip and items without playing anything: the audio clip is assigned but not
    /// started, and the animator is rebound and stopped.
    /// </summary>
    public void SetupPrev(int idx, int mouthIdx, int hairIdx, int earIdx, int noseIdx)
    {
        this.aIdx = idx;
        this.currAnimation = this.animClips[this.aIdx].name;
        this.clipLength = this.audioClips[this.aIdx].length;
        this.mainCtrl.stampGo.SetActive(false);
        this.audioSrc.clip = this.audioClips[this.aIdx];
        this.animator.Rebind();
        this.animator.Stop();
        SelectMouthStuff(mouthIdx);
        SelectEarStuff(earIdx);
    }

    private void EnableStamp()
    {
        this.mainCtrl.stampGo.SetActive(true);
    }

    /// <summary>
    /// Update calls this when the countdown reaches zero. It always ends in PlaySelectedAnim, so
    /// playback repeats until something such as StopPlay clears startedPlay. When needRepeat is
    /// false, it first moves to clip 1 with no items and sound off.
    /// </summary>
    private void EndAnim()
    {
        this.startedPlay = false;
        if (!needRepeat)
        {
            SoundEnabled = false;
            needRepeat = true;
            isEarsStarted = true;
            EarsPlaced();
            SetupPrev(1, 0, 0, 0, 0);
        }


        EnableVMS();
        PlaySelectedAnim();
    }

    public void PlayWindFace()
    {
        this.audioSrc.clip = this.audioClips[0];
        this.audioSrc.pitch = 1f;
        this.audioSrc.Play();
    }

    public void PlaySelectedAnim()
    {
		animator.updateMode = AnimatorUpdateMode.Normal;
	    actionsBlocker.SetActive(true);
        this.frameCnt = 0;
        this.startedPlay = true;
        this.currAnimation = this.animClips[this.aIdx].name;
	    Debug.Log(currAnimation);
        this.clipLength = this.audioClips[this.aIdx].length;
	    // Clip 1's countdown is fixed at 50 s, whatever the length of its audio.
	    if (this.aIdx == 1) this.clipLength = 50f;
        // The chosen index is written to PlayerPrefs under "selected_music_idx" on every play.
        PlayerPrefs.SetInt("selected_music_idx", this.aIdx);
        PlayerPrefs.Save();
        this.mainCtrl.stampGo.SetActive(false);
        this.audioSrc.clip = this.audioClips[this.aIdx];
        // With SoundEnabled false, the clip is assigned but stays silent while the animation plays
        // and the countdown runs.
        if (SoundEnabled)
        {
            this.audioSrc.pitch = 1f;
            this.audioSrc.Play();
        }

        this.animator.StopPlayback();
        this.animator.Rebind();
        // Rebind resets the animator before the state named after the clip starts on "Main Layer",
        // so state names must match clip names.
        this.animator.Play(this.currAnimation, this.animator.GetLayerIndex("Main Layer"));
    }

	

    /// <summary>
    /// After half a second it restores full volume, asks Fight to put the stamp and starts
    /// PlayRandomAnim with a 5 s wait.
    /// </summary>
    private IEnumerator ShowPopup()
    {
        yield return new WaitForSeconds(0.5f);
        audioSrc.volume = 1f;
        this.mainCtrl.StampPut();
        StartCoroutine(this.PlayRandomAnim(5f, true));
    }

    public void StartRecordRepeatLoop()
    {
        StartCoroutine(PlayRandomAnim(1f, true));
    }

    /// <summary>
    /// Does nothing until the ears have started. It turns the voice components off and waits the
    /// given seconds. If Fight reports an active popup, it ends with them still off. With
    /// isForRecord it turns them back on; otherwise they stay off and StartRecordRepeatLoop runs
    /// this again with a 1 s wait and isForRecord set.
    /// </summary>
    private IEnumerator PlayRandomAnim(float seconds, bool isForRecord)
    {
        if (!isEarsStarted) yield break;
	    animator.updateMode = AnimatorUpdateMode.Normal;
        DisableVMS();
        yield return new WaitForSeconds(seconds);
        idlePlay = false;

        if (mainCtrl.IsAnyPopupActive())
            yield break;
        if (isForRecord)
        {
            isVoice = true;
            EnableVMS();
        }
        else
        {
            this.frameCnt = 0;
            this.DisableVMS();
        }
        
        if (!isForRecord)
            StartRecordRepeatLoop();
         
    }
    public void PlayMicrophoneAnim()
    {
        this.animator.Play("CloseMouth");
		// PlaySelectedAnim and PlayRandomAnim set the update mode back to Normal.
		animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
        this.idlePlay = false;
    }

    public void StopMicrophoneAnim(bool isForNewRecord)
    {
        // The selected clip restarts at once, while PlayRandomAnim decides 0.1 s later whether the
        // voice components come back on.
        StartCoroutine(this.PlayRandomAnim(0.1f, isForNewRecord));
        this.PlaySelectedAnim();
    }

    private void Update()
    {
        animator.SetLayerWeight(1, Mathf.MoveTowards(animator.GetLayerWeight(1), _deformWeight, Time.deltaTime * 2));

        // While both flags are false, only ear dragging runs and the clip countdown waits.
        if ((!this.isEarsStarted) && (!this.isEarsPlaced))
        {
            ProcessMoveEars();
            return;
        }
        if (!this.startedPlay || !(this.clipLength > 0f)) return;
        
        this.clipLength -= Time.deltaTime;
        // Once 0.7 s or less remain, the stamp is activated every frame until EndAnim restarts the
        // clip.
        if (this.clipLength <= 0.7f)
        {
            EnableStamp();
        }
        if (this.clipLength <= 0f)
        {
            EndAnim();
        }
    }

    private void ProcessMoveEars()
    {
        // A press on either ear object selects it. While the touch stays on, the ear moves by the
        // world-space change in touch position since the last frame, with z fixed at -1, and
        // letting go clears the selection.
        if (Control.touch_press)
        {
            if (Control.touching == this.leftEarGameObject || Control.touching == this.rightEarGameObject)
            {
                this.touch_prev = Control.GUICam.ScreenToWorldPoint(Control.touch);
                this.current_move = Control.touching;
            }
        }

        if (this.current_move != null && Control.touch_on)
        {
            // touch_prev holds the frame's delta here, then is reset to the current world point
            // for the next frame.
            this.touch_prev = Control.GUICam.ScreenToWorldPoint(Control.touch) - this.touch_prev;
            Vector3 ep = this.current_move.transform.position;
            ep.x += this.touch_prev.x;
            ep.y += this.touch_prev.y;
            ep.z = -1f;
            this.current_move.transform.position = ep;
            this.touch_prev = Control.GUICam.ScreenToWorldPoint(Control.touch);
        }
        else
        {
            this.current_move = null;
        }
    }

    private void LateUpdate()
    {
        if (!this.isEarsStarted)
        {
            return;
        }
    }

    public void UpdateMask(int mask)
    {
        FullMask.SetActive(true);
        // Out-of-range mask numbers are clamped, so with five masks -3 gives Masks[0] and 99 gives
        // Masks[4].
        FullMask.GetComponent<MeshRenderer>().material.mainTexture =
            Masks[Mathf.Clamp(mask, 0, Masks.Length - 1)];
    }

    public void NoMask()
    {
        FullMask.SetActive(false);
    }

    public void Yawn()
    {
        // Skipped while vRepeater is recording. It plays audioClips[9] on the main camera's
        // AudioSource and keeps the voice components off for 3 s; CancelInvoke first means a
        // repeat call restarts the 3 s wait instead of stacking calls.
        if (!vRepeater.record)
        {
            Camera.main.GetComponent<AudioSource>().PlayOneShot(audioClips[9]);
            DisableVMS();
            CancelInvoke("EnableVMS");
            Invoke("EnableVMS", 3);
		}
    }

    public void YawnStart()
    {
       
        // Drops the layer-1 target to 0, and EnableLittleMouth restores 0.8 after 3 s; a repeat
        // call restarts that timer.
        if (!vRepeater.record)
        {
            _deformWeight = 0;
            CancelInvoke("EnableLittleMouth");
            Invoke("EnableLittleMouth", 3);
        }
    }

    void EnableLittleMouth()
    {
        _deformWeight = 0.8f;
    }

    public void What()
    {
        // Works like Yawn, but with audioClips[10] and a 1 s pause.
        if (!vRepeater.record)
        {
            Camera.main.GetComponent<AudioSource>().PlayOneShot(audioClips[10]);
            DisableVMS();
            CancelInvoke("EnableVMS");
            Invoke("EnableVMS", 1);
		}
    }
	

	   /// <summary>
	   /// Yawn and What call this by name through Invoke, so renaming it breaks those delayed
	   /// calls.
	   /// </summary>
	   public void EnableVMS()
	    {
	        vms.enabled = true;
	        vRepeater.enabled = true;
	    }

	    public void DisableVMS()
	    {
		// Logs the full stack trace on each call, which shows the caller that turned the
		// components off.
		Debug.Log("DisableVMS" + Environment.StackTrace);
	        vms.enabled = false;
	        vRepeater.enabled = false;
	    }
}
