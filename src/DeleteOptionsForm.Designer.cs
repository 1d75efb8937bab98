namespace StringLineEditor {
    partial class DeleteOptionsForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteOptionsForm));
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxDeleteSurfaces = new System.Windows.Forms.CheckBox();
            this.checkBoxDeleteLines = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(14, 73);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(96, 73);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Peruuta";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // checkBoxDeleteSurfaces
            // 
            this.checkBoxDeleteSurfaces.AutoSize = true;
            this.checkBoxDeleteSurfaces.Location = new System.Drawing.Point(13, 13);
            this.checkBoxDeleteSurfaces.Name = "checkBoxDeleteSurfaces";
            this.checkBoxDeleteSurfaces.Size = new System.Drawing.Size(87, 17);
            this.checkBoxDeleteSurfaces.TabIndex = 2;
            this.checkBoxDeleteSurfaces.Text = "Kolmioverkot";
            this.checkBoxDeleteSurfaces.UseVisualStyleBackColor = true;
            // 
            // checkBoxDeleteLines
            // 
            this.checkBoxDeleteLines.AutoSize = true;
            this.checkBoxDeleteLines.Location = new System.Drawing.Point(13, 37);
            this.checkBoxDeleteLines.Name = "checkBoxDeleteLines";
            this.checkBoxDeleteLines.Size = new System.Drawing.Size(75, 17);
            this.checkBoxDeleteLines.TabIndex = 3;
            this.checkBoxDeleteLines.Text = "Taiteviivat";
            this.checkBoxDeleteLines.UseVisualStyleBackColor = true;
            // 
            // DeleteOptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 106);
            this.Controls.Add(this.checkBoxDeleteLines);
            this.Controls.Add(this.checkBoxDeleteSurfaces);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DeleteOptionsForm";
            this.Text = "Tiedostosta tyhjennettävät";
            this.Load += new System.EventHandler(this.DeleteOptions_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkBoxDeleteSurfaces;
        private System.Windows.Forms.CheckBox checkBoxDeleteLines;
    }
}
