/*
 * Collection of HandlerMap entries read from child elements named map and keyed by methodName. As
 * a BasicMap collection it takes plain map elements, with no add, remove or clear directives. The
 * string indexer looks up an entry by method name. The int indexer together with Add, Remove and
 * RemoveAt changes the collection from code.
 */
using System.Configuration;

public class HandlerMapCollection : ConfigurationElementCollection
{

    private static readonly ConfigurationPropertyCollection _properties =
            new ConfigurationPropertyCollection();

    public HandlerMapCollection()
    {
    }

    public HandlerMap this[int index]
    {
        get
        {
            return (HandlerMap)BaseGet(index);
        }
        set
        {
            // An existing entry at the index is removed first, so the new one takes its position
            // instead of shifting it along.
            if (BaseGet(index) != null)
            {
                BaseRemoveAt(index);
            }
            BaseAdd(index, value);
        }
    }

    /// <summary>
    /// Returns null when no entry has that method name.
    /// </summary>
    public new HandlerMap this[string name]
    {
        get
        {
            return (HandlerMap)BaseGet(name);
        }
    }

    protected override string ElementName
    {
        get
        {
            return "map";
        }
    }

    protected override ConfigurationPropertyCollection Properties
    {
        get
        {
            return _properties;
        }
    }

    public override ConfigurationElementCollectionType CollectionType
    {
        get
        {
            return ConfigurationElementCollectionType.BasicMap;
        }
    }

    public void Add(HandlerMap item)
    {
        BaseAdd(item);
    }

    public void Remove(HandlerMap item)
    {
        BaseRemove(item);
    }

    public void RemoveAt(int index)
    {
        BaseRemoveAt(index);
    }

    protected override ConfigurationElement CreateNewElement()
    {
        return new HandlerMap();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
        // Keying by MethodName is what makes the string indexer find an entry by its method name.
        return (element as HandlerMap).MethodName;
    }
}
