using System;
using DevExpress.Data.Filtering;

using DevExpress.Xpo.DB;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    // Contains the main code for handling synchronous connection,
    // performing database tasks and executing stored procedures.

    public static class ConnectionHelper
    {
        /// <summary>
        /// Every connection, provider and data layer in this helper uses this one string, so
        /// changing the server or catalog here moves them all; integrated security means the
        /// process runs under the current Windows account.
        /// </summary>
        public const string ConnectionString = @"XpoProvider=MSSqlServer;data source=dbserver.example\SQL;integrated security=SSPI;initial catalog=AdminStudioSchema";

        /// <summary>
        /// Replaces the process-wide default data layer, so every session created afterwards uses
        /// this database.
        /// </summary>
        public static void Connect(AutoCreateOption autoCreateOption)
        {
            XpoDefault.DataLayer = XpoDefault.GetDataLayer(ConnectionString, autoCreateOption);
            // Clearing the default session forces the next use to build a new one on the new data
            // layer instead of keeping one bound to the old layer.
            XpoDefault.Session = null;
        }
        public static IDataStore GetConnectionProvider(AutoCreateOption autoCreateOption)
        {
            return XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption);
        }
        /// <summary>
        /// The caller owns the returned disposables and must dispose them when it disconnects, or
        /// the underlying connection stays open.
        /// </summary>
        public static IDataStore GetConnectionProvider(AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect)
        {
            return XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption, out objectsToDisposeOnDisconnect);
        }
        /// <summary>
        /// Unlike Connect, this leaves the XPO defaults untouched and hands the data layer back to
        /// the caller.
        /// </summary>
        public static IDataLayer GetDataLayer(AutoCreateOption autoCreateOption)
        {
            return XpoDefault.GetDataLayer(ConnectionString, autoCreateOption);
        }
    }

    /// <summary>
    /// Each stored procedure has four wrappers: raw SelectedData, typed objects, a new XPDataView,
    /// and filling an existing XPDataView. The procedure name and the order of parameters must
    /// match the database exactly, because parameters are passed by position.
    /// </summary>
    public static class SprocHelper
    {
        // Executes the assp_MobileGetDevices sproc and returns the SelectedData object with the results.
        public static SelectedData Execassp_MobileGetDevices(Session session, string Vendor, string Name)
        {
            // A null Vendor or Name still goes to the procedure as a parameter value; how it
            // filters on that is decided in the database.
            return session.ExecuteSproc("assp_MobileGetDevices", new OperandValue(Vendor), new OperandValue(Name));
        }
        // Executes the assp_MobileGetDevices sproc and returns the ASCMFeatureSet collection with the results.
        public static System.Collections.Generic.ICollection<ASCMFeatureSet> Execassp_MobileGetDevicesIntoObjects(Session session, string Vendor, string Name)
        {
            // Rows map onto ASCMFeatureSet by column name, so the procedure's result columns must
            // line up with that class's persistent members.
            return session.GetObjectsFromSproc<ASCMFeatureSet>("assp_MobileGetDevices", new OperandValue(Vendor), new OperandValue(Name));
        }
        // Executes the assp_MobileGetDevices sproc and returns the XPDataView object with the results.
        public static XPDataView Execassp_MobileGetDevicesIntoDataView(Session session, string Vendor, string Name)
        {
            SelectedData rawData = session.ExecuteSproc("assp_MobileGetDevices", new OperandValue(Vendor), new OperandValue(Name));
            return new XPDataView(session.Dictionary, session.GetClassInfo(typeof(ASCMFeatureSet)), rawData);
        }
        // Executes the assp_MobileGetDevices sproc and fills the XPDataView specified with the results; the XPDataView object is created externally.
        public static void Execassp_MobileGetDevicesIntoDataView(XPDataView dataView, Session session, string Vendor, string Name)
        {
            SelectedData rawData = session.ExecuteSproc("assp_MobileGetDevices", new OperandValue(Vendor), new OperandValue(Name));
            // Properties must be populated from the class info before LoadData, or the view has no
            // columns to load the rows into.
            dataView.PopulateProperties(session.GetClassInfo(typeof(ASCMFeatureSet)));
            dataView.LoadData(rawData);
        }

        // Executes the assp_MobileGetOperatingSystems sproc and returns the SelectedData object with the results.
        public static SelectedData Execassp_MobileGetOperatingSystems(Session session, string Vendor, string Name)
        {
            // Operating systems are read into the same ASCMFeatureSet shape as devices.
            return session.ExecuteSproc("assp_MobileGetOperatingSystems", new OperandValue(Vendor), new OperandValue(Name));
        }
        // Executes the assp_MobileGetOperatingSystems sproc and returns the ASCMFeatureSet collection with the results.
        public static System.Collections.Generic.ICollection<ASCMFeatureSet> Execassp_MobileGetOperatingSystemsIntoObjects(Session session, string Vendor, string Name)
        {
            return session.GetObjectsFromSproc<ASCMFeatureSet>("assp_MobileGetOperatingSystems", new OperandValue(Vendor), new OperandValue(Name));
        }
        // Executes the assp_MobileGetOperatingSystems sproc and returns the XPDataView object with the results.
        public static XPDataView Execassp_MobileGetOperatingSystemsIntoDataView(Session session, string Vendor, string Name)
        {
            SelectedData rawData = session.ExecuteSproc("assp_MobileGetOperatingSystems", new OperandValue(Vendor), new OperandValue(Name));
            return new XPDataView(session.Dictionary, session.GetClassInfo(typeof(ASCMFeatureSet)), rawData);
        }
        // Executes the assp_MobileGetOperatingSystems sproc and fills the XPDataView specified with the results; the XPDataView object is created externally.
        public static void Execassp_MobileGetOperatingSystemsIntoDataView(XPDataView dataView, Session session, string Vendor, string Name)
        {
            SelectedData rawData = session.ExecuteSproc("assp_MobileGetOperatingSystems", new OperandValue(Vendor), new OperandValue(Name));
            dataView.PopulateProperties(session.GetClassInfo(typeof(ASCMFeatureSet)));
            dataView.LoadData(rawData);
        }

        // Executes the assp_MobileGetEnterprisePolicies sproc and returns the SelectedData object with the results.
        public static SelectedData Execassp_MobileGetEnterprisePolicies(Session session, string Vendor, string Name)
        {
            // Enterprise policies are read into the same ASCMFeatureSet shape as devices and
            // operating systems.
            return session.ExecuteSproc("assp_MobileGetEnterprisePolicies", new OperandValue(Vendor), new OperandValue(Name));
        }
        // Executes the assp_MobileGetEnterprisePolicies sproc and returns the ASCMFeatureSet collection with the results.
        public static System.Collections.Generic.ICollection<ASCMFeatureSet> Execassp_MobileGetEnterprisePoliciesIntoObjects(Session session, string Vendor, string Name)
        {
            return session.GetObjectsFromSproc<ASCMFeatureSet>("assp_MobileGetEnterprisePolicies", new OperandValue(Vendor), new OperandValue(Name));
        }
        // Executes the assp_MobileGetEnterprisePolicies sproc and returns the XPDataView object with the results.
        public static XPDataView Execassp_MobileGetEnterprisePoliciesIntoDataView(Session session, string Vendor, string Name)
        {
            SelectedData rawData = session.ExecuteSproc("assp_MobileGetEnterprisePolicies", new OperandValue(Vendor), new OperandValue(Name));
            return new XPDataView(session.Dictionary, session.GetClassInfo(typeof(ASCMFeatureSet)), rawData);
        }
        // Executes the assp_MobileGetEnterprisePolicies sproc and fills the XPDataView specified with the results; the XPDataView object is created externally.
        public static void Execassp_MobileGetEnterprisePoliciesIntoDataView(XPDataView dataView, Session session, string Vendor, string Name)
        {
            SelectedData rawData = session.ExecuteSproc("assp_MobileGetEnterprisePolicies", new OperandValue(Vendor), new OperandValue(Name));
            dataView.PopulateProperties(session.GetClassInfo(typeof(ASCMFeatureSet)));
            dataView.LoadData(rawData);
        }

        // Executes the assp_MobileGetFeaturesForDevice sproc and returns the SelectedData object with the results.
        public static SelectedData Execassp_MobileGetFeaturesForDevice(Session session, int DeviceID)
        {
            // Only this procedure takes a single integer key, and it returns ASCMFeature rows
            // rather than feature sets.
            return session.ExecuteSproc("assp_MobileGetFeaturesForDevice", new OperandValue(DeviceID));
        }
        // Executes the assp_MobileGetFeaturesForDevice sproc and returns the ASCMFeature collection with the results.
        public static System.Collections.Generic.ICollection<ASCMFeature> Execassp_MobileGetFeaturesForDeviceIntoObjects(Session session, int DeviceID)
        {
            return session.GetObjectsFromSproc<ASCMFeature>("assp_MobileGetFeaturesForDevice", new OperandValue(DeviceID));
        }
        // Executes the assp_MobileGetFeaturesForDevice sproc and returns the XPDataView object with the results.
        public static XPDataView Execassp_MobileGetFeaturesForDeviceIntoDataView(Session session, int DeviceID)
        {
            SelectedData rawData = session.ExecuteSproc("assp_MobileGetFeaturesForDevice", new OperandValue(DeviceID));
            return new XPDataView(session.Dictionary, session.GetClassInfo(typeof(ASCMFeature)), rawData);
        }
        // Executes the assp_MobileGetFeaturesForDevice sproc and fills the XPDataView specified with the results; the XPDataView object is created externally.
        public static void Execassp_MobileGetFeaturesForDeviceIntoDataView(XPDataView dataView, Session session, int DeviceID)
        {
            SelectedData rawData = session.ExecuteSproc("assp_MobileGetFeaturesForDevice", new OperandValue(DeviceID));
            dataView.PopulateProperties(session.GetClassInfo(typeof(ASCMFeature)));
            dataView.LoadData(rawData);
        }
    }
}
