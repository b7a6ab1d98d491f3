using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>Web-shop projects and their customer sign-in settings (jobs C-11 to C-14).</summary>
        static partial void FillCustomers(MemoryDatabase db)
        {
            // Projects (web shops) of the owner's branch, which a signed-in customer's identity names: 1 stores salted SHA-256
            // hashes (HashAlgoX 40), 2 leaves its default algorithm unset (the code then takes 40 as well), 3 keeps passwords
            // as given (PasswordHash off).
            Row(db, "Dial", ("Code", "ProjectX"), ("BOType", "VELVITO.Library.Common.ProjectDial"));
            Row(db, "ProjectX", ("ID", 1), ("Code", "VELVITO"), ("Name", "VELVITO web shop"), ("IDHashAlgo", 40), ("PasswordHash", true), ("IsActive", true),
                ("IDOwner", IDOwner), ("IDBranch", IDBranch), ("IDClient", 1), ("ClientIDCountry", 53), ("EMailServerID", 1),
                ("WebShopPasswordResetURL", "https://shop.example.com/reset/"), ("WebShopPasswordSetupURL", "https://shop.example.com/setup/"));
            Row(db, "ProjectX", ("ID", 2), ("Code", "PNEU"), ("Name", "Tyre shop"), ("IDHashAlgo", null), ("PasswordHash", true), ("IsActive", true),
                ("IDOwner", IDOwner), ("IDBranch", IDBranch), ("IDClient", 1), ("ClientIDCountry", 53), ("EMailServerID", null));
            Row(db, "ProjectX", ("ID", 3), ("Code", "B2BPORTAL"), ("Name", "Partner portal"), ("IDHashAlgo", 10), ("PasswordHash", false), ("IsActive", true),
                ("IDOwner", IDOwner), ("IDBranch", IDBranch), ("IDClient", 1), ("ClientIDCountry", 185), ("EMailServerID", null));

            // Which project may call which web controller and method (tree: root, controller, method).
            Row(db, "ProjectUserToolX", ("ID", 1), ("Code", "Root"), ("Name", "Root"), ("IDParent", null), ("IDToolType", 1), ("IDProjectList", "1,2,3"));
            Row(db, "ProjectUserToolX", ("ID", 2), ("Code", "Customer"), ("Name", "Customer"), ("IDParent", 1), ("IDToolType", 2), ("IDProjectList", "1,2"));
            Row(db, "ProjectUserToolX", ("ID", 3), ("Code", "ChangePassword"), ("Name", "Change password"), ("IDParent", 2), ("IDToolType", 3), ("IDProjectList", "1"));
        }
    }
}
