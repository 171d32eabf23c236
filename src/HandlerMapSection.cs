/*
 * Configuration section named handlerMapping. Its map child elements form its required default
 * collection, which is exposed as Maps.
 */
using System.Configuration;

public class HandlerMapSection : ConfigurationSection
{
    public const string SectionName = "handlerMapping";
    /// <summary>
    /// The empty name together with IsDefaultCollection lets map elements sit directly under the
    /// section with no wrapping element.
    /// </summary>
    private static readonly ConfigurationProperty _maps = new ConfigurationProperty(
            string.Empty,
            typeof(HandlerMapCollection),
            null,
            ConfigurationPropertyOptions.IsDefaultCollection
            | ConfigurationPropertyOptions.IsRequired);
    private static readonly ConfigurationPropertyCollection _properties = new ConfigurationPropertyCollection();

    static HandlerMapSection()
    {
        _properties.Add(_maps);
    }

    public HandlerMapSection()
    {
    }

    public HandlerMapCollection Maps
    {
        get
        {
            return (HandlerMapCollection)base[_maps];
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
