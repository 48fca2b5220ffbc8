/*
 * Holds a string and an integer for one encoder codec entry.
 */
using NamespaceManaged;

namespace CLILordaZa {
    public class sEncCodec {
        public string str;
        public int nVal;
    }
}
