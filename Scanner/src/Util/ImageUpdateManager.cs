/*
 * Carries a system image update across several reboots, with a registry value as the step counter.
 * UpdateImage copies the new image to a temporary file, sets the value to 1 and restarts. On
 * startup CopyImageFileIfNeeded reads the value: at 1 it writes the image under its final name and
 * moves to 2, at 2 it runs the external updater, and at 3 it deletes both image files, resets the
 * value to 0 and restores defaults. An exception in any step is logged and followed by a restart.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Scanner.Console;
using Scanner.I2C;
using Scanner.Hardware;

namespace Scanner.Util
{
    internal class ImageUpdateManager
    {

        /// <summary>
        /// Temporary copy written by UpdateImage; step 1 writes it out again under IMAGE_FILEMANE.
        /// </summary>
        private const string TEMP_IMAGE_FILENAME = "\\Mounted Volume\\nk2.nb0";
        private const string IMAGE_FILEMANE = "\\Mounted Volume\\nk.nb0";
        /// <summary>
        /// Chunk size for the step-1 copy.
        /// </summary>
        private const int BUFFER_LENGHT = 4096;

        /// <summary>
        /// Called at startup. Each stage ends in a restart or a restore, so only one stage runs per
        /// boot. A missing key or value means no update is pending.
        /// </summary>
        public static void CopyImageFileIfNeeded()
        {
            bool showBeforeUpdate = false;
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\HCS", true);
            try
            {
                if (rk == null || rk.GetValue("ImageUpdate") == null)
                {
                    return;
                }

                String updateStatus = rk.GetValue("ImageUpdate").ToString();
                if (updateStatus == null)
                {
                    return;
                }

                if (updateStatus == "1")
                {
                    // Any earlier output file is removed first; File.Delete does not throw when
                    // the file is absent.
                    File.Delete(IMAGE_FILEMANE);
                    Log.Instance.WriteLine("Copying the file", Log.Severity.Info);
                    FileStream readStream = File.OpenRead(TEMP_IMAGE_FILENAME);
                    BinaryReader br = new BinaryReader(readStream);
                    FileStream writeStream = File.Create(IMAGE_FILEMANE);
                    long bytesLeft = readStream.Length;
                    byte[] buffer;
                    int bufferSize;
                    bool isFirst = true;
                    // The copy goes in chunks of up to 4096 bytes; a 10,000-byte file gives chunks
                    // of 4096, 4096 and 1808.
                    while (bytesLeft > 0)
                    {
                        if (bytesLeft <= BUFFER_LENGHT)
                        {
                            buffer = new byte[bytesLeft];
                            bufferSize = (int)(bytesLeft);

                        }
                        else
                        {
                            bufferSize = BUFFER_LENGHT;
                            buffer = new byte[bufferSize];
                        }
                        br.Read(buffer, 0, buffer.Length);
                        // The first chunk is shifted left by two bytes and padded with two zeros
                        // at its end, so b0 b1 b2 … b4095 is written as b2 … b4095 0 0, keeping
                        // the output the same length while dropping the file's first two bytes.
                        if (isFirst)
                        {
                            byte[] newBuffer = new byte[buffer.Length];
                            for (Int32 i=0; i < buffer.Length-2; i++)
                            {
                                newBuffer[i] = buffer[i + 2]; 
                            }
                            newBuffer[buffer.Length - 2] = 0;
                            newBuffer[buffer.Length - 1] = 0;
                            writeStream.Write(newBuffer, 0, newBuffer.Length);
                        }
                        else
                        {
                            writeStream.Write(buffer, 0, buffer.Length);
                        }
                        bytesLeft -= bufferSize;
                        isFirst = false;
                    }
                    writeStream.Close();
                    readStream.Close();
                    // Setting 2 before the restart makes the next boot run the updater instead of
                    // copying again.
                    rk.SetValue("ImageUpdate", Int32.Parse("2"));
                    HardwareAbstractionLayer.Instance.RestartComputer();
                }
                if (updateStatus == "2")
                {
                    showBeforeUpdate = true;
                    // The value is set to 3 before the updater starts, so a restart during the
                    // wait leads the next boot to the cleanup step.
                    rk.SetValue("ImageUpdate", Int32.Parse("3"));
                    Log.Instance.WriteLine("Running the update image programm", Log.Severity.Info);
                    String Parameters = " ";
                    System.Diagnostics.Process.Start("\\Windows\\UpdateImage.exe", Parameters);
                    // Waits 320 seconds; if execution gets past the wait, the value goes back to 2
                    // and the restart runs the updater again.
                    Thread.Sleep(320000);
                    rk.SetValue("ImageUpdate", Int32.Parse("2"));
                    HardwareAbstractionLayer.Instance.RestartComputer();
                }
                if (updateStatus == "3")
                {
                    File.Delete(IMAGE_FILEMANE);
                    File.Delete(TEMP_IMAGE_FILENAME);
                    rk.SetValue("ImageUpdate", Int32.Parse("0"));
                    StartupManager.Instance.RestoreToDefaultAndRestart(true, true, true);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // Only a failure in step 2 rewinds the value to 2, undoing the 3 written earlier;
                // a failure in step 1 leaves 1 in place, so the copy is tried again after the
                // restart.
                if (showBeforeUpdate)
                {
                    rk.SetValue("ImageUpdate", Int32.Parse("2"));
                }
                Log.Instance.WriteLine("Failed to update scanner image, Restarting:" + e.Message, Log.Severity.Error);
                HardwareAbstractionLayer.Instance.RestartComputer();
            }
        }

        internal static bool UpdateImage(string filename)
        {
            try
            {
                // The registry value is written only after the copy succeeds, so a failed copy
                // leaves no update pending; a missing registry key also ends in the catch below
                // and returns false.
                File.Delete(TEMP_IMAGE_FILENAME);
                File.Copy(filename, TEMP_IMAGE_FILENAME, true);
                RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\HCS", true);
                rk.SetValue("ImageUpdate", Int32.Parse("1"));
                // The display shows the update before the device restarts into step 1.
                LCDController.WriteLineAsync(3, "Updating Image");
                HardwareAbstractionLayer.Instance.RestartComputer();
                return true;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Failed to update scanner image, error:" + e.Message, Log.Severity.Error);
                return false;
            }
        }
    }
}
