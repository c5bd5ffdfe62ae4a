/*
 * xUnit tests for EncryptFile that run in a fresh temporary folder per test. They check that
 * encryption gives fixed known bytes, that a multi-line file survives a round trip, and that a
 * missing source, non-ciphertext input and an in-place decrypt all return false.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace FMU.Controller.Tests
{
    using EncryptFile = FMU.Controller.EncryptFile.EncryptFile;

    public class EncryptFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder,
        /// which Dispose deletes recursively.
        /// </summary>
        private readonly string sFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public EncryptFileTests()
        {
            Directory.CreateDirectory(sFolder);
        }

        public void Dispose()
        {
            Directory.Delete(sFolder, true);
        }

        private string PathOf(string sName)
        {
            return Path.Combine(sFolder, sName);
        }

        [Fact]
        public void EncryptDataFile_WritesTripleDesUnderMd5Key()
        {
            File.WriteAllText(PathOf("plain.txt"), "hello world\nsecond line\n");

            // The output is compared with fixed bytes, so any change to the key or cipher settings
            // fails this test.
            Assert.True(new EncryptFile().EncryptDataFile(PathOf("plain.txt"), PathOf("plain.bin")));

            // openssl enc -des-ede3 -K <MD5(sKey) + first 8 bytes of MD5(sKey)> -in plain.txt | xxd -p
            Assert.Equal(Convert.FromHexString("b467d6faa4c45c4ae58b6e5e7c96a1c6b4128ecfa940fc8d499490895919e9aa"),
                File.ReadAllBytes(PathOf("plain.bin")));
        }

        [Fact]
        public void DecryptDataFile_RestoresFileLongerThanItsBuffer()
        {
            StringBuilder sbText = new StringBuilder();
            for (int i = 0; i < 40; i++)
            {
                sbText.Append("line " + i + " of the data file\n");
            }
            byte[] data = Encoding.UTF8.GetBytes(sbText.ToString());
            File.WriteAllBytes(PathOf("data.txt"), data);
            EncryptFile encryptFile = new EncryptFile();

            Assert.True(encryptFile.EncryptDataFile(PathOf("data.txt"), PathOf("data.bin")));
            Assert.True(encryptFile.DecryptDataFile(PathOf("data.bin"), PathOf("data.out")));

            // Checks that the 40 lines exceed 256 bytes, so the round trip covers data larger than
            // that size.
            Assert.True(data.Length > 256);
            Assert.Equal(data, File.ReadAllBytes(PathOf("data.out")));
        }

        [Fact]
        public void ErrorPaths_ReturnFalse()
        {
            EncryptFile encryptFile = new EncryptFile();

            Assert.False(encryptFile.EncryptDataFile(PathOf("missing.txt"), PathOf("missing.bin")));
            Assert.False(encryptFile.DecryptDataFile(PathOf("missing.bin"), PathOf("missing.out")));
            // Failing on a missing source must leave no target file behind.
            Assert.False(File.Exists(PathOf("missing.bin")));
            Assert.False(File.Exists(PathOf("missing.out")));

            File.WriteAllText(PathOf("plain.txt"), "not ciphertext\n");
            // Text that is not ciphertext must make decryption fail, not write garbage.
            Assert.False(encryptFile.DecryptDataFile(PathOf("plain.txt"), PathOf("plain.out")));

            // a failed decrypt releases its target, and decrypting in place must not empty the source
            Assert.True(encryptFile.EncryptDataFile(PathOf("plain.txt"), PathOf("plain.bin")));
            // plain.out was the target of the failed decrypt above, so rewriting it here must
            // succeed.
            Assert.True(encryptFile.DecryptDataFile(PathOf("plain.bin"), PathOf("plain.out")));
            // Source and target are the same file, which must fail.
            Assert.False(encryptFile.DecryptDataFile(PathOf("plain.bin"), PathOf("plain.bin")));
            // plain.bin must still hold the full ciphertext after the failed in-place decrypt.
            Assert.True(encryptFile.DecryptDataFile(PathOf("plain.bin"), PathOf("plain.copy")));
            Assert.Equal("not ciphertext\n", File.ReadAllText(PathOf("plain.copy")));
        }
    }
}
