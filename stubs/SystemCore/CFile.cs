// Stand-in for the SystemCore library's CFile and CJson (the maker's own, not to be had).
using System;
using System.IO;
using Newtonsoft.Json;

namespace SystemCore
{
    public static class CFile
    {
        public static string GetFullPath(string name)
        {
            string path = name.Replace('\\', Path.DirectorySeparatorChar);
            if (name.StartsWith(@"\"))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(1));
            }
            return Path.GetFullPath(path);
        }
    }

    public static class CJson
    {
        public static T Load<T>(string fileName) where T : class
        {
            string path = CFile.GetFullPath(fileName);
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                CLog.Error("Load json file {0} failed.", e, path);
                return null;
            }
        }

        public static bool Save<T>(string fileName, T value, Formatting formatting)
        {
            string path = CFile.GetFullPath(fileName);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(value, formatting));
                return true;
            }
            catch (Exception e)
            {
                CLog.Error("Save json file {0} failed.", e, path);
                return false;
            }
        }
    }
}
