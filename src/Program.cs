/*
 * Shows a window with a drop-down of existing databases and, beneath it, the server's data
 * location, both read through the connection string passed as the first argument.
 */
using System;
using System.Windows.Forms;

namespace Garrotro.ProjectMate.Setup
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ComboBox combo = new ComboBox();
            // Throws if started without an argument.
            Common.FillComboWithExistingDatabases(combo, args[0]);
            Label label = new Label();
            label.Dock = DockStyle.Bottom;
            label.Text = Common.GetDataLocation(args[0]);
            Form form = new Form();
            form.Controls.Add(combo);
            form.Controls.Add(label);
            Application.Run(form);
        }
    }
}
