/*
 * Reads and writes feed rows in the RSSFeeds database. The list readers open a SqlConnection
 * through CreateConnection, run inline SQL, map each row through SmartDataReader into ZRSSFeed or
 * LinkTypes objects, and return null instead of an empty list when nothing matches.
 * GetFeeds(string) and the write methods take another route: they fill a Hashtable of named
 * parameters, set SqlUtil.ZConnStr, and call a stored procedure. Adding and updating a feed pack
 * the trimmed linkType and linkValue into a pipe-joined link. The file also declares an empty
 * ZUtility class.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuickDL;
using System.Data.Sql;

    /// <summary>
    /// Static data access for the RSSFeeds database. Readers open their own connection for each
    /// call, and writers go through SqlUtil stored procedures and pass any exception raised
    /// there on to the caller.
    /// </summary>
    public static class ZDataHelper
    {

        #region Data Stored Procedures
        /// <summary>
        /// Read once, when the class is first used. If the named entry is absent from
        /// configuration, the lookup returns null and the type initializer fails, which makes every
        /// member of the class unusable.
        /// </summary>
        private static readonly string connRSSFeeds = ConfigurationManager.ConnectionStrings["RSSFeedsConnectionString"].ConnectionString;
                 
        /// <summary>
        /// Returns the first table of the procedure's result unchanged, so its columns are whatever
        /// usp_GetJsonByCategory selects. The catch only rethrows, so a failure reaches the caller
        /// with its original stack.
        /// </summary>
        public static DataTable GetFeeds(string cat)
        {
            // data tables
            DataSet ds = new DataSet();
            Hashtable paramTab = new Hashtable();
            // set sproc params

            paramTab.Add("@category", cat);
            // declare the utility class
            SqlUtil sUtil = new SqlUtil();
            // Reads the same configuration entry as connRSSFeeds, but reads it again on each call.
            sUtil.ZConnStr = ConfigurationManager.ConnectionStrings["RSSFeedsConnectionString"].ConnectionString;
            try
            {
                // get the data from the sproc
                ds = sUtil.ExecSP("usp_GetJsonByCategory", paramTab);
            }
            catch
            {
                throw;
            }
            
            // return the first datatable
            return ds.Tables[0];
        }

        // gets all of the feeds
        public static List<ZRSSFeed> GetAllFeeds(string cat)
        {

            // Filled row by row. If it stays empty, null is returned instead.
            List<ZRSSFeed> feeds = new List<ZRSSFeed>();

            using (IDbConnection conn = CreateConnection(connRSSFeeds))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    // query the feeds of the category, or all feeds
                    cmd.CommandText = @"SELECT  [FeedId],                                                       [category],                                                     [title],                                                        [author],                                                       [link],                                                         [linkType],                                                     [linkValue],                                                    [shortDescription],                                             [description],                                                  [image],                                                        [publishedDate],                                                [rank],                                                         [beginDate],                                                    [endDate]                                                       FROM [RSSFeeds].[dbo].[Feeds]                           WHERE (@category = 'ALL') OR ([category] = @category)                   ORDER BY [rank] DESC, [publishedDate] DESC                      ";
                    // The query matches every row when @category is the literal 'ALL', and
                    // otherwise only rows of that category. Rows are ordered by rank descending,
                    // then newest first. A null cat is sent as an empty string, because a C# null
                    // parameter value is not sent as SQL NULL; the empty string matches only rows
                    // with an empty category.
                    IDbDataParameter catParam = cmd.CreateParameter();
                    catParam.ParameterName = "@category";
                    catParam.Value = cat ?? string.Empty;
                    cmd.Parameters.Add(catParam);

                    // The connection is already open from CreateConnection. The nested using
                    // blocks dispose the reader, the command and the connection in that order.
                    using (IDataReader dr = cmd.ExecuteReader())
                    {                        
                        // Columns are read by name through SmartDataReader, so each name below
                        // must match a column in the SELECT list.
                        SmartDataReader sdr = new SmartDataReader(dr);
                        while (sdr.Read())
                        {
                             ZRSSFeed feed = new ZRSSFeed();
                             // FeedId is read as a string, so the ZRSSFeed field holds the text
                             // form of the column.
                             feed.FeedId = sdr.GetString("FeedId");
                             feed.category = sdr.GetString("category");
                             feed.title = sdr.GetString("title");
                             feed.author = sdr.GetString("author");
                             feed.link = sdr.GetString("link");
                             feed.linkType = sdr.GetString("linkType");
                             feed.linkValue = sdr.GetString("linkValue");
                             feed.shortDescription = sdr.GetString("shortDescription");
                             feed.description = sdr.GetString("description");
                             feed.image = sdr.GetString("image");
                             feed.publishedDate = sdr.GetDateTime("publishedDate");
                             // Rank is read as a 32-bit integer, which matches the rank ordering
                             // used by the query.
                             feed.rank = sdr.GetInt32("rank");
                             feed.beginDate = sdr.GetDateTime("beginDate");
                             feed.endDate = sdr.GetDateTime("endDate");
                             feeds.Add(feed);                      
                        }
                    }
                }
            }            
            // return null if there are no results
            if (feeds.Count == 0)
            {
                // Callers must test for null, since an empty list is never returned.
                return null;                
            }


            return feeds;
        }

        // gets specific # of feeds
        public static List<ZRSSFeed> GetFeeds(string cat, int start, int max)
        {

            // Paged variant with no 'ALL' case: the category is always matched exactly.
            List<ZRSSFeed> feeds = new List<ZRSSFeed>();

            // A max of zero or less falls back to a page of 50. For example, max 0 with start 0
            // returns up to the first 50 rows.
            if (max <= 0)
            {
                max = 50;
            }

            using (IDbConnection conn = CreateConnection(connRSSFeeds))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    // query one page of the feeds of the category
                    cmd.CommandText = string.Format(@"SELECT  [FeedId],                                                               [category],                                                             [title],                                                                [author],                                                               [link],                                                                 [linkType],                                                             [linkValue],                                                            [shortDescription],                                                     [description],                                                          [image],                                                                [publishedDate],                                                        [rank],                                                                 [beginDate],                                                            [endDate],                                                              [totalRows]                                                    FROM                                                                         (                                                                          SELECT  [FeedId],                                                               [category],                                                             [title],                                                                [author],                                                               [link],                                                                 [linkType],                                                             [linkValue],                                                            [shortDescription],                                                     [description],                                                          [image],                                                                [publishedDate],                                                        [rank],                                                                 [beginDate],                                                            [endDate],                                                              ROW_NUMBER() OVER (ORDER BY [rank] DESC,                                [publishedDate] DESC) AS [RowIndex],                                                            COUNT(*) OVER () AS [totalRows]                              FROM [Feeds] WHERE ([category] = @category)            ) AS [RSSFeedsWithRowIndex]                                        WHERE   ([category] = @category)                                            AND     ([RowIndex] > {0})                                              AND     ([RowIndex] <= ({0} + {1}));                                     "
                        , start, max );
                    // Only the category is a parameter; start and max are formatted into the SQL
                    // text as integers. The inner select numbers the category's rows by rank
                    // descending, then publishedDate descending, and counts them all as totalRows.
                    // The outer select keeps rows with RowIndex in (start, start + max]. For
                    // example, start 20 and max 10 return rows 21 to 30, and start -5 with max 10
                    // returns rows 1 to 5.
                    IDbDataParameter catParam = cmd.CreateParameter();
                    catParam.ParameterName = "@category";
                    catParam.Value = cat ?? string.Empty;
                    cmd.Parameters.Add(catParam);

                    // Disposal follows the same order as in GetAllFeeds: reader, then command,
                    // then connection.
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        SmartDataReader sdr = new SmartDataReader(dr);
                        while (sdr.Read())
                        {
                            ZRSSFeed feed = new ZRSSFeed();
                            feed.FeedId = sdr.GetString("FeedId");
                            feed.category = sdr.GetString("category");
                            feed.title = sdr.GetString("title");
                            feed.author = sdr.GetString("author");
                            feed.link = sdr.GetString("link");
                            feed.linkType = sdr.GetString("linkType");
                            feed.linkValue = sdr.GetString("linkValue");
                            feed.shortDescription = sdr.GetString("shortDescription");
                            feed.description = sdr.GetString("description");
                            feed.image = sdr.GetString("image");
                            feed.publishedDate = sdr.GetDateTime("publishedDate");
                            feed.rank = sdr.GetInt32("rank");
                            feed.beginDate = sdr.GetDateTime("beginDate");
                            feed.endDate = sdr.GetDateTime("endDate");
                            // totalRows is the count of every row in the category, not just this
                            // page, so every row of a page carries the same value; a caller can
                            // use it to work out the page count.
                            feed.totalRows = sdr.GetInt32("totalRows");
                            feeds.Add(feed);
                        }
                    }
                }
            }
            // return null if there are no results
            if (feeds.Count == 0)
            {
                // Null is also returned when start lies past the last row, for example start 100
                // in a category of 40 rows.
                return null;
            }


            return feeds;
        }

        // gets the feed link types for admin
        public static List<LinkTypes> GetLinkTypes()
        {

            // Same read pattern as the feed readers, but with no parameters.
            List<LinkTypes> linkTypes = new List<LinkTypes>();
            

            using (IDbConnection conn = CreateConnection(connRSSFeeds))
            {
                using (IDbCommand cmd = conn.CreateCommand())
                { 

                    // SELECT * is used, so the table must have columns named LinkType and
                    // LinkDescription for the reads below.
                    cmd.CommandText = "SELECT * FROM [LinkTypes] ORDER BY [LinkType] ASC";

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        // Each row becomes one LinkTypes object, and the list keeps the query's
                        // alphabetical order by LinkType.
                        SmartDataReader sdr = new SmartDataReader(dr);
                        while (sdr.Read())
                        {
                            LinkTypes linkType = new LinkTypes();
                            linkType.LinkType = sdr.GetString("LinkType");
                            linkType.LinkDescription = sdr.GetString("LinkDescription");
                            linkTypes.Add(linkType);
                        }
                    }
                }
            }
            // return null if there are no results
            if (linkTypes.Count == 0)
            {
                // Null, not an empty list, when the table has no rows.
                return null;
            }


            return linkTypes;
        }

        public static void UpdateFeed(ZRSSFeed feed)
        {
            Hashtable paramTab = new Hashtable();
            // set sproc params

            paramTab.Add("@strFeedId", feed.FeedId);
            paramTab.Add("@category", feed.category);
            paramTab.Add("@title", feed.title);
            paramTab.Add("@author", feed.author);
            // Joins linkType and linkValue, each with trailing whitespace removed, using '|'. For
            // example, "url  " and "x.htm" give "url|x.htm". Both fields must be non-null, or this
            // line throws before any database call.
            paramTab.Add("@link", feed.linkType.TrimEnd() + "|" + feed.linkValue.TrimEnd());
            // linkType and linkValue are also sent separately, without trimming.
            paramTab.Add("@linkType", feed.linkType);
            paramTab.Add("@linkValue", feed.linkValue);
            paramTab.Add("@shortDescription", feed.shortDescription);
            paramTab.Add("@description", feed.description);
            paramTab.Add("@image", feed.image);
            // Rank and the two dates are passed as their CLR values; SqlUtil turns them into
            // parameters.
            paramTab.Add("@rank", feed.rank);
            paramTab.Add("@beginDate", feed.beginDate);
            paramTab.Add("@endDate", feed.endDate);
            

            // declare the utility class
            SqlUtil sUtil = new SqlUtil();
            // Each write method sets the connection string on its own SqlUtil instance before
            // calling it.
            sUtil.ZConnStr = ConfigurationManager.ConnectionStrings["RSSFeedsConnectionString"].ConnectionString;
            // creat the new dataset
            DataSet ds = new DataSet();
            // Exceptions from the stored procedure reach the caller.
            try
            {
                // get the data from the sproc
                ds = sUtil.ExecSP("usp_UpdateFeed", paramTab);
                DataRowCollection drc = null;
                if (ds.Tables[0].Rows.Count > 0) drc = ds.Tables[0].Rows;

            }
            catch
            {
                throw;
            }

        }

        // delete a feed
        public static void DeleteFeed(ZRSSFeed feed)
        {
            // Only the feed's FeedId is used to choose what to delete.
            Hashtable paramTab = new Hashtable();
            // set sproc params

            paramTab.Add("@strFeedId", feed.FeedId);


            // declare the utility class
            SqlUtil sUtil = new SqlUtil();
            // Uses ExecSPNonQuery because no result set is read back.
            sUtil.ZConnStr = ConfigurationManager.ConnectionStrings["RSSFeedsConnectionString"].ConnectionString;
            
            // A failed delete reaches the caller as an exception.
            try
            {
                // get the data from the sproc
                sUtil.ExecSPNonQuery("usp_DeleteFeed", paramTab);
            }
            catch
            {
                throw;
            }

        }


        // add a new feed
        public static void AddNewFeed(ZRSSFeed feed)
        {
            // Builds the same parameters as UpdateFeed except @strFeedId, so no feed id is sent
            // for a new feed.
            Hashtable paramTab = new Hashtable();
            // set sproc params


            paramTab.Add("@category", feed.category);
            paramTab.Add("@title", feed.title);
            paramTab.Add("@author", feed.author);
            // Same trimmed, pipe-joined link as in UpdateFeed; linkType and linkValue must be
            // non-null.
            paramTab.Add("@link", feed.linkType.TrimEnd() +"|"+ feed.linkValue.TrimEnd());
            paramTab.Add("@linkType", feed.linkType);
            paramTab.Add("@linkValue", feed.linkValue);
            paramTab.Add("@shortDescription", feed.shortDescription);
            paramTab.Add("@description", feed.description);
            paramTab.Add("@image", feed.image);
            paramTab.Add("@rank", feed.rank);
            paramTab.Add("@beginDate", feed.beginDate);
            paramTab.Add("@endDate", feed.endDate);


            // declare the utility class
            SqlUtil sUtil = new SqlUtil();
            sUtil.ZConnStr = ConfigurationManager.ConnectionStrings["RSSFeedsConnectionString"].ConnectionString;
            // creat the new dataset
            DataSet ds = new DataSet();
            try
            {
                // get the data from the sproc
                ds = sUtil.ExecSP("usp_AddNewFeed", paramTab);
                DataRowCollection drc = null;
                if (ds.Tables[0].Rows.Count > 0) drc = ds.Tables[0].Rows;

            }
            catch
            {
                throw;
            }

        }


        // add a new order
        //@tx, @appid, @authorized, @item_number
        public static void AddNewWWOrder(string appid, string item_number, int authorized, string tx)
        {
            // Passes the four order values to usp_AddNewWWOrder as given, without checks.
            Hashtable paramTab = new Hashtable();
            // set sproc params


            paramTab.Add("@appid", appid);
            paramTab.Add("@item_number", item_number);
            // authorized is sent as an integer.
            paramTab.Add("@authorized", authorized);
            paramTab.Add("@tx", tx);

            // declare the utility class
            SqlUtil sUtil = new SqlUtil();
            // Orders are written through the same RSSFeeds connection string as the feeds.
            sUtil.ZConnStr = ConfigurationManager.ConnectionStrings["RSSFeedsConnectionString"].ConnectionString;
            // creat the new dataset
            DataSet ds = new DataSet();
            // Exceptions from the stored procedure reach the caller.
            try
            {
                // get the data from the sproc
                ds = sUtil.ExecSP("usp_AddNewWWOrder", paramTab);
                DataRowCollection drc = null;
                if (ds.Tables[0].Rows.Count > 0) drc = ds.Tables[0].Rows;

            }
            catch
            {
                throw;
            }

        }


        #endregion
                           


        #region Private Helper Methods
        /// <summary>
        /// Returns a connection that is already open, and the caller owns it. Each reader wraps it
        /// in using, so it is closed even if the query throws.
        /// </summary>
        private static IDbConnection CreateConnection(string strConn)
        {
            // Create connection
            IDbConnection conn = new SqlConnection(strConn);
            // Opening here means an unreachable server or a bad connection string throws before
            // any command is created.
            conn.Open();
            return conn;
        }

        #endregion
    }


/// <summary>
/// A utility class.
/// </summary>
public class ZUtility
{

    /// <summary>
    /// Constructs a new utility object.
    /// </summary>
    public ZUtility()
    {
    }
}
