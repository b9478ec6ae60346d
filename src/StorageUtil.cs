/*
 * Reports total and free device storage in megabytes, asking AndroidStorage on Android and
 * returning -1 on every other platform.
 */
using UnityEngine;

public class StorageUtil
{
    /// <summary>
    /// Since this is returned on every non-Android platform, -1 means the value was not measured,
    /// not that the storage is full.
    /// </summary>
    const int ExceptionStorageSize = -1;

    //-------------------------------
    public static int GetTotalStorageMB()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return AndroidStorage.TotalStorageMB();

            default:
                break;
        }

        return ExceptionStorageSize;
    }

    //-------------------------------
    public static int GetAvailableStorageMB()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return AndroidStorage.AvailableStorageMB();

            default:
                break;
        }

        return ExceptionStorageSize;
    }
}
