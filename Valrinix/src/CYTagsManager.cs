/*
 * Registers named tags from a text asset and stores each game object's tags as a bit array, so
 * that tag tests become bitwise checks. Setup clears earlier state and sorts the asset's lines
 * into simple tags, complex tags, object lists, factions and layer masks. It sizes every bit array
 * from the simple tag count, then registers simple tags before complex ones so that complex tags
 * can resolve their parts. SetTag and SetTags OR bits into an object's array and add the object to
 * every object list whose tag it now matches, while CheckTag and FindByTag read that shared state.
 * Setup must run before any tag is set, because the arrays are sized by the word count it
 * computes.
 */
using System.Collections.Generic;
using UnityEngine;

public class CYTagsManager
{
	/// <summary>
	/// Number of 32-bit words in every tag mask and object bit array; Setup sets it to
	/// simpleTags.Count / 32 + 1, so 40 simple tags give 2 words.
	/// </summary>
	private static byte _numWords = 0;
	/// <summary>
	/// Bit position handed to the next simple tag; AddSimpleTag splits it into a word index (offset
	/// / 32) and a bit within that word (offset % 32), so offset 35 becomes word 1 with mask 1u
	/// &lt;&lt; 3.
	/// </summary>
	private static byte _nextOffset = 0;
	
	private const byte _WordLength = 32;	

	public enum TypeEnum : byte { simple, any, all }
	
	/// <summary>
	/// One registered tag. A simple tag owns a single bit held in Mask[0], which applies to word
	/// Index; a complex tag holds a mask across all words, and Type says whether any or all of its
	/// bits must be present.
	/// </summary>
	class TagRecord
	{
		public readonly TypeEnum Type;
		public readonly byte Index;
		public readonly uint[] Mask;

		public uint SimpleMask { get { return Mask[0]; } }
		
		// constructor for simple tag

		public TagRecord(byte index, uint mask)
		{
			// Type is not assigned here, so it keeps the enum's default value, simple.
			Index = index;
			Mask = new uint[1];
			Mask[0] = mask;
		}
		
		// constructor for complex tag

		public TagRecord(uint[] mask, TypeEnum type)
		{
			// Index stays zero for complex records; their checks walk every word instead.
			Type = type;
			Mask = mask;
		}
	}

	private static Dictionary<string, TagRecord> TagRecords = new Dictionary<string, TagRecord>();  // lookup tagrecord from tag string

	private static Dictionary<GameObject, uint[]> TagBits = new Dictionary<GameObject, uint[]>();	// lookup tagbits from gameobject

	/// <summary>
	/// Object lists keyed by tag name; a list exists only for tags named on a list line in Setup,
	/// and SetTag, SetTags and AddObjectToList fill it.
	/// </summary>
	private static Dictionary<string, List<GameObject>> ObjectLists = new Dictionary<string, List<GameObject>>();

	public static LayerMask LOSSimpleMask;
	public static LayerMask LOSDetailMask;
	public static LayerMask LOSAttackMask;
	public static LayerMask ForcePathingMask;
	public static LayerMask AvailableSpaceMask;
	public static LayerMask AvailableSimpleMask;
	public static LayerMask MovingCollisionMask;
	public static LayerMask FixedCollisionMask;
	public static LayerMask EnemiesMask;
	public static LayerMask ShootAsteroidsMask;
	public static LayerMask AvoidanceMask;
	public static LayerMask MovingThreatsMask;

 	private static int _playerFaction = 0;
	public static int PlayerFaction { get { return _playerFaction; } }
	private static int _nextFaction = 0;
	/// <summary>
	/// Each read returns the current value and then increments it, so successive reads yield
	/// consecutive faction numbers.
	/// </summary>
	public static int NextFaction { get { return _nextFaction++; } }
 	
	/// <summary>
	/// Set true once Setup has finished.
	/// </summary>
	public static bool Ready = false;

