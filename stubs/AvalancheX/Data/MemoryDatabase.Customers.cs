// Stand-in for the project's stored procedures of web-shop customers that open and close sign-in tokens, change a
// password by token, read a signed-in customer's identity and find a customer by national ID (not available): part of
// the in-memory database (MemoryDatabase.cs), written from their callers in src/Common (ProjectCustomerTokenOpen,
// ProjectCustomerTokenClose, ProjectCustomerAuthenticationChangeByToken, ProjectCustomerIdentityFetcher,
// ProjectCustomerByEmailSelect, ProjectCustomerByLoginSelect, ProjectCustomerByNumIDSelect).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>Open tokens: one row (IDProject, IDCustomer, Token, ExpirationTime or null for none) per token.</summary>
        private const string TokenTable = "ProjectCustomerToken";

        /// <summary>
        /// pProjectCustomerToken_Open stores the given token, or a new random one, and writes it back;
        /// pProjectCustomer_Authentication_ChangeByToken sets the new hash, salt and algorithm on the logins of the customer
        /// whose open token it is, closes the token and answers the customer's ID and e-mail (nothing for no open token);
        /// the customer lookups by e-mail, login and national ID (number of the contact, country of its postal address)
        /// answer int.MinValue when no customer of the project matches.
        /// </summary>
        private bool TryCustomerBody(string procedure, DataMap map)
        {
            if (Names.Equals(procedure, "pProjectCustomerToken_Open"))
            {
                string token = Value(map, "Token") as string;
                if (string.IsNullOrEmpty(token)) token = Guid.NewGuid().ToString("N");
                object expiration = Value(map, "ExpirationTime");
                Table(TokenTable).RemoveAll(r => Same(Cell(r, "IDProject"), Value(map, "IDProject")) && Same(Cell(r, "Token"), token));
                Table(TokenTable).Add(new Dictionary<string, object>(Names)
                {
                    ["IDProject"] = Value(map, "IDProject"), ["IDCustomer"] = Value(map, "IDCustomer"), ["Token"] = token,
                    ["ExpirationTime"] = IsEmpty(expiration) ? null : expiration
                });
                map["Token"] = token;
                return true;
            }
            if (Names.Equals(procedure, "pProjectCustomer_Authentication_ChangeByToken"))
            {
                Dictionary<string, object> token = CloseToken(map);
                if (token != null)
                {
                    foreach (Dictionary<string, object> login in RowsOf("ProjectCustomerAuthentication").Where(r => Same(Cell(r, "IDProject"), Cell(token, "IDProject")) && Same(Cell(r, "IDCustomer"), Cell(token, "IDCustomer"))))
                    {
                        login["Password"] = Value(map, "PasswordNew");
                        login["Salt"] = Value(map, "Salt");
                        login["IDHashAlgo"] = Value(map, "IDHashAlgo");
                    }
                }
                WriteBack(map, token == null ? null : Customer(token), true);
                return true;
            }
            if (Names.Equals(procedure, "pProjectCustomerByNumID_S"))
            {
                object idCustomer = RowsOf("ProjectCustomer").Where(r => Same(Cell(r, "IDProject"), Value(map, "IDProject"))).Select(r => Cell(r, "IDCustomer"))
                    .FirstOrDefault(id => NamedRows("Contact").Any(c => Same(Cell(c, "IDContact"), id) && Same(Cell(c, "NumID"), Value(map, "NumID")))
                        && RowsOf("ContactAddressPost").Any(a => Same(Cell(a, "IDContact"), id) && Same(Cell(a, "IDCountry"), Value(map, "IDCountry"))));
                map["IDCustomer"] = idCustomer ?? int.MinValue;
                return true;
            }
            if (Names.Equals(procedure, "pProjectCustomerByEmail_S") || Names.Equals(procedure, "pProjectCustomerByLogin_S"))
            {
                WriteBack(map, Select(ReadTable(procedure.Substring(1, procedure.Length - 3)), map, null).FirstOrDefault(), true);
                map["IDCustomer"] = map["IDCustomer"] ?? int.MinValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// pProjectCustomerToken_Close closes the open token (of the customer, when one is given) and answers the customer's
        /// ID, e-mail and names; a token that is not open (unknown, closed or expired) raises an error, as the sign-in by
        /// token expects. pProjectCustomerIdentity_S answers, for a customer registered in the project, the project's owner
        /// and branch and the customer's name.
        /// </summary>
        private bool TryCustomerRows(string procedure, DataMap map, out List<Dictionary<string, object>> rows)
        {
            rows = null;
            if (Names.Equals(procedure, "pProjectCustomerToken_Close"))
            {
                Dictionary<string, object> token = CloseToken(map);
                if (token == null) throw new DataException("pProjectCustomerToken_Close: the token is not open.");
                rows = new List<Dictionary<string, object>> { Customer(token) };
                return true;
            }
            if (Names.Equals(procedure, "pProjectCustomerIdentity_S"))
            {
                Dictionary<string, object> project = RowsOf("ProjectX").FirstOrDefault(r => Same(Cell(r, "ID"), Value(map, "IDProject")));
                bool registered = RowsOf("ProjectCustomer").Any(r => Same(Cell(r, "IDProject"), Value(map, "IDProject")) && Same(Cell(r, "IDCustomer"), Value(map, "IDCustomer")));
                Dictionary<string, object> contact = NamedRows("Contact").FirstOrDefault(c => Same(Cell(c, "IDContact"), Value(map, "IDCustomer")));
                rows = new List<Dictionary<string, object>>();
                if (project != null && registered && contact != null)
                {
                    rows.Add(new Dictionary<string, object>(Names) { ["IDOwner"] = Cell(project, "IDOwner"), ["IDBranch"] = Cell(project, "IDBranch"), ["UserName"] = Cell(contact, "Name") });
                }
                return true;
            }
            return false;
        }

        /// <summary>Removes and returns the open, unexpired token of the project (and of the customer, when given); else null.</summary>
        private Dictionary<string, object> CloseToken(DataMap map)
        {
            object idCustomer = Value(map, "IDCustomer");
            Dictionary<string, object> token = RowsOf(TokenTable).FirstOrDefault(r => Same(Cell(r, "IDProject"), Value(map, "IDProject")) && Same(Cell(r, "Token"), Value(map, "Token"))
                && (IsEmpty(idCustomer) || Same(Cell(r, "IDCustomer"), idCustomer)) && !(Cell(r, "ExpirationTime") is DateTime expiry && expiry <= DateTime.Now));
            if (token != null) _tables[TokenTable].Remove(token);
            return token;
        }

        /// <summary>The customer of a token: its ID, its e-mail in the project and its contact's first and last name.</summary>
        private Dictionary<string, object> Customer(Dictionary<string, object> token)
        {
            object idCustomer = Cell(token, "IDCustomer");
            Dictionary<string, object> registration = RowsOf("ProjectCustomer").FirstOrDefault(r => Same(Cell(r, "IDProject"), Cell(token, "IDProject")) && Same(Cell(r, "IDCustomer"), idCustomer));
            Dictionary<string, object> contact = NamedRows("Contact").FirstOrDefault(c => Same(Cell(c, "IDContact"), idCustomer));
            return new Dictionary<string, object>(Names)
            {
                ["IDCustomer"] = idCustomer, ["Email"] = registration == null ? null : Cell(registration, "Email"),
                ["FirstName"] = contact == null ? null : Cell(contact, "FirstName"), ["LastName"] = contact == null ? null : Cell(contact, "LastName")
            };
        }
    }
}
