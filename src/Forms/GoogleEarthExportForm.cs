/*
 * A dialog that asks for the path of the KMZ file a document is exported to. The constructor
 * builds the controls, fills the path box from the document's path and keeps OK enabled only while
 * the trimmed text is non-empty. Browse replaces the text with the file chosen in a save dialog,
 * and KMZFileLocation hands the trimmed text to the caller after the dialog closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TALLENEX.Applications.StruWalker.Controls.Forms
{
    /// <summary>
    /// Asks where to save the Google Earth (KMZ) export. It suggests the document's path with the .kmz extension;
    /// OK is the accept button and needs a path.
    /// </summary>
    public class GoogleEarthExportForm : Form
    {
        private readonly TextBox mPathTextBox = new TextBox();

        /// <summary>
        /// The dialog for exporting the document.
        /// </summary>
        public GoogleEarthExportForm(StruWalkerDocument document)
        {
            Text = "Export to Google Earth";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(470, 80);

            Button browseButton = new Button { Text = "Browse...", Bounds = new Rectangle(385, 9, 75, 23) };
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(304, 45, 75, 23) };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(385, 45, 75, 23) };
            mPathTextBox.Bounds = new Rectangle(75, 10, 300, 20);
            // The handler is attached before the text is seeded, so the seeding below runs it when
            // the text changes.
            mPathTextBox.TextChanged += (sender, e) => okButton.Enabled = mPathTextBox.Text.Trim().Length > 0;
            // A null or empty DocumentPath leaves the box empty. Otherwise the last extension is
            // replaced, so a path such as models\a.xyz becomes models\a with
            // GoogleEarthExport.ZippedKMLExtension in its place.
            mPathTextBox.Text = string.IsNullOrEmpty(document.DocumentPath) ? "" : Path.ChangeExtension(document.DocumentPath, GoogleEarthExport.ZippedKMLExtension);
            // This covers the empty case, where assigning "" to an empty box does not change the
            // text and so does not run the handler.
            okButton.Enabled = mPathTextBox.Text.Length > 0;
            browseButton.Click += BrowseButton_Click;

            Controls.Add(new Label { Text = "KMZ file:", Location = new Point(10, 13), AutoSize = true });
            Controls.Add(mPathTextBox);
            Controls.Add(browseButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The path of the KMZ file to write.
        /// </summary>
        public string KMZFileLocation
        {
            // Trimmed, like the enable check, so spaces typed around the path do not reach the
            // caller.
            get { return mPathTextBox.Text.Trim(); }
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "Google Earth (*.kmz)|*.kmz";
                // The save dialog opens on the current path, so it starts from the suggested file.
                saveFileDialog.FileName = KMZFileLocation;
                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Setting the text runs the TextChanged handler, which re-enables OK.
                    mPathTextBox.Text = saveFileDialog.FileName;
                }
            }
        }
    }
}
