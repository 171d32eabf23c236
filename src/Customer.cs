/// <summary>
/// One row of the Customers table.
/// </summary>
public class Customer : BaseEntity
{
    public string CustomerID { get; set; }
    public string CompanyName { get; set; }
    public string ContactName { get; set; }
    public string City { get; set; }
    public string Country { get; set; }
}
