/*
 * A fixed-size notice dialog, built entirely in code, that warns users of this Outlook version
 * about the toolbar's limits and names the parameter that turns the notice off.
 */
namespace KPOTAddin
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Komunikat dla użytkowników programu Outlook 2000.
    /// </summary>
    public class FOutlook2000 : Form
    {
        public FOutlook2000()
        {
            Button btnOK = new Button();
            btnOK.Text = "OK";
            // Setting DialogResult closes a form shown with ShowDialog when the button is clicked,
            // and returns OK to the caller.
            btnOK.DialogResult = DialogResult.OK;
            // 170 roughly centres the default 75-pixel-wide button in the 420-pixel client area:
            // (420 − 75) / 2 ≈ 172.
            btnOK.Location = new Point(170, 95);

            Label lblInfo = new Label();
            lblInfo.Location = new Point(12, 12);
            lblInfo.Size = new Size(396, 75);
            lblInfo.Text = "Pasek narzędzi Kancelarii Prawnej działa w programie Outlook 2000 z ograniczeniami. "
                + "Zalecamy nowszą wersję programu Outlook.\n\n"
                + "Komunikat można wyłączyć parametrem WylaczKomunikatOT2K programu Kancelaria Prawna.";

            this.Text = "Kancelaria Prawna - Outlook 2000";
            this.ClientSize = new Size(420, 130);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // AcceptButton makes the Enter key press OK as well.
            this.AcceptButton = btnOK;
            this.Controls.Add(lblInfo);
            this.Controls.Add(btnOK);
        }
    }
}
