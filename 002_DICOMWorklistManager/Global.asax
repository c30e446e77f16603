<%@ Application Codebehind="Global.asax.cs" Inherits="DICOMWorklistManager.MvcApplication" Language="C#" %>
