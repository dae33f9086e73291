// Stand-in for the Everyplay screen recorder: recording is a state; stopping writes the recording as
// an empty screen.mp4 in <temporaryCachePath>/sessions/<n>/ (where the recorder keeps its sessions,
// n counting from 1), then raises RecordingStopped. Metadata, frame rate, low-memory mode and the
// sharing dialog are kept as state.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Everyplay
{
    public delegate void RecordingStartedDelegate();
    public delegate void RecordingStoppedDelegate();

    public static event RecordingStartedDelegate RecordingStarted;
    public static event RecordingStoppedDelegate RecordingStopped;

    static bool recording;
    static int sessionCount;

    public static readonly Dictionary<string, object> Metadata = new Dictionary<string, object>();
    public static bool LowMemoryDevice { get; private set; }
    public static int TargetFPS { get; private set; }
    public static int SharingModalShown { get; private set; }
    // The file of the last finished recording, or null.
    public static string LastRecordingPath { get; private set; }

    public static bool IsSupported()
    {
        return true;
    }

    public static bool IsRecordingSupported()
    {
        return true;
    }

    public static bool IsRecording()
    {
        return recording;
    }

    public static void StartRecording()
    {
        if (recording)
            return;
        recording = true;
        RecordingStarted?.Invoke();
    }

    public static void StopRecording()
    {
        if (!recording)
            return;
        recording = false;
        sessionCount++;
        string dir = Path.Combine(Application.temporaryCachePath, "sessions", sessionCount.ToString());
        Directory.CreateDirectory(dir);
        LastRecordingPath = Path.Combine(dir, "screen.mp4");
        File.WriteAllBytes(LastRecordingPath, new byte[0]);
        RecordingStopped?.Invoke();
    }

    public static void SetMetadata(string key, object val)
    {
        Metadata[key] = val;
    }

    public static void SetLowMemoryDevice(bool state)
    {
        LowMemoryDevice = state;
    }

    public static void SetTargetFPS(int fps)
    {
        TargetFPS = fps;
    }

    public static void ShowSharingModal()
    {
        SharingModalShown++;
    }
}
