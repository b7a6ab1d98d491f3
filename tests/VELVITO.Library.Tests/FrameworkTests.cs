using System;
using System.Linq;
using AvalancheX;
using BRATEREX.Library.Properties;
using VELVITO.Example;
using VELVITO.Library.B2B;
using VELVITO.Library.Core;
using Xunit;

namespace VELVITO.Library.Tests
{
    /// <summary>The framework's rules, state, data portal and texts as the project's own classes meet them.</summary>
    public class FrameworkTests
    {
        public FrameworkTests() => Host.Start();

        private static B2BTask SavedTask(string note)
        {
            B2BTask task = B2BTask.New(1, 1);
            task.Caption = note;
            task.B2BTaskValueCollection.AddOrUpdate("NOTE", note);
            return task.Save();
        }

        // An empty required field refuses the save with the rule's text.
        [Fact]
        public void EmptyRequiredFieldRefusesTheSave()
        {
            B2BTask task = B2BTask.New(1, 1);
            task.B2BTaskLogCollection.AddNew().Description = "";

            var error = Assert.Throws<AvalancheException>(() => task.Save());

            Assert.EndsWith(": Description is required.", error.Message);
        }

        [Fact]
        public void SettingAPropertyMarksTheObjectAndItsParentDirty()
        {
            B2BTask task = B2BTask.Get(SavedTask("clean").IDB2BTask);
            Assert.False(task.IsDirty);

            task.B2BTaskValueCollection["NOTE"].Value = "changed";

            Assert.Equal((true, true, true, false), (task.B2BTaskValueCollection["NOTE"].IsSelfDirty, task.B2BTaskValueCollection.IsDirty, task.IsDirty, task.IsSelfDirty));
        }

        // A removed child is kept as deleted (its parent is dirty) and its row is deleted by the next save.
        [Fact]
        public void ARemovedChildIsDeletedByTheNextSave()
        {
            B2BTask task = B2BTask.Get(SavedTask("remove").IDB2BTask);
            task.B2BTaskValueCollection.AddOrUpdate("ORDERNO", "ORD-80");
            task = task.Save();
            B2BTaskValue note = task.B2BTaskValueCollection["NOTE"];

            task.B2BTaskValueCollection.Remove(note);
            Assert.Equal((true, true), (note.IsDeleted, task.IsDirty));
            task.Save();

            Assert.Equal(new[] { "ORDERNO" }, B2BTask.Get(task.IDB2BTask).B2BTaskValueCollection.Select(v => v.B2BValueType));
        }

        // A saved link may not be deleted: the save throws inside its transaction after the task row and a new value
        // were written, and both are undone.
        [Fact]
        public void ASaveThatThrowsInsideItsTransactionLeavesNothingBehind()
        {
            B2BTask task = SavedTask("before");
            task.B2BTaskLinkCollection.AddNew(SavedTask("other").IDB2BTask, 1, false);
            task = B2BTask.Get(task.Save().IDB2BTask);

            task.Caption = "after";
            task.B2BTaskValueCollection.AddOrUpdate("ORDERNO", "ORD-90");
            task.B2BTaskLinkCollection.RemoveAt(0);
            Assert.Throws<NotSupportedException>(() => task.Save());

            B2BTask stored = B2BTask.Get(task.IDB2BTask);
            Assert.Equal("before", stored.Caption);
            Assert.Equal(new[] { "NOTE" }, stored.B2BTaskValueCollection.Select(v => v.B2BValueType));
            Assert.Single(stored.B2BTaskLinkCollection);
        }

        // The project's own rules hand their resource texts to the caller of Save().
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ALinkRuleRefusesTheSaveWithItsText(bool toItself)
        {
            string ruleText = toItself ? Resources.B2BTaskLinkSelfReference_ErrorText : Resources.B2BTaskLinkUniqueness_ErrorText;
            B2BTask other = SavedTask("link target");
            B2BTask task = SavedTask("link source");
            if (toItself)
            {
                task.B2BTaskLinkCollection.AddNew(task.IDB2BTask, 1, false);
            }
            else
            {
                task.B2BTaskLinkCollection.AddNew(other.IDB2BTask, 1, false);
                task.B2BTaskLinkCollection.AddNew(other.IDB2BTask, 1, false);
            }

            Assert.Contains(ruleText, Assert.Throws<AvalancheException>(() => task.Save()).Message);
        }

        // A format string gets the value the code passes.
        [Fact]
        public void AFormatStringReachesTheCallerWithItsValue()
        {
            var error = Assert.Throws<NotImplementedException>(() => ContactPhone.AddPhoneNumberPrefix("603123456", 999));

            Assert.Equal(string.Format(Resources.ContactPhone_PhoneNumberPrefixException, 999), error.Message);
            Assert.Contains("999", error.Message);
        }
    }
}
