/*
 * Allows one running copy: a named mutex keyed on the product name decides whether Main runs the
 * login form or just shows a message box.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex
{
    static class Program
    {
        static Mutex m;
        /// <summary>
        /// Điểm chính cho ứng dụng.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool instanceCountOne = false;
            // The out flag is true only in the first process, which owns the mutex until the login
            // form's loop ends and then releases it.
            m = new System.Threading.Mutex(true, Application.ProductName.ToString(), out instanceCountOne);
            if (instanceCountOne)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new LoginForm());
                m.ReleaseMutex();
            }
            else
            {
                MessageBox.Show("Chương trình vẫn đang chạy dưới khay hệ thống");
            }
        }
    }
}
