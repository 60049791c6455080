// Stand-in for the Google Play expansion-file (OBB) downloader plug-in (GooglePlayDownloader, global namespace).
// This machine counts as Android only when ExpansionFolder (env UNITY_OBB_FOLDER) names a folder. That folder, made
// absolute, then holds the expansion files main.obb and patch.obb (a path is given only for a file that exists), and
// FetchOBB writes the main file there (empty) when it is missing.
using System;
using System.IO;
using UnityEngine;

public class GooglePlayDownloader
{
    public static string ExpansionFolder { get; set; } = Environment.GetEnvironmentVariable("UNITY_OBB_FOLDER");

    public static bool RunningOnAndroid()
    {
        return !string.IsNullOrEmpty(ExpansionFolder);
    }

    public static string GetExpansionFilePath()
    {
        return Path.GetFullPath(ExpansionFolder);
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return Existing(expansionFilePath, "main.obb");
    }

    public static string GetPatchOBBPath(string expansionFilePath)
    {
        return Existing(expansionFilePath, "patch.obb");
    }

    public static void FetchOBB()
    {
        string path = Path.Combine(ExpansionFolder, "main.obb");
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(ExpansionFolder);
            File.WriteAllBytes(path, new byte[0]);
        }
        Debug.Log("[obb] fetched " + path);
    }

    private static string Existing(string folder, string fileName)
    {
        if (folder == null)
        {
            return null;
        }
        string path = Path.Combine(folder, fileName);
        return File.Exists(path) ? path : null;
    }
}
