/*
 * Base for request handlers that each wrap one HttpContext. A subclass implements Execute, which
 * reads request values through CurrentRequest and stores a JSON string that callers then read from
 * Output. ToJson turns any object graph into that string with JavaScriptSerializer.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
public abstract class HandlerBase : IDisposable
{
    private HttpContext _context;
    public abstract string Output { get; }

    public abstract void Execute();

    protected HttpRequest CurrentRequest { get { return _context.Request; } }
    protected HttpContext CurrentContext { get { return _context; } }
    /// <summary>
    /// Params merges query string, form, cookies and server variables, so this value can come from
    /// any of them and is null when none has it.
    /// </summary>
    public string MethodName { get { return this.CurrentRequest.Params["methodName"]; } }

 

    protected HandlerBase(HttpContext context)
    {
        _context = context;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing)
    {
        
    }

    ~HandlerBase()
    {
        Dispose(false);
    }
    protected string ToJson(object target)
    {
        // Use the JavaScriptSerializer type to convert the object graph to a
        // JSon string
        JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
        return jsonSerializer.Serialize(target);
    }
}
