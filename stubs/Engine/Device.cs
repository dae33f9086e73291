// Stand-in for the phone itself: the one place for the device's settings (storage, screen, memory, language,
// Android SDK level, chipset, gallery, camera image, microphone WAV, streaming assets, web host, network).
// Each is read from an environment variable and can be set by the host; the defaults let everything run.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Device
    {
        static string storageRoot;
        static string galleryFolder;
        static string resourcesFolder;
        static bool resourcesSearched;

        static Device() { LoadDefaults(); }

        // The phone's external storage ("/sdcard"); created on demand.
        public static string StorageRoot
        {
            get { Directory.CreateDirectory(storageRoot); return storageRoot; }
            set => storageRoot = value;
        }

        public static string PackageId { get; set; }
        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }
        public static int SystemMemoryMB { get; set; }
        public static SystemLanguage Language { get; set; }
        public static int SdkLevel { get; set; }
        public static string Chipset { get; set; }

        // The camera pictures folder; StorageRoot/DCIM/Camera unless set. Created on demand.
        public static string GalleryFolder
        {
            get
            {
                string folder = galleryFolder ?? Path.Combine(StorageRoot, "DCIM", "Camera");
                Directory.CreateDirectory(folder);
                return folder;
            }
            set => galleryFolder = value;
        }

        // Image file the phone's camera "sees" (WebCamTexture, AndroidCamera); null for none.
        public static string CameraImage { get; set; }

        // WAV file the microphone "hears"; null for silence.
        public static string MicrophoneWav { get; set; }

        public static string StreamingAssetsPath { get; set; }

        // Base URL ("http://127.0.0.1:PORT") that receives requests for hosts ending in ".example"; null for none.
        public static string WebHost { get; set; }

        public static bool InternetReachable { get; set; }

        // The project's Resources folder (src/Resources), found by walking up from the application folder.
        public static string ResourcesFolder
        {
            get
            {
                if (resourcesFolder == null && !resourcesSearched)
                {
                    resourcesSearched = true;
                    resourcesFolder = FindResourcesFolder();
                }
                return resourcesFolder;
            }
            set { resourcesFolder = value; resourcesSearched = true; }
        }

        // Restores every setting from the environment (or its default) and clears what the platform
        // stand-ins recorded: input, PlayerPrefs in memory, Quit/OpenURL, GUI labels, log lines, keyboard,
        // movie, quality level and Android bridge calls.
        public static void Reset()
        {
            LoadDefaults();
            Input.Reset();
            PlayerPrefs.Reset();
            Application.Reset();
            QualitySettings.Reset();
            Screen.Reset();
            GUI.Reset();
            Debug.Reset();
            Handheld.Reset();
            TouchScreenKeyboard.Reset();
            AndroidJavaObject.Reset();
        }

        static void LoadDefaults()
        {
            storageRoot = Env("UNITY_STORAGE_ROOT") ?? Path.Combine(Path.GetTempPath(), "unity-device");
            galleryFolder = Env("UNITY_GALLERY_FOLDER");
            PackageId = Env("UNITY_PACKAGE_ID") ?? "com.example.game";
            ScreenWidth = EnvInt("UNITY_SCREEN_WIDTH", 1080);
            ScreenHeight = EnvInt("UNITY_SCREEN_HEIGHT", 1920);
            SystemMemoryMB = EnvInt("UNITY_MEMORY_MB", 2048);
            Language = Enum.TryParse(Env("UNITY_LANGUAGE"), true, out SystemLanguage lang) ? lang : SystemLanguage.English;
            SdkLevel = EnvInt("UNITY_SDK_LEVEL", 21);
            Chipset = Env("UNITY_CHIPSET") ?? "exynos";
            CameraImage = Env("UNITY_CAMERA_IMAGE");
            MicrophoneWav = Env("UNITY_MIC_WAV");
            StreamingAssetsPath = Env("UNITY_STREAMING_ASSETS") ?? "/usr/share/opencv4/haarcascades";
            WebHost = Env("UNITY_WEB_HOST");
            string net = Env("UNITY_INTERNET");
            InternetReachable = net == null || !(net == "0" || net.Equals("false", StringComparison.OrdinalIgnoreCase));
            resourcesFolder = Env("UNITY_RESOURCES");
            resourcesSearched = resourcesFolder != null;
        }

        static string Env(string name)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        static int EnvInt(string name, int fallback) => int.TryParse(Env(name), out int v) ? v : fallback;

        static string FindResourcesFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "src", "Resources");
                if (Directory.Exists(candidate)) return candidate;
            }
            return null;
        }
    }
}
