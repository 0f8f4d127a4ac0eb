using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace evvoNo.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The licence check refuses with the stand-in protector, the welcome dialog shows the
        /// refusal, and nothing that Main would do next runs.
        /// </summary>
        [Fact]
        public void StartEndsAtTheWelcomeDialog()
        {
            MethodInfo main = typeof(MainForm).Assembly.GetType("evvoNo.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            using (Dialogs dialogs = new Dialogs(form => form.Close()))
            {
                main.Invoke(null, new object[] { new string[0] });

                Assert.Single(dialogs.Texts);
                Assert.StartsWith("WelcomeForm: ", dialogs.Texts[0]);
                Assert.Contains("evvoNo.lic was not found", dialogs.Texts[0]);
            }
        }
    }
}
