/*
 * Keeps statistics about a contact for a document's business conditions: six XML table strings,
 * loaded by a stored-procedure fetch, and the decimal totals worked out from them. Fetch loads the
 * tables only for a contact that is not anonymous. FillStats or FillStatsAsync must run after that
 * to sum each table into a price total, plus a quantity total for the block and backorder tables,
 * and then to reset CreditInDocCurr to the converted credit minus the debt. CreditState and
 * PriceDebtOverdueState turn these totals into 0 for a bad state or 1 for a good one. The static
 * Get and GetAsync overloads fetch directly on the server and through DataPortal everywhere else.
 */
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System;
using System.Xml;
using XmlConvert = System.Xml.XmlConvert;
using System.Xml.Linq;
using System.Linq;
using System.Linq.Expressions;

using System.Threading.Tasks;
using VELVITO.Library.Core;
using VELVITO.Library.Doc;

namespace VELVITO.Library.Store
{
    /// <summary>
    /// Računska pravila i stanja uprodajnog dokumenta prema kupcu
    /// </summary>
    [Serializable]
    public sealed class DocBizCondCustomerStats : DocBizCond
    {
        /// <summary>
        /// Raw XML of the debt table, filled by Fetch through the stored procedure. FillStat parses
        /// it into PriceDebt. It carries Insert(false) and Update(false) metadata but, unlike the
        /// decimal totals, no Fetch(false), and Fetch names it explicitly in its mappings.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> DebtTableProperty = RegisterProperty<string>(p => ((DocBizCondCustomerStats)p).DebtTable, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Dugovanje u tabelarnom obliku
        /// </summary>
        public string DebtTable
        {
            get { return ReadProperty(DebtTableProperty); }
        }

        /// <summary>
        /// XML of the overdue debt table. FillStat sums it into PriceDebtOverdue, which also drives
        /// PriceDebtOverdueState.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> DebtOverdueTableProperty = RegisterProperty<string>(p => ((DocBizCondCustomerStats)p).DebtOverdueTable, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Dugovanje sa prekoracenim rokom u tabelarnom obliku
        /// </summary>
        public string DebtOverdueTable
        {
            get { return ReadProperty(DebtOverdueTableProperty); }
        }

        /// <summary>
        /// XML of the advance table. FillStat sums it into PriceAdvance.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AdvanceTableProperty = RegisterProperty<string>(p => ((DocBizCondCustomerStats)p).AdvanceTable, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Avansna sredstva u tabelarnom obliku
        /// </summary>
        public string AdvanceTable
        {
            get { return ReadProperty(AdvanceTableProperty); }
        }

        /// <summary>
        /// XML of the reserved advance table. FillStat sums it into PriceAdvanceBlock.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AdvanceBlockTableProperty = RegisterProperty<string>(p => ((DocBizCondCustomerStats)p).AdvanceBlockTable, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Iznos avansa u tabelarnom obliku koji je u predudzecu u nekom drugom dokumentu predvidjen za utroska za isporuke
        /// </summary>
        public string AdvanceBlockTable
        {
            get { return ReadProperty(AdvanceBlockTableProperty); }
        }

        /// <summary>
        /// XML of the blocked quantities table. This is one of two tables whose rows also need an
        /// Amount element, because FillStat sums it into both PriceBlock and AmountBlock.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AmountBlockTableProperty = RegisterProperty<string>(p => ((DocBizCondCustomerStats)p).AmountBlockTable, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Blokirane kolicine po ugovorima u tabelarnom obliku
        /// </summary>
        public string AmountBlockTable
        {
            get { return ReadProperty(AmountBlockTableProperty); }
        }

        /// <summary>
        /// XML of the backorder table. Its rows need an Amount element too, since FillStat sums it
        /// into both PriceBackorder and AmountBackorder.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AmountBackorderTableProperty = RegisterProperty<string>(p => ((DocBizCondCustomerStats)p).AmountBackorderTable, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Banositane kolicine u tabelarnom obliku
        /// </summary>
        public string AmountBackorderTable
        {
            get { return ReadProperty(AmountBackorderTableProperty); }
        }

