/*
 * Parses a host specification of the form "name" or "name:count" into a hostname and a processor
 * count, with an optional alternate hostname set separately.
 */
using System;

namespace PrilaBex
{
    public class HostNode
    {
        private string _hostname;
        private string _alt_hostname;
        private int _nproc;

        public HostNode()
        {

        }

        public HostNode(string hostname)
        {
            // A null hostname leaves the defaults in place: hostname null and nproc 0.
            if (hostname != null)
            {
                // For example, "node1:4" yields hostname "node1" and nproc 4, "node1" yields nproc
                // 1, and "a:b:c" throws.
                string[] hostParams = hostname.Split(':');
                if (hostParams.Length > 1)
                {
                    if (hostParams.Length > 2)
                        throw new Exception(String.Format("Invalid host specification '{0}'", hostname));
            
                    try
                    {
                        // A conversion failure, such as "node1:" or "node1:x", or a count below 1
                        // is caught below and rethrown with the full specification in its message.
                        nproc = Convert.ToInt32(hostParams[1]);
                        if (_nproc < 1)
                            throw new Exception("Invalid processor field in host name '" + hostname + "'");
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(String.Format("Invalid host specification '{0}', {1}", hostname, ex.Message));
                    }
                }
                else
                {
                    _nproc = 1;
                }
                _hostname = hostParams[0];
            }
        }

        /// <summary>
        /// This overload does no validation, so any count, including zero or a negative one, is
        /// stored as given.
        /// </summary>
        public HostNode(string hostname, int nproc)
        {
            _hostname = hostname;
            _nproc = nproc;
        }

        public string hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }


        public string alt_hostname
        {
            get { return _alt_hostname; }
            set { _alt_hostname = value; }
        }

        public int nproc
        {
            get { return _nproc; }
            set { _nproc = value; }
        }
    }
}
