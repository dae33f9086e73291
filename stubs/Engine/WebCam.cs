// Stand-in for Unity's WebCamTexture and WebCamDevice: the phone's two cameras (back and front), whose frames are
// the camera image that Device.CameraImage names, or a blank 640x480 frame when there is none.
using System;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    public class WebCamTexture : Texture
    {
        // The angle the camera reports (Unity gives 90 or 270 on phones held upright); set by the host.
        public static int RotationAngle = 0;

        private static readonly WebCamDevice[] cameras =
        {
            new WebCamDevice { name = "Camera 0", isFrontFacing = false },
            new WebCamDevice { name = "Camera 1", isFrontFacing = true },
        };

        private Texture2D frame;

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }

        public static WebCamDevice[] devices { get { return (WebCamDevice[])cameras.Clone(); } }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            SetSize(16, 16);
        }

        public int videoRotationAngle { get { return RotationAngle; } }

        public void Play()
        {
            if (!string.IsNullOrEmpty(deviceName) && Array.FindIndex(cameras, c => c.name == deviceName) < 0)
            {
                Debug.LogError("Cannot start webcam: there is no device named " + deviceName);
                return;
            }
            if (frame == null)
            {
                string path = Device.CameraImage;
                var t = new Texture2D(2, 2);
                if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path) || !t.LoadImage(System.IO.File.ReadAllBytes(path)))
                {
                    t = new Texture2D(640, 480);
                    var black = new Color32[640 * 480];
                    for (int i = 0; i < black.Length; i++) black[i] = new Color32(0, 0, 0, 255);
                    t.SetPixels32(black);
                }
                frame = t;
                SetSize(t.width, t.height);
            }
        }

        public void Stop() { }

        // The current frame, row 0 at the bottom.
        public Color32[] GetPixels32()
        {
            return frame != null ? frame.GetPixels32() : new Color32[width * height];
        }

        internal override Color[] PixelData => frame?.PixelData;

        private void SetSize(int w, int h)
        {
            width = w;
            height = h;
        }
    }
}
