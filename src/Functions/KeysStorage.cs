/*
 * Persists one key string in a file under the user's application data folder. The key is read once
 * on construction and the file is rewritten whenever SetKey is called, while Key returns the
 * in-memory copy. Read and write failures surface as an IOException that wraps the original
 * exception.
 */
using System;
using System.IO;

namespace Functions
{
    public class KeysStorage
    {
        private string fileName;
        private string key = "";

        /// <summary>
        /// Builds the path ApplicationData\programFolder\StoredKeys.dat, creating the folder if
        /// needed, then loads any saved key so Key is usable right after construction.
        /// </summary>
        public KeysStorage(string programFolder)
        {
            string p = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            p = Path.Combine(p, programFolder);
            if (!Directory.Exists(p))
            { Directory.CreateDirectory(p); }
            fileName = Path.Combine(p, "StoredKeys.dat");
            LoadKeys();
        }
        private void LoadKeys()
        {
            // When there is no file yet, key stays the empty string.
            if (!File.Exists(fileName))
            { return; }

            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    using (BinaryReader b = new BinaryReader(fs))
                    {
                        // ReadString expects the length-prefixed format that
                        // BinaryWriter.Write(string) produces in SaveKeys.
                        key = b.ReadString();
                    }
                }
            }
            catch (Exception er)
            { throw new IOException("Unable to read file", er); }
        }

        public string Key
        {
            get { return key; }
        }
        /// <summary>
        /// Returns true only when the new value differs from the stored one, but writes the file in
        /// both cases.
        /// </summary>
        public bool SetKey(string key)
        {
            bool found = false;

            if (this.key != key)
            {
                found = true;
                this.key = key;
            }
            SaveKeys();
            return found;
        }
        private void SaveKeys()
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    using (BinaryWriter b = new BinaryWriter(fs))
                    {
                        b.Write(key);
                    }

                }
            }
            catch (Exception er)
            {
                throw new IOException("Unable to save key", er);
            }

        }
    }
}
