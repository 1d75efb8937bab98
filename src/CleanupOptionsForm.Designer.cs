namespace StringLineEditor
{
    partial class CleanupOptionsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.CheckBox checkBoxDuplicateLines;
        private System.Windows.Forms.CheckBox checkBoxLinePoints;
        private System.Windows.Forms.CheckBox checkBoxUnnecessaryLines;
        private System.Windows.Forms.CheckBox checkBoxUnnecessaryPoints;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TextBox textBoxAccuracy;
        private System.Windows.Forms.Label labelAccuracy;
        private System.Windows.Forms.ErrorProvider errorProvider1;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CleanupOptionsForm));
            this.checkBoxDuplicateLines = new System.Windows.Forms.CheckBox();
            this.checkBoxLinePoints = new System.Windows.Forms.CheckBox();
            this.checkBoxUnnecessaryLines = new System.Windows.Forms.CheckBox();
            this.checkBoxUnnecessaryPoints = new System.Windows.Forms.CheckBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxAccuracy = new System.Windows.Forms.TextBox();
            this.labelAccuracy = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxDuplicateLines
            // 
            this.checkBoxDuplicateLines.AutoSize = true;
            this.checkBoxDuplicateLines.Checked = true;
            this.checkBoxDuplicateLines.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDuplicateLines.Location = new System.Drawing.Point(13, 13);
            this.checkBoxDuplicateLines.Name = "checkBoxDuplicateLines";
            this.checkBoxDuplicateLines.Size = new System.Drawing.Size(165, 17);
            this.checkBoxDuplicateLines.TabIndex = 0;
            this.checkBoxDuplicateLines.Text = "Päällekkäisten viivojen poisto";
            this.checkBoxDuplicateLines.UseVisualStyleBackColor = true;
            // 
            // checkBoxLinePoints
            // 
            this.checkBoxLinePoints.AutoSize = true;
            this.checkBoxLinePoints.Checked = true;
            this.checkBoxLinePoints.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLinePoints.Location = new System.Drawing.Point(13, 37);
            this.checkBoxLinePoints.Name = "checkBoxLinePoints";
            this.checkBoxLinePoints.Size = new System.Drawing.Size(171, 17);
            this.checkBoxLinePoints.TabIndex = 1;
            this.checkBoxLinePoints.Text = "Päällekkäisten pisteiden poisto";
            this.checkBoxLinePoints.UseVisualStyleBackColor = true;
            // 
            // checkBoxUnnecessaryLines
            // 
            this.checkBoxUnnecessaryLines.AutoSize = true;
            this.checkBoxUnnecessaryLines.Checked = true;
            this.checkBoxUnnecessaryLines.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxUnnecessaryLines.Location = new System.Drawing.Point(13, 61);
            this.checkBoxUnnecessaryLines.Name = "checkBoxUnnecessaryLines";
            this.checkBoxUnnecessaryLines.Size = new System.Drawing.Size(243, 17);
            this.checkBoxUnnecessaryLines.TabIndex = 2;
            this.checkBoxUnnecessaryLines.Text = "Poikkisuunnassa tarpeettomien viivojen poisto";
            this.checkBoxUnnecessaryLines.UseVisualStyleBackColor = true;
            // 
            // checkBoxUnnecessaryPoints
            // 
            this.checkBoxUnnecessaryPoints.AutoSize = true;
            this.checkBoxUnnecessaryPoints.Checked = true;
            this.checkBoxUnnecessaryPoints.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxUnnecessaryPoints.Location = new System.Drawing.Point(13, 85);
            this.checkBoxUnnecessaryPoints.Name = "checkBoxUnnecessaryPoints";
            this.checkBoxUnnecessaryPoints.Size = new System.Drawing.Size(249, 17);
            this.checkBoxUnnecessaryPoints.TabIndex = 3;
            this.checkBoxUnnecessaryPoints.Text = "Poikkisuunnassa tarpeettomien pisteiden poisto";
            this.checkBoxUnnecessaryPoints.UseVisualStyleBackColor = true;
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(13, 152);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 4;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(94, 152);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Peruutus";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textBoxAccuracy
            // 
            this.textBoxAccuracy.Location = new System.Drawing.Point(88, 117);
            this.textBoxAccuracy.Name = "textBoxAccuracy";
            this.textBoxAccuracy.Size = new System.Drawing.Size(100, 20);
            this.textBoxAccuracy.TabIndex = 6;
            this.textBoxAccuracy.TextChanged += new System.EventHandler(this.textBoxAccuracy_TextChanged);
            // 
            // labelAccuracy
            // 
            this.labelAccuracy.AutoSize = true;
            this.labelAccuracy.Location = new System.Drawing.Point(10, 120);
            this.labelAccuracy.Name = "labelAccuracy";
            this.labelAccuracy.Size = new System.Drawing.Size(72, 13);
            this.labelAccuracy.TabIndex = 7;
            this.labelAccuracy.Text = "Toleranssi m :";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // CleanupOptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 200);
            this.Controls.Add(this.labelAccuracy);
            this.Controls.Add(this.textBoxAccuracy);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.checkBoxUnnecessaryPoints);
            this.Controls.Add(this.checkBoxUnnecessaryLines);
            this.Controls.Add(this.checkBoxLinePoints);
            this.Controls.Add(this.checkBoxDuplicateLines);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.Text = "Taiteviivojen harvennus";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
