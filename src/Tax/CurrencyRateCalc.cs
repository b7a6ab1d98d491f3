/*
 * Looks up the exchange rate between two currencies for a date and compute role, and converts
 * amounts with it, as a command that carries its inputs to the server and its results back. The
 * static Execute overloads build the command through the private constructor, which loads the four
 * inputs. They then either run it in process on the server or hand it to the client data portal
 * and continue with the instance it returns. On the server, the private Execute calls the
 * pCurrencyRateCalc_S stored procedure and loads Rate, Quantity and IDCurrencyRate, or flags
 * Issues.CurrencyRateNotFound when no rate id comes back. Identical source and target currencies
 * skip the lookup in the converting overloads and are refused in the overloads that return the
 * command.
 */
using VELVITO.Library.Common;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Services;
using System;
using System.Threading.Tasks;
using AvalancheX.Business.FieldManager;
using System.Linq.Expressions;

namespace VELVITO.Library.Tax
{
	/// <summary>
	/// Current exchange rate calculation.
	/// </summary>
	[Serializable]
	public sealed class CurrencyRateCalc : CommandBase<CurrencyRateCalc>
	{
		/// <summary>
		/// The compute role, the two currency ids and Date form the command's input, loaded only by
		/// the four-argument constructor.
		/// </summary>
		private static IPropertyInfo<int> IDCurrencyComputeRoleProperty = RegisterProperty<int>(p => p.IDCurrencyComputeRole);
		public int IDCurrencyComputeRole => ReadProperty(IDCurrencyComputeRoleProperty);

		private static IPropertyInfo<int> IDCurrencyFromProperty = RegisterProperty<int>(p => p.IDCurrencyFrom);
		public int IDCurrencyFrom => ReadProperty(IDCurrencyFromProperty);

		private static IPropertyInfo<int> IDCurrencyToProperty = RegisterProperty<int>(p => p.IDCurrencyTo);
		public int IDCurrencyTo => ReadProperty(IDCurrencyToProperty);

		private static IPropertyInfo<DateTime> DateProperty = RegisterProperty<DateTime>(p => p.Date);
		public DateTime Date => ReadProperty(DateProperty);

		/// <summary>
		/// Rate, Quantity and IDCurrencyRate are outputs, loaded by the server-side Execute only
		/// when the stored procedure returns a rate id.
		/// </summary>
		private static IPropertyInfo<decimal> RateProperty = RegisterProperty<decimal>(p => p.Rate);
		public decimal Rate => ReadProperty(RateProperty);

		private static IPropertyInfo<short> QuantityProperty = RegisterProperty<short>(p => p.Quantity);
		public short Quantity => ReadProperty(QuantityProperty);

		/// <summary>
		/// Loaded only with CurrencyRateNotFound when the lookup fails; the success path does not
		/// touch it.
		/// </summary>
		private static IPropertyInfo<Issues> IssuesProperty = RegisterProperty<Issues>(p => p.Issues);
		public Issues Issues => ReadProperty(IssuesProperty);

		private static IPropertyInfo<int> IDCurrencyRateProperty = RegisterProperty<int>(p => p.IDCurrencyRate);
		public int IDCurrencyRate => ReadProperty(IDCurrencyRateProperty);


		/// <summary>
		/// Converts with the fetched rate; if the lookup reported an issue, the amount comes back
		/// unchanged instead of being divided by a rate that was never loaded.
		/// </summary>
		public decimal Calculate(decimal value)
		{
			if (Issues != Issues.None)
			{
				return value;
			}
			return Calculate(value, Rate, Quantity);
		}

		/// <summary>
		/// Calculates the value based on the exchange rate and quantity.
		/// </summary>
		/// <param name="value">The amount to be converted.</param>
		/// <param name="rate">The exchange rate.</param>
		/// <param name="quantity">The number of units for applying the rate.</param>
		/// <returns>The converted value.</returns>
		public static decimal Calculate(decimal value, decimal rate, decimal quantity)
		{
			// decimal.MinValue is treated as no rate and leaves the amount as it is. Example:
			// value 33, rate 16.5, quantity 100 gives 33 / 16.5 * 100 = 200.
			if (rate != decimal.MinValue)
			{
				return (value / rate) * quantity;
			}
			else
			{
				return value;
			}
		}

