/*
 * Licence-check outcomes; Done skips the welcome dialog, the rest are shown there.
 */
namespace evvoNo
{
    internal enum CommandLineScenario
    {
        NeedActivation,
        NeedUnlockKey,
        Expired,
        ExpiredWithSerialNumber,
        Error,
        Done,
    }
}
