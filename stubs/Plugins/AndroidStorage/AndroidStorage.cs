// Stand-in for AndroidStorage, the Android plug-in that reports the device storage in MB
// (StorageUtil calls it on Android only). Here it reads the drive that holds the current folder.
public static class AndroidStorage
{
    public static int TotalStorageMB()
    {
        return (int)(Drive().TotalSize / (1024 * 1024));
    }

    public static int AvailableStorageMB()
    {
        return (int)(Drive().AvailableFreeSpace / (1024 * 1024));
    }

    private static System.IO.DriveInfo Drive()
    {
        return new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Directory.GetCurrentDirectory()));
    }
}
