using System;

namespace IxtaLia
{
    /// <summary>
    /// What DSNamedPipe hosts for a plain serializable object: the client reads the object back
    /// by value through ObjectBeingTransported.
    /// </summary>
    public class DSNamedPipeTransport : MarshalByRefObject
    {
        private object m_oObjectBeingTransported = null;

        public DSNamedPipeTransport(object oObjectBeingTransported)
        {
            m_oObjectBeingTransported = oObjectBeingTransported;
        }

        public object ObjectBeingTransported
        {
            get { return m_oObjectBeingTransported; }
        }

        /// <summary>
        /// Hosted for as long as the program runs, not for a remoting lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
