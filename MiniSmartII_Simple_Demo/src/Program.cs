/*
 * Runs the Windows Forms message loop on a new MiniSmartII_Simple_Demo form.
 */
using System;
using System.Windows.Forms;

namespace MiniSmartII_Simple_Demo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MiniSmartII_Simple_Demo());
        }
    }
}
