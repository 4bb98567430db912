/*
 * A log list window that starts with its Close button and control box off, so the user cannot
 * dismiss it; UnLock is the only code here that turns both on, and it also re-enables the owning
 * FormMain and has it recheck its buttons.
 */
using System;
using System.Windows.Forms;

namespace x2xbook
{
    /// <summary>
    /// Log window of the export: lists the lines FormMain writes while MyBase2Html.exe runs. It
    /// cannot be closed until UnLock, which gives the disabled main form back to the user.
    /// </summary>
    public class FormCMDProcess : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListBox lbLogs;
        private System.Windows.Forms.Button btnClose;
        private FormMain mainForm;

        public FormCMDProcess(FormMain mainForm)
        {
            InitializeComponent();
            this.mainForm = mainForm;
        }

        private void InitializeComponent()
        {
            this.lbLogs = new System.Windows.Forms.ListBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbLogs
            // 
            this.lbLogs.Location = new System.Drawing.Point(8, 8);
            this.lbLogs.Name = "lbLogs";
            this.lbLogs.Size = new System.Drawing.Size(464, 212);
            this.lbLogs.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.Enabled = false;
            this.btnClose.Location = new System.Drawing.Point(392, 228);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 24);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // FormCMDProcess
            // 
            this.ClientSize = new System.Drawing.Size(480, 260);
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.Controls.Add(this.lbLogs);
            this.Controls.Add(this.btnClose);
            this.Name = "FormCMDProcess";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Export";
            this.ResumeLayout(false);
        }

        public void AddLog(string msg)
        {
            lbLogs.Items.Add(msg);
            // Selecting the newest item scrolls the list so the latest line stays in view.
            lbLogs.SelectedIndex = lbLogs.Items.Count - 1;
        }

        public void UnLock()
        {
            mainForm.Enabled = true;
            mainForm.checkReady();
            this.btnClose.Enabled = true;
            this.ControlBox = true;
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
