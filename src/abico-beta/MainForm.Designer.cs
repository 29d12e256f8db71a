namespace Installer.Client.AbicoSwitch
{
    partial class MainForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.progressBar = new ProgressBar();
            this.buttonProduction = new Button();
            this.buttonBeta = new Button();
            this.HelpLabel = new Label();
            this.SuspendLayout();

            this.progressBar.Location = new System.Drawing.Point(14, 112);
            this.progressBar.Margin = new Padding(4);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(485, 27);
            this.progressBar.Style = ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 0;

            this.buttonProduction.Location = new System.Drawing.Point(214, 77);
            this.buttonProduction.Margin = new Padding(4);
            this.buttonProduction.Name = "buttonProduction";
            this.buttonProduction.Size = new System.Drawing.Size(140, 27);
            this.buttonProduction.TabIndex = 1;
            this.buttonProduction.Text = @"Nee";
            this.buttonProduction.UseVisualStyleBackColor = true;
            this.buttonProduction.Click += new System.EventHandler(this.buttonProduction_Click);

            this.buttonBeta.Location = new System.Drawing.Point(362, 77);
            this.buttonBeta.Margin = new Padding(4);
            this.buttonBeta.Name = "buttonBeta";
            this.buttonBeta.Size = new System.Drawing.Size(137, 27);
            this.buttonBeta.TabIndex = 2;
            this.buttonBeta.Text = @"Ja, ik wil testen";
            this.buttonBeta.UseVisualStyleBackColor = true;
            this.buttonBeta.Click += new System.EventHandler(this.buttonBeta_Click);

            this.HelpLabel.AutoSize = true;
            this.HelpLabel.Font = new System.Drawing.Font("Calibri", 16F, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Pixel);
            this.HelpLabel.Location = new System.Drawing.Point(13, 10);
            this.HelpLabel.Margin = new Padding(4, 0, 4, 0);
            this.HelpLabel.Name = "HelpLabel";
            this.HelpLabel.Size = new System.Drawing.Size(361, 36);
            this.HelpLabel.TabIndex = 3;
            this.HelpLabel.Text = "Op dit moment is de uitgeleverde versie van Abico actief.\r\nWil je de testversie activeren?";

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(512, 152);
            this.Controls.Add(this.HelpLabel);
            this.Controls.Add(this.buttonBeta);
            this.Controls.Add(this.buttonProduction);
            this.Controls.Add(this.progressBar);
            this.Font = new System.Drawing.Font("Calibri",
                16F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Pixel);
            this.BackColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Abico beta";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private ProgressBar progressBar;
        private Button buttonProduction;
        private Button buttonBeta;
        private Label HelpLabel;
    }
}
