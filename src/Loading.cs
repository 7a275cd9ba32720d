/*
 * Shows one operation of an order to the signed-in user, counts down with a progress bar, and then
 * records the start of the operation in the database. A worker thread started in Loading_Load
 * calls UpdateProgressBar until it finishes, and End then runs RunOperation unless a button
 * stopped the worker first. Zahájit stops the worker and starts at once, while Zrušit stops it and
 * closes with Canceled set. RunOperation closes the form only when InsertOperation succeeds; on an
 * error it shows the message and the form stays open with both buttons usable.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace DrariNix
{
    public class Loading : Form
    {
        /// <summary>
        /// Wait length handed to the worker for the countdown.
        /// </summary>
        private const int LOAD_TIME = 10000;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.ProgressBar progressBarLoad;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.Button buttonRun;

        private UserObject _user;
        private OperationStruct _opStruct;

        private BackgroundWorker _worker;
        private Thread _workerThread;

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
            this.progressBarLoad = new System.Windows.Forms.ProgressBar();
            this.labelInfo = new System.Windows.Forms.Label();
            this.closeBtn = new System.Windows.Forms.Button();
            this.buttonRun = new System.Windows.Forms.Button();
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
            this.label2.Text = "Načítání operace";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.progressBarLoad);
            this.panel1.Controls.Add(this.labelInfo);
            this.panel1.Location = new System.Drawing.Point(3, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(234, 233);
            // 
            // progressBarLoad
            // 
            this.progressBarLoad.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBarLoad.Location = new System.Drawing.Point(14, 200);
            this.progressBarLoad.Name = "progressBarLoad";
            this.progressBarLoad.Size = new System.Drawing.Size(205, 20);
            // 
            // labelInfo
            // 
            this.labelInfo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labelInfo.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.labelInfo.Location = new System.Drawing.Point(14, 11);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(205, 176);
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.closeBtn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.closeBtn.Location = new System.Drawing.Point(3, 268);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(77, 32);
            this.closeBtn.TabIndex = 14;
            this.closeBtn.Text = "Zrušit";
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // buttonRun
            // 
            this.buttonRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonRun.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.buttonRun.Location = new System.Drawing.Point(160, 267);
            this.buttonRun.Name = "buttonRun";
            this.buttonRun.Size = new System.Drawing.Size(77, 32);
            this.buttonRun.TabIndex = 15;
            this.buttonRun.Text = "Zahájit";
            this.buttonRun.Click += new System.EventHandler(this.buttonRun_Click);
            // 
            // Loading
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ClientSize = new System.Drawing.Size(240, 321);
            this.Controls.Add(this.buttonRun);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "Loading";
            this.Text = "Loading";
            this.Load += new System.EventHandler(this.Loading_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Set to true only by Zrušit. A successful run or a failed one leaves it false, so a
        /// caller can read it after ShowDialog.
        /// </summary>
        public Boolean Canceled { get; set; }

        public Loading(UserObject user, OperationStruct opStruct)
        {
            InitializeComponent();

            _user = user;
            _opStruct = opStruct;
            progressBarLoad.Value = 0;
            this.Closing += new CancelEventHandler(onClosing);
            Canceled = false;

            statusLabel.Text = "Uživatel: " + _user.UserName;
            labelInfo.Text = "Číslo zak: " + opStruct.CisloZakazky + 
                            "\nNázev zak: " + opStruct.NazevZakazky + 
                            "\nNázev operace: " + opStruct.Name +
                            "\nStav operace: " + opStruct.Stav;
        }

        /// <summary>
        /// Maximum is left at the ProgressBar default of 100 and Value may not exceed it, so a call
        /// that would go past 100 throws.
        /// </summary>
        public void UpdateProgressBar()
        {
            progressBarLoad.Value = progressBarLoad.Value + 1;
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            _worker.RequestStop();

            InfoForm infoForm = new InfoForm("Operace zrušena.");

            infoForm.ShowDialog();
            infoForm.Dispose();

            Canceled = true;

            Close();
        }

        private void buttonRun_Click(object sender, EventArgs e)
        {
            _worker.RequestStop();

            RunOperation();
        }

        private void onClosing(object sender, EventArgs e)
        {
            // Waits at most 500 ms for the worker thread; after that the form closes whether or
            // not the thread has ended.
            _workerThread.Join(500);
        }

        private void End(object sender, EventArgs e)
        {
            // BeginInvoke runs RunOperation on the form's own thread, where its dialog and Close
            // must run, unless Zahájit or Zrušit has stopped the worker before it gets there.
            BeginInvoke(new MethodInvoker(delegate { if (!_worker.StopRequested) RunOperation(); }));
        }

        private void RunOperation()
        {
            try
            {
                InsertOperation();

                InfoForm infoForm = new InfoForm("Změna úspěšně provedena.\nOdhlašování...");

                infoForm.ShowDialog();
                infoForm.Dispose();

                Close();
            }
            catch (Exception error)
            {
                InfoForm infoForm = new InfoForm(error.Message);

                infoForm.ShowDialog();
                infoForm.Dispose();
            }
        }

        private void InsertOperation()
        {
            // Next OrderFld for this process is MAX+1 of its existing rows, or 1 when it has none,
            // because NULL+1 is NULL and ISNULL turns it into 1. For rows numbered 1 to 3 this
            // gives 4.
            SqlParameter[] ordfldParam = { new SqlParameter() };
            ordfldParam[0].ParameterName = "@RefAg";
            ordfldParam[0].Value = _opStruct.IdProcesu;

            Int32 ordfld = 1;
            DataTable ordfldTable = SqlHelper.Query("SELECT ISNULL((SELECT MAX(OrderFld) FROM VtbProdProcpol WHERE RefAg=@RefAg)+1,1)", ordfldParam);
            // If the query returns no table or no row, ordfld keeps its default of 1.
            if (ordfldTable != null && ordfldTable.Rows.Count != 0)
            {
                ordfld = (Int32)ordfldTable.Rows[0][0];
            }

            // GETDATE fills the start date, and convert style 8 fills the start time as hh:mm:ss.
            // RefVPrResult 1 together with the text Probíhá marks the row as in progress.
            String query = "INSERT INTO VTbProdProcpol(RefAg, RefVPrWorker, VPrOperationId, VPrOperationName, VPrStartDate, VPrStartTime, RefVPrResult, OrderFld, VPrResultText, VPrUmisteni) " +
                "VALUES(@RefAg, @RefVPrWorker, @VPrOperationId, @VPrOperationName, GETDATE(), convert(varchar(10),getdate(),8), @RefVPrResult, @OrderFld, @VPrResultText, @VPrUmisteni);";

            // RefVPrWorker gets the worker's login code from UserObject.Const, the same value
            // Login.loadUserWork filters on. Result 1 is below that method's limit of 5, so after
            // this insert the worker's next login finds the row as unfinished work. Null strings
            // are sent as empty strings.
            SqlParameter[] insertParam = {
                new SqlParameter() { ParameterName = "@RefAg", Value = _opStruct.IdProcesu },
                new SqlParameter() { ParameterName = "@RefVPrWorker", Value = _user.Const ?? String.Empty },
                new SqlParameter() { ParameterName = "@VPrOperationId", Value = _opStruct.Id },
                new SqlParameter() { ParameterName = "@VPrOperationName", Value = _opStruct.Name ?? String.Empty },
                new SqlParameter() { ParameterName = "@RefVPrResult", Value = 1 },
                new SqlParameter() { ParameterName = "@OrderFld", Value = ordfld },
                new SqlParameter() { ParameterName = "@VPrResultText", Value = "Probíhá" },
                new SqlParameter() { ParameterName = "@VPrUmisteni", Value = _opStruct.Umisteni ?? String.Empty }
            };

            SqlHelper.Query(query, insertParam);
        }

        private void Loading_Load(object sender, EventArgs e)
        {
            TopMost = true;
            MaximizeBox = true;

            _worker = new BackgroundWorker(LOAD_TIME, UpdateProgressBar, this);
            _worker.WorkerDone += new EventHandler(End);

            _workerThread = new Thread(_worker.DoWork);
            _workerThread.Start();
        }
    }
}
