namespace SipUploader
{
    partial class MainForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.buttonOpen = new System.Windows.Forms.Button();
            this.pictureBoxGraph = new System.Windows.Forms.PictureBox();
            this.buttonWaveK = new System.Windows.Forms.Button();
            this.buttonWaveN = new System.Windows.Forms.Button();
            this.pictureBoxFile = new System.Windows.Forms.PictureBox();
            this.labelId = new System.Windows.Forms.Label();
            this.textBoxId = new System.Windows.Forms.TextBox();
            this.labelPw = new System.Windows.Forms.Label();
            this.textBoxPw = new System.Windows.Forms.TextBox();
            this.buttonLogin = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGraph)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFile)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(12, 12);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(75, 23);
            this.buttonOpen.TabIndex = 0;
            this.buttonOpen.Text = "開く";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // pictureBoxGraph
            // 
            this.pictureBoxGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxGraph.BackColor = System.Drawing.Color.White;
            this.pictureBoxGraph.Location = new System.Drawing.Point(12, 41);
            this.pictureBoxGraph.Name = "pictureBoxGraph";
            this.pictureBoxGraph.Size = new System.Drawing.Size(600, 300);
            this.pictureBoxGraph.TabIndex = 1;
            this.pictureBoxGraph.TabStop = false;
            this.pictureBoxGraph.SizeChanged += new System.EventHandler(this.pictureBoxGraph_SizeChanged);
            this.pictureBoxGraph.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxGraph_Paint);
            // 
            // buttonWaveK
            // 
            this.buttonWaveK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonWaveK.Location = new System.Drawing.Point(12, 356);
            this.buttonWaveK.Name = "buttonWaveK";
            this.buttonWaveK.Size = new System.Drawing.Size(100, 23);
            this.buttonWaveK.TabIndex = 2;
            this.buttonWaveK.Text = "海溝型波形";
            this.buttonWaveK.UseVisualStyleBackColor = true;
            this.buttonWaveK.Click += new System.EventHandler(this.buttonWaveK_Click);
            // 
            // buttonWaveN
            // 
            this.buttonWaveN.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonWaveN.Location = new System.Drawing.Point(118, 356);
            this.buttonWaveN.Name = "buttonWaveN";
            this.buttonWaveN.Size = new System.Drawing.Size(100, 23);
            this.buttonWaveN.TabIndex = 3;
            this.buttonWaveN.Text = "内陸型波形";
            this.buttonWaveN.UseVisualStyleBackColor = true;
            this.buttonWaveN.Click += new System.EventHandler(this.buttonWaveN_Click);
            // 
            // pictureBoxFile
            // 
            this.pictureBoxFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBoxFile.Location = new System.Drawing.Point(230, 347);
            this.pictureBoxFile.Name = "pictureBoxFile";
            this.pictureBoxFile.Size = new System.Drawing.Size(273, 41);
            this.pictureBoxFile.TabIndex = 4;
            this.pictureBoxFile.TabStop = false;
            this.pictureBoxFile.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxFile_Paint);
            // 
            // labelId
            // 
            this.labelId.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelId.AutoSize = true;
            this.labelId.Location = new System.Drawing.Point(12, 405);
            this.labelId.Name = "labelId";
            this.labelId.Text = "ログインID";
            // 
            // textBoxId
            // 
            this.textBoxId.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxId.Location = new System.Drawing.Point(90, 402);
            this.textBoxId.Name = "textBoxId";
            this.textBoxId.Size = new System.Drawing.Size(150, 19);
            this.textBoxId.TabIndex = 5;
            // 
            // labelPw
            // 
            this.labelPw.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelPw.AutoSize = true;
            this.labelPw.Location = new System.Drawing.Point(250, 405);
            this.labelPw.Name = "labelPw";
            this.labelPw.Text = "パスワード";
            // 
            // textBoxPw
            // 
            this.textBoxPw.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxPw.Location = new System.Drawing.Point(330, 402);
            this.textBoxPw.Name = "textBoxPw";
            this.textBoxPw.PasswordChar = '*';
            this.textBoxPw.Size = new System.Drawing.Size(150, 19);
            this.textBoxPw.TabIndex = 6;
            // 
            // buttonLogin
            // 
            this.buttonLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonLogin.Location = new System.Drawing.Point(490, 400);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new System.Drawing.Size(75, 23);
            this.buttonLogin.TabIndex = 7;
            this.buttonLogin.Text = "ログイン";
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(12, 435);
            this.labelStatus.Name = "labelStatus";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 461);
            this.Controls.Add(this.buttonOpen);
            this.Controls.Add(this.pictureBoxGraph);
            this.Controls.Add(this.buttonWaveK);
            this.Controls.Add(this.buttonWaveN);
            this.Controls.Add(this.pictureBoxFile);
            this.Controls.Add(this.labelId);
            this.Controls.Add(this.textBoxId);
            this.Controls.Add(this.labelPw);
            this.Controls.Add(this.textBoxPw);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.labelStatus);
            this.Name = "MainForm";
            this.Text = "SipUploader";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxGraph)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFile)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonOpen;
        private System.Windows.Forms.PictureBox pictureBoxGraph;
        private System.Windows.Forms.Button buttonWaveK;
        private System.Windows.Forms.Button buttonWaveN;
        private System.Windows.Forms.PictureBox pictureBoxFile;
        private System.Windows.Forms.Label labelId;
        private System.Windows.Forms.TextBox textBoxId;
        private System.Windows.Forms.Label labelPw;
        private System.Windows.Forms.TextBox textBoxPw;
        private System.Windows.Forms.Button buttonLogin;
        private System.Windows.Forms.Label labelStatus;
    }
}
