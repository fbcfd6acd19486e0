using System.Reflection;
using System;

namespace AdminStudio.Utilities
{
    /********************************************
    * Help file internal comments:
    * This class contains methods to implicitly instantiate
    * COM objects and call methods on those objects.
    * This class employs late binding rather than
    * early or static binding, as if one has a reference
    * it would be a static binding.  For the execution
    * of an installer we do not want to have static
    * COM references to the individual controls, later
    * JITing would switch controls dependent upon what
    * is available to the machine it is running on.
    ********************************************/

    public class COMWrapper
    {
        private string _progId;
        private System.Type _type;
        private object _objInstance;

        /// <summary>
        /// This is the default constructor for creating
        /// a wrapper that refers to a COM instance.
        /// </summary>
        public COMWrapper(string strProgId)
        {
            _progId = strProgId;
        }

        ~COMWrapper()
        {
        }

        /// <summary>
        /// Use this method to verify that an instance can be creates and used.
        /// </summary>
        public bool IsReady() 
        {
            // A null ProgID throws here instead of returning false.
            if( _progId.Length <= 0 )
            	return false;

            // Returns null rather than throwing when the ProgID is not registered, which the next
            // check turns into false.
            _type = System.Type.GetTypeFromProgID( _progId );
            if( _type == null )
            	return false;

            // Each call creates a fresh COM instance and replaces the previous one, so state held
            // by an earlier instance is lost.
            _objInstance = System.Activator.CreateInstance( _type );
            if( _objInstance == null )
            	return false;
            
            return true;
        }

        /// <summary>
        /// Attempts to call a clasee method based upon a string name and the arguements
        /// to pass along with it.
        /// </summary>
        public Object CallMethod(string methodName, Object[] arguments) 
        {
            Object objReturn = null;

            if( _type == null )
                return false;

            if( _objInstance == null )
                return false;

            try 
            {
               objReturn = _type.InvokeMember(
                                              methodName, 
                                              BindingFlags.InvokeMethod, 
                                              null, 
                                              _objInstance, 
                                              arguments );
            }
            catch( Exception e )
            {
                // Rethrowing the captured exception resets its stack trace to this line.
                throw e;
            }

            return objReturn;
        }

        /// <summary>
        /// Variant for ref parameters: modifiers must be at least as long as arguments, and changed
        /// ref values come back through the arguments array.
        /// </summary>
        public bool CallMethod( string methodName, ref Object[] arguments, bool[] modifiers )
        {
            if( _type == null )
                return false;

            if( _objInstance == null )
                return false;

            // setup the paramter modifiers to tell the invoke method
            // which parameters are ref and which are not.
            ParameterModifier pm = new ParameterModifier( arguments.Length );
            // Marks each position whose flag is true as by-ref for the COM call.
            for( int iCntr=0; iCntr<arguments.Length; iCntr++ )
            {
                if( modifiers[iCntr] )
                    pm[iCntr] = true;
                else
                    pm[iCntr] = false;
            }

            try 
            {
                _type.InvokeMember(
                    methodName,
                    BindingFlags.InvokeMethod,
                    null,
                    _objInstance,
                    arguments,
                    new ParameterModifier[] { pm },
                    null,
                    null );
            }
            catch( Exception e )
            {
                throw e;
            }

            return true;
        }
    }
}
