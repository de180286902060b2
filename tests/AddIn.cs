using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace MinoVan.AddIns.Outlook.Tests
{
    /// <summary>
    /// Starts the add-in in the Outlook stand-in as the host does, and answers its message boxes.
    /// </summary>
    internal static class AddIn
    {
        public static readonly AddressBookEntry ExchangeUser = new AddressBookEntry { EntryID = "00AA01", Type = "EX", Name = "Dana Reyes", Address = "/o=Northwind/cn=Recipients/cn=dana", PrimarySmtpAddress = "dana@northwind.example" };

        public static Application Start(AddressBookEntry currentUser, params string[] accounts)
        {
            var application = new Application(new Mailbox { CurrentUser = currentUser, Accounts = accounts.ToList(), AddressBook = { ExchangeUser, currentUser } });
            new ThisAddIn(application).ThisAddIn_Startup(application, EventArgs.Empty);

            return application;
        }

        public static MemoryAppender CaptureLog()
        {
            var memory = new MemoryAppender();
            ((Hierarchy)LogManager.GetRepository(typeof(ThisAddIn).Assembly)).Root.AddAppender(memory);

            return memory;
        }

        /// <summary>
        /// Until disposed, answers each message box that opens, in turn, and keeps its text.
        /// </summary>
        public static MessageBoxAnswers Answer(params DialogResult[] answers)
        {
            return new MessageBoxAnswers(answers);
        }
    }

    internal class MessageBoxAnswers : IDisposable
    {
        private readonly System.Threading.Timer timer;

        private readonly List<Form> answered = new List<Form>();

        public MessageBoxAnswers(DialogResult[] answers)
        {
            this.timer = new System.Threading.Timer(state =>
            {
                lock (this.answered)
                {
                    try
                    {
                        foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm" && form.IsHandleCreated).Except(this.answered).ToList())
                        {
                            this.answered.Add(box);
                            this.Texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                            var answer = answers[Math.Min(this.answered.Count, answers.Length) - 1];
                            box.BeginInvoke(new Action(() => box.DialogResult = answer));
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The open forms changed while they were read; the next tick reads them again.
                    }
                }
            }, null, 100, 100);
        }

        /// <summary>
        /// The texts of the message boxes answered so far, in order.
        /// </summary>
        public List<string> Texts { get; } = new List<string>();

        public void Dispose()
        {
            this.timer.Dispose();
        }
    }
}
