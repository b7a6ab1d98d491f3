namespace VELVITO.Library.Doc
{
    using System;
    using System.Linq;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Components;
    using BRATEREX.Library.Properties;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Validation;

    /// <summary>
    /// Base class to represent a document.
    /// </summary>
    /// <typeparam name="T">The type of collection.</typeparam>
    /// <typeparam name="C">The type of child.</typeparam>
    /// <typeparam name="B">The type of <see cref="DocBizCond"/> parameters</typeparam>
    public abstract partial class DocBiz<T, C, B> : DocEdit, IDocBiz
      where T : FlowItemCollection<T, C>
      where C : FlowItem<C>
      where B : DocBizCond
    {
        #region Rules

        /// <summary>
        /// Validates the specification of the DocCancelReasonNote, in case of "Other".
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="e">The <see cref="RuleArgs" /> instance containing the event data.</param>
        /// <returns>
        /// A <see cref="AvalancheX.Validation.RuleResult" /> object containing the validation result.
        /// True, when the specification of the DocCancelReasonNote is ok. False otherwise.
        /// </returns>
        private static RuleResult ValidateDocCancelReasonNote(object target, RuleArgs e)
        {
            var result = new RuleResult(true);
            var cur = target as DocBiz<T, C, B>;
            // The conditions short-circuit in order, so the dial lookup runs only for a set reason
            // type, and the note is required only when that type's code is "OTHER".
            if (cur != null
                && !cur.SuppressDocCancelReasonValidation
                && cur.IDDocCancelReasonType != ToolSupport.InValidIDValue
                && ToolSupport.GetDial("DocCancelReasonTypeX").GetEntry("ID", cur.IDDocCancelReasonType).Code == "OTHER"
                && string.IsNullOrEmpty(cur.DocCancelReasonNote))
            {
                return RuleResult.Failure(Resources.DocBiz_ValidateDocCancelReasonNoteErrorText);
            }

            return result;
        }

        /// <summary>
        /// Validates VAT reverse charge.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="e">The e.</param>
        /// <returns>The rule result: true if validation is ok, false if validation failed.</returns>
        private static AvalancheX.Validation.RuleResult ValidateVATReverseCharge(object target, AvalancheX.Validation.RuleArgs e)
        {
            var result = new RuleResult(true);
            var idoc = target as DocBiz<T, C, B>;
            if (idoc != null)
            {
                if (idoc.CanValidateVATReverseCharge
                    && !idoc.SuppressValidateVATReverseCharge)
                {
                    // The sum is checked only when at least one flow item carries a reverse-charge
                    // type; otherwise the rule passes.
                    if (idoc.FlowCollection.Any(f => (f.IDVATReverseChargeType != ToolSupport.InValidIDValue)))
                    {
                        // check sum incl VAT (5000 for SK and 100000 else)
                        int idCountry = ToolSupport.InValidIDValue;
                        // The country is returned by reference so the error text can show the
                        // limit that applied: 5000 for country 185, 100000 otherwise, matching the
                        // check in IsVATReverseChargeValid.
                        if (!idoc.IsVATReverseChargeValid(ref idCountry))
                        {
                            return RuleResult.Failure(
                                string.Format(
                                    Resources.DocBiz_ValidateVATReverseCharge,
                                    idCountry == 185 ? DocPrice.VATReverseChargeExclVATLimitSK : DocPrice.VATReverseChargeExclVATLimit,
                                    idoc.CurrencyCode));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates VAT reverse charge.
        /// </summary>
        public void ValidateVATReverseCharge()
        {
        }

        /// <summary>
        /// Determines whether the current VAT reverse charge is valid.
        /// </summary>
        public bool IsVATReverseChargeValid()
        {
            var idCountry = ToolSupport.InValidIDValue;
            return this.IsVATReverseChargeValid(ref idCountry);
        }

        /// <summary>
        /// Determines whether the current VAT reverse charge is valid.
        /// </summary>
        /// <param name="idCountry">The identifier country.</param>
        private bool IsVATReverseChargeValid(ref int idCountry)
        {
            // get data
            string numID = string.Empty;
            string numTax = string.Empty;
            bool isCustomerVATNumValid = false;
            string numVAT = string.Empty;
            // The base GetCustomerData leaves all values at their defaults, so numTax stays empty
            // and the method returns true unless a derived class fills it.
            this.GetCustomerData(ref idCountry, ref numID, ref numTax, ref isCustomerVATNumValid, ref numVAT);

            // The limit is chosen by the document's own IDCountry, overwriting whatever country
            // GetCustomerData returned, so the caller's failure message shows the same limit that
            // was tested.
            idCountry = this.IDCountry;
            // With no customer tax number the limit is not applied and the reverse charge always
            // counts as valid.
            if (!string.IsNullOrEmpty(numTax))
            {
                // Only lines in the document price that carry a reverse-charge type count, summed
                // excluding VAT; the limit is strict, so a sum equal to the limit fails. Example:
                // country 185 with lines of 3000 and 2000 gives 5000, which is not below 5000.
                return (from f in this.FlowCollection where f.IsIncludedInDocPrice && f.IDVATReverseChargeType != ToolSupport.InValidIDValue select f.PriceTotalExclVAT).Sum() < (idCountry == 185 ? DocPrice.VATReverseChargeExclVATLimitSK : DocPrice.VATReverseChargeExclVATLimit);
            }

            return true;
        }

        /// <summary>
        /// Validates VAT num check.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="e">The e.</param>
        /// <returns>The rule result: true if validation is ok, false if validation failed.</returns>
        private static AvalancheX.Validation.RuleResult ValidateVATNumCheck(object target, AvalancheX.Validation.RuleArgs e)
        {
            var result = new RuleResult(true);
            var idoc = target as DocBiz<T, C, B>;
            if (idoc != null
                && !idoc.SuppressValidateVATNumCheck)
            {
                if (!idoc.IsVATNumCheckValid())
                {
                    return RuleResult.Failure(Resources.DocBiz_ValidateVATNumCheck);
                }
            }

            return result;
        }

        /// <summary>
        /// Validates VAT number check.
        /// </summary>
        /// <param name="customerChanged">Value to indicate if customer was changed.</param>
        public void ValidateVATNumCheck(bool customerChanged = false)
        {
            // The flag is raised only for the length of the property-changed notification, so a
            // rule re-run by that notification sees the customer change; it is reset right after
            // so later checks treat the customer as unchanged.
            this._vatNumCheckCustomerChanged = customerChanged; // indicate customer change
            this.OnPropertyChanged(DocBiz<T, C, B>.IsVATNumCheckErrorInfoProperty);
            this._vatNumCheckCustomerChanged = false;
        }

        /// <summary>
        /// Determines whether the current doc VAT num can be checked.
        /// </summary>
        public bool CanVATNumCheck()
        {
            string numTax = string.Empty;
            bool isVOIS = false;
            int idCountry = ToolSupport.InValidIDValue;
            bool isCustomerVATNumValid = false;
            string numVAT = string.Empty;
            return this.CanVATNumCheck(ref numTax, ref isVOIS, ref idCountry, ref isCustomerVATNumValid, ref numVAT);
        }

        /// <summary>
        /// Returns the sum of the VAT values - absolutely valued.
        /// </summary>
        /// <returns>Sum including VAT of this document business entity.</returns>
        protected virtual decimal GetVATNumCheckInclVATSum()
        {
            // VAT totals are summed before the absolute value is taken, so a credit document with
            // negative VAT is compared by its size; mixed signs partly cancel out.
            return Math.Abs(this.DocVATCollection.Sum(p => { return p.VATTotal; }));
        }

        /// <summary>
        /// Determines whether the current doc VAT num can be checked.
        /// </summary>
        public bool CanVATNumCheck(ref string numTax, ref bool isVOIS, ref int idCountry, ref bool isCustomerVATNumValid, ref string numVAT)
        {
            // The check applies only when VAT is calculated and the rule is enabled; each early
            // false below means the check is not applicable and IsVATNumCheckValid passes.
            if (!this.CanValidateVATNumCheck || !this.CalcVAT)
            {
                return false;
            }

            // get data
            string numID = string.Empty;
            this.GetCustomerData(ref idCountry, ref numID, ref numTax, ref isCustomerVATNumValid, ref numVAT);
            // Without a customer registration ID there is nothing to check.
            if (string.IsNullOrEmpty(numID))
            {
                return false;
            }

            int idCountrySeller = this.IDCountry;
            // Below the limit the check is skipped. The limit depends on the seller's country,
            // taken from IDCountry rather than the customer country.
            if (this.GetVATNumCheckInclVATSum() < this.GetVATNumCheckInclVATLimit(idCountrySeller))
            {
                return false;
            }

            isVOIS = VELVITO.Library.Common.Settings.GPDMode;
            // GPD mode makes every customer country eligible; otherwise only customer countries 53
            // and 185 are.
            return isVOIS || idCountry == 53 || idCountry == 185;
        }

        /// <summary>
        /// Returns the limit of VAT number check (including VAT) based on seller country.
        /// </summary>
        /// <param name="idCountry">The customer identifier country.</param>
        /// <returns>The decimal limit to be checked.</returns>
        protected virtual decimal GetVATNumCheckInclVATLimit(int idCountry)
        {
            // Example: seller country 185 needs a VAT sum of at least 1000, any other country at
            // least 10000.
            return idCountry == 185 ? 1000 : 10000;
        }

        /// <summary>
        /// Gets the customer data.
        /// The method sets the idCustomer automatically.
        /// </summary>
        /// <param name="idCountry">Gets the ID of the country of customer party.</param>
        /// <param name="numID">Gets the registration ID of the customer legal entity.</param>
        /// <param name="numTax">Gets the VAT number of the customer party.</param>
        /// <param name="isCustomerVATNumValid">Gets a value indicating whether the specified customer VAT number is valid.</param>
        /// <param name="numVAT">Gets customer VAT number.</param>
        protected virtual void GetCustomerData(ref int idCountry, ref string numID, ref string numTax, ref bool isCustomerVATNumValid, ref string numVAT)
        {
        }

        /// <summary>
        /// Determines whether the current doc VAT num is valid.
        /// </summary>
        public bool IsVATNumCheckValid()
        {
            // get data
            string numTax = string.Empty;
            bool isVOIS = false;
            int idCountry = ToolSupport.InValidIDValue;
            bool isCustomerVATNumValid = false;
            string numVAT = string.Empty;
            if (this.CanVATNumCheck(ref numTax, ref isVOIS, ref idCountry, ref isCustomerVATNumValid, ref numVAT))
            {
                if (!isCustomerVATNumValid)
                {
                    // Reached only when the customer VAT number is not valid. With GPD mode on and
                    // a B2B partner set, this branch is skipped and the check passes.
                    if (!isVOIS || string.IsNullOrEmpty(this.IDCustomerB2BPartner))
                    {
                        // Outside GPD mode a tax number is enough to pass. In GPD mode without a
                        // B2B partner the check always fails here.
                        if (!isVOIS && !string.IsNullOrEmpty(numTax))
                        {
                            // For a closed document whose customer was just changed, the check
                            // passes only if the document was created today by the
                            // DateTimeSupport.CESTToday date.
                            if (this._vatNumCheckCustomerChanged && this.IsClosed)
                            {
                                // VATNumCheck recalculation on set Customer
                                return this.CreateTime.Date.Equals(DateTimeSupport.CESTToday);
                            }

                            return true;
                        }

                        // VATNumCheck not valid due to empty tax number
                        return false;
                    }
                }

                // VATNumCheck valid due to customer VAT number valid (SK) or IDCustomerB2BPartner is not equal null
                return true;
            }

            // VATNumCheck not applicable
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this is a web customer document.
        /// </summary>
        public virtual bool IsCustomerWeb => false;
        #endregion
    }
}
