/*
 * Shows a borderless, topmost message screen that closes itself after a fixed wait. On load it
 * starts a worker on a separate thread, passing TIME and the empty Count callback. When the worker
 * raises WorkerDone, End queues Close onto the form's thread, and closing waits for that thread to
 * end.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace DrariNix
{
    public class InfoForm : Form
    {
        /// <summary>
        /// Wait length handed to the worker; Loading passes 10000 in the same place.
        /// </summary>
        private const int TIME = 2000;

        private String _info;

        private BackgroundWorker _worker;
        private Thread _workerThread;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelInfo;

        public InfoForm(String info)
        {
            InitializeComponent();
            _info = info;
            this.Closing += new CancelEventHandler(onClosing);
        }

        private void InfoForm_Load(object sender, EventArgs e)
        {
            TopMost = true;
            MaximizeBox = true;

            labelInfo.Text = _info;

            _worker = new BackgroundWorker(TIME, Count, this);
            _worker.WorkerDone += new EventHandler(End);

            _workerThread = new Thread(_worker.DoWork);
            _workerThread.Start();
        }

        private void onClosing(object sender, EventArgs e)
        {
            // Join has no timeout here, so closing blocks until the worker thread has returned.
            _workerThread.Join();
        }

        private void End(object sender, EventArgs e)
        {
            // BeginInvoke queues Close onto the form's own thread, because WorkerDone may be
            // raised on the worker thread where Close cannot be called directly.
            BeginInvoke(new MethodInvoker(Close));
        }

        public void Count()
        {
            //Nothing
        }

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
            this.label2.Text = "Informace";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelInfo);
            this.panel1.Location = new System.Drawing.Point(3, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(234, 272);
            // 
            // labelInfo
            // 
            this.labelInfo.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.labelInfo.Location = new System.Drawing.Point(15, 22);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(202, 231);
            // 
            // InfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ClientSize = new System.Drawing.Size(240, 321);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "InfoForm";
            this.Text = "InfoForm";
            this.Load += new System.EventHandler(this.InfoForm_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
