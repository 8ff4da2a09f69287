<%@ Page Language="C#" MasterPageFile="~/soldelixMasterPage.master" Inherits="UsersManagementP" Title="Users" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <h2>Users</h2>
    <asp:Panel ID="pnlUserManagement" runat="server">
        <p><label>New admin password:</label> <asp:TextBox ID="txtAdminPass" runat="server" TextMode="Password" /></p>
        <p><label>New user password:</label> <asp:TextBox ID="txtUserPass" runat="server" TextMode="Password" /></p>
        <p><asp:LinkButton ID="lnkSave" runat="server" Text="Save" OnClick="lnkSave_Click" /></p>
    </asp:Panel>
    <asp:Panel ID="pnlAllOkMessage" runat="server">
        <p><asp:Label ID="lblAllOk" runat="server" /></p>
        <p><a href="Admin.aspx">Close</a></p>
    </asp:Panel>
    <p><asp:Label ID="lblDebug" runat="server" /></p>
</asp:Content>
