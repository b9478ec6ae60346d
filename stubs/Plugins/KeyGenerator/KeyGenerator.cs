// Stand-in for KeyGenerator, the native plug-in that turns a master or asset-bundle version into
// the access key the download URLs carry (PathManager, Versions). Its algorithm is not known and
// is not recreated: here the key is the version written as 8 hex digits, so each version still
// gets its own folder on the asset server.
public class KeyGenerator
{
    public string GetAccessKey(uint version)
    {
        return version.ToString("x8");
    }
}
