/*
 * Takes the worker and the unfinished work row from its caller and only reads them. The order
 * number and operation code fill labelInfo, and _work.Id alone picks the VTbProdProcpol row that
 * Ukončit updates. labelTime follows the shared Time instance, whose tick calls timeTick once this
 * screen has registered its handler on load. No query runs before Ukončit, so Zpět leaves the
 * database as it was.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

namespace DrariNix
{
    /// <summary>
    /// In-progress screen: shows the worker's unfinished operation with the Time clock. Ukončit
    /// ends the operation and logs the worker out, Zpět closes without a change.
    /// </summary>
    public class ProbihajiciOperace : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Label labelTime;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.Button endBtn;

        private UserObject _user;
        private UserWorkStruct _work;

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
            this.statusLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelInfo = new System.Windows.Forms.Label();
            this.labelTime = new System.Windows.Forms.Label();
            this.closeBtn = new System.Windows.Forms.Button();
            this.endBtn = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.statusLabel.BackColor = System.Drawing.Color.Black;
            this.statusLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.statusLabel.Location = new System.Drawing.Point(0, 303);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(240, 18);
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label2.BackColor = System.Drawing.Color.Black;
            this.label2.Font = new System.Drawing.Font("Tahoma", 15F, System.Drawing.FontStyle.Regular);
            this.label2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(240, 25);
            this.label2.Text = "Probíhající operace";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelTime);
            this.panel1.Controls.Add(this.labelInfo);
            this.panel1.Location = new System.Drawing.Point(3, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(234, 233);
            // 
            // labelInfo
            // 
            this.labelInfo.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.labelInfo.Location = new System.Drawing.Point(14, 11);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(205, 150);
            // 
            // labelTime
            // 
            this.labelTime.Font = new System.Drawing.Font("Tahoma", 15F, System.Drawing.FontStyle.Bold);
            this.labelTime.Location = new System.Drawing.Point(14, 180);
            this.labelTime.Name = "labelTime";
            this.labelTime.Size = new System.Drawing.Size(205, 30);
            this.labelTime.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.closeBtn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.closeBtn.Location = new System.Drawing.Point(3, 268);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(77, 32);
            this.closeBtn.TabIndex = 14;
            this.closeBtn.Text = "Zpět";
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // endBtn
            // 
            this.endBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.endBtn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.endBtn.Location = new System.Drawing.Point(160, 268);
            this.endBtn.Name = "endBtn";
            this.endBtn.Size = new System.Drawing.Size(77, 32);
            this.endBtn.TabIndex = 15;
            this.endBtn.Text = "Ukončit";
            this.endBtn.Click += new System.EventHandler(this.endBtn_Click);
            // 
            // ProbihajiciOperace
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ClientSize = new System.Drawing.Size(240, 321);
            this.Controls.Add(this.endBtn);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "ProbihajiciOperace";
            this.Text = "ProbihajiciOperace";
            this.Load += new System.EventHandler(this.ProbihajiciOperace_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public ProbihajiciOperace(UserObject user, UserWorkStruct work)
        {
            InitializeComponent();

            _user = user;
            _work = work;

            statusLabel.Text = "Uživatel: " + _user.UserName;
            labelInfo.Text = "Číslo zak: " + work.ZakazkaCislo +
                            "\nOperace: " + work.OperationCode;
        }

        private void ProbihajiciOperace_Load(object sender, EventArgs e)
        {
            TopMost = true;
            MaximizeBox = true;

            // This screen's handler replaces the one of any earlier screen.
            Time.GetInstance(new EventHandler(timeTick));
            // Fills labelTime at once instead of leaving it blank until the first tick of the
            // shared Time instance.
            timeTick(this, EventArgs.Empty);
        }

        private void timeTick(object sender, EventArgs e)
        {
            // The backslashes make the colons literal characters in the custom format string.
            labelTime.Text = Time.GetInstance().ActTime.ToString(@"hh\:mm\:ss");
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// On failure the screen stays open and shows the error, as Loading does.
        /// </summary>
        private void endBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Result 5 takes the row out of loadUserWork's below-5 filter. The end is stored
                // in the forms that Loading uses for the start.
                SqlParameter[] endParam = {
                    new SqlParameter() { ParameterName = "@ID", Value = _work.Id },
                    new SqlParameter() { ParameterName = "@RefVPrResult", Value = 5 },
                    new SqlParameter() { ParameterName = "@VPrResultText", Value = "Ukončeno" }
                };

                // Style 8 of convert gives the time as hh:mi:ss text, so VPrEndTime gets only the
                // clock time while VPrEndDate gets the full GETDATE value. An ID that matches no
                // row changes nothing, and the success message still shows.
                SqlHelper.Query("UPDATE VTbProdProcpol SET RefVPrResult = @RefVPrResult, VPrResultText = @VPrResultText, " +
                    "VPrEndDate = GETDATE(), VPrEndTime = convert(varchar(10),getdate(),8) WHERE ID = @ID", endParam);

                InfoForm infoForm = new InfoForm("Změna úspěšně provedena.\nOdhlašování...");

                infoForm.ShowDialog();

                Close();
            }
            catch (Exception error)
            {
                InfoForm infoForm = new InfoForm(error.Message);

                infoForm.ShowDialog();
            }
        }
    }
}
