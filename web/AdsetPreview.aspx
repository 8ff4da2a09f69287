<%@ Page Language="C#" Inherits="AdsetPreview" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Ad set preview</title>
</head>
<body>
    <form id="previewForm" runat="server">
        <asp:Literal ID="Literal1" runat="server" />
    </form>
</body>
</html>
