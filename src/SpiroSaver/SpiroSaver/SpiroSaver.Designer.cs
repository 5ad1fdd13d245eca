namespace SpiroSaver
{
    partial class SpiroSaver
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
            this.components = new System.ComponentModel.Container();
            this.m_timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // m_timer
            // 
            this.m_timer.Enabled = true;
            this.m_timer.Interval = 50;
            this.m_timer.Tick += new System.EventHandler(this.m_timer_Tick);
            // 
            // SpiroSaver
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(541, 502);
            this.DoubleBuffered = true;
            this.Name = "SpiroSaver";
            this.Text = "Spiro Saver";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SpiroSaver_Paint);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer m_timer;
    }
}
