/*
 * Moves a jaw and a top-lip transform to follow the loudness of a frequency band in an
 * AudioSource's spectrum. After a short delay, Start registers callbacks with the VoiceRepeater on
 * the same object. StartTalking records the rest positions and the movement limits and clears
 * isNotTalking; while it stays clear, LateUpdate samples the band, smooths the level with a moving
 * average and offsets the jaw down and the lip up within those limits. The status spot colour
 * shows the state: red while listening, green while talking and white after stopping. When
 * listening lasts 19 seconds without talking, Update stops the microphone animation.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class VoiceMouthSync : MonoBehaviour
{
    public static VoiceMouthSync Instance;
    public Animator animController;
    public AudioSource audioSrc;
    private float AudioVolume = 100;
    private int cnt;
    private Vector3 endPos;
    private Vector3 endPosLip;
    private int filterSize = 6;
    private float[] filter;
    private int filterPosition = 0;
    /// <summary>
    /// Serves both as the output sample rate requested in OnEnable and as the frequency that maps
    /// to the end of the spectrum array in SimulateTones.
    /// </summary>
    private int freqMax = 44100;
    private float[] freqData;
    private float fSummary = 0;
    private float HighF = 400f;
    private bool init;
    private bool isNotTalking;
    private Vector3 initialPos;
    private Vector3 initialPosLip;
    public Transform jaw;
    private float LowF = 200f;
    private float moveJawY;
    private float moveLipY;
    /// <summary>
    /// GetSpectrumData needs a power of two between 64 and 8192 for the array length.
    /// </summary>
    private int nSamples = 256;
    MainPlayController mpController;
    VoiceRepeater repeater;
    /// <summary>
    /// Counts filled slots in the smoothing filter, up to filterSize; zero means the filter has not
    /// been allocated yet.
    /// </summary>
    private int SamplesSmooth;
    public Image statusSpot;
    public Transform topLip;
    private float volume = 10;
    private float idleTimer = 0f;
    private float idleHummTimer = 0f;
    private bool isInIdle = false;

    /// <summary>
    /// freqData is allocated in the same frame as Init, before LateUpdate can reach TalkMode.
    /// </summary>
    IEnumerator Start()
    {
        Instance = this;
        mpController = this.GetComponent<MainPlayController>();
        yield return new WaitForSeconds(0.2f);
        Init();
        this.freqData = new float[this.nSamples];
    }

    private void OnEnable()
    {
        AudioSettings.outputSampleRate = this.freqMax;
        this.isNotTalking = true;

        if (this.init == true || this.isNotTalking == false)
        {
            this.repeater.StartTalking(this.freqMax);
        }
    }

    private void Init()
    {
        this.repeater = GetComponent<VoiceRepeater>();
        this.repeater.RegisterStartListen(StartListen);
        this.repeater.RegisterStartTalking(StartTalking);
        this.repeater.RegisterEndTalking(StopTalking);
        this.repeater.RegisterTalking(Talk);
        this.repeater.RegisterTalkingLevelMute(Mute);

        // Without microphone permission, init stays false and LateUpdate never moves the mouth.
        if (Application.HasUserAuthorization(UserAuthorization.Microphone) == true)
        {
            this.repeater.StartTalking(this.freqMax);
            this.init = true;
        }
        else
        {
            return;
        }
    }

    void StartListen()
    {
        this.statusSpot.color = Color.red;
        idleTimer = 0f;
        isInIdle = true;
    }

    void StartTalking()
    {
        idleHummTimer = 0f;
        this.statusSpot.color = Color.green;
        mpController.PlayMicrophoneAnim();
        this.initialPos = this.jaw.position;
        this.initialPosLip = this.topLip.position;
        this.endPos = this.initialPos;
        // The limits scale with the parent: with a parent y scale of 2, the jaw may drop 0.5 units
        // and the lip rise about 0.167.
        endPos.y -= transform.parent.localScale.y / 4;

        this.endPosLip = this.initialPosLip;
        endPosLip.y += transform.parent.localScale.y / 12;

        this.isNotTalking = false;
        isInIdle = false;
        this.StartCoroutine("AutoTalk");

    }

    private void StopTalking()
    {
        this.statusSpot.color = Color.white;
        this.repeater.StopTalking();
        mpController.StopMicrophoneAnim(true);
        this.cnt += 1;
        this.isNotTalking = true;
        // Ends AutoTalk along with any other coroutine on this component.
        this.StopAllCoroutines();
    }

    void Talk(float sound)
    {
        this.isNotTalking = false;
    }

    void Mute(float sound)
    {
    }

    void OnDisable()
    {
        if (null != this.repeater)
        { this.repeater.StopTalking(); }
        if (null != this.audioSrc)
        { this.audioSrc.Stop(); }
        if (this.cnt > 1)
        { this.cnt = 0; }
    }

    private void Update()
    {
        if (isInIdle == false) { return; }
        idleTimer += Time.deltaTime;
        // Once 19 seconds of idle listening pass, the animation stops and the timer starts over.
        if (idleTimer >= 19) {
            mpController.StopMicrophoneAnim(true);
            idleTimer = 0;
        }
    }

    /// <summary>
    /// Runs before the first LateUpdate after StartTalking, so the 100 to 300 Hz band, the 15-slot
    /// filter size and a gain of 100 are set before any movement is computed.
    /// </summary>
    IEnumerator AutoTalk()
    {
        this.SetVolume(this.AudioVolume);
        this.volume = 100;
        yield return new WaitForSeconds(getSoundDuration(cnt));
    }


    /// <summary>
    /// Keeps a running sum over a ring buffer and divides it by the number of slots filled. For
    /// example, inputs 0.3 and then 0.1 give 0.3 and then 0.2. Once the buffer wraps, each new
    /// value replaces the oldest one, and the oldest is subtracted from the sum.
    /// </summary>
    public float SmoothMove(float level)
    {
        if (this.SamplesSmooth == 0)
        {
            this.filter = new float[this.filterSize];
        }

        this.fSummary += level - this.filter[this.filterPosition];
        this.filter[this.filterPosition++] = level;
        if (this.filterPosition > this.SamplesSmooth)
        {
            this.SamplesSmooth = this.filterPosition;
        }

        this.filterPosition = this.filterPosition % this.filterSize;
        return this.fSummary / this.SamplesSmooth;
    }

    /// <summary>
    /// A frequency argument of zero selects the default band edge.
    /// </summary>
    public void SetVolume(float volumeValue, float lowFreq = 0, float highFreq = 0, int fltrSize = 15)
    {
        if (lowFreq == 0)
        {
            lowFreq = 100;
        }

        if (highFreq == 0)
        {
            highFreq = 300;
        }

        this.LowF = lowFreq;
        this.HighF = highFreq;
        this.filterSize = fltrSize;
    }

    /// <summary>
    /// Averages the spectrum bins that cover the band; a frequency maps to bin freq × nSamples /
    /// freqMax. With 100 to 300 Hz, 256 samples and 44100, this gives bins 0 to 1, so two values
    /// are averaged.
    /// </summary>
    public float SimulateTones(float freqLow, float freqHigh)
    {
        freqLow = Mathf.Clamp(freqLow, 20, this.freqMax);
        freqHigh = Mathf.Clamp(freqHigh, freqLow, this.freqMax);
        this.audioSrc.GetSpectrumData(this.freqData, 0, FFTWindow.BlackmanHarris);
        int sampleLowFreq = (int)Mathf.Floor(freqLow * this.nSamples / this.freqMax);
        int sampleHighFreq = (int)Mathf.Floor(freqHigh * this.nSamples / this.freqMax);
        float spectrumSum = 0.0f;
        for (int i = sampleLowFreq; i <= sampleHighFreq; i++)
        {
            spectrumSum += this.freqData[i];
        }

        return spectrumSum / (sampleHighFreq - sampleLowFreq + 1);
    }

    public void ValidMoveMaker()
    {
        // The smoothed level times volume sets the offset: a level of 0.002 with volume 100 moves
        // the jaw 0.2 units down and the lip 0.2 units up, before clamping to the rest-to-limit
        // range.
        this.moveJawY = this.initialPos.y - this.SmoothMove(this.SimulateTones(this.LowF, this.HighF)) * this.volume;
        this.moveLipY = this.initialPosLip.y + this.SmoothMove(this.SimulateTones(this.LowF, this.HighF)) * this.volume;
        this.moveJawY = Mathf.Clamp(this.moveJawY, this.endPos.y, this.initialPos.y);
        this.moveLipY = Mathf.Clamp(this.moveLipY, this.initialPosLip.y, this.endPosLip.y);
    }

    public void TalkMode()
    {
        this.ValidMoveMaker();
        this.jaw.position = new Vector3(this.jaw.position.x, this.moveJawY, this.jaw.position.z);
        this.topLip.position = new Vector3(this.topLip.position.x, this.moveLipY, this.topLip.position.z);
    }

    /// <summary>
    /// LateUpdate runs after animation, so these positions replace any animated jaw and lip pose
    /// for the frame.
    /// </summary>
    void LateUpdate()
    {
        if (this.init == false || this.isNotTalking)
        {
            return;
        }

        this.TalkMode();
    }

    public float getSoundDuration(int x)
    {
        return this.audioSrc.clip.length;
    }
}
