/*
 * Runs Form1 in the Windows Forms message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace ic35_capture_cs
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
