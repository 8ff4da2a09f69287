<%@ Page Language="C#" Inherits="BannersPreview" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Banners</title>
    <link rel="stylesheet" type="text/css" href="res/site.css" />
</head>
<body>
    <form id="bannersForm" runat="server" enctype="multipart/form-data">
        <h2>Banners</h2>
        <p><asp:FileUpload ID="FileUpload1" runat="server" />
           <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" /></p>
        <p><asp:Label ID="lblBannerSizeLimit" runat="server" /> Banners are .gif, .jpg or .jpeg files.</p>
        <p><asp:Label ID="lblStatus" runat="server" CssClass="demo" /></p>
        <asp:DataList ID="lstBanners" runat="server" OnItemCommand="lstBanners_ItemCommand" OnSelectedIndexChanged="lstBanners_SelectedIndexChanged">
            <SelectedItemStyle BackColor="#7c7" />
            <ItemTemplate>
                <img src='<%# Eval("imageUrl") %>' alt='<%# Eval("name") %>' />
                <span><%# Eval("name") %></span>
                <asp:LinkButton ID="lnkChoose" runat="server" Text="Choose" CommandName="Choose" CommandArgument='<%# Eval("id") %>' />
                <asp:LinkButton ID="lnkDelete" runat="server" Text="Delete" CommandName="Delete" CommandArgument='<%# Eval("id") %>' />
            </ItemTemplate>
        </asp:DataList>
        <p><a href="javascript:window.close()">Close</a></p>
    </form>
</body>
</html>
