/*
 * Holds one flow's amount in a currency, optionally linked to a debt flow and a debt source, and
 * converts arrays of these records to and from XML. ParseFromXml reads every Flow element under
 * the root, and FormatToXml writes a FlowList root with one Flow element per item, so the output
 * of one can be read back by the other. Both use int.MinValue to mean an absent link: such links
 * are left out when written and come back as int.MinValue when their element is missing.
 */
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// tato trida zajistuje vypocet vazeb/stavu uhrad pro Flow
    /// </summary>
    [Serializable]
    public sealed class FlowDebtInfo : MobileObject
    {
        private FlowDebtInfo() { }

        /// <summary>
        /// The short form marks both debt links as absent by passing int.MinValue.
        /// </summary>
        public FlowDebtInfo(int idFlow, int idCurrency, decimal price) : this(idFlow, idCurrency, price, int.MinValue, int.MinValue) { }

        public FlowDebtInfo(int idFlow, int idCurrency, decimal price, int idFlowDebt, int idFlowDebtSource = int.MinValue)
        {
            IDFlow = idFlow;
            IDCurrency = idCurrency;
            Price = price;
            IDFlowDebt = idFlowDebt;
            IDFlowDebtSource = idFlowDebtSource;
        }

        private FlowDebtInfo(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public int IDFlow { get; internal set; }

        public int IDCurrency { get; private set; }

        public decimal Price { get; internal set; }

        public int IDFlowDebt { get; internal set; }

        public int IDFlowDebtSource { get; internal set; }

        public static FlowDebtInfo[] ParseFromXml(string xml)
        {
            // Descendants matches Flow elements at any depth under the root. A missing IDFlow,
            // IDCurrency or Price element makes Element return null, so reading its Value throws.
            // Price is parsed with the invariant culture, so "12.50" reads as 12.5 whatever the
            // thread culture is.
            return XDocument.Parse(xml).Root.Descendants("Flow").Select(flow => new FlowDebtInfo(
                idFlow: int.Parse(flow.Element("IDFlow").Value),
                idCurrency: int.Parse(flow.Element("IDCurrency").Value),
                price: decimal.Parse(flow.Element("Price").Value, CultureInfo.InvariantCulture),
                idFlowDebt: flow.Element("IDFlowDebt") == null ? int.MinValue : int.Parse(flow.Element("IDFlowDebt").Value),
                idFlowDebtSource: flow.Element("IDFlowDebtSource") == null ? int.MinValue : int.Parse(flow.Element("IDFlowDebtSource").Value)
            )).ToArray();
        }

        public static string FormatToXml(System.Collections.Generic.IEnumerable<FlowDebtInfo> list)
        {
            // XElement writes the decimal Price in invariant form, which matches the invariant
            // parse above. The null children produced for absent links are ignored by XElement, so
            // no empty IDFlowDebt or IDFlowDebtSource element is written.
            return new XDocument(
                        new XElement("FlowList", list.Select(item => new XElement("Flow",
                            new XElement("IDFlow", item.IDFlow), new XElement("IDCurrency", item.IDCurrency), new XElement("Price", item.Price),
                            item.IDFlowDebt == int.MinValue ? null : new XElement("IDFlowDebt", item.IDFlowDebt),
                            item.IDFlowDebtSource == int.MinValue ? null : new XElement("IDFlowDebtSource", item.IDFlowDebtSource))))
                    ).ToString();
        }
    }
}
