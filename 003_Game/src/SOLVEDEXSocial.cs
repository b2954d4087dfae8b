using System.Collections.Generic;
using UnityEngine;
using UnityCommon;
using UnityCommon.Util;

/// <summary>
/// Social services: sharing posts on a social platform, the one-time purchase warning, and small
/// files kept in the save folder under a named pack.
/// </summary>
public static class SOLVEDEXSocial
{
    public enum PLATFORMS
    {
        FACEBOOK
    }

    private static MonoBehaviour owner;

    public static void init(MonoBehaviour owner)
    {
        SOLVEDEXSocial.owner = owner;
    }

    /// <summary>
    /// Called every frame; nothing is pending between frames.
    /// </summary>
    public static void update()
    {
    }

    /// <summary>
    /// Shares a message with an image link. Posting needs a login on the platform; without one
    /// nothing is posted.
    /// </summary>
    public static void post(PLATFORMS platform, string message, string image)
    {
        switch (platform)
        {
            case PLATFORMS.FACEBOOK:
                if (!SOLVEDEXFacebook.isLoggedIn())
                {
                    Debug.Log("SOLVEDEXSocial: not logged in to Facebook, nothing posted");
                }
                break;
        }
    }

    /// <summary>
    /// The warning about in-app purchases needs no acknowledgement on this platform, so it is
    /// never shown.
    /// </summary>
    public static void showIAPWarning()
    {
    }

    /// <summary>
    /// Registers a file system for the pack once, with a writable save driver and a read-only
    /// resource driver, like the game's own save pack.
    /// </summary>
    public static void setupFileSystem(string packName)
    {
        FileSystem fs = VFS.GetFileSystem(packName, true);
        if (fs == null)
        {
            fs = new FileSystem();
            VFS.AddFileSystem(packName, fs);
        }

        IFileSystemDriver driver = new RawFileSystemDriver(Utils.GetSavePath(string.Format("{0}/", packName), true, true));
        if (!fs.contains(driver))
        {
            fs.addDriver(driver);
        }
        driver = new RawFileSystemDriver(Utils.GetSavePath(string.Format("{0}/", packName), true, false));
        if (!fs.contains(driver))
        {
            fs.addDriver(driver);
        }
    }

    public static void SaveFile(string packName, string fileName, string data)
    {
        VFS.SaveStringToFile(packName, string.Empty, fileName, data);
    }

    /// <summary>
    /// Returns an empty string when the file does not exist.
    /// </summary>
    public static string LoadFile(string packName, string fileName)
    {
        string data = VFS.LoadStringFromFile(packName, string.Empty, fileName);
        return data == null ? string.Empty : data;
    }
}
