/*
 * Runs a feed handler for the request and writes its result as JavaScript. HandlerFactory chooses
 * the handler, Execute fills its Output, and that output is wrapped in one of two ways: in a call
 * to the callback named by the "jsonp" parameter, or in a variable assignment named after
 * MethodName. A callback name that fails IsValidCallback gives status 400, and a null handler
 * gives 404. When a handler was created, the finally block disposes it whether or not the request
 * succeeds.
 */
using System.Web;
using System.Globalization;

namespace JSONPHandler
{
    public class rsshandler : IHttpHandler
    {

        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            HandlerBase handler = null;
            try
            {
                handler = HandlerFactory.CreateHandler(context);
                if (handler != null)
                {
                    handler.Execute();

                    string output = string.Empty;

                    string callback = context.Request.Params["jsonp"];

                    // The callback is checked before anything is written, so a rejected name
                    // produces an empty 400 response.
                    if (!string.IsNullOrEmpty(callback) && !IsValidCallback(callback))
                    {
                        context.Response.StatusCode = 400;
                        return;
                    }

                    if (!string.IsNullOrEmpty(callback))
                    {
                        // For example, callback "app.show" gives app.show(<output>,
                        // '<MethodName>');.
                        output = string.Format(CultureInfo.CurrentCulture, "{0}({1}, '{2}');", callback, handler.Output, handler.MethodName);
                    }
                    else
                    {
                        output = string.Format(CultureInfo.CurrentCulture, "var {0} = {1};", handler.MethodName, handler.Output);
                    }
                    
                    

                    context.Response.ContentType = "application/x-javascript";
                    context.Response.Write(output);
                }
                else { context.Response.StatusCode = 404; }
            }
            finally
            {
                if (handler != null)
                {
                    handler.Dispose();
                }
            }
        }

        /// <summary>
        /// Each dot-separated part must be non-empty, must not start with a digit, and may hold
        /// only letters, digits, '_' or '$'. For example, "a..b" fails on its empty part and
        /// "ns.2x" fails on its leading digit.
        /// </summary>
        private static bool IsValidCallback(string callback)
        {
            foreach (string part in callback.Split('.'))
            {
                if (part.Length == 0 || char.IsDigit(part[0]))
                {
                    return false;
                }
                foreach (char c in part)
                {
                    if (!(char.IsLetterOrDigit(c) || c == '_' || c == '$'))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
