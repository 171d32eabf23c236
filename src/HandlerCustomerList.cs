/*
 * Handler for one sorted page of customers. It reads start, max, sortColumn and sortOrder from the
 * request, asks DataHelper for a PagedResult, and serializes it to JSON with its Total and Rows.
 */
using System.Web;
using System.Web.Script.Serialization;

public class HandlerCustomerList : HandlerBase
{
    private string _result;

    public override string Output
    {
        get { return this._result; }
    }

   

    public HandlerCustomerList(HttpContext context)
        : base(context)
    {
        
    }

    public override void Execute()
    {

        int start = 0;
        if (CurrentRequest.Params["start"] != null)
        {
            // An unparsable start or max falls back to 0, since TryParse writes 0 on failure.
            int.TryParse(CurrentRequest.Params["start"], out start);
        }
        int max = 0;
        if (CurrentRequest.Params["max"] != null)
        {
            int.TryParse(CurrentRequest.Params["max"], out max);
        }
        // The sort values are passed on as given and are null when absent.
        string sortColumn = CurrentRequest.Params["sortColumn"];
        string sortOrder = CurrentRequest.Params["sortOrder"];
        PagedResult<Customer> customerPagedResult = DataHelper.GetCustomerList(start, max, sortColumn, sortOrder);
        _result = ToJson(customerPagedResult); 
    }

   
}
