/*
 * Shows a modal registration dialog with a message, a key box and Register and Close buttons, and
 * reports through Go whether a key was accepted. Both constructors only choose the message text
 * and share _Init for the layout. Register trims the key, then rejects it if it is empty or listed
 * in Definitions.BndKeys. Otherwise it passes the key to CodeMapAdm(0).StrToAd and refuses a null
 * result or one whose EDate is not after now. An accepted key is saved under
 * OptionKind.AkFullText, _result becomes 1, and the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
    #region FAuth
    /// <summary>
    /// Registration dialog: a licence key box with Register and Close.
    /// </summary>
    public class FAuth : Form
    {
        private OptionsManager _options;
        /// <summary>
        /// Stays 0 unless Register succeeds. Closing with Close, Escape or the window button
        /// therefore makes Go return 0.
        /// </summary>
        private int _result;
        private Label _lblMessage;
        private TextBox _txtKey;
        private Button _btnRegister;
        private Button _btnClose;

        /// <summary>
        /// The user's own registration (true), or the dialog shown when a gated action was refused (false).
        /// </summary>
        //=========================================================================================
        public FAuth(OptionsManager options, bool userRegistration)
        //=========================================================================================
        {
            _Init(options, userRegistration
                ? "Please enter your VelsaZa Code Map license key."
                : "The VelsaZa Code Map trial period is over or your license has expired. Please enter a valid license key.");
        }

        /// <summary>
        /// The expiry warning, with the text it is given.
        /// </summary>
        //=========================================================================================
        public FAuth(OptionsManager options, string expiryWarning)
        //=========================================================================================
        {
            // The warning is inserted between fixed words. An empty warning leaves only the fixed
            // parts and the final period.
            _Init(options, "Your VelsaZa Code Map license " + expiryWarning + ".");
        }

        //=========================================================================================
        private void _Init(OptionsManager options, string message)
        //=========================================================================================
        {
            _options = options;

            Text = "VelsaZa Code Map - Registration";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(420, 130);

            _lblMessage = new Label { Name = "lblMessage", Text = message, Location = new Point(12, 12), Size = new Size(396, 44) };
            _txtKey = new TextBox { Name = "txtKey", Location = new Point(12, 60), Size = new Size(396, 20) };
            _btnRegister = new Button { Name = "btnRegister", Text = "Register", Location = new Point(252, 95), Size = new Size(75, 23) };
            // DialogResult.Cancel on this button closes the modal dialog without needing a click
            // handler.
            _btnClose = new Button { Name = "btnClose", Text = "Close", Location = new Point(333, 95), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            _btnRegister.Click += _btnRegister_Click;
            Controls.AddRange(new Control[] { _lblMessage, _txtKey, _btnRegister, _btnClose });
            // Enter triggers Register and Escape triggers Close.
            AcceptButton = _btnRegister;
            CancelButton = _btnClose;
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>1 when a key was accepted and saved, else 0</returns>
        //=========================================================================================
        public int Go()
        //=========================================================================================
        {
            try
            {
                // Blocks until the dialog closes. If showing it throws, the exception is logged
                // and the current _result, normally 0, is returned.
                ShowDialog();
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
            return _result;
        }

        //=========================================================================================
        private void _btnRegister_Click(object sender, EventArgs e)
        //=========================================================================================
        {
            try
            {
                string key = _txtKey.Text.Trim();
                // The && short-circuits, so StrToAd is not called for an empty key or one found in
                // BndKeys. Both paths give null and show the same message.
                CodeMapAd ad = key.Length > 0 && !Definitions.BndKeys.Contains(key) ? new CodeMapAdm(0).StrToAd(key) : null;
                if (ad == null)
                {
                    _lblMessage.Text = "The license key could not be verified.";
                    _lblMessage.ForeColor = Color.FromKnownColor(KnownColor.Red);
                    return;
                }
                // DateTime.Compare returns 0 when EDate equals now, so that also counts as
                // expired. Only a strictly later date passes.
                if (DateTime.Compare(ad.EDate, DateTime.Now) <= 0)
                {
                    _lblMessage.Text = "The license key has expired, please renew.";
                    _lblMessage.ForeColor = Color.FromKnownColor(KnownColor.Red);
                    return;
                }

                // The key is saved before the dialog closes. If SaveOption throws, the catch logs
                // it, the dialog stays open and _result stays 0.
                _options.SaveOption(OptionKind.AkFullText, key);
                _result = 1;
                // Setting DialogResult on a modal form already ends ShowDialog, and Close is
                // called as well.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception exc)
            {
                Xout.LogExc(exc);
            }
        }
    }
    #endregion
}
