/*
 * Shows the running assembly's name and version in two labels, and its button closes the window.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace JalsaVik
{
    public partial class VersionForm : Form
    {
        public VersionForm()
        {
            InitializeComponent();

            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            labelName.Text = assemblyName.Name;
            // Version is appended in its default dotted string form.
            labelVersion.Text = "Version " + assemblyName.Version;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
