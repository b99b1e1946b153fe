/*
 * Starts the application by running the VIP grade form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Torvoza.Vip
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new VipGradeForm());
        }
    }
}
