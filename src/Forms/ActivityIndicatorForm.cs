using System.Drawing;
using System.Windows.Forms;

namespace TALLENEX.Applications.StruWalker.Controls.Forms
{
    /// <summary>
    /// A small window with a message and a running bar, shown while a long task works; it moves while the caller
    /// pumps messages.
    /// </summary>
    public class ActivityIndicatorForm : Form
    {
        /// <summary>
        /// The window titled caption, showing message.
        /// </summary>
        public ActivityIndicatorForm(string caption, string message)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 70);
            Controls.Add(new Label { Text = message, Location = new Point(10, 10), AutoSize = true });
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Bounds = new Rectangle(10, 35, 280, 20) });
        }
    }
}
