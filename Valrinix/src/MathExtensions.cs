/// <summary>
/// Provides mathematical helper methods for game calculations.
/// </summary>
public static class MathExtensions {

    /// <summary>
    /// Calculates the positive modulo operation for the given values.
    /// </summary>
    /// <param name="a">The dividend value.</param>
    /// <param name="modulus">The modulus divisor value.</param>
    /// <returns>The positive remainder after division.</returns>
    public static int Mod(int a, int modulus) {
        // C# % keeps the dividend's sign, so -1 % 5 gives -1; adding 5 and reducing again yields
        // 4.
        return ((a % modulus) + modulus) % modulus;
    }
}
