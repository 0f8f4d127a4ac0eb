/*
 * Decides whether the program may run by preparing a licence protector against a licence file
 * beside the executable, validating one module, and turning the validation status, remaining days
 * and web-activation state into a CommandLineScenario. IsProcessCommandLine returns true at once
 * when that scenario is Done. Otherwise it shows a WelcomeForm that carries the same protector,
 * module name, scenario and error text, and it returns true only when that dialog closes with OK.
 * The static fields behind Errors, AppVersion and DaysLeft are written during that call, so the
 * properties only mean something after it has run. Any exception makes the result false.
 */
using System;
using System.IO;
using LicenceProtector;

namespace evvoNo
{
    class CheckCommandLineMode
    {
        #region Private Fields

        /// <summary>
        /// Module identifier passed to every Validate, RemainingDays, GetWebActivation and NoOfDays
        /// call and handed to the welcome dialog, so all checks and the dialog refer to the same
        /// licensed module.
        /// </summary>
        const string moduleName = "QHD001";
        /// <summary>
        /// Last error text set by PrepareScenario; it is not cleared at the start of a call, so it
        /// keeps an earlier message unless a new one overwrites it.
        /// </summary>
        static string errors = string.Empty;
        /// <summary>
        /// "Personal Edition" when Validate returned 0 and "Trial" when it returned 1; it stays
        /// empty if validation never reached either status.
        /// </summary>
        static string appVersion = string.Empty;
        /// <summary>
        /// Stays -1 until a path sets it; it holds remaining days plus one, for example 9 remaining
        /// days gives 10.
        /// </summary>
        static int daysLeft = -1;

        #endregion

        #region Public properties

        public static string Errors
        {
            get { return errors; }
        }

        public static string AppVersion
        {
            get { return appVersion; }
        }
        public static int DaysLeft
        {
            get { return daysLeft; }
        }

        #endregion

        #region Public Methods

