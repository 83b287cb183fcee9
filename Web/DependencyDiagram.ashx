<%@ WebHandler Language="C#" Class="DependencyDiagram" %>
