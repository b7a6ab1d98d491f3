/*
 * Static price and margin calculations that treat Decimal.MinValue as a missing value. Each method
 * returns that sentinel when a required input is missing or a divisor would be zero, so a missing
 * input carries through to the result. Margins are measured against the sale price net of VAT,
 * salePrice / (1 + taxVATRate). The bonus variants first reduce the cost by a percentage plus an
 * absolute amount through PriceBonus. The VAT helpers pass a missing value or rate straight
 * through and otherwise round through PriceRoundDial.
 */
using System;

namespace VELVITO.Library.Common
{
	public static class BusinessCalc
	{
		/// <summary>
		/// This is the "no value" sentinel. It is tested by equality, so any real price must differ
		/// from Decimal.MinValue.
		/// </summary>
		private const decimal DECIMAL_NULL = Decimal.MinValue;

		/// <summary>
		/// Gives the percent by which the sale price lies above (positive) or below (negative) the
		/// retail price: sale 90 against retail 100 gives (-1 + 0.9) * 100 = -10.
		/// </summary>
		public static decimal SalePriceRetailPricePerc(decimal salePrice, decimal retailPrice)
		{
			decimal result = DECIMAL_NULL;
			if (salePrice != DECIMAL_NULL && retailPrice != 0M && retailPrice != DECIMAL_NULL)
			{
				result = (-1M + salePrice / retailPrice) * 100M;
			}
			return result;
		}

		public static decimal SalePriceStoreAvgPricePerc(decimal salePrice, decimal storeAvgPrice, decimal taxVATRate)
		{
			decimal result = DECIMAL_NULL;
			if (salePrice != DECIMAL_NULL && salePrice != 0M && storeAvgPrice != DECIMAL_NULL && taxVATRate != DECIMAL_NULL)
			{
				// Margin on the net sale price: a sale of 121 at rate 0.21 nets 100, and a store
				// average of 80 then gives (1 - 80/100) * 100 = 20.
				result = (1 - storeAvgPrice / (salePrice / (1 + taxVATRate))) * 100;
			}
			return result;
		}

		public static decimal SalePricePurchasePricePerc(decimal salePrice, decimal purchasePrice, decimal taxVATRate)
		{
			decimal result = DECIMAL_NULL;
			if (salePrice != DECIMAL_NULL && salePrice != 0M && purchasePrice != DECIMAL_NULL && taxVATRate != DECIMAL_NULL)
			{
				result = (1M - purchasePrice / (salePrice / (1M + taxVATRate))) * 100M;
			}
			return result;
		}

		/// <summary>
		/// There is no zero check on salePrice because it is only a dividend here: a purchase price
		/// of 80 against a net sale of 100 gives -20.
		/// </summary>
		public static decimal SalePricePurchasePriceDiff(decimal salePrice, decimal purchasePrice, decimal taxVATRate)
		{
			decimal result = DECIMAL_NULL;
			if (salePrice != DECIMAL_NULL && purchasePrice != DECIMAL_NULL && taxVATRate != DECIMAL_NULL)
			{
				result = purchasePrice - salePrice / (1M + taxVATRate);
			}
			return result;
		}

		public static decimal SalePricePurchasePriceBonusIPerc(decimal salePrice, decimal purchasePrice, decimal taxVATRate, decimal bonusI, decimal bonusICZK)
		{
			decimal result = DECIMAL_NULL;
			// A missing absolute bonus counts as zero, while a missing percentage bonus makes the
			// whole result missing.
			if (bonusICZK == DECIMAL_NULL)
			{
				bonusICZK = 0M;
			}
			if (salePrice != DECIMAL_NULL && salePrice != 0M && purchasePrice != DECIMAL_NULL && bonusI != DECIMAL_NULL && taxVATRate != DECIMAL_NULL)
			{
				result = (1 - PriceExceptBonusI(purchasePrice, bonusI, bonusICZK) / (salePrice / (1 + taxVATRate))) * 100;
			}
			return result;
		}

		public static decimal SalePricePurchasePriceBonusIAndIIPerc(decimal salePrice, decimal purchasePrice, decimal taxVATRate, decimal bonusI, decimal bonusII, decimal bonusICZK, decimal bonusIICZK)
		{
			decimal result = DECIMAL_NULL;
			if (bonusICZK == DECIMAL_NULL)
			{
				bonusICZK = 0M;
			}
			if (bonusIICZK == DECIMAL_NULL)
			{
				bonusIICZK = 0M;
			}
			if (salePrice != DECIMAL_NULL && salePrice != 0M && purchasePrice != DECIMAL_NULL && bonusI != DECIMAL_NULL && bonusII != DECIMAL_NULL && taxVATRate != DECIMAL_NULL)
			{
				result = (1 - PriceExceptBonusIAndII(purchasePrice, bonusI, bonusII, bonusICZK, bonusIICZK) / (salePrice / (1 + taxVATRate))) * 100;
			}
			return result;
		}

		public static decimal SalePriceStoreAvgPriceBonusIPerc(decimal salePrice, decimal storeAvgPrice, decimal taxVATRate, decimal bonusI, decimal bonusICZK)
		{
			decimal result = DECIMAL_NULL;
			if (bonusICZK == DECIMAL_NULL)
			{
				bonusICZK = 0M;
			}
			if (salePrice != DECIMAL_NULL && salePrice != 0M && storeAvgPrice != DECIMAL_NULL && bonusI != DECIMAL_NULL && taxVATRate != DECIMAL_NULL)
			{
				result = (1 - PriceExceptBonusI(storeAvgPrice, bonusI, bonusICZK) / (salePrice / (1 + taxVATRate))) * 100;
			}
			return result;
		}

