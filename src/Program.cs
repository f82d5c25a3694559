/*
 * Caps the app at two running copies by taking a slot in a semaphore shared by name across
 * processes; if no slot is free it shows a notice and exits, otherwise it runs the main form.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace AutoTypeKeys
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            const int maxInstances = 2;
            using var semaphore = new Semaphore(maxInstances, maxInstances, "AutoTypeKeys_InstanceLimit");
            // A zero timeout makes this a non-blocking check, so a third launch fails at once
            // instead of waiting.
            if (!semaphore.WaitOne(0))
            {
                System.Windows.Forms.MessageBox.Show(
                    $"AutoTypeKeys はすでに{maxInstances}つ起動しています。",
                    "起動制限",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            try
            {
                ApplicationConfiguration.Initialize();
                Application.Run(new MainForm());
            }
            finally
            {
                // Releasing in finally frees this copy's slot even if the form throws.
                semaphore.Release();
            }
        }
    }
}
