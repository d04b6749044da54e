/*
 * Binds EnumString to WorldState.WhoKey so a speaker field can be serialized.
 */
using System;

[Serializable]
public class WhoKeyEnumString : EnumString<WorldState.WhoKey>
{
}
