/*
 * Wraps file and folder calls so that any exception is logged through ILoggerService and replaced
 * by a fallback: false, an empty list, an empty string, or nothing for void methods. Callers
 * therefore never see these exceptions and cannot tell a failure from a missing file, folder or
 * empty content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal class FileSystemService : IFileSystemService
    {
        private readonly ILoggerService _loggerService;

        public FileSystemService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public bool Exists(string path)
        {
            try
            {
                // File.Exists returns false rather than throwing for most bad paths; the catch
                // covers the rest.
                return File.Exists(path);
            }
            catch (Exception ex)
            {
                _loggerService.TraceError(ex.Message);
                return false;
            }
        }

        public bool FolderExists(string path)
        {
            try
            {
                return Directory.Exists(path);
            }
            catch (Exception ex)
            {
                _loggerService.TraceError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns an empty list both when the folder does not exist and when listing fails.
        /// </summary>
        public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // Listed here, so an error met while walking the subfolders is caught below.
                    return Directory.EnumerateFiles(path, searchPattern, searchOption).ToList();
                }
            }
            catch (Exception ex)
            {
                _loggerService.TraceError(ex.Message);
            }

            return Enumerable.Empty<string>();
        }

        public void CreateFolder(string path)
        {
            try
            {
                // CreateDirectory also creates missing parent folders and does nothing when the
                // folder already exists.
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                _loggerService.TraceError(e.Message);
            }
        }

        public string ReadAllText(string path)
        {
            try
            {
                // An empty string on failure makes a later deserialization fail, which
                // JsonSerializerService turns into a default result.
                return File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                _loggerService.TraceError(ex.Message);
                return string.Empty;
            }
        }

        public void WriteToFile(string path, string content)
        {
            try
            {
                // WriteAllText replaces any existing content, but the containing folder must
                // already exist.
                File.WriteAllText(path, content);
            }
            catch (Exception e)
            {
                _loggerService.TraceError(e.Message);
            }
        }

        public void Delete(string path)
        {
            try
            {
                // File.Delete does not throw when the file is missing.
                File.Delete(path);
            }
            catch (Exception e)
            {
                _loggerService.TraceError(e.Message);
            }
        }
    }
}
