// Stand-in for Unity's audio: AudioClip (sample data), AudioSource (play position advanced by the player loop,
// spectrum of the samples just played), AudioListener, AudioSettings, FFTWindow and the Microphone device, which
// records the WAV file that Device.MicrophoneWav names as game time passes, then silence.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[lengthSamples * channels] };
        }

        // Both copy with wrap-around at the end of the clip, as Unity does for looping (microphone) clips.
        public bool SetData(float[] data, int offsetSamples)
        {
            Wrap(data, offsetSamples, false);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Wrap(data, offsetSamples, true);
            return true;
        }

        private void Wrap(float[] buffer, int offsetSamples, bool read)
        {
            int total = this.data.Length;
            int at = (int)(((long)offsetSamples * channels % total + total) % total);
            int done = 0;
            while (done < buffer.Length)
            {
                int n = Math.Min(buffer.Length - done, total - at);
                if (read) Array.Copy(this.data, at, buffer, done, n);
                else Array.Copy(buffer, done, this.data, at, n);
                done += n;
                at = 0;
            }
        }

        internal float Sample(long frame, int channel)
        {
            return data[frame * channels + channel];
        }
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> sources = new List<AudioSource>();

        private AudioClip _clip;
        private double position;
        private bool playing;

        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        public AudioClip LastOneShot { get; private set; }
        public int OneShotCount { get; private set; }

        public AudioSource()
        {
            Register(this);
        }

        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                _clip = value;
                playing = false;
                position = 0;
            }
        }

        public bool isPlaying { get { return playing; } }

        public int timeSamples
        {
            get { return (int)position; }
            set { position = _clip == null ? 0 : Math.Clamp(value, 0, _clip.samples - 1); }
        }

        public void Play()
        {
            Register(this);
            if (_clip == null) return;
            if (playing) position = 0;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            position = 0;
        }

        /// <summary>
        /// Only records the clip and counts the call. Nothing is played, so a one-shot adds nothing
        /// to GetSpectrumData and volumeScale is ignored. In Unity the clip is heard through this
        /// source, scaled by volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            LastOneShot = clip;
            OneShotCount++;
        }

        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length;
            if (n < 64 || n > 8192 || (n & (n - 1)) != 0)
            {
                Debug.LogError("Length of the array must be power of 2 between 64 and 8192");
                return;
            }
            int size = n * 2;
            var re = new double[size];
            var im = new double[size];
            if (playing && _clip != null && channel >= 0 && channel < _clip.channels)
            {
                long end = (long)position;
                for (int i = 0; i < size; i++)
                {
                    long f = end - size + i;
                    if (f < 0 && loop) f = (f % _clip.samples + _clip.samples) % _clip.samples;
                    double v = f < 0 ? 0 : _clip.Sample(f, channel) * volume;
                    re[i] = v * Window(window, i, size);
                }
                Fft(re, im);
            }
            for (int k = 0; k < n; k++)
                samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / size);
        }

        private static double Window(FFTWindow window, int i, int size)
        {
            double x = 2 * Math.PI * i / (size - 1);
            switch (window)
            {
                case FFTWindow.Triangle: return 1 - Math.Abs(2.0 * i / (size - 1) - 1);
                case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(x);
                case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(x);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris:
                    return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                default: return 1;
            }
        }

        // In-place iterative radix-2 FFT; re.Length is a power of two.
        private static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = -2 * Math.PI / len, wr = Math.Cos(ang), wi = Math.Sin(ang);
                int half = len / 2;
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1, ci = 0;
                    for (int k = 0; k < half; k++)
                    {
                        int a = i + k, b = a + half;
                        double tr = re[b] * cr - im[b] * ci, ti = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                        double t = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = t;
                    }
                }
            }
        }

        private static void Register(AudioSource s)
        {
            if (!sources.Contains(s)) sources.Add(s);
            PlayerLoop.Frame -= Advance;
            PlayerLoop.Frame += Advance;
        }

        private static void Advance(float deltaTime)
        {
            sources.RemoveAll(s => s == null);
            foreach (var s in sources.ToArray())
            {
                if (!s.playing || !s.enabled || !s.gameObject.activeInHierarchy) continue;
                if (s._clip == null) { s.playing = false; continue; }
                s.position += deltaTime * s._clip.frequency * s.pitch;
                if (s.position >= s._clip.samples)
                {
                    if (s.loop) s.position %= s._clip.samples;
                    else s.Stop();
                }
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public sealed class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 44100;
    }

    public sealed class Microphone
    {
        private const string DeviceName = "Stand-in microphone";

        private static AudioClip clip;
        private static bool recording;
        private static bool looping;
        private static double elapsed;
        private static long written;
        private static float[] source;

        public static string[] devices { get { return new[] { DeviceName }; } }

        // 0 and 0: the device takes any rate, as Unity reports for such devices.
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!Known(deviceName))
            {
                Debug.LogError("Starting Microphone failed. Unknown device: " + deviceName);
                return null;
            }
            clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            source = Decode(Device.MicrophoneWav, frequency);
            looping = loop;
            elapsed = 0;
            written = 0;
            recording = true;
            PlayerLoop.Frame -= Advance;
            PlayerLoop.Frame += Advance;
            return clip;
        }

        public static void End(string deviceName)
        {
            if (Known(deviceName)) recording = false;
        }

        public static int GetPosition(string deviceName)
        {
            if (!Known(deviceName) || !recording) return 0;
            return (int)(written % clip.samples);
        }

        private static bool Known(string deviceName)
        {
            return string.IsNullOrEmpty(deviceName) || deviceName == DeviceName;
        }

        private static void Advance(float deltaTime)
        {
            if (!recording) return;
            elapsed += deltaTime;
            long target = (long)(elapsed * clip.frequency);
            if (!looping) target = Math.Min(target, clip.samples);
            var chunk = new float[Math.Min(target - written, clip.samples)];
            for (int i = 0; i < chunk.Length; i++)
            {
                long at = target - chunk.Length + i;
                chunk[i] = source != null && at < source.Length ? source[at] : 0f;
            }
            if (chunk.Length > 0) clip.SetData(chunk, (int)((target - chunk.Length) % clip.samples));
            written = target;
            if (!looping && written >= clip.samples) recording = false;
        }

        // Reads a RIFF WAV (PCM 8/16/24/32-bit or IEEE float), mixes it down to mono and resamples it linearly.
        private static float[] Decode(string path, int frequency)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            byte[] b = File.ReadAllBytes(path);
            if (b.Length < 12 || BitConverter.ToUInt32(b, 0) != 0x46464952 || BitConverter.ToUInt32(b, 8) != 0x45564157)
            {
                Debug.LogError("Microphone stand-in: not a WAV file: " + path);
                return null;
            }
            int format = 1, channels = 1, rate = 44100, bits = 16, dataAt = -1, dataLen = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                uint id = BitConverter.ToUInt32(b, p);
                int len = (int)Math.Min(BitConverter.ToUInt32(b, p + 4), (uint)(b.Length - p - 8));
                if (id == 0x20746d66)
                {
                    format = BitConverter.ToUInt16(b, p + 8);
                    channels = BitConverter.ToUInt16(b, p + 10);
                    rate = BitConverter.ToInt32(b, p + 12);
                    bits = BitConverter.ToUInt16(b, p + 22);
                    if (format == 0xFFFE && len >= 26) format = BitConverter.ToUInt16(b, p + 32);
                }
                else if (id == 0x61746164)
                {
                    dataAt = p + 8;
                    dataLen = len;
                    break;
                }
                p += 8 + len + (len & 1);
            }
            int width = bits / 8;
            if (dataAt < 0 || channels < 1 || width < 1) return null;
            int frames = dataLen / (width * channels);
            var mono = new float[frames];
            for (int f = 0; f < frames; f++)
            {
                double sum = 0;
                for (int c = 0; c < channels; c++)
                {
                    int o = dataAt + (f * channels + c) * width;
                    if (format == 3) sum += width == 8 ? BitConverter.ToDouble(b, o) : BitConverter.ToSingle(b, o);
                    else if (width == 1) sum += (b[o] - 128) / 128.0;
                    else if (width == 2) sum += BitConverter.ToInt16(b, o) / 32768.0;
                    else if (width == 3) sum += ((b[o] << 8 | b[o + 1] << 16 | b[o + 2] << 24) >> 8) / 8388608.0;
                    else sum += BitConverter.ToInt32(b, o) / 2147483648.0;
                }
                mono[f] = (float)(sum / channels);
            }
            if (rate == frequency || frames == 0) return mono;
            var outp = new float[(int)((long)frames * frequency / rate)];
            for (int i = 0; i < outp.Length; i++)
            {
                double x = (double)i * rate / frequency;
                int i0 = (int)x;
                int i1 = Math.Min(i0 + 1, frames - 1);
                double t = x - i0;
                outp[i] = (float)(mono[i0] * (1 - t) + mono[i1] * t);
            }
            return outp;
        }
    }
}
