/*
 * Drives the "Final" scene with scripted time steps, mouse input and a generated microphone WAV,
 * then asserts on audio sources, animator logs, transforms and colours. Mic writes the recording
 * that the voice tests install before loading the scene. Loud then measures how much of that sound
 * survived into the captured clip. Each test reloads the scene, so singletons such as
 * VoiceRepeater.Instance are read only after LoadScene.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TalkingHeadTests : GameTest
{
    static MainPlayController Mpc => Object.FindObjectOfType<MainPlayController>();

    static void Mic(int loud)
    {
        var path = Path.Combine(Device.StorageRoot, "mic.wav");
        using var w = new BinaryWriter(File.Create(path));
        // Standard 44-byte PCM header: the RIFF size is 36 plus the data size, and the data holds
        // loud*2 samples of two bytes each, so loud*4 bytes.
        w.Write("RIFF"u8); w.Write(36 + loud * 4); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        // Mono, 16-bit, 44100 Hz, so the byte rate is 88200 and the block align is 2.
        w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(loud * 4);
        // The first loud samples are a square wave at ±26214 (about 0.8 of full scale) that flips
        // every 220 samples, and the rest is silence; loud 13230 gives 0.3 s of sound then 0.3 s
        // of quiet.
        for (int i = 0; i < loud * 2; i++) w.Write((short)(i >= loud ? 0 : i / 220 % 2 == 0 ? 26214 : -26214));
        Device.MicrophoneWav = path;
    }

    /// <summary>
    /// Counts samples beyond ±0.5, which only the square-wave part can reach because the silence is
    /// zero.
    /// </summary>
    static int Loud(AudioClip c) { var d = new float[c.samples]; c.GetData(d, 0); return d.Count(x => x > 0.5f || x < -0.5f); }

    [Fact]
    public void VoiceIsRecordedUntilSilenceAndPlayedBackWithTheMouthMoving()
    {
        Mic(13230);
        LoadScene("Final");
        var vr = VoiceRepeater.Instance; var vms = VoiceMouthSync.Instance; var src = vr.audioSource;
        float t0 = Time.time;
        // Recording must start within 4 s but, by the next check, not before 2 s have passed.
        Assert.True(Host.RunUntil(() => vr.record, 4));
        Assert.True(Time.time - t0 > 2f);
        Assert.Equal(Color.red, vms.statusSpot.color);
        t0 = Time.time;
        Assert.True(Host.RunUntil(() => src.isPlaying, 3));
        // Playback must begin between 1.2 and 1.35 s after recording began.
        Assert.InRange(Time.time - t0, 1.2f, 1.35f);
        // Five fewer than the 13230 loud samples written must remain in the played clip.
        Assert.Equal(13230 - 5, Loud(src.clip));
        Assert.Equal(1.3f, src.pitch);
        Assert.Equal(Color.green, vms.statusSpot.color);
        Assert.Equal("CloseMouth", Mpc.animator.Played.Last());
        Run(0.1f);
        // After 0.1 s of playback the jaw and top lip must have moved to these positions.
        Assert.Equal(-0.25f, vms.jaw.position.y, 3);
        Assert.Equal(1 / 12f, vms.topLip.position.y, 3);
        Assert.True(Host.RunUntil(() => !src.isPlaying, 2));
        Run(0.1f);
        Assert.Equal(Color.white, vms.statusSpot.color);
        Assert.Equal("song_anim0", Mpc.animator.Played.Last());
        // With output at 48000 Hz, the new clip keeps that rate and its length equals samples
        // divided by frequency.
        AudioSettings.outputSampleRate = 48000;
        vr.StartTalking(48000, Microphone.devices[0]);
        Assert.True(Host.RunUntil(() => src.isPlaying, 6));
        Assert.Equal(48000, src.clip.frequency);
        Assert.Equal(src.clip.samples / 48000f, src.clip.length, 3);
    }

    [Fact]
    public void NormalVoiceRepeatsSlowerAfterTheEarsAreFixedAndIdleListeningEnds()
    {
        Mic(13230);
        LoadScene("Final");
        var vr = VoiceRepeater.Instance; var ep = ExtrasPanel.Instance; var mpc = Mpc;
        // 37 lols pays exactly for the normal-voice toggle, which the balance of 0 then confirms.
        ShopManager.Instance.ModLols(37);
        ep.NormalVoiceToggle.isOn = true;
        ep.NormalVoiceClick();
        Assert.Equal(0, ShopManager.Instance.lols);
        Fight.Instance.ProcessAfterEarsFixing();
        Assert.True(Host.RunUntil(() => vr.audioSource.isPlaying, 6));
        Assert.Equal(0.8f, vr.audioSource.pitch);
        ep.Slider1.value = 1.7f;
        ep.SliderValueChanged();
        Assert.Equal(1.7f, vr.audioSource.pitch);
        // 25 s of sound followed by 25 s of silence.
        Mic(44100 * 25);
        vr.maxTimeTalking = 40;
        Assert.True(Host.RunUntil(() => vr.record, 8));
        mpc.actionsBlocker.SetActive(false);
        // The actions blocker must still be off after 18.5 s and be back on by 19.5 s.
        Run(18.5f);
        Assert.False(mpc.actionsBlocker.activeSelf);
        Run(1f);
        Assert.True(mpc.actionsBlocker.activeSelf);
    }

    [Fact]
    public void PlayerDragsEarsLoopsAnimationsAndPausesVoiceForYawnAndWhat()
    {
        LoadScene("Final");
        var mpc = Mpc; var vms = mpc.vms; var oneShot = Camera.main.GetComponent<AudioSource>();
        Run(1f);
        // A 200-pixel horizontal drag at this height must leave the left ear at x -1.25.
        Input.mousePosition = new Vector3(140, 1040, 0);
        Input.SetMouseButton(0, true);
        Run(0.1f);
        Input.mousePosition = new Vector3(340, 1040, 0);
        Run(0.1f);
        Input.SetMouseButton(0, false);
        Assert.Equal(-1.25f, mpc.leftEarGameObject.transform.position.x, 2);
        Fight.Instance.ProcessAfterEarsFixing();
        Run(1.1f);
        mpc.Yawn();
        Assert.Same(mpc.audioClips[9], oneShot.LastOneShot);
        // Mouth sync must be off 2.8 s after the yawn and back on 0.3 s later.
        Run(2.8f);
        Assert.False(vms.enabled);
        Run(0.3f);
        Assert.True(vms.enabled);
        mpc.What();
        Assert.Same(mpc.audioClips[10], oneShot.LastOneShot);
        Run(0.9f);
        Assert.False(vms.enabled);
        Run(0.2f);
        Assert.True(vms.enabled);
        mpc.YawnStart();
        Run(0.5f);
        Assert.Equal(0f, mpc.animator.GetLayerWeight(1));
        Run(3f);
        // The layer-1 weight stays at 0 for the first 0.5 s and must reach 0.8 by 3.5 s.
        Assert.Equal(0.8f, mpc.animator.GetLayerWeight(1), 3);
        mpc.vRepeater.record = true;
        mpc.What();
        mpc.YawnStart();
        mpc.vRepeater.record = false;
        // While record is set, What and YawnStart play no sound, so the count stays at the earlier
        // two.
        Assert.Equal(2, oneShot.OneShotCount);
        Run(0.1f);
        Assert.True(vms.enabled);
        Assert.Equal(0.8f, mpc.animator.GetLayerWeight(1), 3);
        mpc.SoundEnabled = true;
        mpc.PlaySelectedMusicAndAnimationWithIdx(3);
        Assert.Equal("song_anim3", mpc.animator.States[1]);
        Assert.True(mpc.audioSrc.isPlaying && mpc.audioSrc.clip == mpc.audioClips[3]);
        Run(1.1f);
        // After 1.1 s the song animation must have played twice.
        Assert.Equal(2, mpc.animator.Played.Count(n => n == "song_anim3"));
        Assert.Equal(3, PlayerPrefs.GetInt("selected_music_idx"));
        // Indices out of range must resolve to the first or last mask, 0 or 15.
        mpc.UpdateMask(99);
        Assert.Same(mpc.Masks[15], mpc.FullMask.GetComponent<MeshRenderer>().material.mainTexture);
        mpc.UpdateMask(-3);
        Assert.Same(mpc.Masks[0], mpc.FullMask.GetComponent<MeshRenderer>().material.mainTexture);
    }

    [Fact]
    public void TappedFacePartsAreReplayedInOrderOnTheirLayers()
    {
        LoadScene("Final");
        var mc = Object.FindObjectOfType<MainController>(); var an = mc.face_animator;
        mc.StartRecord();
        Assert.True(mc.triggers.activeSelf);
        Run(0.2f);
        mc.RecordLeftEyeAnim(); mc.RecordLipsAnim(); mc.RecordRigthEarAnim();
        Run(0.3f);
        mc.RecordJawsAnim();
        Assert.True(Host.RunUntil(() => mc.btn_play.activeSelf, 1));
        Assert.False(mc.triggers.activeSelf);
        an.Played.Clear(); an.States.Clear();
        mc.PlayRecord();
        Run(0.25f);
        // The three parts tapped together at 0.2 s must replay together in tap order.
        Assert.Equal(new[] { "Eyes", "Mouth", "Ears" }, an.Played);
        Assert.Equal(new[] { null, "Eyes", "Ears" }, an.States);
        Run(0.3f);
        // The jaw, tapped 0.3 s after the others, must replay on layer 0 with the same delay.
        Assert.Equal("Jaw", an.States[0]);
        Assert.True(Host.RunUntil(() => mc.btn_play.activeSelf, 0.6f));
    }
}
