/*
 * Holds one server environment entry; a nonzero errType makes the entry an error report instead.
 */
using System;
namespace DorteLor
{
    public class Environment
    {
        public Environment()
        {
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public int errType { get; set; }

    }

}
