/*
 * A dialog that edits a numeric tolerance and four on/off cleanup choices. The caller sets the
 * properties before showing it, and the Load handler copies them into the controls. Each edit of
 * the text box is parsed straight into Tolerance, and bad text is flagged through the error
 * provider. The OK handler copies the checkbox states back into the properties.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Forms;

namespace StringLineEditor {
  public partial class CleanupOptionsForm : System.Windows.Forms.Form {
    /// <summary>
    /// Written on every valid edit of the text box, not only on OK, so its value changes even when
    /// the dialog is cancelled.
    /// </summary>
    internal Double Tolerance { get; set; }
    internal bool DuplicateLines { get; set; }
    internal bool DuplicatePoints { get; set; }
    internal bool CoPlanarLines { get; set; }
    internal bool CoPlanarPoints { get; set; }
    public CleanupOptionsForm() {
      InitializeComponent();
    }

    private void buttonOk_Click(object sender, EventArgs e) {
      // A non-empty error means the latest text failed to parse, so Tolerance was not updated from
      // it.
      if (!String.IsNullOrEmpty(this.errorProvider1.GetError(textBoxAccuracy))) {
        MessageBox.Show("Virheellinen lukuarvo, käytetään arvoa 0.003m", "Virheellinen toleranssi");
        Tolerance = 0.004;
      }
      // The four flags change only here, so leaving the dialog another way keeps their earlier
      // values.
      DuplicateLines = this.checkBoxDuplicateLines.Checked;
      DuplicatePoints =this.checkBoxLinePoints.Checked;
      CoPlanarLines = this.checkBoxUnnecessaryLines.Checked;
      CoPlanarPoints = this.checkBoxUnnecessaryPoints.Checked;

    }

    /// <summary>
    /// Any earlier error flag is cleared on every edit, so the OK handler sees only the state of
    /// the latest text. Parsing uses the invariant culture after a decimal comma is turned into a
    /// point, so both separators read the same.
    /// </summary>
    private void textBoxAccuracy_TextChanged(object sender, EventArgs e) {
      String newValString = this.textBoxAccuracy.Text;
      errorProvider1.Clear();
      // Empty text sets no error and leaves Tolerance unchanged.
      if (newValString == "")
        return;
      Double newVal=0.0;
      if(Double.TryParse(newValString.Replace(',', '.'),System.Globalization.NumberStyles.Float,System.Globalization.NumberFormatInfo.InvariantInfo, out newVal))
        Tolerance = newVal;
      else
        errorProvider1.SetError(textBoxAccuracy, "Virheellinen lukuarvo");
    }

    private void OptionsForm_Load(object sender, EventArgs e) {
      // Setting Text raises TextChanged, so Tolerance is parsed again from this three-decimal
      // form: 0.12345 becomes "0.123" and then 0.123.
      this.textBoxAccuracy.Text = Tolerance.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo);
      this.checkBoxDuplicateLines.Checked = DuplicateLines;
      this.checkBoxLinePoints.Checked = DuplicatePoints;
      this.checkBoxUnnecessaryLines.Checked = CoPlanarLines;
      this.checkBoxUnnecessaryPoints.Checked = CoPlanarPoints;

    }
  }
}
