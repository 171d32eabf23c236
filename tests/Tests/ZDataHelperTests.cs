using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Xunit;

// Calls ZDataHelper in the test process, on the RSSFeeds database of the stand-in that ./test.sh starts.
public class ZDataHelperTests
{
    private static string[] Ids(List<ZRSSFeed> feeds)
    {
        return feeds.ConvertAll(f => f.FeedId).ToArray();
    }

    [Fact]
    public void GetFeedsGivesTheCategoryRowsOfTheProcedure()
    {
        DataTable table = ZDataHelper.GetFeeds("news");
        // The DataTable keeps the procedure's own column names, which is why "title" and
        // "category" are read by name here.
        Assert.Equal(2, table.Rows.Count);
        Assert.Equal("New app out", table.Rows[0]["title"]);
        Assert.Equal("news", table.Rows[1]["category"]);
    }

    [Fact]
    public void GetAllFeedsGivesAllOrOneCategoryByRankThenDate()
    {
        List<ZRSSFeed> all = ZDataHelper.GetAllFeeds("ALL");
        // "ALL" takes in every category. The test expects this order of ids, which the test's name
        // gives as rank, then date.
        Assert.Equal(new[] { "1", "4", "3", "2", "5" }, Ids(all));
        ZRSSFeed first = all[0];
        Assert.Equal(new object[] { "workouts", "Morning stretch", "VIDEO|stretch.mp4", 5, new DateTime(2022, 3, 4, 5, 6, 7) },
            new object[] { first.category, first.title, first.link, first.rank, first.publishedDate });
        Assert.Equal(new[] { "4", "5" }, Ids(ZDataHelper.GetAllFeeds("news")));
        // A category with no rows gives null, not an empty list, so callers must check for null.
        Assert.Null(ZDataHelper.GetAllFeeds("noSuchCategory"));
    }

    [Fact]
    public void GetFeedsGivesOnePageOfTheCategory()
    {
        List<ZRSSFeed> page = ZDataHelper.GetFeeds("workouts", 1, 2);
        // The full order of "workouts" is 1, 3, 2 (see the call with 0, 0 below). A start of 1 and
        // a max of 2 skip the first row and give "3", "2".
        Assert.Equal(new[] { "3", "2" }, Ids(page));
        // totalRows counts the whole category, 3 here, not the 2 rows of the page.
        Assert.Equal(3, page[0].totalRows);
        Assert.Equal(new[] { "1", "3", "2" }, Ids(ZDataHelper.GetFeeds("workouts", 0, 0)));
    }

    [Fact]
    public void GetLinkTypesGivesTheTypesSorted()
    {
        List<LinkTypes> types = ZDataHelper.GetLinkTypes();
        Assert.Equal(new[] { "APP", "URL", "VIDEO" }, types.ConvertAll(t => t.LinkType));
        Assert.Equal("A web page", types[1].LinkDescription);
    }

    [Fact]
    public void AddUpdateAndDeleteFeed()
    {
        ZRSSFeed feed = new ZRSSFeed();
        feed.category = "added";
        feed.title = "First title";
        // The trailing spaces test how link is built. The expected link is "URL|page.html", with
        // both parts trimmed and joined by "|", while linkType itself comes back untrimmed as "URL
        // ".
        feed.linkType = "URL  ";
        feed.linkValue = "page.html ";
        feed.rank = 2;
        feed.beginDate = new DateTime(2023, 1, 1);
        // An end time to the second must come back equal, so the DATETIME round trip must not lose
        // whole seconds.
        feed.endDate = new DateTime(2023, 12, 31, 23, 59, 59);
        ZDataHelper.AddNewFeed(feed);
        ZRSSFeed added = Assert.Single(ZDataHelper.GetAllFeeds("added"));
        Assert.Equal(new object[] { "First title", "URL|page.html", "URL  ", 2, feed.endDate },
            new object[] { added.title, added.link, added.linkType, added.rank, added.endDate });

        added.title = "Second title";
        added.linkValue = "other.html";
        ZDataHelper.UpdateFeed(added);
        ZRSSFeed updated = Assert.Single(ZDataHelper.GetAllFeeds("added"));
        Assert.Equal(new[] { added.FeedId, "Second title", "URL|other.html" }, new[] { updated.FeedId, updated.title, updated.link });

        // With no category, both UpdateFeed and AddNewFeed are expected to fail in the database as
        // a SqlException, not in ZDataHelper.
        updated.category = null;
        Assert.Throws<SqlException>(() => ZDataHelper.UpdateFeed(updated));
        Assert.Throws<SqlException>(() => ZDataHelper.AddNewFeed(updated));
        // The delete leaves "added" empty, so GetAllFeeds gives null again.
        ZDataHelper.DeleteFeed(updated);
        Assert.Null(ZDataHelper.GetAllFeeds("added"));
    }

    [Fact]
    public void AddNewWWOrderRecordsTheOrder()
    {
        ZDataHelper.AddNewWWOrder("app-7", "item-3", 1, "tx-42");
        // The row is read back over a separate connection, with tx as the key, to see what
        // AddNewWWOrder stored.
        using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["RSSFeedsConnectionString"].ConnectionString))
        using (SqlCommand cmd = new SqlCommand("SELECT appid, item_number, authorized FROM WWOrders WHERE tx = @tx", conn))
        {
            cmd.Parameters.AddWithValue("@tx", "tx-42");
            conn.Open();
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                Assert.True(reader.Read());
                // authorized must come back as an int.
                Assert.Equal(new object[] { "app-7", "item-3", 1 }, new object[] { reader.GetString(0), reader.GetString(1), reader.GetInt32(2) });
            }
        }
    }
}
