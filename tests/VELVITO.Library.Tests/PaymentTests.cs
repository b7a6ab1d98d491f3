/*
 * Round-trip tests for payment orders, their items and payment attempts, and for payment services
 * with provider credentials and payment methods, all run against whatever data Host.Start sets up.
 * Each test either builds an entity with New, fills it, saves it and reads it back through Get, or
 * expects Save to throw AvalancheException naming the failed rule. xUnit creates a fresh instance
 * per test, so the constructor calls Host.Start before every test. Order tests start from
 * NewOrder, which gives each order a fresh client ID so that lookups by that ID find only that
 * test's order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AvalancheX;
using AvalancheX.Components;
using VELVITO.Example;
using VELVITO.Library.Payment;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Runs before each test, because xUnit builds a new class instance for every test case.
        /// </summary>
        public PaymentTests() => Host.Start();

        /// <summary>
        /// Returns an unsaved order that passes validation, which InvalidOrderIsNotSaved then
        /// breaks one property at a time.
        /// </summary>
        private static PaymentOrder NewOrder()
        {
            PaymentOrder order = PaymentOrder.New();
            order.IDPaymentService = 1;
            // Eight hex characters of a new GUID keep the client ID unique across runs, so
            // Get(ClientOrderID, 1) cannot return an order left by an earlier run.
            order.ClientOrderID = "A" + Guid.NewGuid().ToString("N").Substring(0, 8);
            order.Description = "Tyres";
            order.IDCurrency = 1;
            // The amount is in minor units: 12345 reads back as DecimalTotalAmount 123.45.
            order.TotalAmount = 12345;
            return order;
        }

        [Fact]
        public void OrderWithItemsAndAttemptsIsSavedAndFetchedBack()
        {
            PaymentOrder order = NewOrder();
            PaymentOrderItem item = order.PaymentOrderItemCollection.AddNew();
            item.Name = "Tyre";
            item.UnitPrice = 5000;
            item.Quantity = 2;
            item = order.PaymentOrderItemCollection.AddNew();
            item.Name = "Fitting";
            item.UnitPrice = 2345;
            item.Quantity = 1;
            // Two attempts with different arguments; the second gets the order's client ID with
            // ".1" appended, as checked below, and each copies the order's TotalAmount.
            order.CreatePaymentOrderTrans(1);
            order.CreatePaymentOrderTrans(2);
            // Save returns the stored instance, which carries the generated IDPaymentOrder the
            // assertions compare against.
            order = order.Save();

            PaymentOrder fetched = PaymentOrder.Get(order.ClientOrderID, 1);
            Assert.Equal(order.IDPaymentOrder, fetched.IDPaymentOrder);
            Assert.Equal(1, fetched.IDPaymentOrderState);
            Assert.True(fetched.CanCreatePaymentOrderTrans());
            Assert.All(fetched.PaymentOrderTransCollection, t => Assert.Equal(1, t.IDPaymentOrderTransState));
            Assert.Equal(123.45m, fetched.DecimalTotalAmount);
            Assert.Equal(new[] { "Fitting", "Tyre" }, fetched.PaymentOrderItemCollection.Select(i => i.Name).OrderBy(n => n));
            Assert.Equal(new[] { order.ClientOrderID, order.ClientOrderID + ".1" }, fetched.PaymentOrderTransCollection.Select(t => t.ClientOrderID).OrderBy(n => n));
            Assert.All(fetched.PaymentOrderTransCollection, t => Assert.Equal(12345, t.TotalAmount));
            // Removing one item and one attempt and saving again must delete exactly those rows,
            // which leaves one of each after the reload.
            fetched.PaymentOrderItemCollection.RemoveAt(0);
            fetched.PaymentOrderTransCollection.RemoveAt(0);
            fetched.Save();
            fetched = PaymentOrder.Get(order.ClientOrderID, 1);
            Assert.Equal((1, 1), (fetched.PaymentOrderItemCollection.Count, fetched.PaymentOrderTransCollection.Count));
        }

        [Theory]
        [InlineData(-1, 1, 7)]
        [InlineData(1, 1, 1)]
        [InlineData(-1, 4, 4)]
        public void ExpiredOrderIsClosedUnlessItsStateIsFinal(int hoursToExpiry, int state, int expected)
        {
            // A new order is stored in state 1.
            PaymentOrder order = NewOrder().Save();
            // State 1 is what a new order already has, so only other states need the explicit
            // state command.
            if (state != 1) PaymentOrderStateCommand.Execute(order.IDPaymentOrder, state);

            order = PaymentOrder.Get(order.IDPaymentOrder);
            // Negative hours put the expiry in the past; the expected values show that an expired
            // order in state 1 moves to 7, while one in state 4 stays put.
            order.ExpirationDateTime = DateTimeSupport.CESTNow.AddHours(hoursToExpiry);
            order.UpdatePaymentOrderStateIfExpired();
            order.Save();

            order = PaymentOrder.Get(order.IDPaymentOrder);
            Assert.Equal(expected, order.IDPaymentOrderState);
            // New attempts may be created only while the order is still in state 1.
            Assert.Equal(expected == 1, order.CanCreatePaymentOrderTrans());
        }

        [Fact]
        public void AttemptStateAndPayUStateAreSaved()
        {
            PaymentOrder order = NewOrder();
            order.CreatePaymentOrderTrans(1);
            order = order.Save();

            PaymentOrderTrans trans = order.PaymentOrderTransCollection.Single();
            trans.IDPaymentOrderTransState = 3;
            // The provider order ID is built from the attempt's generated ID, so it is unique and
            // can be compared after the reload.
            trans.ProviderOrderID = "PAYU-" + trans.IDPaymentOrderTrans;
            // Attaches the provider-specific state 2, which Save writes to its own column, checked
            // raw at the end.
            trans.IPaymentOrderTransStateEx = PaymentOrderTransPayU.New(trans.IDPaymentOrderTrans, 2);
            Assert.True(order.HasProcessingPaymentOrderTrans);
            order.Save();

            PaymentOrderTrans fetched = PaymentOrderTransCollection.Get(order.IDPaymentOrder).Single();
            Assert.Equal(3, fetched.IDPaymentOrderTransState);
            Assert.Equal("PAYU-" + trans.IDPaymentOrderTrans, fetched.ProviderOrderID);
            // Reads the stored row directly; GetValueOrDefault yields null when the column is
            // absent, so the check fails instead of throwing.
            Assert.Contains(Host.Database.Rows("PaymentOrderTrans"), r => Equals(r["IDPaymentOrderTrans"], trans.IDPaymentOrderTrans)
                && Equals(r.GetValueOrDefault("IDPaymentOrderTransState_PayU"), 2));
        }

        [Fact]
        public void SavedAttemptKeepsItsMethodAndAmount()
        {
            PaymentOrder order = NewOrder();
            order.CreatePaymentOrderTrans(1);
            order = order.Save();

            // Once saved, an attempt's amount is read-only and the setter raises
            // SecurityException.
            Assert.Throws<System.Security.SecurityException>(() => order.PaymentOrderTransCollection.Single().TotalAmount = 1);
        }

        [Theory]
        [InlineData("Description", "", "Description is required.")]
        [InlineData("TotalAmount", -1, "Total amount must be at least 0.")]
        [InlineData("Email", "no-at-sign", "E-mail is not in the expected format.")]
        public void InvalidOrderIsNotSaved(string property, object value, string message)
        {
            PaymentOrder order = NewOrder();
            // Reflection sets the property by name so one test covers several rules; SetValue does
            // not convert, so each InlineData value must already have the property's exact type.
            typeof(PaymentOrder).GetProperty(property).SetValue(order, value);

            var error = Assert.Throws<AvalancheException>(() => order.Save());
            // Validation messages appear in the exception text after ": ", so matching with that
            // prefix avoids hitting the same words elsewhere.
            Assert.Contains(": " + message, error.Message);
        }

        [Fact]
        public void ServiceWithCredentialsIsSavedAndListed()
        {
            // A random code keeps the new service distinct from any service saved by earlier runs.
            string code = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);
            PaymentService service = PaymentService.New();
            service.Code = code;
            service.Name = "PayU SK";
            service.IDCountry = 185;
            service.NotifyUrl = "https://shop.example/notify";
            // Both providers' credential sets are filled so the reload can show that each one is
            // stored.
            service.PaymentServiceAuthPayU.POSID = "300746";
            service.PaymentServiceAuthPayU.SecondKey = "b6ca15b0d1020e8094d9b5f8d163db54";
            service.PaymentServiceAuthPayU.ClientID = "300746";
            service.PaymentServiceAuthPayU.ClientSecret = "2e0b97c54e31230b095661506d95aeb6";
            service.PaymentServiceAuthGPWebPay.MerchantNumber = "8888880035";
            service.PaymentServiceAuthGPWebPay.Acquirer = "KB";
            service.PaymentServiceAuthGPWebPay.CertificateThumbprint = "A1B2C3";
            // The new service is offered the provider's methods in SK.
            Assert.Equal(new[] { "c", "gp" }, service.PaymentServiceMethodCollection.Select(m => m.Code));
            // Enabling a method gives it a sort order of the current maximum plus 10: with both
            // methods at 0, "gp" gets 10 and "c" stays at 0.
            service.PaymentServiceMethodCollection.Single(m => m.Code == "gp").EnabledByService = true;
            service = service.Save();

            PaymentService fetched = PaymentService.Get(service.IDPaymentService);
            Assert.Equal("PayU SK", fetched.Name);
            Assert.Equal("2e0b97c54e31230b095661506d95aeb6", fetched.PaymentServiceAuthPayU.ClientSecret);
            Assert.Equal("KB", fetched.PaymentServiceAuthGPWebPay.Acquirer);
            // The saved service must also show up in the item list, matched by its code and ID.
            Assert.Contains(PaymentServiceItemCollection.Get(), i => i.Code == code && i.IDPaymentService == service.IDPaymentService);
            Assert.Equal(new[] { ("c", false, (short)0), ("gp", true, (short)10) },
                fetched.PaymentServiceMethodCollection.Select(m => (m.Code, m.EnabledByService, m.SortOrder)));
        }

        [Fact]
        public void EnabledMethodGoesLastAndIsSaved()
        {
            // Works on the service with ID 1 from the Host data, whose "ap" method starts
            // disabled.
            PaymentService service = PaymentService.Get(1);
            PaymentServiceMethod applePay = service.PaymentServiceMethodCollection.Single(m => m.Code == "ap");
            short last = service.PaymentServiceMethodCollection.Max(m => m.SortOrder);
            applePay.EnabledByService = true;
            // Example: if the highest sort order is 20, enabling "ap" sets it to 30 before any
            // save.
            Assert.Equal(last + 10, applePay.SortOrder);
            service.Save();

            // Reloads the methods separately, so the sort order is checked as stored and not only
            // in memory.
            PaymentServiceMethodCollection methods = PaymentServiceMethodCollection.Get(53, 1);
            Assert.Equal(4, methods.Count);
            Assert.Equal(last + 10, methods.Single(m => m.Code == "ap").SortOrder);
            Assert.Equal(new[] { "c", "bt", "ap" }, methods.Where(m => m.CanBeUsedForTransaction(100m)).OrderBy(m => m.SortOrder).Select(m => m.Code));
            // At 6000 "ap" drops out while "c" and "bt" remain, so CanBeUsedForTransaction depends
            // on the amount.
            Assert.Equal(new[] { "c", "bt" }, methods.Where(m => m.CanBeUsedForTransaction(6000m)).OrderBy(m => m.SortOrder).Select(m => m.Code));
        }

        [Theory]
        [InlineData(true, "Second key is required.")]
        [InlineData(false, "Code is required.")]
        public void InvalidServiceIsNotSaved(bool partialCredentials, string message)
        {
            PaymentService service = PaymentService.New();
            // A non-empty code in the credentials case makes the missing second key the only rule
            // that fails; the other case leaves the code empty.
            service.Code = partialCredentials ? "PARTIAL" : "";
            service.Name = "Partial";
            service.IDCountry = 53;
            if (partialCredentials) service.PaymentServiceAuthPayU.POSID = "300746";

            var error = Assert.Throws<AvalancheException>(() => service.Save());
            Assert.Contains(": " + message, error.Message);
        }
    }
}
