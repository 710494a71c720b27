/*
 * Shared helpers: a folder picker that writes the chosen path into a TextBox, and a pair of AES
 * string encrypt and decrypt functions built on the class-level key. EncryptString and
 * DecryptString reverse each other only because both use the same key and a zero-filled 16-byte
 * IV, which each method builds afresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Controls;

namespace Cordova.UtilityClasses
{
    static class StaticMethods
    {
        /// <summary>
        /// The dialog opens at the TextBox's current text, and the box changes only when the user
        /// confirms; cancelling leaves it untouched.
        /// </summary>
        public static void OpenFolderDialog(TextBox textBox, ContentControl window)
        {
            Telerik.Windows.Controls.RadOpenFolderDialog dlg = new Telerik.Windows.Controls.RadOpenFolderDialog();
            dlg.Owner = window;

            dlg.FileName = textBox.Text;

            dlg.ShowDialog();

            if (dlg.DialogResult == true)
            {
                textBox.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Both methods turn this string into the AES key via UTF-8; its byte length must be a
        /// valid AES key size (16, 24 or 32) or setting Key throws.
        /// </summary>
        static string key = "REPLACE_WITH_32_CHARACTER_KEY_00";

        /// <summary>
        /// The IV is always the same, so the same plain text with this key always produces the same
        /// Base64 string.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            byte[] iv = new byte[16];
            byte[] encrypted;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(cs))
                            sw.Write(plainText);
                        // Disposing the writer first closes the CryptoStream, which writes the
                        // final padded block. ToArray still works on the closed MemoryStream and
                        // so captures the complete cipher text.
                        encrypted = ms.ToArray();
                    }
                }
            }
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Returns the plain text, or an empty string when the input is not Base64 or does not
        /// decrypt with this key and IV. An encrypted empty string also decrypts to empty, so the
        /// two results look the same.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            try
            {
                byte[] iv = new byte[16];
                byte[] cipher = Convert.FromBase64String(cipherText);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.IV = iv;

                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream ms = new MemoryStream(cipher))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            // ReadToEnd pulls all data through the decryptor; a padding mismatch
                            // from a wrong key or damaged input surfaces here as an exception
                            // caught below.
                            using (StreamReader sr = new StreamReader(cs))
                                return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
                return "";
            }

        }
    }
}
