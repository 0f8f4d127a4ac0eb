using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace evvoNo.Tests
{
    /// <summary>
    /// Answers the windows that the program opens while a test's call runs: a timer on the test's
    /// thread hands every open form to the answer, as a user would click it, until the answer
    /// says it has answered that form.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 100 };
        readonly List<Form> seen = new List<Form>();
        public readonly List<string> Texts = new List<string>();

        public Dialogs(Action<Form> answer)
            : this(form => { answer(form); return true; })
        {
        }

        public Dialogs(Func<Form, bool> answer)
        {
            seen.AddRange(Application.OpenForms.Cast());
            timer.Tick += delegate
            {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                {
                    string text = form.GetType().Name + ": " + AllText(form);
                    if (!seen.Contains(form) && form.Visible && answer(form))
                    {
                        seen.Add(form);
                        Texts.Add(text);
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
