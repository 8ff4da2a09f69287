<%@ Application Inherits="ASP.global_asax" ClassName="quameBexApplication" Language="C#" %>
