/*
 * Pairs an authentication type's display name with its integer value. ToString returns the name,
 * so a list or combo box bound to these objects shows the name rather than the class name.
 */
using System;

namespace AdminStudio.Utilities
{
    public class AuthenticationTypes
    {
        public AuthenticationTypes(String authenticationType, int authenticationTypeValue)
        {
            AuthenticationType = authenticationType;
            AuthenticationTypeValue = authenticationTypeValue;
        }

        public String AuthenticationType
        {
            get;
            set;
        }
        public int AuthenticationTypeValue
        {
            get;
            set;
        }
        public override String ToString()
        {
            return AuthenticationType;
        }
    }
}
