namespace MiniSmartII_Simple_Demo
{
    partial class MiniSmartII_Simple_Demo
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rbUSB = new System.Windows.Forms.RadioButton();
            this.tbCOMPort = new System.Windows.Forms.TextBox();
            this.rbCOMM = new System.Windows.Forms.RadioButton();
            this.tbOutput = new System.Windows.Forms.TextBox();
            this.btnFirmwareVersion = new System.Windows.Forms.Button();
            this.btnICCStatus = new System.Windows.Forms.Button();
            this.btnPowerOffICC = new System.Windows.Forms.Button();
            this.btnPowerOnICC = new System.Windows.Forms.Button();
            this.btnGetTerminalData = new System.Windows.Forms.Button();
            this.btnSetTerminalData = new System.Windows.Forms.Button();
            this.btnGetVisaAid = new System.Windows.Forms.Button();
            this.btnSetVisaAid = new System.Windows.Forms.Button();
            this.btnListCAPKs = new System.Windows.Forms.Button();
            this.btnSetVisaCAPKs = new System.Windows.Forms.Button();
            this.btnCancelEMVTransaction = new System.Windows.Forms.Button();
            this.btnStartEMVTransaction = new System.Windows.Forms.Button();
            this.logOutput = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // rbUSB
            // 
            this.rbUSB.AutoSize = true;
            this.rbUSB.Checked = true;
            this.rbUSB.Location = new System.Drawing.Point(12, 12);
            this.rbUSB.Name = "rbUSB";
            this.rbUSB.Size = new System.Drawing.Size(47, 17);
            this.rbUSB.TabIndex = 51;
            this.rbUSB.TabStop = true;
            this.rbUSB.Text = "USB";
            this.rbUSB.UseVisualStyleBackColor = true;
            this.rbUSB.CheckedChanged += new System.EventHandler(this.rbUSB_CheckedChanged);
            // 
            // tbCOMPort
            // 
            this.tbCOMPort.Location = new System.Drawing.Point(130, 11);
            this.tbCOMPort.Name = "tbCOMPort";
            this.tbCOMPort.Size = new System.Drawing.Size(45, 20);
            this.tbCOMPort.TabIndex = 75;
            this.tbCOMPort.Text = "1";
            // 
            // rbCOMM
            // 
            this.rbCOMM.AutoSize = true;
            this.rbCOMM.Location = new System.Drawing.Point(77, 12);
            this.rbCOMM.Name = "rbCOMM";
            this.rbCOMM.Size = new System.Drawing.Size(52, 17);
            this.rbCOMM.TabIndex = 76;
            this.rbCOMM.Text = "COM:";
            this.rbCOMM.UseVisualStyleBackColor = true;
            this.rbCOMM.CheckedChanged += new System.EventHandler(this.rbCOMM_CheckedChanged);
            // 
            // tbOutput
            // 
            this.tbOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbOutput.BackColor = System.Drawing.SystemColors.HighlightText;
            this.tbOutput.Location = new System.Drawing.Point(12, 234);
            this.tbOutput.Multiline = true;
            this.tbOutput.Name = "tbOutput";
            this.tbOutput.ReadOnly = true;
            this.tbOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbOutput.Size = new System.Drawing.Size(374, 161);
            this.tbOutput.TabIndex = 77;
            // 
            // btnFirmwareVersion
            // 
            this.btnFirmwareVersion.Location = new System.Drawing.Point(12, 60);
            this.btnFirmwareVersion.Name = "btnFirmwareVersion";
            this.btnFirmwareVersion.Size = new System.Drawing.Size(183, 23);
            this.btnFirmwareVersion.TabIndex = 78;
            this.btnFirmwareVersion.Text = "Firmware Version";
            this.btnFirmwareVersion.UseVisualStyleBackColor = true;
            this.btnFirmwareVersion.Click += new System.EventHandler(this.btnFirmwareVersion_Click);
            // 
            // btnICCStatus
            // 
            this.btnICCStatus.Location = new System.Drawing.Point(201, 60);
            this.btnICCStatus.Name = "btnICCStatus";
            this.btnICCStatus.Size = new System.Drawing.Size(183, 23);
            this.btnICCStatus.TabIndex = 79;
            this.btnICCStatus.Text = "ICC Status";
            this.btnICCStatus.UseVisualStyleBackColor = true;
            this.btnICCStatus.Click += new System.EventHandler(this.btnICCStatus_Click);
            // 
            // btnPowerOffICC
            // 
            this.btnPowerOffICC.Location = new System.Drawing.Point(201, 89);
            this.btnPowerOffICC.Name = "btnPowerOffICC";
            this.btnPowerOffICC.Size = new System.Drawing.Size(183, 23);
            this.btnPowerOffICC.TabIndex = 81;
            this.btnPowerOffICC.Text = "Power Off ICC";
            this.btnPowerOffICC.UseVisualStyleBackColor = true;
            this.btnPowerOffICC.Click += new System.EventHandler(this.btnPowerOffICC_Click);
            // 
            // btnPowerOnICC
            // 
            this.btnPowerOnICC.Location = new System.Drawing.Point(12, 89);
            this.btnPowerOnICC.Name = "btnPowerOnICC";
            this.btnPowerOnICC.Size = new System.Drawing.Size(183, 23);
            this.btnPowerOnICC.TabIndex = 80;
            this.btnPowerOnICC.Text = "Power On ICC";
            this.btnPowerOnICC.UseVisualStyleBackColor = true;
            this.btnPowerOnICC.Click += new System.EventHandler(this.btnPowerOnICC_Click);
            // 
            // btnGetTerminalData
            // 
            this.btnGetTerminalData.Location = new System.Drawing.Point(201, 118);
            this.btnGetTerminalData.Name = "btnGetTerminalData";
            this.btnGetTerminalData.Size = new System.Drawing.Size(183, 23);
            this.btnGetTerminalData.TabIndex = 83;
            this.btnGetTerminalData.Text = "Get Terminal Data";
            this.btnGetTerminalData.UseVisualStyleBackColor = true;
            this.btnGetTerminalData.Click += new System.EventHandler(this.btnGetTerminalData_Click);
            // 
            // btnSetTerminalData
            // 
            this.btnSetTerminalData.Location = new System.Drawing.Point(12, 118);
            this.btnSetTerminalData.Name = "btnSetTerminalData";
            this.btnSetTerminalData.Size = new System.Drawing.Size(183, 23);
            this.btnSetTerminalData.TabIndex = 82;
            this.btnSetTerminalData.Text = "Set Terminal Data";
            this.btnSetTerminalData.UseVisualStyleBackColor = true;
            this.btnSetTerminalData.Click += new System.EventHandler(this.btnSetTerminalData_Click);
            // 
            // btnGetVisaAid
            // 
            this.btnGetVisaAid.Location = new System.Drawing.Point(201, 147);
            this.btnGetVisaAid.Name = "btnGetVisaAid";
            this.btnGetVisaAid.Size = new System.Drawing.Size(183, 23);
            this.btnGetVisaAid.TabIndex = 85;
            this.btnGetVisaAid.Text = "Get Visa Aid";
            this.btnGetVisaAid.UseVisualStyleBackColor = true;
            this.btnGetVisaAid.Click += new System.EventHandler(this.btnGetVisaAid_Click);
            // 
            // btnSetVisaAid
            // 
            this.btnSetVisaAid.Location = new System.Drawing.Point(12, 147);
            this.btnSetVisaAid.Name = "btnSetVisaAid";
            this.btnSetVisaAid.Size = new System.Drawing.Size(183, 23);
            this.btnSetVisaAid.TabIndex = 84;
            this.btnSetVisaAid.Text = "Set Visa AID";
            this.btnSetVisaAid.UseVisualStyleBackColor = true;
            this.btnSetVisaAid.Click += new System.EventHandler(this.btnSetVisaAid_Click);
            // 
            // btnListCAPKs
            // 
            this.btnListCAPKs.Location = new System.Drawing.Point(201, 176);
            this.btnListCAPKs.Name = "btnListCAPKs";
            this.btnListCAPKs.Size = new System.Drawing.Size(183, 23);
            this.btnListCAPKs.TabIndex = 87;
            this.btnListCAPKs.Text = "List CAPK's";
            this.btnListCAPKs.UseVisualStyleBackColor = true;
            this.btnListCAPKs.Click += new System.EventHandler(this.btnListCAPKs_Click);
            // 
            // btnSetVisaCAPKs
            // 
            this.btnSetVisaCAPKs.Location = new System.Drawing.Point(12, 176);
            this.btnSetVisaCAPKs.Name = "btnSetVisaCAPKs";
            this.btnSetVisaCAPKs.Size = new System.Drawing.Size(183, 23);
            this.btnSetVisaCAPKs.TabIndex = 86;
            this.btnSetVisaCAPKs.Text = "Set Visa CAPK's";
            this.btnSetVisaCAPKs.UseVisualStyleBackColor = true;
            this.btnSetVisaCAPKs.Click += new System.EventHandler(this.btnSetVisaCAPKs_Click);
            // 
            // btnCancelEMVTransaction
            // 
            this.btnCancelEMVTransaction.Location = new System.Drawing.Point(201, 205);
            this.btnCancelEMVTransaction.Name = "btnCancelEMVTransaction";
            this.btnCancelEMVTransaction.Size = new System.Drawing.Size(183, 23);
            this.btnCancelEMVTransaction.TabIndex = 89;
            this.btnCancelEMVTransaction.Text = "Cancel EMV Transction";
            this.btnCancelEMVTransaction.UseVisualStyleBackColor = true;
            this.btnCancelEMVTransaction.Click += new System.EventHandler(this.btnCancelEMVTransaction_Click);
            // 
            // btnStartEMVTransaction
            // 
            this.btnStartEMVTransaction.Location = new System.Drawing.Point(12, 205);
            this.btnStartEMVTransaction.Name = "btnStartEMVTransaction";
            this.btnStartEMVTransaction.Size = new System.Drawing.Size(183, 23);
            this.btnStartEMVTransaction.TabIndex = 88;
            this.btnStartEMVTransaction.Text = "Start EMV Transaction";
            this.btnStartEMVTransaction.UseVisualStyleBackColor = true;
            this.btnStartEMVTransaction.Click += new System.EventHandler(this.btnStartEMVTransaction_Click);
            // 
            // logOutput
            // 
            this.logOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.logOutput.BackColor = System.Drawing.SystemColors.HighlightText;
            this.logOutput.Location = new System.Drawing.Point(12, 401);
            this.logOutput.Multiline = true;
            this.logOutput.Name = "logOutput";
            this.logOutput.ReadOnly = true;
            this.logOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.logOutput.Size = new System.Drawing.Size(372, 173);
            this.logOutput.TabIndex = 90;
            // 
            // MiniSmartII_Simple_Demo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(398, 586);
            this.Controls.Add(this.logOutput);
            this.Controls.Add(this.btnCancelEMVTransaction);
            this.Controls.Add(this.btnStartEMVTransaction);
            this.Controls.Add(this.btnListCAPKs);
            this.Controls.Add(this.btnSetVisaCAPKs);
            this.Controls.Add(this.btnGetVisaAid);
            this.Controls.Add(this.btnSetVisaAid);
            this.Controls.Add(this.btnGetTerminalData);
            this.Controls.Add(this.btnSetTerminalData);
            this.Controls.Add(this.btnPowerOffICC);
            this.Controls.Add(this.btnPowerOnICC);
            this.Controls.Add(this.btnICCStatus);
            this.Controls.Add(this.btnFirmwareVersion);
            this.Controls.Add(this.tbOutput);
            this.Controls.Add(this.rbCOMM);
            this.Controls.Add(this.rbUSB);
            this.Controls.Add(this.tbCOMPort);
            this.Name = "MiniSmartII_Simple_Demo";
            this.Text = "MiniSmart II";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.RadioButton rbUSB;
        private System.Windows.Forms.TextBox tbCOMPort;
        private System.Windows.Forms.RadioButton rbCOMM;
        private System.Windows.Forms.TextBox tbOutput;
        private System.Windows.Forms.Button btnFirmwareVersion;
        private System.Windows.Forms.Button btnICCStatus;
        private System.Windows.Forms.Button btnPowerOffICC;
        private System.Windows.Forms.Button btnPowerOnICC;
        private System.Windows.Forms.Button btnGetTerminalData;
        private System.Windows.Forms.Button btnSetTerminalData;
        private System.Windows.Forms.Button btnGetVisaAid;
        private System.Windows.Forms.Button btnSetVisaAid;
        private System.Windows.Forms.Button btnListCAPKs;
        private System.Windows.Forms.Button btnSetVisaCAPKs;
        private System.Windows.Forms.Button btnCancelEMVTransaction;
        private System.Windows.Forms.Button btnStartEMVTransaction;
        private System.Windows.Forms.TextBox logOutput;
    }
}
