using System;
using System.Collections.Generic;
using System.Reflection;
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

        /// <summary>
        /// Clicks the form's button with that text (a message box's Yes, No, OK); false when it has none.
        /// </summary>
        public static bool Press(Form form, string text)
        {
            foreach (Button button in Buttons(form))
            {
                if (button.Text.Replace("&", "") == text)
                {
                    button.PerformClick();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Answers Yes where a message box asks, else OK.
        /// </summary>
        public static bool Agree(Form form)
        {
            return Press(form, "Yes") || Press(form, "OK");
        }

        static IEnumerable<Button> Buttons(Control control)
        {
            foreach (Control child in control.Controls)
            {
                if (child is Button)
                {
                    yield return (Button)child;
                }
                foreach (Button button in Buttons(child))
                {
                    yield return button;
                }
            }
        }

        public static string AllText(Control control)
        {
            FieldInfo message = control.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string text = control.Text + (message != null ? " " + message.GetValue(control) : "");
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
