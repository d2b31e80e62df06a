namespace TEntradaSalida
{
    partial class FormPrincipal
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblModo = new System.Windows.Forms.Label();
            this.lblEstado = new System.Windows.Forms.Label();
            this.lblTerminal = new System.Windows.Forms.Label();
            this.lblLegajo = new System.Windows.Forms.Label();
            this.txtLegajo = new System.Windows.Forms.TextBox();
            this.lblPin = new System.Windows.Forms.Label();
            this.txtPin = new System.Windows.Forms.TextBox();
            this.btnFichar = new System.Windows.Forms.Button();
            this.lblQr = new System.Windows.Forms.Label();
            this.txtQr = new System.Windows.Forms.TextBox();
            this.lblResultado = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.BackColor = System.Drawing.Color.Transparent;
            this.picLogo.Image = global::TEntradaSalida.Properties.Resources.Logo_Solo;
            this.picLogo.Location = new System.Drawing.Point(12, 12);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(64, 64);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLogo.TabStop = false;
            // 
            // lblModo
            // 
            this.lblModo.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold);
            this.lblModo.Location = new System.Drawing.Point(90, 12);
            this.lblModo.Name = "lblModo";
            this.lblModo.Size = new System.Drawing.Size(430, 32);
            this.lblModo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblEstado
            // 
            this.lblEstado.BackColor = System.Drawing.Color.Transparent;
            this.lblEstado.Location = new System.Drawing.Point(90, 50);
            this.lblEstado.Name = "lblEstado";
            this.lblEstado.Size = new System.Drawing.Size(430, 20);
            this.lblEstado.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblTerminal
            // 
            this.lblTerminal.BackColor = System.Drawing.Color.Transparent;
            this.lblTerminal.Location = new System.Drawing.Point(12, 330);
            this.lblTerminal.Name = "lblTerminal";
            this.lblTerminal.Size = new System.Drawing.Size(508, 20);
            // 
            // lblLegajo
            // 
            this.lblLegajo.BackColor = System.Drawing.Color.Transparent;
            this.lblLegajo.Location = new System.Drawing.Point(12, 100);
            this.lblLegajo.Name = "lblLegajo";
            this.lblLegajo.Size = new System.Drawing.Size(80, 20);
            this.lblLegajo.Text = "Legajo";
            // 
            // txtLegajo
            // 
            this.txtLegajo.Location = new System.Drawing.Point(100, 98);
            this.txtLegajo.Name = "txtLegajo";
            this.txtLegajo.Size = new System.Drawing.Size(120, 20);
            this.txtLegajo.TabIndex = 0;
            // 
            // lblPin
            // 
            this.lblPin.BackColor = System.Drawing.Color.Transparent;
            this.lblPin.Location = new System.Drawing.Point(240, 100);
            this.lblPin.Name = "lblPin";
            this.lblPin.Size = new System.Drawing.Size(40, 20);
            this.lblPin.Text = "PIN";
            // 
            // txtPin
            // 
            this.txtPin.Location = new System.Drawing.Point(285, 98);
            this.txtPin.Name = "txtPin";
            this.txtPin.PasswordChar = '*';
            this.txtPin.Size = new System.Drawing.Size(100, 20);
            this.txtPin.TabIndex = 1;
            this.txtPin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPin_KeyDown);
            // 
            // btnFichar
            // 
            this.btnFichar.Location = new System.Drawing.Point(400, 96);
            this.btnFichar.Name = "btnFichar";
            this.btnFichar.Size = new System.Drawing.Size(120, 24);
            this.btnFichar.TabIndex = 2;
            this.btnFichar.Text = "Fichar";
            this.btnFichar.Click += new System.EventHandler(this.btnFichar_Click);
            // 
            // lblQr
            // 
            this.lblQr.BackColor = System.Drawing.Color.Transparent;
            this.lblQr.Location = new System.Drawing.Point(12, 140);
            this.lblQr.Name = "lblQr";
            this.lblQr.Size = new System.Drawing.Size(80, 20);
            this.lblQr.Text = "Código QR";
            // 
            // txtQr
            // 
            this.txtQr.Location = new System.Drawing.Point(100, 138);
            this.txtQr.Name = "txtQr";
            this.txtQr.Size = new System.Drawing.Size(420, 20);
            this.txtQr.TabIndex = 3;
            this.txtQr.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtQr_KeyDown);
            // 
            // lblResultado
            // 
            this.lblResultado.BackColor = System.Drawing.Color.Transparent;
            this.lblResultado.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.lblResultado.Location = new System.Drawing.Point(12, 180);
            this.lblResultado.Name = "lblResultado";
            this.lblResultado.Size = new System.Drawing.Size(508, 140);
            this.lblResultado.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FormPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::TEntradaSalida.Properties.Resources.Vidrio;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(532, 360);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.lblModo);
            this.Controls.Add(this.lblEstado);
            this.Controls.Add(this.lblLegajo);
            this.Controls.Add(this.txtLegajo);
            this.Controls.Add(this.lblPin);
            this.Controls.Add(this.txtPin);
            this.Controls.Add(this.btnFichar);
            this.Controls.Add(this.lblQr);
            this.Controls.Add(this.txtQr);
            this.Controls.Add(this.lblResultado);
            this.Controls.Add(this.lblTerminal);
            this.Icon = global::TEntradaSalida.Properties.Resources.Huellaksk;
            this.Name = "FormPrincipal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TEntradaSalida";
            this.Load += new System.EventHandler(this.FormPrincipal_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormPrincipal_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblModo;
        private System.Windows.Forms.Label lblEstado;
        private System.Windows.Forms.Label lblTerminal;
        private System.Windows.Forms.Label lblLegajo;
        private System.Windows.Forms.TextBox txtLegajo;
        private System.Windows.Forms.Label lblPin;
        private System.Windows.Forms.TextBox txtPin;
        private System.Windows.Forms.Button btnFichar;
        private System.Windows.Forms.Label lblQr;
        private System.Windows.Forms.TextBox txtQr;
        private System.Windows.Forms.Label lblResultado;
    }
}
