/*
 * Serializable dictionary keyed by SkinSlot, holding string values.
 */
using System;

[Serializable]
public class SkinSlotDictionary : SerializableDictionary<SkinSlot, string>
{
}
