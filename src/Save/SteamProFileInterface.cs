using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Save {
    /// <summary>
    /// Steam builds keep their saves in the same folder as other desktop builds, where the Steam
    /// Cloud picks them up, encrypted (AES, the IV before the data, in Base64). A plain save from
    /// before still loads, as an unencrypted one.
    /// </summary>
    internal class SteamProFileInterface : WindowsProFileInterface {
        static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(nameof(SteamProFileInterface)));

        protected override void Write(string path, string data) {
            using (Aes aes = Aes.Create()) {
                aes.Key = key;
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(data), aes.IV);
                byte[] file = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(file, 0);
                cipher.CopyTo(file, aes.IV.Length);
                File.WriteAllText(path, Convert.ToBase64String(file));
            }
        }

        protected override bool Read(string path, XmlDocument xml) {
            string text = File.ReadAllText(path);
            if (text.TrimStart().StartsWith("<")) {
                xml.LoadXml(text);
                return false;
            }
            byte[] file = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create()) {
                aes.Key = key;
                xml.LoadXml(Encoding.UTF8.GetString(aes.DecryptCbc(file.AsSpan(16), file.AsSpan(0, 16))));
            }
            return true;
        }
    }
}
