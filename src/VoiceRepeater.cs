/*
 * Records speech from a microphone and plays it back, pitch-shifted, through an AudioSource, then
 * listens again. StartTalking opens a 30-second looping microphone clip; each Update copies the
 * whole clip into samplesToTest, and Listen scans it for a run of loud samples to start a
 * recording. While recording, RecordSound appends new samples to the static data list. After
 * enough silent frames, data becomes a mono clip that is played. During playback,
 * CheckSamplesToLips reports per-interval peak levels through events, and after playback a delay
 * passes before listening resumes.
 */
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using System.Collections.Generic;

public class VoiceRepeater : MonoBehaviour
{
    public float timeToListenAgain = 2f;
    public float initialTimeToListen = 2f;
    /// <summary>
    /// Seconds a recording may last; once past, CheckSpeak reports silence, so the silence counter
    /// ends the recording.
    /// </summary>
    public float maxTimeTalking = 20f;
    /// <summary>
    /// Samples captured since the last speech start; replaced by Listen, nulled by StopTalking, and
    /// indexed by the playback clip's sample positions in CheckSamplesToLips.
    /// </summary>
    public static List<float> data = new List<float>();
    /// <summary>
    /// Amplitude threshold: compared with absolute sample values for speech detection and with the
    /// signed peak for lip events.
    /// </summary>
    public float mute = .2f;
    public AudioSource audioSource;
    private string microphone;
    private AudioClip clip;
    /// <summary>
    /// Index in samplesToTest where the next scan or copy starts; posLastSample is the microphone
    /// write position read each frame.
    /// </summary>
    private int posSamplesToPlay;
    private int posLastSample;
    private bool playing;
    private float endTimeToTalking;
    private MainPlayController mpController;
    private float nextAnimation;
    public int lastSampleLips;
    private bool start;
    /// <summary>
    /// Counts consecutive Update frames without detected speech during a recording, so the silence
    /// needed to stop depends on frame rate.
    /// </summary>
    private int loopWithoutRecord;
    public int maxLoopWithoutRecord=30;
    private int frequency;
    private float timeToStartRecord;
    public static VoiceRepeater Instance;
    public bool record;
    public bool readyToRecord=true;
	/// <summary>
	/// Snapshot of the entire looping microphone clip, refreshed every Update.
	/// </summary>
	private float[] samplesToTest;
	public float timeBetweenEvents = 0.02f;
	/// <summary>
	/// Set when the microphone is restarted after a playback wait, cleared when playback begins and
	/// the microphone is ended.
	/// </summary>
	public bool startedRecord;
    public bool IsDebug { get; private set; }

    void Start()
    {
        Instance = this;
        mpController = gameObject.GetComponent<MainPlayController>();
        nextAnimation = 0;
    }

    public string[] GetAvailableMicrophones()
    {
        return Microphone.devices;
    }

    /// <summary>
    /// Clears start so Update returns early until StartTalking runs again.
    /// </summary>
    public void StopTalking()
    {        
        samplesToTest = null;
        data = null;
        Microphone.End(microphone);
        if (null != audioSource)
        {
            audioSource.Stop();
        }
        start = false;
    }

    /// <summary>
    /// Resets all capture state and delays listening by initialTimeToListen; Update does nothing
    /// until start is set at the end.
    /// </summary>
    public void StartTalking(int frequency, string microphone = null)
    {
		Debug.Log ("StartTalking1");
        // An empty name is mapped to null, which Unity's Microphone API uses for the default
        // device.
        if (microphone == string.Empty)
        {
            microphone = null;
        }

        int minFreq;
        int maxFreq;
        Microphone.GetDeviceCaps(microphone, out minFreq, out maxFreq);

        // A requested rate outside the device's reported range falls back to the output sample
        // rate, which is then also used for the playback clip.
        if (frequency < minFreq || frequency > maxFreq)
        {
            frequency = AudioSettings.outputSampleRate; 
        }

        clip = Microphone.Start(microphone, true, 30, frequency);

        this.microphone = microphone;
        this.frequency = frequency;

        // Sized to hold every sample of the looping clip, so positions from Microphone.GetPosition
        // index into it.
        this.samplesToTest = new float[this.clip.samples * this.clip.channels];
        this.record = false;
        this.playing = false;
        this.readyToRecord = false;
        this.loopWithoutRecord = 0;
        this.posSamplesToPlay = 0;
        this.posLastSample = 0;
        this.endTimeToTalking = 0;
        this.timeToStartRecord = Time.time+ this.initialTimeToListen;

        start = true;

    }

