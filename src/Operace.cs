/*
 * selectZakazka carries the whole path from an order number to a started operation. Enter, the
 * Další button and a successful scan all lead to it, and zakazkaTextBox is its only input. It
 * reads the process row and hands its ID to VsechnyOperace. It then packs the chosen operation's
 * code, name and state with the order data into an OperationStruct for Loading. Any exception on
 * the way is shown in an InfoForm and leaves the form open.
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
    /// <summary>
    /// Operation menu. The order number is typed or scanned, VsechnyOperace picks one of the
    /// order's operations, and Loading starts it. A started operation closes the menu, which logs
    /// the worker out.
    /// </summary>
    public class Operace : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox zakazkaTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.Button nextBtn;
        private System.Windows.Forms.Label label2;

        /// <summary>
        /// Set only in the constructor; its UserName fills the status line and the same object goes
        /// on to VsechnyOperace and Loading.
        /// </summary>
        private UserObject _user;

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
            this.zakazkaTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.closeBtn = new System.Windows.Forms.Button();
            this.nextBtn = new System.Windows.Forms.Button();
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
            this.panel1.Controls.Add(this.zakazkaTextBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(3, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(234, 45);
            // 
            // zakazkaTextBox
            // 
            this.zakazkaTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.zakazkaTextBox.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.zakazkaTextBox.Location = new System.Drawing.Point(93, 9);
            this.zakazkaTextBox.Name = "zakazkaTextBox";
            this.zakazkaTextBox.Size = new System.Drawing.Size(132, 26);
            this.zakazkaTextBox.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 20);
            this.label1.Text = "Zakázka";
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.closeBtn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.closeBtn.Location = new System.Drawing.Point(3, 268);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(77, 32);
            this.closeBtn.TabIndex = 10;
            this.closeBtn.Text = "Zpět";
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // nextBtn
            // 
            this.nextBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.nextBtn.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.nextBtn.Location = new System.Drawing.Point(160, 268);
            this.nextBtn.Name = "nextBtn";
            this.nextBtn.Size = new System.Drawing.Size(77, 32);
            this.nextBtn.TabIndex = 9;
            this.nextBtn.Text = "Další";
            this.nextBtn.Click += new System.EventHandler(this.nextBtn_Click);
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
            this.label2.Text = "Operace";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Operace
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.ClientSize = new System.Drawing.Size(240, 321);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.nextBtn);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "Operace";
            this.Text = "Operace";
            this.Load += new System.EventHandler(this.Operace_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public Operace(UserObject user)
        {
            InitializeComponent();

            _user = user;
            statusLabel.Text = "Uživatel: " + _user.UserName;

            // KeyPreview is set in InitializeComponent, so this handler sees keys before the
            // focused text box and Enter typed into zakazkaTextBox still reaches selectZakazka.
            this.KeyDown += new KeyEventHandler(Operace_KeyDown);
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void nextBtn_Click(object sender, EventArgs e)
        {
            selectZakazka();
        }

        private void Operace_Load(object sender, EventArgs e)
        {
            TopMost = true;
            MaximizeBox = true;

            zakazkaTextBox.Focus();
        }

        private void Operace_KeyDown(object sender, KeyEventArgs e)
        {
            string code;
            // Key value 238 reads the order number through Scanner, as on Login.
            if (e.KeyValue == 238)
            {
                if (Scanner.getScanner().StartScan(out code))
                {
                    zakazkaTextBox.Text = code;
                    selectZakazka();
                }
            }

            if (e.KeyCode == Keys.Enter)
            {
                selectZakazka();
            }
        }

        private void selectZakazka()
        {
            try
            {
                // An empty box returns without a query or a message; text of spaces only is not
                // empty and still goes to the query.
                if (String.IsNullOrEmpty(zakazkaTextBox.Text))
                    return;

                SqlParameter[] zakParam = { new SqlParameter() { ParameterName = "@Cislo", Value = zakazkaTextBox.Text } };

                // Only the stored side is stripped: a stored PRO1234 becomes 1234 and matches a
                // typed 1234, while typing PRO1234 does not match that row.
                DataTable zakTable = SqlHelper.Query("SELECT ID, Nazev, VPrUmisteni FROM VTbProdProc WHERE replace(Cislo, 'PRO', '') = @Cislo", zakParam);

                if (zakTable == null || zakTable.Rows.Count == 0)
                {
                    InfoForm iform = new InfoForm("Zakázka nenalezena!");

                    iform.ShowDialog();
                    return;
                }

                // When several orders match, only the first returned row is used, and its ID
                // becomes the process key for both dialogs and the state query.
                int idProc = Convert.ToInt32(zakTable.Rows[0]["ID"]);
                VsechnyOperace vsechnyOperace = new VsechnyOperace(_user, idProc);

                vsechnyOperace.ShowDialog();

                // -1 comes from Zpět, the 15 s close or an order without operations.
                if (vsechnyOperace.IDOperace == -1)
                    return;

                OperationStruct opStruct = new OperationStruct();
                opStruct.Id = vsechnyOperace.IDOperace;
                opStruct.IdProcesu = idProc;
                opStruct.CisloZakazky = zakazkaTextBox.Text;
                opStruct.NazevZakazky = zakTable.Rows[0]["Nazev"].ToString();
                opStruct.Umisteni = zakTable.Rows[0]["VPrUmisteni"].ToString();

                SqlParameter[] opParam = {
                    new SqlParameter() { ParameterName = "@ID", Value = opStruct.Id },
                    new SqlParameter() { ParameterName = "@RefAg", Value = opStruct.IdProcesu }
                };

                // Stav is the result text of the operation's latest row on this order (highest
                // OrderFld).
                DataTable opTable = SqlHelper.Query("SELECT VPrCode, VPrName, ISNULL((SELECT VPrResultText FROM VTbProdProcpol WHERE RefAg = @RefAg AND OrderFld = " +
                        "(SELECT MAX(OrderFld) FROM VTbProdProcpol WHERE RefAg = @RefAg AND VPrOperationId = @ID)), 'Nezahájeno') as Stav " +
                        "FROM VTbOPERS WHERE ID = @ID", opParam);

                // If the order has no row for this operation, MAX gives NULL, the inner select
                // finds nothing and Stav becomes Nezahájeno. A missing VTbOPERS row leaves Code,
                // Name and Stav as the new OperationStruct holds them, and Loading still opens.
                if (opTable != null && opTable.Rows.Count != 0)
                {
                    opStruct.Code = opTable.Rows[0]["VPrCode"].ToString();
                    opStruct.Name = opTable.Rows[0]["VPrName"].ToString();
                    opStruct.Stav = opTable.Rows[0]["Stav"].ToString();
                }

                Loading loading = new Loading(_user, opStruct);

                loading.ShowDialog();

                // A started operation logs the worker out, as Loading's message says.
                if (!loading.Canceled)
                    Close();
            }
            catch (Exception error)
            {
                // Failures from either query, the ID conversion or the dialogs land here; the box
                // text is kept, so the worker can retry.
                InfoForm iform = new InfoForm(error.Message);
                iform.ShowDialog();
            }
        }
    }
}
