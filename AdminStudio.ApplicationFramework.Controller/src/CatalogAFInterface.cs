using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
    /// <summary>A request to create a catalog database, or to upgrade one, named by the connection.</summary>
    public class CatalogAFInterface : ClientAFInterface, ICatalogAFInterface
    {
        public CatalogAFInterface(RequestType requestType, IFNConnectionInfo connection, ICatalogBuilderData data)
            : base(requestType, connection)
        {
            CatalogName = data?.CatalogName ?? connection?.Database;
            IsUpgrade = data != null && data.IsUpgrade;
            IsSubscriberCatalog = data != null && data.IsSubscriberCatalog;
            ScriptPath = data?.ScriptPath;
            SoftRepData = data?.SoftRepData;
        }

        public string CatalogName { get; private set; }

        public bool IsUpgrade { get; private set; }

        public bool IsSubscriberCatalog { get; set; }

        public string ScriptPath { get; private set; }

        public SoftRepData SoftRepData { get; private set; }

        /// <summary>Makes the request's receipt, named by the catalog.</summary>
        public Receipt CreateTransaction()
        {
            return Add(NewReceipt(Connection, CatalogName, null));
        }
    }

    /// <summary>A request whose work is described by one typed object, carried on a typed receipt.</summary>
    public class GenericAFInterface<T> : ClientAFInterface, IGenericAFInterface<T>
    {
        public GenericAFInterface(RequestType requestType, IFNConnectionInfo connection, T data)
            : base(requestType, connection)
        {
            Data = data;
            Add(new GenericReceipt<T>(System.Guid.NewGuid(), data) { Connection = (FNConnectionInfo)connection });
        }

        public T Data { get; private set; }
    }
}