    /// <summary>
    /// Order matters: the mic position and snapshot must be fresh before Listen and RecordSound
    /// read them.
    /// </summary>
    void Update()
    {
        if (!start)
        {
            return;
        }

		posLastSample = Microphone.GetPosition(microphone);

		clip.GetData (samplesToTest, 0);

        Listen();

        if (record)
        {
            RecordSound();
        }

        if (audioSource.isPlaying && nextAnimation <= Time.time)
        {
            nextAnimation = Time.time+timeBetweenEvents;
            CheckSamplesToLips();
        }

        // playing is true only between the start of playback and this first frame after it ends,
        // so endTalkingEvent fires once per playback.
        if (!audioSource.isPlaying)
        {
            if (playing)
            {
                if (this.endTalkingEvent != null)
                {
                    this.endTalkingEvent();
                }
                timeToStartRecord = Time.time + this.timeToListenAgain;
                playing = false;
            }

            // Listen ended the microphone when playback began, so it is restarted once here before
            // listening resumes.
            if (timeToStartRecord < Time.time)
            {                
                if (!startedRecord)
                {
                    startedRecord = true;
                    clip = Microphone.Start(microphone, true, 30, frequency);
                }
                readyToRecord = true;
            }
        }
    }

    /// <summary>
    /// Copies from posSamplesToPlay up to the write position, splitting at the buffer end when the
    /// write position has wrapped. Example: buffer 1000, posSamplesToPlay 900, posLastSample 100
    /// copies 900–999, then 0–99, leaving posSamplesToPlay at 100.
    /// </summary>
    void RecordSound()
    {
        int maxPosition = this.samplesToTest.Length;

        //si la grabación se ha reiniciado la poosible que la posición de samples
        //esté por delante del final del chequeo
        if (this.posSamplesToPlay > this.posLastSample)
        {
            CopySamples(this.posSamplesToPlay, maxPosition);
            this.posSamplesToPlay = 0;
        }

        CopySamples(this.posSamplesToPlay, this.posLastSample);
        this.posSamplesToPlay = this.posLastSample;
    }

    void CopySamples(int ini, int max)
    {
        for (int i = ini; i < max; i++)
        {
            data.Add(this.samplesToTest[i]);
        }

    }

    /// <summary>
    /// Takes the peak signed sample from data between the last checked playback position and the
    /// current one and sends it to talkingEvent if above mute, otherwise to talkingLevelMuteEvent.
    /// </summary>
    void CheckSamplesToLips()
    {
        int samplesProgress = this.audioSource.timeSamples;
        // Stays -1 when the range is empty, which reports as mute; if a new clip starts below
        // lastSampleLips, one such call realigns it.
        float max = -1;
        for (int i = lastSampleLips; i < samplesProgress; i++)
        {
            if (i < data.Count)
            {
                max = Mathf.Max(max, data[i]);    
            }
            else
            {
                throw new System.ArgumentOutOfRangeException();
            }            
        }

        if (max > this.mute)
        {
            if (this.talkingEvent != null)
            {
                this.talkingEvent(max);
            }
        }
        else if (this.talkingLevelMuteEvent != null)
        {
            this.talkingLevelMuteEvent(max);
        }

        lastSampleLips = samplesProgress;


    }

    /// <summary>
    /// Returns the index where speech is found between posSamplesToPlay and the write position,
    /// scanning the wrapped tail first, or -1 when none is found or when the recording deadline has
    /// passed.
    /// </summary>
    int CheckSpeak()
    {
        int pos;

        int maxLength = this.samplesToTest.Length;
        //si se ha sobrepasado el tiempo de grabación
        if (Time.time >= this.endTimeToTalking && this.endTimeToTalking!=0)
        {
            return -1;
        }        

        //si la grabación se ha reiniciado la poosible que la posición de samples
        //esté por delante del final del chequeo
        if (this.posSamplesToPlay > this.posLastSample)
        {
            pos = this.LoopCheckSpeak(this.posSamplesToPlay, maxLength);
            if (pos > 0)
            {
                return pos;
            }
        }

        pos = this.LoopCheckSpeak(this.posSamplesToPlay, this.posLastSample);
        return pos;

    }

