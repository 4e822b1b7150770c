using System;
using System.IO;
using System.Runtime.InteropServices;
using AiUnity.NLog.Core;
using fastJSON;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Utils.IO
{
    /// <summary>
    /// Utils class for file operations with any data
    /// </summary>
    static class FilesystemUtils
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Ensures directories structure for specified file path.
        /// </summary>
        /// <param name="fileName">File name with path</param>
        public static void EnsureDirsForFile(string fileName)
        {
            // A bare file name gives an empty directory name, which CreateDirectory rejects, so
            // pass a path with a directory part.
            EnsureDirs(Path.GetDirectoryName(fileName));
        }

        /// <summary>
        /// Ensures directories structure for specified directory path.
        /// </summary>
        /// <param name="dir">Directory path</param>
        public static void EnsureDirs(string dir)
        {
            // CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }
        
        /// <summary>
        /// Move file to bak (.err). If destination file already exists it will be overwritten.
        /// Usefull with upload_gpx (.fit, .tcx) in case if file can not be processed, so no need to retry uploading it.
        /// </summary>
        /// <param name="filePath"></param>
        public static void MoveErrorFileToBak(string filePath)
        {
            try
            {
                string errFilePath = filePath + ".err";
                // File.Move does not overwrite on every framework, so an older .err file is
                // removed first.
                if (File.Exists(errFilePath)) File.Delete(errFilePath);
                File.Move(filePath, errFilePath);
            }
            catch (Exception ex)
            {
                // Failures are only logged. The original file may stay in place and be picked up
                // again.
                log.Warn($"MoveErrorFileToBak failed: path: {filePath}, error: {ExceptionUtils.StrictToString(ex)}");
            }
        }

        /// <summary>
        /// Load object from json file.
        /// </summary>
        /// <typeparam name="T">Type of object to load</typeparam>
        /// <param name="path">Path to json file</param>
        /// <returns>Loaded object or default(T) if file not exists or is empty or there is parsing error.</returns>
        public static T SimpleJsonLoad<T>(string path)
        {
            string json = FileUtils.ReadAllText(path);
            // Empty content returns default without attempting to parse.
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                // Parse errors are logged and give default(T), so callers cannot tell a corrupt
                // file from a missing one.
                return JSON.ToObject<T>(json);
            }
            catch (Exception e)
            {
                log.Error(e, $"Error deserializing {typeof(T)} from: {path}");
            }
            return default(T);
        }

        /// <summary>
        /// Saves object to json file. If obj is null, file will be deleted, if exists.
        /// </summary>
        /// <param name="path">Path to json file</param>
        /// <param name="obj">Object to save</param>
        public static void SimpleJsonSave(string path, object obj)
        {
            // Null means delete, so saving null clears the stored state rather than writing a
            // literal null.
            if (obj == null)
            {
                FileUtils.DeleteFile(path);
                return;
            }
            string json;
            try
            {
               json = JSON.ToJSON(obj);
            }
            catch (Exception e)
            {
                log.Error(e, $"Error serializing {obj.GetType()} to: {path}");
                // After a serialization failure the existing file is left unchanged.
                return;
            }
            FileUtils.WriteAllText(path, json);
        }

        /// <summary>
        /// Returns free space remaining on the drive.
        /// </summary>
        /// <returns>Free space in bytes.</returns>
        public static long GetFreeSpace()
        {
            // Relies on the native "FileSystem" plugin; without it the call throws
            // DllNotFoundException.
            return _getAvailableDiskSpace();
        }

     #region Native functions
            [DllImport ("FileSystem", EntryPoint = "_getAvailableDiskSpace")]
            static extern long _getAvailableDiskSpace();
     #endregion
    }
}
