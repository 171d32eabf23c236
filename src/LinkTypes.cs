/// <summary>
/// One row of the LinkTypes table.
/// </summary>
public class LinkTypes : ZBaseEntity
{
    public string LinkType { get; set; }
    public string LinkDescription { get; set; }
}
