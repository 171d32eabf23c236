/*
 * Handler that returns customer names from DataHelper as a JSON array, limited by the optional top
 * parameter.
 */
using System.Web;

public class HandlerCustomer : HandlerBase
{
    private string _result;

    public override string Output
    {
        get { return this._result; }
    }

	public HandlerCustomer(HttpContext context) : base(context)
	{
       
	}

    public override void Execute()
    {
        int topCount = 0;
        if (CurrentRequest.Params["top"] != null)
        {
            // A non-numeric value leaves topCount at 0, because TryParse writes 0 on failure.
            int.TryParse(CurrentRequest.Params["top"],out topCount);
        }
        string[] customers = DataHelper.GetCustomers(topCount);
        
        _result = ToJson(customers); 
    }
}