	public static void AddSimpleTag(string tag)
	{
		if (TagRecords.ContainsKey(tag))
		{
			string warning = string.Format("CYTagsManager.AddSimpleTag: Attempt to redefine tag {0}", tag);
			CYTraceManager.ErrorLine(warning);
			Debug.LogError(warning);
			return;
		}
		
		// Post-increment: this tag takes the current offset and the next call gets the following
		// one. A duplicate name returns above, so it uses no bit.
		int next = _nextOffset++;
		TagRecords.Add(tag, new TagRecord((byte)(next / _WordLength), 1u << (next % _WordLength)) );
	}
	private static void AddComplexTag(IList<string> tags, TypeEnum type)
	{
		// tags[0] is the complex tag's own name; the remaining entries are its constituents.
		if (TagRecords.ContainsKey(tags[0]))
		{
			string warning = string.Format("CYTagsManager.AddComplexTag: Attempt to redefine complex tag {0}", tags[0]);
			CYTraceManager.ErrorLine(warning);
			Debug.LogError(warning);
			return;
		}
		
		// Starts from an all-zero mask sized by _numWords, which Setup must already have set.
		uint[] newMask = new uint[_numWords];
		for (byte i = 0; i < _numWords; i++) { newMask[i] = 0; }
		
		for (int index = 1; index < tags.Count; index++)
		{
			if (string.IsNullOrEmpty(tags[index]))
			{
				string warning = string.Format("CYTagsManager.AddComplexTag: complex tag {0} has empty constituent", tags[0]);
				CYTraceManager.ErrorLine(warning);
				Debug.LogError(warning);
				continue;
			}
			// A complex constituent is found only if it was registered earlier, because Setup adds
			// complex tags in file order.
			TagRecord tr = FindTagRecord(tags[index]);
			if (tr == null)
			{
				string warning = string.Format("CYTagsManager.AddComplexTag: complex tag {0} cannot find constituent {1}", tags[0], tags[index]);
				CYTraceManager.ErrorLine(warning);
				Debug.LogError(warning);
			}
			else if (tr.Type == TypeEnum.simple)
			{
				// A simple constituent sets its one bit in the word it lives in.
				newMask[tr.Index] |= tr.SimpleMask;
			}
			else if (type == TypeEnum.any && tr.Type == TypeEnum.all)
			{
				string warning = string.Format("TagsManager.AddComplexTag: type 'any' complex tag {0} cannot have type 'all' constituent {1}", tags[0], tags[index]);
				CYTraceManager.ErrorLine(warning);
				Debug.LogError(warning);
			}
			else if (type == TypeEnum.all && tr.Type == TypeEnum.any)
			{
				string warning = string.Format("TagsManager.AddComplexTag: type 'all' complex tag {0} cannot have type 'any' constituent {1}", tags[0], tags[index]);
				CYTraceManager.ErrorLine(warning);
				Debug.LogError(warning);
			}
			else
			{
				// Only a complex constituent of the same type reaches here, and its bits are
				// merged word by word.
				for (byte i = 0; i < _numWords; i++)
				{
					newMask[i] |= tr.Mask[i];
				}
			}
		}
		// The tag is registered even when some constituents failed, holding only the bits that did
		// resolve.
		TagRecords.Add(tags[0], new TagRecord(newMask, type));
	}
	public static bool TagExists(string tag)
	{
		return TagRecords.ContainsKey(tag);
	}
	public static bool CheckTag(GameObject obj, string tag)
	{
		if (obj == null) { return false; }
		
		TagRecord tr = FindTagRecord(tag);
		
		if (tr == null)
		{
			string warning = string.Format("CYTagsManager.CheckTag: cannot find tag {0}", tag);
			CYTraceManager.ErrorLine(warning);
			Debug.LogError(warning);
			return false;
		}
		
		return CheckBits(obj, tr);
	}
	private static bool CheckBits(GameObject obj, TagRecord tr)
	{	
		// An object that was never given a tag has no entry and matches nothing.
		if (TagBits.ContainsKey(obj))
		{
			uint[] bits = TagBits[obj];
			
			switch (tr.Type)
			{
				case TypeEnum.simple :
					// Simple: true when the object's bit in that word is set.
					return ( (bits[tr.Index] & tr.SimpleMask) != 0);
				case TypeEnum.any :
					// Any: true on the first word where the object shares at least one bit with
					// the mask, so an empty mask never matches.
					for (byte i = 0; i < _numWords; i++)
					{
						if ((bits[i] & tr.Mask[i]) != 0) { return true; }
					}
					return false;
				case TypeEnum.all :
					// All: every mask bit must be set on the object; mask 0110 against bits 0111
					// gives 0110, equal to the mask, so it passes. An empty mask always matches.
					for (byte i = 0; i < _numWords; i++)
					{
						if ((bits[i] & tr.Mask[i]) != tr.Mask[i]) { return false; }
					}
					return true;
			}
		}
		return false;
	}
	public static bool SetTag(GameObject obj, string tag)
	{
		if (obj == null)
		{
			string warning = string.Format("CYTagsManager.SetTags: attempt to set tag '{0}' on null object", tag);
			CYTraceManager.ErrorLine(warning);
			Debug.LogError(warning);
			return false;
		}
		
		if (tag == null)
		{
			string warning = string.Format("CYTagsManager.SetTags: attempt to set null tag");
			CYTraceManager.ErrorLine(warning);
			Debug.LogError(warning);
			return false;
		}
		
		// Whitespace is trimmed before lookup, so " ship " finds the tag "ship".
		tag = tag.Trim();
		
		if (tag.Length == 0)
		{
			string warning = string.Format("CYTagsManager.SetTags: attempt to set empty tag");
			CYTraceManager.ErrorLine(warning);
			Debug.LogError(warning);
			return false;
		}
		
		TagRecord tr = FindTagRecord(tag);
		
		if (tr == null)
		{
			string warning = string.Format("CYTagsManager.SetTag: cannot find tag {0}", tag);
			CYTraceManager.ErrorLine(warning);
			Debug.LogError(warning);
			return false;
		}
		
		// Only simple tags can be set; complex tags follow from the simple bits an object holds.
		if (tr.Type != TypeEnum.simple)
		{
			string warning = string.Format("CYTagsManager.SetTag: cannot explicitly set a complex tag {0}", tag);
			CYTraceManager.ErrorLine(warning);
			Debug.LogError(warning);
			return false;
		}
		
		if (TagBits.ContainsKey(obj))
		{
			// Existing bits are kept; tags are only ever added here, never cleared.
			TagBits[obj][tr.Index] |= tr.SimpleMask;
		}
		else
		{
			// First tag for this object: a fresh zeroed array of _numWords words.
			uint[] bits = new uint[_numWords];

			for (byte i = 0; i < _numWords; i++) { bits[i] = 0; }
			
			bits[tr.Index] |= tr.SimpleMask;
			
			TagBits.Add(obj, bits);
		}
		
		// if tag is in any lists, add this object
		
		foreach (KeyValuePair<string, List<GameObject>> kvp in ObjectLists)
		{
			// CheckTag resolves complex list tags too, so setting one simple bit can add the
			// object to the list of every complex tag it now matches; the Contains check keeps
			// each object once per list.
			if (CheckTag(obj, kvp.Key) && !kvp.Value.Contains(obj))
			{
				kvp.Value.Add(obj);
			}
		}
		
		return true;
	}
	/// <summary>
	/// Returns false if any tag is unknown or complex, while null or empty entries are logged and
	/// skipped without changing the result. Valid tags are still applied when others fail.
	/// </summary>
	public static bool SetTags(GameObject obj, string[] tags)
	{
		if (obj == null) { return false; }
		
		// Bits for this call are collected first, then merged into the object's stored array in
		// one step.
		uint[] bits = new uint[_numWords];
	
		for (byte i = 0; i < _numWords; i++) { bits[i] = 0; }

		bool status = true;
		
		for (int index = 0; index < tags.Length; index++)
		{
			if (tags[index] == null)
			{
				string warning = string.Format("CYTagsManager.SetTags: attempt to set null tag");
				CYTraceManager.ErrorLine(warning);
				Debug.LogError(warning);
				continue;
			}
			
			string tag = tags[index].Trim();
			
			if (tag.Length == 0)
			{
				string warning = string.Format("CYTagsManager.SetTags: attempt to set empty tag");
				CYTraceManager.ErrorLine(warning);
				Debug.LogError(warning);
				continue;
			}
			
			TagRecord tr = FindTagRecord(tag);
			
			if (tr == null)
			{
				string warning = string.Format("CYTagsManager.SetTags: cannot find tag {0}", tag);
				CYTraceManager.ErrorLine(warning);
				Debug.LogError(warning);
				status = false;
			}
			else if (tr.Type != TypeEnum.simple)
			{
				string warning = string.Format("CYTagsManager.SetTags: cannot explicitly set a complex tag {0}", tag);
				CYTraceManager.ErrorLine(warning);
				Debug.LogError(warning);
				status = false;
			}
			else
			{
				bits[tr.Index] |= tr.SimpleMask;
			}
		}
		
		if (TagBits.ContainsKey(obj))
		{
			// no clean way to combine arrays, do it manually
			
			uint[] newBits = TagBits[obj];
			
			for (byte i = 0; i < _numWords; i++)
			{
				newBits[i] |= bits[i];
			}
		}
		else
		{
			// The freshly built array becomes the object's entry; if every tag failed it is all
			// zeros.
			TagBits.Add(obj, bits);
		}
		
		// if tag is in any lists, add this object
		
		foreach (KeyValuePair<string, List<GameObject>> kvp in ObjectLists)
		{
			// List membership is checked once, after all tags are merged, rather than once per
			// tag.
			if (CheckTag(obj, kvp.Key) && !kvp.Value.Contains(obj))
			{
				kvp.Value.Add(obj);
			}
			
		}
		
		return status;
	}
	
