using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using Xunit;

// Calls rsshandler.ashx on the site that ./test.sh serves.
public class SiteTests
{
    private const string Site = "http://127.0.0.1:8080/rsshandler.ashx?";

    /// <summary>
    /// Calls rsshandler.ashx over HTTP and checks the status code and the exact body of each
    /// answer. Body requires a 200. CustomerList removes the "var customerList = " prefix and
    /// parses the JSON that remains.
    /// </summary>
    private static HttpStatusCode Get(string query, out string body)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + query);
        request.Timeout = 60000;
        HttpWebResponse response;
        try
        {
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e) when (e.Response != null)
        {
            response = (HttpWebResponse)e.Response;
        }
        using (response)
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            body = reader.ReadToEnd();
            return response.StatusCode;
        }
    }

    private static string Body(string query)
    {
        string body;
        Assert.Equal(HttpStatusCode.OK, Get(query, out body));
        return body;
    }

    private static PagedResult<Customer> CustomerList(string query)
    {
        string body = Body("methodName=customerList&" + query);
        Assert.StartsWith("var customerList = ", body);
        // TrimEnd removes every trailing semicolon, so only the JSON value is passed to the
        // serializer.
        string json = body.Substring("var customerList = ".Length).TrimEnd(';');
        return new JavaScriptSerializer().Deserialize<PagedResult<Customer>>(json);
    }

    [Fact]
    public void BuyNowAnswersSuccessAsVariableOrCallback()
    {
        Assert.Equal("var buyNow = \"success\";", Body("methodName=buyNow"));
        Assert.Equal("cb(\"success\", 'buyNow');", Body("methodName=buyNow&jsonp=cb"));
        // Each call posts to the PayPal stand-in; a response left open hangs the third.
        Assert.Equal("app.cb(\"success\", 'buyNow');", Body("methodName=buyNow&jsonp=app.cb"));
    }

    [Fact]
    public void UnmappedOrMissingMethodGives404()
    {
        string body;
        Assert.Equal(HttpStatusCode.NotFound, Get("methodName=noSuchMethod", out body));
        // With an unmapped name or no methodName at all, HandlerFactory returns null; the test
        // expects the site to answer 404 in both cases.
        Assert.Equal(HttpStatusCode.NotFound, Get("top=2", out body));
    }

    [Fact]
    public void InvalidCallbackGives400WithEmptyBody()
    {
        string body;
        // A callback that starts with a digit, or that holds parentheses, must be refused. The
        // body is checked only for the first case.
        Assert.Equal(HttpStatusCode.BadRequest, Get("methodName=buyNow&jsonp=1a", out body));
        Assert.Equal("", body);
        Assert.Equal(HttpStatusCode.BadRequest, Get("methodName=buyNow&jsonp=alert(1)", out body));
    }

    [Fact]
    public void CustomersGivesTheFirstCompanyNamesOrAllOfThem()
    {
        Assert.Equal("var customers = [\"Alfreds Futterkiste\",\"Bon app\"];", Body("methodName=customers&top=2"));
        // The test expects a top that is not a number to give the whole list, as a top of 0 or
        // less does in GetCustomers.
        Assert.Equal("var customers = [\"Alfreds Futterkiste\",\"Bon app\",\"Chop-suey Chinese\",\"Eastern Connection\",\"Wolski Zajazd\"];",
            Body("methodName=customers&top=abc"));
    }

    [Fact]
    public void CustomerListGivesTheTotalAndOnePageOfTheSortedRows()
    {
        // start=1 and max=2 select rows with a RowIndex greater than 1 and at most 1 + 2 = 3, that
        // is, the second and third cities in descending order.
        PagedResult<Customer> result = CustomerList("start=1&max=2&sortColumn=City&sortOrder=desc");
        Assert.Equal(5, result.Total);
        Assert.Equal(new[] { "C005", "C001" }, result.Rows.ConvertAll(c => c.CustomerID));
        Customer first = result.Rows[0];
        Assert.Equal(new[] { "Bon app", "Laurence Petit", "Marseille", "France" },
            new[] { first.CompanyName, first.ContactName, first.City, first.Country });
    }

    [Fact]
    public void CustomerListSortsByCompanyNameForAnUnknownColumn()
    {
        // The escaped "Country;DROP" matches none of the sort columns, so the order falls back to
        // CompanyName. "DESC" still sorts descending because sortOrder is compared without regard
        // to case.
        PagedResult<Customer> result = CustomerList("sortColumn=Country%3BDROP&sortOrder=DESC");
        Assert.Equal(new[] { "C003", "C001", "C004", "C005", "C002" }, result.Rows.ConvertAll(c => c.CustomerID));
    }
}
