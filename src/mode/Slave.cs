/*
 * Data classes: a root record holding a type, a status and a list of Slave entries.
 */
using System.Collections.Generic;

namespace CALVATO.mode
{
    class JsonRoot
    {
        public int type;
        public List<Slave> slaveList;
        /// <summary>
        /// Starts at 1 unless assigned.
        /// </summary>
        public int status = 1;
    }

    class Slave
    {
        public string sn;
        public string ip;
        public int status;
    }
}
