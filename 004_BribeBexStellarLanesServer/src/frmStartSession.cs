using System;
using System.Windows.Forms;


namespace BribeBex.StellarLanes.Server
{
    /// <summary>
    /// Asks the operator for the name of a new session. ShowDialog returns DialogResult.Yes on OK.
    /// </summary>
    public class frmStartSession : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblSessionName;
        private System.Windows.Forms.TextBox txtSessionName;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;

        /// <summary>
        /// Constructors for the start session dialog
        /// </summary>
        public frmStartSession()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates and lays out the dialog's controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblSessionName = new System.Windows.Forms.Label();
            this.txtSessionName = new System.Windows.Forms.TextBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSessionName
            // 
            this.lblSessionName.Location = new System.Drawing.Point(8, 12);
            this.lblSessionName.Name = "lblSessionName";
            this.lblSessionName.Size = new System.Drawing.Size(92, 16);
            this.lblSessionName.Text = "Session name:";
            // 
            // txtSessionName
            // 
            this.txtSessionName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSessionName.Location = new System.Drawing.Point(100, 8);
            this.txtSessionName.Name = "txtSessionName";
            this.txtSessionName.Size = new System.Drawing.Size(172, 20);
            this.txtSessionName.TabIndex = 0;
            // 
            // cmdOK
            // 
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.cmdOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdOK.Location = new System.Drawing.Point(136, 40);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(64, 24);
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Text = "OK";
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdCancel.Location = new System.Drawing.Point(208, 40);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(64, 24);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancel";
            // 
            // frmStartSession
            // 
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(280, 72);
            this.Controls.Add(this.lblSessionName);
            this.Controls.Add(this.txtSessionName);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmStartSession";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Start Session";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The name of the new session
        /// </summary>
        public string SessionName
        {
            get { return txtSessionName.Text; }
            set { txtSessionName.Text = value; }
        }
    }//eoc frmStartSession
}
