/*
 * Lets the user pick a system UI item and a font, and writes that font's face name into the item's
 * binary value under the current user's WindowMetrics registry key. Load reads the first five
 * items' values and keeps their face names so that Cancel, or Close before Apply, can write them
 * back. Selecting an item loads its bytes into the shared lastSubKey buffer, and selecting a font
 * edits that buffer and saves it at once, so changes reach the registry before Apply is clicked.
 * Apply only switches to a second panel where the user chooses to log off now or later. The
 * remaining handlers swap button images, show tooltips and drag the window.
 */
namespace Windows_8_Font_Changer
{
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class Windows_8_Font_Changer : Form
    {
        private GroupBox gpbSample;
        private Label lblFontSample;
        private Label label2;
        private Label label1;
        private ComboBox cmbItem;
        private ComboBox cmbFont;
        private PictureBox btnApply;
        private PictureBox btnCancel;
        private LinkLabel linklblMySite;
        /// <summary>
        /// Pointer position within the form at the last mouse press. MouseMove shifts the form by
        /// the distance from this point, so the grabbed spot stays under the cursor.
        /// </summary>
        private Point lastClick;
        private PictureBox picLogo;
        private Panel pnlHome;
        private Panel pnlWaring;
        private PictureBox picLogoff;
        private Label lblWarning;
        private PictureBox picLater;
        private LinkLabel linklblMySite2;
        private string itemName;
        private string fontName;
        /// <summary>
        /// Item names and their original face names, captured in Load and filled at matching
        /// indexes. Cancle reads both to restore them, and the size of five matches the loops in
        /// Load and Cancle.
        /// </summary>
        private string[] currentItemName = new string[5];
        private string[] currentFontName = new string[5];
        /// <summary>
        /// Bytes of the item being edited, read from the registry and changed in place by
        /// ChangeFont. Load and Cancle reuse it while looping, so only a later item selection makes
        /// it hold the selected item's value again.
        /// </summary>
        private byte[] lastSubKey;
        private RegistryKey rk1 = Microsoft.Win32.Registry.CurrentUser;
        /// <summary>
        /// Opened writable in the constructor, and every read and write below goes through it.
        /// </summary>
        private RegistryKey rkWindowMetrics;
        private Timer timer1 = new Timer();
        private int timeCount;
        /// <summary>
        /// Set by Apply. When true, Close keeps the new fonts instead of restoring the captured
        /// ones.
        /// </summary>
        private bool Apply = false;
        private ToolTip tooltip1 = new ToolTip();
        private Label label4;
        private PictureBox btnClose;
        private PictureBox btnMinimize;
        private Label lblQuestionMark;
        private IContainer components = null;

        /// <summary>
        /// Win32 shutdown call. picLogoff_MouseClick passes zero flags, which requests a log off of
        /// the current user.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="ExitWindowsEx")]
        public static extern int ExitWindowsEx(int operationFlag, int operationReason);

        public Windows_8_Font_Changer()
        {
            this.InitializeComponent();
            this.rkWindowMetrics = this.rk1.OpenSubKey(@"Control Panel\Desktop\WindowMetrics\", true);
        }

        private void Windows_8_Font_Changer_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Example: a press at (10,10) followed by a move to (15,12) shifts the form 5
                // right and 2 down.
                this.Left += e.X - this.lastClick.X;
                this.Top += e.Y - this.lastClick.Y;
            }
        }

        private void Windows_8_Font_Changer_MouseDown(object sender, MouseEventArgs e)
        {
            this.lastClick = new Point(e.X, e.Y);
        }

        private void Windows_8_Font_Changer_Load(object sender, EventArgs e)
        {
            this.LoadInstalledFonts();
            // Uses the first five entries of cmbItem as registry value names, so the list must
            // hold at least five.
            for (int i = 0; i < 5; i++)
            {
                this.currentItemName[i] = this.cmbItem.Items[i].ToString();
                this.lastSubKey = (byte[]) this.rkWindowMetrics.GetValue(this.currentItemName[i]);
                this.fontName = "";
                // Only bytes of 0x20 and above are kept, so the zero high bytes and the zero
                // padding drop out. For example, 41 00 72 00 69 00 61 00 6C 00 00 … reads back as
                // "Arial".
                for (int j = 28; j < this.lastSubKey.Length; j++)
                {
                    if (this.lastSubKey[j] >= 0x20)
                    {
                        this.fontName = this.fontName + Convert.ToChar(this.lastSubKey[j]);
                    }
                }
                this.currentFontName[i] = this.fontName;
            }
            // This runs only after the originals are captured, so nothing has been written yet.
            // Setting the index raises cmbItem_SelectedIndexChanged, which sets itemName and loads
            // item 0 into lastSubKey.
            this.cmbItem.SelectedIndex = 0;
        }