	private static TagRecord FindTagRecord(string tag)
	{
		// Gives null, not an exception, for an unknown tag.
		return TagRecords.ContainsKey(tag) ? TagRecords[tag] : null;
	}
	
	private static void AddObjectList(string tag)
	{
		// only add one list per tag
		
		if (!ObjectLists.ContainsKey(tag)) { ObjectLists.Add(tag, new List<GameObject>()); }
	}
	/// <summary>
	/// Returns null rather than an empty list whenever nothing is found.
	/// </summary>
	public static List<GameObject> FindByTag(string tag)
	{
		string error = null;
		if (FindTagRecord(tag) == null)
		{
			// not one of our tags, maybe it's a Unity tag
			
			GameObject[] objs = null;
			
			// Unity throws UnityException for a tag missing from the project's tag list, which is
			// treated like no match.
			try { objs = GameObject.FindGameObjectsWithTag(tag); } catch (UnityException) { objs = null; }
			
			if (objs == null || objs.Length == 0)
			{
				error = string.Format("CYTagsManager.FindByTag: cannot find objects with Unity tag {0}", tag);
				
				if (CYTraceManager.Tracing) { CYTraceManager.WarningLine(error); }
				
				if (CYTraceManager.WarningsInConsole) { Debug.LogWarning(error); }
				
				return null;
			}
			
			if (CYTraceManager.SpecialInConsole)
			{
				Debug.Log(string.Format("CYTagsManager.FindByTag: reverting to Unity for tag {0}", tag));
			}
			
			List<GameObject> list = new List<GameObject>();
			
			for (int i= 0; i < objs.Length; i++) { list.Add(objs[i]); }
			
			return list;
		}
		
		if (ObjectLists.ContainsKey(tag))
		{
			List<GameObject> olist = ObjectLists[tag];
			
			if (olist == null || olist.Count == 0) { return null; }
			
			List<GameObject> ilist = new List<GameObject>();
			
			// Removes destroyed objects, which Unity compares equal to null, and copies the rest
			// into a new list, so changes to the returned list do not touch the stored one. The
			// i-- after RemoveAt keeps the index on the element that slid into place.
			for (int i = 0; i < olist.Count; i++)
			{
				if (olist[i] == null)
				{
					olist.RemoveAt(i--);	// throw away any null objects
				}
				else
				{
					ilist.Add(olist[i]);
								
				}
			}
			
			return ilist.Count > 0 ? ilist : null;
		}
		
		// A registered tag that was not named on a list line has no list.
		error = string.Format("CYTagsManager.FindByTag: cannot find list for tag {0}", tag);
		
		CYTraceManager.ErrorLine(error);
		
		Debug.LogError(error);
		
		return null;
	}
	public static bool AddObjectToList(GameObject obj, string s)
	{
		if (s == null || obj == null) { return false; }
		
		string tag = s.Trim();
		
		if (tag.Length == 0) { return false; }
		
		// only membership in list, no need to re-calc bits
		
		if (!ObjectLists.ContainsKey(tag))
		{
			string message = string.Format("CYTagsManager.AddObjectToList: cannot find tag {0}", tag);
			CYTraceManager.ErrorLine(message);
			Debug.LogError(message);
			return false;
		}
		
		List<GameObject> list = ObjectLists[tag];
		
		// The object joins the list without gaining the tag's bits, so CheckTag still reports
		// false for it unless the tag was also set.
		if (!list.Contains(obj)) { list.Add(obj); }

		return true;
	}
	/// <summary>
	/// Returns false only when a named list is missing; null or empty names are logged and skipped.
	/// </summary>
	public static bool AddObjectToLists(GameObject obj, string[] tags)
	{
		if (obj == null) { return false; }
	
		bool status = true;
		
		foreach (string s in tags)
		{
			string tag;
			
			if (s == null)
			{
				string error = string.Format("CYTagsManager.AddObjectToLists: null tag");
				CYTraceManager.ErrorLine(error);
				Debug.LogError(error);
				continue;
			}
			
			tag = s.Trim();
		
			if (tag.Length == 0) 
			{
				string error = string.Format("CYTagsManager.AddObjectToLists: empty tag");
				CYTraceManager.ErrorLine(error);
				Debug.LogError(error);
				continue;
			}
		
			if (!ObjectLists.ContainsKey(tag))
			{
				string message = string.Format("CYTagsManager.AddObjectToLists: list with tag {0} not found", tag);
				CYTraceManager.ErrorLine(message);
				Debug.LogError(message);
				status = false;
				continue;
			}
			
			List<GameObject> list = ObjectLists[tag];
		
			if (!list.Contains(obj)) { list.Add(obj); }
		}
		
		return status;
	}
	public static void RemoveObject(GameObject obj)
	{
		if (obj == null) { return; }
	
		// remove from all lists
		
		foreach (List<GameObject> objects in ObjectLists.Values)
		{
			if (objects.Contains(obj)) { objects.Remove(obj); }
		}
		
		// Drops the object's bits, so later CheckTag calls return false for it.
		TagBits.Remove(obj);
	}
	
