/*
 * Handler that reads buyer fields from the request, posts a fixed form-encoded order to the URL in
 * the PayPalUrl app setting, and sets Output to a JSON success string. Execute gives each field an
 * empty-string default, writes the body, and closes the response without reading it. The class
 * also holds a static helper and a random-string generator. The helper sends an HTTP request with
 * optional headers, cookies and a POST body and returns the response text. The generator builds
 * strings of random uppercase letters.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Net;
using System.IO;

public class HandlerBuyNow : HandlerBase
{
    private string _result;
    

    public override string Output
    {
        get { return this._result; }
    }



    public HandlerBuyNow(HttpContext context)
        : base(context)
    {
        
    }

    public override void Execute()
    {
        // Each optional parameter falls back to an empty string, so none of these locals is ever
        // null.
        string appid = "";
        if (CurrentRequest.Params["appid"] != null)
        {
            appid = CurrentRequest.Params["appid"];
        }

        string first_name = "";
        if (CurrentRequest.Params["first_name"] != null)
        {
            first_name = CurrentRequest.Params["first_name"];
        }
        string last_name = "";
        if (CurrentRequest.Params["last_name"] != null)
        {
            last_name = CurrentRequest.Params["last_name"];
        }
        string city = "";
        if (CurrentRequest.Params["city"] != null)
        {
            city = CurrentRequest.Params["city"];
        }
        string state = "";
        if (CurrentRequest.Params["state"] != null)
        {
            state = CurrentRequest.Params["state"];
        }
        string zip = "";
        if (CurrentRequest.Params["zip"] != null)
        {
            zip = CurrentRequest.Params["zip"];
        }
        string email = "";
        if (CurrentRequest.Params["email"] != null)
        {
            email = CurrentRequest.Params["email"];
        }

        // If the setting is missing, this is null and WebRequest.Create throws, so Execute stops
        // before any request is sent.
        string productionUrl = System.Configuration.ConfigurationManager.AppSettings["PayPalUrl"];
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(productionUrl);
        // Set values for the request back
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";

        string param = "cmd=_xclick&amount=0.99&mc_currency=USD&email=buyer@mail.example&business=merchant@shop.example&item_number=1&first_name=John&last_name=Doe&residence_country=USA";
        byte[] requestData = Encoding.UTF8.GetBytes(param);
        // ContentLength must be the UTF-8 byte count rather than the character count, and it has
        // to be set before the request stream is opened.
        request.ContentLength = requestData.Length ;
     
        // Get and write an outstream to paypal
        System.IO.Stream outStream = request.GetRequestStream();
        outStream.Write(requestData, 0, requestData.Length);
        outStream.Close();

        // Read the response back from Paypal
        System.Net.WebResponse response = request.GetResponse();
        response.Close();
        string result = "success";
        // Serializing a plain string wraps it in JSON quotes, so Output is "success" with the
        // quotes included.
        _result =  ToJson(result);
    } 
        
    
    /// <summary>
    /// Sends one request and returns the whole response body. It returns null, with a null
    /// responseUri, when the URI is null or empty, or when WebRequest.Create does not yield an
    /// HttpWebRequest. A given cookie container is attached before sending and receives the
    /// response cookies afterwards, so reusing one container across calls carries a session
    /// forward.
    /// </summary>
    private static string doRequestWithBytesPostData(string requestUri, string method, byte[] postData, CookieContainer cookieContainer, string userAgent, string acceptHeaderString, string referer, string contentType, out string responseUri)
    {
        string responseText = "";
        if (!String.IsNullOrEmpty(requestUri))
        {
            HttpWebRequest webRequest = WebRequest.Create(requestUri) as HttpWebRequest;
            if (webRequest != null)
            {
                webRequest.KeepAlive = true;
                // Bypassing the cache makes every call reach the server.
                webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                webRequest.Expect = null;

                // HTTP method
                if (!String.IsNullOrEmpty(method))
                    webRequest.Method = method;

                // Headers
                if (!String.IsNullOrEmpty(acceptHeaderString))
                    webRequest.Accept = acceptHeaderString;
                if (!String.IsNullOrEmpty(referer))
                    webRequest.Referer = referer;
                if (!String.IsNullOrEmpty(contentType))
                    webRequest.ContentType = contentType;
                if (!String.IsNullOrEmpty(userAgent))
                    webRequest.UserAgent = userAgent;
                if (cookieContainer != null)
                    webRequest.CookieContainer = cookieContainer;

                // The body is written only for POST with non-null data; when method is empty the
                // request keeps its default GET, and postData is ignored.
                if (webRequest.Method == "POST")
                {
                    if (postData != null)
                    {
                        webRequest.ContentLength = postData.Length;

                        using (Stream requestStream = webRequest.GetRequestStream())
                        {
                            requestStream.Write(postData, 0, postData.Length);
                        }
                    }
                }

                using (HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse)
                {
                    // HttpWebRequest handles redirect automatically
                    if (webResponse != null)
                    {
                        // return the redirect uri as out argument
                        responseUri = webResponse.ResponseUri.AbsoluteUri;

                        // add cookies to cookieContainer
                        if (cookieContainer != null)
                            cookieContainer.Add(webResponse.Cookies);

                        // get source from responseStream
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(webResponse.GetResponseStream()))
                        {
                            // ReadToEnd buffers the whole body in memory before it is returned.
                            responseText = sr.ReadToEnd();
                        }

                        return responseText;
                    }
                }
            }
        }

        responseUri = null;
        return null;

    }


    /// <summary>
    /// Seeded once from the clock ticks, narrowed to int, and shared by every instance of the
    /// handler.
    /// </summary>
    private static Random random = new Random((int)DateTime.Now.Ticks);

    private string RandomString(int size)
    {
        StringBuilder builder = new StringBuilder();
        
        for (int i = 0; i < size; i++)
        {
            // NextDouble lies in [0,1), so 26 * it + 65 floors to 65..90, the codes of 'A' to 'Z';
            // for example 0.5 gives 78, which is 'N'.
            char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
            builder.Append(ch);
        }

        return builder.ToString().ToUpper();
    }
}
