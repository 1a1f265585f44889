<%@ Application Codebehind="Global.asax.cs" Inherits="GalsaRa.MvcApplication" Language="C#" %>
