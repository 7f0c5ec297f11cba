// Stand-in for Unity's Resources and TextAsset (UnityEngine): assets the host registered, else text files under Engine.ResourcesFolder.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// TextAsset text drops a leading UTF-8 byte order mark, and Load tries the extensions in the
    /// order .xml, .txt, .bytes.
    /// </summary>
    public class TextAsset : Object
    {
        private readonly byte[] _Bytes;

        public TextAsset(byte[] bytes)
        {
            _Bytes = bytes;
        }

        public string text
        {
            get
            {
                int skip = _Bytes.Length >= 3 && _Bytes[0] == 0xEF && _Bytes[1] == 0xBB && _Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_Bytes, skip, _Bytes.Length - skip);
            }
        }

        public byte[] bytes
        {
            get { return _Bytes; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            Object asset;
            if (Engine._Resources.TryGetValue(path, out asset) && asset != null)
            {
                return asset;
            }
            foreach (string extension in new[] { ".xml", ".txt", ".bytes" })
            {
                string file = Path.Combine(Engine.ResourcesFolder ?? "", path + extension);
                if (File.Exists(file))
                {
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                asset = go.GetComponent(systemTypeInstance);
            }
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unloads nothing and is already done, unlike Unity, which frees unused assets
            // asynchronously.
            return new AsyncOperation { _Done = true };
        }
    }
}
