/*
 * Shows a fixed-size dialog that names the program and the version of the running assembly, and
 * closes when OK is clicked or Enter is pressed.
 */
using System.Reflection;
using System.Windows.Forms;

namespace SuperMag.Forms
{
    /// <summary>
    /// AboutForm: the program's name and version
    /// </summary>
    public class AboutForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Button buttonOk;
        /// <summary>
        /// constructor
        /// </summary>
        public AboutForm()
        {
            // The name and version come from the running assembly at construction time, so the
            // label always matches the build that is loaded.
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            this.labelName = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.labelName.Location = new System.Drawing.Point(12, 12);
            this.labelName.Size = new System.Drawing.Size(216, 40);
            // The newline splits the text into two lines, which the 40-pixel-high label has room
            // for.
            this.labelName.Text = "Super Magnifier (" + assembly.Name + ")\nVersion " + assembly.Version;
            this.buttonOk.Location = new System.Drawing.Point(84, 60);
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // As the AcceptButton, OK is also clicked by Enter, so that key closes the dialog too.
            this.AcceptButton = this.buttonOk;
            this.ClientSize = new System.Drawing.Size(240, 96);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.buttonOk);
            // A fixed border with no maximize or minimize box keeps the 240 by 96 layout from
            // being resized.
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About Super Magnifier";
        }
        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
