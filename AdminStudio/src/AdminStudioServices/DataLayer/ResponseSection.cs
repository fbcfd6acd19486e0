/*
 * Generic data contract for the body of a service response. It holds a fault flag, two Hashtables
 * named headers and summary, and a List<T> of results. Hashtable values and object-typed items
 * carry no declared type. The KnownType attributes therefore list the types the
 * DataContractSerializer may meet inside them, so that it can write them and read them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AdminStudio.Services.Client;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using PluginInfo;
using AdminStudio.SCCM.Model.Disconnected;
using System.Dynamic;
using AdminStudio.ApplicationFramework.Shared.Classes;

namespace AdminStudioServices.DataLayer
{
    // A type stored in headers, summary or data that is not in this list makes the serializer
    // throw at run time, so any new payload type has to be added here.
    [KnownType(typeof(List<ApplicationDeploymentInfo>))]
    [KnownType(typeof(ApplicationDeploymentInfo))]
    [KnownType(typeof(List<ASPackageTestSummaryDisconnected>))]
    [KnownType(typeof(ASPackageTestSummaryDisconnected))]
    [KnownType(typeof(List<ASGroupTestSummaryDisconnected>))]
    [KnownType(typeof(ASGroupTestSummaryDisconnected))]
    [KnownType(typeof(List<ASTestCenterResultDisconnected>))]
    [KnownType(typeof(ASTestCenterResultDisconnected))]
    [KnownType(typeof(List<ASTestCenterTreeDisconnected>))]
    [KnownType(typeof(ASTestCenterTreeDisconnected))]
    [KnownType(typeof(List<ASCMGroupsDisconnected>))]
    [KnownType(typeof(ASCMGroupsDisconnected))]

    // Menu Choice
    [KnownType(typeof(List<object>))]
    [KnownType(typeof(ExpandoObject))]
    [KnownType(typeof(List<string>))]
    [KnownType(typeof(List<ExpandoObject>))]

    // Application Framework Attributes
    [KnownType(typeof(List<Receipt>))]
    [KnownType(typeof(PackageType))]
    [KnownType(typeof(AppVPackageType))]
    [KnownType(typeof(Receipt))]
    [KnownType(typeof(ClientRequest))]
    [KnownType(typeof(List<ClientRequest>))]
    [KnownType(typeof(TransactionState))]
    [KnownType(typeof(List<TransactionMessage>))]
    [KnownType(typeof(TransactionMessage))]
    [KnownType(typeof(ProgressReport))]
    [KnownType(typeof(SupportedPlugin))]
    [KnownType(typeof(bool))]
    [KnownType(typeof(List<SupportedPlugin>))]
    [KnownType(typeof(PluginExtraSupport))]
    [KnownType(typeof(DeleteResults))]
    [KnownType(typeof(List<PluginExtraSupport>))]
    [KnownType(typeof(DeploymentCredentials))]
    [KnownType(typeof(CSSysSchemaInfoDisconnected))]
    [KnownType(typeof(string))]
    [KnownType(typeof(DeploymentData))]
    [KnownType(typeof(PackageConversionData))]
    [KnownType(typeof(DeploymentTypeConversionRequest))]
    [DataContract]
    public class ResponseSection<T>
    {
        #region Data

        // A constant with a virtual accessor, so derived sections can supply a different fault
        // key; a constant, because the serializer creates a received section without running
        // field initializers.
        protected const string FAULT_KEY = "FAULT";
        private bool _HasFault;
        // These initializers run only for sections built with new. A section made by the
        // serializer gets its fields only from the payload, so a member absent from the payload
        // leaves its field null.
        private Hashtable _Headers = new Hashtable();
        private Hashtable _MetaData = new Hashtable();
        private List<T> _Data = new List<T>();

        #endregion

        public virtual string GetFaultKey()
        {
            return FAULT_KEY;
        }

        // Returns the two types T and List<T>; for ResponseSection<int> that is int and List<int>.
        static IEnumerable<Type> ResolveKnownTypes()
        {
            return new List<Type> { typeof(T), typeof(List<T>) };
        }

        #region Properties

        // False unless a caller sets it; nothing in this class links it to the fault key.
        [DataMember]
        public bool HasFault
        {
            get
            {
                return _HasFault;
            }
            set
            {
                _HasFault = value;
            }
        }

        // Setters replace the whole table and accept null. Code reading headers or summary after
        // an assignment or after deserialization must allow for a null table.
        [DataMember]
        public Hashtable headers
        {
            get
            {
                return _Headers;
            }
            set
            {
                _Headers = value;
            }
        }

        [DataMember]
        public Hashtable summary
        {
            get
            {
                return _MetaData;
            }
            set
            {
                _MetaData = value;
            }
        }

        // Results of the call. ReturnPacket.CreatePacket starts this list empty rather than null,
        // and the setter replaces the list as a whole.
        [DataMember]
        public List<T> data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

        #endregion
    }
}
