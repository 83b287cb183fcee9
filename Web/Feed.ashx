<%@ WebHandler Language="C#" Class="ProjectFeed" %>