		#region Operations

		/// <summary>
		/// Invokes execution of the command and returns the converted value.
		/// </summary>
		/// <param name="value">The amount to be converted.</param>
		/// <returns>The converted value.</returns>
		public static decimal Execute(int idCurrencyComputeRole, int idCurrencyFrom, int idCurrencyTo, DateTime date, decimal value, string currencyRateNotFoundExceptionText,
			out int idCurrencyRate, out decimal currencyRateRate, out int currencyRateQuantity)
		{
			// Every path either overwrites this starting value or throws, so decimal.MinValue
			// never reaches the caller.
			decimal convertedValue = decimal.MinValue;
			// Same currency needs no lookup: the amount is returned as is, with rate and quantity
			// 1 and int.MinValue as the rate id.
			if (idCurrencyFrom == idCurrencyTo)
			{
				idCurrencyRate = int.MinValue;
				currencyRateRate = 1;
				currencyRateQuantity = 1;
				convertedValue = value;
			}
			else
			{
				CurrencyRateCalc command = new(idCurrencyComputeRole, idCurrencyFrom, idCurrencyTo, date);
				// The data portal returns the executed command, so the variable is replaced by
				// that instance before its results are read.
				command = AvalancheX.Transport.Client.DataPortal.Execute(command);

				switch (command.Issues)
				{
					case Issues.None:
						idCurrencyRate = command.IDCurrencyRate;
						currencyRateRate = command.Rate;
						currencyRateQuantity = command.Quantity;
						convertedValue = command.Calculate(value);
						break;
					// The caller supplies the message for a missing rate; any other issue value
					// has no handling here and ends in NotImplementedException.
					case Issues.CurrencyRateNotFound:
						throw new AvalancheException(currencyRateNotFoundExceptionText);
					default:
						throw new NotImplementedException();
				}
			}
			return convertedValue;
		}


		/// <summary>
		/// Wraps the amount in a one-element list, so index 0 holds the converted amount, or the
		/// original amount when the currencies match or an issue is reported.
		/// </summary>
		public static decimal Execute(int idCurrencyComputeRole, int idCurrencyFrom, int idCurrencyTo, DateTime date, decimal value, out Issues issues)
		{
			return Execute(idCurrencyComputeRole, idCurrencyFrom, idCurrencyTo, date, new System.Collections.Generic.List<decimal> { value }, out issues)[0];
		}


		public static System.Collections.Generic.List<decimal> Execute(int idCurrencyComputeRole, int idCurrencyFrom, int idCurrencyTo, DateTime date, System.Collections.Generic.List<decimal> values, out Issues issues)
		{
			// Starts as None so the same-currency path reports no issue.
			issues = Issues.None;
			if (idCurrencyFrom == idCurrencyTo)
			{
				// Returns the caller's own list instance rather than a new list.
				return values;
			}
			else
			{
				System.Collections.Generic.List<decimal > convertedValueList = new();
				CurrencyRateCalc command = new(idCurrencyComputeRole, idCurrencyFrom, idCurrencyTo, date);
				command = AvalancheX.Transport.Client.DataPortal.Execute(command);
				// On failure nothing is converted: the original list comes back with the issue in
				// the out parameter, which the caller must check to tell converted from
				// unconverted values.
				if (command.Issues != Issues.None)
				{
					issues = command.Issues;
					return values;
				}

				// One lookup serves every amount, and the results keep the input order.
				foreach (decimal item in values)
				{
					convertedValueList.Add(command.Calculate(item));
				}
				return convertedValueList;
			}
		}