        private void LoadInstalledFonts()
        {
            InstalledFontCollection fonts = new InstalledFontCollection();
            foreach (FontFamily family in fonts.Families)
            {
                this.cmbFont.Items.Add(family.Name);
            }
        }

        /// <summary>
        /// Uses the same face-name parsing as Load and leaves the chosen item's bytes in lastSubKey
        /// for ChangeFont to edit.
        /// </summary>
        private void cmbItem_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.itemName = this.cmbItem.SelectedItem.ToString();
            this.lastSubKey = (byte[]) this.rkWindowMetrics.GetValue(this.itemName);
            this.fontName = "";
            for (int i = 28; i < this.lastSubKey.Length; i++)
            {
                if (this.lastSubKey[i] >= 0x20)
                {
                    this.fontName = this.fontName + Convert.ToChar(this.lastSubKey[i]);
                }
            }
            // Only shows the current name in the box and writes nothing to the registry.
            this.cmbFont.Text = this.fontName;
        }

        private void cmbFont_SelectedIndexChanged(object sender, EventArgs e)
        {
            // ChangeFont saves to the registry immediately. Apply and Cancel only decide whether
            // these writes stay.
            this.ChangeFont();
            this.fontName = this.cmbFont.SelectedItem.ToString();
            this.lblFontSample.Font = new Font(this.fontName, 12f);
        }

        /// <summary>
        /// From offset 28 it stores each character's low byte followed by a zero byte, then zeroes
        /// the rest of the buffer so no tail of a longer old name remains. Example: writing "Arial"
        /// over an eight-character name fills bytes 28 to 37 and zeroes bytes 38 to 43, which held
        /// the last three old characters. Bytes before offset 28 are never touched, so the item
        /// keeps its other settings.
        /// </summary>
        private void ChangeFont()
        {
            this.fontName = this.cmbFont.SelectedItem.ToString();
            int index = 28;
            for (int i = 0; i < this.fontName.Length; i++)
            {
                this.lastSubKey[index] = (byte) this.fontName[i];
                this.lastSubKey[index + 1] = 0;
                index += 2;
            }
            for (int i = index; i < this.lastSubKey.Length; i++)
            {
                this.lastSubKey[i] = 0;
            }
            // Saves under itemName, which is set by the most recent item selection.
            this.rkWindowMetrics.SetValue(this.itemName, this.lastSubKey, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Writes the names captured in Load back to all five items. Each item keeps its own bytes
        /// before offset 28.
        /// </summary>
        private void Cancle()
        {
            for (int count = 0; count < 5; count++)
            {
                // Reads each value afresh so that only the name bytes change and each item keeps
                // its own leading bytes.
                this.lastSubKey = (byte[]) this.rkWindowMetrics.GetValue(this.currentItemName[count]);
                this.fontName = this.currentFontName[count];
                int index = 28;
                for (int i = 0; i < this.fontName.Length; i++)
                {
                    this.lastSubKey[index] = (byte) this.fontName[i];
                    this.lastSubKey[index + 1] = 0;
                    index += 2;
                }
                for (int i = index; i < this.lastSubKey.Length; i++)
                {
                    this.lastSubKey[i] = 0;
                }
                this.rkWindowMetrics.SetValue(this.currentItemName[count], this.lastSubKey, RegistryValueKind.Binary);
            }
        }

        /// <summary>
        /// Alternates the logo on each tick: even counts show myAppLogo2 and odd counts show
        /// myAppLogo. At the 200 ms interval set by Apply, each image shows for one tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            this.timeCount++;
            if ((this.timeCount % 2) == 0)
            {
                this.picLogo.Image = Properties.Resources.myAppLogo2;
            }
            else
            {
                this.picLogo.Image = Properties.Resources.myAppLogo;
            }
        }

        /// <summary>
        /// This handler and those below give each picture button three images: hover on MouseMove,
        /// pressed on a left MouseDown, and normal on MouseLeave. Only MouseLeave restores the
        /// normal image.
        /// </summary>
        private void btnApply_MouseMove(object sender, MouseEventArgs e)
        {
            this.btnApply.Image = Properties.Resources.btnApply2;
        }

        private void btnApply_MouseLeave(object sender, EventArgs e)
        {
            this.btnApply.Image = Properties.Resources.btnApply1;
        }

        private void btnCancel_MouseMove(object sender, MouseEventArgs e)
        {
            this.btnCancel.Image = Properties.Resources.btnCancel2;
        }

        private void btnCancel_MouseLeave(object sender, EventArgs e)
        {
            this.btnCancel.Image = Properties.Resources.btnCancel1;
        }

        private void btnApply_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.btnApply.Image = Properties.Resources.btnApply3;
            }
        }

        private void btnCancel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.btnCancel.Image = Properties.Resources.btnCancel3;
            }
        }

        private void picLogoff_MouseMove(object sender, MouseEventArgs e)
        {
            this.picLogoff.Image = Properties.Resources.btnLogOff2;
        }

        private void picLogoff_MouseLeave(object sender, EventArgs e)
        {
            this.picLogoff.Image = Properties.Resources.btnLogOff1;
        }

        private void picLogoff_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.picLogoff.Image = Properties.Resources.btnLogOff3;
            }
        }

        private void picLater_MouseMove(object sender, MouseEventArgs e)
        {
            this.picLater.Image = Properties.Resources.btnLater2;
        }

        private void picLater_MouseLeave(object sender, EventArgs e)
        {
            this.picLater.Image = Properties.Resources.btnLater1;
        }

        private void picLater_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.picLater.Image = Properties.Resources.btnLater3;
            }
        }

        /// <summary>
        /// The hand cursor shows over the close and minimize glyphs and the help label. Their leave
        /// handlers reset the cursor and hide any tooltip shown on hover.
        /// </summary>
        private void btnClose_MouseMove(object sender, MouseEventArgs e)
        {
            this.btnClose.Image = Properties.Resources.Exit2;
            this.Cursor = Cursors.Hand;
        }

        private void btnClose_MouseLeave(object sender, EventArgs e)
        {
            this.btnClose.Image = Properties.Resources.Exit1;
            this.Cursor = Cursors.Default;
            this.tooltip1.Hide(this);
        }

        private void btnMinimize_MouseMove(object sender, MouseEventArgs e)
        {
            this.btnMinimize.Image = Properties.Resources.Minimize2;
            this.Cursor = Cursors.Hand;
        }

        private void btnMinimize_MouseLeave(object sender, EventArgs e)
        {
            this.btnMinimize.Image = Properties.Resources.Minimize1;
            this.Cursor = Cursors.Default;
            this.tooltip1.Hide(this);
        }

        private void btnMinimize_MouseHover(object sender, EventArgs e)
        {
            // The tooltip position is given in the form's client coordinates, not relative to the
            // button.
            this.tooltip1.Show("Minimize", this, 0x13b, 0x2d);
        }

        private void btnClose_MouseHover(object sender, EventArgs e)
        {
            this.tooltip1.Show("Exit", this, 0x159, 0x2d);
        }

        private void lblQuestionMark_MouseMove(object sender, MouseEventArgs e)
        {
            this.lblQuestionMark.ForeColor = Color.FromArgb(0, 0xc5, 0xf6);
            this.Cursor = Cursors.Hand;
        }

        private void lblQuestionMark_MouseLeave(object sender, EventArgs e)
        {
            this.lblQuestionMark.ForeColor = Color.FromArgb(0x8e, 0x8e, 0x8e);
            this.Cursor = Cursors.Default;
            this.tooltip1.Hide(this);
        }

        private void lblQuestionMark_MouseHover(object sender, EventArgs e)
        {
            this.tooltip1.Show("Help", this, 0x13b, 0x2d);
        }

        /// <summary>
        /// Cancel always restores the captured names before exiting, whether or not Apply was
        /// clicked.
        /// </summary>
        private void btnCancel_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Cancle();
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Writes nothing, because each font was saved when chosen. It marks the changes as kept,
        /// swaps the home panel for the warning panel and starts the logo blink.
        /// </summary>
        private void btnApply_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Apply = true;
                this.pnlHome.Visible = false;
                this.pnlWaring.Visible = true;
                this.picLogo.Image = Properties.Resources.myAppLogo2;
                this.timeCount = 0;
                this.timer1.Interval = 200;
                this.timer1.Tick += new EventHandler(this.timer1_Tick);
                this.timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Close keeps the changes only after Apply. Otherwise it restores them first, like Cancel.
        /// </summary>
        private void btnClose_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (!this.Apply)
                {
                    this.Cancle();
                }
                System.Windows.Forms.Application.Exit();
            }
        }

        private void btnMinimize_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                base.WindowState = FormWindowState.Minimized;
            }
        }

        private void lblQuestionMark_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Starts the named browser process with the help page address as its argument.
                Process.Start("iexplore.exe", "http://www.fontsite.example/p/windows-8-font-changer.html");
            }
        }

        /// <summary>
        /// Exits without restoring, so the saved names stay in the registry.
        /// </summary>
        private void picLater_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                System.Windows.Forms.Application.Exit();
            }
        }

        private void picLogoff_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Zero flags request a log off of the current user.
                Windows_8_Font_Changer.ExitWindowsEx(0, 0);
            }
        }

        private void linklblMySite_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Process.Start("iexplore.exe", "http://www.fontsite.example");
            }
        }

        /// <summary>
        /// Disposes the designer's component container before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }



}
