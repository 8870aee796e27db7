namespace GALDALIA.ElectronInvoice.Plugin
{
    partial class Msg_frm 
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnl_Msg;
        private System.Windows.Forms.Label label1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.pnl_Msg = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.pnl_Msg.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl_Msg
            // 
            this.pnl_Msg.Controls.Add(this.label1);
            this.pnl_Msg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Msg.Location = new System.Drawing.Point(0, 0);
            this.pnl_Msg.Margin = new System.Windows.Forms.Padding(0);
            this.pnl_Msg.Name = "pnl_Msg";
            this.pnl_Msg.Size = new System.Drawing.Size(213, 67);
            this.pnl_Msg.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
            this.label1.Location = new System.Drawing.Point(49, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "中华人民共和国";
            // 
            // Msg_frm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(213, 67);
            this.Controls.Add(this.pnl_Msg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Msg_frm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Msg_frm";
            this.Load += new System.EventHandler(this.Msg_frm_Load);
            this.pnl_Msg.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
