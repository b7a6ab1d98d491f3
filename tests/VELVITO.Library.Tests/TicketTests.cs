/*
 * Exercises tickets and their tasks against the database Host.Start prepares: saving and finding
 * tickets, ticket numbers, ticket events and their queue, event message templates, task state
 * changes, task search filters, and e-mail and SMS operations of a task, including a send to a
 * local SMTP server and a local HTTP server. Each test makes its own ticket with a fresh object ID
 * from NewIDObject and finds its rows by that ID. Save returns the stored object, and validation
 * failures surface as AvalancheException whose message lists each broken rule. Task here is the
 * domain type of VELVITO.Library.Common, which is why async tests spell out
 * System.Threading.Tasks.Task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using AvalancheX;
using AvalancheX.Components;
using BRATEREX.Library.Properties;
using netDumbster.smtp;
using VELVITO.Example;
using VELVITO.Library.Common;
using VELVITO.Library.Components;
using Xunit;
using TaskBehaviour = VELVITO.Library.Common.Task.TaskBehaviour;

namespace VELVITO.Library.Tests
{
    /// <summary>Tickets, ticket events, tasks, task search and task operations (jobs C-1 to C-5).</summary>
    public class TicketTests
    {
        /// <summary>
        /// Static, so IDs keep rising across the new instance xUnit builds for each test.
        /// </summary>
        private static int _lastIDObject = 700000;

        /// <summary>
        /// Runs before every test, since xUnit creates a new instance per test.
        /// </summary>
        public TicketTests() => Host.Start();

        /// <summary>An object ID no other test uses (tickets and tasks are found by it).</summary>
        private static int NewIDObject() => Interlocked.Increment(ref _lastIDObject);

        /// <summary>A saved ticket of type 1 in project 1 with one task per given task type.</summary>
        private static Ticket NewTicket(int idObject, params int[] idTaskTypes)
        {
            Ticket ticket = Ticket.New(1, Host.IDOwner, idObject, "web-" + idObject, "Customer request " + idObject, idObject, 1);
            foreach (int idTaskType in idTaskTypes) ticket.TaskCollection.AddNew(idTaskType, idObject, "Task of type " + idTaskType, int.MinValue);
            // Returns the saved ticket, whose IDTicket and task IDs the tests then use.
            return ticket.Save();
        }

        // C-1
        [Fact]
        public async System.Threading.Tasks.Task TicketIsSavedWithItsTasksAndFoundByObjectSourceAndExternalID()
        {
            int idObject = NewIDObject();
            Ticket ticket = NewTicket(idObject, 1, 2);

            // The number is derived from the ID, so GetTicketNumberFromID reproduces the saved
            // one.
            Assert.Equal(Ticket.GetTicketNumberFromID(ticket.IDTicket), ticket.Number);
            // Fetched by type and object ID; the tasks come back with the ticket and each points
            // to it.
            Ticket fetched = Ticket.Get(1, idObject);
            Assert.Equal((ticket.IDTicket, ticket.Number), (fetched.IDTicket, fetched.Number));
            Assert.Equal(new[] { 1, 2 }, fetched.TaskCollection.Select(t => t.IDTaskType).OrderBy(t => t));
            Assert.All(fetched.TaskCollection, t => Assert.Equal(ticket.IDTicket, t.IDTicket));
            // Lookups by object ID and by source return the same ticket; an unknown source gives
            // int.MinValue rather than an error.
            Assert.Equal(ticket.IDTicket, TicketIDByIDObjectSelect.Execute(idObject, 1, 1));
            Assert.Equal(ticket.IDTicket, await TicketIDBySourceSelect.ExecuteAsync("web-" + idObject, 1, 1));
            Assert.Equal(int.MinValue, TicketIDBySourceSelect.Execute("unknown-" + idObject, 1, 1));
            // Removing a task from the collection and saving deletes it, leaving one.
            fetched.TaskCollection.RemoveAt(0);
            fetched.Save();
            Assert.Single(Ticket.Get(1, idObject).TaskCollection);
            TicketInfo info = TicketInfo.Get(ticket.IDTicket);
            Assert.Equal(("Customer request " + idObject, ticket.Number), (info.Description, info.Number));
            Assert.Equal("VELVITO", info.ProjectCode);
        }

        [Fact]
        public void TicketInfoIsSavedAsATicket()
        {
            int idObject = NewIDObject();
            TicketInfo info = TicketInfo.New(1, Host.IDOwner, idObject, "Order " + idObject, "b2c-" + idObject, "Order message", 2);
            // Update stores the info as a ticket of project 2, found back below by its source.
            info.Update();

            int idTicket = TicketIDBySourceSelect.Execute("b2c-" + idObject, 1, 2);
            Assert.True(idTicket > 0);
            Assert.Equal(("PNEU", Ticket.GetTicketNumberFromID(idTicket)), (TicketInfo.Get(idTicket).ProjectCode, TicketInfo.Get(idTicket).Number));
            Assert.Equal(idObject, Ticket.Get(idTicket).IDObject);
        }

        [Fact]
        public void TicketWithoutTypeOrOwnerIsNotSaved()
        {
            Ticket ticket = Ticket.New(int.MinValue, int.MinValue, NewIDObject(), "web", "no type", int.MinValue, 1);

            // The missing type and the missing owner are both reported in one exception.
            var error = Assert.Throws<AvalancheException>(() => ticket.Save());
            Assert.Contains(Resources.Ticket_IDTicketType, error.Message);
            Assert.Contains(Resources.Ticket_IDOwner, error.Message);
        }

        [Theory]
        [InlineData(36, "010000")]
        public void TicketNumberIsTheReversedBase36IDPaddedToSix(int idTicket, string number)
        {
            // 36 is 10 in base 36; reversed to 01 and filled to six characters it gives 010000,
            // and GetIDFromTicketNumber maps it back to 36.
            Assert.Equal(number, Ticket.GetTicketNumberFromID(idTicket));
            Assert.Equal(idTicket, Ticket.GetIDFromTicketNumber(number));
        }

        // C-2
        [Fact]
        public void TicketEventsAreSavedAndQueued()
        {
            int idTicket = NewTicket(NewIDObject()).IDTicket;
            Ticket2EventTypeCollection events = Ticket2EventTypeCollection.New(idTicket);
            // Event type 1 gets state 2 and operation 501, then 502 is appended to its operation
            // list; event type 2 keeps the defaults.
            events.AddNew(1, 2, 501).IDOperationTable.Add(502);
            events.AddNew(2);
            events.Save();
            Ticket2EventTypeQueueInsert.Execute(idTicket, 1);
            Ticket2EventTypeQueueInsert.Execute(idTicket, 2);

            Ticket2EventTypeCollection fetched = Ticket2EventTypeCollection.Get(idTicket);
            // Event type 2 comes back with state 0 and an empty operation list.
            Assert.Equal(new[] { "1:2", "2:0" }, fetched.Select(e => e.IDEventType + ":" + e.IDState).OrderBy(e => e));
            Assert.Equal(new[] { 501, 502 }, fetched.Single(e => e.IDEventType == 1).IDOperationTable);
            Assert.Empty(fetched.Single(e => e.IDEventType == 2).IDOperationTable);
            Ticket2EventTypeQueueCollection queue = Ticket2EventTypeQueueCollection.Get(new[] { 1 }, "ALL");
            Ticket2EventTypeQueue queued = queue.Single(q => q.IDTicket == idTicket);
            // Removing the entry from the fetched queue and calling Update deletes it, and
            // Ticket2EventTypeQueueDelete removes the type 2 entry, so no queue entry of the
            // ticket is left.
            queue.Remove(queued);
            queue.Update();
            Ticket2EventTypeQueueDelete.Execute(idTicket, 2);
            Assert.DoesNotContain(Ticket2EventTypeQueueCollection.Get(new[] { 1, 2 }, "ALL"), q => q.IDTicket == idTicket);
        }

        [Fact]
        public void EventMessageFillsItsTemplateFromEveryDataObject()
        {
            object[] data = { new { Number = "ORD-7" }, new { Name = "Jan Novák" } };

            // Each placeholder is filled from whichever data object has a property of that name:
            // Number from the first, Name from the second.
            EventMessageView view = EventMessageView.Get(1, 1, 1, data);
            Assert.True(view.IsFetched);
            Assert.Equal("Order ORD-7 is ready", view.EmailSubject);
            Assert.Equal("Dear Jan Novák, your order ORD-7 is ready.", view.EmailTextMessage);
            Assert.Equal("Order ORD-7 is ready.", view.SmsMessage);
            EventMessage message = EventMessageCollection.Get(1, 1, 1).Single(m => m.IDEventType == 1);
            // The HTML body wraps the same text, built here from a message fetched separately.
            Assert.Equal("<p>Dear Jan Novák, your order ORD-7 is ready.</p>", EventMessageView.Get(message, data).EmailHtmlMessage);
        }

        [Fact]
        public void EventMessageSettingsAreSavedAndFetchedBack()
        {
            EventMessageCollection messages = EventMessageCollection.Get(1, 2, 1);
            EventMessage message = messages.Single();
            message.IDMessageTemplate = 9001;
            message.SendEmail = true;
            message.EmailSender = "tyres@example.com";
            // Saving the collection stores template, e-mail flag and sender; the fetched message
            // also exposes its template, whose subject still holds the [@Number@] placeholder.
            messages.Save();

            EventMessage fetched = EventMessageCollection.Get(1, 2, 1).Single();
            Assert.Equal((9001, true, "tyres@example.com"), (fetched.IDMessageTemplate, fetched.SendEmail, fetched.EmailSender));
            Assert.Equal("Order [@Number@] is ready", fetched.MessageTemplate.EmailSubject);
        }

        [Fact]
        public void EventMessageThatSendsWithoutTemplateOrSenderIsNotSaved()
        {
            EventMessageCollection messages = EventMessageCollection.Get(1, 1, 1);
            EventMessage message = messages.Single(m => m.IDEventType == 2);
            message.SendSms = true;
            // Turning on SMS without a template fails on the template rule.
            Assert.Contains(Resources.EventMessage_IDMessageTemplateValidRule, Assert.Throws<AvalancheException>(() => messages.Save()).Message);

            message.IDMessageTemplate = 9001;
            message.SendEmail = true;
            // With a template set, sending e-mail still needs a sender.
            Assert.Contains(Resources.EventMessage_EmailSender, Assert.Throws<AvalancheException>(() => messages.Save()).Message);
        }

        // C-3
        [Fact]
        public void TaskIsAssignedAndClosedKeepingItsValues()
        {
            int idObject = NewIDObject();
            Ticket ticket = Ticket.New(1, Host.IDOwner, idObject, "web", "values", int.MinValue, 1);
            Task task = ticket.TaskCollection.AddNew(1, idObject, "call back", int.MinValue);
            // Values are set by key on the unsaved task and stored with the ticket.
            task.TaskValueCollection.SetValue(1, "ORD-" + idObject);
            task.TaskValueCollection.SetValue(2, "+420777000111");
            ticket.Save();

            Task typed = Task.Get(task.IDTask, 1, false);
            // AssignTask without an argument assigns the signed-in user and gives state 1.
            typed.AssignTask();
            typed = typed.Save();
            // The saved task returned by Save is kept, so EndTask and the next Save work on the
            // stored version.
            Assert.True(typed.CanSolveTask());
            TaskData data = TaskData.Get(task.IDTask);
            Assert.Equal((1, Host.IDUser), (data.IDTaskState, data.IDUserAssigned));
            typed.EndTask(TaskBehaviour.EndTask);
            typed.Save();
            Task fetched = Task.Get(task.IDTask);
            // Ending with EndTask gives state 3 and keeps the values, whether read with the task
            // or through TaskValueCollection.Get.
            Assert.Equal(3, fetched.IDTaskState);
            Assert.Equal("ORD-" + idObject, fetched.TaskValueCollection.GetValue(1));
            Assert.Equal("+420777000111", TaskValueCollection.Get(task.IDTask, 1).GetValue(2));
        }

        [Fact]
        public async System.Threading.Tasks.Task TasksAreListedByTicketObjectAndType()
        {
            int idObject = NewIDObject();
            Ticket ticket = NewTicket(idObject, 1, 2);
            int[] ids = ticket.TaskCollection.Select(t => t.IDTask).OrderBy(i => i).ToArray();

            // Get with the ticket and a task ID returns the ticket's other task here, ids[1].
            Assert.Equal(new[] { ids[1] }, TaskCollection.Get(ticket.IDTicket, ids[0]).Select(t => t.IDTask));
            TaskLinkCollection links = TaskLinkCollection.Get(idObject);
            // Links by object list both tasks with their type names; by task ID, the type color of
            // ids[1] is returned.
            Assert.Equal(new[] { "Claim", "Customer request" }, links.Select(l => l.IDTaskTypeName).OrderBy(n => n));
            Assert.Equal(new[] { "#FF0000" }, (await TaskLinkCollection.GetAsync(new[] { ids[1] })).Select(l => l.IDTaskTypeColor));
            // TaskSelect pairs the ticket with its task of type 2.
            Assert.Equal(new[] { Tuple.Create(ticket.IDTicket, ids[1]) }, TaskSelect.Execute(new[] { ticket.IDTicket }, new[] { 2 }));
        }

        [Fact]
        public void TaskCloseAndOpenSetTheStateOfThatTask()
        {
            int[] ids = NewTicket(NewIDObject(), 1, 2).TaskCollection.Select(t => t.IDTask).ToArray();
            int version = Task.Get(ids[0]).Version;

            TaskClose.Execute(ids[0]);
            // Each close or open raises Version by 1 and changes only that task's state: 3 when
            // closed, 0 when opened.
            Assert.Equal((3, version + 1), (Task.Get(ids[0]).IDTaskState, Task.Get(ids[0]).Version));
            Assert.Equal(0, Task.Get(ids[1]).IDTaskState);
            TaskOpen.Execute(ids[0]);
            Assert.Equal((0, version + 2), (Task.Get(ids[0]).IDTaskState, Task.Get(ids[0]).Version));
        }

        [Theory]
        [InlineData(TaskBehaviour.ContinueTask, 1)]
        [InlineData(TaskBehaviour.DelayTask, 1)]
        [InlineData(TaskBehaviour.ReturnTaskToQueue, 0)]
        public void EndingATaskSetsTheStateOfTheBehaviour(TaskBehaviour behaviour, int idTaskState)
        {
            Task task = Task.New(1, 1, NewIDObject(), "state", int.MinValue);
            // Assigned to user 42 with a delay of 30 minutes before ending.
            task.AssignTask(42);
            task.TaskDelay = 30;
            DateTime before = DateTimeSupport.CESTNow;

            task.EndTask(behaviour);

            Assert.Equal(idTaskState, task.IDTaskState);
            // ReturnTaskToQueue puts the task back to state 0 and clears the user to int.MinValue;
            // the other two keep user 42 and state 1.
            Assert.Equal(behaviour == TaskBehaviour.ReturnTaskToQueue ? int.MinValue : 42, task.IDUserAssigned);
            // DelayTime must fall 30 minutes after a moment between the start of the call and the
            // check.
            if (behaviour == TaskBehaviour.DelayTask) Assert.InRange(task.DelayTime, before.AddMinutes(30), DateTimeSupport.CESTNow.AddMinutes(30));
            // Of the three cases, only the task back in state 0 can be assigned again.
            Assert.Equal(idTaskState == 0, task.CanAssignTask());
        }

        [Fact]
        public void TaskWithoutTypeIsNotSavedAndAnUnknownTypeIsNotFetched()
        {
            Ticket ticket = Ticket.New(1, Host.IDOwner, NewIDObject(), "web", "no task type", int.MinValue, 1);
            ticket.TaskCollection.AddNew(int.MinValue, ticket.IDObject, "no type", int.MinValue);

            // A task without type stops the whole ticket's save, and Task.Get with unknown type 99
            // throws ArgumentException.
            Assert.Contains(Resources.Task_IDTaskType, Assert.Throws<AvalancheException>(() => ticket.Save()).Message);
            Assert.Throws<ArgumentException>(() => Task.Get(1, 99, false));
        }

        // C-4
        [Fact]
        public async System.Threading.Tasks.Task TaskFiltersFindTheTasksTheyDescribe()
        {
            int idObject = NewIDObject();
            Ticket ticket = Ticket.New(1, Host.IDOwner, idObject, "web-" + idObject, "search", int.MinValue, 1);
            // Both tasks share type 2 and object; only the first passes idObject as the last
            // argument, which IDContactScopeTable matches later.
            Task inScope = ticket.TaskCollection.AddNew(2, idObject, "in scope", idObject);
            ticket.TaskCollection.AddNew(2, idObject, "other scope", int.MinValue);
            ticket = ticket.Save();
            // A second ticket for the same object in project 2 gives a task the project filters
            // must keep apart.
            Ticket shop = Ticket.New(1, Host.IDOwner, idObject, "shop-" + idObject, "search", int.MinValue, 2);
            shop.TaskCollection.AddNew(2, idObject, "other project", idObject);
            int idShopTask = shop.Save().TaskCollection.Single().IDTask;

            TaskFilter filter = TaskBrowser.Get().Filter;
            filter.IDProject = 1;
            filter.IDObject = idObject;
            // Project 1 with the object ID finds both tasks of the first ticket and not the shop
            // task.
            Assert.Equal(ticket.TaskCollection.Select(t => t.IDTask).OrderBy(i => i), (await filter.SearchAsync()).OrderBy(i => i));
            TaskFilterExt filterExt = TaskBrowserExt.Get().Filter;
            filterExt.IDTaskTypeTable = new List<int> { 2 };
            // The source is given in upper case and still matches, so the comparison ignores case.
            filterExt.TicketSource = "WEB-" + idObject;
            Assert.Equal(ticket.TaskCollection.Select(t => t.IDTask).OrderBy(i => i), (await filterExt.SearchAsync()).OrderBy(i => i));
            filterExt.IDContactScopeTable = new List<int> { idObject };
            // Adding the scope keeps only the task created with idObject as its scope.
            Assert.Equal(new[] { inScope.IDTask }, await filterExt.SearchAsync());
            filterExt.TicketSource = null;
            filterExt.IDProjectTable = new List<int> { 2 };
            // Dropping the source and switching to project 2 with the shop task's own creation
            // date and hour finds just that task.
            DateTime created = Task.Get(idShopTask).CreateTime;
            (filterExt.DateFrom, filterExt.DateTo, filterExt.HourFrom, filterExt.HourTo) = (created.Date, created.Date, created.Hour, created.Hour);
            Assert.Equal(new[] { idShopTask }, await filterExt.SearchAsync());
            (filterExt.HourFrom, filterExt.HourTo) = ((created.Hour + 1) % 24, (created.Hour + 1) % 24);
            // One hour later, kept within 0 to 23 by % 24, finds nothing; for a task created in
            // hour 23 the hour becomes 0 on the same date, which also misses.
            Assert.Empty(await filterExt.SearchAsync());
        }

        [Fact]
        public async System.Threading.Tasks.Task TaskFilterExtWithoutCriteriaOrWithDatesReversedDoesNotSearch()
        {
            TaskFilterExt filter = TaskFilterExt.Get();
            // With no criteria set, SearchAsync returns null instead of searching.
            Assert.Null(await filter.SearchAsync());

            filter.DateFrom = new DateTime(2026, 2, 1);
            filter.DateTo = new DateTime(2026, 1, 1);
            Assert.False(filter.IsValid);
            // DateFrom after DateTo breaks two rules.
            Assert.Equal(2, filter.BrokenRulesCollection.Count);
        }

        [Theory]
        [InlineData(new[] { 0, 1 }, null, "QUEUE")]
        [InlineData(new[] { 1, 3 }, null, "HISTORY")]
        [InlineData(new[] { 3 }, "QUEUE", "QUEUE")]
        public void TaskSearchSourceFollowsTheClosedState(int[] idTaskStates, string explicitSource, string searchSource)
        {
            TaskFilterExt filter = TaskFilterExt.Get();
            filter.IDTaskStateTable = idTaskStates.ToList();
            filter.SearchSourceExplicit = explicitSource;

            // Without an explicit source, a state list containing 3 searches HISTORY and one
            // without it QUEUE; an explicit source wins, and each result is a key of the source
            // data.
            Assert.Equal(searchSource, filter.SearchSource);
            Assert.Contains(searchSource, TaskFilterExt.GetSearchSourceDataSource().Keys);
        }

        // C-5
        [Fact]
        public async System.Threading.Tasks.Task EMailAndSMSOperationsAreBuiltConfirmedAndSavedWithTheTask()
        {
            Ticket ticket = NewTicket(NewIDObject(), 1);
            string number = Ticket.GetTicketNumberFromID(ticket.IDTicket);
            Task task = Task.Get(ticket.TaskCollection.Single().IDTask);
            // Operation type 100 gives an OperationEMail and 140 below an OperationSMS; the second
            // argument becomes the start of the description.
            var email = (OperationEMail)task.OperationCollection.AddNew(100, "Offer", Host.IDUser);
            email.InitOperation(new Dictionary<string, object>
            {
                { "EMailAddrTo", "jan@example.com" }, { "EMailAddrFrom", "shop@example.com" }, { "EMailSubject", "Your offer" }, { "EMailBody", "<p>Price 100</p>" }
            });
            // Confirming builds the message: the subject gets the ticket number tag and the
            // description the body after the name.
            email.ConfirmOperation();
            task = task.Save();
            var sms = (OperationSMS)task.OperationCollection.AddNew(140, null, Host.IDUser);
            // The SMS text is built from template 9001 filled with the given object's Number.
            sms.InitOperation(new Dictionary<string, object> { { "SmsRecipient", "+420777000222" }, { "IDMessageTemplate", 9001 }, { "MessageTemplateObject", new { Number = "ORD-9" } } });
            sms.ConfirmOperation();
            task.Save();

            OperationCollection operations = await OperationCollection.GetAsync(task.IDTask, int.MinValue);
            OperationEMail savedEMail = operations.OfType<OperationEMail>().Single();
            // The tag [#ID:number#] goes before the subject, and ParseTicketNumberFromText reads
            // the number back from it.
            Assert.Equal($"[#ID:{number}#] Your offer", savedEMail.EMail.Subject);
            Assert.Equal("Offer" + Environment.NewLine + "<p>Price 100</p>", savedEMail.Description);
            Assert.Equal(number, EMail.ParseTicketNumberFromText(savedEMail.EMail.Subject));
            OperationSMS savedSMS = operations.OfType<OperationSMS>().Single();
            // The SMS description is the message text itself.
            Assert.Equal(("Order ORD-9 is ready.", "Order ORD-9 is ready."), (savedSMS.SMS.Message, savedSMS.Description));
        }

        [Fact]
        public void ProcessedEMailAndSMSOperationsAreSentAndSavedAsDone()
        {
            Ticket ticket = NewTicket(NewIDObject(), 1);
            Task task = Task.Get(ticket.TaskCollection.Single().IDTask);
            var email = (OperationEMail)task.OperationCollection.AddNew(100, null, Host.IDUser);
            email.InitOperation(new Dictionary<string, object> { { "EMailAddrTo", "eva@example.com" }, { "EMailAddrFrom", "shop@example.com" }, { "EMailSubject", "Tyres" }, { "EMailBody", "<p>Ready</p>" } });
            email.ConfirmOperation();
            var sms = (OperationSMS)task.OperationCollection.AddNew(140, null, Host.IDUser);
            sms.InitOperation(new Dictionary<string, object> { { "SmsRecipient", "+420777000333" }, { "SMSMessage", "Tyres ready" } });
            var config = (ConfigurationManager)ApplicationContext.ConfigurationManager;
            // The e-mail goes to an SMTP server listening on the loopback address at
            // Host.SmtpPort, and the SMS to a local HTTP server that answers with the given XML;
            // both are disposed when the block ends.
            using (SimpleSmtpServer smtp = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(Host.SmtpPort).Build())
            using (LocalHttpServer gateway = LocalHttpServer.Answering("text/xml", "<result><err>0</err></result>"))
            {
                // The SMS settings are written into the shared configuration before processing.
                config.Set("SMSAllow", "true");
                config.Set("SMSProviderCode", SMSBranaCZProvider.ProviderCode);
                config.Set("SMSLogin", "velvito");
                config.Set("SMSPassword", "secret");
                config.Set("SMSBranaCZUrl", gateway.BaseUri.ToString());
                try
                {
                    email.ProcessOperation();
                    sms.ProcessOperation();
                }
                finally
                {
                    // Reset in finally so later tests do not run with SMS sending enabled or this
                    // server's URL, even if processing throws.
                    config.Set("SMSAllow", null);
                    config.Set("SMSBranaCZUrl", null);
                }
                // Delivery can lag, so this polls up to 100 × 50 ms = 5 s for the first e-mail.
                for (int i = 0; i < 100 && smtp.ReceivedEmailCount == 0; i++) Thread.Sleep(50);
                Assert.Equal($"[#ID:{Ticket.GetTicketNumberFromID(ticket.IDTicket)}#] Tyres", Assert.Single(smtp.ReceivedEmail).Subject);
                // The gateway received one request whose body carries the recipient and the text.
                Assert.Contains("<number>+420777000333</number><message>Tyres ready</message>", Assert.Single(gateway.Requests).Body);
            }
            task.Save();

            // After saving, every operation of the task is stored with state 1.
            Assert.All(OperationCollection.Get(task.IDTask), o => Assert.Equal(1, o.IDState));
        }

        [Fact]
        public void ConfirmingAnEMailTwiceAddsTheTicketNumberOnce()
        {
            Ticket ticket = NewTicket(NewIDObject(), 1);
            Task task = Task.Get(ticket.TaskCollection.Single().IDTask);
            var email = (OperationEMail)task.OperationCollection.AddNew(100, null, Host.IDUser);
            email.InitOperation(new Dictionary<string, object> { { "EMailAddrTo", "a@example.com" }, { "EMailAddrFrom", "b@example.com" }, { "EMailSubject", "Hi" }, { "EMailBody", "Body" } });

            email.ConfirmOperation();
            email.ConfirmOperation();

            // The second confirm does not add the number tag again.
            Assert.Equal($"[#ID:{Ticket.GetTicketNumberFromID(ticket.IDTicket)}#] Hi", email.EMail.Subject);
            Assert.Equal("Body" + Environment.NewLine + "Body", email.Description);
        }

        [Fact]
        public void OperationOfUnknownTypeOrEMailWithoutRecipientIsRefused()
        {
            Task task = Task.Get(NewTicket(NewIDObject(), 1).TaskCollection.Single().IDTask);
            // Unknown operation type 999 throws ArgumentException.
            Assert.Throws<ArgumentException>(() => task.OperationCollection.AddNew(999, null, Host.IDUser));

            var email = (OperationEMail)task.OperationCollection.AddNew(100, null, Host.IDUser);
            email.InitOperation(new Dictionary<string, object> { { "EMailAddrFrom", "b@example.com" }, { "EMailSubject", "Hi" }, { "EMailBody", "Body" } });
            // While an e-mail without a recipient is pending, no SMS operation can be started, the
            // save fails, and no operation is stored.
            Assert.False(task.CanNewOperation(140));
            Assert.Throws<AvalancheException>(() => task.Save());
            Assert.Empty(OperationCollection.Get(task.IDTask));
        }
    }
}
