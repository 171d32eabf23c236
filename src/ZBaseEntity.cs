/// <summary>
/// Abstract base whose only constructor is protected, so only subclasses can be created.
/// </summary>
public abstract class ZBaseEntity
{
    protected ZBaseEntity()
    {
    }

}
