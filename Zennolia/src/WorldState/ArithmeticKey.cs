/*
 * Enumerates arithmetic operation keys; none, listed first, is the default zero value.
 */
using smell;
using LitJson;

namespace WorldState
{ 
    public enum ArithmeticKey
    {
        none,
        Add,
        Assign,
        Divide,
        Multiply,
        Subtract
    }
}