		public static decimal SalePriceStoreAvgPriceBonusIAndIIPerc(decimal salePrice, decimal storeAvgPrice, decimal taxVATRate, decimal bonusI, decimal bonusII, decimal bonusICZK, decimal bonusIICZK)
		{
			decimal result = DECIMAL_NULL;
			if (bonusICZK == DECIMAL_NULL)
			{
				bonusICZK = 0M;
			}
			if (bonusIICZK == DECIMAL_NULL)
			{
				bonusIICZK = 0M;
			}
			if (salePrice != DECIMAL_NULL && salePrice != 0M && storeAvgPrice != DECIMAL_NULL && bonusI != DECIMAL_NULL && bonusII != DECIMAL_NULL && taxVATRate != DECIMAL_NULL)
			{
				result = (1 - PriceExceptBonusIAndII(storeAvgPrice, bonusI, bonusII, bonusICZK, bonusIICZK) / (salePrice / (1 + taxVATRate))) * 100;
			}
			return result;
		}

		/// <summary>
		/// The bonus amount is a percentage of the price plus the absolute amount: price 200 with
		/// bonus 5 and bonusCZK 3 gives 10 + 3 = 13.
		/// </summary>
		public static decimal PriceBonus(decimal price, decimal bonus, decimal bonusCZK)
		{
			decimal result = DECIMAL_NULL;
			if (bonusCZK == DECIMAL_NULL)
			{
				bonusCZK = 0M;
			}
			if (price != DECIMAL_NULL && bonus != DECIMAL_NULL)
			{
				result = price * (bonus / 100M) + bonusCZK;
			}
			return result;
		}

		/// <summary>
		/// Relies on PriceBonus to treat a missing bonusICZK as zero; with the numbers above, the
		/// result is 200 - 13 = 187.
		/// </summary>
		public static decimal PriceExceptBonusI(decimal price, decimal bonusI, decimal bonusICZK)
		{
			decimal result = DECIMAL_NULL;
			if (price != DECIMAL_NULL && bonusI != DECIMAL_NULL)
			{
				result = price - PriceBonus(price, bonusI, bonusICZK);
			}
			return result;
		}

		public static decimal PriceExceptBonusIAndII(decimal price, decimal bonusI, decimal bonusII, decimal bonusICZK, decimal bonusIICZK)
		{
			decimal result = DECIMAL_NULL;
			if (bonusICZK == DECIMAL_NULL)
			{
				bonusICZK = 0M;
			}
			if (bonusIICZK == DECIMAL_NULL)
			{
				bonusIICZK = 0M;
			}
			if (price != DECIMAL_NULL && bonusI != DECIMAL_NULL && bonusII != DECIMAL_NULL)
			{
				// Both percentages and both absolute amounts are summed before a single PriceBonus
				// call: price 200 with 5% and 2%, plus 3 and 1, gives 200 - (14 + 4) = 182.
				result = price - PriceBonus(price, bonusI + bonusII, bonusICZK + bonusIICZK);
			}
			return result;
		}

		public static decimal PriceDiff(decimal priceFrom, decimal priceTo)
		{
			decimal result = DECIMAL_NULL;
			if (priceFrom != DECIMAL_NULL && priceTo != DECIMAL_NULL)
			{
				result = priceFrom - priceTo;
			}
			return result;
		}

		/// <summary>
		/// Uses the same formula as SalePriceRetailPricePerc: going from 110 to 100 gives 10.
		/// </summary>
		public static decimal PricePerc(decimal priceFrom, decimal priceTo)
		{
			decimal result = DECIMAL_NULL;
			if (priceFrom != DECIMAL_NULL && priceTo != 0M && priceTo != DECIMAL_NULL)
			{
				result = (-1M + priceFrom / priceTo) * 100M;
			}
			return result;
		}

		/// <summary>
		/// A value of 100 at rate 0.21 becomes 121 before rounding; the static PriceRoundDial.Round
		/// applies the rounding chosen by the currency ID.
		/// </summary>
		public static decimal AddVAT(decimal value, decimal vatRate, int idCurrency)
		{
			if (value == DECIMAL_NULL || vatRate == DECIMAL_NULL)
			{
				return value;
			}
			return PriceRoundDial.Round(idCurrency, 2020, value * (1M + vatRate));
		}

		/// <summary>
		/// Same as the overload above, but rounds through the supplied dial instance via RoundInst.
		/// </summary>
		public static decimal AddVAT(PriceRoundDial dial, decimal value, decimal vatRate, int idCurrency)
		{
			if (value == DECIMAL_NULL || vatRate == DECIMAL_NULL)
			{
				return value;
			}
			return dial.RoundInst(idCurrency, 2020, value * (1M + vatRate));
		}

		public static decimal RemoveVAT(decimal value, decimal vatRate, int idCurrency)
		{
			if (value == DECIMAL_NULL || vatRate == DECIMAL_NULL)
			{
				return value;
			}
			// Inverse of AddVAT: 121 at rate 0.21 gives 100 before rounding.
			return PriceRoundDial.Round(idCurrency, 2020, value / (1M + vatRate));
		}

		public static decimal RemoveVAT(PriceRoundDial dial, decimal value, decimal vatRate, int idCurrency)
		{
			if (value == DECIMAL_NULL || vatRate == DECIMAL_NULL)
			{
				return value;
			}
			return dial.RoundInst(idCurrency, 2020, value / (1M + vatRate));
		}
	}
}
