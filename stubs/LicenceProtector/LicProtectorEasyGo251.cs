// Stand-in for the licence library (a COM component that can't be had on these machines).
// It always refuses: it reads no licence format, decodes nothing it is handed and accepts no key,
// so the program's start ends at the welcome dialog with the refusal message.
using System.IO;

namespace LicenceProtector
{
    /// <summary>
    /// Status codes of the licence library; 0 is success, every other value is a refusal.
    /// </summary>
    public enum LPStatusEasyGo251
    {
        OK = 0,
        LicenceFileMissing = 1,
        LicenceFileUnreadable = 2,
        LicenceNotPrepared = 3,
        KeyRefused = 4,
    }

    /// <summary>
    /// The members of the licence library that evvoNo calls.
    /// </summary>
    public interface ILicProtectorEasyGo251
    {
        int SecurityLevel { get; set; }
        bool SysdateChanged { get; }
        void SetLanguage(int languageId);
        LPStatusEasyGo251 PrepareAdvanced(string licenceFile, string productInfo);
        LPStatusEasyGo251 Validate(string moduleName, string userName, bool countUsage);
        int RemainingDays(string moduleName);
        int NoOfDays(string moduleName);
        long GetWebActivation(string moduleName);
        LPStatusEasyGo251 ApplyKey(string moduleName, string key);
        string GetErrorMessage(LPStatusEasyGo251 status);
        void Quit();
    }

    /// <summary>
    /// The coclass interface through which evvoNo holds the protector.
    /// </summary>
    public interface LicProtectorEasyGo251 : ILicProtectorEasyGo251
    {
    }

    /// <summary>
    /// The refusing protector.
    /// </summary>
    public class LicProtectorEasyGo251Class : LicProtectorEasyGo251
    {
        public int SecurityLevel { get; set; }

        public bool SysdateChanged
        {
            get { return false; }
        }

        public void SetLanguage(int languageId)
        {
        }

        /// <summary>
        /// A missing file is reported as missing; an existing one is never readable here.
        /// </summary>
        public LPStatusEasyGo251 PrepareAdvanced(string licenceFile, string productInfo)
        {
            return File.Exists(licenceFile) ? LPStatusEasyGo251.LicenceFileUnreadable : LPStatusEasyGo251.LicenceFileMissing;
        }

        public LPStatusEasyGo251 Validate(string moduleName, string userName, bool countUsage)
        {
            return LPStatusEasyGo251.LicenceNotPrepared;
        }

        public int RemainingDays(string moduleName)
        {
            return 0;
        }

        public int NoOfDays(string moduleName)
        {
            return 0;
        }

        public long GetWebActivation(string moduleName)
        {
            return (long)LPStatusEasyGo251.LicenceNotPrepared;
        }

        public LPStatusEasyGo251 ApplyKey(string moduleName, string key)
        {
            return LPStatusEasyGo251.KeyRefused;
        }

        public string GetErrorMessage(LPStatusEasyGo251 status)
        {
            switch (status)
            {
                case LPStatusEasyGo251.OK:
                    return string.Empty;
                case LPStatusEasyGo251.LicenceFileMissing:
                    return "The licence file evvoNo.lic was not found. The program will be terminated.";
                case LPStatusEasyGo251.LicenceFileUnreadable:
                    return "The licence file evvoNo.lic can't be read. The program will be terminated.";
                case LPStatusEasyGo251.KeyRefused:
                    return "The key was refused.";
                default:
                    return "The licence is not valid.";
            }
        }

        public void Quit()
        {
        }
    }
}
