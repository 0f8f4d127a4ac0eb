/*
 * Tells the user the licence scenario and, in every scenario except Error, passes the typed key to
 * the licence protector. The caller must set Protector, ModuleName, Scenario and, for errors,
 * ErrorMessage before showing the form, because the Load handler reads Scenario and btnOk_Click
 * uses Protector and ModuleName. The form closes with OK only when ApplyKey reports success, and
 * Cancel closes it with Cancel.
 */
using System;
using System.Windows.Forms;
using LicenceProtector;

namespace evvoNo
{
    /// <summary>
    /// Licence dialog shown by CheckCommandLineMode when the licence state needs the user: it tells
    /// the scenario and, unless it is an error, takes a serial number or unlock key for the protector.
    /// </summary>
    public partial class WelcomeForm : Form
    {
        #region Private Fields

        LicProtectorEasyGo251 protector;
        string moduleName;
        CommandLineScenario scenario;
        string errorMessage;

        #endregion

        #region Public properties

        public LicProtectorEasyGo251 Protector
        {
            get { return protector; }
            set { protector = value; }
        }

        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        internal CommandLineScenario Scenario
        {
            get { return scenario; }
            set { scenario = value; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        #endregion

        #region Constructor

        public WelcomeForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Events handler

        private void WelcomeForm_Load(object sender, EventArgs e)
        {
            switch (Scenario)
            {
                case CommandLineScenario.NeedActivation:
                    messageLabel.Text = "evvoNo is not activated yet. Enter your serial number to activate it.";
                    break;
                case CommandLineScenario.NeedUnlockKey:
                    messageLabel.Text = "evvoNo needs an unlock key. Enter the unlock key for your serial number.";
                    break;
                case CommandLineScenario.Expired:
                    messageLabel.Text = "The evaluation period has expired. Enter your serial number to go on using evvoNo.";
                    break;
                case CommandLineScenario.ExpiredWithSerialNumber:
                    messageLabel.Text = "The evaluation period has expired. Enter the unlock key for your serial number.";
                    break;
                // Any scenario not listed above, Error included, shows ErrorMessage instead of a
                // fixed text.
                default:
                    messageLabel.Text = ErrorMessage;
                    break;
            }
            // In the Error scenario the key field and OK are hidden, so Cancel is the only way out
            // of the dialog.
            bool needKey = Scenario != CommandLineScenario.Error;
            keyLabel.Visible = needKey;
            keyTextBox.Visible = needKey;
            btnOk.Visible = needKey;
        }

        /// <summary>
        /// Closes with OK only when the protector accepts the key.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // The key is trimmed before ApplyKey, so spaces copied around a serial number don't
            // reach the protector.
            LPStatusEasyGo251 status = ((ILicProtectorEasyGo251)Protector).ApplyKey(ModuleName, keyTextBox.Text.Trim());
            if (status == LPStatusEasyGo251.OK)
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                // On refusal the dialog stays open and the protector's message replaces the
                // scenario text, so the user can try another key.
                messageLabel.Text = ((ILicProtectorEasyGo251)Protector).GetErrorMessage(status);
            }
        }

        #endregion
    }
}
