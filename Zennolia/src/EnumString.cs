/*
 * Pairs a serialized string key with the enum value parsed from it and caches the result. value
 * returns default(T) until the key parses, and isValidated tries parsing again on every read while
 * it has failed.
 */
using System;
using UnityEngine;

// Wrapper where we can validate a string
[Serializable]
public class EnumString<T> where T : struct, IConvertible //T: Enum 
{
    [SerializeField] protected bool _isValidated = false;

    public string _key = string.Empty;
    [SerializeField] protected T _value = default(T);

    public virtual T value
    {
        // Reading value goes through isValidated, which triggers the parse.
        get { return isValidated ? _value : default(T); }
    }

    public virtual bool isValidated
    {
        get
        {
            if (!_isValidated)
            {
                // Once the parse succeeds it is not redone, even if _key later changes; Validate
                // forces a fresh parse.
                _isValidated = GetValidEnum(_key, out _value);
            }

            return _isValidated;
        }
        protected set { _isValidated = value; }
    }

    // Try to validate the value, pass even if validation fails
    public static bool GetValidEnum<U>(string enumKey, out U enumValue) where U : struct, IConvertible //U: Enum
    {
        enumValue = default(U);

        if (!typeof(U).IsEnum)
        {
            throw new ArgumentException(string.Format("[{0}] T must be an Enum type.", typeof(EnumString<T>)));
        }

        if (!string.IsNullOrEmpty(enumKey))
        {
            try
            {
                // Enum.Parse is case-sensitive here. It also accepts numeric strings, even ones
                // that are not defined members.
                enumValue = (U)Enum.Parse(typeof(U), enumKey);
                return true;
            }
            catch (Exception)
            {
            }
        }

        return false;
    }

    public virtual bool Validate()
    {
        // Clears the cached flag, so the following read of isValidated parses the current _key
        // again.
        isValidated = false;

        return isValidated;
    }
}
