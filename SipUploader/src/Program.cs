/*
 * Runs the application as a single instance. It starts JIT profile recording, then takes a named
 * mutex without waiting. If another process holds the mutex, it shows a message and exits.
 * Otherwise it runs MainForm and releases the mutex once the form closes.
 */
using System;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SipUploader
{
    internal static class Program
    {
        [DllImport("user32.dll")]
        static extern IntPtr SetProcessDPIAware();
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            ProfileOptimization.SetProfileRoot(Environment.CurrentDirectory);
            // The profile file sits in the current directory and is named after the executable, so
            // SipUploader.exe records to SipUploader.JIT.Profile.
            ProfileOptimization.StartProfile(Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".JIT.Profile");
            string mutexName = "SipUploader";
            Mutex mutex = new Mutex(false, mutexName);
            bool hasHandle = false;
            try
            {
                try
                {
                    // A timeout of 0 tests the mutex once and returns at once instead of blocking.
                    hasHandle = mutex.WaitOne(0, false);
                }
                catch (AbandonedMutexException)
                {
                    // If a process ended while holding the mutex, ownership still passes to this
                    // process.
                    hasHandle = true;
                }
                if (!hasHandle)
                {
                    MessageBox.Show("SipUploaderの多重起動はできません");
                    return;
                }
                SetProcessDPIAware();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.Run(new MainForm());
            }
            finally
            {
                // Only the owner may release the mutex, so a process that failed to acquire it
                // just closes the handle.
                if (hasHandle) mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
