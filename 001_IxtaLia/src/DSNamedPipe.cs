using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Collections;

namespace IxtaLia
{
    /// <summary>
    /// Opens a named pipe on the local machine and serializes the class to the calling thread.
    /// </summary>
    public class DSNamedPipe
    {
        //
        // member variables
        //
        private const string m_sChannelName = "DSNamedPipe";


        public DSNamedPipe() { }


        /// <summary>
        /// Starts a named pipe server.
        /// </summary>
        /// <param name="sPipeName">The name of the pipe.</param>
        /// <param name="oObjectToHost">The object to share.</param>
        public void SetPipe(string sPipeName, object oObjectToHost)
        {
            DSNamedPipeTransport oPipeObject = new DSNamedPipeTransport(oObjectToHost);

            SetPipe(sPipeName, (MarshalByRefObject)oPipeObject);
        }


        /// <summary>
        /// Starts a named pipe server.
        /// </summary>
        /// <param name="sPipeName">The name of the pipe.</param>
        /// <param name="oObjectToHost">The object to share.</param>
        public void SetPipe(string sPipeName, MarshalByRefObject oObjectToHost)
        {
            PipeChannel oChan = null;
            BinaryServerFormatterSinkProvider oSink = null;
            IDictionary oProps = null;

            try
            {
                oProps = new Hashtable();
                oProps["pipe"] = sPipeName;
                oProps["securityDescriptor"] = IntPtr.Zero;

                oSink = new BinaryServerFormatterSinkProvider();
                oSink.TypeFilterLevel = TypeFilterLevel.Low;

                // create a server channel
                oChan = new PipeChannel(oProps, null, oSink);

                // check if channel is already registered
                if (DSMisc.IsChannelRegistered(oChan.ChannelName) == false)
                    ChannelServices.RegisterChannel(oChan, true);

                // Marshal alone publishes the object (Mono refuses it for a URI already registered as a type)
                RemotingServices.Marshal(oObjectToHost, sPipeName);
            }
            catch (Exception ex)
            {
                throw new Exception("Error Trying To Connect To named pipe (" + ex.Message + ")");
            }
        }


        /// <summary>
        /// Retrieves a named pipe (starts client).
        /// </summary>
        /// <param name="sPipeName">The name of the pipe.</param>
        /// <param name="oTypeToGet">The type of object we are retieving.</param>
        /// <returns>A reference to the passed object.</returns>
        public object GetPipe(string sPipeName, Type oTypeToGet)
        {
            object oNamedPipe = null;
            DSNamedPipeTransport oPipeObject = null;
            IDictionary oProps = null;
            BinaryClientFormatterSinkProvider oSinkProvider = null;
            PipeChannel oChan = null;

            try
            {
                oSinkProvider = new BinaryClientFormatterSinkProvider();

                oProps = new Hashtable();
                oProps["pipe"] = sPipeName;
                oProps["name"] = "DSNamed Pipe GetPipe Channel (" + DSMisc.GetGUID() + ")";
                oProps["securityDescriptor"] = IntPtr.Zero;

                oChan = new PipeChannel(oProps, null, null);

                // check if channel is already registered
                if (DSMisc.IsChannelRegistered(oChan.ChannelName) == false)
                    ChannelServices.RegisterChannel(oChan, true);

                if (oTypeToGet.BaseType == typeof(MarshalByRefObject))
                {
                    oNamedPipe = Activator.GetObject(oTypeToGet, "pipe://" + sPipeName + "/" + sPipeName);
                }
                else
                {
                    oPipeObject = (DSNamedPipeTransport)Activator.GetObject(typeof(DSNamedPipeTransport), "pipe://" + sPipeName + "/" + sPipeName);

                    oNamedPipe = oPipeObject.ObjectBeingTransported;
                }
            }
            catch
            {
                oNamedPipe = null;
            }
            finally
            {
                oPipeObject = null;

                if (oChan != null)
                {
                    if (DSMisc.IsChannelRegistered(oChan.ChannelName) == true)
                        ChannelServices.UnregisterChannel(oChan);
                }
            }

            return oNamedPipe;
        }
    }
}
