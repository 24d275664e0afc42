/*
 * Holds a JSON-like tree in which every node is a PropertySetV1 whose _dataHolder is a string,
 * null, a dictionary of named child nodes or a list of child nodes. ImportJsonString parses text
 * with Jayrock, and ImportJson converts each parsed object, array or scalar into that shape
 * recursively. ExportJson walks the tree back into Jayrock objects for ExportJsonString and
 * ToString. An empty node becomes a dictionary on its first AddValue or AddSubSet, or a list on
 * its first PushValue or PushSubSet, and after that the other kind of insert throws. Lookups take
 * slash-separated key paths whose segments may end in a bracketed list index, resolved by
 * GetSubSet and ExtractIndexFromKey.
 */
using System;
using System.Collections.Generic;

namespace BRIRITOR.Common.LicenseUtils
{
  public class PropertySetV1
  {
    // One of the followings.
    // * string           : When the data holder is a string.
    // * null             : When the data holder is empty.
    // * Dictionary       : When the data holder is having dictionary type properties.
    // * List             : When the data holder is having array type properties.
    //
    private object _dataHolder = null;

    public PropertySetV1()
    {

    }

    public PropertySetV1(string jsonString)
    {
      ImportJsonString(jsonString);
    }

    /// <summary>
    /// Adds a string leaf under key, and a null value gives an empty child that can later become a
    /// container. It throws when this node holds a string or a list, or when the key is already
    /// present, so existing entries are never replaced.
    /// </summary>
    public void AddValue(string key, string value)
    {
      // Make sure the data holder is initialized to hold properties.
      if (_dataHolder == null)
      {
        _dataHolder = new Dictionary<string, PropertySetV1>();
      }

      Dictionary<string, PropertySetV1> d = _dataHolder as Dictionary<string, PropertySetV1>;
      if (d == null)
      {
        // INVALID OPERATION: Non dictionary type object.
        throw new InvalidOperationException("Failed to add value because the parent property set is not a dictionary type.");
      }

      if (d.ContainsKey(key))
      {
        // INVALID OPERATION: Already exist.
        throw new InvalidOperationException(string.Format("Failed to add value because the key with the same name has already exist. [key={0}]", key));
      }

      // Add a new string value.
      PropertySetV1 ps = new PropertySetV1();
      ps._dataHolder = value;
      d[key] = ps;
    }

    /// <summary>
    /// The child is built by parsing jsonString, and a null or empty string gives a child holding
    /// that value. The stored instance itself is returned, so filling it later changes the parent's
    /// tree.
    /// </summary>
    public PropertySetV1 AddSubSet(string key, string jsonString)
    {
      // Make sure the data holder is initialized to hold properties.
      if (_dataHolder == null)
      {
        _dataHolder = new Dictionary<string, PropertySetV1>();
      }

      Dictionary<string, PropertySetV1> d = _dataHolder as Dictionary<string, PropertySetV1>;
      if (d == null)
      {
        // INVALID OPERATION: Non dictionary type.
        throw new InvalidOperationException("Failed to add property set because the parent property set is not a dictionary type.");
      }

      if (d.ContainsKey(key))
      {
        // INVALID OPERATION: Already exist.
        throw new InvalidOperationException(string.Format("Failed to add property set because the key with the same name has already exist. [key={0}]", key));
      }

      // Add a new property set.
      PropertySetV1 ps = new PropertySetV1(jsonString);
      d[key] = ps;
      return ps;
    }

    /// <summary>
    /// List counterpart of AddValue. It appends at the end with no uniqueness check, so repeated
    /// values are all kept.
    /// </summary>
    public void PushValue(string value)
    {
      // Make sure the data holder is initialized to hold properties.
      if (_dataHolder == null)
      {
        _dataHolder = new List<PropertySetV1>();
      }

      List<PropertySetV1> d = _dataHolder as List<PropertySetV1>;
      if (d == null)
      {
        // INVALID OPERATION: Non list type object.
        throw new InvalidOperationException("Failed to push value because the parent property set is not a list type.");
      }

      // Push a new string value.
      PropertySetV1 ps = new PropertySetV1();
      ps._dataHolder = value;
      d.Add(ps);
    }

