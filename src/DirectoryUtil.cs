/*
 * Deletes a directory tree after resetting its top-level files to normal attributes; a directory
 * that does not exist is silently ignored.
 */
using UnityEngine;
using System.IO;

public class DirectoryUtil : MonoBehaviour {
    public static void DeleteDirectory(string targetDir)
    {
        if (!Directory.Exists(targetDir))
        {
            return;
        }
        string[] files = Directory.GetFiles(targetDir);

        foreach (string file in files)
        {
            File.SetAttributes(file, FileAttributes.Normal);
        }

        Directory.Delete(targetDir, true);
    }
}
