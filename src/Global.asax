<%@ Application Codebehind="Global.asax.cs" Inherits="Digitalsign712.MvcApplication" Language="C#" %>
