using System;

/// <summary>
/// One row of the Feeds table, as ZDataHelper reads and writes it.
/// </summary>
public class ZRSSFeed : ZBaseEntity
{
    public string FeedId { get; set; }
    public string category { get; set; }
    public string title { get; set; }
    public string author { get; set; }
    public string link { get; set; }
    public string linkType { get; set; }
    public string linkValue { get; set; }
    public string shortDescription { get; set; }
    public string description { get; set; }
    public string image { get; set; }
    public DateTime publishedDate { get; set; }
    public int rank { get; set; }
    public DateTime beginDate { get; set; }
    public DateTime endDate { get; set; }
    public int totalRows { get; set; }
}