		/// <summary>
		/// Invokes execution of the command.
		/// </summary>
		/// <returns>Exchange rate.</returns>
		public static CurrencyRateCalc Execute(int idCurrencyComputeRole, int idCurrencyFrom, int idCurrencyTo, DateTime date)
		{
			// These overloads return the rate itself, so identical currencies are refused with
			// InvalidOperationException rather than answered with a rate of 1.
			if (idCurrencyFrom == idCurrencyTo)
			{
				throw new InvalidOperationException();
			}

			CurrencyRateCalc command = new(idCurrencyComputeRole, idCurrencyFrom, idCurrencyTo, date);
			// On the server the lookup runs in process; elsewhere it goes through the data portal,
			// whose returned instance holds the results.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				command.Execute();
			}
			else
			{
				command = AvalancheX.Transport.Client.DataPortal.Execute(command);
			}
			return command;
		}

		/// <summary>
		/// Invokes execution of the command.
		/// </summary>
		public static async Task<CurrencyRateCalc> ExecuteAsync(int idCurrencyComputeRole, int idCurrencyFrom, int idCurrencyTo, DateTime date)
		{
			// Same rules as the synchronous overload; only the client path awaits the data portal,
			// while the server path runs synchronously.
			if (idCurrencyFrom == idCurrencyTo)
			{
				throw new InvalidOperationException();
			}

			CurrencyRateCalc command = new(idCurrencyComputeRole, idCurrencyFrom, idCurrencyTo, date);
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				command.Execute();
			}
			else
			{
				command = await AvalancheX.Transport.Client.DataPortal.ExecuteAsync(command);
			}
			return command;
		}

		#endregion Operations

		#region Constructors

		/// <summary>
		/// Loads only the four inputs; the outputs stay unset until the server-side Execute runs.
		/// </summary>
		private CurrencyRateCalc(int idCurrencyComputeRole, int idCurrencyFrom, int idCurrencyTo, DateTime date)
		{
			LoadProperty(IDCurrencyComputeRoleProperty, idCurrencyComputeRole);
			LoadProperty(IDCurrencyFromProperty, idCurrencyFrom);
			LoadProperty(IDCurrencyToProperty, idCurrencyTo);
			LoadProperty(DateProperty, date);
		}

		private CurrencyRateCalc() { }

		private CurrencyRateCalc(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{ }

		#endregion Constructors

		private void Execute()
		{
			// The owner id comes from the current user's identity, so the lookup depends on a user
			// being present in the application context.
			IPersister persister = ServiceProvider.GetService<IPersister>();

			DataMap parameters = new(7);
			parameters.Add("IDOwner", ApplicationContext.User.Identity.IDOwner);
			parameters.Add("IDCurrencyComputeRole", ReadProperty(IDCurrencyComputeRoleProperty));
			parameters.Add("IDCurrencyFrom", ReadProperty(IDCurrencyFromProperty));
			parameters.Add("IDCurrencyTo", ReadProperty(IDCurrencyToProperty));
			parameters.Add("Date", ReadProperty(DateProperty));
			// The three output parameters start as null; after the call they hold the stored
			// procedure's results.
			parameters.Add(new DataMapping("Rate", new OutputMapping(typeof(decimal), 16, 5)), null);
			parameters.Add(new DataMapping("Quantity", (OutputMapping)typeof(short)), null);
			parameters.Add(new DataMapping("IDCurrencyRate", (OutputMapping)typeof(int)), null);

			persister.Execute("pCurrencyRateCalc_S", parameters);

			// A null rate id means no rate was found, and then Rate, Quantity and IDCurrencyRate
			// stay unloaded.
			if (parameters["IDCurrencyRate"] == null)
			{
				LoadProperty(IssuesProperty, Issues.CurrencyRateNotFound);
			}
			else
			{
				// A null Rate or Quantity returned alongside a rate id would make these unboxing
				// casts throw.
				LoadProperty(RateProperty, (decimal)parameters["Rate"]);
				LoadProperty(QuantityProperty, (short)parameters["Quantity"]);
				LoadProperty(IDCurrencyRateProperty, (int)parameters["IDCurrencyRate"]);
			}
		}

		#region DataPortal server methods

		/// <summary>
		/// Server-side entry point of the data portal for this command; it runs the same lookup as
		/// the in-process server path.
		/// </summary>
		protected override void DataPortalExecute()
		{
			Execute();
		}

		#endregion DataPortal server methods
	}
}