    /// <summary>
    /// Returns the index of the sixth consecutive sample with absolute value at least mute; a
    /// quieter sample restarts the count. Example: samples at 5–10 loud returns 10.
    /// </summary>
    int LoopCheckSpeak(int ini, int max)
    {
        float sample;
        int cont = 0;

        for (int i = ini; i < max; i++)
        {
            sample = Mathf.Abs(this.samplesToTest[i]);

            if (sample >= mute)
            {
                cont++;
                if (cont > 5)
                {
                    return i;
                }
            }
            else
            {
                cont = 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Runs only once readyToRecord is set by Update after the listening delay.
    /// </summary>
    void Listen()
    {
        if (this.readyToRecord)
        {

            int speakPosition = CheckSpeak();

            if (!this.record)
            {
                //en caso de se haya detectado algo y la grabacion no ha empezado
                if (speakPosition >= 0)
                {
                    this.endTimeToTalking = Time.time + this.maxTimeTalking;
                    data = new List<float>();
                    if (this.startListenEvent != null)
                    {
                        this.startListenEvent();
                    }
                    // Recording starts at the sixth loud sample, not at the first one in the run.
                    this.posSamplesToPlay = speakPosition;
                    this.record = true;
                }
            }
            else if (speakPosition < 0)
            {
                //en caso de silencio cuando la grabacipon esta acabada
                if (!this.record)
                {
                    this.posSamplesToPlay = this.posLastSample;
                }
                else if (this.record)
                {
                    this.loopWithoutRecord++;
                    // Ends the recording: copies the last samples, builds a mono clip from data at
                    // the capture rate and plays it.
                    if (this.loopWithoutRecord >= this.maxLoopWithoutRecord)
                    {
                        this.endTimeToTalking = 0;
                        this.record = false;
                        playing = true;
                        this.readyToRecord = false;
                        this.loopWithoutRecord = 0;
                        RecordSound();
						audioSource.clip = AudioClip.Create(string.Empty,data.Count,1,frequency,false);
						audioSource.clip.SetData(data.ToArray(),0);

                        if (this.startTalkingEvent != null)
                        {
                            this.startTalkingEvent();
                        }

						// Pitch is 0.8 when an ExtrasPanel exists and reports normal voice,
						// otherwise 1.3.
						ExtrasPanel extrasPanel = GameObject.FindObjectOfType<ExtrasPanel>();
						if (extrasPanel != null && extrasPanel.IsNormalVoice()) {
							this.audioSource.pitch = .8f;
						} else {
							this.audioSource.pitch = 1.3f;
						}
                        audioSource.Play();
						this.startedRecord = false;
                        Microphone.End(microphone);
                    }
                }              
            }
            else
            {
                // Speech detected while recording resets the silence counter.
                this.loopWithoutRecord = 0;
            }
        }
    }

    /// <summary>
    /// The events are private; listeners attach and detach only through the Register and UnRegister
    /// methods below.
    /// </summary>
    public delegate void VoiceRepeaterEvent();
    private event VoiceRepeaterEvent startListenEvent;
    private event VoiceRepeaterEvent startTalkingEvent;
    private event VoiceRepeaterEvent endTalkingEvent;

    public delegate void TalkEvent(float volume);
    private event TalkEvent talkingEvent;
    private event TalkEvent talkingLevelMuteEvent;

    public void RegisterStartListen(VoiceRepeaterEvent callback)
    {
        this.startListenEvent += callback;
    }
    public void RegisterStartTalking(VoiceRepeaterEvent callback)
    {
        this.startTalkingEvent += callback;
    }
    public void RegisterEndTalking(VoiceRepeaterEvent callback)
    {
        this.endTalkingEvent += callback;
    }

    public void RegisterTalking(TalkEvent callback)
    {
        this.talkingEvent += callback;
    }

    public void RegisterTalkingLevelMute(TalkEvent callback)
    {
        this.talkingLevelMuteEvent += callback;
    }

    public void UnRegisterStartListen(VoiceRepeaterEvent callback)
    {
        this.startListenEvent -= callback;
    }
    public void UnRegisterStartTalking(VoiceRepeaterEvent callback)
    {
        this.startTalkingEvent -= callback;
    }
    public void UnRegisterEndTalking(VoiceRepeaterEvent callback)
    {
        this.endTalkingEvent -= callback;
    }
    public void UnRegisterTalking(TalkEvent callback)
    {
        this.talkingEvent -= callback;
    }
    public void UnRegisterTalkingLevelMute(TalkEvent callback)
    {
        this.talkingLevelMuteEvent -= callback;
    }

}