    /// <summary>
    /// Appends the parsed child and returns the same instance that was stored in the list.
    /// </summary>
    public PropertySetV1 PushSubSet(string jsonString)
    {
      // Make sure the data holder is initialized to hold properties.
      if (_dataHolder == null)
      {
        _dataHolder = new List<PropertySetV1>();
      }

      List<PropertySetV1> d = _dataHolder as List<PropertySetV1>;
      if (d == null)
      {
        // INVALID OPERATION: Non list type.
        throw new InvalidOperationException("Failed to push property set because the parent property set is not a list type.");
      }

      // Push a new property set.
      PropertySetV1 ps = new PropertySetV1(jsonString);
      d.Add(ps);
      return ps;
    }

    /// <summary>
    /// Handles two forms. A path ending in [n] removes element n from the list it names, so
    /// "items[2]" removes the third element under "items" and "[2]" the third element of this node.
    /// Otherwise the last segment is a dictionary key removed from its parent node, as "a/b"
    /// removes "b" from the dictionary at "a".
    /// </summary>
    public void Remove(string keyPath)
    {
      // Split the key path.
      string[] keys = keyPath.Trim('/').Split('/');
      if (keys.Length == 0) { return; }

      // Applied to the whole path, so only a trailing index counts; on a match keyPath loses its
      // bracket suffix.
      int index = ExtractIndexFromKey(ref keyPath);
      if (index >= 0)
      {
        // Remove from the indexed property set.
        PropertySetV1 ps = (keyPath.Length <= 0) ? this : GetSubSet(keyPath);
        if (ps == null)
        {
          throw new KeyNotFoundException(string.Format("The key path is referencing non exist property set. [keyPath={0}]", keyPath));
        }
        ps.Remove(index);
      }
      else
      {
        string lastKey = keys[keys.Length - 1];
        string[] parentKeys = new string[keys.Length - 1];
        for (int i = 0; i < parentKeys.Length; i++)
        {
          parentKeys[i] = keys[i];
        }

        // Parent segments go through GetSubSet, so they may carry indices, as in "a[0]/b". A
        // missing parent or missing key is silently ignored here, unlike the index form, which
        // throws for a missing target.
        PropertySetV1 ps = (keys.Length == 1) ? this : GetSubSet(parentKeys, 0);
        if (ps != null)
        {
          Dictionary<string, PropertySetV1> d = ps._dataHolder as Dictionary<string, PropertySetV1>;
          if (d == null)
          {
            // INVALID OPERATION: Non dictionary type object.
            throw new InvalidOperationException("Failed to remove key because the parent property set is not a dictionary type.");
          }

          // Remove the key if it is exist.
          if (d.ContainsKey(lastKey))
          {
            d.Remove(lastKey);
          }
        }
      }
    }

    /// <summary>
    /// RemoveAt shifts later elements down by one, so every index above the removed one changes. An
    /// out-of-range index throws ArgumentOutOfRangeException from the list.
    /// </summary>
    public void Remove(int index)
    {
      List<PropertySetV1> l = _dataHolder as List<PropertySetV1>;
      if (l == null)
      {
        // INVALID OPERATION: Non list type.
        throw new System.InvalidOperationException("Failed to remove element because the parent property set is not a list type.");
      }

      l.RemoveAt(index);
    }

    public void ImportJsonString(string jsonString)
    {
      // Null or "" is stored without calling the parser. Null leaves the node empty, while ""
      // makes it a string node.
      if (string.IsNullOrEmpty(jsonString))
      {
        // If there is no jsonString, just set empty text.
        _dataHolder = jsonString;
        return;
      }

      object rootElement = Jayrock.Json.Conversion.JsonConvert.Import(jsonString);
      ImportJson(rootElement);
    }

