namespace HeartyMail
{
	partial class Form1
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
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SendProgress = new System.Windows.Forms.ProgressBar();
			this.RecieveProgress = new System.Windows.Forms.ProgressBar();
			this.Timer = new System.Windows.Forms.Timer(this.components);
			this.label2 = new System.Windows.Forms.Label();
			this.IngProgress = new System.Windows.Forms.ProgressBar();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label1.ForeColor = System.Drawing.Color.Black;
			this.label1.Location = new System.Drawing.Point(52, 53);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(353, 37);
			this.label1.TabIndex = 0;
			this.label1.Text = "メール送受信プログラム";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(43, 121);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(402, 180);
			this.textBox1.TabIndex = 1;
			// 
			// SendProgress
			// 
			this.SendProgress.Location = new System.Drawing.Point(43, 364);
			this.SendProgress.Name = "SendProgress";
			this.SendProgress.Size = new System.Drawing.Size(399, 23);
			this.SendProgress.TabIndex = 2;
			// 
			// RecieveProgress
			// 
			this.RecieveProgress.Location = new System.Drawing.Point(43, 409);
			this.RecieveProgress.Name = "RecieveProgress";
			this.RecieveProgress.Size = new System.Drawing.Size(399, 23);
			this.RecieveProgress.TabIndex = 3;
			// 
			// Timer
			// 
			this.Timer.Interval = 1000;
			this.Timer.Tick += new System.EventHandler(this.Timer_Tick);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.ForeColor = System.Drawing.Color.Blue;
			this.label2.Location = new System.Drawing.Point(398, 78);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(82, 12);
			this.label2.TabIndex = 4;
			this.label2.Text = "with TKMP.DLL";
			// 
			// IngProgress
			// 
			this.IngProgress.Location = new System.Drawing.Point(43, 322);
			this.IngProgress.Name = "IngProgress";
			this.IngProgress.Size = new System.Drawing.Size(399, 10);
			this.IngProgress.TabIndex = 5;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("MS UI Gothic", 24F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label3.ForeColor = System.Drawing.Color.Fuchsia;
			this.label3.Location = new System.Drawing.Point(12, 9);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(195, 33);
			this.label3.TabIndex = 6;
			this.label3.Text = "NorviRel";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(43, 347);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(29, 12);
			this.label4.TabIndex = 7;
			this.label4.Text = "送信";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(41, 395);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(29, 12);
			this.label5.TabIndex = 8;
			this.label5.Text = "受信";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
			this.ClientSize = new System.Drawing.Size(491, 459);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.IngProgress);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.RecieveProgress);
			this.Controls.Add(this.SendProgress);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.Text = "NorviRel-メール送受信プログラム";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Shown += new System.EventHandler(this.Form1_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.ProgressBar SendProgress;
		private System.Windows.Forms.ProgressBar RecieveProgress;
		private System.Windows.Forms.Timer Timer;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ProgressBar IngProgress;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
	}
}
