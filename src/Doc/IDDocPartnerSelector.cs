/*
 * Gives a document partner selector what it reads from its document: country, closed state and
 * creation time, plus a way to ask for a save.
 */
#nullable disable
namespace VELVITO.Library.Doc
{
    using System;
    using AvalancheX;

    public interface IDDocPartnerSelector
    {
        int IDCountry { get; }
        void RaiseSaveRequired();
        bool IsClosed { get; }
        DateTime CreateTime { get; }
    }
}
