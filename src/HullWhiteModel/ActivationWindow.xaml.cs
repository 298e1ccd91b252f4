/*
 * Window that shows this machine's registration code for the user to copy, and accepts an
 * activation key. When it opens, it fills localized labels, the registration code from
 * Verification, and any key already held in KeysStorage. Confirming first checks the key's form.
 * It then regenerates the expected key for each program version from 1 up to
 * ProgramValues.MajorVersion and accepts the first match. On a match the key is stored, the window
 * closes and ActivationPerformed fires.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Functions;

namespace HullWhiteModel
{
    /// <summary>
    /// Interaction logic for ActivationWindow.xaml
    /// </summary>
    public partial class ActivationWindow : Window
    {
        /// <summary>
        /// Raised only after a key has matched and been written to KeysStorage. It carries no data
        /// and is null when nothing has subscribed.
        /// </summary>
        public event Action ActivationPerformed;

        public ActivationWindow()
        {
            InitializeComponent();
            Localizate();
            LoadRegistrationKey();
            LoadActivationKey();
        }

        private void LoadActivationKey()
        {
            KeysStorage ks = new KeysStorage(ProgramValues.ProgramName);
            tbActivationKey.Text = ks.Key;
        }

        private void Localizate()
        {
            this.Title = Localization.Activation;
            tbActivationCodeLabel.Text = Localization.ActivationKey;
            tbRegistrationCodeLabel.Text = Localization.RegistrationKey;
            btnAddActivationKey.Content = Localization.Confirm + "*";
            btnCopyRegKey.Content = Localization.CopyToClipboard;
        }

        private void LoadRegistrationKey()
        {
            Verification v = new Verification(VerificationStrength.Basic);
            string regKey = v.GetRegistrationCode(ProgramValues.ProgramName);
            tbRegistrationKey.Text = regKey;
        }

        private void btnCopyRegKey_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(tbRegistrationKey.Text);
        }

        private void btnAddActivationKey_Click(object sender, RoutedEventArgs e)
        {
            // Rejects keys of the wrong form before any per-version keys are generated.
            if (Verification.IsValidKey(tbActivationKey.Text) == false)
            {
                MessageBox.Show(Localization.ThisIsNotValidKey, Localization.InvalidKey, MessageBoxButton.OK);
                return;
            }
            bool activationSucceded = false;
            int activatedExeVersion = 0;
            Verification v = new Verification(VerificationStrength.Basic);
            string regCode = v.GetRegistrationCode(ProgramValues.ProgramName);
            // For example, with MajorVersion 3 the loop tries versions 1, 2 and 3 and stops at the
            // first whose generated key equals the text, so activatedExeVersion reports the lowest
            // matching version. If none match, it stays 0 and control falls to the error branch.
            for (int currentProgramVersion = 1; currentProgramVersion <= ProgramValues.MajorVersion; currentProgramVersion++)
            {
                string key = v.GetActivationKey(regCode, currentProgramVersion.ToString(), ProgramValues.ProgramName);
                if (key == tbActivationKey.Text)
                {
                    activationSucceded = true;
                    activatedExeVersion = currentProgramVersion;
                    break;
                }
            }

            if (activationSucceded)
            {
                KeysStorage ks = new KeysStorage(ProgramValues.ProgramName);
                ks.SetKey(tbActivationKey.Text);
                this.Close();
                MessageBox.Show(string.Format(Localization.VersionXHasBeenActivated, activatedExeVersion), Localization.ActivationSuccesfull);
                this.Close();

                if (ActivationPerformed != null)
                    ActivationPerformed();
            }
            else
            {
                MessageBox.Show(Localization.ThisIsNotValidKey, Localization.InvalidKey, MessageBoxButton.OK);
            }
        }
    }
}
