<%@ WebHandler Language="C#" Class="JSONPHandler.rsshandler" %>
