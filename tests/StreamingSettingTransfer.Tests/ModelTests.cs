/*
 * Tests the model classes directly, without the program: output encryption, key file reading, key
 * file listing and assembly loading. Each test gets a fresh temporary folder that Dispose deletes
 * with all its contents.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using StreamingSettingTransfer.Model;

namespace StreamingSettingTransfer.Tests
{
    public class ModelTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void OutputDataDecryptsToTheSettingsText()
        {
            var keyPath = Path.Combine(dir, "key.pub");
            using var rsa = KeyFile.Write(keyPath);

            // Both \r\n and a lone \r in the inputs come out as \n, as the EndsWith check below
            // shows.
            var text = KeyFile.Decrypt(SSTData.MakeOutputData("SETTING1", "rtmp://a\r\nb", "ab\rc\r\nd", keyPath), rsa);

            // Only the start of the Create Date line is checked, since its value changes with
            // every run.
            Assert.StartsWith("rtmp\nApplication Name:Streaming Setting Transfer\nApp Version:1.00\nCreate Date:", text);
            Assert.EndsWith("\nDisplayName:SETTING1\nDestinationURL:rtmp://a\nb\nStreamName:ab\nc\nd\0", text);
        }

        [Fact]
        public void EncryptedKeyBlockDecryptsToTheKeyBlock()
        {
            var keyPath = Path.Combine(dir, "key.pub");
            using var rsa = KeyFile.Write(keyPath);

            SSTCryption.getKey(out var key, out var encryptedKey, keyPath);

            // The 48 bytes are the 16-byte IV plus the AES key, as KeyFile.Decrypt slices them.
            Assert.Equal(48, key.Length);
            Assert.Equal(key, rsa.Decrypt(encryptedKey, RSAEncryptionPadding.Pkcs1));
        }

        [Fact]
        public void DamagedKeyFilesThrow()
        {
            var keyPath = Path.Combine(dir, "key.pub");
            KeyFile.Write(keyPath).Dispose();
            var bytes = File.ReadAllBytes(keyPath);

            // One flipped bit in the PEM makes the stored SHA-512 no longer match.
            bytes[20] ^= 1;
            File.WriteAllBytes(keyPath, bytes);
            Assert.Throws<CryptographicException>(() => SSTCryption.getKey(out _, out _, keyPath));

            bytes[20] ^= 1;
            // The PEM length field at offset 4 now claims the whole file's length, past the end of
            // the data, and an ArgumentException or a derived type is expected.
            BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 4);
            File.WriteAllBytes(keyPath, bytes);
            Assert.ThrowsAny<ArgumentException>(() => SSTCryption.getKey(out _, out _, keyPath));
        }

        [Fact]
        public void FilePathListTakesKeysAtTheTopOnly()
        {
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "top.pub"), "");
            File.WriteAllText(Path.Combine(dir, "top.txt"), "");
            File.WriteAllText(Path.Combine(dir, "sub", "below.pub"), "");

            var list = Util.GetFilePathList(new[] { dir }, "*.pub");

            // top.txt misses the pattern, and sub/below.pub lies below the top level.
            Assert.Equal(new object[] { Path.Combine(dir, "top.pub") }, list.ToArray());
        }

        [Fact]
        public void LoaderServesXamarinFormsFromTheExeResources()
        {
            var name = "Xamarin.Forms.Platform, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null";

            var assembly = Costura.AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs(name));

            Assert.Equal("Xamarin.Forms.Platform", assembly.GetName().Name);
            // No such dll sits beside the SSTData assembly, so the assembly found was not read
            // from that folder.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(SSTData).Assembly.Location), "Xamarin.Forms.Platform.dll")));
        }
    }
}
