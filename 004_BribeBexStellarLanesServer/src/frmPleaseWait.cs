using System;
using System.Windows.Forms;


namespace BribeBex.StellarLanes.Server
{
    /// <summary>
    /// A small window shown while the server starts up.
    /// </summary>
    public class frmPleaseWait : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblPleaseWait;

        /// <summary>
        /// Constructors for the please wait window
        /// </summary>
        public frmPleaseWait()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates and lays out the window's controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPleaseWait = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblPleaseWait
            // 
            this.lblPleaseWait.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPleaseWait.Name = "lblPleaseWait";
            this.lblPleaseWait.Text = "Please wait...";
            this.lblPleaseWait.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmPleaseWait
            // 
            this.ClientSize = new System.Drawing.Size(200, 48);
            this.ControlBox = false;
            this.Controls.Add(this.lblPleaseWait);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmPleaseWait";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "App Server";
            this.ResumeLayout(false);
        }
    }//eoc frmPleaseWait
}
