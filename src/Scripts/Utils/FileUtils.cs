using System;
using System.IO;

using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace PeldaRia.Utils
{
  public static class FileUtils
  {
    static readonly NLogger log = SydenorLogger.GetLogger();

    /// <summary>
    /// Delete existing file at path.
    /// </summary>
    /// <param name="path">Path to extise file to delete.</param>
    public static void DeleteFile(string path)
    {
      try
      {
        // A missing file or directory is ignored. Other failures, such as access denied or file in
        // use, are logged, not thrown.
        File.Delete(path);
      }
      catch (DirectoryNotFoundException)
      {
        // noop
      }
      catch (Exception e)
      {
        log.Warn("DeleteFile failed: path: " + path + ", error: " + ExceptionUtils.StrictToString(e));
      }
    }

    /// <summary>
    /// Delete existing directory at path.
    /// </summary>
    /// <param name="path">Path to extise directory to delete.</param>
    /// <param name="recursive">Set to cascade delete all files & directories inside.</param>
    public static void DeleteDirectory(string path, bool recursive = false)
    {
      try
      {
        // A non-empty directory with recursive false raises IOException, which is logged.
        Directory.Delete(path, recursive);
      }
      catch (DirectoryNotFoundException)
      {
        // noop
      }
      catch (Exception e)
      {
        log.Warn("DeleteDirectory failed: path: " + path + ", error: " + ExceptionUtils.StrictToString(e));
      }
    }

    /// <summary>
    /// Read all bytes of path or return null if not exists.
    /// </summary>
    /// <param name="path">Path to file to be read to end.</param>
    public static byte[] ReadAllBytes(string path)
    {
      try
      {
        // A missing file or directory gives null silently. Other failures are logged and also give
        // null, so null alone cannot tell them apart.
        return File.ReadAllBytes(path);
      }
      catch (FileNotFoundException)
      {
        // noop
      }
      catch (DirectoryNotFoundException)
      {
        // noop
      }
      catch (Exception e)
      {
        log.Warn("ReadAllBytes path: " + path + ", error : " + ExceptionUtils.StrictToString(e));
      }

      return null;
    }


    /// <summary>
    /// Read all text of path or return null if not exists.
    /// </summary>
    /// <param name="path">Path to file to be read to end.</param>
    public static string ReadAllText(string path)
    {
      try
      {
        return File.ReadAllText(path);
      }
      catch (FileNotFoundException)
      {
        // noop
      }
      catch (DirectoryNotFoundException)
      {
        // noop
      }
      catch (Exception e)
      {
        log.Warn("ReadAllText path: " + path + ", error : " + ExceptionUtils.StrictToString(e));
      }

      return null;
    }

    /// <summary>
    /// Write text to file, deleting the file when contents is null.
    /// </summary>
    /// <param name="path">Path to file to be created.</param>
    /// <param name="contents">Contents of file to write inside.</param>
    public static void WriteAllText(string path, string contents)
    {
      // Null deletes the file. An empty string writes an empty file.
      if (contents == null)
      {
        DeleteFile(path);
        return;
      }

      try
      {
        // The file is overwritten and written as UTF-8 without a byte order mark.
        File.WriteAllText(path, contents);
      }
      catch (Exception e)
      {
        log.Warn("WriteAllText path: " + path + ", error : " + ExceptionUtils.StrictToString(e));
      }
    }
  }
}
