/*
 * File and folder operations for the repair services: separate existence checks for files and
 * folders, enumeration by search pattern with SearchOption for recursion, folder creation, and
 * reading, writing and deleting whole text files.
 */
using System.Collections.Generic;
using System.IO;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Services
{
    internal interface IFileSystemService
    {
        bool Exists(string path);
        bool FolderExists(string path);

        IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
        void CreateFolder(string path);
        void WriteToFile(string path, string content);
        string ReadAllText(string path);
        void Delete(string path);
    }
}
