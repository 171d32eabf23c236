using System;
using System.Configuration;
using System.Web;

/// <summary>
/// Creates the handler that the handlerMapping section of Web.config maps to the request's
/// methodName, or returns null when no map has that name.
/// </summary>
public static class HandlerFactory
{
    public static HandlerBase CreateHandler(HttpContext context)
    {
        string methodName = context.Request.Params["methodName"];
        if (string.IsNullOrEmpty(methodName))
        {
            return null;
        }
        HandlerMapSection section = (HandlerMapSection)ConfigurationManager.GetSection(HandlerMapSection.SectionName);
        HandlerMap map = section.Maps[methodName];
        if (map == null)
        {
            return null;
        }
        return (HandlerBase)Activator.CreateInstance(Type.GetType(map.TypeName, true), context);
    }
}