    /// <summary>
    /// Replaces whatever this node held. Objects and arrays recurse into new child nodes, and any
    /// other value is stored as its ToString text, so after import every leaf is a string or null.
    /// </summary>
    private void ImportJson(object rootElement)
    {
      if (rootElement == null)
      {
        _dataHolder = null;
      }
      else if (rootElement is Jayrock.Json.JsonObject)
      {
        Dictionary<string, PropertySetV1> d = new Dictionary<string, PropertySetV1>();
        Jayrock.Json.JsonObject jsonObject = (Jayrock.Json.JsonObject)rootElement;
        foreach (string key in jsonObject.Names)
        {
          PropertySetV1 ps = new PropertySetV1();
          ps.ImportJson(jsonObject[key]);
          d[key] = ps;
        }
        _dataHolder = d;
      }
      else if (rootElement is Jayrock.Json.JsonArray)
      {
        List<PropertySetV1> l = new List<PropertySetV1>();
        foreach (object o in ((Jayrock.Json.JsonArray)rootElement))
        {
          PropertySetV1 ps = new PropertySetV1();
          ps.ImportJson(o);
          l.Add(ps);
        }
        _dataHolder = l;
      }
      else
      {
        _dataHolder = rootElement.ToString();
      }
    }

    public override string ToString()
    {
      return ExportJsonString();
    }

    public string ExportJsonString()
    {
      object rootElement = ExportJson();
      // An empty node exports as null rather than as text.
      return (rootElement == null) ? null : rootElement.ToString();
    }

    /// <summary>
    /// Dictionary nodes become a JsonObject filled through Accumulate, lists become a JsonArray in
    /// element order, and leaves return their string or null unchanged.
    /// </summary>
    private object ExportJson()
    {
      Dictionary<string, PropertySetV1> d = _dataHolder as Dictionary<string, PropertySetV1>;
      if (d != null)
      {
        Jayrock.Json.JsonObject jsonObject = new Jayrock.Json.JsonObject();
        foreach (string key in d.Keys)
        {
          jsonObject.Accumulate(key, d[key].ExportJson());
        }
        return jsonObject;
      }

      List<PropertySetV1> l = _dataHolder as List<PropertySetV1>;
      if (l != null)
      {
        Jayrock.Json.JsonArray jsonArray = new Jayrock.Json.JsonArray();
        foreach (PropertySetV1 ps in l)
        {
          jsonArray.Add(ps.ExportJson());
        }
        return jsonArray;
      }

      return _dataHolder;
    }

    /// <summary>
    /// Returns the dictionary's value collection or the list itself, not a copy, so changing this
    /// node's children while enumerating makes the enumerator throw. Leaves and empty nodes give an
    /// empty array.
    /// </summary>
    public IEnumerable<PropertySetV1> GetEnumerableProperties()
    {
      Dictionary<string, PropertySetV1> d = _dataHolder as Dictionary<string, PropertySetV1>;
      if (d != null)
      {
        return d.Values;
      }
      List<PropertySetV1> l = _dataHolder as List<PropertySetV1>;
      if (l != null)
      {
        return l;
      }
      return new PropertySetV1[] { };
    }

    /// <summary>
    /// Only dictionary nodes have keys; list, leaf and empty nodes yield an empty array.
    /// </summary>
    public IEnumerable<string> GetEnumerableKeys()
    {
      Dictionary<string, PropertySetV1> d = _dataHolder as Dictionary<string, PropertySetV1>;
      if (d != null)
      {
        return d.Keys;
      }
      return new string[] { };
    }

    /// <summary>
    /// Counts only list elements, so a dictionary node returns 0 however many keys it has.
    /// </summary>
    public int GetPropertyCount()
    {
      List<PropertySetV1> l = _dataHolder as List<PropertySetV1>;
      if (l != null)
      {
        return l.Count;
      }
      return 0;
    }

    /// <summary>
    /// Returns null when this node is not a list, but an index outside the list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public PropertySetV1 GetSubSet(int index)
    {
      List<PropertySetV1> d = _dataHolder as List<PropertySetV1>;
      if (d != null)
      {
        return d[index];
      }
      return null;
    }

    public PropertySetV1 GetSubSet(string keyPath)
    {
      // Leading and trailing slashes are trimmed, so "/a/b/" and "a/b" resolve to the same node.
      return GetSubSet(keyPath.Trim('/').Split('/'), 0);
    }

