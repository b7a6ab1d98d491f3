/*
 * Turns the ContactLocationUsageFlag enum into display data and back again. GetDial pairs each
 * enum member's integer value with a localized name chosen by GetName. GetList splits a combined
 * flag value into the individual nonzero member values that it contains.
 */
using AvalancheX;
using System;
using System.Collections.Generic;
using System.Linq;
using VELVITO.Library.Core;

namespace VELVITO.Library.Store
{
	public class ContactLocationUsageFlagSupport : IContactLocationUsageFlagSupport
	{
		public List<System.Tuple<int, string>> GetDial()
		{
			List<System.Tuple<int, string>> retVal = new List<System.Tuple<int, string>>();

			// Every enum member must have a case in GetName, because the default case throws
			// NotImplementedException and would make this whole list fail.
			foreach (ContactLocationUsageFlag item in Enum.GetValues(typeof(ContactLocationUsageFlag)).Cast<ContactLocationUsageFlag>())
			{
				retVal.Add(new System.Tuple<int, string>((int)item, this.GetName(item)));
			}

			return retVal;
		}

		private string GetName(ContactLocationUsageFlag flag)
		{
			switch (flag)
			{
				case ContactLocationUsageFlag.Store:
					return BRATEREX.Library.Properties.Resources.ContactLocationUsageFlag_Store;
				case ContactLocationUsageFlag.Sale:
					return BRATEREX.Library.Properties.Resources.ContactLocationUsageFlag_Sale;
				case ContactLocationUsageFlag.Claim:
					return BRATEREX.Library.Properties.Resources.ContactLocationUsageFlag_Claim;
				case ContactLocationUsageFlag.Transfer:
					return BRATEREX.Library.Properties.Resources.ContactLocationUsageFlag_Transfer;
				case ContactLocationUsageFlag.None:
					return BRATEREX.Library.Properties.Resources.ContactLocationUsageFlag_None;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Each member is matched with (usageFlagValue &amp; item) == item, so all of its bits must
		/// be set. For example, a member of value 4 is returned for 6 but not for 2. Set bits that
		/// match no member are ignored.
		/// </summary>
		public List<int> GetList(int usageFlagValue)
		{
			List<int> retVal = new List<int>();

			// Zero has no set bits and would match nothing, so it is returned as the single value
			// 0 rather than as an empty list.
			if (usageFlagValue == 0)
			{
				retVal.Add(0);
			}
			else
			{
				foreach (int item in Enum.GetValues(typeof(ContactLocationUsageFlag)).Cast<int>())
				{
					if (item != 0 && (usageFlagValue & item) == item)
					{
						retVal.Add(item);
					}
				}
			}

			return retVal;
		}
	}
}
