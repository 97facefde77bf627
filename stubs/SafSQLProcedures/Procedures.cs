// Stand-in for the accounting product's SafSQLProcedures.dll, whose database procedures ValneRa
// finds by name and invokes with the instance "(local)\GALBEMEX". Each logs what it was asked and
// succeeds.
namespace SafSQLProcedures
{
    public class Procedures
    {
        /// <summary>Connects the product's common database and grants the user group access.</summary>
        public bool ConnectInstall(string server, string database, string userGroup)
        {
            ProductLog.Write("ConnectInstall server '{0}', database '{1}', user group '{2}'", server, database, userGroup);
            return true;
        }

        /// <summary>Repairs every database registered in the common database.</summary>
        public bool ConnectRepairAllDB(string server, string commonDatabase)
        {
            ProductLog.Write("ConnectRepairAllDB server '{0}', common database '{1}'", server, commonDatabase);
            return true;
        }

        /// <summary>Repairs one database.</summary>
        public bool ConnectRepairDB(string server, string database, bool showErrors)
        {
            ProductLog.Write("ConnectRepairDB server '{0}', database '{1}', showErrors {2}", server, database, showErrors);
            return true;
        }
    }
}
