<%@ Application Codebehind="Global.asax.cs" Inherits="SkillsRecord.MvcApplication" Language="C#" %>
