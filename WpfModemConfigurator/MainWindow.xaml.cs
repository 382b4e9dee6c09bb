/*
 * Builds a modem configuration as semicolon-terminated KEY=value lines from the window's fields,
 * encrypts it with AES, and saves or loads it as a .cfg file. Generating checks the fields with
 * CheckInputParameters, derives the key from the encryption-key box, draws a fresh IV, and writes
 * the IV followed by the ciphertext. Opening reads that IV back and decrypts the rest with a key
 * derived the same way. The test buttons share myAes and the encrypted and output fields, so a
 * test decrypt works on whatever the last test encrypt or generate stored, using myAes's current
 * key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace WpfModemConfigurator
{
    public partial class MainWindow : Window
    {
        private string input;
        private string output;
        /// <summary>
        /// Ciphertext from the last test encrypt or generate; the test decrypt reads it back.
        /// </summary>
        private byte[] encrypted;
        /// <summary>
        /// Starts with the random key and IV from Aes.Create; each generate replaces both, together
        /// with encrypted, so the pair stays consistent for the test decrypt.
        /// </summary>
        Aes myAes = null;

        public MainWindow()
        {
            InitializeComponent();
            myAes = Aes.Create();
        }

        private void buttonTestEncrypt_Click(object sender, RoutedEventArgs e)
        {
            string plainText = "";
            // Same lines as a generated file except FTP_SEND_STATUS and FTP_STATUS_PERIODE, which
            // this test text leaves out.
            plainText += "SIM_APN=" + textBoxSIMAPN.Text + ";\n";
            plainText += "SIM_PIN=" + passwordBoxPIN.Password + ";\n";
            // IsChecked is a nullable bool, and "!= false" makes only an explicit false give PDU;
            // an indeterminate null counts as text mode.
            plainText += "SMS_MODE=" + ((this.radioButtonSMSTXT.IsChecked != false) ? "Texte" : "PDU") + ";\n";
            plainText += "SMS_PHONE_NUMBER=" + textBoxSMSPhoneNumber.Text + ";\n";
            plainText += "SMS_SEND_STATUS=" + ((this.checkBoxSMSSendStatus.IsChecked != false) ? "true" : "false") + ";\n";
            plainText += "SMS_STATUS_PERIODE=" + textBoxSMSStatusPeriode.Text + ";\n";

            plainText += "FTP_SERVER_NAME=" + textBoxFTPServerName.Text + ";\n";
            plainText += "FTP_USERNAME=" + textBoxFTPUserName.Text + ";\n";
            plainText += "FTP_PASSWORD=" + passwordBoxFTPPassword.Password + ";\n";
            plainText += "FTP_PORT=" + textBoxFTPServerPort.Text + ";\n";

            encrypted = EncryptStringToBytes_Aes(plainText, myAes.Key, myAes.IV);
            // ASCII decoding of raw ciphertext is for display only: each byte above 127 shows as
            // '?'. Setting output also enables the test decrypt.
            output = textBlockTestOut.Text = Encoding.ASCII.GetString(encrypted);
        }

        private void buttonTestDecrypt_Click(object sender, RoutedEventArgs e)
        {
            // output stays empty until an encrypt or generate has filled encrypted, so this guard
            // keeps a null array from reaching the decryptor.
            if (!string.IsNullOrEmpty(output))
            {
                textBlockTestOut.Text = DecryptStringFromBytes_Aes(encrypted, myAes.Key, myAes.IV);
            }
        }

        /// <summary>
        /// Encrypts the text as UTF-8 with Aes defaults (CBC, PKCS7 padding), so output is a
        /// multiple of 16 bytes, e.g. 100 plaintext bytes give 112. An empty string is rejected
        /// like null.
        /// </summary>
        static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (plainText == null || !(plainText.Length > 0))
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            byte[] encrypted;
            // Create an Aes object with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        // Disposing the writer closes the CryptoStream, which writes the final
                        // padded block; reading the MemoryStream before this would lose the last
                        // block.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            // Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // MemoryStream.ToArray still works after the stream has been closed by the
                        // inner disposals.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        /// <summary>
        /// Reverses EncryptStringToBytes_Aes. Failures are reported to the user and returned as the
        /// error text instead of being thrown.
        /// </summary>
        static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold the decrypted text.
            string plaintext = null;

            // Create an Aes object with the specified key and IV.
            try
            {
                // Setting a key of an unsupported length, or a wrong key that normally fails the
                // padding check, throws inside this try and ends in the message below.
                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Key = Key;
                    aesAlg.IV = IV;

                    // Create a decryptor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    // Create the streams used for decryption.
                    using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                // Read the decrypted bytes from the decrypting stream
                                // and place them in a string.
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error: Invalid Password","Decryption ERROR");
                plaintext = "Error: Invalid Password";
            }

            return plaintext;
        }

        /// <summary>
        /// Check des valeurs d'entrée modem
        /// </summary>
        private bool CheckInputParameters()
        {
            // Checks run in order and the first empty or invalid field shows its message and
            // returns false, so only one problem is reported per click.
            if (textBoxSIMAPN.Text.Length == 0)
            {               
                MessageBox.Show("SIM APN Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (passwordBoxPIN.Password.Length == 0)
            {
                MessageBox.Show("SIM Password Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // The SMS phone number and period are only required when SMS status sending is
            // checked.
            if (this.checkBoxSMSSendStatus.IsChecked == true)
            {
                if (textBoxSMSPhoneNumber.Text.Length == 0)
                {
                    MessageBox.Show("SMS Phone number Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }

                if (textBoxSMSStatusPeriode.Text.Length == 0)
                {
                    MessageBox.Show("SMS Status Periode Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }

            if (textBoxFTPServerName.Text.Length == 0)
            {
                MessageBox.Show("FTP Server Name Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (textBoxFTPUserName.Text.Length == 0)
            {
                MessageBox.Show("FTP Username Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (passwordBoxFTPPassword.Password.Length == 0)
            {
                MessageBox.Show("FTP Password Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (textBoxFTPServerPort.Text.Length == 0)
            {
                MessageBox.Show("FTP Server Port Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Tested before the length check so an empty key gets its own message.
            if (passwordBoxEncryptionKey.Password.Length == 0)
            {
                MessageBox.Show("Encryption Key Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Exactly 8 characters: with the 8-character suffix added later the key is 16 ASCII
            // bytes, a valid AES-128 key.
            if (passwordBoxEncryptionKey.Password.Length != 8)
            {
                MessageBox.Show("Encryption Key must have 8 character Length", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // The FTP status period is only required when FTP status sending is checked.
            if (checkBoxFTPSendStatus.IsChecked==true)
            {
                if (textBoxFTPStatusPeriode.Text.Length == 0)
                {
                    MessageBox.Show("FTP Status Periode Empty", "Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Action on Generate config file (save it)
        /// </summary>
        private void buttonGenerateConfigFile_Click(object sender, RoutedEventArgs e)
        {
            string plainText = "";
            if (CheckInputParameters() == true)
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = @"C:\";
                saveFileDialog.Filter = "cfg files (*.cfg)|*.cfg";
                saveFileDialog.RestoreDirectory = true;

                // ShowDialog returns a nullable bool; cancelling gives false and nothing is
                // written.
                if (saveFileDialog.ShowDialog() == true)
                {
                    plainText = "SIM_APN=" + textBoxSIMAPN.Text + ";\n";
                    plainText += "SIM_PIN=" + passwordBoxPIN.Password + ";\n";
                    plainText += "SMS_MODE=" + ((this.radioButtonSMSTXT.IsChecked != false) ? "Texte" : "PDU") + ";\n";
                    plainText += "SMS_PHONE_NUMBER=" + textBoxSMSPhoneNumber.Text + ";\n";
                    plainText += "SMS_SEND_STATUS=" + ((this.checkBoxSMSSendStatus.IsChecked != false) ? "true" : "false") + ";\n";
                    plainText += "SMS_STATUS_PERIODE=" + textBoxSMSStatusPeriode.Text + ";\n";

                    plainText += "FTP_SERVER_NAME=" + textBoxFTPServerName.Text + ";\n";
                    plainText += "FTP_USERNAME=" + textBoxFTPUserName.Text + ";\n";
                    plainText += "FTP_PASSWORD=" + passwordBoxFTPPassword.Password + ";\n";
                    plainText += "FTP_PORT=" + textBoxFTPServerPort.Text + ";\n";
                    plainText += "FTP_SEND_STATUS=" + ((this.checkBoxFTPSendStatus.IsChecked != false) ? "true" : "false") + ";\n";
                    plainText += "FTP_STATUS_PERIODE=" + textBoxFTPStatusPeriode.Text + ";\n";

                    // A fresh IV for every save, so saving the same settings twice gives different
                    // bytes; the IV is stored in the file for decryption.
                    myAes.GenerateIV();
                    // Example: key box "abcdefgh" becomes "abcdefgh12345678", 16 bytes. Storing it
                    // in myAes lets the test decrypt read this ciphertext.
                    myAes.Key = Encoding.ASCII.GetBytes(passwordBoxEncryptionKey.Password + "12345678");
                    encrypted = EncryptStringToBytes_Aes(plainText, myAes.Key, myAes.IV);

                    // FileMode.Create replaces any existing file of that name.
                    using (FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                    {
                        // File layout: the 16-byte IV first, then the ciphertext;
                        // buttonOpenConfigFile_Click splits the file at that offset.
                        fs.Write(myAes.IV, 0, myAes.IV.Length);
                        fs.Write(encrypted, 0, encrypted.Length);
                    }                   
                    // Updates output so the test decrypt can show the saved text using the key and
                    // IV kept in myAes.
                    output = textBlockTestOut.Text = Encoding.ASCII.GetString(encrypted);
                }
            }
        }

        private void buttonOpenConfigFile_Click(object sender, RoutedEventArgs e)
        {
            string plainText = "";
            Microsoft.Win32.OpenFileDialog loadFileDialog = new Microsoft.Win32.OpenFileDialog();
            loadFileDialog.InitialDirectory = @"C:\";
            loadFileDialog.Filter = "cfg files (*.cfg)|*.cfg";
            loadFileDialog.RestoreDirectory = true;
            byte[] iv;
            byte[] cipher;
            // Derived at click time with no length check; a 6-character key gives 14 bytes, which
            // the Aes key setter rejects inside the decrypt's try, so it is reported as an invalid
            // password.
            byte[] key = Encoding.ASCII.GetBytes(passwordBoxEncryptionKey.Password + "12345678");

            if (loadFileDialog.ShowDialog() == true)
            {
                using (FileStream fs = new FileStream(loadFileDialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    // The IV length comes from myAes, 16 bytes for AES, matching what generate
                    // wrote.
                    iv = new byte[myAes.IV.Length];
                    if (fs.Length <= iv.Length)   // no cipher after the IV: not a configuration file
                    {
                        MessageBox.Show("Error: Invalid File", "Decryption ERROR");
                        return;
                    }
                    // Example: a 128-byte file gives a 16-byte IV and 112 bytes of ciphertext.
                    cipher = new byte[fs.Length - iv.Length];
                    fs.Read(iv, 0, iv.Length);
                    fs.Read(cipher, 0, (int)(fs.Length - iv.Length));
                }
                // A wrong key or damaged file shows the error box and puts the error text in the
                // output block.
                plainText = DecryptStringFromBytes_Aes(cipher, key, iv);
                textBlockTestOut.Text = plainText;
            }
        }
    }
}
