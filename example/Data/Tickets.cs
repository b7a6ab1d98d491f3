using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>Code lists of tickets, tasks, task operations and ticket events (jobs C-1 to C-5).</summary>
        static partial void FillTickets(MemoryDatabase db)
        {
            // Task types: the business object class of each type, and the operations it offers.
            Row(db, "Dial", ("Code", "TaskTypeX"), ("BOType", "VELVITO.Library.Common.TaskType"));
            Row(db, "TaskTypeX", ("ID", 1), ("Code", "CUSTOMER"), ("Name", "Customer request"), ("BOType", "VELVITO.Library.Common.Task"),
                ("IDTaskGroup", 1), ("Color", "#0080FF"), ("Icon", "ID:0100"), ("IDOperationTypeXml", "<IDs><ID>100</ID><ID>140</ID></IDs>"));
            Row(db, "TaskTypeX", ("ID", 2), ("Code", "CLAIM"), ("Name", "Claim"), ("BOType", "VELVITO.Library.Common.Task"),
                ("IDTaskGroup", 1), ("Color", "#FF0000"), ("Icon", "ID:0101"), ("IDOperationTypeXml", "<IDs><ID>100</ID></IDs>"));

            // Values a task of a type carries (task value types 1 = order number, 2 = phone of the customer).
            Row(db, "Dial", ("Code", "TaskType2TaskValueTypeX"), ("BOType", "VELVITO.Library.Common.TaskType2TaskValueType"));
            Row(db, "TaskType2TaskValueTypeX", ("ID", 1), ("Code", "CUSTOMER-ORDER"), ("Name", "Order number"), ("IDTaskType", 1), ("IDTaskValueType", 1), ("Required", true));
            Row(db, "TaskType2TaskValueTypeX", ("ID", 2), ("Code", "CUSTOMER-PHONE"), ("Name", "Phone"), ("IDTaskType", 1), ("IDTaskValueType", 2), ("Required", false));

            // Task states as the task's state machine sets them (0 open, 1 assigned or delayed, 3 closed).
            foreach (var (id, code) in new[] { (0, "OPEN"), (1, "ASSIGNED"), (2, "WAITING"), (3, "CLOSED") })
                Row(db, "TaskStateX", ("ID", id), ("Code", code), ("Name", code), ("Icon", "ID:02" + id));
            Row(db, "DelayTypeX", ("ID", 1), ("Code", "CUSTOMER"), ("Name", "Waiting for the customer"), ("Icon", "ID:0300"));
            Row(db, "DelayReturnTypeX", ("ID", 1), ("Code", "QUEUE"), ("Name", "Back to the queue"), ("Icon", "ID:0301"));
            Row(db, "ObjectTypeX", ("ID", 1003), ("Code", "CONTACTPERSON"), ("Name", "Person"), ("ShortName", "P"));

            // Operation types: e-mail (100) and SMS (140), each made by its own class.
            Row(db, "Dial", ("Code", "OperationTypeX"), ("BOType", "VELVITO.Library.Common.OperationType"));
            Row(db, "OperationTypeX", ("ID", 100), ("Code", "EMAIL"), ("Name", "E-mail"), ("Icon", "ID:0500"), ("BOType", "VELVITO.Library.Common.OperationEMail"), ("IDOperationTypePrev", ""));
            Row(db, "OperationTypeX", ("ID", 140), ("Code", "SMS"), ("Name", "SMS"), ("Icon", "ID:0501"), ("BOType", "VELVITO.Library.Common.OperationSMS"), ("IDOperationTypePrev", ""));

            // Ticket events and the variables their messages may use.
            Row(db, "Dial", ("Code", "EventTypeX"), ("BOType", "VELVITO.Library.Common.EventType"));
            Row(db, "EventTypeX", ("ID", 1), ("Code", "ORDERREADY"), ("Name", "Order ready"), ("IDObjectType", 1003), ("IsUnique", true), ("IDEventVarTypeXml", "<IDs><ID>1</ID></IDs>"));
            Row(db, "EventTypeX", ("ID", 2), ("Code", "ORDERSENT"), ("Name", "Order sent"), ("IDObjectType", 1003), ("IsUnique", false), ("IDEventVarTypeXml", null));
            Row(db, "EventVarTypeX", ("ID", 1), ("Code", "Number"), ("Name", "Order number"));

            // Message templates of the ticket jobs (IDs from 9001, apart from other areas' templates), in the table the code
            // list MessageTemplateDialX is edited as (Communication.cs).
            Row(db, "MessageTemplate", ("IDMessageTemplate", 9001), ("Code", "ORDERREADY"), ("Name", "Order ready"), ("IDLanguage", 1),
                ("SmsMessage", "Order [@Number@] is ready."), ("EmailSubject", "Order [@Number@] is ready"),
                ("EmailHtmlMessage", "<p>Dear [@Name@], your order [@Number@] is ready.</p>"), ("EmailTextMessage", "Dear [@Name@], your order [@Number@] is ready."));

            // What each event sends, per owner, project and language (edited by EventMessageCollection, never added).
            Row(db, "EventMessage", ("IDEvent", 9001), ("IDEventType", 1), ("IDOwner", 1), ("IDProject", 1), ("IDLanguage", 1), ("IDMessageTemplate", 9001),
                ("SendSms", false), ("SendEmail", true), ("EmailSender", "shop@example.com"), ("EmailSenderName", "Shop"), ("EmailCC", null), ("EmailBCC", null));
            Row(db, "EventMessage", ("IDEvent", 9002), ("IDEventType", 2), ("IDOwner", 1), ("IDProject", 1), ("IDLanguage", 1), ("IDMessageTemplate", null),
                ("SendSms", false), ("SendEmail", false), ("EmailSender", null), ("EmailSenderName", null), ("EmailCC", null), ("EmailBCC", null));
            Row(db, "EventMessage", ("IDEvent", 9003), ("IDEventType", 1), ("IDOwner", 1), ("IDProject", 2), ("IDLanguage", 1), ("IDMessageTemplate", null),
                ("SendSms", false), ("SendEmail", false), ("EmailSender", null), ("EmailSenderName", null), ("EmailCC", null), ("EmailBCC", null));
        }
    }
}
