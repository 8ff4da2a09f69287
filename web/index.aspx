<%@ Page Language="C#" Inherits="index" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>quameBex - Log in</title>
    <link rel="stylesheet" type="text/css" href="res/site.css" />
</head>
<body>
    <form id="loginForm" runat="server" enctype="multipart/form-data">
        <h2>quameBex</h2>
        <asp:MultiView ID="idMultiView" runat="server" ActiveViewIndex="0">
            <asp:View ID="idLoginView" runat="server">
                <p><asp:Label ID="lblUserName" runat="server" AssociatedControlID="txtUser" Text="User name:" />
                   <asp:TextBox ID="txtUser" runat="server" /></p>
                <p><asp:Label ID="lblPassword" runat="server" AssociatedControlID="txtPwd" Text="Password:" />
                   <asp:TextBox ID="txtPwd" runat="server" TextMode="Password" /></p>
                <asp:ImageButton ID="btnLogin" runat="server" ImageUrl="res/login.svg" AlternateText="Log in" OnClick="btnLogin_Click" />
            </asp:View>
            <asp:View ID="idLoadLicenseView" runat="server">
                <p>Licence file: <asp:FileUpload ID="idLicenceUpdate" runat="server" />
                   <input type="submit" value="Install licence" /></p>
            </asp:View>
        </asp:MultiView>
        <p><asp:Label ID="lblError" runat="server" CssClass="demo" /></p>
    </form>
</body>
</html>
