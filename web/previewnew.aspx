<%@ Page Language="C#" Inherits="previewnew" %>
