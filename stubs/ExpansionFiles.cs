// Stand-in for the Google Play expansion-file plug-in (GooglePlayDownloader): the expansion folder
// is <storage root>/Android/obb/<package id> on the stand-in device; the main and patch OBBs are
// whatever main.*.obb / patch.*.obb files are there. FetchOBB starts no download (none can run here);
// the request is only counted.
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static int FetchRequests { get; private set; }

    public static bool RunningOnAndroid()
    {
        return true;
    }

    public static string GetExpansionFilePath()
    {
        return Device.StorageRoot + "/Android/obb/" + Device.PackageId;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return FindObb(expansionFilePath, "main.");
    }

    public static string GetPatchOBBPath(string expansionFilePath)
    {
        return FindObb(expansionFilePath, "patch.");
    }

    public static void FetchOBB()
    {
        FetchRequests++;
    }

    static string FindObb(string folder, string prefix)
    {
        if (folder == null || !Directory.Exists(folder))
            return null;
        return Directory.GetFiles(folder, prefix + "*.obb")
            .OrderBy(f => f, System.StringComparer.Ordinal)
            .Select(f => folder + "/" + Path.GetFileName(f))
            .FirstOrDefault();
    }
}
