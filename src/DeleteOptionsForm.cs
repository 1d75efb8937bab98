/*
 * Dialog holding two delete options: the caller sets DeleteSurfaces and DeleteLines before showing
 * it, the check boxes are filled from them on load, and their states are copied back only when OK
 * is clicked.
 */
using System;
using System.Windows.Forms;

namespace StringLineEditor {
    public partial class DeleteOptionsForm : Form {
        public DeleteOptionsForm() {
            InitializeComponent();
        }

        internal bool DeleteSurfaces { get; set; }
        internal bool DeleteLines { get; set; }

        private void buttonOk_Click(object sender, EventArgs e) {
            DeleteSurfaces = checkBoxDeleteSurfaces.Checked;
            DeleteLines = checkBoxDeleteLines.Checked;
        }

        private void DeleteOptions_Load(object sender, EventArgs e) {
            checkBoxDeleteSurfaces.Checked = DeleteSurfaces;
            checkBoxDeleteLines.Checked = DeleteLines;
        }
    }
}