	public static void Clear()
	{
		TagRecords.Clear();
		TagBits.Clear();
		ObjectLists.Clear();
		// _numWords and _nextFaction are not reset here; Setup recomputes both after reading the
		// file.
		_nextOffset = 0;
	}
	public static void Setup(TextAsset file)
	{
		// Clearing first means a second Setup call replaces the whole tag set rather than adding
		// to it.
		Clear();
		
		// add simple tags
		// user's line format: tag
		// file format: tag

	    CYReader reader = new CYReader(file.text, true);
		if (reader == null)
		{
			Debug.LogError(string.Format("CYTagsManager.Setup: cannot create CYReader from text asset '{0}'", file.name));
			return;
		}
		
		List<string> simpleTags = new List<string>();
		
		// add complex tags
		// user's line format: complex | tagname | simple_tag | simple_tag | any | simple_tag
		// file format: tagname | simple_tag | simple_tag | any | simple_tag

		List<List<string>> complexTags = new List<List<string>>();

		// add object lists
		// user's line format: list | tagname | simple_tag | simple_tag |  etc.
		// file format: tagname | simple_tag | simple_tag |  etc.

		List<string> objectLists = new List<string>();

		// factions
		// user's line format: faction | facitonname | simple_tag | simple_tag |  etc.
		// file format: factionname | simple_tag | simple_tag |  etc.

		List<string> factions = new List<string>();

		// Lines are sorted by their first token: list, faction and mask are keywords, a
		// single-token line is a simple tag, and any other line is a complex tag whose first token
		// is its name.
		while (reader.Next())
		{
			if (reader.Tokens[0] == "list")
			{
				if (reader.NumTokens < 2)
				{
					Debug.LogError("CYTagsManager.Setup: list has no name");
				}
				else
				{
					// Every token after the keyword is a separate name, so one line can declare
					// several lists.
					for (int i = 1; i < reader.NumTokens; i++)
					{
						objectLists.Add(reader.Tokens[i]);
					}
				}
			}
			else if (reader.Tokens[0] == "faction")
			{
				if (reader.NumTokens < 2)
				{
					Debug.LogError("CYTagsManager.Setup: faction has no name");
				}
				else
				{
					// A faction's number is its position across all faction lines in file order.
					for (int i = 1; i < reader.NumTokens; i++)
					{
						factions.Add(reader.Tokens[i]);
					}
				}
			}
			else if (reader.Tokens[0] == "mask")
			{
				// mask | one of the LayerMask fields above | the layers it holds
				System.Reflection.FieldInfo mask = reader.NumTokens < 2 ? null : typeof(CYTagsManager).GetField(reader.Token1);
				if (mask == null || mask.FieldType != typeof(LayerMask))
				{
					Debug.LogError(string.Format("CYTagsManager.Setup: cannot find mask '{0}'", reader.Token1));
				}
				else
				{
					// The layer names are the tokens after the field name, combined by GetMask
					// into one bitmask; a line with no layer names gives an empty mask.
					mask.SetValue(null, (LayerMask)LayerMask.GetMask(new List<string>(reader.Tokens).GetRange(2, reader.NumTokens - 2).ToArray()));
				}
			}
			else if (reader.NumTokens == 1)
			{
				simpleTags.Add(reader.Token0);
			}
			else
			{				
				complexTags.Add(new List<string>(reader.Tokens));	// list has all tokens, including colons
			}
		}

		// The +1 keeps a spare word: 31 tags give 1 word, 32 give 2.
		_numWords = (byte)(simpleTags.Count / _WordLength + 1);
		
		for (int i = 0; i < simpleTags.Count; i++)
		{
			// Simple tags are all registered before any complex tag so that complex tags can find
			// them.
			AddSimpleTag(simpleTags[i]);
		}

		// complex defaults to 'any' 

		for (int tagIndex = 0; tagIndex < complexTags.Count; tagIndex++)
		{
			TypeEnum cmType = TypeEnum.any;
			// Only the first "any" or "all" token is taken as the type keyword and removed; with
			// none the tag stays 'any'. Index 0 is the tag's own name, so a tag named any or all
			// is not read as a keyword.
			int colonIndex = complexTags[tagIndex].FindIndex( s => ((s == "any" || s == "all") ));
			if (colonIndex > 0)
			{
				if (complexTags[tagIndex][colonIndex] == "all")
				{
					cmType = TypeEnum.all;
				}
				complexTags[tagIndex].RemoveAt(colonIndex);
			}
			AddComplexTag(complexTags[tagIndex], cmType);	// constituent lists can still have colons
		}

		// add object lists

		foreach (string ol in objectLists)
		{
			// Lists are created only for registered tags, simple or complex, so complex tags must
			// be added before this loop.
			if (TagRecords.ContainsKey(ol))
			{
				AddObjectList(ol);
			}
			else
			{
				Debug.LogError(string.Format("CYTagsManager.Setup: cannot find tag '{0}' for list", ol));
			}
		}

		// Numbers after the file's factions are left for NextFaction; factions neutral, player,
		// pirates give PlayerFaction 1, and NextFaction then returns 3, then 4.
		_nextFaction = factions.Count;
		
		for (int i = 0; i < factions.Count; i++)
		{
			// The first faction named player sets PlayerFaction; without one it keeps its previous
			// value.
			if (factions[i] == "player")
			{
				_playerFaction = i;
				break;
			}
		}
		
		Ready = true;
	}
}
