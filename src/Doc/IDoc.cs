/*
 * Common contract for every document: identity, type, version, owner company and branch, date and
 * state. Closing, opening and deleting each come as an action together with flags that report
 * whether the action is allowed and whether it has already happened.
 */
#nullable disable
namespace VELVITO.Library.Doc
{
    using System;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using AvalancheX;

    /// <summary>
    /// Základní - objektové - rozhraní pro metody společné všem dokladům (Obchodním i Vnitřním).
    /// </summary>
    public interface IDoc
    {
        int IDDoc { get; }

        int IDDocType { get; }

        int IDState { get; set; }

        int Version { get; }

        int IDOwnerCompany { get; }

        int IDOwnerBranch { get; }

        DateTime DocDate { get; set; }

        bool HasRelatedDoc { get; }

        bool IsClosable { get; }

        bool IsClosed { get; }

        /// <summary>
        /// Close is the only asynchronous action here and takes optional extra parameters; Open and
        /// DeleteDoc are synchronous.
        /// </summary>
        Task Close(ParameterMap additionalParameters = null);

        bool IsOpenable { get; }

        bool IsOpened { get; }

        void Open();

        bool IsDocDeletable { get; }

        bool IsDocDeleted { get; }

        void DeleteDoc();

        bool IsCurrentOwnerBranch { get; }
    }
}
