// Stand-in for the FaceTracker plug-in of OpenCV for Unity (FaceTracker, FaceTrackerParams). Its own
// model (tracker_model.json) cannot be had, so the path is kept but unused, and the landmarks are
// fitted by Debian's dlib 68-point face landmark predictor
// (/usr/share/dlib/shape_predictor_68_face_landmarks.dat) through the native shim libcvshim.so.
using System;
using System.Collections.Generic;

namespace OpenCVForUnity
{
    public class FaceTrackerParams
    {
        public bool robust;
        public int itol;
        public double ftol;

        public FaceTrackerParams(bool robust = false, int itol = 20, double ftol = 1e-3)
        {
            this.robust = robust;
            this.itol = itol;
            this.ftol = ftol;
        }
    }

    public class FaceTracker
    {
        const string PredictorPath = "/usr/share/dlib/shape_predictor_68_face_landmarks.dat";
        static readonly Lazy<IntPtr> predictor = new Lazy<IntPtr>(() => CvShim.cvshim_landmarks_load(PredictorPath));

        // Lines drawn between the 68 points: jaw, brows, nose bridge, lower nose, eyes and lips.
        static readonly int[][] chains =
        {
            new[] { 0, 16, 0 }, new[] { 17, 21, 0 }, new[] { 22, 26, 0 }, new[] { 27, 30, 0 }, new[] { 31, 35, 0 },
            new[] { 36, 41, 1 }, new[] { 42, 47, 1 }, new[] { 48, 59, 1 }, new[] { 60, 67, 1 }
        };

        readonly string filepath;
        readonly List<Rect> rects = new List<Rect>();
        readonly List<Point[]> points = new List<Point[]>();

        public FaceTracker(string filepath)
        {
            this.filepath = filepath;
        }

        public void addPoints(MatOfRect rects)
        {
            this.rects.AddRange(rects.toArray());
        }

        public void reset()
        {
            rects.Clear();
            points.Clear();
        }

        public bool track(Mat im, FaceTrackerParams p)
        {
            points.Clear();
            if (rects.Count == 0 || predictor.Value == IntPtr.Zero)
                return false;
            Mat gray = im;
            if (im.channels() != 1)
            {
                gray = new Mat();
                Imgproc.cvtColor(im, gray, im.channels() == 4 ? Imgproc.COLOR_RGBA2GRAY : Imgproc.COLOR_RGB2GRAY);
            }
            var xy = new float[2 * 68];
            foreach (var r in rects)
            {
                int n = CvShim.cvshim_landmarks_fit(predictor.Value, gray.data, gray.rows(), gray.cols(), gray.step(),
                    r.x, r.y, r.width, r.height, xy, 68);
                var pts = new Point[Math.Min(n, 68)];
                for (int i = 0; i < pts.Length; i++)
                    pts[i] = new Point(xy[2 * i], xy[2 * i + 1]);
                points.Add(pts);
            }
            return points.Count > 0;
        }

        // Numbered as the plug-in's tracker model, which the game reads: 31 is the centre of the image-left
        // eye, 36 that of the image-right eye and 61 the middle of the mouth, taken from dlib's eye points
        // (36-41, 42-47) and inner lips (60-67); the points that the game does not read keep dlib's order.
        public List<Point[]> getPoints()
        {
            return points.ConvertAll(s =>
            {
                var p = (Point[])s.Clone();
                if (s.Length == 68)
                {
                    p[31] = Mean(s, 36, 42);
                    p[36] = Mean(s, 42, 48);
                    p[61] = Mean(s, 60, 68);
                }
                return p;
            });
        }

        static Point Mean(Point[] s, int from, int to)
        {
            double x = 0, y = 0;
            for (int i = from; i < to; i++) { x += s[i].x; y += s[i].y; }
            return new Point(x / (to - from), y / (to - from));
        }

        public void draw(Mat img, Scalar pts_color, Scalar con_color)
        {
            foreach (var pts in points)
            {
                if (pts.Length < 68)
                    continue;
                foreach (var c in chains)
                {
                    for (int i = c[0]; i < c[1]; i++)
                        Line(img, pts[i], pts[i + 1], con_color);
                    if (c[2] == 1)
                        Line(img, pts[c[1]], pts[c[0]], con_color);
                }
                foreach (var q in pts)
                    CvShim.cvshim_circle(img.data, img.rows(), img.cols(), img.type(), img.step(),
                        (int)q.x, (int)q.y, 1, pts_color.val, 2);
            }
        }

        static void Line(Mat img, Point a, Point b, Scalar color)
        {
            CvShim.cvshim_line(img.data, img.rows(), img.cols(), img.type(), img.step(),
                (int)a.x, (int)a.y, (int)b.x, (int)b.y, color.val, 1);
        }
    }
}
