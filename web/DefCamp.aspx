<%@ Page Language="C#" MasterPageFile="~/soldelixMasterPage.master" Inherits="DefCamp" Title="Define campaign" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <h2>Define campaign</h2>
    <p><label>Name:</label> <asp:TextBox ID="txtName" runat="server" /></p>
    <p><label>Description:</label> <asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" /></p>
    <p><label>Target:</label>
        <asp:DropDownList ID="ddlTarget" runat="server">
            <asp:ListItem Value="Internal">Internal mail</asp:ListItem>
            <asp:ListItem Value="External">External mail</asp:ListItem>
            <asp:ListItem Value="Internal, External">Internal and external mail</asp:ListItem>
        </asp:DropDownList></p>
    <p><label>Status:</label>
        <asp:DropDownList ID="ddlStatus" runat="server">
            <asp:ListItem Value="Open">Open</asp:ListItem>
            <asp:ListItem Value="Closed">Closed</asp:ListItem>
        </asp:DropDownList></p>
    <p><label>Active from (yyyy-mm-dd):</label> <asp:TextBox ID="txtActiveFrom" runat="server" /></p>
    <p><label>Active until (yyyy-mm-dd):</label> <asp:TextBox ID="txtActiveUntil" runat="server" /></p>
    <p><label>Max sends (0: no limit):</label> <asp:TextBox ID="txtMaxSends" runat="server" /></p>
    <p><asp:Label ID="lblError" runat="server" CssClass="demo" /></p>
    <p><asp:Button ID="btnNext" runat="server" Text="Next" OnClick="btnNext_Click" /></p>
</asp:Content>
