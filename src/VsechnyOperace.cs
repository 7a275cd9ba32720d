/*
 * Form that lists the operations of one production process and lets the user pick one. On load it
 * starts a 15-second background countdown and fills the grid from a query that follows the process
 * to its technology order and that order's operations. Enter or the select button stores the
 * chosen row's ID in IDOperace and closes the form. The back button or the countdown closes it
 * without a choice, leaving IDOperace at -1. Closing stops the countdown thread.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace DrariNix
{
	/// <summary>
	/// Summary description for VsechnyOperace.
	/// </summary>
	public class VsechnyOperace : System.Windows.Forms.Form
	{
		#region Variables
		/// <summary>
		/// Milliseconds until the form closes by itself; passed to the worker in startTimer.
		/// </summary>
		private const int LOGIN_TIME = 15000;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label label2;

		private UserObject _user;
		private int _idProc;
		private System.Data.DataTable _operace;
        private System.Windows.Forms.DataGrid dataGridOperace;
        private System.Windows.Forms.Button buttonSelect;
        private System.Windows.Forms.Button buttonBack;
        private BackgroundWorker _worker;
		private System.Threading.Thread _workerThread;
        private System.ComponentModel.IContainer components;

        public int IDOperace { get; set; }
        #endregion

        #region Constructors and Destructor
        public VsechnyOperace(UserObject user, int idProc)
		{
			InitializeComponent();
			
			_user = user;
			_idProc = idProc;
            this.Closing +=new System.ComponentModel.CancelEventHandler(onClosing);

            statusLabel.Text = "Uživatel: " + _user.UserName;

            this.KeyDown += new KeyEventHandler(VsechnyOperace_KeyDown);
            // -1 stays if the form closes without a valid row being chosen.
            IDOperace = -1;
		}

        /// <summary>
        /// Works even while the grid has focus, because InitializeComponent sets KeyPreview.
        /// </summary>
        private void VsechnyOperace_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                selectOperace();
        }

        // exit
		private void End(object sender, System.EventArgs e)
		{
			// BeginInvoke queues Logout on the form's UI thread, so the dialog and Close run there
			// whichever thread raises WorkerDone.
			this.BeginInvoke(new System.Action(Logout));
		}

        // shows closing info and closes the form
		private void Logout()
		{
			InfoForm inf = new InfoForm("Zavírání...");

			// ShowDialog blocks until the info form closes, and only then is this form closed.
			inf.ShowDialog();
            this.Close();
		}

        //start login counter
		private void startTimer()
		{
			_worker = new BackgroundWorker(LOGIN_TIME, new BackgroundWorker.WorkDelegate(TimerRunning), this);
			_worker.WorkerDone += new EventHandler(End);
			// DoWork runs on its own thread so the countdown does not block the UI.
			_workerThread = new System.Threading.Thread(_worker.DoWork);
			_workerThread.Start();
		}

        // do nothing just let the thread run
        public void TimerRunning(){}

        // stop login counter
		private void stopTimer()
		{
			_worker.RequestStop();
			// Waits at most 500 ms, and closing goes on even if the thread has not ended. Relies
			// on startTimer having set both fields in Load.
			_workerThread.Join(500);
		}

        // back button closes the form
        private void buttonBack_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
       
        #endregion

        #region Form Event Handlers

        private void VsechnyOperace_Load(object sender, EventArgs e)
        {
            try
            {
                // The countdown starts before loading, so it also runs while the query is slow; a
                // load failure is shown, but the form stays open until the countdown or the user
                // closes it.
                startTimer();

                this.TopMost = true;
                this.MaximizeBox = true;

                loadDataToGrid();
            }
            catch (Exception ex)
            {
                InfoForm inf = new InfoForm("CHYBA: Nebyly načteny žádné operace: " + ex.Message);
                inf.ShowDialog(); 
            }
        }
        #endregion
        #region Private Methods

        private void selectOperace()
        {
            // get id of selected operace; an order without operations still gets one row from the
            // left joins, with a null ID, and selects nothing
            if (_operace != null && dataGridOperace.CurrentRowIndex >= 0 &&
                            dataGridOperace.CurrentRowIndex < _operace.Rows.Count &&
                            !(_operace.Rows[dataGridOperace.CurrentRowIndex]["ID"] is DBNull))
            {
                IDOperace = int.Parse(_operace.Rows[dataGridOperace.CurrentRowIndex]["ID"].ToString());
            }

            // Closes in every case, so a press with no valid row ends the form with IDOperace
            // still -1.
            this.Close();
        }

        /// <summary>
        /// Load all operations of process with _idProc (Technology order operations)
        /// </summary>
        /// <returns>result</returns>
        private DataTable loadVsechnyOperace()
        {
            // Passing _idProc as @ID keeps the value out of the SQL text.
            SqlParameter[] sqlParams = new SqlParameter[] { new SqlParameter() };
            sqlParams[0].ParameterName = "@ID";
            sqlParams[0].Value = _idProc;

            DataTable dtOperace = SqlHelper.Query(@"select VTbOPERS.*
                                        from VTbProdProc 
                                        left join VTbTECHORD on VTbTECHORD.ID=VTbProdProc.VPrTechOrdID
                                        left join VTbTECHORDpol on VTbTECHORDpol.RefAg=VTbTECHORD.ID
                                        left join VTbOPERS on VTbOPERS.ID=VTbTECHORDpol.VPrOpID
                                        where VTbProdProc.ID=@ID", sqlParams);

            // Zero rows means no VTbProdProc row has this ID; for any existing process the left
            // joins give at least one row, with null VTbOPERS columns when the order has no
            // operations.
            if (dtOperace == null || dtOperace.Rows.Count < 1)
            {
                InfoForm inf = new InfoForm("Nebyly načteny žádné operace!");
                inf.ShowDialog();
                return null;
            }

            return dtOperace;
        }

        #endregion

        private void onClosing(object sender, EventArgs e)
        {
            // Runs on every close path, including the Close in Logout.
            stopTimer();
        }

        private void loadDataToGrid()
        {
            _operace = loadVsechnyOperace();
            if (_operace == null || _operace.Rows.Count < 1)
            {
                dataGridOperace.DataSource = null;
                return;
            }

            dataGridOperace.DataSource = _operace;

            DataGridTableStyle ts = new DataGridTableStyle();
            // The style applies only when MappingName matches the bound table's name.
            ts.MappingName = _operace.TableName;

            DataGridTextBoxColumn tbColumn = new DataGridTextBoxColumn();
            tbColumn.Width = -1;
            tbColumn.MappingName = "ID";
            tbColumn.HeaderText = "ID";

            ts.GridColumnStyles.Add(tbColumn);

            DataGridTextBoxColumn tbColumn2 = new DataGridTextBoxColumn();
            // For example, with the designer width of 233 the name column gets 208.
            tbColumn2.Width = dataGridOperace.Width - 25;
            tbColumn2.MappingName = "VPrName";
            tbColumn2.HeaderText = "Operace";

            ts.GridColumnStyles.Add(tbColumn2);

            // Clearing first keeps a single style if the grid is loaded again.
            dataGridOperace.TableStyles.Clear();
            dataGridOperace.TableStyles.Add(ts);
        }

        private void buttonSelect_Click(object sender, EventArgs e)
        {
            selectOperace();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.statusLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.dataGridOperace = new System.Windows.Forms.DataGrid();
            this.buttonSelect = new System.Windows.Forms.Button();
            this.buttonBack = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.statusLabel.BackColor = System.Drawing.Color.Black;
            this.statusLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.statusLabel.Location = new System.Drawing.Point(0, 303);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(240, 18);
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.BackColor = System.Drawing.Color.Black;
            this.label2.Font = new System.Drawing.Font("Tahoma", 15F, System.Drawing.FontStyle.Regular);
            this.label2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(240, 25);
            this.label2.Text = "Všechny operace";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // dataGridOperace
            // 
            this.dataGridOperace.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridOperace.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.dataGridOperace.Location = new System.Drawing.Point(3, 28);
            this.dataGridOperace.Name = "dataGridOperace";
            this.dataGridOperace.Size = new System.Drawing.Size(233, 234);
            this.dataGridOperace.TabIndex = 4;
            // 
            // buttonSelect
            // 
            this.buttonSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelect.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.buttonSelect.Location = new System.Drawing.Point(159, 268);
            this.buttonSelect.Name = "buttonSelect";
            this.buttonSelect.Size = new System.Drawing.Size(77, 32);
            this.buttonSelect.TabIndex = 14;
            this.buttonSelect.Text = "Vybrat";
            this.buttonSelect.Click += new System.EventHandler(this.buttonSelect_Click);
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonBack.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.buttonBack.Location = new System.Drawing.Point(3, 268);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(77, 32);
            this.buttonBack.TabIndex = 13;
            this.buttonBack.Text = "Zpět";
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            // 
            // VsechnyOperace
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ClientSize = new System.Drawing.Size(240, 321);
            this.Controls.Add(this.buttonSelect);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.dataGridOperace);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "VsechnyOperace";
            this.Text = "VsechnyOperace";
            this.Load += new System.EventHandler(this.VsechnyOperace_Load);
            this.ResumeLayout(false);
        }

        #endregion
	}
}
