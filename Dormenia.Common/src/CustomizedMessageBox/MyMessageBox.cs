/*
 * Builds and shows a modal WinForms message dialog from a MyMessageBoxOptions object: the Show
 * overloads fill in options and call ShowDialog, the private constructor lays out a bottom button
 * panel and a content panel with an optional system icon and wrapped text, and OnShown focuses the
 * default button and plays a system sound. Button captions come from Messages.GetMessageByKey, and
 * when the WPF application property names Burmese, labels and buttons switch to a Win Innwa font
 * via FontFamilyHelper.
 */
using System.Windows;

namespace Dormenia.Common.CustomizedMessageBox
{
    using System;

    using System.Drawing;
    using System.Windows.Forms;

    public sealed class MyMessageBox : Form
    {
        /// <summary>
        /// Each overload creates a fresh dialog and returns the DialogResult of the button that
        /// closed it; options it does not set keep the MyMessageBoxOptions defaults.
        /// </summary>
        public static DialogResult Show(MyMessageBoxOptions options)
        {
            return new MyMessageBox(options).ShowDialog();
        }

        public static DialogResult Show(string messageBoxText)
        {
            return new MyMessageBox(new MyMessageBoxOptions { Text = messageBoxText }).ShowDialog();
        }

        public static DialogResult Show(string messageBoxText, string caption)
        {
            return new MyMessageBox(new MyMessageBoxOptions { Text = messageBoxText, Caption = caption }).ShowDialog();
        }
        public static DialogResult Show(string messageBoxText, string caption, MessageBoxButtons buttons)
        {
            return new MyMessageBox(new MyMessageBoxOptions { Text = messageBoxText, Caption = caption, Buttons = buttons }).ShowDialog();
        }
        public static DialogResult Show(string messageBoxText, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            return new MyMessageBox(new MyMessageBoxOptions { Text = messageBoxText, Caption = caption, Buttons = buttons, DefaultButton = defaultButton }).ShowDialog();
        }

        public static DialogResult Show(string messageBoxText, string caption, MessageBoxIcon icon)
        {
            return new MyMessageBox(new MyMessageBoxOptions { Text = messageBoxText, Caption = caption, Icon = icon }).ShowDialog();
        }

        public static DialogResult Show(string messageBoxText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return new MyMessageBox(new MyMessageBoxOptions { Text = messageBoxText, Caption = caption, Buttons = buttons, Icon = icon }).ShowDialog();
        }

        public static DialogResult Show(string messageBoxText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return new MyMessageBox(new MyMessageBoxOptions { Text = messageBoxText, Caption = caption, Buttons = buttons, Icon = icon, DefaultButton = defaultButton }).ShowDialog();
        }

        /// <summary>
        /// Reads the language name stored under a key in WPF Application.Current.Properties,
        /// trimmed, falling back to English when the key is absent; only a case-insensitive match
        /// on burmese changes anything here.
        /// </summary>
        private static string CurrentLanguage
        {
            get
            {
                if(System.Windows.Application.Current.Properties["CalnobexCurrentLanguage"] != null)
                    return System.Windows.Application.Current.Properties["CalnobexCurrentLanguage"].ToString().Trim();
                else
                return "English";
            }
        }

        MyMessageBoxOptions options;

