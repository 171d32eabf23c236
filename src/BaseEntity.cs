/// <summary>
/// Empty abstract root type that PagedResult requires as its row type.
/// </summary>
public abstract class BaseEntity
{
	protected BaseEntity()
	{
	}
}
