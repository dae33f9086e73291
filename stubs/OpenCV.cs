// Stand-in for the OpenCV for Unity plug-in (namespace OpenCVForUnity): Mat and its helpers, Utils,
// Imgproc and CascadeClassifier, handing the image work on to Debian's OpenCV through the native
// shim libcvshim.so (stubs/opencv/cvshim.cpp). A Mat holds its pixels as bytes, top row first.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace OpenCVForUnity
{
    internal static class CvShim
    {
        const string Lib = "cvshim";

        [DllImport(Lib)] public static extern IntPtr cvshim_cascade_load(string path);
        [DllImport(Lib)] public static extern int cvshim_cascade_empty(IntPtr h);
        [DllImport(Lib)] public static extern int cvshim_cascade_detect(IntPtr h, byte[] img, int rows, int cols, int type, int step,
            double scaleFactor, int minNeighbors, int flags, int minW, int minH, int maxW, int maxH);
        [DllImport(Lib)] public static extern void cvshim_cascade_results(IntPtr h, int[] output);
        [DllImport(Lib)] public static extern void cvshim_cascade_release(IntPtr h);
        [DllImport(Lib)] public static extern int cvshim_cvtcolor(byte[] src, int rows, int cols, int srcType, int srcStep,
            byte[] dst, int dstType, int dstStep, int code);
        [DllImport(Lib)] public static extern void cvshim_equalize_hist(byte[] src, int rows, int cols, int srcStep,
            byte[] dst, int dstStep);
        [DllImport(Lib)] public static extern void cvshim_line(byte[] img, int rows, int cols, int type, int step,
            int x1, int y1, int x2, int y2, double[] color, int thickness);
        [DllImport(Lib)] public static extern void cvshim_circle(byte[] img, int rows, int cols, int type, int step,
            int x, int y, int radius, double[] color, int thickness);
        [DllImport(Lib)] public static extern IntPtr cvshim_landmarks_load(string path);
        [DllImport(Lib)] public static extern int cvshim_landmarks_fit(IntPtr h, byte[] gray, int rows, int cols, int step,
            int x, int y, int w, int height, float[] output, int maxPoints);
    }

    public static class CvType
    {
        public const int CV_8UC1 = 0;
        public const int CV_8UC3 = 16;
        public const int CV_8UC4 = 24;
        public const int CV_32SC4 = 28;
    }

    public class Mat : IDisposable
    {
        internal byte[] data = new byte[0];
        int _rows, _cols, _type;

        public Mat() { }

        public Mat(int rows, int cols, int type)
        {
            create(rows, cols, type);
        }

        public void create(int rows, int cols, int type)
        {
            if (rows == _rows && cols == _cols && type == _type)
                return;
            _rows = rows;
            _cols = cols;
            _type = type;
            // The new pixels are zero-filled, whereas OpenCV leaves a freshly allocated Mat
            // uninitialised.
            data = new byte[rows * cols * elemSize()];
        }

        public int rows() { return _rows; }
        public int cols() { return _cols; }
        public int width() { return _cols; }
        public int height() { return _rows; }
        public int type() { return _type; }
        public int channels() { return (_type >> 3) + 1; }

        /// <summary>
        /// Only depth 4 (32-bit signed) counts as four bytes per channel. Every other depth is
        /// taken as one byte, the 16-bit and floating-point ones included, unlike OpenCV, where
        /// those take two, four or eight bytes.
        /// </summary>
        int depthSize() { return (_type & 7) == 4 ? 4 : 1; }
        internal int elemSize() { return channels() * depthSize(); }
        internal int step() { return _cols * elemSize(); }

        public double[] get(int row, int col)
        {
            var v = new double[channels()];
            int i = row * step() + col * elemSize();
            for (int c = 0; c < v.Length; c++)
                v[c] = depthSize() == 4 ? BitConverter.ToInt32(data, i + 4 * c) : data[i + c];
            return v;
        }

        public string dump()
        {
            var sb = new StringBuilder("[");
            for (int r = 0; r < _rows; r++)
            {
                if (r > 0) sb.Append(";\n ");
                for (int c = 0; c < _cols; c++)
                {
                    var v = get(r, c);
                    for (int k = 0; k < v.Length; k++)
                    {
                        if (c > 0 || k > 0) sb.Append(", ");
                        sb.Append((int)v[k]);
                    }
                }
            }
            return sb.Append(']').ToString();
        }

        public void release()
        {
            _rows = _cols = 0;
            data = new byte[0];
        }

        public void Dispose()
        {
            release();
        }
    }

    public class MatOfRect : Mat
    {
        public void fromArray(params Rect[] a)
        {
            create(a.Length, 1, CvType.CV_32SC4);
            for (int i = 0; i < a.Length; i++)
            {
                BitConverter.TryWriteBytes(new Span<byte>(data, 16 * i, 4), a[i].x);
                BitConverter.TryWriteBytes(new Span<byte>(data, 16 * i + 4, 4), a[i].y);
                BitConverter.TryWriteBytes(new Span<byte>(data, 16 * i + 8, 4), a[i].width);
                BitConverter.TryWriteBytes(new Span<byte>(data, 16 * i + 12, 4), a[i].height);
            }
        }

        public Rect[] toArray()
        {
            var a = new Rect[rows()];
            for (int i = 0; i < a.Length; i++)
                a[i] = new Rect(BitConverter.ToInt32(data, 16 * i), BitConverter.ToInt32(data, 16 * i + 4),
                    BitConverter.ToInt32(data, 16 * i + 8), BitConverter.ToInt32(data, 16 * i + 12));
            return a;
        }
    }

    public class Point
    {
        public double x, y;

        public Point() { }

        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class Size
    {
        public double width, height;

        public Size() { }

        public Size(double width, double height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Rect
    {
        public int x, y, width, height;

        public Rect() { }

        public Rect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Point tl() { return new Point(x, y); }
        public Point br() { return new Point(x + width, y + height); }
    }

    public class Scalar
    {
        public double[] val = new double[4];

        public Scalar(double v0, double v1, double v2, double v3)
        {
            val = new[] { v0, v1, v2, v3 };
        }
    }

    public static class Utils
    {
        public static string getFilePath(string filepath)
        {
            var path = Path.Combine(Application.streamingAssetsPath, filepath);
            return File.Exists(path) ? path : "";
        }

        // Unity's texture rows run bottom up and the Mat's top down: Mat row r is texture row height-1-r.
        public static void texture2DToMat(Texture2D texture2D, Mat mat)
        {
            int w = texture2D.width, h = texture2D.height, ch = mat.channels();
            if (mat.cols() != w || mat.rows() != h || (mat.type() != CvType.CV_8UC3 && mat.type() != CvType.CV_8UC4))
                throw new ArgumentException("The Mat object has to be of the same size and an 8-bit RGB/RGBA type");
            Color[] pixels = texture2D.GetPixels();
            for (int r = 0; r < h; r++)
            {
                int src = (h - 1 - r) * w, dst = r * w * ch;
                for (int c = 0; c < w; c++, dst += ch)
                {
                    Color p = pixels[src + c];
                    mat.data[dst] = ToByte(p.r);
                    mat.data[dst + 1] = ToByte(p.g);
                    mat.data[dst + 2] = ToByte(p.b);
                    if (ch == 4) mat.data[dst + 3] = ToByte(p.a);
                }
            }
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        }
    }

    public static class Imgproc
    {
        public const int COLOR_RGB2GRAY = 7;
        public const int COLOR_RGBA2GRAY = 11;

        public static void cvtColor(Mat src, Mat dst, int code)
        {
            // Only the two grey conversions exist here, and any other code throws, unlike OpenCV,
            // which supports many colour conversions.
            if (code != COLOR_RGB2GRAY && code != COLOR_RGBA2GRAY)
                throw new ArgumentException("cvtColor: conversion code " + code + " is not in the stand-in");
            byte[] source = src.data;
            int rows = src.rows(), cols = src.cols(), type = src.type(), step = src.step();
            dst.create(rows, cols, CvType.CV_8UC1);
            CvShim.cvshim_cvtcolor(source, rows, cols, type, step, dst.data, dst.type(), dst.step(), code);
        }

        public static void equalizeHist(Mat src, Mat dst)
        {
            // The type of src is not checked here, unlike OpenCV, which throws unless src is a
            // one-channel 8-bit Mat.
            dst.create(src.rows(), src.cols(), CvType.CV_8UC1);
            CvShim.cvshim_equalize_hist(src.data, src.rows(), src.cols(), src.step(), dst.data, dst.step());
        }
    }

    public class CascadeClassifier : IDisposable
    {
        IntPtr handle;

        public CascadeClassifier(string filename)
        {
            handle = CvShim.cvshim_cascade_load(filename);
        }

        public bool empty()
        {
            return CvShim.cvshim_cascade_empty(handle) != 0;
        }

        public void detectMultiScale(Mat image, MatOfRect objects, double scaleFactor, int minNeighbors, int flags,
            Size minSize, Size maxSize)
        {
            int n = CvShim.cvshim_cascade_detect(handle, image.data, image.rows(), image.cols(), image.type(), image.step(),
                scaleFactor, minNeighbors, flags, (int)minSize.width, (int)minSize.height,
                (int)maxSize.width, (int)maxSize.height);
            var found = new int[4 * Math.Max(n, 0)];
            if (n > 0)
                CvShim.cvshim_cascade_results(handle, found);
            var rects = new Rect[found.Length / 4];
            for (int i = 0; i < rects.Length; i++)
                rects[i] = new Rect(found[4 * i], found[4 * i + 1], found[4 * i + 2], found[4 * i + 3]);
            objects.fromArray(rects);
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                CvShim.cvshim_cascade_release(handle);
            handle = IntPtr.Zero;
        }
    }
}
