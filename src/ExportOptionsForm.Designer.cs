namespace StringLineEditor
{
    partial class ExportOptionsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportOptionsForm));
            this.checkBoxRemoveDuplicateTriangles = new System.Windows.Forms.CheckBox();
            this.radioButtonAsAlignment = new System.Windows.Forms.RadioButton();
            this.radioButtonAsSourceData = new System.Windows.Forms.RadioButton();
            this.checkBoxEraseSurfaces = new System.Windows.Forms.CheckBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxSaveMode = new System.Windows.Forms.GroupBox();
            this.checkBoxEraseSourceData = new System.Windows.Forms.CheckBox();
            this.checkBoxEraseIrregularLines = new System.Windows.Forms.CheckBox();
            this.textBoxSurfaceCode = new System.Windows.Forms.TextBox();
            this.labelSurfaceCode = new System.Windows.Forms.Label();
            this.groupBoxSaveMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxRemoveDuplicateTriangles
            // 
            this.checkBoxRemoveDuplicateTriangles.AutoSize = true;
            this.checkBoxRemoveDuplicateTriangles.Location = new System.Drawing.Point(36, 158);
            this.checkBoxRemoveDuplicateTriangles.Name = "checkBoxRemoveDuplicateTriangles";
            this.checkBoxRemoveDuplicateTriangles.Size = new System.Drawing.Size(210, 17);
            this.checkBoxRemoveDuplicateTriangles.TabIndex = 0;
            this.checkBoxRemoveDuplicateTriangles.Text = "Poista päällekkäiset kolmiot tiedostosta";
            this.checkBoxRemoveDuplicateTriangles.UseVisualStyleBackColor = true;
            // 
            // radioButtonAsAlignment
            // 
            this.radioButtonAsAlignment.AutoSize = true;
            this.radioButtonAsAlignment.Location = new System.Drawing.Point(6, 19);
            this.radioButtonAsAlignment.Name = "radioButtonAsAlignment";
            this.radioButtonAsAlignment.Size = new System.Drawing.Size(148, 17);
            this.radioButtonAsAlignment.TabIndex = 1;
            this.radioButtonAsAlignment.TabStop = true;
            this.radioButtonAsAlignment.Text = "Viivamalliksi (IrregularLine)";
            this.radioButtonAsAlignment.UseVisualStyleBackColor = true;
            // 
            // radioButtonAsSourceData
            // 
            this.radioButtonAsSourceData.AutoSize = true;
            this.radioButtonAsSourceData.Location = new System.Drawing.Point(6, 42);
            this.radioButtonAsSourceData.Name = "radioButtonAsSourceData";
            this.radioButtonAsSourceData.Size = new System.Drawing.Size(190, 17);
            this.radioButtonAsSourceData.TabIndex = 2;
            this.radioButtonAsSourceData.TabStop = true;
            this.radioButtonAsSourceData.Text = "Pintamallin lähtötiedoksi (Breakline)";
            this.radioButtonAsSourceData.UseVisualStyleBackColor = true;
            // 
            // checkBoxEraseSurfaces
            // 
            this.checkBoxEraseSurfaces.AutoSize = true;
            this.checkBoxEraseSurfaces.Location = new System.Drawing.Point(36, 135);
            this.checkBoxEraseSurfaces.Name = "checkBoxEraseSurfaces";
            this.checkBoxEraseSurfaces.Size = new System.Drawing.Size(155, 17);
            this.checkBoxEraseSurfaces.TabIndex = 3;
            this.checkBoxEraseSurfaces.Text = "Poista pintamalli tiedostosta";
            this.checkBoxEraseSurfaces.UseVisualStyleBackColor = true;
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(36, 227);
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
            this.buttonCancel.Location = new System.Drawing.Point(117, 227);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Peruutus";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // groupBoxSaveMode
            // 
            this.groupBoxSaveMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxSaveMode.Controls.Add(this.radioButtonAsAlignment);
            this.groupBoxSaveMode.Controls.Add(this.radioButtonAsSourceData);
            this.groupBoxSaveMode.Location = new System.Drawing.Point(30, 12);
            this.groupBoxSaveMode.Name = "groupBoxSaveMode";
            this.groupBoxSaveMode.Size = new System.Drawing.Size(280, 68);
            this.groupBoxSaveMode.TabIndex = 6;
            this.groupBoxSaveMode.TabStop = false;
            this.groupBoxSaveMode.Text = "Taiteviivojen tallennuspaikka tiedostossa";
            // 
            // checkBoxEraseSourceData
            // 
            this.checkBoxEraseSourceData.AutoSize = true;
            this.checkBoxEraseSourceData.Location = new System.Drawing.Point(36, 112);
            this.checkBoxEraseSourceData.Name = "checkBoxEraseSourceData";
            this.checkBoxEraseSourceData.Size = new System.Drawing.Size(207, 17);
            this.checkBoxEraseSourceData.TabIndex = 7;
            this.checkBoxEraseSourceData.Text = "Poista pintamallin lähtötieto tiedostosta";
            this.checkBoxEraseSourceData.UseVisualStyleBackColor = true;
            // 
            // checkBoxEraseIrregularLines
            // 
            this.checkBoxEraseIrregularLines.AutoSize = true;
            this.checkBoxEraseIrregularLines.Location = new System.Drawing.Point(36, 89);
            this.checkBoxEraseIrregularLines.Name = "checkBoxEraseIrregularLines";
            this.checkBoxEraseIrregularLines.Size = new System.Drawing.Size(154, 17);
            this.checkBoxEraseIrregularLines.TabIndex = 8;
            this.checkBoxEraseIrregularLines.Text = "Poista viivamalli tiedostosta";
            this.checkBoxEraseIrregularLines.UseVisualStyleBackColor = true;
            // 
            // textBoxSurfaceCode
            // 
            this.textBoxSurfaceCode.Location = new System.Drawing.Point(159, 189);
            this.textBoxSurfaceCode.Name = "textBoxSurfaceCode";
            this.textBoxSurfaceCode.Size = new System.Drawing.Size(100, 20);
            this.textBoxSurfaceCode.TabIndex = 9;
            // 
            // labelSurfaceCode
            // 
            this.labelSurfaceCode.AutoSize = true;
            this.labelSurfaceCode.Location = new System.Drawing.Point(33, 192);
            this.labelSurfaceCode.Name = "labelSurfaceCode";
            this.labelSurfaceCode.Size = new System.Drawing.Size(120, 13);
            this.labelSurfaceCode.TabIndex = 10;
            this.labelSurfaceCode.Text = "Kirjoitettava pintakoodi :";
            // 
            // ExportOptionsForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(322, 262);
            this.Controls.Add(this.labelSurfaceCode);
            this.Controls.Add(this.textBoxSurfaceCode);
            this.Controls.Add(this.checkBoxEraseIrregularLines);
            this.Controls.Add(this.checkBoxEraseSourceData);
            this.Controls.Add(this.groupBoxSaveMode);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.checkBoxEraseSurfaces);
            this.Controls.Add(this.checkBoxRemoveDuplicateTriangles);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(300, 300);
            this.Name = "ExportOptionsForm";
            this.Text = "Talletusasetukset";
            this.Load += new System.EventHandler(this.ExportStringOptionsForm_Load);
            this.groupBoxSaveMode.ResumeLayout(false);
            this.groupBoxSaveMode.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox checkBoxRemoveDuplicateTriangles;
        private System.Windows.Forms.RadioButton radioButtonAsAlignment;
        private System.Windows.Forms.RadioButton radioButtonAsSourceData;
        private System.Windows.Forms.CheckBox checkBoxEraseSurfaces;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBoxSaveMode;
        private System.Windows.Forms.CheckBox checkBoxEraseSourceData;
        private System.Windows.Forms.CheckBox checkBoxEraseIrregularLines;
        private System.Windows.Forms.TextBox textBoxSurfaceCode;
        private System.Windows.Forms.Label labelSurfaceCode;
    }
}