        /// <summary>
        /// Stanje kredita (0=loše, 1=dobro)
        /// </summary>
        public override int CreditState
        {
            // Has no registered property of its own, so FillStats raises its change notification
            // by name. It is recomputed on each read from CreditInDocCurr and the parent document.
            get
            {
                // A negative remaining credit is bad whatever the document holds. For example,
                // credit 1000 with debt 1200 leaves -200 and gives 0.
                if (this.CreditInDocCurr < decimal.Zero)
                {
                    return 0;
                }

                var doc = Parent;
                // Without a parent document there is nothing to compare against, so the state
                // counts as good.
                if (doc == null) return 1;
                // A closed document adds nothing still to pay, so only a negative credit can then
                // make the state bad.
                var paymentLeftTotal = doc.IsClosed ? 0 : doc.PaymentLeftPriceTotal;
                // The state is bad only when the amount left to pay is strictly greater than the
                // remaining credit. With 6500 of credit left, 7000 still to pay gives 0, while
                // 6500 or 5000 gives 1.
                return(paymentLeftTotal > this.CreditInDocCurr? 0 : 1);
            }
        }

        /// <summary>
        /// The debt total in the document's currency. The Fetch(false) metadata keeps it out of the
        /// database mapping, and FillStat sets it from DebtTable instead. FillStats subtracts it
        /// from the converted credit.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceDebtProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).PriceDebt, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_PriceDebt, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Vrednost dugovanja
        /// </summary>
        public decimal PriceDebt
        {
            get { return ReadProperty(PriceDebtProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceDebtOverdueProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).PriceDebtOverdue, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_PriceDebtOverdue, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Vrednost dugovanja sa prekoracenim rokom
        /// </summary>
        public decimal PriceDebtOverdue
        {
            get { return ReadProperty(PriceDebtOverdueProperty); }
        }

        /// <summary>
        /// Stanje prekoracenja (0=loše stanje, 1=dobro stanje)
        /// </summary>
        public int PriceDebtOverdueState
        {
            // Any overdue total above zero is bad. Zero or a negative value gives 1, so 0.01
            // overdue gives 0.
            get { return (ReadProperty(PriceDebtOverdueProperty) > 0 ? 0 : 1); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceAdvanceProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).PriceAdvance, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_PriceAdvance, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Vrednost avansnih sredstava
        /// </summary>
        public decimal PriceAdvance
        {
            get { return ReadProperty(PriceAdvanceProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceAdvanceBlockProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).PriceAdvanceBlock, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_PriceAdvanceBlock, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Vrednost avansa koji je u predudzecu u nekom drugom dokumentu predvidjen za utroska za isporuke
        /// </summary>
        public decimal PriceAdvanceBlock
        {
            get { return ReadProperty(PriceAdvanceBlockProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> AmountBlockProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).AmountBlock, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_AmountBlock, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Vrednost blokiranih kolicina po ugovorima
        /// </summary>
        public decimal AmountBlock
        {
            get { return ReadProperty(AmountBlockProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceBlockProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).PriceBlock, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_PriceBlock, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Vrednost blokiranih predracuna
        /// </summary>
        public decimal PriceBlock
        {
            get { return ReadProperty(PriceBlockProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> AmountBackorderProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).AmountBackorder, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_AmountBackorder, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Vrednost banositanih
        /// </summary>
        public decimal AmountBackorder
        {
            get { return ReadProperty(AmountBackorderProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> PriceBackorderProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).PriceBackorder, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_PriceBackorder, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Vrednost banositanih
        /// </summary>
        public decimal PriceBackorder
        {
            get { return ReadProperty(PriceBackorderProperty); }
        }

        /// <summary>
        /// This holds Credit minus debt in the document's currency, or -1/Credit as a fallback.
        /// Read it through the getter, not directly.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> CreditInDocCurrProperty = RegisterProperty<decimal>(p => ((DocBizCondCustomerStats)p).CreditInDocCurr, BRATEREX.Library.Properties.Resources.DocBizCondCustomerStats_CreditInDocCurr, metadataParams: new AvalancheX.Business.FieldManager.IPropertyMetadata[]
        {
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true)
        });
        /// <summary>
        /// Kredit u valuti dokumenta
        /// </summary>
        public decimal CreditInDocCurr
        {
            // -1 is read as "not set" both here and for Credit, so the getter falls back in steps.
            // A stored 6500 returns 6500. A stored -1 with Credit 5000 returns 5000. Both at -1
            // return 0. Any stored value of exactly -1 takes the fallback path.
            get
            {
                if (this.ReadProperty(CreditInDocCurrProperty) == -1)
                    if (ReadProperty(DocBizCond.CreditProperty) == -1)
                        return 0;
                    else
                        return ReadProperty(DocBizCond.CreditProperty);
                else
                    return ReadProperty(CreditInDocCurrProperty);
            }
        }

        /// <summary>
        /// Adds no rules of its own. Only the base class rules apply, and Fetch runs them at its
        /// end through ValidationRules.CheckRules.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
        }
        

        #region "Factory functions"
        /// <summary>
        /// Kreiranje instance
        /// </summary>
        /// <param name="idDoc">ID dokumenta</param>
        /// <param name="idCurrency">ID valute</param>
        /// <param name="idPaymentType">ID nacina placanja</param>
        /// <param name="oneTimeDelivery">Jednokratna isporuka</param>
        /// <param name="credit">Kredit</param>
        /// <param name="idPayType">ID vrste placanja</param>
        /// <param name="idCountry">ID drzave</param>
        /// <returns>Novu instancu</returns>
        public static DocBizCondCustomerStats Get(int idDoc, int idCurrency, int idPaymentType, bool oneTimeDelivery, decimal credit, int idPayType, int idCountry)
        {
            // Builds an instance straight from the given condition values through the base
            // constructor. No fetch runs, so the tables and totals keep their defaults until
            // something loads them.
            return new DocBizCondCustomerStats(idDoc, idCurrency, idPaymentType, oneTimeDelivery, credit, idPayType, idCountry);
        }

        /// <summary>
        /// Kreiranje instance
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="idDoc">ID dokumenta</param>
        /// <param name="idContact">ID partnera</param>
        /// <param name="idOwner">ID vlasnika</param>
        /// <param name="idDocPredecessor">ID predhodnog dokumenta</param>
        public static void Get(EventHandler<DataPortalResult<DocBizCondCustomerStats>> callback, int idDoc, int idContact, int idOwner, int idDocPredecessor = int.MinValue)
        {
            // Always goes through DataPortal.BeginFetch and hands the result to the callback.
            // Unlike the private Get, it does not check the execution location and does not apply
            // MarkAsNew.
            DataPortal.BeginFetch<DocBizCondCustomerStats>(new Criteria(idDoc, idContact, idOwner, idDocPredecessor), callback);
        }

        /// <summary>
        /// Kreiranje instance
        /// </summary>
        /// <param name="idDoc">ID dokumenta</param>
        /// <param name="idContact">ID partnera</param>
        /// <param name="idOwner">ID vlasnika</param>
        /// <param name="idDocPredecessor">ID predhodnog dokumenta</param>
        /// <returns>Novu instancu</returns>
        public static DocBizCondCustomerStats Get(int idDoc, int idContact, int idOwner, int idDocPredecessor = int.MinValue)
        {
            // idDocPredecessor is int.MinValue when the caller leaves it out. It is passed into
            // the Criteria unchanged.
            return Get(new Criteria(idDoc, idContact, idOwner, idDocPredecessor));
        }

        /// <summary>
        /// Kreiranje instance
        /// </summary>
        /// <param name="idDoc">ID dokumenta</param>
        /// <param name="idContact">ID partnera</param>
        /// <param name="idOwner">ID vlasnika</param>
        /// <param name="idDocPredecessor">ID predhodnog dokumenta</param>
        /// <returns>Novu instancu</returns>
        public static async Task<DocBizCondCustomerStats> GetAsync(int idDoc, int idContact, int idOwner, int idDocPredecessor = int.MinValue)
        {
            // Awaits the private Criteria overload, which picks a direct fetch or a portal fetch
            // the same way as the synchronous Get.
            return await GetAsync(new Criteria(idDoc, idContact, idOwner, idDocPredecessor));
        }

        /// <summary>
        /// On the server the private constructor and Fetch are called in-process, avoiding a
        /// DataPortal round trip. Anywhere else DataPortal.FetchAsync runs the fetch.
        /// </summary>
        private async static Task<DocBizCondCustomerStats> GetAsync(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var item = new DocBizCondCustomerStats();
                item.Fetch(criteria);
                // The item's MarkAsNew flag decides whether the returned instance is marked as new
                // before the caller gets it.
                if (item.MarkAsNew) item.MarkNew();
                return item;
            }
            else
            {
                var item = await DataPortal.FetchAsync<DocBizCondCustomerStats>(criteria);
                // The same MarkAsNew check is applied to the instance that comes back through the
                // portal.
                if (item.MarkAsNew) item.MarkNew();
                return item;
            }
        }

        /// <summary>
        /// The synchronous twin of GetAsync: direct Fetch on the server, otherwise
        /// DataPortal.Fetch, with the MarkAsNew check on both paths.
        /// </summary>
        private static DocBizCondCustomerStats Get(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
            {
                var item = new DocBizCondCustomerStats();
                item.Fetch(criteria);
                if (item.MarkAsNew) item.MarkNew();
                return item;
            }
            else
            {
                var item = DataPortal.Fetch<DocBizCondCustomerStats>(criteria);
                if (item.MarkAsNew) item.MarkNew();
                return item;
            }
        }

        /// <summary>
        /// Used by the server path of Get and GetAsync, and available to the data portal for
        /// creating an empty instance before Fetch fills it.
        /// </summary>
        private DocBizCondCustomerStats()
        {
        }
        /// <summary>
        /// Used only by the public seven-argument Get. It passes every condition value to the
        /// DocBizCond constructor.
        /// </summary>
        private DocBizCondCustomerStats(int idDoc, int idCurrency, int idPaymentType, bool oneTimeDelivery, decimal credit, int idPayType, int idCountry) : base(idDoc, idCurrency, idPaymentType, oneTimeDelivery, credit, idPayType, idCountry)
        {
        }

        /// <summary>
        /// Lets the [Serializable] class be rebuilt from serialized data. All state is restored by
        /// the base constructor.
        /// </summary>
        private DocBizCondCustomerStats(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        #endregion

        public override void FillStats()
        {
            // For the anonymous partner Fetch loads no tables, so nothing is filled and all stats
            // keep their current values.
            if (_idContact != CoreModule.PartnerIDAnonymous)
            {
                // Seeds the remaining credit with the raw Credit first. If Credit is -1 the getter
                // then returns 0. If the later conversion branch is skipped, this raw value is
                // what CreditInDocCurr shows.
                LoadProperty(CreditInDocCurrProperty, ReadProperty(DocBizCond.CreditProperty));

                // Each call parses one table and writes its totals. PriceDebt has to be filled
                // here before the credit calculation below reads it.
                FillStat(DebtTableProperty, PriceDebtProperty);
                FillStat(DebtOverdueTableProperty, PriceDebtOverdueProperty);
                FillStat(AdvanceTableProperty, PriceAdvanceProperty);
                FillStat(AdvanceBlockTableProperty, PriceAdvanceBlockProperty);
                // The two quantity tables also pass an amount property, so their row Amounts are
                // summed as well as their prices.
                FillStat(AmountBlockTableProperty, PriceBlockProperty, AmountBlockProperty);
                FillStat(AmountBackorderTableProperty, PriceBackorderProperty, AmountBackorderProperty);

                // The conversion needs the parent document's IDCurrencyTax. Without a parent, or
                // when that or Credit is -1, CreditInDocCurr stays at the raw Credit.
                var doc = Parent;
                if (doc != null)
                {
                    if (doc.IDCurrencyTax != -1 && ReadProperty(DocBizCond.CreditProperty) != -1)
                    {
                        // The remaining credit is Credit, converted from IDCurrencyTax, minus
                        // PriceDebt, which FillStat already gave in the document's currency. A
                        // PriceDebt of -1 counts as no debt. For example, credit 10000 and debt
                        // 3500 leave 6500. This must run after the FillStat calls, because those
                        // set PriceDebt from the debt table.
                        LoadProperty(CreditInDocCurrProperty, CurrencyRateCalc(doc.IDCurrencyTax, ReadProperty(DocBizCond.CreditProperty)) - (ReadProperty(PriceDebtProperty) != -1 ? ReadProperty(PriceDebtProperty) : 0));
                        // CreditState is computed from CreditInDocCurr, so a notification is
                        // raised for it by name along with the stored property.
                        OnPropertyChanged(CreditInDocCurrProperty.Name);
                        OnPropertyChanged("CreditState");
                    }
                }
            }
        }

        public override async Task FillStatsAsync()
        {
            // Same steps as FillStats, except that currency conversion is awaited. Each table is
            // filled only after the previous one is finished.
            if (_idContact != CoreModule.PartnerIDAnonymous)
            {
                // Loads the raw Credit before any await. If the conversion branch does not run,
                // this is the final value, as in FillStats.
                LoadProperty(CreditInDocCurrProperty, ReadProperty(DocBizCond.CreditProperty));

                // These calls are awaited one after another, so PriceDebt is final before the
                // credit subtraction reads it.
                await FillStatAsync(DebtTableProperty, PriceDebtProperty);
                await FillStatAsync(DebtOverdueTableProperty, PriceDebtOverdueProperty);
                await FillStatAsync(AdvanceTableProperty, PriceAdvanceProperty);
                await FillStatAsync(AdvanceBlockTableProperty, PriceAdvanceBlockProperty);
                await FillStatAsync(AmountBlockTableProperty, PriceBlockProperty, AmountBlockProperty);
                await FillStatAsync(AmountBackorderTableProperty, PriceBackorderProperty, AmountBackorderProperty);

                var doc = Parent;
                if (doc != null)
                {
                    // Same guard as FillStats: a parent document must exist, and neither the tax
                    // currency nor Credit may be -1.
                    if (doc.IDCurrencyTax != -1 && ReadProperty(DocBizCond.CreditProperty) != -1)
                    {
                        // Converts Credit through CurrencyRateCalcAsync and subtracts PriceDebt,
                        // treating -1 as zero debt. For example, credit 10000 and debt 3500 give
                        // 6500.
                        LoadProperty(CreditInDocCurrProperty,
                            await CurrencyRateCalcAsync(doc.IDCurrencyTax, ReadProperty(DocBizCond.CreditProperty))
                                - (ReadProperty(PriceDebtProperty) != -1 ? ReadProperty(PriceDebtProperty) : 0));
                        OnPropertyChanged(CreditInDocCurrProperty.Name);
                        OnPropertyChanged("CreditState");
                    }
                }
            }
        }

        /// <summary>
        /// Sums one XML table into its totals. A null or empty string leaves both totals at 0, and
        /// they are still written. Every Row element needs IDCurrency and Price elements, and also
        /// Amount when amountProperty is given. A missing element throws a NullReferenceException,
        /// a bad number throws a FormatException from XmlConvert, and malformed XML throws from
        /// XDocument.Parse.
        /// </summary>
        private void FillStat(AvalancheX.Business.FieldManager.IPropertyInfo<string> tableProperty, AvalancheX.Business.FieldManager.IPropertyInfo<decimal> priceProperty, AvalancheX.Business.FieldManager.IPropertyInfo<decimal> amountProperty = null)
        {
            // The totals start at 0, so an empty table, or one with no Row elements, sets the
            // properties to zero rather than leaving older values in place.
            decimal price = 0, amountSum = 0;
            var table = ReadProperty(tableProperty);
            if (!string.IsNullOrEmpty(table))
            {
                // Descendants finds Row elements at any depth below the root, not only its direct
                // children.
                var rows = XDocument.Parse(table).Root.Descendants("Row");
                if (rows.Count() > 0)
                {
                    // Each row's Price goes through CurrencyRateCalc with that row's own
                    // IDCurrency before summing, so rows in different currencies add up to one
                    // total.
                    price = rows.Sum(p => CurrencyRateCalc(XmlConvert.ToInt32(p.Element("IDCurrency").Value), XmlConvert.ToDecimal(p.Element("Price").Value)));
                    if (amountProperty != null)
                    {
                        // Amounts are summed raw, with no currency conversion. For example, rows
                        // with Amount 2 and 3 give 5.
                        amountSum = rows.Sum(p => XmlConvert.ToDecimal(p.Element("Amount").Value));
                    }
                }
            }
            // The amount total is written only for the tables that asked for it. The other tables
            // never touch an amount property.
            SetProperty(priceProperty, price);
            if (amountProperty != null)
            {
                SetProperty(amountProperty, amountSum);
            }
        }

        /// <summary>
        /// Async twin of FillStat with the same element rules and the same zero defaults. The
        /// conversion calls are awaited one row at a time.
        /// </summary>
        private async Task FillStatAsync(AvalancheX.Business.FieldManager.IPropertyInfo<string> tableProperty, AvalancheX.Business.FieldManager.IPropertyInfo<decimal> priceProperty, AvalancheX.Business.FieldManager.IPropertyInfo<decimal> amountProperty = null)
        {
            decimal price = 0, amountSum = 0;
            var table = ReadProperty(tableProperty);
            if (!string.IsNullOrEmpty(table))
            {
                var rows = XDocument.Parse(table).Root.Descendants("Row");
                // A plain loop replaces the LINQ Sum so that each CurrencyRateCalcAsync call can
                // be awaited.
                foreach (var row in rows)
                {
                    // Adds the converted Price of each row to the running total, using that row's
                    // IDCurrency.
                    price += await CurrencyRateCalcAsync(XmlConvert.ToInt32(row.Element("IDCurrency").Value), XmlConvert.ToDecimal(row.Element("Price").Value));
                    if (amountProperty != null)
                    {
                        amountSum += XmlConvert.ToDecimal(row.Element("Amount").Value);
                    }
                }
            }
            SetProperty(priceProperty, price);
            if (amountProperty != null)
            {
                SetProperty(amountProperty, amountSum);
            }
        }

        /// <summary>
        /// Loads the base business conditions first, then the contact statistics, then runs the
        /// rules and sets the new or old state.
        /// </summary>
        protected override void Fetch(Criteria criteria)
        {
            base.Fetch(criteria);
            // Stored for FillStats and FillStatsAsync, which check the same anonymous partner
            // condition again later.
            _idContact = criteria.IDContact;
            if (_idContact != CoreModule.PartnerIDAnonymous)
            {
                // Parameters for the statistics procedure: IDContact and IDOwner from the
                // criteria.
                DataMap map = new DataMap();
                map.Add("IDContact", criteria.IDContact);
                map.Add("IDOwner", criteria.IDOwner);
                // Only the six table strings are mapped for this fetch. The decimal totals are
                // derived afterwards from these tables by FillStats, so FillStats must be called
                // after Fetch.
                var mappings = DataMapper.GetMappings<AvalancheX.Business.FieldManager.PropertyMetadata.Fetch>(
                    DebtTableProperty,
                    DebtOverdueTableProperty,
                    AdvanceTableProperty,
                    AdvanceBlockTableProperty,
                    AmountBlockTableProperty,
                    AmountBackorderTableProperty);
                // Runs pDocBizCondCustomer_Stats_S with the mapped table properties and the
                // parameter map.
                base.Fetch("pDocBizCondCustomer_Stats_S", mappings, map);
            }
            // Rules are checked for anonymous contacts too. MarkAsNew then decides whether the
            // object is marked new or old.
            this.ValidationRules.CheckRules();
            if (MarkAsNew)
                MarkNew();
            else
                MarkOld();
        }
    }
}
