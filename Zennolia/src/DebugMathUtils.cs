using System.Linq;

public class DebugMathUtils
{
    /// <summary>
    /// Enumerable.Average throws InvalidOperationException on an empty sequence.
    /// </summary>
    public static double Average(System.Collections.Generic.IEnumerable<double> collection)
    {
        return collection.Average();
    }

    /// <summary>
    /// The input is enumerated several times, so pass a materialised collection. Example: {4,1,3,2}
    /// sorts to 1,2,3,4; halfIndex is 2, so the result is (3+2)/2 = 2.5.
    /// </summary>
    public static double Median(System.Collections.Generic.IEnumerable<double> collection)
    {
        int numberCount = collection.Count(); // 1. Counts the items in collection
        int halfIndex = numberCount / 2; // 2. Divides collection into halves
        var sortedNumbers = collection.OrderBy(n => n); // 3. Orders the collection

        if (numberCount % 2 == 0) // If even number of samples
        {
            // Then return the average of the middle 2
            return (sortedNumbers.ElementAt(halfIndex) + sortedNumbers.ElementAt((halfIndex - 1))) / 2;
        }
        else
        {
            // Otherwise return the middle value
            return sortedNumbers.ElementAt(halfIndex);
        }
    }

    /// <summary>
    /// The sort is stable, so among equally frequent values the first one seen wins. An empty
    /// sequence makes FirstOrDefault return null, and .Key then throws.
    /// </summary>
    public static double Mode(System.Collections.Generic.IEnumerable<double> collection)
    {
        return collection
            .GroupBy(n => n) // 1. Group all numbers by value
            .OrderByDescending(g => g.Count()) // 2. Order the values by the count of the numbers for each value
            .FirstOrDefault() // 3. Take the first element and return the value
            .Key;
    }

    /// <summary>
    /// Rounds each value to a multiple of nearestValue. With 0.5, the value 1.3 becomes round(2.6)
    /// = 3, times 0.5 = 1.5.
    /// </summary>
    public static double ModeToNearest(System.Collections.Generic.IEnumerable<double> collection, double nearestValue)
    {
        var quantizedCollection = collection.Select(x => UnityEngine.Mathf.RoundToInt((float) (x / nearestValue)) * nearestValue);

        return Mode(quantizedCollection);
    }
}
