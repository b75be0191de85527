<%@ WebHandler Language="C#" Class="_06WebRequestServer.Handler" %>
