/*
 * Lists the files directly inside a folder that match a search pattern, returning an empty array
 * when the folder does not exist.
 */
using System.IO;

public static class DirectoryFiles
{
    public static string[] GetAllFiles(string path)
    {
        return GetFilesMatching(path, "*");
    }

    public static string[] GetFilesMatching(string folder, string searchPattern)
    {
        if (Directory.Exists(folder) == false)
        {
            return new string[] { };
        }

        return Directory.GetFiles(folder, searchPattern);
    }
}
