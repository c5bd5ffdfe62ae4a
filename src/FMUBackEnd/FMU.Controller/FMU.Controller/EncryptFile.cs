/*
 * Encrypts and decrypts whole files with Triple DES, using a 24-byte key derived from a fixed
 * string constant. EncryptDataFile reads the entire source into memory and writes ciphertext
 * through a CryptoStream. DecryptDataFile streams ciphertext back through a decryptor in 256-byte
 * chunks. Both derive the key and IV from the same helpers, so a file round-trips only while the
 * constant and helpers stay unchanged. On a missing input or any exception, each logs and returns
 * false instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FMU.Controller.EncryptFile
{
    public class EncryptFile
    {
        /// <summary>
        /// Source text for the derived key; changing it leaves previously encrypted files
        /// undecryptable.
        /// </summary>
        private const string sKey = "ENCRYPTION_KEY_PLACEHOLDER";
        internal static log4net.ILog logger = log4net.LogManager.GetLogger("FMU.log");
        
        public EncryptFile()   
        {
            
        }

        /// <summary>
        /// Returns true on success; an existing output file is overwritten because it is opened
        /// with FileMode.Create.
        /// </summary>
        public bool EncryptDataFile(string sTargetFilePath, string sOutputFilePath)
        {
            try
            {
                if (!File.Exists(sTargetFilePath))
                {
                    logger.Error("EncryptFile EncryptDataFile() Target file does not exist");
                    return false;
                }

                FileStream fsInput = new FileStream(sTargetFilePath, FileMode.Open, FileAccess.Read);
                byte[] data = new byte[fsInput.Length];
                fsInput.Read(data, 0, data.Length);
                fsInput.Close();

                // Mode and key must match DecryptDataFile, which also uses ECB and the provider's
                // default padding, PKCS7.
                byte[] bKey = CreateHashForTDes();
                TripleDESCryptoServiceProvider TDESalg = new TripleDESCryptoServiceProvider();
                TDESalg.Mode = CipherMode.ECB;
                TDESalg.Key = bKey;
                // IV length follows the provider's block size, 8 bytes for Triple DES.
                TDESalg.IV = GenerateIV(bKey, TDESalg.IV.Length);
                TDESalg.Padding = PaddingMode.PKCS7;                

                FileStream fsEncrypted = new FileStream(sOutputFilePath, FileMode.Create, FileAccess.Write);
                
                ICryptoTransform desencrypt = TDESalg.CreateEncryptor();
                CryptoStream cryptostream = new CryptoStream(fsEncrypted, desencrypt, CryptoStreamMode.Write);
                cryptostream.Write(data, 0, data.Length);
                // Closing the CryptoStream flushes the final padded block; for example, a 20-byte
                // input yields 24 bytes of ciphertext.
                cryptostream.Close();
                fsEncrypted.Close();                
            }
            catch (Exception ex)
            {
                logger.Error("EncryptFile EncryptDataFile() ex.Message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A wrong key or corrupt padding throws during reading and returns false, and the output
        /// file may already exist with partial content.
        /// </summary>
        public bool DecryptDataFile(string sTargetFilePath, string sOutputFilePath)
        {
            try
            {
                if (!File.Exists(sTargetFilePath))
                {
                    logger.Error("EncryptFile DecryptDataFile() Target file does not exist.");
                    return false;
                }

                TripleDESCryptoServiceProvider TDESalg = new TripleDESCryptoServiceProvider();
                byte[] bKey = CreateHashForTDes();
                using FileStream fsread = new FileStream(sTargetFilePath, FileMode.Open, FileAccess.Read);
                TDESalg.Key = bKey;
                TDESalg.IV = GenerateIV(bKey, TDESalg.IV.Length);
                TDESalg.Mode = CipherMode.ECB;

                ICryptoTransform desdecrypt = TDESalg.CreateDecryptor();
                CryptoStream cryptostreamDecr = new CryptoStream(fsread, desdecrypt, CryptoStreamMode.Read);                

                using FileStream fscreate = new FileStream(sOutputFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                byte[] buffer = new byte[256];
                int readCount = 0;
                // Read returns 0 only at the end of the decrypted stream, which ends the loop.
                while ((readCount = cryptostreamDecr.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fscreate.Write(buffer, 0, readCount);
                }

                cryptostreamDecr.Close();                
                fsread.Close();
                fscreate.Close();
            }
            catch (Exception ex)
            {
                logger.Error("EncryptFile DecryptDataFile() ex.Message: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both hashes come from the same input and so are equal, so bytes 16 to 23 repeat bytes 0
        /// to 7 of the 16-byte MD5 hash.
        /// </summary>
        private byte[] CreateHashForTDes()
        {
            MD5CryptoServiceProvider MD5provider;
            MD5provider = new MD5CryptoServiceProvider();

            byte[] hashMD5 = MD5provider.ComputeHash(UTF8Encoding.UTF8.GetBytes(sKey));
            byte[] hashTEXTMD5 = MD5provider.ComputeHash(UTF8Encoding.UTF8.GetBytes(sKey));

            byte[] TDESKey = new byte[24];

            for (int i = 0; i < 16; i++)
            {
                TDESKey[i] = hashMD5[i];
            }

            for (int i = 0; i < 8; i++)
            {
                TDESKey[i + 16] = hashTEXTMD5[i];
            }

            return TDESKey;
        }

        /// <summary>
        /// Returns len zero bytes, for example 8 for Triple DES.
        /// </summary>
        private static Byte[] GenerateIV(Byte[] keyByte, int len)
        {
            Byte[] IV = new Byte[len];
            for (int i = 0; i < len; ++i)
                IV[i] = 0;
            return IV;
        }
    }
}
