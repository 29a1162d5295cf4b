/*
 * Shows a modal, topmost window with a read-only, scrollable message, an OK button and a checkbox.
 * Callback creates the window, blocks in ShowDialog, then turns the checkbox state into 1 or 0.
 * The checkbox is copied into nodisp when the form closes, so Callback reads it after the dialog
 * ends.
 */
namespace Dialann
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class pause : Form
    {
        private TextBox TXT_MSG;
        private CheckBox CHK_NODISP;
        private IContainer components;
        /// <summary>
        /// Set only in pause_FormClosed, so it stays false until the form has closed.
        /// </summary>
        private bool nodisp;

        /// <summary>
        /// Of CallbackDelegate's shape: shows the dialog modally with msg and returns 1 when
        /// "Do not display from next time" was ticked, else 0.
        /// </summary>
        public static int Callback(string msg)
        {
            using (pause dlg = new pause(msg))
            {
                dlg.ShowDialog();
                return dlg.nodisp ? 1 : 0;
            }
        }

        public pause(string msg)
        {
            try
            {
                this.InitializeComponent();
                Font font = this.Font;
                float sizeInPoints = font.SizeInPoints;
                this.TXT_MSG.Text = msg;
                // Keeps the message text at 10 points or more: a 9-point form font gives 10, while
                // 12 stays 12.
                float size = (sizeInPoints < 10f) ? 10f : sizeInPoints;
                this.TXT_MSG.Font = new Font(font.FontFamily, size, font.Style, font.Unit, font.GdiCharSet);
            }
            catch
            {
                // Frees the half-built form before rethrowing, because the caller never receives
                // an instance to dispose.
                base.Dispose(true);
                throw;
            }
        }

        private void BTN_OK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void pause_Load(object sender, EventArgs e)
        {
            // Brings the window to the foreground as it first loads.
            this.Activate();
        }

        private void pause_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.nodisp = this.CHK_NODISP.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (this.components != null)
                    {
                        this.components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        private void InitializeComponent()
        {
            TXT_MSG = new System.Windows.Forms.TextBox();
            CHK_NODISP = new System.Windows.Forms.CheckBox();
            Button BTN_OK = new Button();
            SuspendLayout();
            // 
            // BTN_OK
            // 
            BTN_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            BTN_OK.Location = new Point(200, 130);
            BTN_OK.Name = "BTN_OK";
            BTN_OK.Size = new Size(75, 23);
            BTN_OK.TabIndex = 1;
            BTN_OK.Text = "OK";
            BTN_OK.UseMnemonic = false;
            BTN_OK.UseVisualStyleBackColor = false;
            BTN_OK.Click += new EventHandler(BTN_OK_Click);
            // 
            // TXT_MSG
            // 
            TXT_MSG.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            TXT_MSG.BorderStyle = BorderStyle.None;
            TXT_MSG.Location = new Point(4, 4);
            TXT_MSG.Multiline = true;
            TXT_MSG.Name = "TXT_MSG";
            TXT_MSG.ReadOnly = true;
            TXT_MSG.ScrollBars = ScrollBars.Both;
            TXT_MSG.Size = new Size(280, 120);
            TXT_MSG.TabIndex = 0;
            TXT_MSG.TabStop = false;
            // 
            // CHK_NODISP
            // 
            CHK_NODISP.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            CHK_NODISP.AutoSize = true;
            CHK_NODISP.Location = new Point(4, 132);
            CHK_NODISP.Name = "CHK_NODISP";
            CHK_NODISP.Size = new Size(177, 18);
            CHK_NODISP.TabIndex = 2;
            CHK_NODISP.Text = "Do not display from next time";
            CHK_NODISP.UseCompatibleTextRendering = true;
            CHK_NODISP.UseMnemonic = false;
            CHK_NODISP.UseVisualStyleBackColor = false;
            // 
            // pause
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            ClientSize = new Size(284, 161);
            Controls.Add(BTN_OK);
            Controls.Add(CHK_NODISP);
            Controls.Add(TXT_MSG);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "pause";
            Text = "Dialann pause";
            TopMost = true;
            FormClosed += new FormClosedEventHandler(pause_FormClosed);
            Load += new EventHandler(pause_Load);
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
