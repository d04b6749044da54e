using System;

public class RNG
{
    protected Random random;

    public RNG()
    {
        // The int cast keeps the low 32 bits of the tick count, so the seed may be negative, which
        // System.Random accepts.
        seed = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks;
    }

    public RNG(int seed)
    {
        this.seed = seed;
    }

    public int seed
    {
        // Setting a seed replaces the generator and restarts the sequence. There is no getter.
        set
        {
            random = new Random(value);
        }
    }

    // Valid range is [0 , 1)
    public float value
    {
        get
        {
            return (float)random.NextDouble();
        }
    }

    // Returns a random int within the range, min is inclusive and max is exclusive
    public int Range(int min, int max)
    {
        // Throws if min > max; min == max returns min.
        return random.Next(min, max);
    }

    // Returns a random float within the range, min is inclusive and max is exclusive
    public float Range(float min, float max)
    {
        // Scale a random value in [0, 1) between min and max
        return (min + (((float)random.NextDouble()) * (max - min)));
    }

    // Wrappers for the c# Random class

    //Returns a random integer between 0 and Int32.MaxValue.
    public int Next()
    {
        return random.Next();
    }

    //Returns a random integer between 0 and the specified integer value.
    public int Next(int maxValue)
    {
        return random.Next(maxValue);
    }

    //Returns a random integer between the specified integers.
    public int Next(int minValue, int maxValue)
    {
        return random.Next(minValue, maxValue);
    }
}
