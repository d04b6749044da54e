/*
 * Enumerates comparison keys; none, listed first, is the default zero value.
 */
using smell;
using LitJson;

namespace WorldState
{ 
    public enum ComparatorKey
    {
        none,
        EQ,
        GT,
        GTE,
        LT,
        LTE,
        NEQ
    }
}
