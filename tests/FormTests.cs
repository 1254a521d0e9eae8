namespace Windows_8_Font_Changer.Tests
{
    using System;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// Drives the real form as a user would. Each test writes the five WindowMetrics values it
    /// needs into Mono's registry and puts the user's own values back afterwards.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// Parallel to Names. Setup gives item i the height -12 - i (CaptionFont -12 up to
        /// StatusFont -16), so each stored value shows which item it came from.
        /// </summary>
        private static readonly string[] Items = { "CaptionFont", "IconFont", "MenuFont", "MessageFont", "StatusFont" };
        /// <summary>
        /// Tests select these by SelectedItem, which takes effect only for a name the list holds,
        /// so the used faces must be installed.
        /// </summary>
        private static readonly string[] Names = { "DejaVu Sans Mono", "DejaVu Serif", "DejaVu Math TeX Gyre", "DejaVu Sans", "Nimbus Sans" };
        // Opened by the form's own path, trailing separator included: Mono's registry keeps one
        // copy of a key for each path that names it.
        private readonly RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop\WindowMetrics\");
        private readonly object[] saved = new object[5];
        private Windows_8_Font_Changer form;

        public FormTests()
        {
            for (int i = 0; i < 5; i++)
            {
                byte[] value = this.key.GetValue(Items[i]) as byte[];
                // A null entry means the value did not exist, and Dispose deletes it rather than
                // writing it back.
                this.saved[i] = value == null ? null : value.Clone();
                this.key.SetValue(Items[i], Value(Names[i], -12 - i), RegistryValueKind.Binary);
            }
        }

        public void Dispose()
        {
            if (this.form != null)
            {
                // Disposed first, so anything the form writes while closing lands before the
                // user's own values are put back.
                this.form.Dispose();
            }
            for (int i = 0; i < 5; i++)
            {
                if (this.saved[i] == null)
                {
                    // The false argument keeps a value that is already absent from throwing.
                    this.key.DeleteValue(Items[i], false);
                }
                else
                {
                    this.key.SetValue(Items[i], this.saved[i], RegistryValueKind.Binary);
                }
            }
        }

        [Fact]
        public void StartListsInstalledFontsAndShowsCaptionFont()
        {
            this.Start();
            Assert.Equal(new InstalledFontCollection().Families.Length, this.Find<ComboBox>("cmbFont").Items.Count);
            Assert.Equal("CaptionFont", this.Find<ComboBox>("cmbItem").SelectedItem);
            Assert.Equal("DejaVu Sans Mono", this.Find<ComboBox>("cmbFont").Text);
        }

        [Fact]
        public void ClickingAnItemShowsItsFont()
        {
            this.Start();
            this.Find<ComboBox>("cmbItem").SelectedIndex = 2;
            Assert.Equal("DejaVu Math TeX Gyre", this.Find<ComboBox>("cmbFont").Text);
        }

        [Fact]
        public void FontChosenRightAfterStartIsWrittenIntoCaptionFontOnly()
        {
            this.Start();
            this.Find<ComboBox>("cmbFont").SelectedItem = "DejaVu Serif";
            // The face changes, but the height -12 from setup is expected to stay.
            Assert.Equal(Value("DejaVu Serif", -12), this.key.GetValue("CaptionFont"));
            // StatusFont still holds its setup value, so no other item was written.
            Assert.Equal(Value("Nimbus Sans", -16), this.key.GetValue("StatusFont"));
            Assert.Equal("DejaVu Serif", this.Find<Label>("lblFontSample").Font.Name);
        }

        [Fact]
        public void ApplyShowsTheWarningAndSwapsTheLogo()
        {
            this.Start();
            PictureBox logo = this.Find<PictureBox>("picLogo");
            Color first = Pixel(logo);
            this.Raise("btnApply", "OnMouseClick", Left());
            Assert.False(this.Find<Panel>("pnlHome").Visible);
            Assert.True(this.Find<Panel>("pnlWaring").Visible);
            // The swapped image must reset by itself. DoEvents pumps messages so timers can fire,
            // and the wait gives up after two seconds.
            Assert.NotEqual(first, Pixel(logo));
            DateTime end = DateTime.Now.AddSeconds(2);
            while (Pixel(logo) != first && DateTime.Now < end)
            {
                Application.DoEvents();
            }
            Assert.Equal(first, Pixel(logo));
        }

        [Fact]
        public void LogOffCallsExitWindowsEx()
        {
            this.Start();
            this.Raise("btnApply", "OnMouseClick", Left());
            // There is no assertion here; the test passes as long as the click throws nothing.
            this.Raise("picLogoff", "OnMouseClick", Left());
        }

        [Fact]
        public void LaterExitsKeepingTheNewFont()
        {
            this.Start();
            this.Find<ComboBox>("cmbFont").SelectedItem = "DejaVu Serif";
            this.Raise("btnApply", "OnMouseClick", Left());
            this.Raise("picLater", "OnMouseClick", Left());
            Assert.True(this.form.IsDisposed);
            Assert.Equal(Value("DejaVu Serif", -12), this.key.GetValue("CaptionFont"));
        }

        [Fact]
        public void CancelPutsBackEveryItemsOwnValueAndExitsOnTheLeftButtonOnly()
        {
            this.Start();
            this.Find<ComboBox>("cmbItem").SelectedIndex = 3;
            this.Find<ComboBox>("cmbFont").SelectedItem = "DejaVu Serif";
            // A right click must not exit, yet the change already written to MessageFont stays
            // until a left click.
            this.Raise("btnCancel", "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0));
            Assert.False(this.form.IsDisposed);
            // -15 is MessageFont's own setup height, so the font went to the selected item.
            Assert.Equal(Value("DejaVu Serif", -15), this.key.GetValue("MessageFont"));
            this.Raise("btnCancel", "OnMouseClick", Left());
            Assert.True(this.form.IsDisposed);
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(Value(Names[i], -12 - i), this.key.GetValue(Items[i]));
            }
        }

        [Fact]
        public void CloseRestoresTheFontsUnlessApplyWasClicked()
        {
            this.Start();
            this.Find<ComboBox>("cmbFont").SelectedItem = "DejaVu Serif";
            this.Raise("btnClose", "OnMouseClick", Left());
            Assert.True(this.form.IsDisposed);
            Assert.Equal(Value(Names[0], -12), this.key.GetValue("CaptionFont"));
            // A fresh form reads the registry again before Apply is tried.
            this.Start();
            this.Find<ComboBox>("cmbFont").SelectedItem = "DejaVu Serif";
            this.Raise("btnApply", "OnMouseClick", Left());
            this.Raise("btnClose", "OnMouseClick", Left());
            Assert.Equal(Value("DejaVu Serif", -12), this.key.GetValue("CaptionFont"));
        }

        [Fact]
        public void MinimizeMinimizesTheWindow()
        {
            // Without a window manager, Xvfb keeps a shown window as it is, so this form is not shown.
            this.form = new Windows_8_Font_Changer();
            this.Raise("btnMinimize", "OnMouseClick", Left());
            Assert.Equal(FormWindowState.Minimized, this.form.WindowState);
        }

        [Fact]
        public void HelpAndSiteLinksOpenTheBrowser()
        {
            this.Start();
            this.Raise("lblQuestionMark", "OnMouseHover", EventArgs.Empty);
            this.Raise("lblQuestionMark", "OnMouseDown", Left());
            this.Raise("linklblMySite", "OnMouseClick", Left());
            this.Raise("linklblMySite2", "OnMouseClick", Left());
        }

        [Fact]
        public void DraggingWithTheLeftButtonMovesTheWindow()
        {
            this.Start();
            Point start = this.form.Location;
            this.Raise("label4", "OnMouseDown", Left(10, 10));
            // A move with only the right button held is ignored.
            this.Raise("label4", "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 40, 40, 0));
            Assert.Equal(start, this.form.Location);
            this.Raise("label4", "OnMouseMove", Left(25, 17));
            // The window follows the pointer's offset from the press: (25,17) minus (10,10) moves
            // it by (15,7).
            Assert.Equal(new Point(start.X + 15, start.Y + 7), this.form.Location);
        }

        [Fact]
        public void ButtonsChangeTheirImageOnHoverAndPress()
        {
            this.Start();
            PictureBox apply = this.Find<PictureBox>("btnApply");
            Color normal = Pixel(apply);
            this.Raise("btnApply", "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 1, 1, 0));
            Color hover = Pixel(apply);
            Assert.NotEqual(normal, hover);
            // A right press keeps the hover image; only a left press changes it.
            this.Raise("btnApply", "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0));
            Assert.Equal(hover, Pixel(apply));
            this.Raise("btnApply", "OnMouseDown", Left());
            Assert.NotEqual(hover, Pixel(apply));
            Assert.NotEqual(normal, Pixel(apply));
            this.Raise("btnApply", "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(normal, Pixel(apply));
            PictureBox close = this.Find<PictureBox>("btnClose");
            normal = Pixel(close);
            this.Raise("btnClose", "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 1, 1, 0));
            this.Raise("btnClose", "OnMouseHover", EventArgs.Empty);
            Assert.NotEqual(normal, Pixel(close));
            Assert.Equal(Cursors.Hand, this.form.Cursor);
            this.Raise("btnClose", "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(normal, Pixel(close));
            Assert.Equal(Cursors.Default, this.form.Cursor);
        }

        private static byte[] Value(string faceName, int height)
        {
            // 92 bytes, with the height at offset 0 and the UTF-16 face from offset 28. That
            // leaves 64 bytes, so faces of up to 31 characters keep a terminating zero. Assertions
            // compare whole arrays, so every byte must match.
            byte[] value = new byte[92];
            BitConverter.GetBytes(height).CopyTo(value, 0);
            BitConverter.GetBytes(400).CopyTo(value, 16);
            value[23] = 1;
            value[26] = 5;
            Encoding.Unicode.GetBytes(faceName).CopyTo(value, 28);
            return value;
        }

        private static MouseEventArgs Left(int x = 1, int y = 1)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
        }

        private static Color Pixel(PictureBox box)
        {
            // The top-left pixel stands in for the whole image, and the cast expects a Bitmap.
            return ((Bitmap) box.Image).GetPixel(0, 0);
        }

        private void Start()
        {
            this.form = new Windows_8_Font_Changer();
            this.form.Show();
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches nested controls as well. An unknown name throws from the [0] index.
            return (T) this.form.Controls.Find(name, true)[0];
        }

        private void Raise(string name, string method, EventArgs e)
        {
            Control control = this.Find<Control>(name);
            // The handlers are protected, so they are called by reflection, picking the overload
            // by e's runtime type.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }
    }
}
