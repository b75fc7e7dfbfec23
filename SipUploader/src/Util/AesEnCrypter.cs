/*
 * Encrypts and decrypts strings with AES-256 in CBC mode with PKCS7 padding. The key and IV are
 * the UTF-8 bytes of two constants. Encryption returns the ciphertext as dash-separated hex from
 * BitConverter, and decryption parses that exact format back. The two methods therefore round-trip
 * only with each other.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SipUploader.Util
{
    public static class AesEnCrypter
    {
        // キー
        const string AesKey = "YOUR-32-CHARACTER-AES-KEY-HERE!!";
        // 初期化ベクター
        const string AesIv = "YOUR-16-CHAR-IV!";
        /// <summary>
        /// 文字列をAES暗号化する
        /// </summary>
        /// <param name="enCodeText"></param>
        /// <returns></returns>
        public static string AesEnCryptText(string enCodeText)
        {
            string ret = "";
            // After UTF-8 encoding, the key must be 32 bytes and the IV 16 bytes, to match KeySize
            // 256 and BlockSize 128.
            using (var aesCsp = new AesCryptoServiceProvider())
            {
                // ブロックサイズ
                aesCsp.BlockSize = 128;
                // 鍵長
                aesCsp.KeySize = 256;
                // 暗号利用モード
                aesCsp.Mode = CipherMode.CBC;
                // パディングモード
                aesCsp.Padding = PaddingMode.PKCS7;
                // 初期化ベクター
                aesCsp.IV = Encoding.UTF8.GetBytes(AesIv);
                // 鍵配列
                aesCsp.Key = Encoding.UTF8.GetBytes(AesKey);

                using (var encryptor = aesCsp.CreateEncryptor())
                {
                    byte[] t = Encoding.UTF8.GetBytes(enCodeText);
                    // Padding rounds the output up to the next 16-byte multiple. A 5-byte input
                    // becomes one block, written as 16 hex pairs joined by dashes, 47 characters.
                    // An empty input still yields one full padding block.
                    ret = BitConverter.ToString(encryptor.TransformFinalBlock(t, 0, t.Length));
                }
            }

            return ret;
        }


        /// <summary>
        /// 文字列をAES複合する
        /// </summary>
        /// <param name="deCodeText"></param>
        /// <returns></returns>
        public static string AesDeCryptText(string deCodeText)
        {

            using (var aesCsp = new AesCryptoServiceProvider())
            {
                // ブロックサイズ
                aesCsp.BlockSize = 128;
                // 鍵長
                aesCsp.KeySize = 256;
                // 暗号利用モード
                aesCsp.Mode = CipherMode.CBC;
                // パディングモード
                aesCsp.Padding = PaddingMode.PKCS7;
                // 初期化ベクター
                aesCsp.IV = Encoding.UTF8.GetBytes(AesIv);
                // 鍵配列
                aesCsp.Key = Encoding.UTF8.GetBytes(AesKey);

                using (var decryptor = aesCsp.CreateDecryptor())
                {
                    // Each dash-separated pair is parsed as base 16, so a malformed pair throws. A
                    // wrong key or altered ciphertext usually fails the padding check in
                    // TransformFinalBlock with a CryptographicException.
                    byte[] t = deCodeText.Split('-').Select(hex => Convert.ToByte(hex, 16)).ToArray();
                    byte[] clearBytes = decryptor.TransformFinalBlock(t, 0, t.Length);
                    return Encoding.UTF8.GetString(clearBytes);
                }
            }


        }
    }

}
