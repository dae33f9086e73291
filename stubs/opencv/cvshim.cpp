// Stand-in native side of the OpenCV for Unity and FaceTracker plug-ins: a few C functions over
// Debian's OpenCV (CascadeClassifier, cvtColor, equalizeHist, line, circle) and dlib's 68-point
// face landmark predictor, called from stubs/OpenCV.cs and stubs/FaceTracker.cs.
// Images are 8-bit buffers, top row first, with the given row step in bytes.
#include <opencv2/imgproc.hpp>
#include <opencv2/objdetect.hpp>
#include <dlib/image_processing.h>
#include <vector>

struct Cascade
{
    cv::CascadeClassifier classifier;
    std::vector<cv::Rect> found;
};

extern "C" {

void* cvshim_cascade_load(const char* path)
{
    Cascade* c = new Cascade();
    try { c->classifier.load(path); } catch (const cv::Exception&) { }
    return c;
}

int cvshim_cascade_empty(void* h)
{
    return static_cast<Cascade*>(h)->classifier.empty() ? 1 : 0;
}

// Runs the detection; returns the number of rectangles found (-1 on an OpenCV error).
// They are fetched with cvshim_cascade_results as x, y, width, height quadruples. OpenCV runs
// single-threaded here: with threads, the order of the grouped rectangles changes from run to run.
int cvshim_cascade_detect(void* h, const unsigned char* img, int rows, int cols, int type, int step,
    double scaleFactor, int minNeighbors, int flags, int minW, int minH, int maxW, int maxH)
{
    Cascade* c = static_cast<Cascade*>(h);
    c->found.clear();
    cv::setNumThreads(1);
    try
    {
        cv::Mat m(rows, cols, type, const_cast<unsigned char*>(img), step);
        c->classifier.detectMultiScale(m, c->found, scaleFactor, minNeighbors, flags,
            cv::Size(minW, minH), cv::Size(maxW, maxH));
    }
    catch (const cv::Exception&) { return -1; }
    return (int)c->found.size();
}

void cvshim_cascade_results(void* h, int* out)
{
    Cascade* c = static_cast<Cascade*>(h);
    for (size_t i = 0; i < c->found.size(); i++)
    {
        out[4 * i] = c->found[i].x;
        out[4 * i + 1] = c->found[i].y;
        out[4 * i + 2] = c->found[i].width;
        out[4 * i + 3] = c->found[i].height;
    }
}

void cvshim_cascade_release(void* h)
{
    delete static_cast<Cascade*>(h);
}

// cv::cvtColor between buffers of the given OpenCV types; returns 0, or -1 on an OpenCV error.
int cvshim_cvtcolor(const unsigned char* src, int rows, int cols, int srcType, int srcStep,
    unsigned char* dst, int dstType, int dstStep, int code)
{
    try
    {
        cv::Mat s(rows, cols, srcType, const_cast<unsigned char*>(src), srcStep);
        cv::Mat d(rows, cols, dstType, dst, dstStep);
        cv::cvtColor(s, d, code);
        if (d.data != dst) return -1;
    }
    catch (const cv::Exception&) { return -1; }
    return 0;
}

void cvshim_equalize_hist(const unsigned char* src, int rows, int cols, int srcStep,
    unsigned char* dst, int dstStep)
{
    cv::Mat s(rows, cols, CV_8UC1, const_cast<unsigned char*>(src), srcStep);
    cv::Mat d(rows, cols, CV_8UC1, dst, dstStep);
    cv::equalizeHist(s, d);
}

void cvshim_line(unsigned char* img, int rows, int cols, int type, int step,
    int x1, int y1, int x2, int y2, const double* color, int thickness)
{
    cv::Mat m(rows, cols, type, img, step);
    cv::line(m, cv::Point(x1, y1), cv::Point(x2, y2),
        cv::Scalar(color[0], color[1], color[2], color[3]), thickness);
}

void cvshim_circle(unsigned char* img, int rows, int cols, int type, int step,
    int x, int y, int radius, const double* color, int thickness)
{
    cv::Mat m(rows, cols, type, img, step);
    cv::circle(m, cv::Point(x, y), radius, cv::Scalar(color[0], color[1], color[2], color[3]), thickness);
}

// dlib's shape predictor from a .dat file, or null when it cannot be read.
void* cvshim_landmarks_load(const char* path)
{
    dlib::shape_predictor* p = new dlib::shape_predictor();
    try { dlib::deserialize(path) >> *p; }
    catch (const std::exception&) { delete p; return nullptr; }
    return p;
}

// Fits the landmarks inside the rectangle (x, y, w, h) of a gray image; writes x, y pairs to
// out (room for maxPoints) and returns the number of points.
int cvshim_landmarks_fit(void* h, const unsigned char* gray, int rows, int cols, int step,
    int x, int y, int w, int hgt, float* out, int maxPoints)
{
    dlib::array2d<unsigned char> img(rows, cols);
    for (int r = 0; r < rows; r++)
        std::copy(gray + (size_t)r * step, gray + (size_t)r * step + cols, &img[r][0]);
    dlib::rectangle box(x, y, x + w - 1, y + hgt - 1);
    dlib::full_object_detection shape = (*static_cast<dlib::shape_predictor*>(h))(img, box);
    int n = (int)shape.num_parts();
    for (int i = 0; i < n && i < maxPoints; i++)
    {
        out[2 * i] = (float)shape.part(i).x();
        out[2 * i + 1] = (float)shape.part(i).y();
    }
    return n;
}

void cvshim_landmarks_release(void* h)
{
    delete static_cast<dlib::shape_predictor*>(h);
}

}