    /// <summary>
    /// Recursive walk. For "users[1]/name", the segment "users[1]" splits into key "users" and
    /// index 1, picks element 1 of the list under "users", then recurses on "name" inside that
    /// element. Returns null when a key is missing or the current node is not a dictionary.
    /// </summary>
    private PropertySetV1 GetSubSet(string[] keys, int keyIndex)
    {
      string key = keys[keyIndex++];
      int index = ExtractIndexFromKey(ref key);

      Dictionary<string, PropertySetV1> d = _dataHolder as Dictionary<string, PropertySetV1>;
      if (d != null && d.ContainsKey(key))
      {
        PropertySetV1 ps = d[key];
        if (index >= 0)
        {
          ps = ps.GetSubSet(index);
        }

        if (keyIndex < keys.Length)
        {
          return ps.GetSubSet(keys, keyIndex);
        }
        else
        {
          return ps;
        }
      }

      return null;
    }

    // Returns index if found.
    // If the given key has no bracket, returns -1.
    private int ExtractIndexFromKey(ref string key)
    {
      int index = -1;
      int openBracket, closeBracket;
      // Only a ']' as the final character starts a match. For example, "items[12]" sets key to
      // "items" and returns 12, while "items[]" has an empty number and returns -1 with key
      // unchanged.
      if ((closeBracket = key.LastIndexOf(']')) == key.Length - 1)
      {
        if ((openBracket = key.LastIndexOf('[', closeBracket)) >= 0)
        {
          int indexStart = openBracket + 1;
          string indexNumber = key.Substring(indexStart, closeBracket - indexStart);
          if (!string.IsNullOrEmpty(indexNumber) && int.TryParse(indexNumber, out index))
          {
            key = key.Substring(0, openBracket);
          }
        }
      }
      return index;
    }

    /// <summary>
    /// Only empty or string nodes accept text. Containers return false and stay unchanged, so the
    /// callers can throw.
    /// </summary>
    private bool SetText(string text)
    {
      if (_dataHolder == null || _dataHolder is string)
      {
        _dataHolder = text;
        return true;
      }

      return false;
    }

    public string this[int index]
    {
      get
      {
        // Only an out-of-range index is caught. A non-list node gives a null subset, and a
        // container element gives null Text, so the getter returns null in all three cases.
        try
        {
          PropertySetV1 subSet = GetSubSet(index);
          if (subSet != null)
          {
            return subSet.Text;
          }
        }
        catch (ArgumentOutOfRangeException) { }
        return null;
      }
      set
      {
        // Unlike the getter, this throws: InvalidOperationException when this node is not a list
        // or the element is a container, and ArgumentOutOfRangeException for a bad index.
        PropertySetV1 subSet = GetSubSet(index);
        if (subSet == null)
        {
          throw new InvalidOperationException(string.Format("The indexed property does not exist. [index={0}]", index));
        }
        if (!subSet.SetText(value))
        {
          throw new InvalidOperationException(string.Format("The indexed property is not a string type. [index={0}]", index));
        }
      }
    }

    public string this[string keyPath]
    {
      get
      {
        // Returns null both for a missing path and for a node that is not a string, so the two
        // cases cannot be told apart.
        PropertySetV1 subSet = GetSubSet(keyPath);
        if (subSet != null)
        {
          return subSet._dataHolder as string;
        }
        return null;
      }
      set
      {
        // Changes only existing nodes and never creates missing keys; AddValue is what adds them.
        PropertySetV1 subSet = GetSubSet(keyPath);
        if (subSet == null)
        {
          throw new KeyNotFoundException(string.Format("The key path is referencing non exist property. [keyPath={0}]", keyPath));
        }
        if (!subSet.SetText(value))
        {
          throw new InvalidOperationException(string.Format("The target property is not a string type. [keyPath={0}]", keyPath));
        }
      }
    }

    public string Text
    {
      get
      {
        // Null for container nodes as well as for empty ones.
        return _dataHolder as string;
      }
      set
      {
        // Setting text on an empty node turns it into a string node.
        if (!SetText(value))
        {
          throw new InvalidOperationException("Cannot set text to a non string type property.");
        }
      }
    }
  }
}