        private MyMessageBox(MyMessageBoxOptions options)
        {
            this.options = options;

            var buttonPanel = new Panel();
            var contentPanel = new Panel();
            // Layout stays suspended while controls are added; the buttons are measured and
            // repositioned only after the ResumeLayout calls further down.
            buttonPanel.SuspendLayout();
            contentPanel.SuspendLayout();
            this.SuspendLayout();
            this.Font = SystemFonts.MessageBoxFont;

            buttonPanel.BackColor = SystemColors.Control;
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Padding = new Padding(8);
            buttonPanel.AutoSize = true;
            buttonPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The code after this switch indexes buttonPanel.Controls, so the chosen value must
            // add at least one button. Abort, Retry and Ignore use fixed English text, while the
            // other captions are looked up by key. CancelButton, which Esc triggers, is the Cancel
            // button where there is one and OK for the OK-only box; YesNo and AbortRetryIgnore set
            // none.
            switch (options.Buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    AddButton(buttonPanel, "Abort", DialogResult.Abort);
                    AddButton(buttonPanel, "Retry", DialogResult.Retry);
                    AddButton(buttonPanel, "Ignore", DialogResult.Ignore);
                    break;
                case MessageBoxButtons.OK:
                    this.CancelButton = AddButton(buttonPanel, Messages.GetMessageByKey("ok"), DialogResult.OK);
                    break;
                case MessageBoxButtons.OKCancel:
                    AddButton(buttonPanel, Messages.GetMessageByKey("ok"), DialogResult.OK);
                    this.CancelButton = AddButton(buttonPanel, Messages.GetMessageByKey("Cancel"), DialogResult.Cancel);
                    break;
                case MessageBoxButtons.RetryCancel:
                    AddButton(buttonPanel, Messages.GetMessageByKey("retry"), DialogResult.Retry);
                    this.CancelButton = AddButton(buttonPanel, Messages.GetMessageByKey("Cancel"), DialogResult.Cancel);
                    break;
                case MessageBoxButtons.YesNo:
                    AddButton(buttonPanel, Messages.GetMessageByKey("Yes"), DialogResult.Yes);
                    AddButton(buttonPanel, Messages.GetMessageByKey("No"), DialogResult.No);
                    break;
                case MessageBoxButtons.YesNoCancel:
                    AddButton(buttonPanel, Messages.GetMessageByKey("Yes"), DialogResult.Yes);
                    AddButton(buttonPanel, Messages.GetMessageByKey("No"), DialogResult.No);
                    this.CancelButton = AddButton(buttonPanel, Messages.GetMessageByKey("Cancel"), DialogResult.Cancel);
                    break;
            }

            contentPanel.AutoSize = true;
            contentPanel.Dock = DockStyle.Fill;

            // Information, Error, Stop and Warning share values with Asterisk, Hand, Hand and
            // Exclamation, so they reach these cases; Exclamation draws SystemIcons.Warning.
            if (options.Icon != MessageBoxIcon.None)
            {
                var pictureBox = new PictureBox();
                ((System.ComponentModel.ISupportInitialize)(pictureBox)).BeginInit();

                pictureBox.Location = new Point(20, 20);
                pictureBox.Size = new Size(32, 32);
                pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
                pictureBox.Margin = new Padding(20);
                contentPanel.Controls.Add(pictureBox);
                switch (options.Icon)
                {
                    case MessageBoxIcon.None:
                        break;
                    case MessageBoxIcon.Asterisk:
                        pictureBox.Image = SystemIcons.Asterisk.ToBitmap();
                        break;
                    case MessageBoxIcon.Question:
                        pictureBox.Image = SystemIcons.Question.ToBitmap();
                        break;
                    case MessageBoxIcon.Hand:
                        pictureBox.Image = SystemIcons.Hand.ToBitmap();
                        break;
                    case MessageBoxIcon.Exclamation:
                        pictureBox.Image = SystemIcons.Warning.ToBitmap();
                        break;
                }
                ((System.ComponentModel.ISupportInitialize)(pictureBox)).EndInit();
            }

            var textLabel = new Label();
            textLabel.AutoSize = true;
            // Only a Burmese setting changes the label font here; a Font given in options, applied
            // below, overrides it.
            if (CurrentLanguage.ToLower().Equals("burmese"))
            {
                FontFamilyHelper.SetLabelFontFamily("Win Innwa", ref textLabel, 12f);
            }
            if (options.Icon != MessageBoxIcon.None)
            {
                // The icon sits at x 20 and is 32 wide, so text starting at x 60 leaves an 8-pixel
                // gap to its right.
                textLabel.Location = new Point(60, 30);
                textLabel.Padding = new Padding(0, 0, 20, 20);
            }
            else
            {
                textLabel.Padding = new Padding(20, 20, 20, 20);
            }
            textLabel.Text = options.Text;

            if (options.Font != null)
                textLabel.Font = options.Font;

            // Caps the label at 600 pixels wide, so longer text wraps, and at the primary screen's
            // working height minus 70.
            textLabel.MaximumSize = new Size(600, Screen.PrimaryScreen.WorkingArea.Height - 70);
            contentPanel.Controls.Add(textLabel);

            //Add control
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = SystemColors.Window;
            this.Controls.Add(contentPanel);
            this.Controls.Add(buttonPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MyMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = options.Caption;

            this.Owner = options.Owner;
            // options.StartPosition overrides the CenterParent assigned above.
            this.StartPosition = options.StartPosition;

            int defaultButtonIndex;
            switch (options.DefaultButton)
            {
                case MessageBoxDefaultButton.Button1:
                    defaultButtonIndex = 0;
                    break;
                case MessageBoxDefaultButton.Button2:
                    defaultButtonIndex = 1;
                    break;
                case MessageBoxDefaultButton.Button3:
                    defaultButtonIndex = 2;
                    break;
                default:
                    defaultButtonIndex = 0;
                    break;
            }
            // Maps to the last button when fewer exist, e.g. YesNo with Button3 gives index 1, the
            // No button.
            if (!(defaultButtonIndex < buttonPanel.Controls.Count))
                defaultButtonIndex = buttonPanel.Controls.Count - 1;

            // Enter presses the AcceptButton, and OnShown gives it focus.
            this.AcceptButton = (IButtonControl)buttonPanel.Controls[defaultButtonIndex];

            // Resuming the button panel first lets the last button's bounds size the form: with
            // three buttons its right edge is 2×80+8+75 = 243, so the minimum width is 243+8+8 =
            // 259.
            buttonPanel.ResumeLayout(true);

            Control lastButton = buttonPanel.Controls[buttonPanel.Controls.Count - 1];
            this.MinimumSize = new Size(lastButton.Bounds.Right + buttonPanel.Padding.Left + buttonPanel.Padding.Right, 0);

            contentPanel.ResumeLayout(true);

            this.ResumeLayout(true);

            // After the form's AutoSize layout the buttons are right-aligned: walking from last to
            // first, each is placed to end at x, and x then moves left by its width plus 5. With
            // Bounds.Right 300 and padding 8, x starts at 292, the last 75-wide button starts at
            // 217, and the one before it at 137.
            int x = buttonPanel.Bounds.Right - buttonPanel.Padding.Right;
            for (int i = buttonPanel.Controls.Count - 1; i >= 0; i--)
            {
                lastButton = buttonPanel.Controls[i];
                lastButton.Location = new Point(x - lastButton.Width, lastButton.Location.Y);
                x = x - lastButton.Width - 5;
            }
        }

        /// <summary>
        /// Adds a 75×24 button at offset × 80 plus the panel padding, leaving 5 pixels between
        /// buttons, with TabIndex equal to the count already added so tab order follows add order.
        /// Setting DialogResult makes a click close the modal dialog with that result.
        /// </summary>
        private static Button AddButton(Panel buttonPanel, string text, DialogResult result)
        {
            int offset = buttonPanel.Controls.Count;
            Button button = new Button
            {
                Size = new System.Drawing.Size(75, 24),
                Location = new Point(offset * 80 + buttonPanel.Padding.Right, buttonPanel.Padding.Top),
                TabIndex = offset,
                Text = text
            };

            if (CurrentLanguage.ToLower().Equals("burmese"))
            {
                FontFamilyHelper.SetButtonFontFamily("Win Innwa", ref button, 12f);
            }
            button.DialogResult = result;
            buttonPanel.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Focusing the AcceptButton relies on the constructor having set it. NoSound mutes
        /// everything; with no icon the plain beep plays unless NoBeep is set, and each listed icon
        /// plays its matching system sound.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            ((Control)this.AcceptButton).Focus();

            if (!this.options.NoSound)
            {
                switch (this.options.Icon)
                {
                    case MessageBoxIcon.None:
                        if (!this.options.NoBeep)
                            System.Media.SystemSounds.Beep.Play();
                        break;
                    case MessageBoxIcon.Asterisk:
                        System.Media.SystemSounds.Asterisk.Play();
                        break;
                    case MessageBoxIcon.Question:
                        System.Media.SystemSounds.Question.Play();
                        break;
                    case MessageBoxIcon.Hand:
                        System.Media.SystemSounds.Hand.Play();
                        break;
                    case MessageBoxIcon.Exclamation:
                        System.Media.SystemSounds.Exclamation.Play();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Plain field bag read by MyMessageBox; the initialisers give empty text and caption, no
    /// owner, a CenterParent start, an OK button, no icon and Button1 as default.
    /// </summary>
    public sealed class MyMessageBoxOptions
    {
        public string Text = string.Empty;
        public string Caption = string.Empty;

        public Form Owner;

        public FormStartPosition StartPosition = FormStartPosition.CenterParent;

        public MessageBoxButtons Buttons = MessageBoxButtons.OK;

        public MessageBoxIcon Icon = MessageBoxIcon.None;

        public MessageBoxDefaultButton DefaultButton = MessageBoxDefaultButton.Button1;

        /// <summary>
        /// NoBeep only silences the no-icon beep; NoSound silences every sound.
        /// </summary>
        public bool NoBeep;

        public bool NoSound;

        /// <summary>
        /// When null, the label keeps the dialog's message-box font or the Burmese font.
        /// </summary>
        public Font Font;
    }
}
