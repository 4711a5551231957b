/*
 * Reads, writes, lists and deletes byte files under a fixed folder inside Unity's temporary cache
 * path. Every method but GetCurrentDirectory catches exceptions and turns them into a log line or
 * a fallback value (null, an empty array or false), so callers check results instead of catching.
 * Writes create any missing parent folders first.
 */
using System;
using System.IO;
using UnityEngine;

namespace BrilaBex
{
    static class CacheManager
    {
        /// <summary>
        /// Ends with a slash, so relative paths are appended directly: "a/b.bin" becomes
        /// "&lt;temporaryCachePath&gt;/CalraVo/a/b.bin".
        /// </summary>
        public static readonly string Path = string.Format("{0}/{1}/", Application.temporaryCachePath, "CalraVo");

        public static void CreateCacheIfNoExist()
        {
            try
            {
                CreateDirectoriesIfNoExist(Path);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[CacheManager] " + e);
            }

        }

        /// <summary>
        /// filePath is relative to Path; a missing file or any read error yields null rather than
        /// an exception, so callers must null-check the result.
        /// </summary>
        public static byte[] ReadFile(string filePath)
        {
            try
            {
                return File.ReadAllBytes(Path + filePath);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[CacheManager] Read error: " + e);
                return null;
            }
        }

        public static void WriteFile(string filePath, byte[] bytes)
        {
            try
            {
                // Creates the target's parent folders first, e.g. "a/b.bin" creates
                // ".../CalraVo/a/", since File.WriteAllBytes fails if they are missing.
                CreateDirectoriesIfNoExist(Path + filePath, true);
                File.WriteAllBytes(Path + filePath, bytes);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[CacheManager] Write error: " + e);
            }
        }

        public static string[] GetAllFilesFromCache()
        {
            try
            {
                // Returns full paths that start with Path, searching subfolders too; if the cache
                // folder is absent, the exception yields an empty array.
                return Directory.GetFiles(Path, "*.*", SearchOption.AllDirectories);
            }
            catch (System.Exception)
            {
                return new string[] { };
            }
        }

        public static bool IsFileExist(string filePath)
        {
            try
            {
                return File.Exists(Path + filePath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void DeleteFile(string filePath)
        {
            try
            {
                // filePath is used as given, without the Path prefix, so it takes full paths like
                // those returned by GetAllFilesFromCache.
                File.Delete(filePath);
            }
            catch (Exception e)
            {
                Debug.Log("[CacheManager] Deleting file failed " + e);
            }
        }

        public static string GetCurrentDirectory(string filePath)
        {
            // Yields the name of the file's immediate parent folder, e.g. ".../CalraVo/a/b.bin"
            // gives "a".
            return System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(filePath));
        }

        private static void CreateDirectoriesIfNoExist(string path, bool fromFilePath = false)
        {
            //For file path - save file creating directory
            if (fromFilePath)
            {
                var directoryPath = System.IO.Path.GetDirectoryName(path);
                // A path without a directory part gives null or empty here; the thrown exception
                // is caught and logged by WriteFile.
                if (string.IsNullOrEmpty(directoryPath))
                {
                    throw new Exception("Wrong Directory Name");
                }
                path = directoryPath;
            }

            if (Directory.Exists(path))
            {
                return;
            }

            // CreateDirectory also creates every missing ancestor folder.
            Directory.CreateDirectory(path);
        }
    }
}
