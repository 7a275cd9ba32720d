/*
 * Signs a worker in by a code typed into the text box or read by the barcode scanner, then opens
 * the next screen for that worker. login looks the code up in VTbWorkers and asks loadUserWork for
 * an unfinished operation row under the same code. It opens Operace when there is no such row, or
 * ProbihajiciOperace with that row when there is one. After each attempt the box is cleared and
 * refocused so the next worker can sign in on the same screen. The file also defines the small
 * data holders the screens pass around.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using BarcodeScanner;

namespace DrariNix
{
    public class Login : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox loginTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.Button loginBtn;
        private System.Windows.Forms.Label label2;

        private UserObject _user;
        /// <summary>
        /// Set to true only by the Konec button, just before closing.
        /// </summary>
        public bool back;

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
            this.panel1 = new System.Windows.Forms.Panel();
            this.loginTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.closeBtn = new System.Windows.Forms.Button();
            this.loginBtn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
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
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.Controls.Add(this.loginTextBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(3, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(234, 45);
            // 
            // loginTextBox
            // 
            this.loginTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.loginTextBox.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.loginTextBox.Location = new System.Drawing.Point(73, 9);
            this.loginTextBox.Name = "loginTextBox";
            this.loginTextBox.Size = new System.Drawing.Size(152, 26);
            this.loginTextBox.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 20);
            this.label1.Text = "Login";
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.closeBtn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.closeBtn.Location = new System.Drawing.Point(3, 268);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(77, 32);
            this.closeBtn.TabIndex = 10;
            this.closeBtn.Text = "Konec";
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // loginBtn
            // 
            this.loginBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.loginBtn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.loginBtn.Location = new System.Drawing.Point(160, 268);
            this.loginBtn.Name = "loginBtn";
            this.loginBtn.Size = new System.Drawing.Size(77, 32);
            this.loginBtn.TabIndex = 9;
            this.loginBtn.Text = "Přihlásit";
            this.loginBtn.Click += new System.EventHandler(this.loginBtn_Click);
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
            this.label2.Text = "Přihlášení";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ClientSize = new System.Drawing.Size(240, 321);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.loginBtn);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "Login";
            this.Text = "Login";
            this.Load += new System.EventHandler(this.Login_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public Login()
        {
            InitializeComponent();
            back = false;

            _user = new UserObject();

            // The form's KeyDown sees keys typed into the text box only because KeyPreview is
            // turned on in InitializeComponent.
            this.KeyDown += new KeyEventHandler(Login_KeyDown);
            this.Closing += new CancelEventHandler(Login_Closing);
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            end();
        }

        private void loginBtn_Click(object sender, EventArgs e)
        {
            login();
        }

        private void Login_Load(object sender, EventArgs e)
        {
            TopMost = true;
            MaximizeBox = true;

            loginTextBox.Focus();
        }

        private void Login_KeyDown(object sender, KeyEventArgs e)
        {
            string code;
            // Key value 238 starts a scan. A successful read goes through barcodeReaded, which
            // fills the box and signs in as if the code had been typed.
            if (e.KeyValue == 238)
            {
                if (Scanner.getScanner().StartScan(out code))
                {
                    barcodeReaded(code);
                }
            }

            if(e.KeyCode == Keys.Enter)
            {
                login();
            }
        }

        private void Login_Closing(object sender, CancelEventArgs e)
        {
        }

        private void barcodeReaded(string code)
        {
            loginTextBox.Text = code;
            login();
        }

        private void login()
        {
            try
            {
                // An empty box skips the lookup and only clears and refocuses the box.
                if (!String.IsNullOrEmpty(loginTextBox.Text))
                {
                    SqlParameter[] loginParam = { new SqlParameter() };
                    loginParam[0].ParameterName = "@Kod";
                    loginParam[0].Value = loginTextBox.Text;

                    DataTable loginTable = SqlHelper.Query("SELECT ID, VPrName FROM VTbWorkers WHERE VPrCode = @Kod", loginParam);

                    if (loginTable != null && loginTable.Rows.Count != 0)
                    {
                        // Const is given the typed code, not the ID column, and both loadUserWork
                        // and Loading.InsertOperation use it as RefVPrWorker.
                        UserWorkStruct wStruct = loadUserWork(new UserObject(loginTable.Rows[0]["VPrName"].ToString(), loginTable.Rows[0]["ID"].ToString(), loginTextBox.Text));

                        // loadUserWork always returns an object, so an empty Id is what sends the
                        // worker to the operation menu.
                        if (wStruct == null || String.IsNullOrEmpty(wStruct.Id))
                        {
                            Operace operaceMenu = new Operace(new UserObject(loginTable.Rows[0]["VPrName"].ToString(), loginTable.Rows[0]["ID"].ToString(), loginTextBox.Text));

                            operaceMenu.ShowDialog();
                            operaceMenu.Dispose();
                        }
                        else
                        {
                            ProbihajiciOperace probihajiciMenu = new ProbihajiciOperace(new UserObject(loginTable.Rows[0]["VPrName"].ToString(), loginTable.Rows[0]["ID"].ToString(), loginTextBox.Text), wStruct);

                            probihajiciMenu.ShowDialog();
                            probihajiciMenu.Dispose();
                        }
                    }
                    else
                    {
                        InfoForm iform = new InfoForm("Pracovník nenalezen!\nOdhlašování...");

                        iform.ShowDialog();
                        iform.Dispose();
                    }
                }

                // Reached for both a found and an unknown worker, once the opened dialog has
                // closed. On an exception the catch runs instead, and the typed code stays in the
                // box.
                loginTextBox.Text = String.Empty;

                loginTextBox.Focus();
            }
            catch (Exception error)
            {
                InfoForm iform = new InfoForm(error.Message);
                iform.ShowDialog();
                iform.Dispose();
            }
        }

        private void end()
        {
            back = true;
            Close();
        }

        private UserWorkStruct loadUserWork(UserObject user)
        {
            SqlParameter[] loginParam = { new SqlParameter() };
            loginParam[0].ParameterName = "@ID";
            loginParam[0].Value = user.Const;

            UserWorkStruct wStruct = new UserWorkStruct();

            // Returns the first row the query yields among this worker's operations whose result
            // is below 5 or not set; with no ORDER BY, the server decides which row comes first.
            // The PRO prefix is removed from the order number, so PRO123 becomes 123. With no row
            // all three fields stay empty, and a failing column read leaves the remaining fields
            // empty too.
            DataTable prProcTable = SqlHelper.Query("SELECT VTbProdProcpol.ID, replace(VTbProdProc.Cislo, 'PRO', '') as ZakazkaCislo, VTbProdProcpol.VPrOperationCode " +
                    "FROM VTbProdProcPol " +
                    "left join VTbProdProc on VTbProdProc.ID=VTbProdProcpol.RefAg " +
                    "WHERE (RefVPrResult<5 or RefVPrResult is null) and RefVPrWorker = @ID", loginParam);

            if (prProcTable != null && prProcTable.Rows.Count > 0)
            {
                try
                {
                    wStruct.Id = prProcTable.Rows[0]["ID"].ToString();
                    wStruct.ZakazkaCislo = prProcTable.Rows[0]["ZakazkaCislo"].ToString();
                    wStruct.OperationCode = prProcTable.Rows[0]["VPrOperationCode"].ToString();
                }
                catch { }
            }

            return wStruct;
        }
    }

    /// <summary>
    /// The worker's unfinished operation row, as loadUserWork reads it. Empty fields mean none.
    /// </summary>
    public class UserWorkStruct
    {
        public String Id = String.Empty;
        public String ZakazkaCislo = String.Empty;
        public String OperationCode = String.Empty;
    }

    public class ZakOpStruct
    {
        public string Zakazka = string.Empty;
        public string Operation = string.Empty;

        public ZakOpStruct()
        {
        }
    }

    /// <summary>
    /// Worker identity shown and passed between screens: UserName and Id come from VTbWorkers, and
    /// Const holds the code the worker signed in with.
    /// </summary>
    public class UserObject
    {
        public String UserName { get; private set; }
        public String Id { get; private set; }

        public String Const { get; set; }

        public UserObject(String user, String id, String pconst)
        {
            UserName = user;
            Id = id;
            Const = pconst;
        }

        public UserObject()
        {
            UserName = String.Empty;
            Id = String.Empty;
            Const = String.Empty;
        }
    }
}
