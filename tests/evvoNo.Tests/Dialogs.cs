using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace evvoNo.Tests
{
    /// <summary>
    /// Answers the windows that the program opens while a test's call runs: a timer on the test's
    /// thread hands every newly opened form to the answer, as a user would click it.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 100 };
        readonly List<Form> seen = new List<Form>();
        public readonly List<string> Texts = new List<string>();

        public Dialogs(Action<Form> answer)
        {
            timer.Tick += delegate
            {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                {
                    if (!seen.Contains(form) && form.Visible)
                    {
                        seen.Add(form);
                        Texts.Add(form.GetType().Name + ": " + AllText(form));
                        answer(form);
                    }
                }
            };
            timer.Start();
        }

        static string AllText(Control control)
        {
            string text = control.Text;
            foreach (Control child in control.Controls)
            {
                text += " " + AllText(child);
            }
            return text;
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    static class FormCollectionExtensions
    {
        public static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form form in forms)
            {
                yield return form;
            }
        }
    }
}
