using System.Collections.Generic;

namespace Zaltatia.IO.Port
{
    public abstract class SerialPortLister
    {
        /// <summary>
        /// Names of the ports whose name contains filter.
        /// </summary>
        public abstract List<string> SerialPortArray(string filter);
    }
}
