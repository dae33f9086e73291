// Stand-in for the Android Native plug-in's phone services: AndroidCamera (gallery and camera
// pickers reading the stand-in device's gallery folder and camera image), AndroidNotificationManager
// (the phone's list of pending local reminders) and AndroidAdMobController (its AdMob wrapper, kept as
// a count of interstitials asked for).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class AndroidImagePickResult
{
    public bool IsSucceeded { get; }
    public Texture2D Image { get; }

    public AndroidImagePickResult(Texture2D image)
    {
        Image = image;
        IsSucceeded = image != null;
    }
}

public class GallerySaveResult
{
    public bool IsSucceeded { get; }
    public string imagePath { get; }
}

public class AndroidCamera : MonoBehaviour
{
    public event Action<AndroidImagePickResult> OnImagePicked;
    public event Action<GallerySaveResult> OnImageSaved;

    static AndroidCamera instance;

    public static AndroidCamera Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("AndroidCamera");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<AndroidCamera>();
            }
            return instance;
        }
    }

    // The newest picture in the gallery folder, as the gallery lists it first.
    public void GetImageFromGallery()
    {
        string path = null;
        string folder = Device.GalleryFolder;
        if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
        {
            path = new DirectoryInfo(folder).GetFiles()
                .Where(f => f.Extension.ToLowerInvariant() is ".png" or ".jpg" or ".jpeg")
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => f.FullName)
                .FirstOrDefault();
        }
        Pick(path);
    }

    // The picture the phone's camera app takes.
    public void GetImageFromCamera()
    {
        Pick(Device.CameraImage);
    }

    void Pick(string path)
    {
        PlayerLoop.NextFrame(() =>
        {
            Texture2D tex = null;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                tex = new Texture2D(2, 2);
                if (!tex.LoadImage(File.ReadAllBytes(path)))
                    tex = null;
            }
            OnImagePicked?.Invoke(new AndroidImagePickResult(tex));
        });
    }
}

public class AndroidNotificationManager : MonoBehaviour
{
    public class LocalNotification
    {
        public int Id;
        public string Title;
        public string Message;
        public DateTime FireTime;
    }

    static AndroidNotificationManager instance;
    static int lastId;

    // The reminders the phone would show, in the order they were scheduled.
    public readonly List<LocalNotification> Pending = new List<LocalNotification>();

    public static AndroidNotificationManager Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("AndroidNotificationManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<AndroidNotificationManager>();
            }
            return instance;
        }
    }

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        int id = ++lastId;
        Pending.Add(new LocalNotification { Id = id, Title = title, Message = message, FireTime = DateTime.Now.AddSeconds(seconds) });
        return id;
    }

    public void CancelAllLocalNotifications()
    {
        Pending.Clear();
    }
}

public class AndroidAdMobController : MonoBehaviour
{
    static AndroidAdMobController instance;

    public int InterstitialsShown { get; private set; }

    public static AndroidAdMobController Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("AndroidAdMobController");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<AndroidAdMobController>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Only counts the call. No ad is loaded or put on screen here, unlike the plug-in's
    /// controller, which shows a full-screen ad.
    /// </summary>
    public void ShowInterstitialAd()
    {
        InterstitialsShown++;
    }
}
