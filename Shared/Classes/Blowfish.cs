using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Shared.Classes
{
    /// <summary>
    /// Blowfish (ECB) over texts, as model files store object ids: the cipher text is hex, the
    /// plain text UTF-8 padded with zero bytes to whole blocks. Hands on to BouncyCastle's
    /// Blowfish engine.
    /// </summary>
    public class Blowfish
    {
        private readonly byte[] _key;

        public Blowfish(string key)
        {
            _key = Encoding.UTF8.GetBytes(key);
        }

        /// <summary>Turns the hex cipher text back into the text; throws FormatException for text that is no cipher text.</summary>
        public void Decipher(ref string text)
        {
            byte[] data = Tools.HEXStringToByteArray(text);
            if (data.Length % 8 != 0)
                throw new FormatException("Not a Blowfish cipher text");
            Process(false, data);
            int len = data.Length;
            while (len > 0 && data[len - 1] == 0)
                len--;
            text = Encoding.UTF8.GetString(data, 0, len);
        }

        private void Process(bool encrypt, byte[] data)
        {
            BlowfishEngine engine = new BlowfishEngine();
            engine.Init(encrypt, new KeyParameter(_key));
            for (int i = 0; i < data.Length; i += 8)
                engine.ProcessBlock(data, i, data, i);
        }
    }
}