        public static bool IsProcessCommandLine()
        {
            bool ret;
            try
            {
                // A new protector is created for each call and Quit is called on it once the
                // scenario and the dialog have been handled.
                LicProtectorEasyGo251 protector = new LicProtectorEasyGo251Class();
                ((ILicProtectorEasyGo251)protector).SecurityLevel = 1;
                ((ILicProtectorEasyGo251)protector).SetLanguage(0x04E20);
                // Done skips the dialog entirely; every other scenario, including Error, goes to
                // the WelcomeForm below.
                CommandLineScenario scenario = PrepareScenario(protector);
                if (scenario == CommandLineScenario.Done)
                {
                    ret = true;
                }
                else
                {
                    WelcomeForm frm = new WelcomeForm();
                    // The dialog gets the already prepared protector, so it works on the same
                    // licence file and module state that PrepareScenario evaluated.
                    frm.Protector = protector;
                    frm.ModuleName = moduleName;
                    frm.Scenario = scenario;
                    // The form receives whatever PrepareScenario left in errors; this is empty
                    // unless an Error scenario set it or an earlier call did.
                    frm.ErrorMessage = errors;
                    if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ret = true;
                        // Queried again after the dialog closes, so it reflects the protector's
                        // state at that point rather than the value PrepareScenario saw.
                        daysLeft = ((ILicProtectorEasyGo251)protector).RemainingDays(CheckCommandLineMode.moduleName);
                        // Same +1 as PrepareScenario, for example 4 becomes 5; negative results
                        // are stored unchanged.
                        if (daysLeft >= 0)
                        {
                            daysLeft++;
                        }
                        // Validate is run again after the dialog: status 0 gives "Personal
                        // Edition" and any other status gives "Trial".
                        appVersion = ((int)((ILicProtectorEasyGo251)protector).Validate(moduleName, "", true) == 0) ? "Personal Edition" : "Trial";
                    }
                    else
                    {
                        ret = false;
                    }
                }
                ((ILicProtectorEasyGo251)protector).Quit();
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps licence state to a scenario. If preparation fails, or Validate returns anything but
        /// 0 or 1, the result is Error. With remaining days of -1, a trial (1) follows web
        /// activation: 0 gives NeedActivation, 1 gives NeedUnlockKey, 2 gives Done and anything
        /// else gives Error; status 0 gives Done. With 0 days, 0 gives Expired and 1 gives
        /// ExpiredWithSerialNumber. Any other value, including 2, gives Error. With positive days,
        /// a trial follows the same web-activation table, and both editions fail when a day-limited
        /// licence sees a changed system date.
        /// </summary>
        static CommandLineScenario PrepareScenario(LicProtectorEasyGo251 protector)
        {
            CommandLineScenario scenario;
            string licFilePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            // Adding the separator only when it is missing avoids doubling it when the directory
            // is a drive root such as "C:\", which already ends with one.
            if (!licFilePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                licFilePath += Path.DirectorySeparatorChar;
            }
            licFilePath += "evvoNo.lic";
            int temp;
            // A non-zero status means the licence file could not be prepared; that status is cast
            // back to the protector's status enum to fetch its message.
            temp = (int)((ILicProtectorEasyGo251)protector).PrepareAdvanced(licFilePath, SQLQueries.Info);
            if (temp != 0)
            {
                scenario = CommandLineScenario.Error;
                errors = ((ILicProtectorEasyGo251)protector).GetErrorMessage((LPStatusEasyGo251)temp);
                return scenario;
            }
            // Only statuses 0 and 1 continue to the day and activation checks; any other status
            // ends in the Error branch at the bottom with that status's message.
            temp = (int)((ILicProtectorEasyGo251)protector).Validate(moduleName, "", true);
            if (temp == 0 || temp == 1)
            {
                long remainingDays = ((ILicProtectorEasyGo251)protector).RemainingDays(moduleName);
                long webActivateResult = ((ILicProtectorEasyGo251)protector).GetWebActivation(moduleName);
                appVersion = (temp == 0) ? "Personal Edition" : "Trial";
                // -1 remaining days is handled apart from 0 and positive counts; a trial with -1
                // still depends on web activation, while status 0 is Done.
                if (remainingDays == -1)
                {
                    if (temp == 1)
                    {
                        // The web-activation value picks the next step; values other than 0, 1 and
                        // 2 are treated as status codes and turned into an error message.
                        switch (webActivateResult)
                        {
                            case 0:
                                scenario = CommandLineScenario.NeedActivation;
                                break;
                            case 1:
                                scenario = CommandLineScenario.NeedUnlockKey;
                                break;
                            case 2:
                                scenario = CommandLineScenario.Done;
                                break;
                            default:
                                scenario = CommandLineScenario.Error;
                                errors = ((ILicProtectorEasyGo251)protector).GetErrorMessage((LPStatusEasyGo251)webActivateResult);
                                break;
                        }
                    }
                    else
                    {
                        scenario = CommandLineScenario.Done;
                    }
                }
                else if (remainingDays == 0)
                {
                    // Here the edition is not checked, and only 0 and 1 lead to an expiry
                    // scenario; 2 and any other value fall to Error with that value's message.
                    switch (webActivateResult)
                    {
                        case 0:
                            scenario = CommandLineScenario.Expired;
                            break;
                        case 1:
                            scenario = CommandLineScenario.ExpiredWithSerialNumber;
                            break;
                        default:
                            scenario = CommandLineScenario.Error;
                            errors = ((ILicProtectorEasyGo251)protector).GetErrorMessage((LPStatusEasyGo251)webActivateResult);
                            break;
                    }
                }
                else
                {
                    // Set only when remainingDays is neither -1 nor 0, so the +1 matches the
                    // adjustment in IsProcessCommandLine.
                    daysLeft = (int)(remainingDays + 1);
                    // valid
                    if (temp == 1)
                    {
                        switch (webActivateResult)
                        {
                            case 0:
                                // A day-limited licence (NoOfDays above 0) whose protector reports
                                // a changed system date is refused with a fixed message, even
                                // before activation would be offered.
                                if (((ILicProtectorEasyGo251)protector).NoOfDays(moduleName) > 0 && ((ILicProtectorEasyGo251)protector).SysdateChanged)
                                {
                                    scenario = CommandLineScenario.Error;
                                    errors = "The registration process is not complete. The program will be terminated.";
                                }
                                else
                                {
                                    scenario = CommandLineScenario.NeedActivation;
                                }
                                break;
                            case 1:
                                scenario = CommandLineScenario.NeedUnlockKey;
                                break;
                            case 2:
                                scenario = CommandLineScenario.Done;
                                break;
                            default:
                                scenario = CommandLineScenario.Error;
                                errors = ((ILicProtectorEasyGo251)protector).GetErrorMessage((LPStatusEasyGo251)webActivateResult);
                                break;
                        }
                    }
                    else
                    {
                        // Personal Edition
                        if (((ILicProtectorEasyGo251)protector).NoOfDays(moduleName) > 0 && ((ILicProtectorEasyGo251)protector).SysdateChanged)
                        {
                            scenario = CommandLineScenario.Error;
                            errors = "The registration process is not complete. The program will be terminated.";
                        }
                        else
                        {
                            scenario = CommandLineScenario.Done;
                        }
                    }
                }
            }
            else
            {
                scenario = CommandLineScenario.Error;
                errors = ((ILicProtectorEasyGo251)protector).GetErrorMessage((LPStatusEasyGo251)temp);
            }
            return scenario;
        }

        #endregion
    }
}
