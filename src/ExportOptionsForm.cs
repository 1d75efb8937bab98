/*
 * Dialog that edits a set of export options through properties: the caller sets the properties
 * before showing the form, the Load handler copies them into the controls, and the OK handler
 * copies the controls back. Cancelling skips the OK handler, so the properties keep the values
 * they had before the dialog opened.
 */
using System;
using System.Windows.Forms;

namespace StringLineEditor
{
    public partial class ExportOptionsForm : Form
    {
        internal bool EraseSourceDataFromFile { get; set; }

        internal bool EraseIrregularLinesFromFile { get; set; }

        internal bool EraseSurfacesFromFile { get; set; }

        internal bool IsSourceData { get; set; }

        internal bool RemoveDuplicateTriangles { get; set; }

        internal string SurfaceCode { get; set; }

        public ExportOptionsForm()
        {
            InitializeComponent();
        }

        private void ExportStringOptionsForm_Load(object sender, EventArgs e)
        {
            checkBoxEraseSourceData.Checked = EraseSourceDataFromFile;
            checkBoxEraseIrregularLines.Checked = EraseIrregularLinesFromFile;
            checkBoxEraseSurfaces.Checked = EraseSurfacesFromFile;
            checkBoxRemoveDuplicateTriangles.Checked = RemoveDuplicateTriangles;
            // IsSourceData selects one of the two radio buttons; false always selects the
            // alignment option.
            if (IsSourceData)
            {
                radioButtonAsSourceData.Checked = true;
            }
            else
            {
                radioButtonAsAlignment.Checked = true;
            }
            textBoxSurfaceCode.Text = SurfaceCode;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            EraseSourceDataFromFile = checkBoxEraseSourceData.Checked;
            EraseIrregularLinesFromFile = checkBoxEraseIrregularLines.Checked;
            EraseSurfacesFromFile = checkBoxEraseSurfaces.Checked;
            RemoveDuplicateTriangles = checkBoxRemoveDuplicateTriangles.Checked;
            // IsSourceData is true only when the source data button is checked.
            IsSourceData = radioButtonAsSourceData.Checked;
            SurfaceCode = textBoxSurfaceCode.Text;
        }
    }
}
