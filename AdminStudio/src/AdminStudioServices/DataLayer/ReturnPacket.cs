/*
 * Outer data contract of a service reply, which wraps one ResponseSection<T> under the member name
 * response. CreatePacket is the factory. It logs that an empty packet is being made and returns a
 * packet whose section has HasFault false, empty tables and an empty data list.
 */
using System;
using System.Runtime.Serialization;
using AdminStudio.Utilities;
using AdminStudio.Logger;
using PluginInfo;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.Services.Client;
using AdminStudio.ApplicationFramework.SharedObjects;
using System.Dynamic;

namespace AdminStudioServices.DataLayer
{
    [DataContract]
    public class ReturnPacket<T>
    {
        #region Data

        private ResponseSection<T> _Response = new ResponseSection<T>();

        #endregion               

        #region Static Class Methods

        /// <summary>
        /// The section assigned here replaces the one the field initializer already created, so the
        /// returned packet holds a fresh, empty section.
        /// </summary>
        public static ReturnPacket<T> CreatePacket()
        {
            Logging.logger.InfoFormat(String.Format("{0} => ReturnPacket::Creating Empty ReturnPacket.", DateTime.Now));
            ReturnPacket<T> cReturnPacket = new ReturnPacket<T>();

            cReturnPacket.response = new ResponseSection<T>();            

            return cReturnPacket;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A packet built by the serializer skips the field initializer, so response is null when
        /// the payload omits it.
        /// </summary>
        [DataMember]
        public ResponseSection<T> response
        {
            get
            { 
                return _Response;
            }
            set
            { 
                _Response = value;
            }
        }

        #endregion               

    }//EOF CLASS
}
