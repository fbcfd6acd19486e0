/*
 * Data contract sent as a service fault. Its serialized members are the exception's message, stack
 * trace and origin as strings, which are set through properties after construction.
 */
using System.Runtime.Serialization;

namespace AdminStudioServices
{
    [DataContract]
    public class BaseAdminStudioFault
    {
        #region Data

        /// <summary>
        /// Set only by the constructor. It has no accessor and no DataMember mark, so it is not
        /// among the serialized members.
        /// </summary>
        private string _userFriendlyMessage;

        private string _exceptionMessage;

        private string _exceptionStacktrace;

        private string _exceptionOrigin;

        #endregion

        #region Constructor

        public BaseAdminStudioFault(string UserFriendlyMessage)
        {
            _userFriendlyMessage = UserFriendlyMessage;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each property passes straight through to its field with no checks, so null or empty
        /// values are stored and returned as given.
        /// </summary>
        [DataMember]
        public string ExceptionMessage
        {
            get
            {
                return _exceptionMessage;
            }
            set
            {
                _exceptionMessage = value;
            }
        }

        [DataMember]
        public string ExceptionStacktrace
        {
            get
            {
                return _exceptionStacktrace;
            }
            set
            {
                _exceptionStacktrace = value;
            }
        }
        [DataMember]
        public string ExceptionOrigin
        {
            get
            {
                return _exceptionOrigin;
            }
            set
            {
                _exceptionOrigin = value;
            }
        }

        #endregion
    }
}
