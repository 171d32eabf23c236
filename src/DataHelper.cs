using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using QuickDL;

/// <summary>
/// Static data access for the Customers database, built like ZDataHelper.
/// </summary>
public static class DataHelper
{
    private static readonly string connCustomers = ConfigurationManager.ConnectionStrings["CustomersConnectionString"].ConnectionString;

    // The only columns a customer list may be sorted by; the request's text never reaches the SQL.
    private static readonly string[] sortColumns = { "CustomerID", "CompanyName", "ContactName", "City", "Country" };

    /// <summary>
    /// Returns the CompanyName of the first top customers by CompanyName, or of all of them when
    /// top is 0 or less.
    /// </summary>
    public static string[] GetCustomers(int top)
    {
        List<string> customers = new List<string>();
        using (IDbConnection conn = CreateConnection(connCustomers))
        using (IDbCommand cmd = conn.CreateCommand())
        {
            cmd.CommandText = @"SELECT [CompanyName] FROM
                (SELECT [CompanyName], ROW_NUMBER() OVER (ORDER BY [CompanyName]) AS [RowIndex] FROM [Customers]) AS [CustomersWithRowIndex]
                WHERE (@top <= 0) OR ([RowIndex] <= @top) ORDER BY [RowIndex]";
            AddParameter(cmd, "@top", top);
            using (IDataReader dr = cmd.ExecuteReader())
            {
                SmartDataReader sdr = new SmartDataReader(dr);
                while (sdr.Read())
                {
                    customers.Add(sdr.GetString("CompanyName"));
                }
            }
        }
        return customers.ToArray();
    }

    /// <summary>
    /// Returns the number of customers and the rows (start, start + max] of the order by
    /// sortColumn (CompanyName when it is none of Customer's columns), descending when sortOrder
    /// is "desc". A max of 0 or less gives up to 50 rows.
    /// </summary>
    public static PagedResult<Customer> GetCustomerList(int start, int max, string sortColumn, string sortOrder)
    {
        if (max <= 0)
        {
            max = 50;
        }
        string column = Array.Find(sortColumns, c => string.Equals(c, sortColumn, StringComparison.OrdinalIgnoreCase)) ?? "CompanyName";
        string direction = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";

        PagedResult<Customer> result = new PagedResult<Customer>();
        result.Rows = new List<Customer>();
        using (IDbConnection conn = CreateConnection(connCustomers))
        using (IDbCommand cmd = conn.CreateCommand())
        {
            cmd.CommandText = string.Format(@"SELECT COUNT(*) AS [Total] FROM [Customers];
                SELECT [CustomerID], [CompanyName], [ContactName], [City], [Country] FROM
                (SELECT [CustomerID], [CompanyName], [ContactName], [City], [Country],
                        ROW_NUMBER() OVER (ORDER BY [{0}] {1}) AS [RowIndex] FROM [Customers]) AS [CustomersWithRowIndex]
                WHERE ([RowIndex] > @start) AND ([RowIndex] <= (@start + @max)) ORDER BY [RowIndex];", column, direction);
            AddParameter(cmd, "@start", start);
            AddParameter(cmd, "@max", max);
            using (IDataReader dr = cmd.ExecuteReader())
            {
                SmartDataReader sdr = new SmartDataReader(dr);
                if (sdr.Read())
                {
                    result.Total = sdr.GetInt32("Total");
                }
                dr.NextResult();
                while (sdr.Read())
                {
                    Customer customer = new Customer();
                    customer.CustomerID = sdr.GetString("CustomerID");
                    customer.CompanyName = sdr.GetString("CompanyName");
                    customer.ContactName = sdr.GetString("ContactName");
                    customer.City = sdr.GetString("City");
                    customer.Country = sdr.GetString("Country");
                    result.Rows.Add(customer);
                }
            }
        }
        return result;
    }

    private static void AddParameter(IDbCommand cmd, string name, object value)
    {
        IDbDataParameter param = cmd.CreateParameter();
        param.ParameterName = name;
        param.Value = value;
        cmd.Parameters.Add(param);
    }

    /// <summary>
    /// Returns a connection that is already open; the caller disposes it.
    /// </summary>
    private static IDbConnection CreateConnection(string strConn)
    {
        IDbConnection conn = new SqlConnection(strConn);
        conn.Open();
        return conn;
    }
}
