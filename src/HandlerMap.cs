/*
 * Configuration element for one map entry, linking a required methodName attribute to a required
 * typeName attribute; methodName is the entry's key. Both properties are declared once in static
 * fields, registered in the static constructor, and returned through the overridden Properties,
 * which the configuration system uses when it parses each element.
 */
using System.Configuration;

public class HandlerMap : ConfigurationElement
{

    private static readonly ConfigurationProperty _method =
            new ConfigurationProperty("methodName", typeof(string), string.Empty,
            ConfigurationPropertyOptions.IsRequired
            | ConfigurationPropertyOptions.IsKey);
    private static readonly ConfigurationProperty _type =
            new ConfigurationProperty("typeName", typeof(string), string.Empty,
            ConfigurationPropertyOptions.IsRequired);
    private static readonly ConfigurationPropertyCollection _properties =
            new ConfigurationPropertyCollection();

    static HandlerMap()
    {
        _properties.Add(_method);
        _properties.Add(_type);
    }

    public HandlerMap()
    {
    }

    [ConfigurationPropertyAttribute("methodName", IsRequired = true)]
    public string MethodName
    {
        get
        {
            // Indexing by the static property object returns the attribute value parsed for this
            // element.
            return (string)base[_method];
        }
    }

    [ConfigurationPropertyAttribute("typeName", IsRequired = true)]
    public string TypeName
    {
        get
        {
            return (string)base[_type];
        }
    }

    protected override ConfigurationPropertyCollection Properties
    {
        get
        {
            return _properties;
        }
    }

}
