<%@ Application Codebehind="Global.asax.cs" Inherits="CylinderRegisterAPI.WebApiApplication" Language="C#" %>
