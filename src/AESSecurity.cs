/*
 * Encrypts and decrypts strings with AES at 128-bit blocks, ECB mode and PKCS7 padding, and passes
 * ciphertext around as Base64. Both methods build the 256-bit key from a text key in the same way,
 * so a string from encrypt decrypts only with the same keyStr. LicenseHandler uses decrypt for
 * license chunks and license fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CamsFpHandler
{
    class AESSecurity
    {
         public static string encrypt(string PlainText, string keyStr)
        {

            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            RijndaelCipher.BlockSize = 128;
            RijndaelCipher.KeySize = 256;
            RijndaelCipher.Mode = CipherMode.ECB;
            RijndaelCipher.Padding = PaddingMode.PKCS7;

            // The key is the UTF-8 bytes of keyStr, and the Base64 encode and decode give back
            // those same bytes. They are copied into a 32-byte buffer, so a shorter key is padded
            // with zero bytes and a key over 32 bytes makes CopyTo throw.
            String key = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(keyStr));
            byte[] keyArray = Convert.FromBase64String(key);
            byte[] temp = new byte[32];
            keyArray.CopyTo(temp, 0);
            RijndaelCipher.Key = temp;

            ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor();

            byte[] PlainBytes = Encoding.UTF8.GetBytes(PlainText);

            byte[] CipherBytes = Encryptor.TransformFinalBlock(PlainBytes, 0, PlainBytes.Length);

            return Convert.ToBase64String(CipherBytes);
        }

        public static string decrypt(string CipherText, string keyStr)
        {

            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            RijndaelCipher.BlockSize = 128;
            RijndaelCipher.KeySize = 256;
            RijndaelCipher.Mode = CipherMode.ECB;
            RijndaelCipher.Padding = PaddingMode.PKCS7;

            String key = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(keyStr));
            byte[] keyArray = Convert.FromBase64String(key);
            byte[] temp = new byte[32];
            keyArray.CopyTo(temp, 0);
            RijndaelCipher.Key = temp;

            ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor();

            // CipherText must be valid Base64 or a FormatException is thrown. A wrong key usually
            // shows up as a CryptographicException when the padding is removed.
            byte[] CipherBytes = Convert.FromBase64CharArray(CipherText.ToCharArray(), 0, CipherText.Length);

            byte[] PlainBytes = Decryptor.TransformFinalBlock(CipherBytes, 0, CipherBytes.Length);

            return Encoding.UTF8.GetString(PlainBytes);
        }
    }
}
